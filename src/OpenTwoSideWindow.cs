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
using Hevo.UI;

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

        private readonly FlightSystemButton closeButton = new FlightSystemButton()
        {
            ButtonType = FlightSystemButtonType.Close
        };
        private readonly ComboBox cboPriceType = new ComboBox { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120, Height = 24 };
        private readonly FlightNumberTextBoxSpin inputVolume = new FlightNumberTextBoxSpin { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, IsShowPopup = false, Text = "1", Width = 120, Height = 24 };

        public OpenTwoSideWindow(Window owner, string displayCode) : base(false)
        {
            _code = new Code_F(displayCode);
            HideCaptionBar();
            Owner = owner;
            Width = 300;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            SetResourceReference(Control.FontSizeProperty, FontKeys.Small);

            InitView();
            EnableDragging();
            EnableEscapeQuit();
            FillVolume();
        }

        private void InitView()
        {
            StackPanel root = new StackPanel { Orientation = Orientation.Vertical };
            root.SetBackgroundKey(BrushKeys.F1);
            root.SetResourceReference(Control.ForegroundProperty, BrushKeys.C1);

            DockPanel header = new DockPanel { Height = 30, LastChildFill = false };
            header.SetBackgroundKey(BrushKeys.F3);
            header.AddChildFLight(new Label { Content = "双向开仓", FontWeight = FontWeights.ExtraBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) }, Dock.Left);
            header.AddChildFLight(closeButton, Dock.Right);
            closeButton.Click += (sender, e) => Close();
            root.Children.Add(header);

            Grid grid = new Grid { Margin = new Thickness(20, 12, 20, 0) };
            grid.AddColumns(new GridLength(60), new GridLength(1, GridUnitType.Star));
            grid.AddRows(new GridLength(32), new GridLength(32), new GridLength(32));

            foreach (string priceType in PriceTypes)
            {
                cboPriceType.Items.Add(priceType);
            }
            cboPriceType.SelectedIndex = 0;

            grid.AddChildFLight(MakeLabel("合约"), 0, 0);
            grid.AddChildFLight(MakeLabel(_code.IsBad ? string.Empty : _code.InstrumentId + " " + _code.GetChineseName()), 1, 0);
            grid.AddChildFLight(MakeLabel("价格"), 0, 1);
            grid.AddChildFLight(cboPriceType, 1, 1);
            grid.AddChildFLight(MakeLabel("手数"), 0, 2);
            grid.AddChildFLight(inputVolume, 1, 2);
            root.Children.Add(grid);

            DockPanel buttons = new DockPanel { LastChildFill = false, Margin = new Thickness(20, 12, 20, 12) };
            Controls.DialogButton btnCancel = new Controls.DialogButton { Content = "取消", Width = 70, Height = 24 };
            Controls.OkButton btnOk = new Controls.OkButton { Content = "双向开仓", Width = 80, Height = 24, Margin = new Thickness(0, 0, 10, 0) };
            btnCancel.Click += (sender, e) => Close();
            btnOk.Click += BtnOk_Click;
            // Right-docked children stack inward, so Cancel goes first to sit rightmost.
            buttons.AddChildFLight(btnCancel, Dock.Right);
            buttons.AddChildFLight(btnOk, Dock.Right);
            root.Children.Add(buttons);

            Content = root;
        }

        private static TextBlock MakeLabel(string text)
        {
            return new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center };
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

            bool failed = false;
            foreach (SendOrderArg item in orderArgs)
            {
                var result = await StopLossOpenOperate.SendOrderAutoStop(account, item);
                if (result.IsError)
                {
                    failed = true;
                    MessageShow.ShowTip(result.ErrorMsg, this);
                }
            }
            if (!failed)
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
