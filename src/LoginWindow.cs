using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flight.API;
using Flight.Base;
using Flight.FutureTrader.TradeLogic;
using Flight.Sdk;
using Flight.TradeCenter;
using Newtonsoft.Json;
using Privotec.CompositeControl;
using Privotec.CompositeControl.Trade;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 单账户登录窗口. The company and counter come from the company box (the login history, or the
    /// company picker behind its "选择期货公司/柜台" link), the trade address from the chooser behind
    /// the link below it, the account and password from the two boxes below that. A successful
    /// login fills the trader info of UserManger, opens the trade main window and closes this
    /// one; a refused login shows why and leaves the window open.
    /// </summary>
    public class LoginWindow : TradeWindow
    {
        private CompanyTextBox companyTextBox = new CompanyTextBox() { Height = 30 };
        private TextBlock txtApi = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Cursor = Cursors.Hand };
        private UserNameTextBox userNameTextBox = new UserNameTextBox() { Width = 240, Height = 30 };
        private PasswordTextBox passwordTextBox = new PasswordTextBox() { Width = 240, Height = 30 };
        private Label lblMsg = new Label() { HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
        private Privotec.UI.Controls.OkButton btnLogin = new Privotec.UI.Controls.OkButton() { Content = "登录", Width = 240, Height = 30, IsDefault = true };

        private List<SettingAccount> _history;
        private ICompany _company;
        private Counter _counter;

        /// <summary>
        /// True once the login has succeeded; set before the window closes, so Closed handlers can
        /// read it together with Adapter.
        /// </summary>
        public bool IsLogined { get; private set; }

        /// <summary>
        /// The logged-in trade caller, null until the login succeeds.
        /// </summary>
        public TradeCaller Adapter { get; private set; }

        /// <summary>
        /// The trade address the login asks for: the one chosen in the address chooser, else the
        /// first address of the chosen counter, which is also the one LoginTrader falls back to.
        /// </summary>
        public ApiInfo CurrentApiInfo { get; private set; }

        public LoginWindow()
        {
            this.Width = 320;
            this.Height = 324;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SetTitleContent("期货交易登录");
            this.SetBackgroundKey(BrushKeys.F1);
            HideMaxBtn();

            InitView();

            _history = TradeLogin.ReadHistory();
            // The company box puts its simulated-trading rows into the list it is given, so it
            // gets a copy; the account box filters the history by the chosen counter itself.
            companyTextBox.HistoryCompany = new List<SettingAccount>(_history);
            userNameTextBox.HistoryUsers = _history;
            companyTextBox.Confirm += SelectCounter;
            companyTextBox.OnModifyCompany += CompanyTextBox_OnModifyCompany;
            companyTextBox.RemoveAccount += CompanyTextBox_RemoveAccount;
            txtApi.MouseDown += TxtApi_MouseDown;
            userNameTextBox.RemoveAccount += UserNameTextBox_RemoveAccount;
            userNameTextBox.Loaded += UserNameTextBox_Loaded;
            btnLogin.Click += BtnLogin_Click;

            // The counter of the most recent login is chosen at start, if the company list still
            // has it.
            SettingAccount last = _history.LastOrDefault();
            ICompany company = last == null ? null : CompanyCollection.Companies.Find(x => x.CompanyID == last.CompanyID);
            Counter counter = company?.CounterList.Find(x => x.CounterID == last.CounterID);
            if (counter != null)
            {
                SelectCounter(company, counter);
            }
        }

        private void InitView()
        {
            Grid grid = new Grid() { Margin = new Thickness(40, 20, 40, 10) };
            grid.AddRows(new GridLength(40), new GridLength(24), new GridLength(40), new GridLength(40), new GridLength(36), new GridLength(40));
            lblMsg.SetForegroundKey(BrushKeys.Red5);
            txtApi.SetForegroundKey(BrushKeys.C4);
            grid.AddChildFLight(companyTextBox, 0, 0);
            grid.AddChildFLight(txtApi, 0, 1);
            grid.AddChildFLight(userNameTextBox, 0, 2);
            grid.AddChildFLight(passwordTextBox, 0, 3);
            grid.AddChildFLight(lblMsg, 0, 4);
            grid.AddChildFLight(btnLogin, 0, 5);
            Content = grid;
        }

        private void SelectCounter(ICompany company, Counter counter)
        {
            _company = company;
            _counter = counter;
            SelectApi(counter.ApiInfos?.FirstOrDefault());
            companyTextBox.Text = counter.CounterName;
            userNameTextBox.UpdateUserPopup(company, counter);
            userNameTextBox.RefrashControl(_history.FindAll(x => x.CompanyID == company.CompanyID && x.CounterID == counter.CounterID));
            lblMsg.Content = "";
        }

        private void SelectApi(ApiInfo apiInfo)
        {
            CurrentApiInfo = apiInfo;
            txtApi.Text = apiInfo == null ? "" : "交易网关：" + apiInfo.ApiName;
        }

        /// <summary>
        /// Opens the address chooser on the chosen counter's addresses; the address it completes
        /// with is the one the login asks for.
        /// </summary>
        private void TxtApi_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NetWorkSelectWindow window = new NetWorkSelectWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.LoadApiInfo(_counter, CurrentApiInfo);
            window.Complete += SelectApi;
            window.ShowDialog();
        }

        /// <summary>
        /// The account box builds an empty account popup on its own Loaded, which runs before
        /// this handler, so the chosen counter's accounts are put into it again.
        /// </summary>
        private void UserNameTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (_counter != null)
            {
                userNameTextBox.UpdateUserPopup(_company, _counter);
            }
        }

        private void CompanyTextBox_OnModifyCompany(object sender, EventArgs e)
        {
            companyTextBox.SetPopupIsOpen(false);
            CompanySelectWindow window = new CompanySelectWindow(false);
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Confirm += SelectCounter;
            window.ShowDialog();
        }

        private void CompanyTextBox_RemoveAccount(object sender, EventArgs e)
        {
            // A company row stands for every saved account of its company and counter.
            SettingAccount removed = sender as SettingAccount;
            _history.RemoveAll(x => x.CompanyID == removed.CompanyID && x.CounterID == removed.CounterID);
            TradeLogin.SaveHistory(_history);
        }

        private void UserNameTextBox_RemoveAccount(object sender, EventArgs e)
        {
            _history.Remove(sender as SettingAccount);
            TradeLogin.SaveHistory(_history);
        }

        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            lblMsg.Content = "";
            btnLogin.IsEnabled = false;
            btnLogin.Content = "登录中...";
            ResultInfo<TradeCaller> result = await TradeLogin.Login(_company, _counter, CurrentApiInfo?.ApiID ?? 0, userNameTextBox.Text, passwordTextBox.Text);
            btnLogin.IsEnabled = true;
            btnLogin.Content = "登录";
            if (result.IsError)
            {
                lblMsg.Content = result.ErrorMsg;
                return;
            }

            Adapter = result.Data;
            IsLogined = true;
            TradeLogin.SaveHistory(TradeLogin.AddToHistory(_history, Adapter.BrokerAccount));
            OpenTradeMain();
            Close();
        }

        /// <summary>
        /// Fills the trader info the trade main window reads, then opens that window (it makes
        /// itself the module's trade main window and parent window).
        /// </summary>
        private void OpenTradeMain()
        {
            UserManger.Current.Company = _company;
            UserManger.Current.Counter = _counter;
            UserManger.Current.ContractInfos = Adapter.ContractInfos;
            UserManger.Current.CurrentFlightState = FlightState.TRADE_READY_State;

            new TradeMainWindow().Show();
        }
    }

    /// <summary>
    /// The login the window drives, kept out of the window class: the input check, the login
    /// through LoginTrader and the login history.
    /// </summary>
    internal static class TradeLogin
    {
        /// <summary>
        /// Setting that keeps the accounts logged in from this window, oldest first, as a JSON list
        /// of SettingAccount. Passwords are not kept.
        /// </summary>
        private const string HistoryKey = "TradeLoginHistory";

        /// <summary>
        /// Why the input can't be logged in with, or null when it can.
        /// </summary>
        private static string CheckInput(ICompany company, Counter counter, string accountID, string password)
        {
            if (company == null || counter == null)
                return "请选择期货公司";
            if (string.IsNullOrWhiteSpace(accountID))
                return "请输入资金账户";
            if (string.IsNullOrWhiteSpace(password))
                return "请输入密码";
            return null;
        }

        /// <summary>
        /// Checks the input, then logs the account in through LoginTrader as the main login
        /// (UseTraderMember.Unknown). The result is known only when LoginTrader has finished: an
        /// error from BeginLogin or from the contract init, or LoginSucceed with the caller, which
        /// by then is registered in TradeCallerManager.
        /// </summary>
        internal static async Task<ResultInfo<TradeCaller>> Login(ICompany company, Counter counter, int apiID, string accountID, string password)
        {
            string error = CheckInput(company, counter, accountID, password);
            if (error != null)
                return new ResultInfo<TradeCaller>(-1, error);

            BrokerAccount account = new BrokerAccount()
            {
                CompanyID = company.CompanyID,
                CounterID = counter.CounterID,
                AccountID = accountID.Trim(),
                Password = password,
                ApiID = apiID,
            };
            // Inited and LoginSucceed may be raised before BeginLogin returns, and off the UI
            // thread, so the first outcome wins and the await resumes on the caller's context.
            TaskCompletionSource<ResultInfo<TradeCaller>> finished = new TaskCompletionSource<ResultInfo<TradeCaller>>(TaskCreationOptions.RunContinuationsAsynchronously);
            LoginTrader loginTrader = new LoginTrader();
            loginTrader.Inited += (result) =>
            {
                if (result.IsError)
                    finished.TrySetResult(result);
            };
            loginTrader.LoginSucceed += (caller) =>
            {
                finished.TrySetResult(new ResultInfo<TradeCaller>(0, "登录成功", caller));
            };
            ResultInfo<TradeCaller> begin = await loginTrader.BeginLogin(account, apiID, UseTraderMember.Unknown);
            if (begin.IsError)
            {
                // A caller that was refused by the counter is not used again.
                begin.Data?.Dispose();
                finished.TrySetResult(begin);
            }
            return await finished.Task;
        }

        internal static List<SettingAccount> ReadHistory()
        {
            string text = SettingManager.Instance.GetValue(HistoryKey);
            if (string.IsNullOrWhiteSpace(text))
                return new List<SettingAccount>();
            return JsonConvert.DeserializeObject<List<SettingAccount>>(text) ?? new List<SettingAccount>();
        }

        internal static void SaveHistory(List<SettingAccount> history)
        {
            SettingManager.Instance.SetValue(HistoryKey, JsonConvert.SerializeObject(history));
        }

        /// <summary>
        /// Moves the account to the end of the history, the place of the most recent login.
        /// </summary>
        internal static List<SettingAccount> AddToHistory(List<SettingAccount> history, BrokerAccount account)
        {
            history.RemoveAll(x => x.CompanyID == account.CompanyID && x.CounterID == account.CounterID && x.Account == account.AccountID);
            history.Add(new SettingAccount() { CompanyID = account.CompanyID, CounterID = account.CounterID, Account = account.AccountID });
            return history;
        }
    }
}
