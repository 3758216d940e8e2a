/*
 * Shows a failed-login row: the status icon in its default failed state, a small label, and a
 * retry button that calls whatever ReStartLogin holds.
 */
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    public class MultiLoginFailedControl : StackPanel
    {
        TradeLoginStatusControl _loginStatusControl = new TradeLoginStatusControl()
        {
            Margin = new Thickness(0, 5, 0, 0)
        };
        TextBlock _textBlock = new TextBlock()
        {
            Text = "登录失败",
            Margin = new Thickness(4, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        Button _btnRestart = new Button()
        {
            Content = "重新登录",
            Margin = new Thickness(4, 0, 0, 1),
            Width = 60,
            Height = 18,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalContentAlignment = VerticalAlignment.Center
        };

        /// <summary>
        /// Callback for the retry button, assigned by the owner; if it is left null, a click does
        /// nothing.
        /// </summary>
        public Action ReStartLogin;
        public MultiLoginFailedControl()
        {
            _btnRestart.SetBackgroundKey(Hevo.UI.BrushKeys.Blue4);
            _btnRestart.SetForegroundKey(Hevo.UI.BrushKeys.C1);
            _btnRestart.SetFontSizeKey(FontKeys.Smaller);
            _btnRestart.SetValue(StyleProperty, ResourcesManager.Current.TradeResources["BtnDefault"]);
            _textBlock.SetFontSizeKey(FontKeys.Smaller);
            this.Orientation = Orientation.Horizontal;
            // The horizontal panel lays out its children left to right: icon, label, then button.
            this.Children.Add(_loginStatusControl);
            this.Children.Add(_textBlock);
            this.Children.Add(_btnRestart);
            // ReStartLogin is read when the button is clicked, so the owner may assign it after
            // construction.
            _btnRestart.Click += BtnRestart_Click;

        }

        private void BtnRestart_Click(object sender, RoutedEventArgs e)
        {
            ReStartLogin?.Invoke();
        }
    }
}
