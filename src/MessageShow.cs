/*
 * Builds every modal prompt of the module through one private ShowDialog: each public entry point
 * creates a fresh TradeWindow, fills a prompt control with its texts and hands both over.
 * ShowDialog gives the window a fixed width and picks an owner, either the one given or else the
 * active or main window. It then pins the window under a target control through
 * LocateWindowLikePopup, or centres it. The bool-returning entry points turn WPF's nullable dialog
 * result into true only on an explicit accept, while ShowPrompt and ShowRisk pass the nullable
 * result through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Privotec.CompositeControl;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 模块的消息弹窗：提示、警告、下单撤单确认、可"不再提示"的询问，以及按钮旁弹出窗体的定位
    /// </summary>
    public static class MessageShow
    {
        /// <summary>
        /// These defaults are const because they serve as optional-parameter defaults, which C#
        /// requires to be compile-time constants.
        /// </summary>
        private const string DefaultTitle = "提示";
        private const string DefaultOkText = "确定";
        private const string DefaultCancelText = "取消";

        /// <summary>
        /// 单按钮提示框
        /// </summary>
        /// <param name="message">提示内容</param>
        /// <param name="ownerElement">所属窗体，为空时取当前活动窗体或主窗体</param>
        /// <param name="targetArea">触发提示的控件，给出时提示框弹在它的下方</param>
        /// <param name="okText">按钮文字</param>
        public static void ShowTip(string message, Window ownerElement = null, FrameworkElement targetArea = null, string okText = DefaultOkText)
        {
            // Only the accept button's text is set here, and the dialog result is discarded, so
            // the call just blocks until the tip is closed.
            MessageBoxControl control = new MessageBoxControl(message, MessageBoxButtonType.Yes);
            control.accept_button.Content = okText;
            ShowDialog(new TradeWindow(false), control, DefaultTitle, ownerElement, targetArea);
        }

        /// <summary>
        /// 警告询问框（确定/取消），确定时返回true
        /// </summary>
        public static bool ShowWarn(string message, Window owner = null, FrameworkElement targetArea = null, MessageBoxButtonType buttonType = MessageBoxButtonType.YesOrNo)
        {
            return Warn(new TradeWindow(false), message, DefaultOkText, DefaultCancelText, DefaultTitle, owner, targetArea, buttonType);
        }

        /// <summary>
        /// 警告询问框，按钮文字和标题由调用者给出，确定时返回true
        /// </summary>
        public static bool ShowWarn(string message, string okText, string cancelText, string title, Window owner = null, FrameworkElement targetArea = null, MessageBoxButtonType buttonType = MessageBoxButtonType.YesOrNo)
        {
            return Warn(new TradeWindow(false), message, okText, cancelText, title, owner, targetArea, buttonType);
        }

        /// <summary>
        /// 警告询问框，确定时返回true；window 返回弹出的窗体，供调用者在关闭后查看（如是否点了标题栏的关闭按钮）
        /// </summary>
        public static bool ShowWarn(ref TradeWindow window, string message, Window owner = null, FrameworkElement targetArea = null, MessageBoxButtonType buttonType = MessageBoxButtonType.YesOrNo)
        {
            // The window is assigned to the ref argument before the dialog opens, so the caller
            // still holds it after ShowDialog returns and can inspect it.
            window = new TradeWindow(false);
            return Warn(window, message, DefaultOkText, DefaultCancelText, DefaultTitle, owner, targetArea, buttonType);
        }

        /// <summary>
        /// 下单、撤单确认框：显示动作和各项内容，确定时返回true。
        /// 用户勾选过"不再提示"（下单确认设置为"false"）时不再弹出，直接返回true
        /// </summary>
        /// <param name="title">动作名称，如"撤单"</param>
        /// <param name="lines">逐项显示的内容</param>
        /// <param name="targetArea">触发的按钮，给出时确认框弹在它的下方</param>
        /// <param name="tradeType">交易类型；各类型的确认方式相同</param>
        /// <param name="ownerWindow">所属窗体</param>
        public static bool QuesionAction(string title, List<string> lines, FrameworkElement targetArea = null, TradeType tradeType = TradeType.None, Window ownerWindow = null)
        {
            // A skipped confirmation returns true, so the caller goes on as if the user had
            // accepted; the same OrderConfirm key is checked whatever tradeType is passed.
            if (IsNoMoreShow(ConfigureKeys.OrderConfirm))
            {
                return true;
            }
            TradeActionControl control = new TradeActionControl(title, lines);
            control.accept_button.Content = DefaultOkText;
            control.refuse_button.Content = DefaultCancelText;
            // Comparing with true maps both false (refused) and null (closed with no result) to
            // false.
            return ShowDialog(new TradeWindow(false), control, DefaultTitle, ownerWindow, targetArea) == true;
        }

        /// <summary>
        /// 可"不再提示"的询问框，返回对话框结果（是否已选"不再提示"由调用者先查）
        /// </summary>
        /// <param name="message">询问内容</param>
        /// <param name="title">标题</param>
        /// <param name="okText">确定按钮文字，空时为"确定"</param>
        /// <param name="cancelText">取消按钮文字，空时为"取消"</param>
        /// <param name="configKey">"不再提示"复选框对应的设置Key，空时不显示复选框</param>
        /// <param name="owner">所属窗体</param>
        public static bool? ShowPrompt(string message, string title, string okText, string cancelText, string configKey, Window owner)
        {
            return ShowPrompt(new MessagePromptControl(message, okText, cancelText, configKey), title, owner);
        }

        /// <summary>
        /// 以调用者创建的询问控件弹框，返回对话框结果
        /// </summary>
        public static bool? ShowPrompt(MessagePromptControl prompt, string title, Window owner)
        {
            // targetArea is passed as null, so a prompt is centred on its owner, or on the screen
            // when no owner can be found.
            return ShowDialog(new TradeWindow(false), prompt, title, owner, null);
        }

        /// <summary>
        /// 风险提示框，返回对话框结果。
        /// 勾选"不再提示"并确定时，保存设置后以 configKey 调用 noMoreShow
        /// </summary>
        public static bool? ShowRisk(string message, string title, string configKey, Window owner, Action<string> noMoreShow)
        {
            // Both button texts are passed empty, and the lambda captures configKey so the caller
            // learns which setting was switched off; a null noMoreShow is simply skipped.
            MessagePromptControl prompt = new MessagePromptControl(message, "", "", configKey, () => noMoreShow?.Invoke(configKey));
            return ShowDialog(new TradeWindow(false), prompt, title, owner, null);
        }

        /// <summary>
        /// 把窗体像Popup一样放在 anchor 控件的指定一侧（屏幕坐标）
        /// </summary>
        public static void LocateWindowLikePopup(FrameworkElement anchor, Window window, WindowPlacement placement)
        {
            // PointToScreen gives device pixels while Left/Top are device-independent units.
            Point topLeft = anchor.PointToScreen(new Point(0, 0));
            // At 150% scaling a device point (300, 200) becomes (200, 133.33) here; the anchor
            // must be displayed, since PresentationSource.FromVisual gives null for a visual with
            // no presentation source.
            topLeft = PresentationSource.FromVisual(anchor).CompositionTarget.TransformFromDevice.Transform(topLeft);

            // A window not shown yet has no actual size, so its set size is used when there is one.
            double width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
            // From ShowDialog the width is the fixed 300 while Height is unset, so height falls
            // back to ActualHeight, which is 0 before the window is shown; only the Top placement
            // uses it.
            double height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;

            // Worked example: anchor at (500, 100) units, 80 wide and 24 high, window 300 wide:
            // Left puts the window's Left at 200, Right at 580, and Bottom sets Top to 124.
            switch (placement)
            {
                case WindowPlacement.Left:
                    window.Left = topLeft.X - width;
                    window.Top = topLeft.Y;
                    break;
                case WindowPlacement.Right:
                    window.Left = topLeft.X + anchor.ActualWidth;
                    window.Top = topLeft.Y;
                    break;
                case WindowPlacement.Top:
                    window.Left = topLeft.X;
                    window.Top = topLeft.Y - height;
                    break;
                // Bottom and any other placement value put the window under the anchor with their
                // left edges aligned.
                default:
                    window.Left = topLeft.X;
                    window.Top = topLeft.Y + anchor.ActualHeight;
                    break;
            }
        }

        /// <summary>
        /// Takes the window from its caller so the ref overload of ShowWarn can hand the same
        /// instance back.
        /// </summary>
        private static bool Warn(TradeWindow window, string message, string okText, string cancelText, string title, Window owner, FrameworkElement targetArea, MessageBoxButtonType buttonType)
        {
            MessageBoxControl control = new MessageBoxControl(message, buttonType);
            control.accept_button.Content = okText;
            control.refuse_button.Content = cancelText;
            return ShowDialog(window, control, title, owner, targetArea) == true;
        }

        // The prompt controls write "false" under their key when the user ticks "don't show again".
        private static bool IsNoMoreShow(string configKey)
        {
            // Only the exact string "false" suppresses a prompt, compared ordinally so case
            // matters; an empty or null key never does.
            return !string.IsNullOrEmpty(configKey) && SettingManager.Instance.GetValue(configKey, "true", true) == "false";
        }

        /// <summary>
        /// 在窗体中模态显示内容：所属窗体为空时取当前活动窗体或主窗体；给出 targetArea 时弹在它的下方，否则居中
        /// </summary>
        private static bool? ShowDialog(TradeWindow window, FrameworkElement content, string title, Window owner, FrameworkElement targetArea)
        {
            // A null or empty title falls back to DefaultTitle.
            string caption = string.IsNullOrEmpty(title) ? DefaultTitle : title;
            window.Width = 300;
            window.MinHeight = 180;
            // Width is fixed at 300 while the height follows the content, never below 180.
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
            window.Content = content;
            // The owner is set before ShowDialog; GetDefaultOwner may still return null, which
            // leaves the window ownerless and centred on the screen below.
            window.Owner = owner ?? GetDefaultOwner();
            // As in the module's other tips, the caption is set once the window has loaded.
            window.Loaded += (sender, e) =>
            {
                window.SetTitleContent(caption);
                window.HideMaxAndMinBtn();
            };

            if (targetArea != null)
            {
                // Manual start location is needed, or WPF would replace the Left and Top computed
                // by LocateWindowLikePopup with a centred position.
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                LocateWindowLikePopup(targetArea, window, WindowPlacement.Bottom);
            }
            else
            {
                window.WindowStartupLocation = window.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            }
            // Blocks until the window closes; the result is null when it closes without
            // DialogResult being set.
            return window.ShowDialog();
        }

        private static Window GetDefaultOwner()
        {
            // With no WPF Application object there is no window list to search, so the dialog gets
            // no owner.
            if (Application.Current == null)
            {
                return null;
            }
            // The first active window wins; if none is active the main window is used, and that
            // may itself be null.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.IsActive)
                {
                    return window;
                }
            }
            return Application.Current.MainWindow;
        }
    }
}
