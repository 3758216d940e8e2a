/*
 * Holds one account's fund figures as display-ready strings and tells bound views whenever one of
 * them is replaced. A second class, FundTextBlock, is a TextBlock with a fixed size for showing
 * such values. Each property setter first stores the new string in its backing field and then
 * raises PropertyChanged with the property's own name, so a WPF binding reads the getter again and
 * picks up the new value. No parsing or arithmetic happens here: callers format balances, margins,
 * rates and profits before assigning them, and each getter returns exactly the text that was
 * stored.
 */
using System.Windows.Controls;

namespace Flight.FutureTrader 
{
    /// <summary>
    /// 客户端界面显示所需的参数
    /// </summary>
    public class UIAssetInfo : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Each setter raises this after writing its field. It stays null until a listener, such as
        /// a data binding, subscribes, which is why every setter checks it before invoking it.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every backing field starts as null, so a bound view shows empty text for a value until
        /// its setter runs for the first time.
        /// </summary>
        private string _accountID;

        private string _currentBalance;

        private string _available;

        /// <summary>
        /// Backs the Withdraw property. The field and property names differ, and bindings find
        /// values by the public property name, not by this field.
        /// </summary>
        private string _widthdraw;

        private string _margin;

        private string _currency;

        public string _preBalance;        

        public string _optionBalance;        

        public string _marketValue;        

        private string _inOutBalance;        

        private string _frozenMargin;        

        private string _frozenBalance;        

        private string _commission;        

        /// <summary>
        /// Backs FrozenCommission. The field is spelled differently from the property, and only the
        /// property spelling is used in the change notification.
        /// </summary>
        private string _frozenCommision;        

        private string _premium;        

        private string _mortgageIn;        

        private string _mortgageOut;        

        private string _mortgageAvailable;        

        private string _mortgageableFund;        

        /// <summary>
        /// Backs UseRate. It is stored as text like the other fields, so any percentage formatting
        /// has to be done by the code that assigns it.
        /// </summary>
        private string _useRate;        

        private string _dropIncome;        

        private string _closeProfit;        

