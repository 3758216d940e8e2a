using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.CompositeControl;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 双向开仓: opens a long and a short of the same lots on one contract at once (KJ_MULTI_OPEN,
    /// or the open-price-box start). Each side is priced from the quote by the chosen price type
    /// and goes out as a limit order, with the account's automatic stop like every opening order.
    /// </summary>
    public class OpenTwoSideWindow : TradeWindow
    {
        /// <summary>
        /// The price types offered, named as TradeHelper.GetOrderType reads them.
        /// </summary>
        private static readonly string[] PriceTypes = { "对手价", "排队价", "最新价", "市价" };

        private readonly Code_F _code;

        private readonly ComboBox cboPriceType = new ComboBox { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120, Height = 24 };
        private readonly FlightNumberTextBoxSpin inputVolume = new FlightNumberTextBoxSpin { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, IsShowPopup = false, Text = "1", Width = 120, Height = 24 };

        public OpenTwoSideWindow(Window owner, string displayCode) : base(false)
        {
            _code = new Code_F(displayCode);
            SmallOrderForm.SetUp(this, owner, 300);
            InitView();
            FillVolume();
        }

        private void InitView()
        {
            foreach (string priceType in PriceTypes)
            {
                cboPriceType.Items.Add(priceType);
            }
            cboPriceType.SelectedIndex = 0;

            SmallOrderForm.Build(this, "双向开仓", 60, new (UIElement, UIElement)[]
            {
                (SmallOrderForm.Label("合约"), SmallOrderForm.Label(_code.IsBad ? string.Empty : _code.InstrumentId + " " + _code.GetChineseName())),
                (SmallOrderForm.Label("价格"), cboPriceType),
                (SmallOrderForm.Label("手数"), inputVolume),
            }, new UIElement[0], "双向开仓", BtnOk_Click, okWidth: 80);
        }

        private async void FillVolume()
        {
            inputVolume.Text = (await TradeHelper.GetDefaultVolume(_code, TradeCallerManager.Main?.BrokerAccount)).ToString();
        }

        private async void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            BrokerAccount account = TradeCallerManager.Main?.BrokerAccount;
            if (account == null)
            {
                MessageShow.ShowTip("交易未登录", this);
                return;
            }
            if (_code.IsBad)
            {
                MessageShow.ShowTip("请输入支持的合约！", this);
                return;
            }
            if (!int.TryParse(inputVolume.Text, out int volume) || volume < 1)
            {
                MessageShow.ShowTip("请输入正确的手数！", this);
                return;
            }

            OrderType orderType = TradeHelper.GetOrderType(cboPriceType.SelectedItem as string);
            if (!QuoteManager.Instance.GetOrderQuote(_code.InstrumentId, orderType, OrderSide.Buy, out double buyPrice)
                || !QuoteManager.Instance.GetOrderQuote(_code.InstrumentId, orderType, OrderSide.Sell, out double sellPrice))
            {
                MessageShow.ShowTip("获取行情失败：" + _code.InstrumentId, this);
                return;
            }

            List<SendOrderArg> orderArgs = TwoSideOrders.BuildTwoSideArgs(_code, volume, buyPrice, sellPrice);
            // The risk check covers both sides; if it declines, neither is sent.
            if (!await TradeHelper.CheckRiskRate(orderArgs, account, this))
            {
                return;
            }

            if (await SmallOrderForm.SendAutoStop(account, orderArgs, this))
            {
                Close();
            }
        }
    }

    /// <summary>
    /// The two-sided open's orders, kept apart from the window so they can be reached without WPF.
    /// </summary>
    internal static class TwoSideOrders
    {
        /// <summary>
        /// The two opening limit orders of the same lots: a buy at buyPrice, then a sell at
        /// sellPrice.
        /// </summary>
        internal static List<SendOrderArg> BuildTwoSideArgs(Code_F code, int volume, double buyPrice, double sellPrice)
        {
            return TradeHelper.BuildSendOrderArgs(code, buyPrice, volume, TradeButtonType.Buy)
                .Concat(TradeHelper.BuildSendOrderArgs(code, sellPrice, volume, TradeButtonType.Sell))
                .ToList();
        }
    }
}
