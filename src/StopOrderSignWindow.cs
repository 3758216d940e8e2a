/*
 * Shows the risk questionnaire page in a modal window and carries its answers back to the signing
 * flow. The constructor builds a caption bar and an embedded Chromium browser, and exposes a
 * StopOrderH5 object to the page as external. When the page calls SendQuestion, the answers are
 * parsed into the static H5Info and the dialog closes with DialogResult true. Closing the window
 * disposes the browser.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CefSharp;
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCenter;
using Privotec.Common;
using Privotec.CompositeControl;
using Privotec.Sdk;
using Privotec.Sdk.WebIntegration;
using Privotec.UI;
using Privotec.UI.Controls;
using Privotec.Util;

namespace Flight.FutureTrader;

public class StopOrderSignWindow : TradeWindow
{
    /// <summary>
    /// This field is static so the caller can read it after ShowDialog returns. Init clears it and
    /// SendQuestion fills it, so two dialogs open at once would share it.
    /// </summary>
    public static StopOrderH5Info H5Info;

    private CefWinformBrowser cefWinformBrowser;

    private FlightSystemButtonGroup SystemBtns = new FlightSystemButtonGroup()
        { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };

    public StopOrderSignWindow(Window parentWin) : base(false)
    {
        base.HideCaptionBar();
        base.Owner = parentWin;
        base.Title = "条件单测评";
        base.Height = 730.0;
        base.Width = 900.0;
        base.WindowStartupLocation = WindowStartupLocation.CenterScreen;

        Grid myContainersControl = new Grid();
        // There are two rows: a 30-unit caption bar and a star row for the page. 30 plus the 698
        // browser height fits within the 730 window height.
        myContainersControl.AddRows(new GridLength(30.0), default(GridLength));

        DockPanel systemContainer = new DockPanel
        {
            HorizontalAlignment = HorizontalAlignment.Stretch, LastChildFill = false
        };
        systemContainer.SetBackgroundKey(BrushKeys.F1);


        Image imgIcon = new Image
        {
            Height = 24.0,
            Width = 24.0,
            Margin = new Thickness(4.0, 3.0, 8.0, 3.0),
            Source = base.CreateIconImageSource()
        };
        systemContainer.AddChildFLight(imgIcon, Dock.Left);



        Label label = new Label
        {
            FontWeight = FontWeights.ExtraBold, Padding = new Thickness(0.0),
            VerticalAlignment = VerticalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center,
        };
        systemContainer.AddChildFLight(label, Dock.Left);

        systemContainer.AddChildFLight(SystemBtns, Dock.Right);
        // Only the close button stays visible.
        SystemBtns.MaximizeButton.Visibility = Visibility.Collapsed;
        SystemBtns.MinimizeButton.Visibility = Visibility.Collapsed;


        cefWinformBrowser = new CefWinformBrowser();
        // Clearing first leaves external as the only bound object. CamelCaseJavascriptNames false
        // lets the page call SendQuestion with its C# casing, and isAsync false makes that call
        // synchronous for the page.
        cefWinformBrowser.webBrowser.JavascriptObjectRepository.UnRegisterAll();
        cefWinformBrowser.webBrowser.JavascriptObjectRepository.Register("external", new StopOrderH5(this), isAsync: false,
            new BindingOptions
            {
                CamelCaseJavascriptNames = false
            });

        Border webBorder = new Border
        {
            BorderThickness = new Thickness(0.0),
            Height = 698,
            Width = 898,
            Child = cefWinformBrowser
        };

        myContainersControl.AddChildFLight(systemContainer, 0, 0);
        myContainersControl.AddChildFLight(webBorder, 0, 1);
        base.Content = myContainersControl;

        base.EnableDragging();
        base.Closed += StopOrderSignWindow_Closed;
    }

    private void StopOrderSignWindow_Closed(object sender, EventArgs e)
    {
        try
        {
            // The browser is disposed and dropped on close, and any error is logged instead of
            // being thrown from the event.
            cefWinformBrowser?.CefDisposed();
            cefWinformBrowser = null;
        }
        catch (Exception aEx)
        {
            APMLogger.AddTradeExceptionAndLocal(aEx, "StopOrderSignWindow.StopOrderSignWindow_Closed", aEx + string.Empty);
        }
    }

    public ResultInfo Init(string url = "")
    {
        // H5Info is cleared before navigation so answers from an earlier dialog cannot be taken
        // for this one's.
        H5Info = null;
        url = string.IsNullOrEmpty(url) ? "https://riskeval.example/futures/riskagreement/index.html#showButton=true&type=pc" : url;
        cefWinformBrowser.Url = url;
        cefWinformBrowser.nagevite(url);
        return new ResultInfo();
    }
}

[ComVisible(true)]
public class StopOrderH5
{
    private StopOrderSignWindow window;
    public StopOrderH5(StopOrderSignWindow window)
    {
        this.window = window;
    }

    public void SendQuestion(string message) {
        try {
            StopOrderSignWindow.H5Info = JsonHelper.DeserializeObjectByString<StopOrderH5Info>(message, false);
        } catch (Exception e) {
            APMLogger.AddTradeExceptionAndLocal(e, "StopOrderH5.SendQuestion", "问卷测评异常：" + e.ToString());
        }
        // The browser calls this method off the WPF UI thread, so closing is queued on the
        // dispatcher. It runs even when parsing failed, and Sign detects that case by H5Info being
        // null.
        Application.Current.Dispatcher.InvokeAsync(() => {
            window.DialogResult = true;
            window.Close();
        });
    }
}

public class StopOrderH5Info {
    public int intervaltime { get; set; }
    public string answer { get; set; }
}
