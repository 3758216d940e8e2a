/*
 * Wraps StrategyStopConfirmPage in a small captionless window, centred on screen and owned by the
 * main application window. Its title and header are built from the strategy type's description.
 * When the page reports a button choice, that choice becomes the window's DialogResult and the
 * window closes, so a caller that shows it with ShowDialog reads the user's answer.
 */
using System.Windows;
using System.Windows.Controls;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using Hevo.CompositeControl;
using Flight.TradeCenter.Strategy;

namespace Flight.FutureTrader.CustomControls.Strategy
{
    public class StrategyStopConfirmWindow : TradeWindow
    {
        private StrategyStopConfirmPage page;

        /// <summary>
        /// 策略类型
        /// </summary>
        /// <param name="strategyType">策略类型</param>
        public StrategyStopConfirmWindow(StrategyType strategyType) : base(false)
        {
            HideCaptionBar();
            this.Height = 150;
            this.Width = 360;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            EnableDragging();
            // Owning the window by the main window keeps it tied to that window instead of
            // standing alone.
            Owner = Application.Current.MainWindow;

            StackPanel stack = new StackPanel();
            stack.SetBackgroundKey(BrushKeys.F1);
            stack.SetResourceReference(Control.ForegroundProperty, BrushKeys.C1);

            Title = strategyType.GetDescription() + "提示";

            DockPanel panel = new DockPanel()
            {
                Height = 30,
                LastChildFill = false
            };
            panel.SetBackgroundKey(BrushKeys.F3);

            Label label = new Label()
            {
                Content = strategyType.GetDescription() + "结束提示",
                FontWeight = FontWeights.ExtraBold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            panel.AddChild(label, Dock.Left);
            stack.Children.Add(panel);

            page = new StrategyStopConfirmPage();
            page.Close += Page_Close;
            stack.Children.Add(page);
            Content = stack;
        }

        /// <summary>
        /// The button texts default to empty, and the page treats empty as keep the current label.
        /// </summary>
        public void SetContent(string message, string okBtnContent = "", string cancelBtnContent = "")
        {
            page.SetContent(message, okBtnContent, cancelBtnContent);
        }

        private void Page_Close(bool result)
        {
            // The DialogResult is set before Close, so whoever opened the dialog gets true for
            // confirm and false for cancel.
            this.DialogResult = result;
            this.Close();
        }
    }
}
