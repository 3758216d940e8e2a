/*
 * Shows trade accounts, either all of them or only those of one selected trade group, and lets the
 * user create, pin, delete and re-strategize groups, move accounts between groups and log every
 * listed account in. The selected group id in _groupID drives everything: RefreshDataGirdView
 * rebuilds the grid rows from TradeAccountManager, filtered by that id, and the layout and
 * operation menu switch between all-accounts mode and group mode. Group lists are kept twice, once
 * for the side list and once with a leading "无" entry for the per-row combo boxes, and every
 * change is mirrored in both. Static manager events subscribed in the constructor are removed in
 * Dispose(bool).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flight.Base;
using Privotec.CompositeControl;
using Privotec.CompositeControl.SystemSetting;
using Privotec.Sdk;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.Sdk.Business;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Jalsavan.Sdk;
using Flight.Sdk.DataCenter;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// MultiAccountWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MultiAccountWindow : TradeWindow, IDisposable
    {        
        /// <summary>
        /// Id of the group selected in listViewMenu. Empty means the all-accounts item, where
        /// RefreshDataGirdView shows every account, SetMainAccount marks no row as main and
        /// LoginWindow_Closed assigns no group.
        /// </summary>
        private string _groupID = string.Empty;

        /// <summary>
        /// Groups bound to the side list. They are in the same order as _cbTradeGroups without its
        /// first entry.
        /// </summary>
        private ObservableCollection<TradeGroup> _tradeGroups = new ObservableCollection<TradeGroup>();
        /// <summary>
        /// Grid rows, cleared and refilled by each RefreshDataGirdView. The login and asset
        /// handlers update rows in place by matching the account.
        /// </summary>
        private ObservableCollection<ViewTradeGroup> _tradeGroupView = new ObservableCollection<ViewTradeGroup>(); 
        /// <summary>
        /// Filled by CreateOrderStrategys and used as the items of cbOrderStrategy.
        /// </summary>
        private ObservableCollection<OrderStrategy> _orderStrategys = new ObservableCollection<OrderStrategy>();
        /// <summary>
        /// Accounts behind the current rows, replaced on every refresh. btnLoginAll_Click and
        /// comboBoxWheel_SelectionChanged read it.
        /// </summary>
        private List<TradeAccount> _tradeAccounts = new List<TradeAccount>();
            
        /// <summary>
        /// The same groups as _tradeGroups, but index 0 is a "无" placeholder with an empty GroupID,
        /// so each row's combo box can show "no group". Every add, remove or move on _tradeGroups
        /// is repeated here with an offset of one.
        /// </summary>
        private ObservableCollection<TradeGroup> _cbTradeGroups = new ObservableCollection<TradeGroup>();

        /// <summary>
        /// Replaced by InitDataGrid during Loaded. SetMenu writes MenuSource onto whichever
        /// instance is current, so it must run after InitDataGrid for the grid to see the menu.
        /// </summary>
        private MultiAccountViewModel _multiAccountViewModelViewModel = new MultiAccountViewModel();
        /// <summary>
        /// Built by CreateGroupMenu and opened by TextBlock_MouseRightButtonUp. Its items act on
        /// the group in _groupID.
        /// </summary>
        private ContextMenu rightMenu = new ContextMenu();

        public MultiAccountWindow()
            : base(false)
        {            
            // CreateGroupMenu touches only rightMenu, so it can run before InitializeComponent.
            // CreateOrderStrategys below needs cbOrderStrategy and must run after it.
            CreateGroupMenu();
            this.EnableDragging();
            this.HideCaptionBar();
            InitializeComponent();
            // Convert.ToBoolean turns the stored lock setting into the flag. SetTradeLockStatus
            // shows the open-lock icon when the flag is true.
            bool isLocked = Convert.ToBoolean(personal_center.instance.GetValue("basic_set/trade_safe/lock_trade"));
            SetTradeLockStatus(isLocked);
            CreateOrderStrategys();

            // The main window becomes the owner so that CenterOwner can place this window over it.
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // These static events keep a reference to this window until Dispose(bool) unsubscribes
            // them.
            TradeAccountManager.AccountChanged += AccountChanged;
            TradeGroupManager.AddTradeGroupEvent += TradeGroupManager_AddTradeGroupEvent;

            // Placeholder first entry of the row combo lists. Its empty GroupID matches rows whose
            // account has no known group.
            _cbTradeGroups.Add(new TradeGroup() { GroupID = "", GroupName = "无", OrderStrategy = TradeGroupStrategy.PropotionSmart });
            // Copies the manager's groups, in its order, into both lists.
            TradeGroupManager.Groups.ForEach(x => {
                _tradeGroups.Add(x);
                _cbTradeGroups.Add(x);
            });
            this.listViewMenu.DataContext = this._tradeGroups;
            this.Loaded += MultiAccountWindow_Loaded;

            // Asset and connection changes are pushed into existing rows without a full refresh.
            DataCenterManger.AssestCenter.OnAssetInfoChanged += AssestCenter_OnAssetInfoChanged;
            TradeCallerManager.TraderChanged += Trader_TradeCallerChanged;
        }

        private void TradeGroupManager_AddTradeGroupEvent(TradeGroup tradeGroup)
        {
            // Adds the group raised by the manager only if no group with the same GroupID is
            // listed. btnAddGroup_Click also adds a newly created group itself, so whichever runs
            // first wins and no duplicate appears.
            TradeGroup g = _tradeGroups.FirstOrDefault(o => o.GroupID == tradeGroup.GroupID);
            if (g == null)
            {
                _tradeGroups.Add(tradeGroup);
                _cbTradeGroups.Add(tradeGroup);
            }
        }

        /// <summary>
        /// 创建交易组数菜单
        /// </summary>
        private void CreateGroupMenu()
        {
            // Two items, "置顶" (pin to top) and "删除" (delete). Their handlers find the group
            // through _groupID rather than through the clicked element.
            var menuItemTop = new MenuItem();
            menuItemTop.Height = 32;
            menuItemTop.Header = "置顶";
            menuItemTop.Click += MenuItemTop_Click;
            rightMenu.Items.Add(menuItemTop);

            var menuItemFirst = new MenuItem();
            menuItemFirst.Height = 32;
            menuItemFirst.Header = "删除";
            menuItemFirst.Click += MenuItemDelete_Click;
            rightMenu.Items.Add(menuItemFirst);
        }

        /// <summary>
        /// 创建下单策略列表
        /// </summary>
        private void CreateOrderStrategys()
        {
            // Clearing first keeps a repeated call from duplicating the entries.
            _orderStrategys.Clear();
            // The six strategies offered, in display order. Each entry's Name and Description come
            // from the OrderStrategyAttribute on the enum value.
            List<TradeGroupStrategy> strs = new List<TradeGroupStrategy>() { TradeGroupStrategy.Replication, TradeGroupStrategy.ProportionReplication, TradeGroupStrategy.MultipleReplication,
                TradeGroupStrategy.AverageSmart, TradeGroupStrategy.PropotionSmart, TradeGroupStrategy.ProportionCustom };

            strs.ForEach(o =>
            {
                OrderStrategyAttribute oa = o.GetEnumAttributes<OrderStrategyAttribute>();
                OrderStrategy order = new OrderStrategy();
                // The enum is stored as an int. RefreshOrderStrategy and
                // cbOrderStrategy_SelectionChanged cast cbOrderStrategy.SelectedValue to int or
                // back to the enum, and listViewMenu_SelectionChanged assigns
                // (int)group.OrderStrategy to it.
                order.OrderStrategyValue = (int)o;
                order.Name = oa.Name;
                order.Description = oa.Description;
                _orderStrategys.Add(order);
            });
            this.cbOrderStrategy.ItemsSource = _orderStrategys;
        }

        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MultiAccountWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // GetViewTradeGroupModel looks up each account's company in
            // CompanyCollection.Companies, so the list is loaded first when it is still null.
            if (CompanyCollection.Companies == null)
            {
                await Jalsavan.Sdk.QuerySupport.InitCompany();
            }
            // Order matters: rows are built, then a new view model is bound to those rows, then
            // the all-accounts layout is applied and the menu is set on the new view model.
            this.RefreshDataGirdView();
            this.InitDataGrid();
            this.SelectAll();
            this.SetMenu();
        }

        /// <summary>
        /// 删除交易组菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            // In all-accounts mode _groupID is empty, no group matches, and the click does
            // nothing.
            var group = this._tradeGroups.FirstOrDefault(o => o.GroupID == _groupID);
            if (group != null)
            {
                var accounts = TradeAccountManager.GetAccounts(group.GroupID);
                // Set when any account of the group has open orders, valid conditional orders or
                // valid stop orders. The loop stops at the first hit.
                bool hasTrade = false;
                if (accounts != null && accounts.Count > 0)
                {
                    foreach (var account in accounts)
                    {
                        var orderInfos = DataCenterManger.OrderCenter.GetOpenOrderInfos(account.BrokerAccount);
                        if (orderInfos != null && orderInfos.Count > 0)
                        {
                            hasTrade = true;
                            break;
                        }
                        var condiOrderInfos = CondiOrderOp.GetValidOrder(account.BrokerAccount);
                        if (condiOrderInfos != null && condiOrderInfos.Count > 0)
                        {
                            hasTrade = true;
                            break;
                        }

                        var stopOrderInfos = StopOrderOp.GetValidOrder(account.BrokerAccount);
                        if (stopOrderInfos != null && stopOrderInfos.Count > 0)
                        {
                            hasTrade = true;
                            break;
                        }
                    }
                }
                // Only the confirmation text differs. It warns that unfinished orders keep
                // running. Choosing cancel returns without any change.
                if (hasTrade)
                {
                    if (!MessageShow.ShowWarn($"确定删除\"{group.GroupName}\"交易组吗？ 该交易组仍有交易(委托，条件单，损益单)未完成，删除组将不会终止交易", "删除", "取消", "删除交易组",
                                                                  this, null, MessageBoxButtonType.KeepGoWithNoTipImage))
                    {
                        return;
                    }
                }
                else
                {
                    if (!MessageShow.ShowWarn($"确定删除\"{group.GroupName}\"交易组吗", "删除", "取消", "删除交易组", this, null, MessageBoxButtonType.KeepGoWithNoTipImage))
                    {
                        return;
                    }
                }
                // The manager removes the group first, and the local lists change only when it
                // reports no error.
                var resultInfo = TradeGroupManager.RemoveGroup(group.GroupID);
                if (resultInfo.IsError)
                {
                    MessageShow.ShowWarn(resultInfo.ErrorMsg, null, null, MessageBoxButtonType.TipWidthImage);
                }
                else
                {
                    // The group leaves both lists, then the window switches to all-accounts mode
                    // with an empty _groupID and a full refresh.
                    _tradeGroups.Remove(group);
                    _cbTradeGroups.Remove(group);
                    itemMenuAllAccount.IsSelected = true;
                    listViewMenu.SelectedIndex = -1;
                    this._groupID = string.Empty;
                    this.RefreshDataGirdView();
                }
            }
        }

        /// <summary>
        /// 交易-菜单置顶
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemTop_Click(object sender, RoutedEventArgs e)
        {
            // Moves the group to the front of both lists: index 0 in _tradeGroups, but index 1 in
            // _cbTradeGroups, because "无" stays first. With groups A, B, C, pinning C gives C, A,
            // B and 无, C, A, B. UpTop asks the manager to record the new order, and SelectedIndex
            // 0 keeps the pinned group selected because it now sits first.
            var group = this._tradeGroups.FirstOrDefault(o => o.GroupID == _groupID);
            if (group != null)
            {
                _tradeGroups.Remove(group);
                _cbTradeGroups.Remove(group);
                _tradeGroups.Insert(0, group);
                _cbTradeGroups.Insert(1, group);
                TradeGroupManager.UpTop(group.GroupID);
                this.listViewMenu.SelectedIndex = 0;
            }
        }

        #region 交易组

        private void comboBoxWheel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The row is the one whose combo box raised the event, taken from its DataContext. Find
            // returns null if the account has disappeared from _tradeAccounts since the last
            // refresh. A null GroupID means the combo box lost its item (the group was moved by
            // 置顶), not a user choice.
            var viewTrade = (sender as FrameworkElement)?.DataContext as ViewTradeGroup;
            if (viewTrade == null || viewTrade.GroupID == null)
            {
                return;
            }
            // Returns when the row already shows the account's group, so an event that carries no
            // change writes nothing.
            var trade = _tradeAccounts.Find(o => o.BrokerAccount == viewTrade.BrokerAccount);
            if (trade.GroupID == viewTrade.GroupID)
            {
                return;
            }
            // The local account is updated too, so the next event compares against the new group.
            trade.GroupID = viewTrade.GroupID;
            TradeAccountManager.SetAccountGroup(trade.BrokerAccount, viewTrade.GroupID);
        }

        /// <summary>
        /// 添加交易组按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            // The dialog and the tracking call run inside the callback passed to
            // VerificationHelper.VerificationGuest.
            VerificationHelper.VerificationGuest(() =>
            {
                var groupWindow = new CreateTradeGroupWindow(this);
                bool? isReLogin = groupWindow.ShowDialog();
                // Only a dialog result of true with a created group changes the lists. The group
                // is added unless AddTradeGroupEvent already added it, then it is selected and the
                // menu expander is opened.
                if (isReLogin == true && groupWindow.TradeGroup != null)
                {
                    var g = _tradeGroups.FirstOrDefault(o => o.GroupID == groupWindow.TradeGroup.GroupID);
                    if (g == null)
                    {
                        _tradeGroups.Add(groupWindow.TradeGroup);
                        _cbTradeGroups.Add(groupWindow.TradeGroup);
                    }
                    listViewMenu.SelectedValue = groupWindow.TradeGroup;
                    this.expanderMenu.IsExpanded = true;
                }
                // Sent after the dialog closes, whether or not a group was created.
                Flight.Sdk.CbasCenter.SendCbas(4357, FKeyInput.KeyInputPageMouse, FMouseInput.MOUSE_BTN_INVALID, new string[]{"交易组管理" , "创建交易组"});
            });
        }

        private void itemMenuAllAccount_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handles the all-accounts item: it clears the group selection, empties _groupID and
            // rebuilds the grid with every account.
            this.itemMenuAllAccount.IsSelected = true;
            this.listViewMenu.SelectedIndex = -1;
            this._groupID = string.Empty;
            this.RefreshDataGirdView();
        }


        /// <summary>
        /// 交易组发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listViewMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index means no group is selected: the all-accounts layout and the full
            // operation menu are applied.
            if (listViewMenu.SelectedIndex < 0)
            {
                this.SelectAll();
                this.SetMenu();
                return;
            }
            // Group mode uses the group menu, shows the add-existing-account button and the
            // strategy panel, and lowers the minimum heights from the all-accounts value of 451 to
            // 391.
            this.SetMenu(false);

            borBtnAddExistingAccount.Visibility = Visibility.Visible;
            plOrderStrategy.Visibility = Visibility.Visible;
            scroviewer.MinHeight = 391;
            dataGrid.MinHeight = 391;
            itemMenuAllAccount.IsSelected = false;
           
            TradeGroup group = listViewMenu.SelectedItem as TradeGroup;
            if (group != null)
            {
                // The handler is detached while the combo is set to the group's stored strategy.
                // Otherwise this programmatic change would be written back through
                // UpdateGroupStrategy. It is attached again afterwards.
                this.cbOrderStrategy.SelectionChanged -= cbOrderStrategy_SelectionChanged;
                this.cbOrderStrategy.SelectedValue = (int)group.OrderStrategy;
                this.RefreshOrderStrategy();
                this.cbOrderStrategy.SelectionChanged += cbOrderStrategy_SelectionChanged;
                // _groupID must be set before RefreshDataGirdView, which filters by it.
                this._groupID = group.GroupID;
                this.RefreshDataGirdView();
            }
        }

        #endregion 

        #region 交易账户

        private void AssestCenter_OnAssetInfoChanged(BrokerAccount arg1, AssetInfo arg2)
        {
            // Matches rows by AccountID and refreshes only their balance and available funds.
            foreach (var viewTradeGroup in _tradeGroupView)
            {
                if (viewTradeGroup.AccountID.Equals(arg1.AccountID))
                {
                    UpdateAssetInfo(viewTradeGroup, arg2);
                }
            }
        }

        private void Trader_TradeCallerChanged(BrokerAccount arg1, bool arg2)
        {
            // Reuses the login-success path: status 2 when connected, 0 otherwise, plus an asset
            // refresh.
            Login_LoginSucceed(arg1, arg2);
        }

        private void TextBlock_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the group menu only if it is not already open. Its items act on the group in
            // _groupID.
            if (!rightMenu.IsOpen)
            {
                rightMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// 刷新下单策略
        /// </summary>
        private void RefreshOrderStrategy()
        {
            // No selection leaves the column visibility unchanged.
            if(this.cbOrderStrategy.SelectedValue == null)
            {
                return;
            }
            // Replication shows the single-multiple column. PropotionSmart shows the split-share
            // and share-of-all columns. Every other strategy hides all three; for example,
            // ProportionReplication shows none of them.
            if ((int)this.cbOrderStrategy.SelectedValue == (int)TradeGroupStrategy.Replication)
            {
                columnSingleMulitple.Visibility = Visibility.Visible;
            }
            else
            {
                columnSingleMulitple.Visibility = Visibility.Collapsed;
            }

            if ((int)this.cbOrderStrategy.SelectedValue == (int)TradeGroupStrategy.PropotionSmart)
            {
                columnSplitShare.Visibility = Visibility.Visible;
                columnAccountForAll.Visibility = Visibility.Visible;
            }
            else
            {
                columnSplitShare.Visibility = Visibility.Collapsed;
                columnAccountForAll.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 帐户下单策率
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbOrderStrategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A strategy change is stored only in group mode, after the columns are updated for
            // it.
            TradeGroup group = listViewMenu.SelectedItem as TradeGroup;
            if (group != null)
            {
                this.RefreshOrderStrategy();
                TradeGroupManager.UpdateGroupStrategy(group.GroupID, (TradeGroupStrategy)this.cbOrderStrategy.SelectedValue);
            }
        }
        #endregion

        #region 表格数据
        public void InitDataGrid()
        {
            // A new view model each call, bound to the same collections, so later rebuilds of
            // _tradeGroupView appear without rebinding.
            this._multiAccountViewModelViewModel = new MultiAccountViewModel();   
            this._multiAccountViewModelViewModel.TradeGroupView = this._tradeGroupView;
            this._multiAccountViewModelViewModel.TradeGroups = this._cbTradeGroups;
            this.dataGrid.DataContext = _multiAccountViewModelViewModel;
        }

        /// <summary>
        /// 全部
        /// </summary>
        private void SelectAll()
        {
            // The all-accounts layout hides the group-only controls and columns and uses minimum
            // heights of 451.
            this.borBtnAddExistingAccount.Visibility = Visibility.Collapsed;
            this.plOrderStrategy.Visibility = Visibility.Collapsed;
            this.columnSingleMulitple.Visibility = Visibility.Collapsed;
            this.columnSplitShare.Visibility = Visibility.Collapsed;
            this.columnAccountForAll.Visibility = Visibility.Collapsed;
            this.scroviewer.MinHeight = 451;
            this.dataGrid.MinHeight = 451;
        }

        /// <summary>
        /// 设置菜单功能菜单
        /// </summary>
        private void SetMenu(bool isAll = true)
        {
            // Both menus share six operations. All-accounts mode adds RemoveAccount, and group
            // mode adds Topping and RemoveTransactionGroup.
            if (isAll)
            {
                _multiAccountViewModelViewModel.MenuSource = new List<MultiTradeOperation>() { MultiTradeOperation.SwitchingSeat,
                                                                                               MultiTradeOperation.SwitchingGateWay,
                                                                                               MultiTradeOperation.BankTransfer,
                                                                                               MultiTradeOperation.BillAndPassword,
                                                                                               MultiTradeOperation.ChinaMarginMarketMonitoring,
                                                                                               MultiTradeOperation.UpdatePassword,                                                                                               
                                                                                               MultiTradeOperation.RemoveAccount};
            }
            else
            {
                _multiAccountViewModelViewModel.MenuSource = new List<MultiTradeOperation>() { MultiTradeOperation.SwitchingSeat,
                                                                                               MultiTradeOperation.SwitchingGateWay,
                                                                                               MultiTradeOperation.BankTransfer,
                                                                                               MultiTradeOperation.BillAndPassword,                                                                                               
                                                                                               MultiTradeOperation.ChinaMarginMarketMonitoring,
                                                                                               MultiTradeOperation.UpdatePassword,
                                                                                               MultiTradeOperation.Topping,
                                                                                               MultiTradeOperation.RemoveTransactionGroup};
            }
        }
        #endregion

        #region 表格操作按钮

        /// <summary>
        /// 添加账户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddAccount_Click(object sender, RoutedEventArgs e)
        {
            // _groupID may be empty in all-accounts mode. The tracking call is sent after the
            // dialog closes.
            var add = new MultiAddAccount(this._groupID);
            add.Topmost = true;
            add.ShowDialog();
            Flight.Sdk.CbasCenter.SendCbas(4358, FKeyInput.KeyInputPageMouse, FMouseInput.MOUSE_BTN_INVALID, new string[] { "交易组管理", "添加新账户" });
        }

        private void LoginWindow_Closed(object sender, EventArgs e)
        {
            // Acts only on a successful login. An existing account is left alone when no group is
            // selected, and then the grid is not refreshed. In group mode it is moved into the
            // selected group, after a prompt if it already belongs to another group. An unknown
            // account is added with the selected group and the window's ApiID.
            LoginWindow win = sender as LoginWindow;
            if (win != null && win.IsLogined)
            {
                TradeAccount tradeAccount = TradeAccountManager.GetAccount(win.Adapter.BrokerAccount);

                if (tradeAccount != null)
                {
                    if (string.IsNullOrEmpty(_groupID))
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(tradeAccount.GroupID))
                    {
                        var oldG = TradeGroupManager.Groups.Find(o => o.GroupID == tradeAccount.GroupID);
                        var newG = TradeGroupManager.Groups.Find(o => o.GroupID == this._groupID);
                        if (MessageShow.ShowWarn($"该账户已存在于“{oldG.GroupName}”,是否移动到“{newG.GroupName}”", "移动", "保留在原组", "提示", this, null, MessageBoxButtonType.KeepGoWithNoTipImage))
                        {
                            TradeAccountManager.SetAccountGroup(tradeAccount.BrokerAccount, _groupID);
                        }
                    }
                    else
                    {
                        TradeAccountManager.SetAccountGroup(tradeAccount.BrokerAccount, _groupID);
                    }
                }
                else
                {
                    TradeAccount newAccount = new TradeAccount();
                    newAccount.BrokerAccount = win.Adapter.BrokerAccount;
                    newAccount.GroupID = this._groupID;
                    newAccount.BrokerAccount.ApiID = win.CurrentApiInfo.ApiID;
                    TradeAccountManager.AddAccount(newAccount);
                }
                // The refresh is posted to the Dispatcher instead of running inside the Closed
                // handler.
                this.Dispatcher.InvokeAsync(() =>
                {
                    this.RefreshDataGirdView();
                });
            }
        }

        /// <summary>
        /// 登录所有账户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnLoginAll_Click(object sender, RoutedEventArgs e)
        {
            // The login, add and add-existing buttons are disabled for the duration. A new
            // TradeLoginManager is created per click, with its four events wired to the row-status
            // handlers.
            SetLoginingControlStatus(false);
            TradeLoginManager _tradeLoginHelper = new TradeLoginManager();
            _tradeLoginHelper.LoginSuccess += LoginTradeHelper_LoginSuccess;
            _tradeLoginHelper.LoggingIn += LoginTradeHelper_LoggingIn;
            _tradeLoginHelper.AccountLoginFailed += LoginTradeHelper_AccountLoginFailed;
            _tradeLoginHelper.LoginComplete += LoginTradeHelper_LoginComplete;

            // These are the accounts currently shown: the group's accounts in group mode, every
            // account otherwise.
            var allLoginAccounts = _tradeAccounts.Select(o => o.BrokerAccount).ToList();
            // With no accounts the buttons are enabled again and no login starts.
            if(allLoginAccounts.Count == 0)
            {
                MessageShow.ShowTip("请先添加交易账户");
                SetLoginingControlStatus(true);
                return;
            }
            // A false result enables the buttons again at once. Otherwise
            // LoginTradeHelper_LoginComplete enables them.
            var result = await _tradeLoginHelper.LoginAccounts(allLoginAccounts, false);
            if (result == false)
            {
                SetLoginingControlStatus(true);
            }

            Flight.Sdk.CbasCenter.SendCbas(4359, FKeyInput.KeyInputPageMouse, FMouseInput.MOUSE_BTN_INVALID, new string[]{"交易组管理" , "登录全部账户"});
        }

        private void LoginTradeHelper_LoginComplete(Dictionary<BrokerAccount, string> failedLoginAccounts)
        {
            // Runs on the UI thread through BeginInvoke: it enables the buttons again and lists
            // any failures.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {                
                SetLoginingControlStatus(true);                
                OpenFailedAccountWindow(failedLoginAccounts);                
            }));
        }

        private void LoginTradeHelper_AccountLoginFailed(BrokerAccount account, string errorMessage)
        {
            // TraderStatus codes are 0 for not logged in or failed, 1 for logging in and 2 for
            // logged in. They are the same values that GetViewTradeGroupModel and
            // Login_LoginSucceed set. Rows are matched by BrokerAccount with ==.
            var x = _tradeGroupView.FirstOrDefault(X => X.BrokerAccount == account);
            if (x != null)
            {
                x.TraderStatus = 0;
            }
        }

        private void LoginTradeHelper_LoggingIn(BrokerAccount account)
        {
            var x = _tradeGroupView.FirstOrDefault(X => X.BrokerAccount == account);
            if (x != null)
            {
                x.TraderStatus = 1;
            }
        }

        private void LoginTradeHelper_LoginSuccess(BrokerAccount account)
        {
            var x = _tradeGroupView.FirstOrDefault(X => X.BrokerAccount == account);
            if (x != null)
            {
                x.TraderStatus = 2;
            }
        }

        private void Login_LoginSucceed(BrokerAccount account, bool connected)
        {
            // Matches rows by AccountID, sets status 2 or 0 from connected, and reloads the asset
            // figures from the asset center.
            foreach (var viewTradeGroup in _tradeGroupView)
            {
                if (viewTradeGroup.AccountID.Equals(account.AccountID))
                {
                    viewTradeGroup.TraderStatus = connected ? 2 : 0;
                    UpdateAssetInfo(viewTradeGroup, DataCenterManger.AssestCenter.Get(account));
                }
            }
        }

        private void SetLoginingControlStatus(bool isEnabled)
        {
            btnLoginAll.IsEnabled = isEnabled;
            btnAddAccount.IsEnabled = isEnabled;           
            btnAddExistingAccount.IsEnabled = isEnabled;
        }

        private void OpenFailedAccountWindow(Dictionary<BrokerAccount, string> failedLoginAccounts)
        {
            // The failure window opens only when at least one account failed, and it is shown
            // non-modally.
            if (failedLoginAccounts.Count > 0)
            {
                MultiLoginFailedWindow fw = new MultiLoginFailedWindow(failedLoginAccounts, false);
                fw.Show();
            }
        }

        #endregion

        #region private
        /// <summary>
        /// 刷新表格列表
        /// </summary>
        private void RefreshDataGirdView()
        {
            // Rebuilds the rows from all accounts returned by GetAccounts(""). In group mode it
            // keeps only that group's accounts, sorted by Sequence. The all-accounts list keeps
            // the manager's order.
            _tradeGroupView.Clear();
            this._tradeAccounts = TradeAccountManager.GetAccounts("").ToList();

            if (!string.IsNullOrWhiteSpace(_groupID))
            {
                this._tradeAccounts = _tradeAccounts.FindAll(x => x.GroupID == _groupID).OrderBy(o => o.Sequence).ToList();
            }
            // Sum of OrderShare over the shown accounts only. For example, shares 2, 3 and 5 give
            // a total of 10, and the rows show 2/10, 3/10 and 5/10.
            decimal allPercent = this._tradeAccounts.Sum(o => o.OrderShare);
            foreach (var trade in _tradeAccounts)
            {
                var model = GetViewTradeGroupModel(trade, allPercent);
                _tradeGroupView.Add(model);
            }
            // Runs after the rows exist, because it marks them by position.
            SetMainAccount();
        }

        /// <summary>
        /// 设置主账户标记
        /// </summary>
        private void SetMainAccount()
        {
            // Only the first row can be main, and only in group mode. With three rows in a group,
            // row 0 is main and rows 1 and 2 are not; in all-accounts mode no row is. Group rows
            // are sorted by Sequence, so the main row is the one with the lowest Sequence.
            if (_tradeGroupView != null && _tradeGroupView.Count > 0)
            {
                for (int i = 0; i < _tradeGroupView.Count; i++)
                {
                    if (i == 0)
                    {
                        if (string.IsNullOrEmpty(_groupID))
                        {
                            _tradeGroupView[0].IsMain = false;
                        }
                        else
                        {
                            _tradeGroupView[0].IsMain = true;
                        }
                    }
                    else
                    {
                        _tradeGroupView[i].IsMain = false;
                    }
                }
            }
        }

        /// <summary>
        /// 转换成数据模型
        /// </summary>
        /// <param name="data"></param>
        /// <param name="allPrcent"></param>
        /// <returns></returns>
        private ViewTradeGroup GetViewTradeGroupModel(TradeAccount data, decimal allPrcent)
        {
            ViewTradeGroup model = new ViewTradeGroup();
            model.BrokerAccount = data.BrokerAccount;
            model.UserName = data.UserName;
            model.AccountID       = data.BrokerAccount.AccountID;
            // The counter name is found through the company, then the counter. It is empty when
            // either one is not found.
            var company             = CompanyCollection.Companies.Find(x=>x.CompanyID == data.BrokerAccount.CompanyID);
            var counter             = company == null ? null : company.CounterList.Find(x=>x.CounterID == data.BrokerAccount.CounterID);
            model.CounterName    = counter == null ? "" : counter.CounterName;

            // A non-zero multiple is shown with one decimal, for example 2 becomes "2.0". Zero is
            // shown as "0".
            model.OrderMultiple   = data.OrderMultiple == 0 ? "0" : data.OrderMultiple.ToString("f1");
            model.OrderShare      = data.OrderShare;
            model.PrcentForALL = data.OrderShare.ToString() + "/" + allPrcent.ToString();
            // An account whose group is not in TradeGroupManager.Groups gets an empty GroupID, the
            // same value as the "无" combo entry.
            var group = TradeGroupManager.Groups.Find(x => x.GroupID == data.GroupID);
            model.GroupID = group?.GroupID ?? string.Empty;
            // A trade caller for the account means it is logged in: assets are filled and the
            // status is 2. Otherwise the status is 0 and the balances stay at their defaults.
            var caller = TradeCallerManager.Get(data.BrokerAccount);
            if (caller != null)
            {
                AssetInfo asset = DataCenterManger.AssestCenter.Get(data.BrokerAccount);
                UpdateAssetInfo(model, asset);
                model.TraderStatus = 2;
            }
            else
            {
                model.TraderStatus = 0;
            }
            return model;
        }

        /// <summary>
        /// 刷新资产
        /// </summary>
        /// <param name="viewTradeGroup"></param>
        /// <param name="asset"></param>
        private void UpdateAssetInfo(ViewTradeGroup viewTradeGroup, AssetInfo asset)
        {
            // A null asset shows 0. Otherwise values go through Convert.ToInt32, so the row holds
            // whole numbers only.
            viewTradeGroup.CurrentBalance = asset == null ? 0 : Convert.ToInt32(asset.CurrentBalance);

            viewTradeGroup.Available      = asset == null ? 0 : Convert.ToInt32(asset.Available);
        }

        #endregion
        private void IconClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

       

        #region 账户变化刷新
        /// <summary>
        /// 账户改变
        /// </summary>
        /// <param name="account"></param>
        /// <param name="mutliTradeAccountOperateEnum"></param>
        private void AccountChanged(TradeAccount account, MutliTradeAccountOperate mutliTradeAccountOperateEnum)
        {
            // Drag-over notifications are ignored. An added account does not refresh all-accounts
            // mode. Every other change rebuilds the grid through the Dispatcher.
            if (mutliTradeAccountOperateEnum == MutliTradeAccountOperate.DragOver)
            {
                return;
            }
            if (mutliTradeAccountOperateEnum == MutliTradeAccountOperate.AddAccount && this.listViewMenu.SelectedIndex == -1)
            {
                return;
            }
            this.Dispatcher.InvokeAsync(() =>
            {
                this.RefreshDataGirdView();
            });         
        }
        #endregion

        #region 底部操作
        private void btnAddExistingAccount_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected group. The dialog is modal, owned by this window and receives
            // _groupID.
            if (this.listViewMenu.SelectedIndex < 0)
            {
                return;
            }
            var addAccessWindow = new AddGroupAccountWindow(_groupID);
            addAccessWindow.Owner = this;
            addAccessWindow.ShowDialog();
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the click handled and, when the settings window is hidden, opens it topmost
            // with focus on the trade-lock setting.
            e.Handled = true;
            if (!SystemSettingWindow.GetInstance().Visible)
            {
                SystemSettingWindow.GetInstance().ShowDialogWithLayer();
                SystemSettingWindow.GetInstance().PrivotecWindow.Topmost = true;
                SystemSettingWindow.GetInstance().SetTradeLockFocus();
            }
        }

        /// <summary>
        /// 修改交易锁状态
        /// </summary>
        public void SetTradeLockStatus(bool IsOpen)
        {
            // Posted through BeginInvoke, so it takes effect on the UI thread after the current
            // dispatcher work.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsOpen)
                {
                    this.iconOpenLock.Visibility = Visibility.Visible;
                    this.iconCloseLock.Visibility = Visibility.Collapsed;
                    this.tradeLockText.Text = "交易锁已开启";
                }
                else
                {
                    this.iconCloseLock.Visibility = Visibility.Visible;
                    this.iconOpenLock.Visibility = Visibility.Collapsed;
                    this.tradeLockText.Text = "交易锁已关闭";
                }
            }));
        }
        #endregion

        private void TradeWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // When nothing has keyboard focus, or a grid cell has it, a mouse press moves focus to
            // the scroll viewer.
            if (Keyboard.FocusedElement == null || Keyboard.FocusedElement is DataGridCell)
            {
                this.scroviewer.Focus();
            }
        }

        private void IconQuestion_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the help window: it opens one when none is open and closes the open one
            // otherwise.
            WebWindow winOpened = AppManager.GetInstance().GetOpenedWin<WebWindow>();
            if (winOpened == null)
            {
                winOpened = new WebWindow("多账户交易使用说明", UrlType.KEY_TRADE_MULTI_EXPLAIN, 596, 700);
                winOpened.Owner = this;
                winOpened.Show();
            }
            else
            {
                winOpened.Close();
            }
        }

        #region IDisposable
        public void Dispose()
        {
            // The finalizer is suppressed because Dispose(bool) has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Removes the four static subscriptions made in the constructor, so the managers no
            // longer hold this window. It runs the same whether disposing is true or false.
            DataCenterManger.AssestCenter.OnAssetInfoChanged -= AssestCenter_OnAssetInfoChanged;
            TradeCallerManager.TraderChanged -= Trader_TradeCallerChanged;
            TradeAccountManager.AccountChanged -= AccountChanged;
            TradeGroupManager.AddTradeGroupEvent -= TradeGroupManager_AddTradeGroupEvent;
        }

        #endregion
    }
}
