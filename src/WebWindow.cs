/*
 * A borderless, draggable window that shows a web page in an embedded CEF browser, below a
 * 30-pixel title bar holding the given title and a system button group. The constructor builds the
 * layout, gets the address from urlType and starts navigation. Window_Closed releases the browser
 * when the window closes.
 */
using Hevo.CompositeControl;
using Hevo.Sdk.WebIntegration;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// webwindow.
    /// </summary>
    internal class WebWindow : TradeWindow
    {
        /// <summary>
        /// webbrowser.
        /// </summary>
        private CefWinformBrowser cefWinformBrowser;

        /// <summary>
        ///  Initializes a new instance of the <see cref="WebWindow"/> class.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="urlType"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public WebWindow(string title, UrlType urlType, int width = 596, int height = 700) : base(false)
        {
            this.HideCaptionBar();
            this.Height = height;
            this.Width = width;
            this.SetShowInTaskbar(true);
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.EnableDragging();

            DockPanel dock = new DockPanel();
            dock.SetBackgroundKey(BrushKeys.T1);
            // LastChildFill is off here so the system buttons stay docked on the right instead of
            // stretching. The outer dock keeps the default, so the browser border, added last,
            // fills the space under the bar.
            DockPanel dockBar = new DockPanel() { Height = 30, LastChildFill = false };
            dockBar.SetBackgroundKey(BrushKeys.F3);
            this.Title = title;
            Label lbTitle = new Label() { Content = title, FontWeight = FontWeights.ExtraBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
            dockBar.AddChild(lbTitle, Dock.Left);

            FlightSystemButtonGroup sysBtn = new FlightSystemButtonGroup();
            dockBar.AddChild(sysBtn, Dock.Right);

            dock.AddChild(dockBar, Dock.Top);

            this.cefWinformBrowser = new CefWinformBrowser();

            Border border = new Border() { BorderThickness = new Thickness(0) };
            border.Child = this.cefWinformBrowser;

            dock.Children.Add(border);
            this.Content = dock;

            this.Closed += new EventHandler(this.Window_Closed);

            // GetReplaceUrl turns the UrlType into the address. The address is stored on Url and
            // also passed to nagevite.
            string sUrl = HttpManager.GetReplaceUrl(urlType);
            this.cefWinformBrowser.Url = sUrl;
            this.cefWinformBrowser.nagevite(sUrl);
        }

        /// <summary>
        /// 关闭窗体时，释放浏览器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (this.cefWinformBrowser != null)
                {
                    this.cefWinformBrowser.CefDisposed();
                    // Clearing the field after CefDisposed stops this window from reaching the
                    // disposed browser again.
                    this.cefWinformBrowser = null;
                }
            }
            catch (Exception ex)
            {
                // Disposal errors are logged instead of thrown, so they never stop the window from
                // closing.
                APMLogger.AddTradeExceptionAndLocal(ex, "WebWindow.WebWindow_Closed", string.Format("{0}", ex));
            }
        }
    }
}
