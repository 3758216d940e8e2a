/*
 * Shows a borderless dialog that is kept out of the taskbar and logs a broker account into a
 * remote investor web page by posting the account's key and token through an embedded WebBrowser.
 * The constructor sets size, owner and the close hotkey, then starts Init. Init fetches the token
 * through the account's TradeCaller, builds the form body and navigates the browser. Only after
 * that does it build the caption-plus-browser grid and attach the Loaded and Closing handlers, and
 * any failure along the way is only logged.
 */
using Flight.Base;
using Flight.Sdk;
using Flight.Sdk.Business;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.CompositeControl;
using Hevo.Core.DataModel;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    public class CFMMCWindow : TradeWindow
    {
        /// <summary>
        /// With no parentWindow the owner falls back to the application's main window, so
        /// CenterOwner centers the dialog over it.
        /// </summary>
        public CFMMCWindow(Flight.Base.BrokerAccount account, Window parentWindow = null) : base(false)
        {
            this.HideCaptionBar();
            this.Owner = parentWindow == null ? System.Windows.Application.Current.MainWindow : parentWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Height = 680;
            this.Width = 900;
            SetShowInTaskbar(false);
            this.PreviewKeyDownAction += HotKeyHandle;
            Init(account);
        }

        /// <summary>
        /// Only the close-window hotkey is handled. A hidden window returns without marking the key
        /// handled, leaving it for others; otherwise the window closes, the key is marked handled
        /// and the hotkey is passed on through HotKeyManager.
        /// </summary>
        private void HotKeyHandle(HotkeyEnum hotkeyEnum, object sender, KeyEventArgs e)
        {
            switch (hotkeyEnum)
            {
                case HotkeyEnum.CloseWindow:
                    if (!this.IsVisible) return;
                    this.Close();
                    e.Handled = true;
                    Hevo.Sdk.HotKeyManager.SendAction(hotkeyEnum);
                    break;
            }
        }

        private Hevo.CompositeControl.FlightSystemButtonGroup SystemBtns = new Hevo.CompositeControl.FlightSystemButtonGroup()
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top
        };

        private Grid gridMain = new Grid();

        #region 初始化界面

        /// <summary>
        /// Runs as async void from the constructor, so the constructor returns before the token
        /// arrives and anything thrown here is logged rather than propagated. With no TradeCaller
        /// for the account, or no Data in the reply, postData stays null and the page is opened
        /// with an empty body.
        /// </summary>
        private async void Init(Flight.Base.BrokerAccount account)
        {
            try
            {
                TradeCaller caller = TradeCallerManager.Get(account);
                //CFMMC交易账户信息
                CFMMCTradingAccount tradingAccount = null;
                if (caller != null)
                {
                    tradingAccount = (await caller.GetCFMMCTradingAccountToken()).Data;
                }

                string desUrl = "https://investorservice.cfmmc.com/loginByKey.do";
                string postData = null;
                if (tradingAccount != null)
                {
                    postData = string.Format("companyID={0}&userid={1}&keyid={2}&passwd={3}&pcompinfo=WH", tradingAccount.ParticipantID, tradingAccount.AccountID, tradingAccount.KeyID, tradingAccount.Token);
                }

                InitWebBrowser(desUrl, postData);

                InitMain();

                // Everything from here runs only after the token request above completes, so until
                // then the window has no content and no Loaded or Closing handlers.
                this.Content = this.gridMain;

                this.Loaded += Window_Loaded;

                this.Closing += Window_Closing;

                this.EnableDragging();
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError(ex.ToString());
            }
        }

        private void InitMain()
        {
            // Row 0 is the 30-pixel caption bar and row 1 holds the browser: with the window 680
            // high, 650 remain below the caption, enough for the browser's fixed 648 height (898
            // wide inside the 900-wide window).
            gridMain.AddRows(new GridLength(30), default(GridLength));

            var captionPanel = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Stretch, LastChildFill = false }.SetBackgroundKey(BrushKeys.F3);

            var icon = new Image()
            {
                Height = 24,
                Width = 24,
                Margin = new Thickness(4, 3, 8, 3),
                Source = this.CreateIconImageSource()
            };
            captionPanel.AddChildFLight(icon, Dock.Left);
            Label captionLabel = new Label()
            {
                FontWeight = FontWeights.ExtraBold,
                Padding = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
            }.SetForegroundKey(BrushKeys.DataUnchanged);

            captionLabel.Content = "中国期货市场监控中心登录";

            captionPanel.AddChildFLight(captionLabel, Dock.Left);
            captionPanel.AddChildFLight(SystemBtns, Dock.Right);
            SystemBtns.MaximizeButton.Visibility = Visibility.Collapsed;
            SystemBtns.MinimizeButton.Visibility = Visibility.Collapsed;
            gridMain.AddChildFLight(captionPanel, 0, 0);
            gridMain.AddChildFLight(webBrowser, 0, 1);
        }

        #endregion

        #region 中金网页控件
        System.Windows.Controls.WebBrowser webBrowser = new System.Windows.Controls.WebBrowser()
        {
            Name = "webBrowser",
            Height = 648
            ,
            Width = 898
        };

        private void InitWebBrowser(string url, string postData)
        {
            if (string.IsNullOrEmpty(url)) url = "https://investorservice.cfmmc.com/loginByKey.do?";
            Uri prd = new Uri(url);
            byte[] byteArray = Encoding.UTF8.GetBytes(postData == null ? "" : postData);
            string headers = string.Format("{0}:{1}\r\n{2}:{3}", "Accept", "*/*", "Content-Type", "application/x-www-form-urlencoded");
            // The form bytes and the two CRLF-joined header lines are sent with the navigation
            // request, so the page receives the account fields as a form body.
            webBrowser.Navigate(prd, null, byteArray, headers);
        }

        #endregion 中金网页控件

        #region 事件处理

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself so it runs once, then sets the owner to the application's main
            // window whatever parentWindow the constructor received.
            this.Loaded -= Window_Loaded;
            this.Owner = System.Windows.Application.Current.MainWindow;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // When a caption bar exists, closing clears Content, detaching the grid that holds the
            // caption panel and the browser.
            if (CaptionBar != null)
            {
                Content = null;
            }
        }

        #endregion 事件处理
    }
}
