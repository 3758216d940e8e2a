/*
 * Shows a horizontal row with the login status icon, set to its connecting state, next to a
 * smaller-font label, so the panel reads as a re-login-in-progress indicator.
 */
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    public class MulitLoggingControl : StackPanel
    {
        TradeLoginStatusControl _loginStatusControl = new TradeLoginStatusControl()
        {
            Margin = new Thickness(0, 5, 0, 0)
        };
        TextBlock _textBlock = new TextBlock()
        {
            Text = "正在重新登录",
            Margin = new Thickness(4, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        public MulitLoggingControl()
        {
            // Going from the default LoginFailed to Connect fires the status callback, which swaps
            // in the spinning connect icon.
            _loginStatusControl.MuiltTradeLoginStatus = ConnectStatus.Connect;
            _textBlock.SetFontSizeKey(Hevo.UI.FontKeys.Smaller);
            this.Orientation = Orientation.Horizontal;
            this.Children.Add(_loginStatusControl);
            this.Children.Add(_textBlock);
        }
    }
}
