/*
 * Window hosting a Chromium browser that shows the account analysis web page and connects it to an
 * IAccountAnalyze handler. ShowAccountAnalyzeWindow obtains authorization and closes a window that
 * is already open; otherwise it creates one, loads the page and, for non-MoNi accounts, starts
 * settlement analysis. Handler events drive the page's progress bar, error dialog and reload
 * through ExecuteScriptAsync, while page requests arrive as events on the AccountAnalyzeManager
 * singleton. Both sets of subscriptions are made in the constructor and removed in OnWindowClosed;
 * the trade detail window is created on demand and cleared when it closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CefSharp;
using Flight.Base;
using Flight.Sdk.Business.AccountAnalyze;
using Hevo.CompositeControl;
using Hevo.Sdk;
using Hevo.Sdk.WebIntegration;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using Ths.Sdk;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// AccountAnalyzeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AccountAnalyzeWindow : Hevo.CompositeControl.TradeWindow, INewThemeColorChangedInterface, IDisposable
    {
        /// <summary>
        /// Main browser and the window's Content; script calls to it are skipped while it isn't
        /// initialized.
        /// </summary>
        private CefWinformBrowser _cefBrowser;
        private BrokerAccount _currentAccount;
        /// <summary>
        /// Supplies starttime for the error dialog and user info; OnRequestSettlementSuccess may
        /// replace it with a refreshed copy.
        /// </summary>
        private AccountAuth _accountAuth;
        /// <summary>
        /// Null whenever no trade detail window is open; OnTradeDetailWindowClosed resets it.
        /// </summary>
        private HevoWindow _tradeDetailWindow;
        private readonly IAccountAnalyze settleHandler;

        public AccountAnalyzeWindow(BrokerAccount account, AccountAuth accountAuth, IAccountAnalyze settlementHandler = null) : base(true)
        {
            InitializeComponent();
            this._currentAccount = account;
            this._accountAuth = accountAuth;
            Width = 635;
            Height = 800;
            MinWidth = 400;
            MinHeight = 450;

            HideMaxBtn();

            Owner = LayoutWindowManager.PrimaryWindow;
            ResizeMode = ResizeMode.CanResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SetTitleContent("账户分析");

            _cefBrowser = GetWinformBrowser();
            Content = _cefBrowser;
           
            // A handler passed in, as the debug tab does, is used as is and keeps its MockArg;
            // otherwise a new one is built and given the auth start time as its default.
            if (settlementHandler == null)
            {
                settleHandler = AccountAnalyzeFactory.MakeAccountAnalyze(account);
                settleHandler.DefaultStartTime = accountAuth.starttime;
            }
            else
            {
                settleHandler = settlementHandler;
            }
            // These subscriptions are removed in OnWindowClosed; while they remain, the handler
            // keeps a reference to this window and calls into it.
            settleHandler.RequestSettlementSuccess += OnRequestSettlementSuccess;
            settleHandler.RequestSettlementError += ShowErrorMessage;
            settleHandler.RequestSettlementProgressing += ShowProgressBarWindow;

            this.Loaded += OnWindowLoaded;
            this.Closed += OnWindowClosed;

            // Subscribes to the AccountAnalyzeManager singleton; UnRegisterJsCallBack removes them
            // on close, otherwise the singleton would keep this window reachable and route page
            // calls to it.
            RegisterJsCallBack();

            this.LimitWindowSize();
        }

        public static async Task ShowAccountAnalyzeWindow(BrokerAccount account, IAccountAnalyze settlementHandler = null)
        {
            // A null authorization stops here without opening anything.
            var accountAuth = await AccountAnalyzeAgreementWindow.TryGetAccountAnalyzeAuth(account, AppManager.GetInstance().ParentWindow);
            if (accountAuth == null)
            {
                return;
            }

            var settlementWindow = AppManager.GetInstance().GetOpenedWin<AccountAnalyzeWindow>();
            // Calling this while a window is open only closes it and returns, so the entry point
            // works as a toggle and the given account and handler go unused.
            if (settlementWindow != null)
            {
                settlementWindow.Close();
                return;
            }

            AccountAnalyzeConfig.Instance.SetValue("SHOWREDPOINT", "false");
            settlementWindow = new AccountAnalyzeWindow(account, accountAuth, settlementHandler);
            settlementWindow.LoadWeb();
            settlementWindow.Show();

            // 模拟账户不显示进度条
            if (Flight.Base.CompanyCollection.IsMoNi(account)) return;
            // Reached only for non-MoNi accounts; false is passed here, while OnJsReStartCalculate
            // passes true after clearing the stored rows.
            await settlementWindow.StartRequestSettlement();
        }

        private async Task StartRequestSettlement()
        {
            await this.settleHandler.StartAnalyzeAsync(false);
        }
        
        void ShowErrorMessage(bool isNewUser)
        {
            // Script calls are skipped until the browser is initialized, so an error raised
            // earlier is dropped.
            if (!_cefBrowser.webBrowser.IsBrowserInitialized) return;
            CloseProgressBarWindow();

            var startTimeStr = this._accountAuth.starttime;
            DateTime dt;
            // Shows the day before the auth start time as yyyy年MM月dd日; if starttime isn't
            // yyyyMMdd, the raw string is sent. isNewUser reaches the page as the text True or
            // False.
            if (DateTime.TryParseExact(this._accountAuth.starttime, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out dt))
            {
                dt = dt.AddDays(-1);
                startTimeStr = dt.ToString("yyyy年MM月dd日");
            }
            
             _cefBrowser.webBrowser.ExecuteScriptAsync($"showErrorWindow('{isNewUser}','{startTimeStr}')");
        }

        void ShowProgressBarWindow(double value)
        {
            if (!_cefBrowser.webBrowser.IsBrowserInitialized) return;
            // The value is sent as quoted text, e.g. 100 becomes showProgressWindow('100').
            _cefBrowser.webBrowser.ExecuteScriptAsync($"showProgressWindow('{value}')");
        }

        void CloseProgressBarWindow()
        {
            if (!_cefBrowser.webBrowser.IsBrowserInitialized) return;
            _cefBrowser.webBrowser.ExecuteScriptAsync($"closeProgressWindow()");
        }

        private void RegisterJsCallBack()
        {
            AccountAnalyzeManager.Instance.ShowAuthWindow += OnJsShowAuthWindow;
            AccountAnalyzeManager.Instance.ReStartCalculate += OnJsReStartCalculate;
            AccountAnalyzeManager.Instance.GetUserInfo += OnJsGetUserInfo;
            AccountAnalyzeManager.Instance.ShowTradeDetailWindow += OnJsShowTradeDetailWindow;
            AccountAnalyzeManager.Instance.ExitAccountAnalyze += OnJsExitAccountAnalyze;
        }

        private void OnJsShowAuthWindow()
        {
            LogHelper.Quote.LogInfo("ShowAuthWindow has been called");

            var authWindow = new AccountAnalyzeAgreementWindow(false, AppManager.GetInstance().ParentWindow);
            var result = authWindow.ShowDialog();
            if (result == true)
            {
                this.Close();
            }
        }

        private async void OnJsReStartCalculate()
        {
            LogHelper.Trade.LogInfo("start ReStartCalculate");
            // Deletes the stored rows for the account key, derived the same way as in the debug
            // tab, before the handler recalculates with true.
            var couter = CompanyCollection.GetCounter(_currentAccount);
            string accountKey = AccountAnalyzeDbManager.Instance.GetAccountKey(_currentAccount.AccountID, couter?.OutCompanyID, couter?.OutCounterID);
            await AccountAnalyzeDbManager.Instance.DeleteAllAsync(accountKey);
            await this.settleHandler.StartAnalyzeAsync(true);
        }

        private async Task<string> OnJsGetUserInfo()
        {
            LogHelper.Quote.LogInfo("GetUserInfo has been called");

            // 模拟账户
            if (Flight.Base.CompanyCollection.IsMoNi(_currentAccount))
            {
                // MoNi accounts get only the account ID and skip the SDK requests.
                return JsonHelper.SerializeObjectByModel(new
                 {
                     uAccountID = _currentAccount.AccountID
                 });
            }


            var currentUid = NewProtocol.CurrentToken.Info.UserID;
            var accountId = _currentAccount.AccountID;
            var couter = CompanyCollection.GetCounter(_currentAccount);
            
            var userInfo = await AccountSdkHelper.RequestFirstUploadDate(currentUid, accountId, couter?.OutCompanyID, couter?.OutCounterID);
            // A missing first upload date shows the error dialog but does not stop; the returned
            // JSON then carries a null firstUploadDate.
            if (userInfo == null)
            {
                LogHelper.Trade.LogInfo("GetUserInfo can not GetFirstUploadDate");
                ShowErrorMessage(false);
            }
            
            // Uses the same day-before adjustment as ShowErrorMessage but formats it as yyyy-MM-dd
            // for the page.
            var startTimeStr = this._accountAuth.starttime;
            DateTime dt;
            if (DateTime.TryParseExact(this._accountAuth.starttime, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out dt))
            {
                dt = dt.AddDays(-1);
                startTimeStr = dt.ToString("yyyy-MM-dd");
            }

            // The same object is logged and returned; enUserID is the encrypted user ID, and
            // queryDay is fixed at 10.
            var debugInfo = new
            {
                enUserID = await AccountSdkHelper.EncryptParameter(currentUid),
                firstUploadDate = userInfo?.Item2,
                queryDay = "10",
                exeVersion = ApplicationHelper.GetExeVersion(),
                startTime = startTimeStr
            };
            LogHelper.Trade.LogInfo("GetUserInfo result:" + JsonHelper.SerializeObjectByModel(debugInfo));
            return JsonHelper.SerializeObjectByModel(debugInfo);
        }

        /// <summary>
        /// Shows the page's trade detail URL in a second browser window, reusing it while it is
        /// open.
        /// </summary>
        private void OnJsShowTradeDetailWindow(string url)
        {
            LogHelper.Quote.LogInfo("ShowTradeDetailWindow has been called");

            if (_tradeDetailWindow == null)
            {
                _tradeDetailWindow = new HevoWindow(true, false)
                {
                    Owner = this,
                    Width = this.Width,
                    Height = this.Height,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = new CefWinformBrowser()
                };
                _tradeDetailWindow.SetTitleContent("交易详情");
                _tradeDetailWindow.Closed += OnTradeDetailWindowClosed;
                _tradeDetailWindow.Show();
            }

            (_tradeDetailWindow.Content as CefWinformBrowser)?.nagevite(url);
            _tradeDetailWindow.Activate();
        }

        /// <summary>
        /// Disposes the detail window's browser and clears the field, so the next request builds a
        /// new window.
        /// </summary>
        private void OnTradeDetailWindowClosed(object sender, EventArgs e)
        {

            (_tradeDetailWindow.Content as CefWinformBrowser)?.CefDisposed();

            _tradeDetailWindow = null;
        }

        private void OnJsExitAccountAnalyze()
        {
            LogHelper.Quote.LogInfo("ExitAccountAnalyze has been called");
            this.Close();
        }
        private void UnRegisterJsCallBack()
        {
            AccountAnalyzeManager.Instance.ShowAuthWindow -= OnJsShowAuthWindow;
            AccountAnalyzeManager.Instance.ReStartCalculate -= OnJsReStartCalculate;
            AccountAnalyzeManager.Instance.GetUserInfo -= OnJsGetUserInfo;
            AccountAnalyzeManager.Instance.ShowTradeDetailWindow -= OnJsShowTradeDetailWindow;
            AccountAnalyzeManager.Instance.ExitAccountAnalyze -= OnJsExitAccountAnalyze;
        }

        private async void OnRequestSettlementSuccess()
        {
            // Pushes the bar to 100 before closing it.
            ShowProgressBarWindow(100);
            CloseProgressBarWindow();

            // Non-MoNi accounts fetch the authorization again; a null reply keeps the previous
            // one.
            if (!Flight.Base.CompanyCollection.IsMoNi(_currentAccount))
            {
                var currentUid = NewProtocol.CurrentToken.Info.UserID;
                var accountId = _currentAccount.AccountID;
                var couter = CompanyCollection.GetCounter(_currentAccount);

                var accountAuth = await AccountAnalyzeWebHelper.GetUserAuth(currentUid, accountId, couter?.OutCompanyID, couter?.OutCounterID);
                if (accountAuth != null)
                {
                    this._accountAuth = accountAuth;
                }
            }
            // Reloads the page once the analysis has succeeded.
            LoadWeb();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            HevoWindow.SetCanHitInTitle(CaptionBar);
        }

        private void LoadWeb()
        {
            var theme = GetCurrentWebTheme();
            // The theme string, dark or white, fills the URL template; MoNi accounts use the
            // simulate URL instead.
            var url = string.Format(HttpManager.GetReplaceUrl(UrlType.BT_URL_ACCOUNTANALYZE), theme);

            if (Flight.Base.CompanyCollection.IsMoNi(this._currentAccount))
            {
                url = string.Format(HttpManager.GetReplaceUrl(UrlType.BT_URL_ACCOUNTANALYZE_SIMULATE), theme);
            }

            _cefBrowser.nagevite(url);
        }


        /// <summary>
        /// Releases everything the constructor registered and resets AccountAnalyzeManager's
        /// processing flags; the handler itself is released by Dispose, not here.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            settleHandler.RequestSettlementSuccess -= OnRequestSettlementSuccess;
            settleHandler.RequestSettlementError -= this.ShowErrorMessage;
            settleHandler.RequestSettlementProgressing -= ShowProgressBarWindow;

            _cefBrowser?.CefDisposed();
            UnRegisterJsCallBack();
            AccountAnalyzeManager.Instance.SetIsProcessing(false, false);
        }

        public void HandleThemeColorChanged()
        {
            var theme = GetCurrentWebTheme();
            // Sends the new theme to the main page and, when it is visible, to the trade detail
            // page.
            _cefBrowser.webBrowser.ExecuteScriptAsync($"handleThemeColorChanged('{theme}')");

            if (this._tradeDetailWindow != null && this._tradeDetailWindow.IsVisible)
            {
                var browser = this._tradeDetailWindow.Content as CefWinformBrowser;
                if (browser == null)
                {
                    return;
                }

                browser.webBrowser.ExecuteScriptAsync($"handleThemeColorChanged('{theme}')");
            }
        }

        private string GetCurrentWebTheme()
        {
            // Any theme name other than ThemeLight maps to dark; Equals is case-sensitive, so a
            // differently cased name also gives dark.
            var theme = "dark";
            if (ResourcesManager.Current.ThemeName.Equals("ThemeLight"))
                theme = "white";
            return theme;
        }


        #region IDispose

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // Same guarded pattern as the debug tab: repeat calls do nothing, and the handler is
            // disposed only if it implements IDisposable.
            if (!disposedValue)
            {
                if (disposing)
                {
                    (settleHandler as IDisposable)?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
