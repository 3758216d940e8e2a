/*
 * Provides a WPF selector that lets the user pick either one trade group or one broker account.
 * Beside the selector it shows a login-status indicator and a label for the selected group's order
 * strategy. The constructor builds the visual tree and subscribes to static events on
 * TradeCallerManager, TradeAccountManager and TradeGroupManager. It then calls InitAccountsView to
 * pick a default selection. Menu clicks change SelectedGroup or SelectedAccount, start a login
 * through ReStartLogin when the new selection is not logged in, and raise SelectorChanged so
 * consumers can re-read GetSelectedAccounts. Login callbacks arrive through TradeLoginManager and
 * are marshalled onto the Dispatcher before they touch any UI. Dispose must be called, because it
 * removes the static subscriptions that otherwise keep the instance reachable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Flight.Base;
using Flight.CustomerControl.UC;
using Flight.FutureTrader.MultiTrade;
using Flight.Sdk;
using Flight.TradeCenter;
using Hevo.Sdk;
using Hevo.UI.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Every path that sets SelectedGroup or SelectedAccount clears the other one, so at most one
    /// of them is non-null at a time. Consumers listen to SelectorChanged and then call
    /// GetSelectedAccounts or GetSelectedTrader.
    /// </summary>
    public class MultiAccountsControl : ContentControl, IDisposable
    {
        #region 变量
        /// <summary>
        /// True from the moment ReStartLogin starts a login until DealLoginCallBack runs, or until
        /// LoginAccounts reports that it did not start. While it is true, OnAccountBtnClick does
        /// not rebuild the menu, and Login_LoginSucceed does not recompute the status for connected
        /// accounts.
        /// </summary>
        private bool _isLogging;
        private Button _btnGroupOrAccount;

        private MultiTradeContextMenu _accountMenu;
        private TradeLoginStatusControl _loginStatusControl;
        private Border _borderTradeGroupStrategy;
        private TextBlock _txtTradeGroupStrategy;

        public TradeGroup SelectedGroup { get; private set; }
        public BrokerAccount SelectedAccount { get; private set; }

        public event Action<MultiAccountsControl> SelectorChanged;
        /// <summary>
        /// Static, so every live instance subscribes to it in its constructor. A group check change
        /// in any instance's menu therefore reaches all instances.
        /// </summary>
        private static event Action<string> GroupChanged;
        #endregion

        #region 构造函数
        static MultiAccountsControl()
        {
        }

        public MultiAccountsControl()
        {
            IsTabStop = false;

            // The style stored under "CustomComboBox" is registered as the implicit Button style
            // in this control's own resources, so _btnGroupOrAccount picks it up without setting
            // Style explicitly.
            Style s = Application.Current.Resources["CustomComboBox"] as Style;
            Resources.Add(typeof(Button), s);

           
            // LastChildFill is false so the three children docked Left stay at their natural width
            // instead of the last one stretching.
            DockPanel dock = new DockPanel
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                LastChildFill = false
            };

            // The menu is anchored below the whole control and is opened from OnAccountBtnClick.
            _accountMenu = new MultiTradeContextMenu();
            _accountMenu.PlacementTarget = this;
            _accountMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

            _loginStatusControl = new TradeLoginStatusControl
            {
                Margin = new Thickness(0, 0, 5, 0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };


            _txtTradeGroupStrategy = new TextBlock
            {
                Margin = new Thickness(3, 0, 3, 0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            _borderTradeGroupStrategy = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3, 3, 3, 3),
                Margin = new Thickness(3, 0, 0, 0)
            };
            // Brush and font are set through resource keys rather than fixed values.
            _borderTradeGroupStrategy.SetBorderBrushKey(Hevo.UI.BrushKeys.L2);
            _borderTradeGroupStrategy.Child = _txtTradeGroupStrategy;

            _txtTradeGroupStrategy.SetFontSizeKey(Hevo.UI.FontKeys.Small);
            _txtTradeGroupStrategy.SetForegroundKey(Hevo.UI.BrushKeys.C2);

            _btnGroupOrAccount = new Button
            {
                IsTabStop = false
            };

            // Hovering over the indicator opens the failed-login or logging popup, depending on
            // the current state.
            _loginStatusControl.MouseEnter += _loginStatusControl_MouseEnter;

            // Docking order gives left-to-right layout: status indicator, selector button,
            // strategy label.
            dock.AddChildFLight(_loginStatusControl, Dock.Left);
            dock.AddChildFLight(_btnGroupOrAccount, Dock.Left);
            dock.AddChildFLight(_borderTradeGroupStrategy, Dock.Left);

            _btnGroupOrAccount.Click += OnAccountBtnClick;

            // Both popups must exist before any handler that calls CloseAllPop or opens them can
            // run.
            CreateLoginPopup();
            CreateLoginingPopup();
            Content = dock;

            // These handlers are on the owned menu, not on static managers, and Dispose does not
            // remove them.
            _accountMenu.AddNewAccount += AddNewAccount;
            _accountMenu.AccountMenuItemClick += AccountMenuItemClick;
            _accountMenu.GroupMenuItemClick += GroupMenuItemClick;
            _accountMenu.GroupChanged += GroupCheckChanged;

            // Static manager events hold a reference to this instance until Dispose removes these
            // handlers.
            TradeCallerManager.TraderChanged += Trader_TradeCallerChanged;
            TradeAccountManager.AccountGroupChanged += TradeAccountManager_AccountGroupChanged;
            TradeGroupManager.RemoveTradeGroupEvent += TradeGroupManager_RemoveTradeGroupEvent;
            TradeGroupManager.UpdateGroupStrategyEvent += TradeGroupManager_UpdateGroupStrategyEvent;
            GroupChanged += MultiAccountsControl_GroupAccountsChanged;
            TradeAccountManager.AccountChanged += AccountChanged;

            // A default selection is chosen first, so the status refresh below reads the group or
            // account that was just selected.
            InitAccountsView();
            RefreshLoginStatusControl();
        }

        /// <summary>
        /// Applies a strategy change only when it is for the currently selected group. The stored
        /// group's OrderStrategy is overwritten and the label and tooltip are refreshed.
        /// </summary>
        private void TradeGroupManager_UpdateGroupStrategyEvent(TradeGroup tradeGroup)
        {
            if (SelectedGroup != null)
            {
                // The null-conditional keeps a null argument from throwing. The inner check then
                // skips that case.
                if (SelectedGroup.GroupID == tradeGroup?.GroupID)
                {
                    if (tradeGroup != null)
                    {
                        SelectedGroup.OrderStrategy = tradeGroup.OrderStrategy;
                        // The cast to Enum lets the GetEnumAttributes extension read the
                        // strategy's OrderStrategyAttribute, whose Name becomes both the label
                        // text and the button tooltip.
                        _txtTradeGroupStrategy.Text = ((Enum)tradeGroup.OrderStrategy).GetEnumAttributes<OrderStrategyAttribute>().Name;
                        _btnGroupOrAccount.ToolTip = ((Enum)tradeGroup.OrderStrategy).GetEnumAttributes<OrderStrategyAttribute>().Name;
                    }

                }
            }

        }


        /// <summary>
        /// Clearing SelectedGroup before InitAccountsView sends that method into its
        /// default-selection branch, so the first remaining group, or else the first account, is
        /// selected.
        /// </summary>
        private void TradeGroupManager_RemoveTradeGroupEvent(TradeGroup tradeGroup)
        {
            if (SelectedGroup != null)
            {
                if (SelectedGroup.GroupID == tradeGroup?.GroupID)
                {
                    SelectedGroup = null;
                    InitAccountsView();
                }
            }



        }

        /// <summary>
        /// Reacts only to a Delete of the account that is currently selected. If the manager still
        /// returns that account, its display name is written back to the button. If the manager no
        /// longer returns it, the method leaves everything unchanged.
        /// </summary>
        private void AccountChanged(TradeAccount tradeAccount, MutliTradeAccountOperate mutliTradeAccountOperateEnum)
        {
            if (mutliTradeAccountOperateEnum == MutliTradeAccountOperate.Delete)//如果账户被删除
            {
                if (tradeAccount != null)
                {
                    if (tradeAccount.BrokerAccount == SelectedAccount)
                    {
                        var account = TradeAccountManager.GetAccount(tradeAccount.BrokerAccount);
                        if (account == null)
                        {
                            return;
                        }

                        _btnGroupOrAccount.Content = TradeAccountManager.GetAccountName(tradeAccount.BrokerAccount);

                    }
                }
               
            }
        }

      

        /// <summary>
        /// Rebroadcasts the menu's change through the static event, so the button text of every
        /// instance is refreshed, not only this one.
        /// </summary>
        private void GroupCheckChanged(string groupID)
        {
            GroupChanged?.Invoke(groupID);
        }

        /// <summary>
        /// Only the NotLogin and Logging states open a popup. Any other state shows nothing on
        /// hover.
        /// </summary>
        private void _loginStatusControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_loginStatusControl.MuiltTradeLoginStatus == MuiltTradeLoginState.NotLogin)
            {
                _loginFailedPop.IsOpen = true;
            }
            else if (_loginStatusControl.MuiltTradeLoginStatus == MuiltTradeLoginState.Logging)
            {
                _loggingPop.IsOpen = true;
            }
        }

        private MultiLoginFailedControl _mulitLoginFailedControl;
        private System.Windows.Controls.Primitives.Popup _loginFailedPop;

        /// <summary>
        /// Builds the failed-login popup under the status indicator. StaysOpen is false so a click
        /// elsewhere closes it. The negative HorizontalOffset shifts it left of the indicator's
        /// edge.
        /// </summary>
        private void CreateLoginPopup()
        {
            _mulitLoginFailedControl = new MultiLoginFailedControl()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Lets the user retry from inside the popup, using the same path as a selection
            // change.
            _mulitLoginFailedControl.ReStartLogin += ReStartLogin;

            _loginFailedPop = new System.Windows.Controls.Primitives.Popup()
            {
                AllowsTransparency = true,
                PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Slide,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = false,

                HorizontalOffset = -23
            };



            // The helper wraps the control in the framed tip child that becomes the popup content.
            var _borderChild = Hevo.Sdk.PopUpTipslHelper.GetTipPopupChildTop(_mulitLoginFailedControl, 144, 20);
            _loginFailedPop.Child = _borderChild;
            _loginFailedPop.PlacementTarget = _loginStatusControl;
        }

        /// <summary>
        /// When the moved account enters or leaves the selected group, the status, the group text
        /// including the partial marker, and consumers are all refreshed, then the method returns.
        /// Otherwise, if the selected account is no longer known to the manager, the selection is
        /// cleared and re-initialised.
        /// </summary>
        private void TradeAccountManager_AccountGroupChanged(BrokerAccount brokerAccount, string newGroupID, string oldGroupID)
        {
            if (SelectedGroup != null)
            {
                if (SelectedGroup.GroupID == newGroupID || SelectedGroup.GroupID == oldGroupID)
                {
                    RefreshLoginStatusControl();
                    RefreshGroupContent();
                    SelectorChanged?.Invoke(this);
                    return;
                }

            }

            if (SelectedAccount != null)
            {
                if (SelectedAccount == brokerAccount)
                {
                    var account = TradeAccountManager.GetAccount(brokerAccount);
                    if (account == null)
                    {
                        SelectedAccount = null;
                        InitAccountsView();
                    }
                }
            }
        }

        private MulitLoggingControl _mulitLoggingControl;
        private System.Windows.Controls.Primitives.Popup _loggingPop;
        /// <summary>
        /// Builds the logging popup with the same placement and framing as the failed-login popup,
        /// so the two appear in the same spot under the indicator.
        /// </summary>
        private void CreateLoginingPopup()
        {
            _mulitLoggingControl = new MulitLoggingControl()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };

            _loggingPop = new System.Windows.Controls.Primitives.Popup()
            {
                AllowsTransparency = true,
                PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Slide,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = false,
                HorizontalOffset = -23
            };

            var _borderChild = Hevo.Sdk.PopUpTipslHelper.GetTipPopupChildTop(_mulitLoggingControl, 144, 20);
            _loggingPop.Child = _borderChild;
            _loggingPop.PlacementTarget = _loginStatusControl;
        }

        /// <summary>
        /// Called before a login restart, on button clicks and when login results are handled, so a
        /// stale popup never stays visible over a new state.
        /// </summary>
        private void CloseAllPop()
        {
            _loginFailedPop.IsOpen = false;
            _loggingPop.IsOpen = false;
        }



        /// <summary>
        /// Logs in every account of the selected group, or the single selected account. If neither
        /// is selected, an empty list is passed to LoginAccounts. A group with no accounts goes
        /// straight to NotLogin and returns before _isLogging is set. A new TradeLoginManager is
        /// created on each call, and its events drive the rest of the flow. Because the method is
        /// async void, callers continue as soon as the first await is reached.
        /// </summary>
        private async void ReStartLogin()
        {
            CloseAllPop();
            List<BrokerAccount> brokerAccounts = new List<BrokerAccount>();
            if (SelectedGroup != null)
            {
                // This takes all accounts in the group by ID, whereas GetSelectedAccounts uses the
                // other GetAccounts overload with true.
                var accounts = TradeAccountManager.GetAccounts(SelectedGroup.GroupID);
                if (accounts == null || accounts.Count == 0)
                {
                    _loginStatusControl.MuiltTradeLoginStatus = MuiltTradeLoginState.NotLogin;
                    return;
                }
                brokerAccounts = accounts.Select(o => o.BrokerAccount).ToList();
            }
            else if (SelectedAccount != null)
            {
                brokerAccounts.Add(SelectedAccount);
            }
            _isLogging = true;

            TradeLoginManager _tradeLoginHelper = new TradeLoginManager();
            _tradeLoginHelper.LoggingIn += LoginTradeHelper_LoggingIn;
            _tradeLoginHelper.AccountLoginFailed += LoginTradeHelper_AccountLoginFailed;
            _tradeLoginHelper.LoginComplete += LoginTradeHelper_LoginComplete;
            bool isBeginLogin = await _tradeLoginHelper.LoginAccounts(brokerAccounts);
            // LoggingIn may already have disabled the button, so it is re-enabled here together
            // with clearing the flag when the login never starts.
            if (isBeginLogin == false)
            {
                _isLogging = false;
                _btnGroupOrAccount.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs on the login manager's side, so the UI work is posted to the Dispatcher.
        /// DealLoginCallBack posts a further operation of its own. Its status update therefore runs
        /// after the failed-account window has been shown by this one.
        /// </summary>
        private void LoginTradeHelper_LoginComplete(Dictionary<BrokerAccount, string> failedLoginAccounts)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _btnGroupOrAccount.IsEnabled = true;
                DealLoginCallBack();
                //在全部结束后弹出失败账号
                OpenFailedAccountWindow(failedLoginAccounts);
            }));

        }

        /// <summary>
        /// Marks only that account's menu entry. The overall indicator is recomputed once all
        /// accounts are done, in DealLoginCallBack.
        /// </summary>
        private void LoginTradeHelper_AccountLoginFailed(BrokerAccount account, string errorMessage)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _accountMenu.UpdateAccountLoginStatus(account, MuiltTradeLoginState.NotLogin);
            }));

        }

        /// <summary>
        /// The button stays disabled from the first account's attempt until LoginComplete, so the
        /// selection cannot change mid-login.
        /// </summary>
        private void LoginTradeHelper_LoggingIn(BrokerAccount account)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                _btnGroupOrAccount.IsEnabled = false;

                _loginStatusControl.MuiltTradeLoginStatus = MuiltTradeLoginState.Logging;
                _accountMenu.UpdateAccountLoginStatus(account, MuiltTradeLoginState.Logging);
            }));

        }

        /// <summary>
        /// Called from Trader_TradeCallerChanged. A connect is ignored when the account is unknown
        /// or lies outside the current selection. For example, if group "G1" is selected and an
        /// account of "G2" connects, the method returns. When no ReStartLogin run is active, the
        /// status is recomputed. A disconnect of the selected account clears the selection if the
        /// account was removed, and always refreshes the indicator.
        /// </summary>
        private void Login_LoginSucceed(BrokerAccount account, bool connected)
        {
            if (connected)
            {
                var acc = TradeAccountManager.GetAccount(account);
                if (acc == null)
                {
                    return;
                }

                if (SelectedAccount != null && SelectedAccount != account)
                {
                    return;
                }

                if (SelectedGroup != null && SelectedGroup.GroupID != acc.GroupID)
                {
                    return;
                }


                if (_isLogging == false)//判断是否为点击重新连接 
                {
                    DealLoginCallBack();
                    return;
                }

            }
            else
            {
                if (SelectedAccount == account)
                {
                    var existing = TradeAccountManager.GetAccount(account);
                    if (existing == null)
                    {
                        SelectedAccount = null;
                        InitAccountsView();
                    }
                    RefreshLoginStatusControl();
                }
            }
        }

        /// <summary>
        /// Clears the logging flag and sets the indicator to Success or NotLogin from the manager
        /// that owns the current selection. It is posted to the Dispatcher because login callbacks
        /// may arrive off the UI thread.
        /// </summary>
        private void DealLoginCallBack()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _isLogging = false;
                CloseAllPop();

                if (SelectedGroup != null)
                {
                    if (TradeGroupManager.GetLoginStatus(SelectedGroup.GroupID) == true)
                    {
                        _loginStatusControl.MuiltTradeLoginStatus = MuiltTradeLoginState.Success;
                    }
                    else
                    {
                        _loginStatusControl.MuiltTradeLoginStatus = MuiltTradeLoginState.NotLogin;
                    }
                }
                else if (SelectedAccount != null)
                {
                    bool loginStatus = TradeAccountManager.GetLoginStatus(SelectedAccount);

                    _loginStatusControl.MuiltTradeLoginStatus =
                        (loginStatus == true
                        ? MuiltTradeLoginState.Success
                        : MuiltTradeLoginState.NotLogin);
                }
            }));
        }

        /// <summary>
        /// 在全部结束后弹出失败账号
        /// </summary>
        private void OpenFailedAccountWindow(Dictionary<BrokerAccount, string> failedLoginAccounts)
        {
            // The window is shown only when at least one account failed, and after the whole batch
            // has finished.
            if (failedLoginAccounts.Count > 0)
            {
                MultiLoginFailedWindow loginFailedWindow = new MultiLoginFailedWindow(failedLoginAccounts, false);
                loginFailedWindow.Show();
            }
        }

        /// <summary>
        /// Passing true forces the Logging state without consulting the managers. Otherwise the
        /// state comes from TradeGroupManager for a group or TradeAccountManager for an account.
        /// With nothing selected, the indicator is left as it is.
        /// </summary>
        private void RefreshLoginStatusControl(bool isConnect = false)
        {
            if (isConnect == true)
            {
                _loginStatusControl.MuiltTradeLoginStatus = MuiltTradeLoginState.Logging;
                return;
            }

            if (SelectedGroup != null)
            {
                if (TradeGroupManager.GetLoginStatus(SelectedGroup.GroupID) == true)
                {
                    _loginStatusControl.MuiltTradeLoginStatus = MuiltTradeLoginState.Success;
                }
                else
                {
                    _loginStatusControl.MuiltTradeLoginStatus = MuiltTradeLoginState.NotLogin;
                }
            }
            else if (SelectedAccount != null)
            {
                bool loginStatus = TradeAccountManager.GetLoginStatus(SelectedAccount);

                _loginStatusControl.MuiltTradeLoginStatus =
                    (loginStatus == true
                    ? MuiltTradeLoginState.Success
                    : MuiltTradeLoginState.NotLogin);
            }
        }

        /// <summary>
        /// Handles connect and disconnect notifications for any caller asynchronously on the
        /// Dispatcher. When InitAccountsView returns true, it has already chosen a new selection
        /// and raised SelectorChanged, so nothing more is done. A disconnect of an account in the
        /// current selection notifies consumers before the status handling in Login_LoginSucceed.
        /// </summary>
        public void Trader_TradeCallerChanged(BrokerAccount account, bool connected)
        {

            this.Dispatcher.InvokeAsync(new Action(() =>
            {
                if (InitAccountsView() == true)
                {
                    return;
                }
                if (connected == false)
                {
                    if (GetSelectedAccounts().Contains(account) == true)
                        SelectorChanged?.Invoke(this);
                }

                Login_LoginSucceed(account, connected);
            }));
        }

        /// <summary>
        /// The button text is refreshed for any group ID, since RefreshGroupContent reads the
        /// current selection. Consumers are notified only when the changed group is the selected
        /// one.
        /// </summary>
        private void MultiAccountsControl_GroupAccountsChanged(string groupID)
        {
            RefreshGroupContent();
            if (SelectedGroup != null)
            {
                if (SelectedGroup.GroupID == groupID)
                {
                    SelectorChanged?.Invoke(this);
                }
            }


        }

        /// <summary>
        /// Appends "( 部分 )" when not all of the group's accounts are checked. For example, group
        /// "A" with 2 of 3 accounts checked shows "A( 部分 )", and with all 3 checked it shows "A".
        /// With no group selected, the button is left untouched.
        /// </summary>
        private void RefreshGroupContent()
        {
            if (SelectedGroup != null)
            {
                if (TradeGroupManager.IsAllAccountsChecked(SelectedGroup.GroupID))
                {
                    _btnGroupOrAccount.Content = SelectedGroup.GroupName;
                }
                else
                {
                    _btnGroupOrAccount.Content = SelectedGroup.GroupName + "( 部分 )";
                }
            }
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// Never returns null for the account and empty cases: those build a new list. The group
        /// case maps the manager's accounts for this group to their BrokerAccount values.
        /// </summary>
        public List<BrokerAccount> GetSelectedAccounts()
        {

            if (SelectedGroup != null)
            {
                return TradeAccountManager.GetAccounts(SelectedGroup, true).Select(x => x.BrokerAccount).ToList();
            }
            else if (SelectedAccount != null)
            {
                return new List<BrokerAccount> { SelectedAccount };
            }
            else
            {
                return new List<BrokerAccount>();
            }
        }

        /// <summary>
        /// Returns the caller of the first selected account, or null when nothing is selected. For
        /// a group, the other accounts' callers are not returned here.
        /// </summary>
        public TradeCaller GetSelectedTrader()
        {
            var accounts = GetSelectedAccounts();
            if (accounts.Count == 0)
            {
                return null;
            }
            return TradeCallerManager.Get(accounts.FirstOrDefault());
        }
        #endregion

        #region 事件处理


        /// <summary>
        /// While a login runs, the menu is opened without InitAccountMenu, so it keeps the
        /// per-account Logging and NotLogin marks set by the login callbacks.
        /// </summary>
        private void OnAccountBtnClick(object sender, RoutedEventArgs e)
        {
            CloseAllPop();

            if (_isLogging == false)
            {
                if (SelectedGroup != null)
                {
                    _accountMenu.InitAccountMenu(SelectedGroup);
                }
                else
                {
                    _accountMenu.InitAccountMenu(SelectedAccount);
                }
            }
            _accountMenu.IsOpen = true;
        }

        /// <summary>
        /// A group is applied only if its ID differs from the current one and it still exists in
        /// TradeGroupManager.Groups. Otherwise the account branch is tried. An account unknown to
        /// TradeAccountManager is accepted only when it is the main caller's account. The status
        /// indicator is refreshed on every call, even when nothing was changed.
        /// </summary>
        public void SetSelectGroupOrAccount(TradeGroup tradeGroup, BrokerAccount brokerAccount)
        {
            if (tradeGroup != null && tradeGroup.GroupID != SelectedGroup?.GroupID)
            {
                var group = TradeGroupManager.Groups.Find(o => o.GroupID == tradeGroup.GroupID);
                if (group == null)
                {
                    return;
                }

                if (TradeGroupManager.IsAllAccountsChecked(tradeGroup.GroupID) == false)
                {
                    _btnGroupOrAccount.Content = tradeGroup.GroupName + "( 部分 )";
                }
                else
                {
                    _btnGroupOrAccount.Content = tradeGroup.GroupName;
                }

                SelectedGroup = tradeGroup;

                SelectedAccount = null;

                // Visible here and Hidden in the account branch, so the label keeps its layout
                // space either way. Collapsed, used elsewhere, frees that space.
                _borderTradeGroupStrategy.Visibility = Visibility.Visible;

                _txtTradeGroupStrategy.Text = tradeGroup.OrderStrategy.GetEnumAttributes<OrderStrategyAttribute>().Name;
                _btnGroupOrAccount.ToolTip = tradeGroup.OrderStrategy.GetEnumAttributes<OrderStrategyAttribute>().Name;
                SelectorChanged?.Invoke(this);

            }
            else if (brokerAccount != null && brokerAccount != SelectedAccount)
            {
                var account = TradeAccountManager.GetAccount(brokerAccount);
                if (account == null)
                {
                    if (brokerAccount != TradeCallerManager.Main?.BrokerAccount)
                    {
                        return;
                    }
                }

                _btnGroupOrAccount.Content = _btnGroupOrAccount.ToolTip = TradeAccountManager.GetAccountName(brokerAccount);
                SelectedGroup = null;
                if (brokerAccount != TradeCallerManager.Main?.BrokerAccount)
                {
                    // The manager's own BrokerAccount instance is stored, so later reference
                    // comparisons against SelectedAccount match what the managers return.
                    SelectedAccount = account.BrokerAccount;
                }
                else
                {
                    SelectedAccount = brokerAccount;
                }

                _borderTradeGroupStrategy.Visibility = Visibility.Hidden;

                SelectorChanged?.Invoke(this);
            }
            RefreshLoginStatusControl();
        }

        /// <summary>
        /// Hidden rather than Collapsed, so toggling does not shift the selector button.
        /// </summary>
        public void IsShowTradeGroupStrategyText(bool isShow)
        {
            _borderTradeGroupStrategy.Visibility = isShow == true ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Blocked entirely when TradeLockManager.FirstLoginVerification returns false. The button
        /// text comes from the menu item's header. Selection, strategy label and status change only
        /// if the item's Tag is a TradeGroup. A group that is not logged in starts a login before
        /// SelectorChanged is raised.
        /// </summary>
        private void GroupMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (TradeLockManager.FirstLoginVerification() == false)
            {
                return;
            }
            CbasCenter.SendCbas(4368, FKeyInput.MultiLoginMenu,
                  FMouseInput.Default, "自定义交易组件", "账户组切换", "交易组");
            _btnGroupOrAccount.Content = (sender as MulitTradeLoginMenuItem).TradeLoginHeader.ToString();

            var group = (sender as MulitTradeLoginMenuItem).Tag as TradeGroup;
            if (group != null)
            {
                SelectedGroup = group;

                _borderTradeGroupStrategy.Visibility = Visibility.Visible;

                _txtTradeGroupStrategy.Text = SelectedGroup.OrderStrategy.GetEnumAttributes<OrderStrategyAttribute>().Name;
                _btnGroupOrAccount.ToolTip = SelectedGroup.OrderStrategy.GetEnumAttributes<OrderStrategyAttribute>().Name;
                SelectedAccount = null;
                RefreshLoginStatusControl();
                if (_loginStatusControl.MuiltTradeLoginStatus == MuiltTradeLoginState.NotLogin)
                {
                    ReStartLogin();
                }

                SelectorChanged?.Invoke(this);
            }
        }


        /// <summary>
        /// Choosing the main caller's account skips the FirstLoginVerification check, while any
        /// other account requires it. The main account's text comes from TradeLoginHeader, and the
        /// others' from the plain MenuItem Header. In both branches an account that is not logged
        /// in gets a login started before consumers are notified.
        /// </summary>
        private void AccountMenuItemClick(object sender, RoutedEventArgs e)
        {
            CbasCenter.SendCbas(4361, FKeyInput.MultiLoginMenu,
             FMouseInput.Default, "自定义交易组件", "账户组切换", "账户");
            var brokerAccount = (sender as MenuItem).Tag as BrokerAccount;
            _borderTradeGroupStrategy.Visibility = Visibility.Collapsed;
            if (TradeCallerManager.Main != null && TradeCallerManager.Main.BrokerAccount == brokerAccount)
            {
                _btnGroupOrAccount.Content = _btnGroupOrAccount.ToolTip = (sender as MulitTradeLoginMenuItem).TradeLoginHeader.ToString();
                if (brokerAccount != null)
                {
                    SelectedGroup = null;
                    SelectedAccount = brokerAccount;

                    RefreshLoginStatusControl();

                    if (_loginStatusControl.MuiltTradeLoginStatus == MuiltTradeLoginState.NotLogin)
                    {
                        ReStartLogin();
                    }

                    SelectorChanged?.Invoke(this);
                }
            }
            else
            {
                if (TradeLockManager.FirstLoginVerification() == false)
                {
                    return;
                }
                _btnGroupOrAccount.Content = _btnGroupOrAccount.ToolTip = (sender as MenuItem).Header.ToString();
                if (brokerAccount != null)
                {
                    SelectedGroup = null;
                    SelectedAccount = brokerAccount;
                    _borderTradeGroupStrategy.Visibility = Visibility.Collapsed;
                    RefreshLoginStatusControl();
                    if (_loginStatusControl.MuiltTradeLoginStatus == MuiltTradeLoginState.NotLogin)
                    {
                        ReStartLogin();
                    }

                    SelectorChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// A newly added account becomes the selection immediately, replacing any group.
        /// </summary>
        private void AddNewAccount(TradeAccount tradeAccount)
        {
            if (tradeAccount != null)
            {
                _btnGroupOrAccount.Content = TradeAccountManager.GetAccountName(tradeAccount.BrokerAccount);
                SelectedGroup = null;
                SelectedAccount = tradeAccount.BrokerAccount;
                RefreshLoginStatusControl();
                SelectorChanged?.Invoke(this);
            }
        }
        #endregion
        #region 初始化账户
        /// <summary>
        /// Returns true only when a new selection was made and SelectorChanged was raised, which
        /// lets Trader_TradeCallerChanged skip its own handling.
        /// </summary>
        public bool InitAccountsView()
        {
            return InitAccount();
        }
        private bool InitAccount()
        {

            // With no trade callers at all, everything is reset to the "未登录" text and NotLogin,
            // and the method returns false. This branch does not raise SelectorChanged.
            if (TradeCallerManager.GetTradeCallersCount() == 0)
            {
                SelectedGroup = null;
                SelectedAccount = null;
                _loginStatusControl.MuiltTradeLoginStatus = MuiltTradeLoginState.NotLogin;
                _btnGroupOrAccount.Content = "未登录";
                _borderTradeGroupStrategy.Visibility = Visibility.Collapsed;

                return false;
            }

            // When GetAccounts("") is empty and no groups exist, the main caller's account is
            // selected, unless it is already the selection.
            if (TradeAccountManager.GetAccounts("").Count == 0 && TradeGroupManager.Groups.Count == 0)
            {
                if (TradeCallerManager.Main != null)
                {
                    if (TradeCallerManager.Main.BrokerAccount != SelectedAccount)
                    {
                        _btnGroupOrAccount.Content = TradeAccountManager.GetAccountName(TradeCallerManager.Main.BrokerAccount);
                        SelectedGroup = null;
                        SelectedAccount = TradeCallerManager.Main.BrokerAccount;

                        RefreshLoginStatusControl();

                         _borderTradeGroupStrategy.Visibility = Visibility.Hidden;

                        SelectorChanged?.Invoke(this);
                        return true;
                    }
                }
            }


            // An existing selection is kept. Otherwise the first group is preferred over the first
            // account, and either choice goes through SetSelectGroupOrAccount so the usual checks
            // and notification apply.
            if (SelectedGroup == null && SelectedAccount == null)
            {
                if (TradeGroupManager.Groups.FirstOrDefault() != null)
                {
                    SetSelectGroupOrAccount(TradeGroupManager.Groups.FirstOrDefault(), null);
                    return true;
                }

                var account = TradeAccountManager.GetAccounts("").FirstOrDefault();
                if (account != null)
                {
                    SetSelectGroupOrAccount(null, account.BrokerAccount);
                    return true;
                }
            }

            // Reached when the current selection is kept or there is nothing to select.
            return false;
        }



        #endregion



        /// <summary>
        /// 执行与释放或重置非托管资源相关的应用程序定义的任务。
        /// </summary>
        public void Dispose()
        {
            // The standard dispose pattern. SuppressFinalize has nothing to skip unless a subclass
            // adds a finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes the six static-event handlers added in the constructor. The disposing flag is
        /// not consulted, so both paths detach them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            TradeCallerManager.TraderChanged -= Trader_TradeCallerChanged;
            TradeAccountManager.AccountGroupChanged -= TradeAccountManager_AccountGroupChanged;
            TradeGroupManager.RemoveTradeGroupEvent -= TradeGroupManager_RemoveTradeGroupEvent;
            GroupChanged -= MultiAccountsControl_GroupAccountsChanged;
            TradeAccountManager.AccountChanged -= AccountChanged;
            TradeGroupManager.UpdateGroupStrategyEvent -= TradeGroupManager_UpdateGroupStrategyEvent;
        }
    }

}
