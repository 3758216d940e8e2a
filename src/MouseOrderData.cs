/*
 * Holds the display state of one row of the order ladder as bindable properties. Each property has
 * a private backing field. Each setter stores the value and then raises PropertyChanged with the
 * property's own name, so a WPF view bound to the row refreshes only the cell that changed. The
 * class has no logic that links one property to another. The code that fills the row must
 * therefore keep related values consistent, such as the buy and sell flags, the three volume
 * counts and the price-distribution widths.
 */
using Flight.Base;
using Flight.Sdk.Business;
using Hevo.Sdk;
using System.ComponentModel;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 旋风数据列
    /// </summary>
    public class MouseOrderData : INotifyPropertyChanged
    {

        #region 属性
        /// <summary>
        /// Price is kept as text, so the caller formats the quote before assigning it. The view
        /// shows the string as given, and no number parsing happens here.
        /// </summary>
        private string _price;
        /// <summary>
        /// 行情
        /// </summary>
        public string Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                // The setter raises PropertyChanged on every assignment, even when the new value
                // equals the old one, so a repeated write still makes bound cells re-read. The
                // literal "Price" must match the property name exactly or bindings on Price stop
                // refreshing. The same rule holds for every setter below, so renaming a property
                // means editing its string too.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Price"));
            }
        }

        /// <summary>
        /// Nullable, so the flag has three states: null, true and false. A binding or converter
        /// that reads it has to treat null as a separate case from false.
        /// </summary>
        private bool? _isLastPrice;
        /// <summary>
        /// 是否显示最新价
        /// </summary>
        public bool? IsLastPrice
        {
            get
            {
                return _isLastPrice;
            }
            set
            {
                _isLastPrice = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLastPrice"));
            }
        }

        /// <summary>
        /// IsBuyRightNow and IsSellRightNow are two independent plain flags. Nothing in this class
        /// stops both from being true at once, so the code that fills the row decides which one
        /// applies.
        /// </summary>
        private bool _isBuyRightNow;
        /// <summary>
        /// 是否为买一
        /// </summary>
        public bool IsBuyRightNow
        {
            get
            {
                return _isBuyRightNow;
            }
            set
            {
                _isBuyRightNow = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBuyRightNow"));
            }
        }

        private bool _isSellRightNow;
        /// <summary>
        /// 是否为卖一
        /// </summary>
        public bool IsSellRightNow
        {
            get
            {
                return _isSellRightNow;
            }
            set
            {
                _isSellRightNow = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSellRightNow"));
            }
        }

        /// <summary>
        /// Another three-state flag. One bool? carries both cases named in the summary, so true and
        /// false split them, and null is a third state that the binding's reader has to handle.
        /// </summary>
        private bool? _isRiseOrFall;
        /// <summary>
        /// 是否为跌价或者涨价
        /// </summary>
        public bool? IsRiseOrFall
        {
            get
            {
                return _isRiseOrFall;
            }
            set
            {
                _isRiseOrFall = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRiseOrFall"));
            }
        }

        /// <summary>
        /// Same three-state shape as IsRiseOrFall, and equally unconstrained by the class.
        /// </summary>
        private bool? _isLimitOrDropPrice;
        /// <summary>
        /// 是否为跌停价或者涨停价
        /// </summary>
        public bool? IsLimitOrDropPrice
        {
            get
            {
                return _isLimitOrDropPrice;
            }
            set
            {
                _isLimitOrDropPrice = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLimitOrDropPrice"));
            }
        }

        private bool _isPositionBuy;
        /// <summary>
        /// 是否为买入持仓
        /// </summary>
        public bool IsPositionBuy
        {
            get
            {
                return _isPositionBuy;
            }
            set
            {
                _isPositionBuy = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPositionBuy"));
            }
        }

        /// <summary>
        /// IsHangCellIsShow, IsNumberCellIsShow, MouseOrderVolumnPriceCellIsShow and
        /// MouseOrderLastDealCell are column-visibility flags stored on each instance. To hide or
        /// show a column for every row, the flag has to be written to every instance.
        /// </summary>
        private bool _isHangCellIsShow;
        /// <summary>
        /// 挂单列是否显示
        /// </summary>
        public bool IsHangCellIsShow
        {
            get
            {
                return _isHangCellIsShow;
            }
            set
            {
                _isHangCellIsShow = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsHangCellIsShow"));
            }
        }

        /// <summary>
        /// UnsettledNumber and OrderNumber are strings like Price. Null or an empty string is
        /// therefore a possible display value, and no arithmetic is done on them here.
        /// </summary>
        private string _unsettledNumber;
        /// <summary>
        /// 未成交量
        /// </summary>
        public string UnsettledNumber
        {
            get
            {
                return _unsettledNumber;
            }
            set
            {
                _unsettledNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnsettledNumber"));
            }
        }

        private string _orderNumber;
        /// <summary>
        /// 挂单量
        /// </summary>
        public string OrderNumber
        {
            get
            {
                return _orderNumber;
            }
            set
            {
                _orderNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrderNumber"));
            }
        }

        private bool _isNumberCellIsShow;
        /// <summary>
        /// 数量列是否显示
        /// </summary>
        public bool IsNumberCellIsShow
        {
            get
            {
                return _isNumberCellIsShow;
            }
            set
            {
                _isNumberCellIsShow = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsNumberCellIsShow"));
            }
        }

        /// <summary>
        /// AllNumber, CurrentNumber and LastNumber are independent ints that default to 0 until
        /// set. The class keeps no relation between them, for example it does not check that
        /// CurrentNumber stays within AllNumber.
        /// </summary>
        private int _allNumber;
        /// <summary>
        /// 总数量
        /// </summary>
        public int AllNumber
        {
            get
            {
                return _allNumber;
            }
            set
            {
                _allNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AllNumber"));
            }
        }

        private int _currentNumber;
        /// <summary>
        /// 当前数量
        /// </summary>
        public int CurrentNumber
        {
            get
            {
                return _currentNumber;
            }
            set
            {
                _currentNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentNumber"));
            }
        }

        private int _lastNumber;
        /// <summary>
        /// 前一笔成交量
        /// </summary>
        public int LastNumber
        {
            get
            {
                return _lastNumber;
            }
            set
            {
                _lastNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LastNumber"));
            }
        }

        /// <summary>
        /// A plain bool, so unlike IsRiseOrFall it has no unset state. Its default false looks the
        /// same as an explicit false.
        /// </summary>
        private bool _isBuyOrSell;
        /// <summary>
        /// 当前数量是否为买价
        /// </summary>
        public bool IsBuyOrSell
        {
            get
            {
                return _isBuyOrSell;
            }
            set
            {
                _isBuyOrSell = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBuyOrSell"));
            }
        }

        private bool _mouseOrderVolumnPriceCellIsShow;
        /// <summary>
        /// 价量分布列是否显示
        /// </summary>
        public bool MouseOrderVolumnPriceCellIsShow
        {
            get
            {
                return _mouseOrderVolumnPriceCellIsShow;
            }
            set
            {
                _mouseOrderVolumnPriceCellIsShow = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MouseOrderVolumnPriceCellIsShow"));
            }
        }

        /// <summary>
        /// VolumnPriceMaxNumber, VolumnPriceLongNumber and VolumnPriceShortNumber are stored
        /// exactly as assigned. Any scaling of the buy and sell widths against the maximum, and any
        /// handling of a zero maximum, happens in the code that sets or binds them.
        /// </summary>
        private int _volumnPriceMaxNumber;
        /// <summary>
        /// 价量分布列最大值
        /// </summary>
        public int VolumnPriceMaxNumber
        {
            get
            {
                return _volumnPriceMaxNumber;
            }
            set
            {
                _volumnPriceMaxNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VolumnPriceMaxNumber"));
            }
        }

        private int _volumnPriceLongNumber;
        /// <summary>
        /// 价量分布父列买入间隔宽度
        /// </summary>
        public int VolumnPriceLongNumber
        {
            get
            {
                return _volumnPriceLongNumber;
            }
            set
            {
                _volumnPriceLongNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VolumnPriceLongNumber"));
            }
        }

        private int _volumnPriceShortNumber;
        /// <summary>
        /// 价量分布父列卖出间隔宽度
        /// </summary>
        public int VolumnPriceShortNumber
        {
            get
            {
                return _volumnPriceShortNumber;
            }
            set
            {
                _volumnPriceShortNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VolumnPriceShortNumber"));
            }
        }

        /// <summary>
        /// Holds a resource key as a string rather than a brush, so the view resolves the actual
        /// brush. An unknown key is not detected here.
        /// </summary>
        private string _dealNumberBrushKey;
        /// <summary>
        /// 成交量的画刷样式
        /// </summary>
        public string DealNumberBrushKey
        {
            get
            {
                return _dealNumberBrushKey;
            }
            set
            {
                _dealNumberBrushKey = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DealNumberBrushKey"));
            }
        }

        /// <summary>
        /// DealNumber and LastNumber have similar summaries but separate backing fields and
        /// separate notifications. Setting one does not update the other.
        /// </summary>
        private int _dealNumber;
        /// <summary>
        /// 上一笔成交量
        /// </summary>
        public int DealNumber
        {
            get
            {
                return _dealNumber;
            }
            set
            {
                _dealNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DealNumber"));
            }
        }


        private bool _mouseOrderLastDealCell;
        /// <summary>
        /// 上一笔成交列是否显示
        /// </summary>
        public bool MouseOrderLastDealCell
        {
            get
            {
                return _mouseOrderLastDealCell;
            }
            set
            {
                _mouseOrderLastDealCell = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MouseOrderLastDealCell"));
            }
        }

        /// <summary>
        /// Stored separately from IsNumberCellIsShow. Changing one flag does not affect the other.
        /// </summary>
        private bool _isShowCurrentNumber;
        /// <summary>
        /// 当前价区是否显示挂单量
        /// </summary>
        public bool IsShowCurrentNumber
        {
            get
            {
                return _isShowCurrentNumber;
            }
            set
            {
                _isShowCurrentNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowCurrentNumber"));
            }
        }

        #endregion

        /// <summary>
        /// Raised synchronously from each setter through a null-conditional call. A property
        /// assigned before any handler subscribes simply raises no notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
