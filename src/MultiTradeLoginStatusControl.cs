/*
 * Shows a login-state indicator next to a colored text label in one horizontal row. LoginStatus is
 * bound into the inner TradeLoginStatusControl and, through its change callback, also picks the
 * label's text and color. A value of 2 shows the logged-in text in green, 1 shows the in-progress
 * text in the C2 brush, and every other value shows the not-logged-in text in red.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Flight.CommonControls;
using Privotec.UI;
using Privotec.UI.Controls;

namespace Flight.FutureTrader
{
    public class MultiTradeLoginStatusControl : StackPanel
    {
        public int LoginStatus
        {
            get { return (int)GetValue(LoginStatusProperty); }
            set { SetValue(LoginStatusProperty, value); }
        }

        /// <summary>
        /// The default of -1 raises no change callback, so the constructor sets the not-logged-in
        /// text and color itself to match it.
        /// </summary>
        public static readonly DependencyProperty LoginStatusProperty =
            DependencyProperty.Register("LoginStatus", typeof(int), typeof(MultiTradeLoginStatusControl), new PropertyMetadata(-1, OnLoginStatusChanged));


        TextBlock _txtLogin = new TextBlock() { Margin = new Thickness(4, 0, 0, 2) };
        TradeLoginStatusControl _loginStatusControl = new TradeLoginStatusControl() { Height = 12, Width = 12 };

        public MultiTradeLoginStatusControl()
        {
            Margin = new Thickness(8, 0, 0, 0);
            this.Orientation = Orientation.Horizontal;
            _txtLogin.Text = "未登录";
            _txtLogin.SetForegroundKey(BrushKeys.Red6);
            this.Children.Add(_loginStatusControl);
            this.Children.Add(_txtLogin);
            _loginStatusControl.Margin = new Thickness(0, 3, 0, 0);
            // The binding uses this control as its source, so the indicator follows every
            // LoginStatus change. This includes changes that leave the text the same, such as 0 to
            // -1.
            _loginStatusControl.SetBinding(TradeLoginStatusControl.MuiltTradeLoginStatusProperty, new Binding() { Source = this, Path = new PropertyPath(LoginStatusProperty) });
        }

        private static void OnLoginStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiTradeLoginStatusControl control = d as MultiTradeLoginStatusControl;
            if (control != null)
            {
                control.UpdateLoginStatus();
            }
        }

        void UpdateLoginStatus()
        {
            if (LoginStatus == 2)
            {
                _txtLogin.Text = "已登录";
                _txtLogin.SetForegroundKey(BrushKeys.Green6);
            }
            else
            {
                if (LoginStatus == 1)
                {
                    _txtLogin.Text = "登录中";
                    _txtLogin.SetForegroundKey(BrushKeys.C2);
                }
                else
                {
                    _txtLogin.Text = "未登录";
                    _txtLogin.SetForegroundKey(BrushKeys.Red6);
                }
            }
        }
    }
}
