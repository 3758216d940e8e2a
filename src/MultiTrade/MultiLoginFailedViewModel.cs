/*
 * Defines the data that MultiLoginFailedWindow binds: a view model with the list of failed-login
 * rows and a fixed menu of operations, plus the row type itself. The row repeats the fields of
 * ViewLoggingModel and adds FailedReason, so the grid can show why each account could not log in.
 */
using Flight.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Flight.FutureTrader.MultiTrade
{
    public class MultiLoginFailedViewModel
    {
        public MultiLoginFailedViewModel()
        {
            // The menu holds these three operations in this order. The list is built once here and
            // nothing here changes it later.
            MenuSource = new List<MultiTradeOperation>()
            {
                MultiTradeOperation.SwitchingSeat,
                MultiTradeOperation.SwitchingGateWay,
                MultiTradeOperation.UpdatePassword,
            };
        }
        /// <summary>
        /// CreateMultiLoginFailedViewModel adds the rows, and they are removed one at a time as
        /// accounts gain a trade caller. The ObservableCollection lets the grid follow both
        /// changes.
        /// </summary>
        public ObservableCollection<ViewLoginFailedModel> LoginFailedModels { get; set; } = new ObservableCollection<ViewLoginFailedModel>();

        public List<MultiTradeOperation> MenuSource { get; set; }
    }

    /// <summary>
    /// Each setter raises PropertyChanged with the property name on every assignment, whether or
    /// not the value changed.
    /// </summary>
    public class ViewLoginFailedModel : INotifyPropertyChanged
    {
        private string _userName;
        private string _accountID;
        private BrokerAccount _brokerAccount;
        private string _counterName;
        private string _groupID;
        private string _groupName;
        private int _traderStatus;
        private string _failedReason;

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
        /// Holds a UserStatus value cast to int, set to Been_In, Log_In or Loging_In by the window.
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

        /// <summary>
        /// The first text comes from the dictionary given to the window. The error from each later
        /// failed retry replaces it.
        /// </summary>
        public string FailedReason
        {
            get { return _failedReason; }
            set
            {
                _failedReason = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FailedReason"));
            }
        }
    }
}
