/*
 * Hosts GridStrategySettingPage in a centered, draggable 381x200 window whose system caption is
 * hidden. A custom title row, with a bold label docked left and a close button docked right, sits
 * above the page. The page stores and reports its own settings, and the window only closes.
 */
using Flight.Sdk;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.CustomControls.Strategy
{
    public class GridStrategySettingWindow : TradeWindow
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the button already exists
        /// when the constructor docks it and attaches Click.
        /// </summary>
        public FlightSystemButton closeButton = new FlightSystemButton { ButtonType = FlightSystemButtonType.Close };

        public GridStrategySettingWindow()
            : base(false)
        {
            HideCaptionBar();
            Height = 200;
            Width = 381;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            EnableDragging();
            StackPanel panel = new StackPanel();
            panel.SetBackgroundKey(BrushKeys.F1);
            panel.SetResourceReference(Control.ForegroundProperty, BrushKeys.C2);
            this.FontSize = 13;
            // With LastChildFill off, the close button stays at its docked right edge instead of
            // stretching over the remaining width.
            DockPanel titlePanel = new DockPanel() { Height = 30, LastChildFill = false };
            titlePanel.SetBackgroundKey(BrushKeys.F3);
            Label lblTitle = new Label()
            {
                Content = "网格策略设置",
                FontWeight = FontWeights.ExtraBold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            titlePanel.AddChild(lblTitle, Dock.Left);
            titlePanel.AddChild(this.closeButton, Dock.Right);
            closeButton.Click += CloseButton_Click;

            panel.Children.Add(titlePanel);
            panel.Children.Add(new GridStrategySettingPage());

            this.Content = panel;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
