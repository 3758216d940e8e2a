/*
 * Shows a modal error dialog holding the given data's text and the exception's message and full
 * ToString, with an OK button that closes it. One static Window holds the content and is replaced
 * after each dialog, since a closed WPF Window cannot be shown again.
 */
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.Windows
{
    public class ExceptionWindow : global::Hevo.CompositeControl.TradeWindow
    {
        /// <summary>
        /// data and ex are dereferenced directly, so null for either throws. A call made while the
        /// dialog is visible builds its controls, then returns without showing anything.
        /// </summary>
        public static void ShowDialog(object data, Exception ex)
        {
            string exMsg = data.ToString();
            TextBox textBox1 = new TextBox()
            {
                Margin = new Thickness(4),
                Text = exMsg,
                IsReadOnly = true,
            };
            TextBox textBox = new TextBox()
            {
                IsReadOnly = true,
                Margin = new Thickness(4),
                Text = ex.Message + "\n" + ex.ToString(),
            };
            Button btnOk = new Button()
            {
                Margin = new Thickness(128, 16, 128, 16),
                Content = "OK",
            };
            DockPanel dock = new DockPanel()
            {
                LastChildFill = true,
            };
            dock.AddChildFLight(textBox1, Dock.Top);
            dock.AddChildFLight(textBox, Dock.Top);
            dock.AddChildFLight(btnOk, Dock.Top);
            if (ExWindow.IsVisible)
                return;
            ExWindow.Content = dock;
            ExWindow.SetBackgroundKey(Hevo.UI.BrushKeys.L1);
            btnOk.Click += OKButton_Click;
            // ShowDialog blocks until the window closes. ExWindow is then replaced with a fresh
            // window of the same title, ready for the next call.
            ExWindow.ShowDialog();
            ExWindow = new Window()
            {
                Title = "期货交易发生异常",
                SizeToContent = SizeToContent.Height,
            };
        }

        static void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window that ExWindow refers to at click time. That is the one on screen,
            // because the replacement happens only after ShowDialog returns.
            ExWindow.Close();
        }
        static Window ExWindow = new Window()
        {
            Title = "期货交易发生异常",
            SizeToContent = SizeToContent.Height,
        };
        public ExceptionWindow() : base(false)
        {

        }
    }
}
