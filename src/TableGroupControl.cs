/*
 * Header control that filters table components by account scope and by variety, using two
 * right-docked combo boxes. UpdateItems fills the account box with two fixed entries, a summary at
 * index 0 and a detail view at index 1, followed by one entry per account of the group. It also
 * resets the variety box to a single all-varieties entry. User selections raise
 * AccountsGroupChanged or VarietySelectionChanged, and UpdateVarietyList keeps the variety box in
 * step with the symbols shown. The control subscribes to the static
 * TradeAccountManager.AccountChanged event to refresh renamed accounts, and Dispose removes that
 * subscription.
 */
using Flight.Base;
using Flight.FutureTrader;
using Flight.Sdk;
using Flight.TradeCenter;
using Privotec.UI;
using Privotec.UI.Controls;
using Jalsavan.Sdk;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 表格组件分组控件
    /// </summary>
    public class TableGroupControl : ContentControl, IDisposable
    {
        public string VarietyCode { get; set; } = string.Empty;
        public MultiDataGroupType GroupType { get; set; }
        public BrokerAccount SelectedAccount { get; set; }
        /// <summary>
        /// One entry of the account box; BrokerAccount is null for the summary and detail entries.
        /// </summary>
        private class AccountsGroupItem
        {
            public string Name { get; set; }
            public MultiDataGroupType GroupType { get; set; }
            public BrokerAccount BrokerAccount { get; set; }
        }

        /// <summary>
        /// 交易组和交易账户切换监听
        /// </summary>
        public event Action<MultiDataGroupType, BrokerAccount> AccountsGroupChanged;
        private ComboBox cboAccountGroup;
        /// <summary>
        /// Group whose accounts are listed, or empty when no group is shown; account edit events
        /// are matched against it.
        /// </summary>
        private string _currentGroupID = string.Empty;

        public TableGroupControl()
        {
            DockPanel dockPanel = new DockPanel();

            this.cboAccountGroup = new ComboBox()
            {
                Visibility = Visibility.Collapsed,
                Margin = new Thickness(8, 0, 8, 0)
            };
            this.cboAccountGroup.DisplayMemberPath = "Name";
            this.cboAccountGroup.SelectedValuePath = "DisplayType";
            this.cboAccountGroup.SelectionChanged += CboAccountGroup_SelectionChanged;
            this.cboAccountGroup.MaxDropDownHeight = 200;

            this.cboVarietyGroup = new ComboBox() { Visibility = Visibility.Collapsed };
            this.cboVarietyGroup.DisplayMemberPath = "VarietyName";
            this.cboVarietyGroup.SelectedValuePath = "VarietyCode";
            this.cboVarietyGroup.SelectionChanged += CboVarietyGroup_SelectionChanged;

            this.cboVarietyGroup.MaxDropDownHeight = 200;
            // Both boxes dock right in the order they are added, so the variety box sits at the
            // far right and the account box to its left.
            DockPanel.SetDock(this.cboVarietyGroup, Dock.Right);
            DockPanel.SetDock(this.cboAccountGroup, Dock.Right);
            dockPanel.Children.Add(this.cboVarietyGroup);
            dockPanel.Children.Add(this.cboAccountGroup);
            Content = dockPanel;
            TradeAccountManager.AccountChanged += TradeAccountManager_AccountChanged;
        }

        private void TradeAccountManager_AccountChanged(TradeAccount arg1, MutliTradeAccountOperate arg2)
        {
            // Only edits to accounts of the group on display are handled; other operations and
            // other groups are ignored.
            if (arg1.GroupID == _currentGroupID && arg2 == MutliTradeAccountOperate.Edit)
            {
                for (int i = 0; i < this.cboAccountGroup.Items.Count; i++)
                {
                    AccountsGroupItem item = this.cboAccountGroup.Items[i] as AccountsGroupItem;
                    if (item != null && item.BrokerAccount == arg1.BrokerAccount)
                    {
                        int selectedIndex = this.cboAccountGroup.SelectedIndex;
                        // The entry is rebuilt so its Name picks up the edited account name.
                        this.cboAccountGroup.Items[i] = new AccountsGroupItem()
                        {
                            Name = TradeAccountManager.GetAccountName(arg1.BrokerAccount),
                            GroupType = MultiDataGroupType.Specified,
                            BrokerAccount = arg1.BrokerAccount
                        };
                        // Replacing the slot can lose the selection, so an entry that was selected
                        // is selected again. That fires the selection handler, which raises
                        // AccountsGroupChanged again because account entries sit above index 1.
                        if (i == selectedIndex)
                        {
                            this.cboAccountGroup.SelectedIndex = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 交易组和交易账户切换事件回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboAccountGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cboAccountGroup.SelectedIndex < 0)
            {
                return;
            }
            AccountsGroupItem selectedItem = this.cboAccountGroup.SelectedItem as AccountsGroupItem;
            if (selectedItem == null)
            {
                return;
            }
            // An index above 1 is a specific account. All accounts share GroupType Specified, so
            // switching from one account to another must still notify even though the type is
            // unchanged.
            if (selectedItem.GroupType != this.GroupType || (this.cboAccountGroup.SelectedIndex > 1))
            {
                this.GroupType = selectedItem.GroupType;
                this.SelectedAccount = selectedItem.BrokerAccount;
                if (null != AccountsGroupChanged)
                {
                    AccountsGroupChanged(selectedItem.GroupType, selectedItem.BrokerAccount);
                }
                CbasCenter.SendCbas(4369, FKeyInput.Button, FMouseInput.None, new string[] { "自定义交易组件", "账户筛选" });
            }
        }
        /// <summary>
        /// 初始化交易组
        /// </summary>
        /// <param name="group">交易组，传空为独立账户</param>
        public void InitAccount(TradeGroup group, MultiDataGroupType groupType = MultiDataGroupType.Detail, BrokerAccount account = null)
        {
            // Specified mode needs an account; without one the mode falls back to Detail.
            this.GroupType = groupType == MultiDataGroupType.Specified && account == null ? MultiDataGroupType.Detail : groupType;
            this.SelectedAccount = account;
            UpdateItems(group, account);
        }
        /// <summary>
        /// 更新交易组
        /// </summary>
        public void UpdateItems(TradeGroup group, BrokerAccount account = null)
        {
            // This is stored before the early return, so edit events match the group being shown,
            // or nothing when there is none.
            _currentGroupID = (group == null) ? "" : group.GroupID;
            if (null == group || string.IsNullOrEmpty(group.GroupID))
            {
                // With no group, both boxes are hidden and their old items stay in place.
                cboAccountGroup.Visibility = Visibility.Collapsed;
                cboVarietyGroup.Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                cboAccountGroup.Visibility = Visibility.Visible;
            }
            cboAccountGroup.Items.Clear();
            cboAccountGroup.Items.Add(new AccountsGroupItem() { Name = "账户汇总", GroupType = MultiDataGroupType.Collection });
            cboAccountGroup.Items.Add(new AccountsGroupItem() { Name = "账户明细", GroupType = MultiDataGroupType.Detail });
            List<TradeAccount> accounts = TradeAccountManager.GetAccounts(group.GroupID, true, true);
            // The default selection follows the mode: 0 for Collection, 1 otherwise, and a
            // matching account overrides it. For example, accounts A and B with account B passed
            // give the items summary, detail, A, B and index 3.
            int index = this.GroupType == MultiDataGroupType.Collection ? 0 : 1;
            foreach (var item in accounts)
            {
                cboAccountGroup.Items.Add(new AccountsGroupItem() { Name = TradeAccountManager.GetAccountName(item.BrokerAccount), GroupType = MultiDataGroupType.Specified, BrokerAccount = item.BrokerAccount });
                if (account != null && account == item.BrokerAccount)
                {
                    index = cboAccountGroup.Items.Count - 1;
                }
            }
            // When an account was passed but not found in the group, the index stays at 0 or 1 and
            // the mode becomes Detail.
            if (account != null && index <= 1)
            {
                this.GroupType = MultiDataGroupType.Detail;
            }
            // GroupType is set before this, so selecting the summary or detail entry of the same
            // mode raises nothing, while selecting an account entry always raises
            // AccountsGroupChanged.
            cboAccountGroup.SelectedIndex = index;

            cboVarietyGroup.Visibility = Visibility.Visible;
            cboVarietyGroup.Items.Clear();
            cboVarietyGroup.Items.Add(new VarietyGroupItem() { VarietyName = "所有品种", VarietyCode = "" });
            // VarietyCode is cleared before selecting the all-varieties entry, whose code is also
            // empty, so this reset raises no VarietySelectionChanged.
            this.VarietyCode = string.Empty;
            _varietyList = new List<string>();
            this.cboVarietyGroup.SelectedIndex = 0;
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="isDisposing"></param>
        protected virtual void Dispose(bool isDisposing)
        {
            // This detaches from the static event, which would otherwise keep this control
            // reachable and keep handling account edits.
            TradeAccountManager.AccountChanged -= TradeAccountManager_AccountChanged;
        }

        #region 品种筛选

        /// <summary>
        /// Variety codes in the same order as the box entries: entry i+1 of cboVarietyGroup matches
        /// _varietyList[i], because entry 0 is all varieties.
        /// </summary>
        List<string> _varietyList = new List<string>();
        private ComboBox cboVarietyGroup;

        public event Action<string> VarietySelectionChanged;
        private void CboVarietyGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cboVarietyGroup.SelectedIndex < 0)
            {
                return;
            }
            var selectedItem = this.cboVarietyGroup.SelectedItem as VarietyGroupItem;
            if (null == selectedItem)
            {
                return;
            }
            // Selecting the same code again raises nothing.
            if (this.VarietyCode != selectedItem.VarietyCode)
            {
                this.VarietyCode = selectedItem.VarietyCode;
                if (null != VarietySelectionChanged)
                {
                    VarietySelectionChanged(this.VarietyCode);
                }
                CbasCenter.SendCbas(4370, FKeyInput.Button, FMouseInput.None, new string[] { "自定义交易组件", "品种筛选" });
            }
        }
        public void UpdateVarietyList(List<string> symbolList)
        {
            // The work is queued to the UI thread, so the list and the box change only there, and
            // this method returns before they are updated.
            this.Dispatcher.InvokeAsync(() =>
            {
                foreach (string item in symbolList)
                {
                    Code_F code = new Code_F(item);
                    var varietyCode = code.GetVarietyCode();
                    // Only futures varieties with a code not yet listed are added, appended in the
                    // order they are first seen.
                    if (!string.IsNullOrEmpty(varietyCode) && !_varietyList.Contains(varietyCode) && code.ProductClass == ProductClass.Futures)
                    {
                        _varietyList.Add(varietyCode);
                        this.cboVarietyGroup.Items.Add(new VarietyGroupItem() { VarietyName = code.GetVarietyChineseName(), VarietyCode = varietyCode });
                    }
                }

                for (int i = 0; i < _varietyList.Count; i++)
                {
                    if (_varietyList.Count == 0)
                    {
                        break;
                    }
                    // A variety stays while any symbol maps to it. Otherwise it is removed from
                    // the list along with its box entry at i+1, and i is stepped back so the item
                    // that shifted down is checked. For example, list A, B with only B symbols
                    // removes A at i 0, then checks B at i 0.
                    if (symbolList.Find((x) =>
                    {
                        Code_F code = new Code_F(x);
                        return code.GetVarietyCode() == _varietyList[i];
                    }) == null)
                    {
                        _varietyList.RemoveAt(i);
                        if (this.cboVarietyGroup.Items.Count > i + 1)
                        {
                            this.cboVarietyGroup.Items.RemoveAt(i + 1);
                            // Removing the selected entry leaves no selection, so it moves to all
                            // varieties. That raises VarietySelectionChanged with an empty code if
                            // a variety had been chosen.
                            if (cboVarietyGroup.SelectedIndex < 0)
                            {
                                cboVarietyGroup.SelectedIndex = 0;
                            }
                        }
                        i--;
                    }
                }
            });
        }
        private class VarietyGroupItem
        {
            public string VarietyName { get; set; }
            public string VarietyCode { get; set; }
        }
        #endregion
    }
}
