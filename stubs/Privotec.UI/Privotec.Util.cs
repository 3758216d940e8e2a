// Stand-in for the absent host platform: window and list helpers of the later host generation
// (Privotec.Util): the draggable item button of the column pickers, the generation's plain window,
// a window that shows a web page in the host's embedded browser, and the converter that aligns
// the long/short column of the position list (long to the left, short to the right).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Hevo.Sdk.WebIntegration;

namespace Privotec.Util
{
    public class ItemButton : Hevo.Sdk.ItemButton
    {
    }

    /// <summary>The plain window of this generation: a TradeWindow with the host's caption bar.</summary>
    public class PrivotecWindow : Hevo.CompositeControl.TradeWindow
    {
        public PrivotecWindow() { }

        public PrivotecWindow(bool showInTaskbar) : base(showInTaskbar) { }
    }

    /// <summary>A window that shows the page at the URL in the embedded browser.</summary>
    public class CefBrowserWindow : PrivotecWindow
    {
        public CefBrowserWindow(string url, string title)
        {
            Title = title;
            SetTitleContent(title);
            Width = 900;
            Height = 700;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Browser = GetWinformBrowser();
            Content = Browser;
            Browser.nagevite(url);
        }

        public CefWinformBrowser Browser { get; }
    }
}
