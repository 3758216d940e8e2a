/*
 * Shows a stop-confirmation message with an icon and two buttons. It raises Close with true for
 * the confirm button and false for the cancel button, and SetContent replaces only the texts it is
 * given.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Hevo.UI;
using Hevo.UI.Controls;

namespace Flight.FutureTrader.CustomControls.Strategy
{
    public partial class StrategyStopConfirmPage : StackPanel
    {
        /// <summary>
        /// The argument is true for the confirm button and false for cancel. The page does not
        /// close anything itself, so the host must react to this event.
        /// </summary>
        public event Action<bool> Close;
        private int interval = 15;

        private Timer _timer;

        public StrategyStopConfirmPage()
        {
            InitializeComponent();
            HevoIcon icon = new HevoIcon("DrawingGroup.About", BrushKeys.Gold7, BrushKeys.Gold7)
            {
                SizePattern = IconSizePattern.Size12,
            };
            gridIcon.Children.Add(icon);
        }

        public void SetContent(string message, string okBtnContent, string cancelBtnContent)
        {
            // Null or empty arguments keep the current text, so a caller can change only the
            // message and leave the button labels as they are.
            if (!string.IsNullOrEmpty(message))
            {
                txtMessage.Text = message;
            }
            if (!string.IsNullOrEmpty(okBtnContent))
            {
                btnClose.Content = okBtnContent;
            }
            if (!string.IsNullOrEmpty(cancelBtnContent))
            {
                btnCancel.Content = cancelBtnContent;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close?.Invoke(true);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close?.Invoke(false);
        }
    }
}
