/*
 * Bindable row data for the keyboard order view. Each property holds display text or a flag, and
 * its setter raises PropertyChanged with the property's name on every set, even when the value is
 * unchanged. Four flag names match dependency properties on KeyBoardTextBlock: IsRiseOrFall,
 * IsBuyOrSell, IsBold and IsLastPrice. On that control, their null, true and false cases choose
 * colours and weight.
 */
using Hevo.UI.Theme;
using System.Windows;

namespace Flight.FutureTrader
{
    public class KeyBoardOrderData : System.ComponentModel.INotifyPropertyChanged
    {
        private string _multiNumber;

        /// <summary>
        /// Stored as a plain string. No parsing or formatting happens here, so callers supply text
        /// that is ready to display.
        /// </summary>
        public string MultiNumber
        {
            get
            {
                return _multiNumber;
            }
            set
            {
                _multiNumber = value;
                // The event name is a string literal, so renaming the property means changing this
                // string too, or listeners matching by name stop updating.
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("MultiNumber"));
            }
        }

        private string _emptyNumber;

        public string EmptyNumber
        {
            get { return _emptyNumber; }
            set
            {
                _emptyNumber = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("EmptyNumber"));
            }
        }


        private string _hangOrderNumber;

        public string HangOrderNumber
        {
            get { return _hangOrderNumber; }
            set
            {
                _hangOrderNumber = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("HangOrderNumber"));
            }
        }

        /// <summary>
        /// Kept as text like the other numbers, so an empty or non-numeric value is accepted as is.
        /// </summary>
        private string _price;

        public string Price
        {
            get { return _price; }
            set
            {
                _price = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Price"));
            }
        }
        private string _number;
       
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Number"));
            }
        }

        private string _shortNumber;

        public string ShortNumber
        {
            get { return _shortNumber; }
            set
            {
                _shortNumber = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ShortNumber"));
            }
        }

        private string _longNumber;

        public string LongNumber
        {
            get { return _longNumber; }
            set
            {
                _longNumber = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("LongNumber"));
            }
        }
        /// <summary>
        /// Starts as Collapsed, so anything bound to it stays hidden until a caller sets another
        /// Visibility.
        /// </summary>
        private Visibility _splitvisibility=Visibility.Collapsed;

        public Visibility Splitvisibility
        {
            get { return _splitvisibility; }
            set
            {
                _splitvisibility = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Splitvisibility"));
            }
        }
        /// <summary>
        /// Three distinct states. On KeyBoardTextBlock, null selects the neutral C2 foreground,
        /// true DataRise and false DataFall.
        /// </summary>
        private bool? _isRiseOrFall;

        /// <summary>
        /// 是否涨跌 绿色 红色  
        /// </summary>
        public bool? IsRiseOrFall
        {
            get { return _isRiseOrFall; }
            set
            {
                _isRiseOrFall = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsRiseOrFall"));
            }
        }

        /// <summary>
        /// On KeyBoardTextBlock, null gives a transparent background, true a 20%-opacity Red6 and
        /// false a 20%-opacity Green6.
        /// </summary>
        private bool? _isBuyOrSell;

        /// <summary>
        /// 是否买卖 主要是背景颜色的判断
        /// </summary>
        public bool? IsBuyOrSell
        {
            get { return _isBuyOrSell; }
            set
            {
                _isBuyOrSell = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsBuyOrSell"));
            }
        }

        /// <summary>
        /// Defaults to false, so text is normal weight until set.
        /// </summary>
        private bool _isBold;

        public bool IsBold
        {
            get { return _isBold; }
            set
            {
                _isBold = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsBold"));
            }
        }


        private bool? _isLastPrice;

        /// <summary>
        /// 是否最新价
        /// </summary>
        public bool? IsLastPrice
        {
            get { return _isLastPrice; }
            set
            {
                _isLastPrice = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLastPrice"));
            }
        }
        /// <summary>
        /// Every setter raises this through the null-conditional operator. Setting values before
        /// anyone subscribes is therefore allowed and simply notifies no one.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
    }
}
