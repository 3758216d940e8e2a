/*
 * A borderless, resizable trading window that shows the main account's available funds, optionally
 * masked, and restores its saved size and position. The constructor reads the funds once,
 * subscribes to asset changes and places the window. Closing saves size and position in the text
 * form SetLocation parses, then unsubscribes. On Loaded, a guide popup under the question icon is
 * created only while the IsShowMouseOrderTips config value is empty. Dismissing it, opening
 * settings or hiding the window writes that value, so the tip stays off afterwards.
 */
using Hevo.CompositeControl;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.Util;
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Flight.Base;
using System.Windows.Threading;
using System.Globalization;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.FutureTrader.CustomControls;
using Flight.Sdk;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// MouseOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MouseOrderWindow : TradeWindow
    {
        /// <summary>
        /// Chooses whether tbMoney shows the number or the masked text; every writer of tbMoney
        /// reads it.
        /// </summary>
        private bool _isShowMoney = true;
        /// <summary>
        /// Last known available funds, floored to a whole number before display.
        /// </summary>
        private double _available =  0;
        /// <summary>
        /// Null until ShowSettingsTipMessage creates it, and reset to null once the tip is
        /// dismissed, so the visibility handler stops reopening it.
        /// </summary>
        private GuidePopup _tipSettingPop;

        public MouseOrderWindow()
            : base(false)
        {
            this.ResizeMode = ResizeMode.CanResize;
            Owner = Application.Current.MainWindow;
            HideCaptionBar();
            InitializeComponent();
            // Subscribed here and removed in Closing, so the shared asset center stops calling
            // into this window once it is closing.
            DataCenterManger.AssestCenter.OnAssetInfoChanged += AssestCenter_OnAssetInfoChanged;
            // With no main caller there is no account to look up, and the null falls back to 0
            // funds. Example: Available 1234.56 is shown as 1234.
            var assetInfo = TradeCallerManager.Main == null ? null : DataCenterManger.AssestCenter.Get(TradeCallerManager.Main.BrokerAccount);
            _available = Math.Floor(assetInfo?.Available ?? 0);
            tbMoney.Text = _isShowMoney ? $"(可用资金: {_available})" : "(可用资金: *****)";
            IsVisibleChanged += MouseOrderWindow_IsVisibleChanged;
            StateChanged += MouseOrderWindow_StateChanged;

            PreviewKeyDownAction += HotKeyHandle;

            // Runs before the window is shown, so the saved Left/Top or the CenterScreen fallback
            // takes effect on first display.
            SetLocation();
            Loaded += MouseOrderWindow_Loaded;
            Closing += MouseOrderWindow_Closing;
        }

        void HotKeyHandle(Hevo.Interface.HotkeyEnum hotkeyEnum, object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marking the key handled stops further processing of the hotkey once this window has
            // reacted to it.
            if (hotkeyEnum == Hevo.Interface.HotkeyEnum.MouseOrderOrderBuySell)
            {
                CustomHelper.OpenMouseOrderWindow();
                e.Handled = true;
            }
        }

        private void MouseOrderWindow_StateChanged(object sender, EventArgs e)
        {
            // Minimizing only closes the popup; it keeps the object and does not record the tip as
            // seen.
            if (WindowState == WindowState.Minimized)
            {
                if (_tipSettingPop != null) _tipSettingPop.IsOpen = false;
            }
        }

        private void MouseOrderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ShowSettingsTipMessage();
        }

        void MouseOrderWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the window closes the popup and records the tip as seen. Showing the window
            // again reopens the popup only if it has not been dismissed.
            if (_tipSettingPop != null)
            {
                if (IsVisible == false)
                {
                    _tipSettingPop.IsOpen = false;
                    FuncGuideConfigManager.instance.SetValue("IsShowMouseOrderTips", "Ture");
                }
                else
                {
                    _tipSettingPop.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// 新手设置提示框
        /// </summary>
        private void ShowSettingsTipMessage()
        {
            var value = FuncGuideConfigManager.instance.GetValue("IsShowMouseOrderTips");
            // Any non-empty stored value suppresses the tip, so the text written on dismissal only
            // needs to be non-empty.
            if (string.IsNullOrEmpty(value))
            {
                StackPanel tipControl = new StackPanel() { Orientation = Orientation.Horizontal };
                TextBlock tbTip = new TextBlock() { Text = "点击查看功能介绍" };
                var closeIcon = CreateCloseIcon();
                tipControl.Children.Add(tbTip);
                tipControl.Children.Add(closeIcon);

                _tipSettingPop = new GuidePopup()
                {
                    Topmost = false,
                    StaysOpen = true,
                    AllowsTransparency = true,
                    PopupAnimation = PopupAnimation.Slide,
                    Placement = PlacementMode.Bottom,
                    HorizontalOffset = -17
                };
                Hevo.UI.PopupHelper.SetPopupPlacementTarget(_tipSettingPop, this);
                var controltop = PopUpTipslHelper.GetTipPopupChildTop(tipControl, 300, 20);
                _tipSettingPop.Child = controltop;
                // The popup opens below the question icon, shifted 17 units to the left.
                _tipSettingPop.PlacementTarget = iconQuestion;
                _tipSettingPop.IsOpen = true;
            }
        }

        private HevoIcon CreateCloseIcon()
        {
            var closeIcon = new HevoIcon("DrawingGroup.CloseBtn")
            {
                SizePattern = IconSizePattern.PX12
            };
            closeIcon.MouseLeftButtonDown += Close_MouseLeftButtonDown;
            closeIcon.Cursor = Cursors.Hand;
            closeIcon.Margin = new Thickness(5, 0, 0, 0);
            return closeIcon;
        }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the tip as seen and releases the popup, so later visibility changes leave it
            // closed.
            FuncGuideConfigManager.instance.SetValue("IsShowMouseOrderTips", "Ture");
            if (_tipSettingPop != null)
            {
                _tipSettingPop.IsOpen = false;
                _tipSettingPop = null;
            }
        }

        /// <summary>
        /// 设置窗口的位置
        /// </summary>
        private void SetLocation()
        {
            //获取鼠标窗口的位置
            var pointStr = Flight.Sdk.PersonConfigManage.Instance.GetValue("0", "MouseWindowPoint");
            // Point.Parse reads the "x,y" text that Closing writes with invariant culture. If no
            // point is saved, or the window rectangle at that point is not within the screen, the
            // window is centered instead.
            if (!string.IsNullOrWhiteSpace(pointStr))
            {
                var point = Point.Parse(pointStr);
                //如果在屏幕范围内部
                if (ScreenHelper.IsPointWithinScreen(point, Width, Height))
                {
                    Left = point.X;
                    Top = point.Y;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            //设置窗口大小
            var sizeStr = Flight.Sdk.PersonConfigManage.Instance.GetValue("0", "MouseWindowSize");
            // Applied after placement, so the screen check above used the Width and Height in
            // effect before this line, not the saved size.
            if (!string.IsNullOrWhiteSpace(sizeStr))
            {
                var size = Size.Parse(sizeStr);
                this.Height = size.Height;
                this.Width = size.Width;
            }
        }

        private void MouseOrderWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //保存窗口大小
            Flight.Sdk.PersonConfigManage.Instance.SetValue("0", "MouseWindowSize", this.RenderSize.ToString(CultureInfo.InvariantCulture)); ;
            //保存窗口位置
            Flight.Sdk.PersonConfigManage.Instance.SetValue("0", "MouseWindowPoint", this.Left.ToString(CultureInfo.InvariantCulture) + "," + this.Top.ToString(CultureInfo.InvariantCulture)); 
            DataCenterManger.AssestCenter.OnAssetInfoChanged -= AssestCenter_OnAssetInfoChanged;
        }

        void AssestCenter_OnAssetInfoChanged(BrokerAccount account, AssetInfo assetInfo)
        {
            // Ignores changes for any account other than the current main one. The update is then
            // queued on the window's dispatcher, so _available and tbMoney are written on the UI
            // thread.
            if (TradeCallerManager.Main == null || account != TradeCallerManager.Main.BrokerAccount)
                return;
            Dispatcher.InvokeAsync(() =>
            {
                _available = Math.Floor(assetInfo.Available);
                tbMoney.Text = _isShowMoney ? $"(可用资金: {_available})" : "(可用资金: *****)";
            });
        }

        private void iconClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void iconSettings_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CbasCenter.SendCbas(545, FKeyInput.K_鼠标, FMouseInput.M_鼠标左键, new string[] { "旋风下单", "打开旋风下单设置" });
            // Records the tip as seen, then opens the shared settings window on its mouse-order
            // page. The account passed is null when no main caller exists.
            FuncGuideConfigManager.instance.SetValue("IsShowMouseOrderTips", "Ture");
            SettingPageWindow.GetInstance(TradeCallerManager.Main?.BrokerAccount).GotoPage(this, SettingType.MouseOrder);
        }

        private void FlightSystemButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void iconNotSee_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Flips the mask flag and swaps the icon's tooltip and geometry to match. The number
            // comes from the cached _available, so unmasking needs no new asset query.
            _isShowMoney = !_isShowMoney;
            var icon = sender as HevoIcon;
            if (_isShowMoney)
            {
                icon.ToolTip = "显示资金";
                icon.IconGeometry = (Geometry)Application.Current.Resources["Drawline.Tool.Hide"];
                tbMoney.Text = $"(可用资金: {_available})";
            }
            else
            {
                icon.ToolTip = "隐藏资金";
                icon.IconGeometry = (Geometry)Application.Current.Resources["Drawline.Tool.Visible"];
                tbMoney.Text = "(可用资金: *****)";
            }
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, hence this check. A double-click
            // restores the window to Normal instead of dragging it.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (e.ClickCount == 2)
                {
                    WindowState = WindowState.Normal;
                }
                else
                    DragMove();
            }
        }

        private void iconQuestion_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Works as a toggle: an open help WebWindow is closed, otherwise a new 596 by 700 one
            // owned by this window is shown. In both cases the tip popup is closed and released,
            // but the tip is not recorded as seen.
            var webWindow = AppManager.GetInstance().GetOpenedWin<WebWindow>();
            if (webWindow == null)
            {
                webWindow = new WebWindow("旋风下单使用说明", UrlType.ExplainMouseOrderUrl, 596, 700)
                {
                    Owner = this
                };
                webWindow.Show();
            }
            else
            {
                webWindow.Close();
            }
            if (_tipSettingPop != null)
            {
                _tipSettingPop.IsOpen = false;
                _tipSettingPop = null;
            }
        }
    }
}
