/*
 * Holds the binding data for the multi-account list. Each ViewTradeGroup is one account row. Every
 * setter stores its value and then raises PropertyChanged with the property's name, so a bound
 * view re-reads that column. MultiAccountViewModel gathers the row and trade-group collections and
 * a fixed menu list for a view to bind against. OrderStrategy is a plain value, name and
 * description record. None of these types carries logic beyond property notification, apart from
 * the user-name watermark.
 */
using Flight.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// 多账户列表绑定数据
    /// </summary>
    public class ViewTradeGroup: INotifyPropertyChanged
    {
        /// <summary>
        /// 修改属性通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 是否是主账户
        /// </summary>
        private bool _isMain;
        /// <summary>
        /// 是否是主账户
        /// </summary>
        public bool IsMain
        {
            get { return _isMain; }
            set
            {
                // The value is stored before the event is raised, so a handler that reads IsMain
                // sees the new value. There is no equality check, so assigning the same value
                // still notifies. The null test lets the object work with no subscribers.
                _isMain = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsMain"));
            }
        }

        /// <summary>
        /// ID
        /// </summary>
        private int _id;
        /// <summary>
        /// ID
        /// </summary>
        public int ID
        {
            get { return _id; }
            set
            {
                // ID is a plain int. Nothing here assigns it or checks it for uniqueness.
                _id = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ID"));
            }
        }

        /// <summary>
        /// 用户水印
        /// </summary>
        private Visibility _userNameWaterMark;
        /// <summary>
        /// 用户水印
        /// </summary>
        public Visibility UserNameWaterMark
        {
            get { return _userNameWaterMark; }
            set
            {
                // Normally driven by the UserName setter rather than set directly, though nothing
                // stops a direct assignment.
                _userNameWaterMark = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UserNameWaterMark"));
            }
        }

        /// <summary>
        /// 用户名字
        /// </summary>
        private string _userName;
        /// <summary>
        /// 用户名字
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                // The watermark tracks the name. For null or "", it is Visible, so the hint shows.
                // For "abc", it is Collapsed. Because UserNameWaterMark raises its own
                // PropertyChanged first, listeners get the watermark change before the UserName
                // change.
                UserNameWaterMark = string.IsNullOrEmpty(_userName) ? Visibility.Visible : Visibility.Collapsed;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UserName"));
            }
        }

        /// <summary>
        /// 资金账号
        /// </summary>
        private string _accountID;
        /// <summary>
        /// 资金账号
        /// </summary>
        public string AccountID
        {
            get { return _accountID; }
            set
            {
                _accountID = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AccountID"));
            }
        }

        /// <summary>
        /// 账户对象
        /// </summary>
        private BrokerAccount _brokerAccount;
        /// <summary>
        /// 账户对象
        /// </summary>
        public BrokerAccount BrokerAccount
        {
            get { return _brokerAccount; }
            set
            {
                // Holds the BrokerAccount reference as given. The setter neither reads nor
                // validates it.
                _brokerAccount = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("BrokerAccount"));
            }
        }

        /// <summary>
        /// 期货公司标志
        /// </summary>
        private string _counterName;
        /// <summary>
        /// 期货公司标志
        /// </summary>
        public string CounterName
        {
            get { return _counterName; }
            set
            {
                _counterName = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CounterName"));
            }
        }

        /// <summary>
        /// 分组ID
        /// </summary>
        private string _groupID;
        /// <summary>
        /// 分组ID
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
        /// 权益
        /// </summary>
        private double _currentBalance;
        /// <summary>
        /// 权益
        /// </summary>
        public double CurrentBalance
        {
            get { return _currentBalance; }
            set
            {
                // Balances are stored as raw doubles, with no rounding or formatting. Any display
                // formatting belongs to the binding.
                _currentBalance = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentBalance"));
            }
        }

        /// <summary>
        /// 可用
        /// </summary>
        private double _available;
        /// <summary>
        /// 可用
        /// </summary>
        public double Available
        {
            get { return _available; }
            set
            {
                _available = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Available"));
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
                // TraderStatus is a bare int. Its meaning comes from whatever enum the callers
                // cast to it.
                _traderStatus = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TraderStatus"));
            }
        }

        /// <summary>
        /// 加减仓倍数
        /// </summary>
        private string _orderMultiple;
        /// <summary>
        /// 加减仓倍数
        /// </summary>
        public string OrderMultiple
        {
            get { return _orderMultiple; }
            set
            {
                // The multiple is kept as a string, so any parsing or validation of user input
                // happens outside this class.
                _orderMultiple = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("OrderMultiple"));
            }
        }
        /// <summary>
        /// 加减仓手数
        /// </summary>
        private int _orderShare;
        /// <summary>
        /// 加减仓手数
        /// </summary>
        public int OrderShare
        {
            get { return _orderShare; }
            set
            {
                // Share count is an int with no range check, so zero or negative values are
                // accepted as given.
                _orderShare = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("OrderShare"));
            }
        }
        
        /// <summary>
        /// 比例 所有
        /// </summary>
        private string _prcentForALL;
        /// <summary>
        /// 比例 所有
        /// </summary>
        public string PrcentForALL
        {
            get { return _prcentForALL; }
            set
            {
                // Like OrderMultiple, this ratio is text and is not parsed here.
                _prcentForALL = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PrcentForALL"));
            }
        }
    }

    /// <summary>
    /// A container for binding. Its collections are created at construction, so a view can bind to
    /// them before any data arrives.
    /// </summary>
    public class MultiAccountViewModel
    {
        /// <summary>
        /// ObservableCollection is used so that adding or removing rows updates a bound list
        /// without a manual refresh.
        /// </summary>
        public ObservableCollection<ViewTradeGroup> TradeGroupView { get; set; } = new ObservableCollection<ViewTradeGroup>();

        /// <summary>
        /// Trade groups are held separately from the rows. Rows refer to a group only through their
        /// string GroupID.
        /// </summary>
        public ObservableCollection<TradeGroup> TradeGroups { get; set; } = new ObservableCollection<TradeGroup>();

        /// <summary>
        /// The menu holds eight operations, in this fixed order. A bound menu shows them in list
        /// order, so reordering here reorders the menu.
        /// </summary>
        public List<MultiTradeOperation> MenuSource { get; set; } = new List<MultiTradeOperation> {
            MultiTradeOperation.SwitchingSeat,
            MultiTradeOperation.SwitchingGateWay,
            MultiTradeOperation.BankTransfer,
            MultiTradeOperation.BillAndPassword,
            MultiTradeOperation.ChinaMarginMarketMonitoring,
            MultiTradeOperation.UpdatePassword,
            MultiTradeOperation.Topping,
            MultiTradeOperation.RemoveAccount
        };
    }

    /// <summary>
    /// A plain record pairing a numeric strategy value with a display name and description. It has
    /// no behaviour.
    /// </summary>
    public class OrderStrategy
    {
        public int OrderStrategyValue { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

    }
}
