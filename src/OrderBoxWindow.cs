using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;
using Hevo.CompositeControl;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 点价下单: the order box the host opens when a price is clicked on its quote board
    /// (KJ_NEW_PRICE, or the start arguments of a discreet-order login). The message holds five
    /// comma-separated fields: price, lots, contract, order side and offset, the last two as the
    /// enum names or numbers of OrderSide and Offset. A second click refills the open box.
    /// </summary>
    public class OrderBoxWindow : TradeWindow
    {
        private Code_F _code = Code_F._badValue;

        private readonly TextBlock txtCode = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbBuy = new RadioButton { GroupName = "OrderBoxSide", Content = "买入", IsChecked = true, VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbSell = new RadioButton { GroupName = "OrderBoxSide", Content = "卖出", Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbOpen = new RadioButton { GroupName = "OrderBoxOffset", Content = "开仓", IsChecked = true, VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbClose = new RadioButton { GroupName = "OrderBoxOffset", Content = "平仓", Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly FlightDoubleOnlyTextBoxSpin inputPrice = new FlightDoubleOnlyTextBoxSpin { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120, Height = 24 };
        private readonly FlightNumberTextBoxSpin inputVolume = new FlightNumberTextBoxSpin { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, IsShowPopup = false, Text = "1", Width = 120, Height = 24 };
        private readonly TextBlock txtAutoStop = new TextBlock { Margin = new Thickness(20, 6, 20, 0), TextWrapping = TextWrapping.Wrap };

        public OrderBoxWindow(double price, double volume, string symbol, string orderSide, string offset) : base(false)
        {
            SmallOrderForm.SetUp(this, AppManager.GetInstance().ParentWindow, 300);
            InitView();
            FillBox(price, volume, symbol, orderSide, offset);
        }

        /// <summary>
        /// Refills the box from the raw price message, whose five fields the caller has checked;
        /// a number that does not parse is taken as 0, as when the box was opened.
        /// </summary>
        public void UpdateBox(string arg)
        {
            string[] fields = arg.Split(',');
            double.TryParse(fields[0], out double price);
            double.TryParse(fields[1], out double volume);
            FillBox(price, volume, fields[2], fields[3], fields[4]);
            Activate();
        }

        private void InitView()
        {
            SmallOrderForm.Build(this, "点价下单", 60, new (UIElement, UIElement)[]
            {
                (SmallOrderForm.Label("合约"), txtCode),
                (SmallOrderForm.Label("方向"), SmallOrderForm.Line(rbBuy, rbSell)),
                (SmallOrderForm.Label("开平"), SmallOrderForm.Line(rbOpen, rbClose)),
                (SmallOrderForm.Label("价格"), inputPrice),
                (SmallOrderForm.Label("手数"), inputVolume),
            }, new UIElement[] { txtAutoStop }, "下单", BtnOk_Click);

            rbOpen.Checked += (sender, e) => UpdateAutoStopTip();
            rbClose.Checked += (sender, e) => UpdateAutoStopTip();
        }

        /// <summary>
        /// A side or offset that names no value leaves the current choice.
        /// </summary>
        private void FillBox(double price, double volume, string symbol, string orderSide, string offset)
        {
            _code = new Code_F(symbol);
            txtCode.Text = _code.IsBad ? string.Empty : _code.InstrumentId + " " + _code.GetChineseName();
            inputPrice.VarietyCode = _code.IsBad ? string.Empty : _code.GetVarietyCode();

            if (Enum.TryParse(orderSide, true, out OrderSide side))
            {
                rbBuy.IsChecked = side == OrderSide.Buy;
                rbSell.IsChecked = side != OrderSide.Buy;
            }
            if (Enum.TryParse(offset, true, out Offset off))
            {
                rbOpen.IsChecked = off == Offset.Open;
                rbClose.IsChecked = off != Offset.Open;
            }

            inputPrice.Text = price > 0 ? price.ToString() : string.Empty;
            UpdateAutoStopTip();
            inputVolume.Text = ((int)volume).ToString();
        }

        /// <summary>
        /// An opening order gets the account's automatic stop, which is named below the inputs.
        /// </summary>
        private void UpdateAutoStopTip()
        {
            BrokerAccount account = TradeCallerManager.Main?.BrokerAccount;
            bool show = rbOpen.IsChecked == true && account != null && !_code.IsBad;
            txtAutoStop.Text = show ? string.Join("  ", StopLossOpenOperate.GetAutoStopTip(account, _code)) : string.Empty;
            txtAutoStop.Visibility = string.IsNullOrEmpty(txtAutoStop.Text) ? Visibility.Collapsed : Visibility.Visible;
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
            if (!double.TryParse(inputPrice.Text, out double price) || price <= 0)
            {
                MessageShow.ShowTip("请输入正确的价格！", this);
                return;
            }
            if (!int.TryParse(inputVolume.Text, out int volume) || volume < 1)
            {
                MessageShow.ShowTip("请输入正确的手数！", this);
                return;
            }

            OrderSide side = rbSell.IsChecked == true ? OrderSide.Sell : OrderSide.Buy;
            bool open = rbClose.IsChecked != true;
            List<SendOrderArg> orderArgs = OrderBoxOrders.BuildOrderArgs(_code, side, open, price, volume, DataCenterManger.PositionCenter?.Get(account));
            if (orderArgs.Count == 0)
            {
                MessageShow.ShowTip("该合约未建仓，无法进行平仓\r\n操作！", this);
                return;
            }
            // The risk check covers the whole batch; if it declines, nothing is sent.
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
    /// The order box's orders, kept apart from the window so they can be reached without WPF.
    /// </summary>
    internal static class OrderBoxOrders
    {
        /// <summary>
        /// The orders of the box, built as the trade buttons build theirs: an opening buy or
        /// sell, or a close of the position the side closes (a sell closes the long, a buy the
        /// short), split into today's and older lots where the exchange needs it. Empty when a
        /// close finds no such position.
        /// </summary>
        internal static List<SendOrderArg> BuildOrderArgs(Code_F code, OrderSide side, bool open, double price, int volume, List<PositionInfo> positions)
        {
            if (open)
            {
                return TradeHelper.BuildSendOrderArgs(code, price, volume, side == OrderSide.Buy ? TradeButtonType.Buy : TradeButtonType.Sell);
            }
            PosSide closedSide = side == OrderSide.Buy ? PosSide.Short : PosSide.Long;
            PositionInfo position = positions?.FirstOrDefault(p => p.Symbol == code.InstrumentId && p.PosSide == closedSide);
            return TradeHelper.BuildSendOrderArgs(code, price, volume, TradeButtonType.Close, position);
        }
    }
}