        /// <summary>
        /// 账户代码
        /// </summary>
        public string AccountID
        {
            get
            {
                return this._accountID;
            }
            set
            {
                // The field is written before the event is raised because handlers read AccountID
                // back through the getter. With the two steps swapped, they would read the
                // previous value.
                this._accountID = value;
                // The event is raised on every assignment, even when the new string equals the
                // current one, so sending the same update again still makes bound views refresh.
                if (this.PropertyChanged != null)
                {
                    // The string passed must match the property name exactly. If it differed, a
                    // binding to AccountID would never be told about the change and would keep
                    // showing stale text.
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("AccountID"));
                }
            }
        }

        /// <summary>
        /// 当前余额
        /// </summary>
        public string CurrentBalance
        {
            get
            {
                return this._currentBalance;
            }
            set
            {
                // A null value is accepted and stored unchanged, and the bound view then shows
                // empty text for CurrentBalance instead of a number.
                this._currentBalance = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentBalance"));
                }
            }
        }

        /// <summary>
        /// 可用金额
        /// </summary>
        public string Available
        {
            get
            {
                return this._available;
            }
            set
            {
                this._available = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Available"));
                }
            }
        }

        /// <summary>
        /// 可取资金
        /// </summary>
        public string Withdraw
        {
            get
            {
                return this._widthdraw;
            }
            set
            {
                // The setter writes _widthdraw but raises the event as "Withdraw", because that is
                // the name a binding path uses.
                this._widthdraw = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Withdraw"));
                }
            }
        }

        /// <summary>
        /// 当前保证金
        /// </summary>
        public string Margin
        {
            get
            {
                return this._margin;
            }
            set
            {
                this._margin = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Margin"));
                }
            }
        }

        /// <summary>
        /// 币种
        /// </summary>
        public string Currency
        {
            get
            {
                return this._currency;
            }
            set
            {
                this._currency = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Currency"));
                }
            }
        }

        /// <summary>
        /// 上日结存
        /// </summary>
        public string PreBalance
        {
            get
            {
                return this._preBalance;
            }
            set
            {
                this._preBalance = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("PreBalance"));
                }
            }
        }

        /// <summary>
        /// 权利金净额
        /// </summary>
        public string OptionBalance
        {
            get
            {
                return this._optionBalance;
            }
            set
            {
                this._optionBalance = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("OptionBalance"));
                }
            }
        }

        /// <summary>
        /// 期权市值
        /// </summary>
        public string MarketValue
        {
            get
            {
                return this._marketValue;
            }
            set
            {
                this._marketValue = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MarketValue"));
                }
            }
        }

        /// <summary>
        /// 出入金
        /// </summary>
        public string InOutBalance
        {
            get
            {
                return this._inOutBalance;
            }
            set
            {
                this._inOutBalance = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("InOutBalance"));
                }
            }
        }

        /// <summary>
        /// 冻结保证金
        /// </summary>
        public string FrozenMargin
        {
            get
            {
                return this._frozenMargin;
            }
            set
            {
                this._frozenMargin = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("FrozenMargin"));
                }
            }
        }

        /// <summary>
        /// 冻结资金
        /// </summary>
        public string FrozenBalance
        {
            get
            {
                return this._frozenBalance;
            }
            set
            {
                this._frozenBalance = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("FrozenBalance"));
                }
            }
        }

        /// <summary>
        /// 手续费
        /// </summary>
        public string Commission
        {
            get
            {
                return this._commission;
            }
            set
            {
                this._commission = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Commission"));
                }
            }
        }

        /// <summary>
        /// 冻结手续费
        /// </summary>
        public string FrozenCommission
        {
            get
            {
                return this._frozenCommision;
            }
            set
            {
                // As with Withdraw, the field spelling (_frozenCommision) and the notified name
                // (FrozenCommission) differ, and the notified name must stay equal to the property
                // name.
                this._frozenCommision = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("FrozenCommission"));
                }
            }
        }

        /// <summary>
        /// 盈亏
        /// </summary>
        public string Premium
        {
            get
            {
                return this._premium;
            }
            set
            {
                // Every property in this class uses the same pattern. To add a value, add a field,
                // a getter and a setter like this one that raises the event with the new
                // property's exact name.
                this._premium = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Premium"));
                }
            }
        }

        /// <summary>
        /// 转入抵押品可得
        /// </summary>
        public string MortgageIn
        {
            get
            {
                return this._mortgageIn;
            }
            set
            {
                this._mortgageIn = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MortgageIn"));
                }
            }
        }

        /// <summary>
        /// 转出抵押品抵扣
        /// </summary>
        public string MortgageOut
        {
            get
            {
                return this._mortgageOut;
            }
            set
            {
                this._mortgageOut = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MortgageOut"));
                }
            }
        }

        /// <summary>
        /// 可用抵押品
        /// </summary>
        public string MortgageAvailable
        {
            get
            {
                return this._mortgageAvailable;
            }
            set
            {
                // Only assigning through this setter updates a bound MortgageAvailable display.
                // The getter itself never raises anything.
                this._mortgageAvailable = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MortgageAvailable"));
                }
            }
        }

        /// <summary>
        /// 可用质押金（可取资金）
        /// </summary>
        public string MortgageableFund
        {
            get
            {
                return this._mortgageableFund;
            }
            set
            {
                this._mortgageableFund = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MortgageableFund"));
                }
            }
        }

        /// <summary>
        /// 风险度
        /// </summary>
        public string UseRate
        {
            get
            {
                return this._useRate;
            }
            set
            {
                this._useRate = value;
                if (this.PropertyChanged != null)
                {
                    // Handlers run on the thread that calls this setter. A caller updating from a
                    // background thread must allow for bindings reacting on that thread.
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UseRate"));
                }
            }
        }

        /// <summary>
        /// 浮动盈亏
        /// </summary>
        public string DropIncome
        {
            get
            {
                return this._dropIncome;
            }
            set
            {
                this._dropIncome = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DropIncome"));
                }
            }
        }

        /// <summary>
        /// 平仓盈亏
        /// </summary>
        public string CloseProfit
        {
            get
            {
                return this._closeProfit;
            }
            set
            {
                // CloseProfit ends the list of notified values. DropIncome, set just above, is a
                // separate string, and assigning one does not update the other.
                this._closeProfit = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CloseProfit"));
                }
            }
        }
    }

    /// <summary>
    /// A TextBlock whose size is set once, in its constructor. Everything else, including the text
    /// it shows, is inherited unchanged from TextBlock.
    /// </summary>
    public class FundTextBlock : TextBlock
    {
        public FundTextBlock()
        {
            // These are 150 by 40 layout units. Because they are plain assignments in the
            // constructor, any Width or Height set later in XAML or in code replaces them.
            this.Width = 150;
            this.Height = 40;
        }
    }
}
