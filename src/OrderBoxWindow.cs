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
using Hevo.UI;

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

        private readonly FlightSystemButton closeButton = new FlightSystemButton()
        {
            ButtonType = FlightSystemButtonType.Close
        };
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
            HideCaptionBar();
            Owner = AppManager.GetInstance().ParentWindow;
            Width = 300;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = Owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            SetResourceReference(Control.FontSizeProperty, FontKeys.Small);

            InitView();
            EnableDragging();
            EnableEscapeQuit();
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
            StackPanel root = new StackPanel { Orientation = Orientation.Vertical };
            root.SetBackgroundKey(BrushKeys.F1);
            root.SetResourceReference(Control.ForegroundProperty, BrushKeys.C1);

            DockPanel header = new DockPanel { Height = 30, LastChildFill = false };
            header.SetBackgroundKey(BrushKeys.F3);
            header.AddChildFLight(new Label { Content = "点价下单", FontWeight = FontWeights.ExtraBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) }, Dock.Left);
            header.AddChildFLight(closeButton, Dock.Right);
            closeButton.Click += (sender, e) => Close();
            root.Children.Add(header);

            Grid grid = new Grid { Margin = new Thickness(20, 12, 20, 0) };
            grid.AddColumns(new GridLength(60), new GridLength(1, GridUnitType.Star));
            grid.AddRows(new GridLength(32), new GridLength(32), new GridLength(32), new GridLength(32), new GridLength(32));

            StackPanel sidePanel = new StackPanel { Orientation = Orientation.Horizontal };
            sidePanel.Children.Add(rbBuy);
            sidePanel.Children.Add(rbSell);
            StackPanel offsetPanel = new StackPanel { Orientation = Orientation.Horizontal };
            offsetPanel.Children.Add(rbOpen);
            offsetPanel.Children.Add(rbClose);

            grid.AddChildFLight(MakeLabel("合约"), 0, 0);
            grid.AddChildFLight(txtCode, 1, 0);
            grid.AddChildFLight(MakeLabel("方向"), 0, 1);
            grid.AddChildFLight(sidePanel, 1, 1);
            grid.AddChildFLight(MakeLabel("开平"), 0, 2);
            grid.AddChildFLight(offsetPanel, 1, 2);
            grid.AddChildFLight(MakeLabel("价格"), 0, 3);
            grid.AddChildFLight(inputPrice, 1, 3);
            grid.AddChildFLight(MakeLabel("手数"), 0, 4);
            grid.AddChildFLight(inputVolume, 1, 4);
            root.Children.Add(grid);
            root.Children.Add(txtAutoStop);

            rbOpen.Checked += (sender, e) => UpdateAutoStopTip();
            rbClose.Checked += (sender, e) => UpdateAutoStopTip();

            DockPanel buttons = new DockPanel { LastChildFill = false, Margin = new Thickness(20, 12, 20, 12) };
            Controls.DialogButton btnCancel = new Controls.DialogButton { Content = "取消", Width = 70, Height = 24 };
            Controls.OkButton btnOk = new Controls.OkButton { Content = "下单", Width = 70, Height = 24, Margin = new Thickness(0, 0, 10, 0) };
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

        /// <summary>
        /// Lots below 1 take the account's default lots; a side or offset that names no value
        /// leaves the current choice.
        /// </summary>
        private async void FillBox(double price, double volume, string symbol, string orderSide, string offset)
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
            inputVolume.Text = volume >= 1 ? ((int)volume).ToString() : (await TradeHelper.GetDefaultVolume(_code, TradeCallerManager.Main?.BrokerAccount)).ToString();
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
