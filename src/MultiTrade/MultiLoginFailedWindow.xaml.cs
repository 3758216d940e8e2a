/*
 * Lists the accounts that failed to log in, each with its reason, and lets the user retry them.
 * Rows disappear as accounts gain a trade caller, and the window closes once none remain. The
 * constructor stores the failure dictionary and subscribes to the static
 * TradeCallerManager.TraderChanged event, and the Closed handler removes that subscription so a
 * closed window stops receiving it. Loaded builds the rows and, when asked, starts a retry at
 * once. A retry runs a new TradeLoginManager over the remaining rows; its events update status and
 * reason, while rows are removed only through TraderChanged.
 */
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCenter;
using Hevo.CompositeControl;
using Ths.Sdk;
using Hevo.Sdk;
using Hevo.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// MultiLoginFailedWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MultiLoginFailedWindow : TradeWindow
    {
        /// <summary>
        /// When true, Loaded retries every listed account without waiting for the button.
        /// </summary>
        private bool _defalutRestart;
        private MultiLoginFailedViewModel _multiLoginFailedViewModel = new MultiLoginFailedViewModel();
        /// <summary>
        /// Keys are the failed accounts, and values are the messages shown as FailedReason.
        /// </summary>
        private Dictionary<BrokerAccount, string> _failedBrokerAccount = new Dictionary<BrokerAccount, string>();

        public MultiLoginFailedWindow(Dictionary<BrokerAccount, string> failedBrokerAccount, bool defalutRestart = false)
            : base(false)
        {
            _failedBrokerAccount = failedBrokerAccount;
            _defalutRestart = defalutRestart;
            this.EnableDragging();
            this.HideCaptionBar();
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Loaded += MultiLoginFailedWindow_Loaded;
            this.Closed += MultiLoginFailedWindow_Closed;

            // This subscription lasts for the window's lifetime; the matching removal is in
            // MultiLoginFailedWindow_Closed.
            TradeCallerManager.TraderChanged += new Action<BrokerAccount, bool>(Trader_TradeCallerChanged);
        }

        private async void MultiLoginFailedWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The rows must exist before the automatic retry, because btnReStartLogin_Click reads
            // its accounts from them and returns early on an empty list.
            await CreateMultiLoginFailedViewModel(_failedBrokerAccount);

            if (_defalutRestart)
            {
                //重试登录
                btnReStartLogin_Click(null, null);
            }
        }

        private async Task CreateMultiLoginFailedViewModel(Dictionary<BrokerAccount, string> failedBrokerAccount)
        {
            if (CompanyCollection.Companies == null)
            {
                await QuerySupport.InitCompany();
            }

            _multiLoginFailedViewModel.LoginFailedModels.Clear();

            // One row is built per key, with the reason taken from its value. As in the logging
            // window, counter and group fall back to "" and null, and the status starts as Been_In
            // or Log_In.
            foreach (var account in failedBrokerAccount.Keys)
            {
                TradeAccount tradeAccount = TradeAccountManager.GetAccount(account);

                ViewLoginFailedModel viewLoginFailedModel = new ViewLoginFailedModel();
                viewLoginFailedModel.BrokerAccount = tradeAccount.BrokerAccount;
                viewLoginFailedModel.UserName = tradeAccount.UserName;
                viewLoginFailedModel.AccountID = tradeAccount.BrokerAccount.AccountID;
                viewLoginFailedModel.FailedReason = failedBrokerAccount[account];

                ICompany company = CompanyCollection.Companies.Find(x => x.CompanyID == account.CompanyID);
                Counter counter = company?.CounterList.Find(x => x.CounterID == account.CounterID);
                viewLoginFailedModel.CounterName = counter == null ? "" : counter.CounterName;

                TradeGroup tradeGroup = TradeGroupManager.Groups.Find(x => x.GroupID == tradeAccount.GroupID);
                viewLoginFailedModel.GroupName = tradeGroup?.GroupName;

                var caller = TradeCallerManager.Get(account);
                if (caller != null)
                {
                    viewLoginFailedModel.TraderStatus = (int)UserStatus.Been_In;
                }
                else
                {
                    viewLoginFailedModel.TraderStatus = (int)UserStatus.Log_In;
                }

                _multiLoginFailedViewModel.LoginFailedModels.Add(viewLoginFailedModel);
            }

            dataGrid.DataContext = _multiLoginFailedViewModel;
        }

        private void iconClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Forwards every TraderChanged event to Login_LoginSucceed, which moves the work onto the
        /// dispatcher.
        /// </summary>
        private void Trader_TradeCallerChanged(BrokerAccount arg1, bool arg2)
        {
            Login_LoginSucceed(arg1, arg2);
        }

        private void MultiLoginFailedWindow_Closed(object sender, EventArgs e)
        {
            TradeCallerManager.TraderChanged -= new Action<BrokerAccount, bool>(Trader_TradeCallerChanged);
        }

        private void Login_LoginSucceed(BrokerAccount account, bool connected)
        {
            // The collection is read and changed on the UI thread because TraderChanged may be
            // raised from another thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ViewLoginFailedModel viewLoginFailedModel = null;
                // A row matches only if it is the reported account and TradeCallerManager now
                // returns a caller for it. An event for an account without a caller therefore
                // removes nothing, and if rows are duplicated the last match wins.
                foreach (var loginModel in _multiLoginFailedViewModel.LoginFailedModels)
                {
                    if (TradeCallerManager.Get(loginModel.BrokerAccount) != null && loginModel.BrokerAccount == account)
                    {
                        viewLoginFailedModel = loginModel;
                    }
                }

                // When nothing matched, viewLoginFailedModel is null, Contains is false, and the
                // collection is left as it is.
                if (_multiLoginFailedViewModel.LoginFailedModels.Contains(viewLoginFailedModel))
                {
                    _multiLoginFailedViewModel.LoginFailedModels.Remove(viewLoginFailedModel);
                }

                // Removing the last row closes the window. For example, two failed accounts that
                // both gain a caller leave zero rows.
                if (_multiLoginFailedViewModel.LoginFailedModels == null || _multiLoginFailedViewModel.LoginFailedModels.Count == 0)
                {
                    this.Close();
                }
            }));
        }

        private async void btnReStartLogin_Click(object sender, RoutedEventArgs e)
        {
            // Only accounts still listed are retried. An empty list returns with the button left
            // unchanged.
            List<BrokerAccount> accounts = _multiLoginFailedViewModel.LoginFailedModels.Select(o => o.BrokerAccount)?.ToList();
            if (accounts == null || accounts.Count == 0)
            {
                return;
            }

            // The button stays disabled until LoginComplete re-enables it. No LoginSuccess handler
            // is attached, so a successful account leaves the list only through TraderChanged.
            btnReStartLogin.IsEnabled = false;
            TradeLoginManager tradeLoginManager = new TradeLoginManager();
            tradeLoginManager.LoggingIn += LoginTradeHelper_LoggingIn;
            tradeLoginManager.AccountLoginFailed += LoginTradeHelper_AccountLoginFailed;
            tradeLoginManager.LoginComplete += LoginTradeHelper_LoginComplete;

            if (!await tradeLoginManager.LoginAccounts(accounts, false))
            {
                this.Close();
                btnReStartLogin.IsEnabled = true;
            }
        }

        /// <summary>
        /// Only re-enables the retry button. The failure dictionary is not read here, because
        /// AccountLoginFailed has already updated each row.
        /// </summary>
        private void LoginTradeHelper_LoginComplete(Dictionary<BrokerAccount, string> failedLoginAccounts)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btnReStartLogin.IsEnabled = true;
            }));
        }

        /// <summary>
        /// The row is kept, its status goes back to Log_In, and the new error message replaces the
        /// old reason.
        /// </summary>
        private void LoginTradeHelper_AccountLoginFailed(BrokerAccount account, string errorMessage)
        {
            ViewLoginFailedModel  viewLoginFailedModel = _multiLoginFailedViewModel.LoginFailedModels.FirstOrDefault(o => o.BrokerAccount == account);
            if (viewLoginFailedModel !=null)
            {
                viewLoginFailedModel.TraderStatus = (int)UserStatus.Log_In;
                viewLoginFailedModel.FailedReason = errorMessage;
            }
        }

        private void LoginTradeHelper_LoggingIn(BrokerAccount account)
        {
            _multiLoginFailedViewModel.LoginFailedModels.FirstOrDefault(o => o.BrokerAccount == account).TraderStatus = (int)UserStatus.Loging_In;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
