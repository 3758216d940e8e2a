/*
 * Shows a grid of broker accounts while they are logged in together, then passes any failures to
 * MultiLoginFailedWindow and closes. The constructor only stores the account list. The Loaded
 * handler first builds one ViewLoggingModel row per account, then creates a TradeLoginManager,
 * wires its events to handlers that change each row's TraderStatus, and starts LoginAccounts. Each
 * handler finds its row by comparing the row's BrokerAccount with the account the event reports.
 * When LoginComplete fires, the failed accounts and their messages go to a new failed-login window
 * and this window closes.
 */
using Flight.Base;
using Flight.TradeCenter;
using Hevo.CompositeControl;
using Hevo.Sdk;
using Ths.Sdk;
using Hevo.UI.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// MultiLoggingInWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MultiLoggingInWindow : TradeWindow
    {
        /// <summary>
        /// Holds the rows bound to dataGrid. CreateMultiLoggingViewModel clears and refills the
        /// collection, and every login event handler reads it.
        /// </summary>
        private MultiLoggingViewModel _multiLoggingFailedViewModel = new MultiLoggingViewModel();
        private List<BrokerAccount> _brokerAccounts = new List<BrokerAccount>();

        /// <summary>
        /// Nothing is queried or logged in here. That work runs in the Loaded handler once the
        /// window has loaded.
        /// </summary>
        public MultiLoggingInWindow(List<BrokerAccount> brokerAccounts)
            : base(false)
        {
            _brokerAccounts = brokerAccounts;
            this.EnableDragging();
            this.HideCaptionBar();
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Loaded += MultiLoginFailedWindow_Loaded;
        }

        private async Task CreateMultiLoggingViewModel(List<BrokerAccount> brokerAccounts)
        {
            // The company list is fetched only when it has not been loaded yet, because the Find
            // below reads CompanyCollection.Companies.
            if (CompanyCollection.Companies == null)
            {
                await QuerySupport.InitCompany();
            }

            // Clearing first means a second call rebuilds the rows instead of appending
            // duplicates.
            _multiLoggingFailedViewModel.LoggingdModels.Clear();

            foreach (var account in brokerAccounts)
            {
                TradeAccount tradeAccount = TradeAccountManager.GetAccount(account);

                ViewLoggingModel viewLoginModel = new ViewLoggingModel();
                // The row keeps the BrokerAccount taken from the TradeAccount, and the login event
                // handlers compare against this object.
                viewLoginModel.BrokerAccount = tradeAccount.BrokerAccount;
                viewLoginModel.UserName = tradeAccount.UserName;
                viewLoginModel.AccountID = tradeAccount.BrokerAccount.AccountID;

                // An unknown company or counter leaves CounterName as an empty string, and an
                // unknown group leaves GroupName null.
                ICompany company = CompanyCollection.Companies.Find(x => x.CompanyID == account.CompanyID);
                Counter counter = company?.CounterList.Find(x => x.CounterID == account.CounterID);
                viewLoginModel.CounterName = counter == null ? "" : counter.CounterName;

                TradeGroup tradeGroup = TradeGroupManager.Groups.Find(x => x.GroupID == tradeAccount.GroupID);
                viewLoginModel.GroupName = tradeGroup?.GroupName;

                // An account that already has a trade caller starts as Been_In. Any other account
                // starts as Log_In until LoggingIn changes it.
                var caller = TradeCallerManager.Get(account);
                if (caller != null)
                {
                    viewLoginModel.TraderStatus = (int)UserStatus.Been_In;
                }
                else
                {
                    viewLoginModel.TraderStatus = (int)UserStatus.Log_In;
                }

                _multiLoggingFailedViewModel.LoggingdModels.Add(viewLoginModel);
            }

            // The grid is bound only after every row has been added.
            dataGrid.DataContext = _multiLoggingFailedViewModel;
        }
        private async void MultiLoginFailedWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows are built before login starts so that the LoggingIn, LoginSuccess and
            // AccountLoginFailed handlers find a row for each account.
            await CreateMultiLoggingViewModel(_brokerAccounts);

            // A null or empty account list closes the window at once.
            if (_brokerAccounts == null || _brokerAccounts.Count == 0)
            {
                this.Close();
            }

            // Each window makes its own manager. Its handlers are attached before LoginAccounts
            // runs, so no event from that call is missed.
            TradeLoginManager tradeLoginHelper = new TradeLoginManager();
            tradeLoginHelper.LoginSuccess += new Action<BrokerAccount>(LoginTradeHelper_LoginSuccess);
            tradeLoginHelper.LoggingIn += LoginTradeHelper_LoggingIn;
            tradeLoginHelper.AccountLoginFailed += LoginTradeHelper_AccountLoginFailed;
            tradeLoginHelper.LoginComplete += LoginTradeHelper_LoginComplete;
            

            // A false result from LoginAccounts closes the window without opening the failed-login
            // window.
            if (!await tradeLoginHelper.LoginAccounts(_brokerAccounts, false))
            {
                this.Close();
            }
        }

        /// <summary>
        /// The work is queued on this window's dispatcher, so the failed-login window is created
        /// and this one is closed on the UI thread. The failures are shown first, then this window
        /// closes.
        /// </summary>
        private void LoginTradeHelper_LoginComplete(Dictionary<BrokerAccount, string> failedLoginAccounts)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                OpenFailedAccountWindow(failedLoginAccounts);

                this.Close();
            }));
        }

        /// <summary>
        /// A failed account goes back to Log_In. Its error message is not kept here, because it
        /// arrives again in the dictionary passed to LoginComplete.
        /// </summary>
        private void LoginTradeHelper_AccountLoginFailed(BrokerAccount account, string errorMessage)
        {
            ViewLoggingModel viewLoginFailedModel = _multiLoggingFailedViewModel.LoggingdModels.FirstOrDefault(o => o.BrokerAccount == account);
            if(viewLoginFailedModel!=null)
            {
                viewLoginFailedModel.TraderStatus = (int)UserStatus.Log_In;
            }
        }

        private void LoginTradeHelper_LoggingIn(BrokerAccount account)
        {
            _multiLoggingFailedViewModel.LoggingdModels.FirstOrDefault(o => o.BrokerAccount == account).TraderStatus = (int)UserStatus.Loging_In;
        }

        private void LoginTradeHelper_LoginSuccess(BrokerAccount account)
        {
            _multiLoggingFailedViewModel.LoggingdModels.FirstOrDefault(o => o.BrokerAccount == account).TraderStatus = (int)UserStatus.Been_In;
        }

        /// <summary>
        /// An empty dictionary opens nothing, so a fully successful run just closes this window.
        /// </summary>
        private void OpenFailedAccountWindow(Dictionary<BrokerAccount, string> failedLoginAccounts)
        {
            if (failedLoginAccounts.Count > 0)
            {
                MultiLoginFailedWindow failedWindow = new MultiLoginFailedWindow(failedLoginAccounts);
                failedWindow.Owner = Application.Current.MainWindow;
                failedWindow.Show();
            }
        }
    }

    /// <summary>
    /// A plain container for the rows. The ObservableCollection lets the grid follow Clear and Add.
    /// </summary>
    public class MultiLoggingViewModel
    {
        public MultiLoggingViewModel()
        {
        }
       public ObservableCollection<ViewLoggingModel> LoggingdModels { get; set; } = new ObservableCollection<ViewLoggingModel>();
    }

    /// <summary>
    /// Each setter stores its value and raises PropertyChanged with the property's name, even when
    /// the value is unchanged, so bound cells refresh on every assignment.
    /// </summary>
    public class ViewLoggingModel : INotifyPropertyChanged
    {
        private string _userName;
        private string _accountID;
        private BrokerAccount _brokerAccount;
        private string _counterName;
        private string _groupID;
        private string _groupName;
        private int _traderStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
            }
        }
        public string AccountID
        {
            get { return _accountID; }
            set
            {
                _accountID = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccountID"));
            }
        }

        public BrokerAccount BrokerAccount
        {
            get { return _brokerAccount; }
            set
            {
                _brokerAccount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BrokerAccount"));
            }
        }

        public string CounterName
        {
            get { return _counterName; }
            set
            {
                _counterName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CounterName"));
            }
        }

        public string GroupID
        {
            get { return _groupID; }
            set
            {
                _groupID = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GroupID"));
            }
        }

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                _groupName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GroupName"));
            }
        }

        /// <summary>
        /// Holds a UserStatus value cast to int. This window uses Log_In, Loging_In and Been_In.
        /// </summary>
        public int TraderStatus
        {
            get { return _traderStatus; }
            set
            {
                _traderStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TraderStatus"));
            }
        }
    }
}
