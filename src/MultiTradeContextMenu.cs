/*
 * Builds and maintains the account-switching context menu for multi-account trading.
 * InitAccountMenu rebuilds every entry from TradeGroupManager and TradeAccountManager: a group
 * section whose items open per-group submenus of checkable accounts, then an account section. The
 * group-management entry goes above or below the accounts depending on whether any groups exist.
 * Each selectable item is also kept in _menuItems, which the login-status updates, the check-mark
 * selection and the group-header refresh scan later. Clicks and check changes write availability
 * through TradeAccountManager and are reported to the owner through the public callback fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Flight.Base;
using Flight.CommonControls;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.MultiTrade;
using Flight.Sdk;
using Flight.TradeCenter;
using Privotec.UI;
using Privotec.UI.Controls;
using MulitegroupControl;

namespace Flight.FutureTrader
{
    public class MultiTradeContextMenu : ContextMenu
    {
        /// <summary>
        /// Widths in device-independent pixels: the menu itself, a group submenu row, and a submenu
        /// row that carries an extra multiple or share column.
        /// </summary>
        const int _contextMenuWidth = 243;
        const int _normalWidth = 300;
        const int _addOneColumnWidth = 360;
        List<MenuItem> _menuItems = new List<MenuItem>();
        List<MenuItem> _showLoginItems = new List<MenuItem>();
        /// <summary>
        /// GroupMenuItemClick and AccountMenuItemClick are invoked without a null check, so they
        /// must be assigned before the menu is used. GroupChanged is checked for null before it is
        /// raised.
        /// </summary>
        public Action<object, RoutedEventArgs> GroupMenuItemClick;
        public Action<object, RoutedEventArgs> AccountMenuItemClick;
        public Action<string> GroupChanged;
        public Action<TradeAccount> AddNewAccount;

        public MultiTradeContextMenu()
        {
            Width = _contextMenuWidth;
            SetResourceReference(StyleProperty, typeof(ContextMenu));
        }

        /// <summary>
        /// Call this before each showing. It clears Items and both tracking lists, so entries from
        /// a previous build are dropped rather than duplicated. A non-null tag is matched against
        /// item tags of the same type T to set the check mark.
        /// </summary>
        public void InitAccountMenu<T>(T tag) where T : class
        {
            Items.Clear();
            _menuItems.Clear();
            _showLoginItems.Clear();
            if (TradeGroupManager.Groups.Count > 0)
            {
                var groupHeader = new MulitTradeGroupNameItem("交易组", "");
                groupHeader.IsEnabled = false;
                Items.Add(groupHeader);
                Items.Add(CreateSeparator());
                foreach (var group in TradeGroupManager.Groups)
                {
                    var isLogin = TradeGroupManager.GetLoginStatus(group.GroupID);
                    var groupItem = new MulitTradeLoginMenuItem(group.GroupName, group, true);
                    // Login state is encoded as 2 for logged in and 0 otherwise, matching the
                    // codes that UpdateGroupLoginStatus and UpdateAccountLoginStatus later
                    // receive.
                    groupItem.IsLogin = (isLogin == true) ? 2 : 0;

                    // A group in which not every account is checked gets a suffix on its header.
                    // UpateMenuItemHeader recomputes this suffix after check changes.
                    if (!TradeGroupManager.IsAllAccountsChecked(group.GroupID))
                    {
                        groupItem.TradeLoginHeader = group.GroupName + "( 部分 )";
                    }

                    // Group items are selected through PreviewMouseDown rather than Click, and
                    // MenuItem_PreviewMouseDown filters which presses count.
                    groupItem.PreviewMouseDown += MenuItem_PreviewMouseDown;
                    groupItem.RightArrow = System.Windows.Visibility.Visible;
                    _menuItems.Add(groupItem);
                    CreateGroupSecondMenu(groupItem, group.GroupID);
                    Items.Add(groupItem);
                }
                var manageItem = new IconMenuItem("交易组管理", "DrawingGroup.Manage", null);
                manageItem.Click += GroupManangeMenuItem_Click;
                Items.Add(manageItem);
                Items.Add(CreateSeparator());
            }

            var header = new MulitTradeGroupNameItem("交易账户", "");
            header.IsEnabled = false;
            Items.Add(header);
            Items.Add(CreateSeparator());
            // When the account list lacks the main caller's broker account, that account is added
            // at the front. It therefore always appears and takes one of the five top-level slots.
            var accounts = TradeAccountManager.GetAccounts("", null, true);
            if (TradeCallerManager.Main?.BrokerAccount != null)
            {
                if (accounts.FindIndex(o => o.BrokerAccount == TradeCallerManager.Main?.BrokerAccount) == -1)
                {
                    accounts.Insert(0, new Flight.Base.TradeAccount() { BrokerAccount = TradeCallerManager.Main?.BrokerAccount });
                }
            }

            // Only the first five accounts sit at top level. For example, seven accounts give five
            // items here and two under the extra submenu created below.
            foreach (var account in accounts.Take(5))
            {
                var item = new MulitTradeLoginMenuItem(TradeAccountManager.GetAccountName(account.BrokerAccount),
                    account.BrokerAccount, true);

                var isLogin = TradeAccountManager.GetLoginStatus(account.BrokerAccount);
                item.IsLogin = (isLogin == true) ? 2 : 0;
                Items.Add(item);
                _menuItems.Add(item);
                _showLoginItems.Add(item);
                item.Click += MenuAccoutItem_Click;
            }
            if (accounts.Count > 5)
            {
                var moreItem = new MulitTradeLoginMenuItem("更多", null, false);
                moreItem.Header = "更多";
                moreItem.RightArrow = Visibility.Visible;
                moreItem.SetForegroundKey(BrushKeys.C2);
                Items.Add(moreItem);
                foreach (var account in accounts.Skip(5))
                {
                    var item = new MulitTradeLoginMenuItem(TradeAccountManager.GetAccountName(account.BrokerAccount),
                        account.BrokerAccount, true);
                    var isLogin = TradeAccountManager.GetLoginStatus(account.BrokerAccount);
                    item.IsLogin = (isLogin == true) ? 2 : 0;
                    moreItem.Items.Add(item);
                    _menuItems.Add(item);
                    _showLoginItems.Add(item);
                    item.Click += MenuAccoutItem_Click;
                }
            }
            var createItem = new IconMenuItem("添加新账户", "DrawingGroup.WhiteCircleAdd", null);
            createItem.Click += CreateAccoutMenuItem_Click;
            Items.Add(createItem);

            // With no groups, the group header and management entry are appended after the account
            // section instead of heading the menu.
            if (TradeGroupManager.Groups.Count == 0)
            {
                Items.Add(CreateSeparator());
                var groupHeader2 = new MenuItem();
                groupHeader2.Header = "交易组";
                groupHeader2.IsEnabled = false;
                groupHeader2.SetFontSizeKey(FontKeys.Normal);
                groupHeader2.SetForegroundKey(BrushKeys.C1);
                Items.Add(groupHeader2);
                Items.Add(CreateSeparator());

                var manageItem = new IconMenuItem("交易组管理", "DrawingGroup.Manage", null);
                manageItem.Click += GroupManangeMenuItem_Click;
                Items.Add(manageItem);
            }


            if (tag != null)
            {
                SelectMenuItem<T>(tag);
            }
        }

        private Separator CreateSeparator()
        {
            var separator = new Separator { Height = 1, Margin = new Thickness(-6, 0, 4, -2) };
            separator.SetBackgroundKey(BrushKeys.L2);
            separator.HorizontalAlignment = HorizontalAlignment.Stretch;
            return separator;
        }

        public void UpdateGroupLoginStatus(TradeGroup tradeGroup, int connectStatus)
        {
            foreach (MenuItem item in _menuItems)
            {
                // Items are matched by comparing the hash codes of the tag and the argument, so
                // matching follows whatever GetHashCode returns for TradeGroup. Items that are not
                // MulitTradeLoginMenuItem are left as they are.
                if (item.Tag is TradeGroup && (item.Tag as TradeGroup).GetHashCode() == tradeGroup.GetHashCode() )
                {
                    if (item is MulitTradeLoginMenuItem)
                    {
                        (item as MulitTradeLoginMenuItem).IsLogin = connectStatus;
                    }
                }
            }
        }

        public void UpdateAccountLoginStatus(BrokerAccount brokerAccount, int connectStatus)
        {
            foreach (MenuItem item in _menuItems)
            {
                if (item.Tag is BrokerAccount && (item.Tag as BrokerAccount).GetHashCode() == brokerAccount.GetHashCode())
                {
                    if (item is MulitTradeLoginMenuItem)
                    {
                        (item as MulitTradeLoginMenuItem).IsLogin = connectStatus;
                    }
                    else if (item is MulitTradeCheckLoginMenuItem)
                    {
                        (item as MulitTradeCheckLoginMenuItem).CheckLoginMenuItemIsLogin = connectStatus;
                    }
                }
            }

            // The account's group item then receives the same status. A group therefore shows the
            // state of whichever of its accounts reported last.
            var account = TradeAccountManager.GetAccount(brokerAccount);
            if (account != null && !string.IsNullOrEmpty(account.GroupID))
            {
                var tradeGroup = TradeGroupManager.Groups.Find(X => X.GroupID == account.GroupID);
                if (tradeGroup != null)
                {
                    UpdateGroupLoginStatus(tradeGroup, connectStatus);
                }
            }
        }


        /// <summary>
        /// Every tracked item is re-evaluated, and items whose tag is not a T are unchecked.
        /// Selecting a group therefore clears all account check marks, and selecting an account
        /// clears all group marks. The tag must be a T, because a null from the cast would throw on
        /// GetHashCode.
        /// </summary>
        private void SelectMenuItem<T>(object tag)  where T : class
        {
            foreach (MenuItem item in _menuItems)
            {
                if (!(item.Tag is T))
                {
                    item.IsChecked = false;
                    continue;
                }


                if ((item.Tag as T).GetHashCode() == (tag as T).GetHashCode())
                {
                    item.IsChecked = true;
                }
                else
                {
                    item.IsChecked = false;
                }
            }
        }

        void UpateMenuItemHeader(string groupID)
        {
            if (string.IsNullOrEmpty(groupID))
            {
                return;
            }
            foreach (MenuItem item in _menuItems)
            {
                if (item.Tag is TradeGroup)
                {
                    TradeGroup group = item.Tag as TradeGroup;
                    if (group.GroupID == groupID)
                    {
                        if (!TradeGroupManager.IsAllAccountsChecked(groupID))
                        {
                            (item as MulitTradeLoginMenuItem).TradeLoginHeader = group.GroupName + "( 部分 )";
                        }
                        else
                        {
                            (item as MulitTradeLoginMenuItem).TradeLoginHeader = group.GroupName;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Acts only when the event's source is this group item itself. Presses whose source is
        /// another element inside it do not select the group or close the menu.
        /// </summary>
        private void MenuItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = sender as MenuItem;
            if (e.Source == item)
            {
                SelectMenuItem<TradeGroup>(item.Tag);
                this.GroupMenuItemClick(sender, e);
                IsOpen = false;
            }
        }

        void MenuAccoutItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            SelectMenuItem<BrokerAccount>(item.Tag);
            this.AccountMenuItemClick(sender, e);
            IsOpen = false;
        }

        void CreateAccoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            VerificationHelper.VerificationGuest
             (() =>
               {
                   MultiAddAccount win = new MultiAddAccount("");
                   win.ShowDialogWithMatte();
               });

        }

        /// <summary>
        /// Fills one group's submenu: a disabled title with the order strategy name, a separator, a
        /// tri-state item for all accounts, then one checkable item per account in the group. The
        /// Reverse and Sharing strategies widen the rows and add a column with each account's order
        /// multiple or share.
        /// </summary>
        void CreateGroupSecondMenu(MulitTradeLoginMenuItem multiGroupMenu, string groupid)
        {
            var group = TradeGroupManager.Groups.Find(o => o.GroupID == groupid);
            if (group == null)
            {
                return;
            }
            var reverse = group.OrderStrategy == TradeGroupStrategy.Reverse;
            var share = group.OrderStrategy == TradeGroupStrategy.Sharing;
            var groupNameItem = new MulitTradeGroupNameItem();
            groupNameItem.IsEnabled = false;
            groupNameItem.GroupName = group.GroupName;
            groupNameItem.OrderStrategyName = "(" + group.OrderStrategy.GetEnumAttributes<Flight.Base.OrderStrategyAttribute>().Name + ")";
            multiGroupMenu.Items.Add(groupNameItem);
            multiGroupMenu.Items.Add(CreateSeparator());

            var accounts = TradeAccountManager.GetAccounts(groupid, null, true);
            MulitTradeCheckLoginMenuItem checkLoginAllItem = new MulitTradeCheckLoginMenuItem("全部账户", null, null, reverse, share, true);
            checkLoginAllItem.ShowMain = System.Windows.Visibility.Collapsed;
            checkLoginAllItem.MulitTradeCheckLoginMenuItemChecked += MenuAllItemCheck;
            checkLoginAllItem.Width = _normalWidth;

            if (reverse)
            {
                checkLoginAllItem.Width = _addOneColumnWidth;
                checkLoginAllItem.MultiOrderMultiple = "下单倍数";
            }
            if (share)
            {
                checkLoginAllItem.Width = _addOneColumnWidth;
                checkLoginAllItem.MultiOrderShare = "分仓份额";
            }

            // The tri-state value comes from availability. With 3 accounts and 3 available it is
            // checked, with 1 available it is indeterminate (null), and with none it is unchecked.
            // A group with no accounts counts as all available and is checked.
            if (accounts.Count == accounts.FindAll(o => o.IsAvailable == true).Count)
            {
                checkLoginAllItem.MultiCheckMenuItemControlIsCheck = true;
            }
            else if (accounts.Count > accounts.FindAll(o => o.IsAvailable == true).Count)
            {
                if (accounts.FindAll(o => o.IsAvailable == true).Count != 0)
                {
                    checkLoginAllItem.MultiCheckMenuItemControlIsCheck = null;
                }
                else
                {
                    checkLoginAllItem.MultiCheckMenuItemControlIsCheck = false;
                }
            }
            else
            {
                checkLoginAllItem.MultiCheckMenuItemControlIsCheck = false;
            }
            multiGroupMenu.Items.Add(checkLoginAllItem);

            List<CheckBox> checks = new List<CheckBox>();
            // The all-accounts login state starts at 2. It drops to 0 if the group is empty or if
            // the loop below finds any account not logged in.
            checkLoginAllItem.CheckLoginMenuItemIsLogin = 2;
            if (accounts.Count == 0)
            {
                checkLoginAllItem.CheckLoginMenuItemIsLogin = 0;

            }
            foreach (var account in accounts)
            {
                var menuItem = new MulitTradeCheckLoginMenuItem(TradeAccountManager.GetAccountName(account.BrokerAccount), account.BrokerAccount, checkLoginAllItem, reverse, share, false);
                _menuItems.Add(menuItem);
                if (reverse)
                {
                    menuItem.Width = _addOneColumnWidth;
                    menuItem.MultiOrderMultiple = account.OrderMultiple.ToString("f1");
                }
                else if (share)
                {
                    menuItem.Width = _addOneColumnWidth;
                    menuItem.MultiOrderShare = account.OrderShare.ToString();
                }
                else
                {
                    menuItem.Width = _normalWidth;
                }

                var isLogin = TradeAccountManager.GetLoginStatus(account.BrokerAccount);
                if (!isLogin)
                {
                    checkLoginAllItem.CheckLoginMenuItemIsLogin = 0;
                }
                menuItem.CheckLoginMenuItemIsLogin = (isLogin == true) ? 2 : 0;
                menuItem.MultiCheckMenuItemControlIsCheck = account.IsAvailable;
                // The main marker is shown only for the account whose Sequence is 0.
                menuItem.ShowMain = (account.Sequence == 0) ? Visibility.Visible : Visibility.Collapsed;
                multiGroupMenu.Items.Add(menuItem);
                menuItem.MulitTradeCheckLoginMenuItemChecked += MenuAccoutItemCheck;
                // Check boxes are collected only as each item loads, so the shared list stays
                // empty until the submenu has been displayed, and MenuAllItemCheck does nothing in
                // that case. The list becomes the all-accounts item's Tag only when the group has
                // accounts.
                menuItem.Loaded += (sender, e) =>
                                   {
                                       if (menuItem.CheckBox != null && !checks.Contains(menuItem.CheckBox))
                                       {
                                           checks.Add(menuItem.CheckBox);
                                       }

                                   };
                checkLoginAllItem.Tag = checks;
            }
        }

        private void GroupManangeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // An already-open management window is activated instead of opening a second one.
            MultiAccountWindow win = AppManager.GetInstance().GetOpenedWin<MultiAccountWindow>();
            if (win != null)
            {
                win.Activate();
            }
            else
            {
                #region cbas

                CbasCenter.SendCbas(4355, FKeyInput.StartupWay, FMouseInput.Null, new string[] { "自定义交易组件", "账户组切换", "交易组管理" });

                #endregion cbas

                win = new MultiAccountWindow();

                // ShowDialog blocks until the management window closes.
                win.ShowDialog();

            }


        }

        /// <summary>
        /// Receives the all-accounts item's Tag as the list of loaded check boxes, each tagged with
        /// its BrokerAccount. Availability is written for all of them at once, and an indeterminate
        /// state is stored as unavailable. The boxes themselves are set only for a definite true or
        /// false.
        /// </summary>
        private void MenuAllItemCheck(bool? ischeck, object tag)
        {
            var checks = tag as List<CheckBox>;
            if (checks == null || checks.Count == 0)
            {
                return;
            }
            var brokerAccounts = new List<BrokerAccount>();
            checks.ForEach(x => brokerAccounts.Add((BrokerAccount)x.Tag));
            TradeAccountManager.SetAccountIsAvailable(brokerAccounts, ischeck == true);

            if (ischeck == true)
            {
                checks.ForEach(o => o.IsChecked = true);
            }
            if (ischeck == false)
            {
                checks.ForEach(o => o.IsChecked = false);
            }

            // The first account's group stands for the whole list, since all boxes come from one
            // group's submenu. That group's header suffix is refreshed and GroupChanged is raised.
            var account = TradeAccountManager.GetAccount(brokerAccounts[0]);
            if (account != null && !string.IsNullOrEmpty(account.GroupID))
            {
                UpateMenuItemHeader(account.GroupID);
                this.GroupChanged?.Invoke(account.GroupID);
            }
        }

        /// <summary>
        /// A single account's box changed. Its availability is saved, then its group's header and
        /// listeners are refreshed the same way as for the all-accounts item.
        /// </summary>
        void MenuAccoutItemCheck(bool? ischeck, object tag)
        {
            var brokerAccount = tag as BrokerAccount;
            TradeAccountManager.SetAccountIsAvailable(new List<BrokerAccount>() { brokerAccount }, ischeck == true);

            var account = TradeAccountManager.GetAccount(brokerAccount);
            if (account != null && !string.IsNullOrEmpty(account.GroupID))
            {
                UpateMenuItemHeader(account.GroupID);
                this.GroupChanged?.Invoke(account.GroupID);
            }
        }
    }
}
