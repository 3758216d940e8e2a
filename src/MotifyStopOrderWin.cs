/*
 * Dialog for editing an existing stop order of the stop-loss, stop-profit or break-even type. The
 * constructor creates the close button and a SetStopOrderWidget for the order's stop type, and
 * InitView places them under a title bar. If the caller passed no position, the constructor looks
 * one up on the side the order closes, then hands the order and position to the widget's LoadData.
 * The title text is chosen from the stop type, and closing is handled by the widget.
 */
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.Sdk.Condition;
using Flight.TradeCenter.DataCenter;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;

namespace Flight.FutureTrader
{
    public class MotifyStopOrderWin : Hevo.CompositeControl.TradeWindow
    {
        public MotifyStopOrderWin(Window parentWin, StopOrderInfo stopOrderInfo, BrokerAccount account = null, TradeGroup group = null, PositionInfo position = null)
            : base(false)
        {
            // Created before InitView runs, because InitView attaches its Click handler and adds
            // it to the title grid.
            closeButton = new FlightSystemButton(){ButtonType= FlightSystemButtonType.Close};
            HideCaptionBar();
            Owner = parentWin;
            Width = 580;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Created before InitView, which adds it to the dock; this means the widget exists
            // before any layout is built.
            setStopOrderWidget = new SetStopOrderWidget(this, stopOrderInfo.StopType,null,null);
            InitView();
            EnableDragging();
            if (position == null)
            {
                var posSide = stopOrderInfo.OrderSide == OrderSide.Buy ? PosSide.Short : PosSide.Long;//方向为买，平仓单为空
                // Looks up the position by the given account; when none matches, position stays
                // null and is passed to the widget as null.
                position = DataCenterManger.PositionCenter.Get(account).Find(x => x.Symbol == stopOrderInfo.Symbol && x.PosSide == posSide);
            }
            setStopOrderWidget.LoadData(stopOrderInfo, position);

            if (stopOrderInfo.StopType == StopType.StopLoss)
            {
                tbTitle.Text = "修改云止损单";
            }
            else if (stopOrderInfo.StopType == StopType.StopProfit)
            {
                tbTitle.Text = "修改云止盈单";
            }
            else if (stopOrderInfo.StopType == StopType.ProfitRisk)
            {
                tbTitle.Text = "修改云保本单";
            }

            // InitView has already set a nonempty default text, so Title is always set, and for
            // other stop types it keeps that default.
            if (!string.IsNullOrEmpty(tbTitle.Text))
            {
                Title = tbTitle.Text;
            }   
           
        }

        /// <summary>
        /// Closing is handed to the widget with false instead of closing the window directly.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            setStopOrderWidget.Close(false);
        }

        private TextBlock tbTitle;
        private FlightSystemButton closeButton;
        private SetStopOrderWidget setStopOrderWidget;
        private void InitView()
        {
            FontSize = 13;

            DockPanel dock = new DockPanel() { LastChildFill = true };
            dock.SetBackgroundKey(BrushKeys.F1);

            Grid gridTitle = new Grid()
            {
                Height = 28
            };
            gridTitle.SetBackgroundKey(BrushKeys.F3);
            dock.AddChildFLight(gridTitle, Dock.Top);

            // Added last, so LastChildFill lets the widget fill everything below the title bar.
            dock.Children.Add(setStopOrderWidget);

            tbTitle = new TextBlock
            {
                Text = "云损盈单",
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            tbTitle.SetForegroundKey(BrushKeys.C1);
            gridTitle.Children.Add(tbTitle);

            closeButton.HorizontalAlignment = HorizontalAlignment.Right;
            closeButton.Click += BtnCancel_Click;
            gridTitle.Children.Add(closeButton);

            HevoIcon iconToolTip = new HevoIcon("Geometry.Question")
            {
                Width = 12,
                Height = 12,
                Margin = new Thickness(0, 2, 32, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            string sToolTip = "1、损盈单不保证成交，50 % 的概率成交在对价，可能会存在1个或者多个点差。\n";
            sToolTip += "2、损盈单触发后，如果持仓数量不足，交易柜台会拒绝相应交易请求。\n";
            sToolTip += "3、损盈单在云端运行，不受软件开启或者关闭影响，同时会自动确认结算单。";
            iconToolTip.ToolTip = sToolTip;
            gridTitle.Children.Add(iconToolTip);
            Content = dock;
        }
    }
}
