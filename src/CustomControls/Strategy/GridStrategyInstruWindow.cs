/*
 * Opens a borderless, draggable, screen-centred window that shows a grid-strategy usage guide in
 * an embedded browser loaded from the given url. A custom caption bar with a title label and
 * system buttons replaces the hidden standard one, and the browser fills the rest of the window.
 * Closing the window disposes the browser.
 */
using Hevo.Sdk.WebIntegration;
using System.Windows;
using System.Windows.Controls;
using Hevo.UI.Controls;
using System;
using Hevo.Util;
using Hevo.UI;
using Hevo.CompositeControl;

namespace Flight.FutureTrader.CustomControls.Strategy

{
    // 网格策略使用说明
    class GridStrategyInstruWindow : TradeWindow
    {
        private CefWinformBrowser cefWinformBrowser;

        public GridStrategyInstruWindow(string url = "https://guide.example/activity/grid/index.html") : base(false) {
            // 关闭标题
            HideCaptionBar();
            //大小
            this.Height = 730;
            this.Width = 520;
            this.ShowInTaskbar = true;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            //拖动
            EnableDragging();
            //整体布局
            DockPanel dockPanel = new DockPanel();
            dockPanel.SetBackgroundKey(BrushKeys.T1);
            //标题 关闭
            var captionBar = new DockPanel() { Height = 30, LastChildFill = false };
            captionBar.SetBackgroundKey(BrushKeys.F3);
            //初始化标题
            Title = "网格策略使用说明";
            Label label = new Label() { Content = "网格策略使用说明", FontWeight = FontWeights.ExtraBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness { Left = 5 } };
            captionBar.AddChild(label, Dock.Left);
            //关闭按钮
            var titleSystemButtonBar = new FlightSystemButtonGroup();
            captionBar.AddChild(titleSystemButtonBar, Dock.Right);

            dockPanel.AddChild(captionBar, Dock.Top);

            cefWinformBrowser = new CefWinformBrowser();
            Border borderControl = new Border()
            {
                BorderThickness = new Thickness(0),
            };
            borderControl.Child = cefWinformBrowser;
            // Added last and without a Dock setting, so with DockPanel's default last-child fill
            // the browser takes all the space under the caption bar.
            dockPanel.Children.Add(borderControl);
            Content = dockPanel;
            this.Closed += Window_Closed;
            cefWinformBrowser.Url = url;
            cefWinformBrowser.nagevite(url);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
            // Nulling the field turns a repeated call into a no-op through the null-conditional.
            // Exceptions are logged and swallowed, so closing the window cannot fail here.
            cefWinformBrowser?.CefDisposed();
            cefWinformBrowser = null;
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError(ex.ToString());
            }
        }

    }

}
