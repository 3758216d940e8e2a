/*
 * A small popup tip that shows a message beside a chosen element and closes itself after a set
 * time, one second by default. Each ShowTip call restarts the timer, so a repeated tip gets its
 * full time again. The timer fires on a worker thread, so the close is passed to the UI
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Flight.Sdk;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// 价格盘键盘模式，当前为鼠标单击下的弹出提示
    /// </summary>
    public class TipBox : Border
    {
        private Popup popTip = new Popup() { AllowsTransparency = true };
        /// <summary>
        /// Text block for the message; the second constructor replaces it with the caller's block.
        /// </summary>
        private TextBlock tblockTip = new TextBlock()
        {
            Padding = new Thickness(13, 2, 13, 2),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
        };
        //浮动提示计时器
        private System.Timers.Timer timer = new System.Timers.Timer();
        //浮动提示计时器的时间
        private int _timerInterval = 1000;

        /// <summary>
        /// Builds the default look: the message sits in a rounded, accent-coloured border.
        /// </summary>
        public TipBox(string message)
        {
            tblockTip.Text = message;
            tblockTip.SetForegroundKey(BrushKeys.Text);
            tblockTip.SetResourceReference(TextBlock.FontSizeProperty, FontKeys.Normal);
            Border broder = new Border() { CornerRadius = new CornerRadius(13) };
            broder.SetBackgroundKey(BrushKeys.AccentStatic);
            broder.Child = tblockTip;
            popTip.Child = broder;
            timer.Interval = _timerInterval;
            timer.Elapsed += OnTipTimerElapsed;
        }
        /// <summary>
        /// A tip shown in a popup child built by the caller; its text is written into the caller's
        /// text block.
        /// </summary>
        /// <param name="message">初始提示内容</param>
        /// <param name="popupChild">浮层内容</param>
        /// <param name="messageBlock">浮层中显示提示内容的文本</param>
        public TipBox(string message, UIElement popupChild, TextBlock messageBlock)
        {
            tblockTip = messageBlock;
            tblockTip.Text = message;
            popTip.Child = popupChild;
            timer.Interval = _timerInterval;
            timer.Elapsed += OnTipTimerElapsed;
        }
        /// <summary>
        /// 设置提示框的显示时间
        /// </summary>
        public int TimerInterval
        {
            get
            {
                return _timerInterval;
            }
            set
            {
                // Timer.Interval is in milliseconds, so the default 1000 keeps the tip for one
                // second.
                _timerInterval = value;
                timer.Interval = _timerInterval;
            }
        }
        /// <summary>
        /// System.Timers.Timer runs this off the UI thread, so the popup is closed through the
        /// dispatcher.
        /// </summary>
        private void OnTipTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => { popTip.IsOpen = false; }), null);
            timer.Stop();
        }
        /// <summary>
        /// 显示提示内容
        /// </summary>
        /// <param name="relativeElement">基准元素</param>
        /// <param name="placementMode">显示位置</param>
        public void ShowTip(UIElement relativeElement, PlacementMode placementMode)
        {
            this.popTip.PlacementTarget = relativeElement;
            this.popTip.Placement = placementMode;
            popTip.IsOpen = true;
            // Stop then Start resets the countdown even while a tip is already showing.
            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// 显示指定的提示内容
        /// </summary>
        /// <param name="relativeElement">基准元素</param>
        /// <param name="placementMode">显示位置</param>
        /// <param name="message">提示内容</param>
        public void ShowTip(object relativeElement, PlacementMode placementMode, string message)
        {
            tblockTip.Text = message;
            ShowTip(relativeElement as UIElement, placementMode);
        }

        /// <summary>
        /// 关闭提示
        /// </summary>
        public void CloseTip()
        {
            // Closes at once; the running timer still fires later and closes it again.
            popTip.IsOpen = false;
        }
    }
}
