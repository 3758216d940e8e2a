using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Hevo.CompositeControl;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 止损开仓: an opening limit order kept by the condition service together with a stop-loss
    /// and/or take-profit at given trigger prices (the price kinds of StopOrderType). The order
    /// goes out through StopLossOpenOperate, as the trade board's attached stops do.
    /// </summary>
    public class StopLossOpenWindow : TradeWindow
    {
        private readonly BrokerAccount _account;
        private Code_F _code = Code_F._badValue;

        private readonly TextBox txtCode = new TextBox { Width = 120, Height = 24, VerticalContentAlignment = VerticalAlignment.Center };
        private readonly TextBlock txtName = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
        private readonly RadioButton rbBuy = new RadioButton { Content = "买入", IsChecked = true, VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbSell = new RadioButton { Content = "卖出", Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly FlightDoubleOnlyTextBoxSpin inputPrice = new FlightDoubleOnlyTextBoxSpin { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120, Height = 24 };
        private readonly FlightNumberTextBoxSpin inputVolume = new FlightNumberTextBoxSpin { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, IsShowPopup = false, Text = "1", Width = 120, Height = 24 };
        private readonly CheckBox cbLoss = new CheckBox { Content = "止损价", IsChecked = true, VerticalAlignment = VerticalAlignment.Center };
        private readonly CheckBox cbProfit = new CheckBox { Content = "止盈价", VerticalAlignment = VerticalAlignment.Center };
        private readonly FlightDoubleOnlyTextBoxSpin inputLossPrice = new FlightDoubleOnlyTextBoxSpin { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120, Height = 24 };
        private readonly FlightDoubleOnlyTextBoxSpin inputProfitPrice = new FlightDoubleOnlyTextBoxSpin { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120, Height = 24 };

        /// <summary>
        /// Toggles the window, as the condition window does: a second call closes the open one.
        /// Opening needs condition-order support on the account and the signed stop-order
        /// agreement (StopOrderSign type 1, as for every stop-order window).
        /// </summary>
        public static async void ShowStopLossOpenWindow(BrokerAccount account)
        {
            if (!TradeHelper.SupportCondiOrder(account))
            {
                return;
            }

            ResultInfo sign = await StopOrderSign.Process(1);
            if (sign.IsError)
            {
                MessageShow.ShowTip(sign.ErrorMsg, null, null, "确定");
                return;
            }
            var openedWin = AppManager.GetInstance().GetOpenedWin<StopLossOpenWindow>();
            if (openedWin == null)
            {
                new StopLossOpenWindow(AppManager.GetInstance().ParentWindow, account).Show();
            }
            else
            {
                openedWin.Close();
            }
        }

        private StopLossOpenWindow(Window owner, BrokerAccount account) : base(false)
        {
            _account = account;
            SmallOrderForm.SetUp(this, owner, 320);
            InitView();

            txtCode.Text = UserManger.Current.MainCode.IsBad ? string.Empty : UserManger.Current.MainCode.InstrumentId;
            ChangeCode();
        }

        private void InitView()
        {
            SmallOrderForm.Build(this, "止损开仓", 70, new (UIElement, UIElement)[]
            {
                (SmallOrderForm.Label("合约"), SmallOrderForm.Line(txtCode, txtName)),
                (SmallOrderForm.Label("方向"), SmallOrderForm.Line(rbBuy, rbSell)),
                (SmallOrderForm.Label("开仓价"), inputPrice),
                (SmallOrderForm.Label("手数"), inputVolume),
                (cbLoss, inputLossPrice),
                (cbProfit, inputProfitPrice),
            }, new UIElement[0], "确定", BtnOk_Click);

            inputLossPrice.IsEnabled = cbLoss.IsChecked == true;
            inputProfitPrice.IsEnabled = cbProfit.IsChecked == true;
            cbLoss.Click += (sender, e) => inputLossPrice.IsEnabled = cbLoss.IsChecked == true;
            cbProfit.Click += (sender, e) => inputProfitPrice.IsEnabled = cbProfit.IsChecked == true;
            txtCode.LostFocus += (sender, e) => ChangeCode();
            txtCode.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    ChangeCode();
                }
            };
        }

        /// <summary>
        /// Takes the typed contract; a new one fills the open price with its last price and the
        /// lots with the account's default.
        /// </summary>
        private async void ChangeCode()
        {
            Code_F code = new Code_F(txtCode.Text.Trim());
            if (code.Equals(_code))
            {
                return;
            }
            _code = code;
            txtName.Text = code.IsBad ? string.Empty : code.GetChineseName();
            if (code.IsBad)
            {
                return;
            }

            string variety = code.GetVarietyCode();
            inputPrice.VarietyCode = variety;
            inputLossPrice.VarietyCode = variety;
            inputProfitPrice.VarietyCode = variety;
            if (QuoteManager.Instance.GetQuoteInfo(code.InstrumentId, out QuoteInfo quote) && !double.IsNaN(quote.LastPrice))
            {
                inputPrice.Text = quote.LastPrice.ToString();
            }
            inputVolume.Text = (await TradeHelper.GetDefaultVolume(code, _account)).ToString();
        }

        private async void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(inputVolume.Text, out int volume) || volume <= 0)
            {
                MessageShow.ShowTip("请输入正确的开仓手数", this);
                return;
            }
            bool loss = cbLoss.IsChecked == true;
            bool profit = cbProfit.IsChecked == true;
            if (!loss && !profit)
            {
                MessageShow.ShowTip("请设置止损价或止盈价", this);
                return;
            }

            OrderSide side = rbSell.IsChecked == true ? OrderSide.Sell : OrderSide.Buy;
            StopOpenArg arg = StopLossOpenArgs.BuildStopOpenArg(_code, side, ReadPrice(inputPrice), volume, loss, ReadPrice(inputLossPrice), profit, ReadPrice(inputProfitPrice));

            // The confirmation checks the trigger prices against the open price and the tick.
            if (!StopLossOpenOperate.ConfirmBeforeSubmit(_account, _code, volume, side, arg.StopOrderType, arg.OpenPrice, arg.LossTriggerPrice, arg.ProfitTriggerPrice, 0, 0, 0d, this))
            {
                return;
            }

            ResultInfo result = await StopLossOpenOperate.StopLossProfitInsertOrder(null, _account, arg, this);
            if (result.IsError)
            {
                MessageShow.ShowTip(result.ErrorMsg, this);
                return;
            }
            Close();
        }

        /// <summary>
        /// The box's number, or NaN when it holds none, which the checks report as a wrong price.
        /// </summary>
        private static double ReadPrice(TextBox box)
        {
            return double.TryParse(box.Text, out double price) ? price : double.NaN;
        }
    }

    /// <summary>
    /// The stop-loss-open argument, kept apart from the window so it can be reached without WPF.
    /// </summary>
    internal static class StopLossOpenArgs
    {
        /// <summary>
        /// The price kind a stop-loss and/or take-profit make: both is PriceStopOrder, one of
        /// them PriceStopLoss or PriceStopProfit, neither None.
        /// </summary>
        private static StopOrderType GetPriceStopType(bool loss, bool profit)
        {
            if (loss && profit)
            {
                return StopOrderType.PriceStopOrder;
            }
            if (loss)
            {
                return StopOrderType.PriceStopLoss;
            }
            return profit ? StopOrderType.PriceStopProfit : StopOrderType.None;
        }

        /// <summary>
        /// The stop-loss-open order: an opening limit order at openPrice with the chosen trigger
        /// prices; an unchosen trigger stays 0.
        /// </summary>
        internal static StopOpenArg BuildStopOpenArg(Code_F code, OrderSide side, double openPrice, int volume, bool loss, double lossPrice, bool profit, double profitPrice)
        {
            return new StopOpenArg
            {
                Symbol = code.InstrumentId,
                OrderSide = side,
                OpenPrice = openPrice,
                OpenVolume = volume,
                StopOrderType = GetPriceStopType(loss, profit),
                LossTriggerPrice = loss ? lossPrice : 0d,
                ProfitTriggerPrice = profit ? profitPrice : 0d,
            };
        }
    }
}
