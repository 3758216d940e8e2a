/*
 * Wraps StrategyStopedPage in a centered, draggable dialog owned by the main window, with a custom
 * title row and close button. The window is 140 pixels narrower when no position is passed. The
 * page's Close(bool) becomes the DialogResult before the window closes. QryTradeInfo starts
 * ShowTradeInfo on a background task and closes the window. Each of these paths disposes the page
 * first, ending its timer and quote subscription.
 */
using Flight.TradeCenter.Strategy;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;

namespace Flight.FutureTrader.CustomControls.Strategy
{
    public class StrategyStopedWindow : TradeWindow
    {
        private StrategyStopedPage _page;
        public event Action ShowTradeInfo;
        public StrategyStopedWindow(string message, string stopStrategyMode, StrategyRunningInfo runningInfo, PositionInfo position = null, bool autoClosePosition = false)
            : base(false)
        {
            HideCaptionBar();
            this.Height = 229;
            this.Width = 434;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            EnableDragging();

            // An owned window stays above its owner, the application's main window.
            this.Owner = Application.Current.MainWindow;

            this.FontSize = 12;
            StackPanel panel = new StackPanel();
            panel.SetBackgroundKey(BrushKeys.F1);
            panel.SetResourceReference(Control.ForegroundProperty, BrushKeys.C1);

            this.Title = "策略结束提示";
            DockPanel titlePanel = new DockPanel() { Height = 30, LastChildFill = false };
            titlePanel.SetBackgroundKey(BrushKeys.F3);
            Label lblTitle = new Label()
            {
                Content = "网格策略结束提示",
                FontWeight = FontWeights.ExtraBold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            titlePanel.AddChild(lblTitle, Dock.Left);
            titlePanel.AddChild(this.closeButton, Dock.Right);
            closeButton.Click += CloseButton_Click;

            panel.Children.Add(titlePanel);

            if (position == null)
            {
                this.Width = this.Width - 140;
            }

            _page = new StrategyStopedPage(message, stopStrategyMode, runningInfo, position, autoClosePosition);
            _page.Close += Page_Close;
            _page.QryTradeInfo += Page_QryTradeInfo;
            panel.Children.Add(_page);

            this.Content = panel;
        }

        private void Page_QryTradeInfo()
        {
            if (ShowTradeInfo != null)
            {
                // Task.Run runs the subscribers on the thread pool and closing does not wait for
                // them, so a handler that touches the UI must go through a dispatcher itself.
                System.Threading.Tasks.Task.Run(ShowTradeInfo);
            }
            _page.Dispose();
            this.Close();
        }

        public void ShowQryTradeEntry()
        {
            _page.VisibleTradeButton();
        }

        private void Page_Close(bool result)
        {
            // The page's bool becomes the result seen by a ShowDialog caller, and then the shared
            // close path disposes the page.
            this.DialogResult = result;
            this.CloseButton_Click(null, null);
        }

        /// <summary>
        /// This field initializer runs before the constructor body, so the button exists when the
        /// constructor docks it, even though it is declared further down.
        /// </summary>
        public FlightSystemButton closeButton = new FlightSystemButton { ButtonType = FlightSystemButtonType.Close };
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Disposing before closing stops the countdown and quote updates, so no Close or label
            // update arrives after the window is gone.
            _page.Dispose();
            this.Close();
        }
    }
}
