using Flight.Base;
using System.ComponentModel;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// Row model for the account grid. Every setter raises PropertyChanged on each assignment, even
    /// when the value has not changed, so the grid picks up group edits made from AccountChanged.
    /// </summary>
    public class ViewAddGroupAccountTradeGroup : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        #region 绑定属性

        /// <summary>
        /// 用户名称
        /// </summary>
        private string _userName;
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                // The name passed here has to match the property name exactly or the binding will
                // not refresh; nameof is available from C# 6 on if the compiler supports it.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
            }
        }

        /// <summary>
        /// 账户编号
        /// </summary>
        private string _accountID;
        /// <summary>
        /// 账户编号
        /// </summary>
        public string AccountID
        {
            get { return _accountID; }
            set
            {
                _accountID = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccountID"));
            }
        }

        /// <summary>
        /// 交易账户
        /// </summary>
        private BrokerAccount _brokerAccount;
        /// <summary>
        /// 交易账户
        /// </summary>
        public BrokerAccount BrokerAccount
        {
            get { return _brokerAccount; }
            set
            {
                _brokerAccount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BrokerAccount"));
            }
        }

        /// <summary>
        /// 柜台
        /// </summary>
        private string _counterName;
        /// <summary>
        /// 柜台
        /// </summary>
        public string CounterName
        {
            get { return _counterName; }
            set
            {
                _counterName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CounterName"));
            }
        }

        /// <summary>
        /// 交易组ID
        /// </summary>
        private string _groupID;
        /// <summary>
        /// 交易组ID
        /// </summary>
        public string GroupID
        {
            get { return _groupID; }
            set
            {
                _groupID = value;
                // GroupID is bound to the action column's CurrentGroupID. It holds the account's
                // current group so the column can compare it with ChangedGroupID.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GroupID"));
            }
        }

        /// <summary>
        /// 交易组名称
        /// </summary>
        private string _groupName;
        /// <summary>
        /// 交易组名称
        /// </summary>
        public string GroupName
        {
            get { return _groupName; }
            set
            {
                _groupName = value;
                // This is the only group field shown in the grid, so this notification is what
                // makes a regrouped account show its new group.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GroupName"));
            }
        }

        /// <summary>
        /// 此交易账户交易组更变到何种交易组
        /// </summary>
        private string _changedGroupID;
        /// <summary>
        /// 此交易账户交易组更变到何种交易组
        /// </summary>
        public string ChangedGroupID
        {
            get { return _changedGroupID; }
            set
            {
                _changedGroupID = value;
                // ChangedGroupID is the same for every row (the dialog's target group) and is set
                // only once, when the row is built.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ChangedGroupID"));
            }
        }
        #endregion
    }
}
