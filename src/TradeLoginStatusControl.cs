/*
 * Shows one icon for a login state: a spinning connect icon, a success icon or a failure icon,
 * chosen from MuiltTradeLoginStatus by comparing it with the ConnectStatus codes. Each change
 * clears the panel and adds the matching icon. A one-second rotation runs on the connect icon's
 * transform.
 */
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Flight.FutureTrader
{
    public class TradeLoginStatusControl : StackPanel
    {
        HevoIcon _hevoIconLoginSuncess = new HevoIcon("DrawingGroup.LoginSuccess", Hevo.UI.BrushKeys.Green6, Hevo.UI.BrushKeys.Green6)
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            SizePattern = IconSizePattern.Normal
        };


        HevoIcon _hevoIconLoginFail = new HevoIcon("DrawingGroup.LoginFail", Hevo.UI.BrushKeys.Red6, Hevo.UI.BrushKeys.Red6)
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            SizePattern = IconSizePattern.Normal
        };


        HevoIcon _hevoIconLoginConect = new HevoIcon("DrawingGroup.Connect", Hevo.UI.BrushKeys.C2, Hevo.UI.BrushKeys.C2)
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            SizePattern = IconSizePattern.Normal
        };
        private DoubleAnimation doubleAnimation;

        /// <summary>
        /// Integer status code, LoginFailed by default. Any value other than Connect or
        /// LoginSuccess shows the failure icon.
        /// </summary>
        public int MuiltTradeLoginStatus
        {
            get { return (int)this.GetValue(MuiltTradeLoginStatusProperty); }
            set { this.SetValue(MuiltTradeLoginStatusProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MuiltTradeLoginStatus.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MuiltTradeLoginStatusProperty =
            DependencyProperty.Register("MuiltTradeLoginStatus", typeof(int), typeof(TradeLoginStatusControl), new PropertyMetadata(ConnectStatus.LoginFailed, OnMuiltTradeLoginStatusChanged));

        private static void OnMuiltTradeLoginStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as TradeLoginStatusControl;
            if (view != null)
            {
                view.UpdateOnMuiltTradeLoginStatusChanged();
            }
        }

        /// <summary>
        /// Shared transform for the connect icon; the rotation runs on it whether or not the icon
        /// is in the panel.
        /// </summary>
        readonly RotateTransform _rotateTransform = new RotateTransform();
        public TradeLoginStatusControl()
        {
            // The default LoginFailed raises no change callback, so the failure icon is added here
            // to match it.
            this.Children.Add(_hevoIconLoginFail);
            CreateDoubleAnimation();
            _hevoIconLoginConect.RenderTransform = _rotateTransform;
            _hevoIconLoginConect.RenderTransformOrigin = new Point(0.5, 0.5);
            // Starting the rotation here means the icon is already turning when a later Connect
            // status adds it.
            _rotateTransform.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);
        }

        private void CreateDoubleAnimation()
        {
            doubleAnimation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
            doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
        }


        private void UpdateOnMuiltTradeLoginStatusChanged()
        {
            // Clearing first keeps exactly one icon in the panel. Example: status 1 shows the
            // spinning connect icon, 2 the success icon, and 0 or 5 the failure icon.
            this.Children.Clear();
            if (this.MuiltTradeLoginStatus == ConnectStatus.Connect)
            {
                this.Children.Add(_hevoIconLoginConect);
                // Calling BeginAnimation again restarts the rotation from 0 each time Connect is
                // set.
                _rotateTransform.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);
            }
            else if (this.MuiltTradeLoginStatus == ConnectStatus.LoginSuccess)
            {

                this.Children.Add(_hevoIconLoginSuncess);
            }
            else
            {
                this.Children.Add(_hevoIconLoginFail);
            }

        }
    }

    /// <summary>
    /// Integer codes compared with MuiltTradeLoginStatus. Because the property holds an int, any
    /// value can be set, and any value other than these three shows the failure icon like
    /// LoginFailed.
    /// </summary>
    public class ConnectStatus
    {
        /// <summary>
        /// 登录失败
        /// </summary>
        public const int LoginFailed = 0;

        /// <summary>
        /// 连接中
        /// </summary>
        public const int Connect = 1;

        /// <summary>
        ///  登录成功
        /// </summary>
        public const int LoginSuccess = 2;
    }
}
