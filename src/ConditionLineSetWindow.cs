using System.Windows;
using System.Windows.Controls;
using Flight.API;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Hevo.CompositeControl;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 画线下单: sets what a conditional order drawn as a line on the chart will do (side, open,
    /// close or reverse, lots and price type) and hands it to the chart, which then draws the
    /// line. The chart sends the drawn line back as an add command (OPERATE_CONDITION_ORDER,
    /// handled by ConditionInteractHelper) and ends the drawing state with
    /// CANCEL_CONDITION_LINE_STATUS.
    /// </summary>
    public class ConditionLineSetWindow : TradeWindow
    {
        /// <summary>
        /// The price types of the drawn order, named as CondiOrderData.GetOrderType reads them.
        /// </summary>
        private static readonly string[] PriceTypes = { "对手价", "排队价", "最新价", "市价" };

        private Code_F _code;

        private readonly TextBlock txtCode = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbBuy = new RadioButton { GroupName = "LineSide", Content = "买入", IsChecked = true, VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbSell = new RadioButton { GroupName = "LineSide", Content = "卖出", Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbOpen = new RadioButton { GroupName = "LineOffset", Content = "开仓", IsChecked = true, VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbClose = new RadioButton { GroupName = "LineOffset", Content = "平仓", Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly RadioButton rbReverse = new RadioButton { GroupName = "LineOffset", Content = "反手", Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly FlightNumberTextBoxSpin inputVolume = new FlightNumberTextBoxSpin { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, IsShowPopup = false, Text = "1", Width = 120, Height = 24 };
        private readonly ComboBox cboPriceType = new ComboBox { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120, Height = 24 };
        private readonly TextBlock txtDrawing = new TextBlock { Text = "请在图表上画线", Margin = new Thickness(20, 6, 20, 0), Visibility = Visibility.Collapsed };

        public ConditionLineSetWindow(Code_F code) : base(false)
        {
            SmallOrderForm.SetUp(this, AppManager.GetInstance().ParentWindow, 320);
            InitView();
            SetCode(code);
        }

        /// <summary>
        /// Follows the chart's current contract (UserManger.Current.HevoCurrentCode); a bad or
        /// unchanged code leaves the window as it is.
        /// </summary>
        public void ConditionCodeChange()
        {
            Code_F code = UserManger.Current.HevoCurrentCode;
            if (code.IsBad || code.Equals(_code))
            {
                return;
            }
            SetCode(code);
        }

        /// <summary>
        /// The chart left its drawing state (the line was drawn or given up); the window stops
        /// showing it. The message text is not read.
        /// </summary>
        public void CancelConditionLineStatus(string msg)
        {
            txtDrawing.Visibility = Visibility.Collapsed;
        }

        private void InitView()
        {
            foreach (string priceType in PriceTypes)
            {
                cboPriceType.Items.Add(priceType);
            }
            cboPriceType.SelectedIndex = 0;

            SmallOrderForm.Build(this, "画线下单", 60, new (UIElement, UIElement)[]
            {
                (SmallOrderForm.Label("合约"), txtCode),
                (SmallOrderForm.Label("方向"), SmallOrderForm.Line(rbBuy, rbSell)),
                (SmallOrderForm.Label("开平"), SmallOrderForm.Line(rbOpen, rbClose, rbReverse)),
                (SmallOrderForm.Label("手数"), inputVolume),
                (SmallOrderForm.Label("价格"), cboPriceType),
            }, new UIElement[] { txtDrawing }, "画线", BtnDraw_Click, "关闭");
        }

        private async void SetCode(Code_F code)
        {
            _code = code;
            txtCode.Text = _code.IsBad ? string.Empty : _code.InstrumentId + " " + _code.GetChineseName();
            inputVolume.Text = (await TradeHelper.GetDefaultVolume(_code, TradeCallerManager.Main?.BrokerAccount)).ToString();
        }

        /// <summary>
        /// Sends the line's order to the chart in the condition-line layout of
        /// ConditionInteractHelper.ToHevoString, with no ID and no condition yet: the chart fills
        /// in the condition from the drawn price.
        /// </summary>
        private void BtnDraw_Click(object sender, RoutedEventArgs e)
        {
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

            OrderSide side = rbSell.IsChecked == true ? OrderSide.Sell : OrderSide.Buy;
            CondiOrderInfo template = ConditionLineTemplate.BuildLineTemplate(_code, side, rbOpen.IsChecked == true, rbReverse.IsChecked == true, volume,
                CondiOrderData.GetOrderType(cboPriceType.SelectedItem as string), TradeCallerManager.Main?.BrokerAccount);
            ApiController.Instance.SendAsync(MsgType.CONDITION_ORDERLINE, ConditionInteractHelper.ToHevoString(template));
            txtDrawing.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// The drawn line's order, kept apart from the window so it can be reached without WPF.
    /// </summary>
    internal static class ConditionLineTemplate
    {
        /// <summary>
        /// The order a drawn line stands for: open, or close (a reverse is a close that opens the
        /// other side afterwards), with no ID, condition or price yet.
        /// </summary>
        internal static CondiOrderInfo BuildLineTemplate(Code_F code, OrderSide side, bool open, bool reverse, int volume, OrderType orderType, BrokerAccount account)
        {
            return new CondiOrderInfo
            {
                ConditionID = string.Empty,
                Symbol = code.InstrumentId,
                Exchange = code.Exchange,
                Condition = string.Empty,
                OrderSide = side,
                Offset = open ? Offset.Open : Offset.Close,
                Volume = volume,
                OrderType = orderType,
                IsReverse = !open && reverse,
                BrokerAccount = account,
            };
        }
    }
}
