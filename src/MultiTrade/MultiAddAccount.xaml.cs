/*
 * Runs a dialog for adding several trading accounts at once and logging them in as a batch. Each
 * grid row is a ViewMultiAddAccount held in a static view model, so rows outlive a single window
 * instance. AddRow creates a row and immediately asks the user to pick a company and counter.
 * BtnLoginAll_Click validates the rows and hands the valid ones to TradeLoginManager. That
 * manager's LoggingIn, LoginSuccess, AccountLoginFailed and LoginComplete events find rows again
 * by AccountID, CompanyID and CounterID to update status. A successful row is registered with
 * TradeAccountManager under its GroupID and removed, and the window closes once no rows remain.
 */
using Flight.Base;
using Flight.FutureTrader.CustomControls;
using Flight.TradeCenter;
using Hevo.CompositeControl;
using Hevo.UI.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Flight.FutureTrader.MultiTrade
{
    public partial class MultiAddAccount : TradeWindow
    {
        /// <summary>
        /// Static, so every MultiAddAccount window shares one set of rows and groups. Rows left
        /// from an earlier window (for example after failed logins) reappear when the dialog is
        /// opened again.
        /// </summary>
        private static ViewMultiAddAccountViewModel viewMultiAddAccountViewModel = new ViewMultiAddAccountViewModel();
        /// <summary>
        /// The "logging in" overlay. It is shown while a batch login runs and hidden on completion
        /// or when LoginAccounts returns false.
        /// </summary>
        private Border _borderLogining;
        /// <summary>
        /// The group passed in by the caller. Each new row starts with this GroupID.
        /// </summary>
        private string _groupID;
        /// <summary>
        /// The window-wide show-password flag. It is pushed to every row, so all rows mask or
        /// unmask together.
        /// </summary>
        private bool _isSeePassword = false;

        public MultiAddAccount(string groupID)
            : base(false)
        {
            // The group must be stored before InitData and before any AddRow, since AddRow copies
            // it into each new row.
            _groupID = groupID;
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            EnableDragging();

            // 隐藏title栏
            this.HideCaptionBar();
            // InitializeComponent must run before the overlay is added to gridMain and before
            // InitData touches dataGrid, because both are created by the XAML.
            InitializeComponent();
            _borderLogining = CustomHelper.GetLoginBorder("正在登录中,请稍等....", "DrawingGroup.Connect", IconSizePattern.Huge, 13);
            // The overlay is added to gridMain, which is populated from XAML. The overlay starts
            // visible or hidden according to whatever GetLoginBorder returns; this class only
            // toggles it later.
            gridMain.AddChildFLight(_borderLogining, 0, 0, 3, 3);
            this.InitData();
            // Rows are added on Loaded, not in the constructor, because AddRow opens a modal
            // company picker owned by the main window.
            this.Loaded += MultiAddAccount_Loaded;
        }

        private void MultiAddAccount_Loaded(object sender, RoutedEventArgs e)
        {
            // A new empty row is offered only when the shared list has no rows. Leftover rows from
            // a previous window are shown as they are.
            if (viewMultiAddAccountViewModel.ViewMultiAddAccounts.Count == 0)
            {
                AddRow();
            }
        }

        /// <summary>
        /// 显示登录失败信息
        /// </summary>
        /// <param name="viewMultiAddAccount"></param>
        /// <param name="errorMessage"></param>
        private void ShowErrorMessage(ViewMultiAddAccount viewMultiAddAccount, string errorMessage)
        {
            // A null row is ignored. Otherwise the row is switched into failed state: the status
            // column is hidden and the reason column shows the message.
            if (viewMultiAddAccount != null)
            {
                viewMultiAddAccount.TraderStatus = (int)TradeStatus.LoginFailure;
                viewMultiAddAccount.TraderStatusVisibility = Visibility.Collapsed;
                viewMultiAddAccount.FailedReasonVisibility = Visibility.Visible;
                viewMultiAddAccount.FailedReason = errorMessage;
            }
        }

        /// <summary>
        /// 批量登录点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnLoginAll_Click(object sender, RoutedEventArgs e)
        {
            //获取所有信息
            List<TradeAccount> tradeAccounts = new List<TradeAccount>();
            List<BrokerAccount> brokerAccounts = new List<BrokerAccount>();

            // Each row is checked in turn. A row that fails a check gets an error message and is
            // skipped, but the remaining rows are still processed.
            if (viewMultiAddAccountViewModel.ViewMultiAddAccounts != null && viewMultiAddAccountViewModel.ViewMultiAddAccounts.Count > 0)
            {
                foreach (var view in viewMultiAddAccountViewModel.ViewMultiAddAccounts)
                {
                    // Checks run in a fixed order: company, then account, then password. Only the
                    // first missing field is reported for a row.
                    if (string.IsNullOrEmpty(view.CompanyID))
                    {
                        ShowErrorMessage(view, "未选择期货公司");
                        continue;
                    }
                    if (string.IsNullOrEmpty(view.AccountID))
                    {
                        ShowErrorMessage(view, "未输入账号");
                        continue;
                    }
                    if (string.IsNullOrEmpty(view.Password))
                    {
                        ShowErrorMessage(view, "未输入密码");
                        continue;
                    }

                    // A fresh BrokerAccount is built from the row's identifiers and password so it
                    // can be checked for duplicates and passed to the login manager.
                    BrokerAccount tempBrokerAccount = new BrokerAccount();

                    tempBrokerAccount.AccountID = view.AccountID;
                    tempBrokerAccount.ApiID = view.ApiID;
                    tempBrokerAccount.CompanyID = view.CompanyID;
                    tempBrokerAccount.CounterID = view.CounterID;
                    tempBrokerAccount.Password = view.Password;

                    // 检测账户是否重复
                    if (TradeAccountManager.GetAccount(tempBrokerAccount) != null || brokerAccounts.Contains(tempBrokerAccount))
                    {
                        // A row is rejected if TradeAccountManager already returns an account for
                        // it, or if an earlier row in this same batch produced an equal
                        // BrokerAccount (as judged by BrokerAccount's own equality). For example,
                        // two rows with the same company, counter and account: the first passes
                        // and the second is marked as a duplicate.
                        ShowErrorMessage(view, "该账户已添加,请勿重复添加");
                        continue;
                    }

                    // The TradeAccount carries the row's GroupID alongside the broker account.
                    // Only brokerAccounts is sent to the login manager below.
                    TradeAccount tempTradeAccount = new TradeAccount();
                    tempTradeAccount.GroupID = view.GroupID;
                    tempTradeAccount.BrokerAccount = tempBrokerAccount;

                    // Adding to brokerAccounts here is what makes the in-batch duplicate check
                    // above catch later rows.
                    brokerAccounts.Add(tempBrokerAccount);
                    tradeAccounts.Add(tempTradeAccount);
                }
            }

            //如果有有效信息就登录
            if (brokerAccounts == null || brokerAccounts.Count == 0)
            {
                // With no valid rows, the method returns before the overlay is shown, so the
                // window stays usable and the per-row error messages remain visible.
                return;
            }

            //显示遮罩
            this._borderLogining.Visibility = Visibility.Visible;

            //登录
            TradeLoginManager tradeLoginManager = new TradeLoginManager();
            // The handlers are attached before LoginAccounts is awaited so that no event raised
            // during the login is missed. A new manager is created per click, so handlers from
            // earlier clicks stay on earlier managers.
            tradeLoginManager.LoggingIn += LoginTradeHelper_LoggingIn;
            tradeLoginManager.LoginSuccess += LoginTradeHelper_LoginSuccess;
            tradeLoginManager.AccountLoginFailed += LoginTradeHelper_AccountLoginFailed;
            tradeLoginManager.LoginComplete += LoginTradeHelper_LoginComplete;
            // When LoginAccounts returns false, the overlay is hidden here. Otherwise hiding is
            // left to LoginComplete.
            if (!await tradeLoginManager.LoginAccounts(brokerAccounts, true))
                this._borderLogining.Visibility = Visibility.Hidden;
        }

        private void LoginTradeHelper_LoginComplete(Dictionary<BrokerAccount, string> obj)
        {
            // LoginComplete may be raised off the UI thread, so the overlay change is marshalled
            // through the Dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this._borderLogining.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// 登录失败
        /// </summary>
        /// <param name="account"></param>
        /// <param name="errorMessage"></param>
        private void LoginTradeHelper_AccountLoginFailed(Flight.Base.BrokerAccount account, string errorMessage)
        {
            // Rows are matched to the account by AccountID, CompanyID and CounterID together. If
            // no row matches, for example because it was deleted during login, nothing changes.
            var viewMultiAddAccount = viewMultiAddAccountViewModel.ViewMultiAddAccounts.FirstOrDefault(o => o.AccountID == account.AccountID && o.CompanyID == account.CompanyID && o.CounterID == account.CounterID);
            if (viewMultiAddAccount != null)
            {
                viewMultiAddAccount.TraderStatus = (int)TradeStatus.LoginFailure;
                viewMultiAddAccount.TraderStatusVisibility = Visibility.Collapsed;
                viewMultiAddAccount.FailedReasonVisibility = Visibility.Visible;
                viewMultiAddAccount.FailedReason = errorMessage;
            }
        }

        /// <summary>
        /// 登录成功
        /// </summary>
        /// <param name="account"></param>
        private void LoginTradeHelper_LoginSuccess(Flight.Base.BrokerAccount account)
        {
            // Holds the matched row so that it can be removed later on the UI thread. It stays
            // null when no row matches.
            ViewMultiAddAccount viewLoginFailedModel = null;
            foreach (var viewMultiAccount in viewMultiAddAccountViewModel.ViewMultiAddAccounts)
            {
                if (viewMultiAccount.AccountID == account.AccountID && viewMultiAccount.CompanyID == account.CompanyID && viewMultiAccount.CounterID == account.CounterID)
                {
                    // The first matching row wins. The loop stops at the first match, so at most
                    // one row is removed per success.
                    viewLoginFailedModel = viewMultiAccount;
                    // The account is registered under the group picked in the row's combo box.
                    TradeAccountManager.AddAccount(new TradeAccount(){ BrokerAccount= account, GroupID= viewMultiAccount.GroupID });
                    break;
                }
            }
            //删除
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Contains is checked so that a null or already-removed row does not touch the
                // collection.
                if (viewMultiAddAccountViewModel.ViewMultiAddAccounts.Contains(viewLoginFailedModel))
                {
                    viewMultiAddAccountViewModel.ViewMultiAddAccounts.Remove(viewLoginFailedModel);
                }
                // Once every row has logged in and been removed, the dialog closes by itself. Rows
                // that failed keep it open.
                if (viewMultiAddAccountViewModel.ViewMultiAddAccounts == null || viewMultiAddAccountViewModel.ViewMultiAddAccounts.Count == 0)
                {
                    this.Close();
                }
            }));
        }

        /// <summary>
        /// 正在登录
        /// </summary>
        /// <param name="account"></param>
        private void LoginTradeHelper_LoggingIn(Flight.Base.BrokerAccount account)
        {
            // Matched the same way as the failure handler. The row shows its status column and
            // hides any earlier failure reason while the login is in progress.
            var viewMultiAddAccount = viewMultiAddAccountViewModel.ViewMultiAddAccounts.FirstOrDefault(o => o.AccountID == account.AccountID && o.CompanyID == account.CompanyID && o.CounterID == account.CounterID);
            if (viewMultiAddAccount != null)
            {
                viewMultiAddAccount.TraderStatus = (int)TradeStatus.Loging;
                viewMultiAddAccount.TraderStatusVisibility = Visibility.Visible;
                viewMultiAddAccount.FailedReasonVisibility = Visibility.Collapsed;
            }
        }

        private void BtnAddRow_Click(object sender, RoutedEventArgs e)
        {
            this.AddRow();
        }

        /// <summary>
        /// 添加一行
        /// </summary>
        private void AddRow()
        {
            // Each row gets a Guid string as its ID. The delete link's Tag carries this ID, and it
            // is how TextBlock_MouseLeftButtonDown finds the row. IsShowPassword is set through
            // the property, so the password placeholder and its visibility flags are initialised
            // at creation.
            ViewMultiAddAccount viewMultiAddAccount = new ViewMultiAddAccount()
            {
                ID = Guid.NewGuid().ToString(),
                GroupID = _groupID,
                TraderStatusVisibility = Visibility.Collapsed,
                FailedReasonVisibility = Visibility.Collapsed,
                ApiInfos = new List<ApiInfo>(),
                IsShowPassword = _isSeePassword
            };
            // The row is appended before the picker opens. If the user closes the picker without
            // confirming, the row stays with no company and will fail the company check at login.
            viewMultiAddAccountViewModel.ViewMultiAddAccounts.Add(viewMultiAddAccount);
            this.dataGrid.Focus();
            // Selects the row just added, which is the last one, so it is highlighted while its
            // company is chosen.
            this.dataGrid.SelectedIndex = viewMultiAddAccountViewModel.ViewMultiAddAccounts.Count - 1;
            // 跳出选择期货公司
            var selectControl = new CompanySelectWindow(true);
            selectControl.Owner = Application.Current.MainWindow;
            selectControl.Topmost = true;
            selectControl.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The handler captures this specific row, so confirming fills in the row created by
            // this call even if other rows exist.
            selectControl.Confirm += (company, counter) =>
            {
                // IsMoni is assigned first. Setting it to true starts the simulated-account
                // lookup, which fills AccountID and Password for that row.
                viewMultiAddAccount.IsMoni = company.CompanyID.Equals("MoNiSDK");
                viewMultiAddAccount.CompanyID = company.CompanyID;
                viewMultiAddAccount.CounterID = counter.CounterID;
                // The first API entry is the default; a counter with none leaves the row's ApiID
                // as it was.
                viewMultiAddAccount.ApiID = counter.ApiInfos?.FirstOrDefault()?.ApiID ?? viewMultiAddAccount.ApiID;
                viewMultiAddAccount.ApiInfos = counter.ApiInfos;
            };
            // ShowDialog blocks until the picker closes, so AddRow (and the Loaded handler or
            // button click that called it) returns only afterwards.
            selectControl.ShowDialog();
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {

            // The group list is rebuilt each time a window opens, because the view model is shared
            // across windows.
            viewMultiAddAccountViewModel.TradeGroups.Clear();
            // A first entry with an empty GroupID gives rows a no-group option. It matches the
            // empty-string GroupID a row may carry.
            viewMultiAddAccountViewModel.TradeGroups.Add(new TradeGroup()
            {
                GroupID = "",
                GroupName = "无",
                OrderStrategy = TradeGroupStrategy.GetVolume
            });
            // The remaining entries are the groups currently known to TradeGroupManager, in its
            // order.
            TradeGroupManager.Groups.ForEach(x =>
            {
                viewMultiAddAccountViewModel.TradeGroups.Add(x);
            });
            // The DataContext is set on the grid after the collections are filled.
            this.dataGrid.DataContext = viewMultiAddAccountViewModel;
            // Rows carried over from a previous window are reset to this window's flag (false at
            // construction), so their passwords start masked.
            foreach (ViewMultiAddAccount item in viewMultiAddAccountViewModel.ViewMultiAddAccounts)
            {
                item.IsShowPassword = _isSeePassword;
            }
        }

        private void iconClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 删除账户
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked TextBlock's Tag holds the row ID assigned in AddRow. If no row has that
            // ID, nothing is removed.
            string id = (sender as TextBlock).Tag as string;
            var viewMultiAddAccount = viewMultiAddAccountViewModel.ViewMultiAddAccounts.FirstOrDefault(o => o.ID.Equals(id));
            if (viewMultiAddAccount != null)
            {
                viewMultiAddAccountViewModel.ViewMultiAddAccounts.Remove(viewMultiAddAccount);
            }
        }

        private void TradeWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //如果点击空白区域，则选中“AddRow”按钮
            if (Keyboard.FocusedElement is PasswordBox || Keyboard.FocusedElement == null || Keyboard.FocusedElement is DataGridCell)
            {
                // Moving focus to the add-row button takes it away from a password box or grid
                // cell when the user clicks empty space.
                btnAddRow.Focus();
            }

        }


        private void iconNotSee_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag is flipped first. The icon, tooltip and every row are then updated from the
            // new value.
            _isSeePassword = !_isSeePassword;
            HevoIcon btn = sender as HevoIcon;
            if (_isSeePassword)
            {
                btn.ToolTip = "显示密码";
                btn.IconGeometry = (Geometry)Application.Current.Resources["Drawline.Tool.Hide"];
            }
            else
            {
                btn.ToolTip = "隐藏密码";
                btn.IconGeometry = (Geometry)Application.Current.Resources["Drawline.Tool.Visible"];
            }
            // Each row's IsShowPassword setter recomputes its displayed text, so existing
            // passwords switch between masked and plain at once.
            foreach (ViewMultiAddAccount item in viewMultiAddAccountViewModel.ViewMultiAddAccounts)
            {
                item.IsShowPassword = _isSeePassword;
            }
        }
    }

    /// <summary>
    /// Shared by all MultiAddAccount windows through the static field. Both collections exist from
    /// construction.
    /// </summary>
    public class ViewMultiAddAccountViewModel
    {
        public System.Collections.ObjectModel.ObservableCollection<ViewMultiAddAccount> ViewMultiAddAccounts { get; set; } = new System.Collections.ObjectModel.ObservableCollection<ViewMultiAddAccount>();
        
        public System.Collections.ObjectModel.ObservableCollection<TradeGroup> TradeGroups { get; set; } = new System.Collections.ObjectModel.ObservableCollection<TradeGroup>();
    }

    /// <summary>
    /// One editable grid row. The display-only properties (watermarks and visibilities) are derived
    /// inside the setters of AccountID, Password, PasswordWaterMark and IsShowPassword, and are not
    /// meant to be set independently.
    /// </summary>
    public class ViewMultiAddAccount : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 模拟账户
        /// </summary>
        private bool _isMoni;
        /// <summary>
        /// 模拟账户
        /// </summary>
        public bool IsMoni
        {
            get { return _isMoni; }
            set
            {
                _isMoni = value;
                // Only true triggers the lookup. Setting false leaves AccountID and Password
                // unchanged. The lookup task is not awaited, so the notification below fires
                // before the account data arrives.
                if (_isMoni)
                {
                    GetMoNiAccountInfo();
                }
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsMoni"));
            }
        }

        /// <summary>
        /// ID
        /// </summary>
        private string _id;
        /// <summary>
        /// ID
        /// </summary>
        public string ID
        {
            get { return _id; }
            set
            {
                _id = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ID"));
            }
        }

        /// <summary>
        /// 账号水印
        /// </summary>
        private Visibility _accountIDWaterMark;
        /// <summary>
        /// 账号水印
        /// </summary>
        public Visibility AccountIDWaterMark
        {
            get { return _accountIDWaterMark; }
            set
            {
                _accountIDWaterMark = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AccountIDWaterMark"));
            }
        }

        /// <summary>
        /// 账号
        /// </summary>
        private string _accountID;
        /// <summary>
        /// 账号
        /// </summary>
        public string AccountID
        {
            get { return _accountID; }
            set
            {
                _accountID = value;
                // The account hint is shown only while AccountID is null or empty.
                AccountIDWaterMark = string.IsNullOrEmpty(_accountID) ? Visibility.Visible : Visibility.Collapsed;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AccountID"));
            }
        }

        /// <summary>
        /// 密码水印显示
        /// </summary>
        private Visibility _passwordWaterMarkVisibility;
        /// <summary>
        /// 密码水印
        /// </summary>
        public Visibility PasswordWaterMarkVisibility
        {
            get { return _passwordWaterMarkVisibility; }
            set
            {
                _passwordWaterMarkVisibility = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PasswordWaterMarkVisibility"));
            }
        }

        /// <summary>
        /// 显示多账户密码
        /// </summary>
        private Visibility _passwordVisibility;
        /// <summary>
        /// 显示多账户密码
        /// </summary>
        /// <value>The visibility.</value>
        public Visibility PasswordVisibility
        {
            get { return _passwordVisibility; }
            set
            {
                _passwordVisibility = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PasswordVisibility"));
            }
        }

        /// <summary>
        /// PasswordWaterMark holds exactly one of three things: this prompt, a mask, or the plain
        /// password.
        /// </summary>
        private string _passwordWaterMark = "双击输入密码";
        /// <summary>
        /// 密码水印
        /// </summary>
        public string PasswordWaterMark
        {
            get { return _passwordWaterMark; }
            set
            {
                _passwordWaterMark = value;
                // Both visibilities are derived by comparing the text with the prompt. For the
                // prompt, the watermark is Visible and the password is Collapsed. For the mask or
                // the plain password, it is the reverse.
                PasswordWaterMarkVisibility = this._passwordWaterMark == "双击输入密码" ? Visibility.Visible : Visibility.Collapsed;
                PasswordVisibility = this._passwordWaterMark == "双击输入密码" ? Visibility.Collapsed : Visibility.Visible;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PasswordWaterMark"));
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
        private string _password;
        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                if (!string.IsNullOrEmpty(_password))
                {
                    // For a non-empty password, the displayed text depends on _isShowPassword.
                    // With the flag false, "abc" shows as the mask. With it true, it shows as
                    // "abc". An empty or null password falls back to the prompt.
                    PasswordWaterMark = _isShowPassword ? _password : "●●●●●●●●";
                }
                else
                {
                    PasswordWaterMark = "双击输入密码";
                }
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Password"));
            }
        }


        private bool _isShowPassword;
        /// <summary>
        /// 是否显示密码
        /// </summary>
        public bool IsShowPassword
        {
            get { return _isShowPassword; }
            set
            {
                _isShowPassword = value;
                // This reapplies the same rule as the Password setter, so toggling the flag
                // updates the displayed text without changing the password itself.
                if (!_isShowPassword)
                {
                    PasswordWaterMark = string.IsNullOrEmpty(_password) ? "双击输入密码" : "●●●●●●●●";
                }
                else
                {
                    PasswordWaterMark = string.IsNullOrEmpty(_password) ? "双击输入密码" : this.Password;
                }
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsShowPassword"));
            }
        }

        /// <summary>
        /// api 服务
        /// </summary>
        private List<ApiInfo> _apiInfos;
        /// <summary>
        /// api服务
        /// </summary>
        public List<ApiInfo> ApiInfos
        {
            get { return _apiInfos; }
            set
            {
                _apiInfos = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ApiInfos"));
            }
        }

        /// <summary>
        /// 期货公司ID
        /// </summary>
        private string _comPanyID;
        /// <summary>
        /// 期货公司ID
        /// </summary>
        public string CompanyID
        {
            get { return _comPanyID; }
            set
            {
                _comPanyID = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CompanyID"));
            }
        }

        /// <summary>
        /// 交易状态
        /// </summary>
        private int _traderStatus;
        /// <summary>
        /// 交易状态
        /// </summary>
        public int TraderStatus
        {
            get { return _traderStatus; }
            set
            {
                _traderStatus = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TraderStatus"));
            }
        }
        /// <summary>
        /// 交易状态可视状态
        /// </summary>
        private Visibility _traderStatusVisibility;
        /// <summary>
        /// 交易状态可视状态
        /// </summary>
        public Visibility TraderStatusVisibility
        {
            get { return _traderStatusVisibility; }
            set
            {
                _traderStatusVisibility = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TraderStatusVisibility"));
            }
        }

        /// <summary>
        /// 登录失败可视状态
        /// </summary>
        private Visibility _failedReasonVisibility;
        /// <summary>
        /// 登录失败可视状态
        /// </summary>
        public Visibility FailedReasonVisibility
        {
            get { return _failedReasonVisibility; }
            set
            {
                _failedReasonVisibility = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("FailedReasonVisibility"));
            }
        }
        /// <summary>
        /// 登录失败原因
        /// </summary>
        private string _failedReason;
        /// <summary>
        /// 登录失败原因
        /// </summary>
        public string FailedReason
        {
            get { return _failedReason; }
            set
            {
                _failedReason = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("FailedReason"));
            }
        }

        /// <summary>
        /// 柜台ID
        /// </summary>
        private int _counterID;
        /// <summary>
        /// 柜台ID
        /// </summary>
        public int CounterID
        {
            get { return _counterID; }
            set
            {
                _counterID = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CounterID"));
            }
        }

        /// <summary>
        /// 前置机ID
        /// </summary>
        private int _apiID;
        /// <summary>
        /// 前置机ID
        /// </summary>
        public int ApiID
        {
            get { return _apiID; }
            set
            {
                _apiID = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ApiID"));
            }
        }

        /// <summary>
        /// 组ID
        /// </summary>
        private string _groupID;

        /// <summary>
        /// 组ID
        /// </summary>
        public string GroupID
        {            
            get { return _groupID; }
            set
            {
                _groupID = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("GroupID"));
            }
        }
        /// <summary>
        /// Fills the row with the current user's simulated account. It is called from the IsMoni
        /// setter without being awaited, so AccountID and Password are set later, once the request
        /// completes.
        /// </summary>
        private async System.Threading.Tasks.Task GetMoNiAccountInfo()
        {
            // Without a user ID there is nothing to look up. The row is left untouched and no
            // error is shown.
            if (string.IsNullOrWhiteSpace(UserManger.UserInfo.UserID))
                return;
            var result = await SimulateTrade.GetAccount(UserManger.UserInfo.UserID);
            // On success, Data becomes the account number and a fixed password is filled in.
            // Setting Password also updates the masked display.
            if (!result.IsError)
            {
                AccountID = result.Data;
                Password = "88888888";
            }
            else
            {
                // On error, both fields are cleared, so the row shows its account and password
                // prompts again.
                AccountID = string.Empty;
                Password = string.Empty;
            }
        }
    }
}
