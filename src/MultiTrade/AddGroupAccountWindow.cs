/*
 * Shows every account that TradeAccountManager returns in a grid so that the user can move
 * accounts into one trade group, whose ID is given to the constructor. RefreshDataView wraps each
 * account in a ViewAddGroupAccountTradeGroup row and puts it in the collection bound to dataGrid.
 * Each row's ChangedGroupID is the target group, and GroupID is the account's current group. While
 * the window is open, AccountChanged updates rows in place. The close icon removes that
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCenter;
using Hevo.CompositeControl;
using Hevo.UI.Controls;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// AddGroupAccountWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddGroupAccountWindow : TradeWindow
    {
        #region 字段

        /// <summary>
        /// Target group ID. It is used for the sort in RefreshDataView, copied into every row's
        /// ChangedGroupID, and looked up for the title on Loaded.
        /// </summary>
        private string _groupID;
        private List<TradeAccount> _tradeAccounts = new List<TradeAccount>();
        /// <summary>
        /// The grid is bound to this same instance, so Clear/Add in RefreshDataView and property
        /// changes in AccountChanged show without rebinding.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ViewAddGroupAccountTradeGroup> _viewAddGroupAccountTradeGroup = new System.Collections.ObjectModel.ObservableCollection<ViewAddGroupAccountTradeGroup>();
        #endregion

        public AddGroupAccountWindow(string groupID) : base(false)
        {
            EnableDragging();
            HideCaptionBar();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Topmost = true;
            _groupID = groupID;
            InitializeComponent();
            // Fills the collection before it is bound. Binding order does not matter because the
            // grid receives this instance.
            RefreshDataView();

            dataGrid.ItemsSource = _viewAddGroupAccountTradeGroup;
            TradeAccountManager.AccountChanged += AccountChanged;
            Loaded += AddGroupAccountWindow_Loaded;
        }

        private void AddGroupAccountWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // If the group is not found, the title keeps its XAML value.
            var tradeGroup = TradeGroupManager.Groups.Find(x => x.GroupID == _groupID);
            if (tradeGroup == null) 
                return;
            lbTitle.Content = "添加账户到\"" + tradeGroup.GroupName + "\"";
            Title = "添加账户到\"" + tradeGroup.GroupName + "\"";
        }

        #region 方法

        /// <summary>
        /// 刷新数据视图
        /// </summary>
        private void RefreshDataView()
        {
            _viewAddGroupAccountTradeGroup.Clear();
            _tradeAccounts = TradeAccountManager
               .GetAccounts("", null, true)
               .OrderBy(x => x.Sequence)
               .ToList();

            // Enumerable.OrderBy is stable, so the Sequence order holds within each bucket.
            // Example: A(seq 1, another group), B(seq 2, no group), C(seq 3, this group) sorts to
            // B, C, A.
            _tradeAccounts = _tradeAccounts.OrderBy(o =>
            {
                if (string.IsNullOrEmpty(o.GroupID))
                    return 1;
                // string.Equals is ordinal and case-sensitive here.
                if (o.GroupID.Equals(_groupID))
                    return 2;
                return 3;
            }).ToList();

            foreach (var tradeAccount in _tradeAccounts)
            {
                var data = GetViewAddGroupAccountTradeGroupModel(tradeAccount);
                _viewAddGroupAccountTradeGroup.Add(data);
            }
        }

        ViewAddGroupAccountTradeGroup GetViewAddGroupAccountTradeGroupModel(TradeAccount data)
        {
            var model = new ViewAddGroupAccountTradeGroup()
            {
                BrokerAccount = data.BrokerAccount,
                UserName = data.UserName,
                AccountID = data.BrokerAccount.AccountID
            };

            // If the company or the counter is missing, CounterName becomes "" rather than null.
            var company = CompanyCollection.Companies.Find(x => x.CompanyID == data.BrokerAccount.CompanyID);
            var counter = company?.CounterList.Find(x => x.CounterID == data.BrokerAccount.CounterID);
            model.CounterName = counter == null ? "" : counter.CounterName;

            // If the account has no group or its group no longer exists, GroupID and GroupName are
            // null here. AccountChanged uses "" for the same case.
            var group = TradeGroupManager.Groups.Find(x => x.GroupID == data.GroupID);
            model.GroupID = group?.GroupID;
            model.ChangedGroupID = _groupID;
            model.GroupName = group?.GroupName;

            return model;
        }
        #region 事件回调
        private void IconClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TradeAccountManager.AccountChanged -= AccountChanged;
            Close();
        }
        /// <summary>
        /// 交易账户修改后刷新账户列表
        /// </summary>
        void AccountChanged(TradeAccount account, MutliTradeAccountOperate mutliTradeAccountOperateEnum)
        {
            // Only AdjustGroup is handled. Other operations leave the list as it is.
            switch (mutliTradeAccountOperateEnum)
            {
                case MutliTradeAccountOperate.AdjustGroup:
                    // Rows are matched by BrokerAccount with ==. Accounts not listed are ignored.
                    var model = _viewAddGroupAccountTradeGroup.FirstOrDefault(o => o.BrokerAccount == account.BrokerAccount);
                    if (model == null)
                        break;

                    var group = TradeGroupManager.Groups.Find(x => x.GroupID == account.GroupID);
                    if (group == null)
                    {
                        model.GroupID = string.Empty;
                        model.GroupName = string.Empty;
                    }
                    else
                    {
                        model.GroupID = group?.GroupID;
                        model.GroupName = group?.GroupName;
                    }

                    break;
            }
        }
        #endregion



        #endregion
    }
}
