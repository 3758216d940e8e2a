/*
 * Prompt body hosted inside a window that shows a message with an icon, optional captions for its
 * two buttons, and an optional "don't show again" checkbox tied to a setting key. Each button
 * handler first closes the host window with a matching DialogResult and only then raises OkClick
 * or CancelClick, so subscribers run after the dialog has closed. The checkbox takes effect only
 * on OK, where it writes the key and calls the supplied callback.
 */
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// MessagePromptControl.xaml 的交互逻辑
    /// </summary>
    public partial class MessagePromptControl : Grid
    {
        #region 私有字段
        private string _configureKey;
        private Action _noMoreShow;
        #endregion

        /// <summary>
        /// 点击确定按钮触发
        /// </summary>
        public event Action OkClick;
        /// <summary>
        /// 点击取消按钮触发
        /// </summary>
        public event Action CancelClick;

        /// <summary>
        /// 消息提示控件
        /// </summary>
        public MessagePromptControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 消息提示控件
        /// </summary>
        /// <param name="message">Message的内容</param>
        /// <param name="btnOkContent">OK按钮的显示内容</param>
        /// <param name="btnCancelContent">Cancel按钮的显示内容</param>
        /// <param name="configureKey">复选框需要的Configure文件中的Key值，如果不为Null就表示要显示复选框并进行Configure配置</param>
        /// <param name="checkCallBack">退出复选框的操作，比如保存了什么东西</param>
        public MessagePromptControl(string message, string btnOkContent = "", string btnCancelContent = "", string configureKey = "", Action checkCallBack = null)
            : this()
        {
            this.txtMessage.Text = message;

            // Empty or null captions keep the button text set in the XAML.
            if (!string.IsNullOrEmpty(btnOkContent))
            {
                this.btnOK.Content = btnOkContent;
            }
            if (!string.IsNullOrEmpty(btnCancelContent))
            {
                this.btnCancel.Content = btnCancelContent;
            }
            // With the default empty key, the checkbox keeps its XAML visibility and _configureKey
            // stays null.
            if (!string.IsNullOrEmpty(configureKey))
            {
                _configureKey = configureKey;
                this.chkIgnore.Visibility = Visibility.Visible;
            }
            // Stored even when no key was given, but it is only called from btnOK_Click while the
            // checkbox is checked.
            _noMoreShow = checkCallBack;

            
            HevoIcon icon = new HevoIcon("DrawingGroup.About", BrushKeys.Gold7, BrushKeys.Gold7) { SizePattern = IconSizePattern.Default_16 };
            gridIcon.Children.Add(icon);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Finds the window that hosts this control from the clicked button, and the false
            // result goes back to that window's ShowDialog caller.
            Window window = Window.GetWindow(sender as DependencyObject);
            window.DialogResult = false;
            window.Close();
            if (CancelClick != null) CancelClick();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Ticking the box and then pressing Cancel saves nothing.
            if (chkIgnore.IsChecked == true)
            {
                //Configure保存Key
                Flight.Sdk.SettingManager.Instance.SetValue(_configureKey, "false");
                if (_noMoreShow != null)
                {
                    _noMoreShow();
                }
            }
            Window window = Window.GetWindow(sender as DependencyObject);
            window.DialogResult = true;
            window.Close();
            if (OkClick != null) OkClick();
        }
    }
}
