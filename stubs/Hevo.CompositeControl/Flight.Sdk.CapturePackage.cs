// Stand-in for the absent host platform: the packet-capture model of the host
// (Flight.Sdk.CapturePackage): what a trade caller or the condition-order client reports for each
// request, response and push, and the scroll model of the capture list.
using System.ComponentModel;
using System.Windows;
using Ths.Sdk.NewProtocol;

namespace Flight.Sdk.CapturePackage
{
    /// <summary>The business a captured request or push belongs to.</summary>
    public enum BusinessType
    {
        [Description("登录")] Login,
        [Description("下单")] SendOrder,
        [Description("撤单")] CancelOrder,
        [Description("条件单登录")] CondiLogin,
        Notify,
        ErrorEvent,
        OnConnected,
        OnDisConnected,
        OnInited,
        HasInitedChangedEvent,
        BankBrokerChangedEvent,
        OnOrderChanged,
        OnTransactionChanged,
        OnExecOrderChanged,
        OnStopOrderChanged,
        OnTriggerPriceChanged,
        OnCondiOrderChanged,
        OnOrderRelativeConditionCreated,
        CaptureControlSetting,
    }

    /// <summary>The kinds of error a trade caller reports with its error event.</summary>
    public enum TradeErrorType
    {
        [Description("登录失败")] LoginError,
    }

    /// <summary>A notice the counter pushes to the account.</summary>
    public class TradeMsg
    {
        public string Message { get; set; }
    }

    /// <summary>A request as it is sent: its id, business, arguments and the counter it goes to.</summary>
    public class RequestArg
    {
        public int ID { get; set; }
        public BusinessType Type { get; set; }

        /// <summary>The request's arguments, a List&lt;object&gt;.</summary>
        public object Args { get; set; }

        public string BrokerName { get; set; }
        public string Address { get; set; }
        public string BrokerAccount { get; set; }
    }

    /// <summary>The response to the request with the same id.</summary>
    public class ResponseArg
    {
        public int ID { get; set; }
        public object Result { get; set; }
    }

    /// <summary>A query to the condition-order server, carrying its login.</summary>
    public class CondiQueryReq
    {
        public CondiLoginReq login_data { get; set; }
    }

    /// <summary>
    /// The bindable model of a scroll bar over a list that shows viewport_size rows from row value
    /// on. value stays within 0..maximum; the bar shows only while there are more rows than fit.
    /// </summary>
    public class MonitorScrollBarManger : INotifyPropertyChanged
    {
        private double _value, _maximum, _viewportSize;

        public event PropertyChangedEventHandler PropertyChanged;

        public double value
        {
            get => _value;
            set => Set(ref _value, Clamp(value), nameof(value));
        }

        public double maximum
        {
            get => _maximum;
            set
            {
                Set(ref _maximum, value < 0 ? 0 : value, nameof(maximum));
                OnChanged(nameof(actual_maximum));
                OnChanged(nameof(visibility));
                if (_value > _maximum) this.value = _maximum;
            }
        }

        /// <summary>The largest value the bar can take.</summary>
        public double actual_maximum => _maximum;

        public double viewport_size
        {
            get => _viewportSize;
            set
            {
                Set(ref _viewportSize, value, nameof(viewport_size));
                OnChanged(nameof(visibility));
            }
        }

        public Visibility visibility => _maximum > _viewportSize ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>Scrolls back by the number of rows.</summary>
        public void prior(int rows) => value = _value - rows;

        /// <summary>Scrolls forward by the number of rows.</summary>
        public void next(int rows) => value = _value + rows;

        private double Clamp(double v) => v < 0 ? 0 : v > _maximum ? _maximum : v;

        private void Set(ref double field, double newValue, string name)
        {
            if (field == newValue) return;
            field = newValue;
            OnChanged(name);
        }

        private void OnChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
