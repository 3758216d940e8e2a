/*
 * A price entry box with spin buttons for futures trading screens. A mouse release on it opens a
 * popup holding a PriceSelectTip, and clicking an order type there writes that type's description
 * into the box. On focus, any non-numeric text is swapped for a live quote price, and on blur it
 * is restored if left unedited. RealString and ConvertPrice carry that swap between the focus,
 * text-changed and blur handlers. Keystrokes are filtered to digits, one point and an optional
 * leading minus, spin clicks step the price by the instrument's tick, and host-window clicks and
 * deactivation close the popup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

using Hevo.CompositeControl;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.UI;
using Hevo.UI.Controls;

using Flight.Base;
using Flight.Quote;
using Flight.API;
using Flight.TradeCore;

using Ths.Sdk;
using Ths.Sdk.NotifyClass;

namespace Flight.FutureTrader.Controls
{
	public class FlightDoubleTextBoxSpin : FlightTextBoxWithUpDown, IDisposable
	{
        private bool _supportNegative;
        private PriceSelectTip _priceSelect;
        /// <summary>
        /// Transparent popup that never closes by itself; the handlers below decide when it closes,
        /// and its Child is whichever PriceSelectTip InitPriceSelect last attached.
        /// </summary>
        private Popup layoutPopup = new Popup() { AllowsTransparency = true, StaysOpen = true };
        private Window _hostWindow;

        #region Public Properties
        public bool EnablePopup { get; set; } = true;

        /// <summary>
        /// The instrument the box prices against. The default Code_F._badValue counts as bad, and
        /// then validation, tick lookup and quote lookups all fall back to
        /// UserManger.Current.MainCode.
        /// </summary>
        public Code_F CurrentCode
        {
            get { return _currentCode; }
            set
            {
                if (_currentCode == value)
                {
                    return;
                }

                _currentCode = value;
            }
        }

        public OrderType BasePriceOrderType { get; set; } = OrderType.QBuyOrder;

        public OrderSide BasePriceOrderSide { get; set; } = OrderSide.Long;

        public List<OrderType> OrderTypes { get; private set; }

        /// <summary>
        /// Turning this off strips any minus signs already in the text. It also gates the minus key
        /// in isNumber, the minus character in CheckNegative and the zero clamp in ModifyTextPirce.
        /// </summary>
        public bool SupportNegative {
            get { return this._supportNegative; }
            set
            {
                if (this._supportNegative == value)
                {
                    return;
                }
                this._supportNegative = value;
                if (!this._supportNegative && this.CheckIfContains(this.Text, "-"))
                {
                    this.Text = this.Text.Replace("-", "");
                }
            }
        }
        #endregion
        /// <summary>
        /// RealString holds the text to bring back after focus swapped a non-numeric value for a
        /// quote price, and ConvertPrice holds that swapped-in price; both are cleared once the
        /// user types something else.
        /// </summary>
        public string RealString = string.Empty;
        private string ConvertPrice = string.Empty;
        private Code_F _currentCode = Code_F._badValue;

        #region Constructor
        public FlightDoubleTextBoxSpin()
        {
            // Registers the shared TextBoxStyleWithUpDown style under the TextBox key in this
            // control's own resources and points Style at it by resource reference.
            var _txtBoxStyle = Application.Current.Resources["TextBoxStyleWithUpDown"] as Style;
            this.Resources.Add(typeof(TextBox), _txtBoxStyle);
            this.SetResourceReference(Control.StyleProperty, typeof(TextBox));
            // With the input method off, text arrives as plain keystrokes that the key filters can
            // check; MaxLength caps input at 15 characters.
            InputMethod.SetIsInputMethodEnabled(this, false);
            this.IsUndoEnabled = false;
            this.MaxLength = 15;
            this.Loaded += DoubleTextBoxSpin_Loaded;
            BindEvents();
		}

        public FlightDoubleTextBoxSpin(List<OrderType> orderTypes) : this()
        {
            SetOrderTypes(orderTypes);
        }

		public FlightDoubleTextBoxSpin(ProductClass product, bool isLinkWithProductClass = true) : this()
        {
            _priceSelect = new PriceSelectTip(product, isLinkWithProductClass);
            InitPriceSelect();
        }

        /// <summary>
        /// Replaces the tip with a new one limited to these order types and attaches it to the
        /// popup. Layout_popup_Opened reads _priceSelect's width, so a tip must be set before the
        /// popup first opens.
        /// </summary>
        public void SetOrderTypes(List<OrderType> orderTypes)
        {
            _priceSelect = new PriceSelectTip(orderTypes);
            OrderTypes = orderTypes;
            InitPriceSelect();
        }

        private void BindEvents()
        {
            GotFocus += OnTextBoxGotFocus;
            LostFocus += OnTextBoxLostFocus;
            // Any mouse release on the box opens the popup; Layout_popup_Opened then centres it,
            // or shuts it again when EnablePopup is false.
            PreviewMouseUp += (sender, e) => { this.layoutPopup.IsOpen = true; };
            PreviewTextInput += OnTextBoxPreviewTextInput;
            TextChanged += OnTextBoxTextChanged;
            Unloaded += DoubleTextBoxSpin_UnLoaded;
            UpDownClick += (sender, e) => { ModifyTextPirce(e); };

            PreviewKeyDownAction += DoublePreviewKeyDownHandler;
            layoutPopup.Opened += Layout_popup_Opened;

            // The rule gets a delegate rather than a code, so CurrentCode and its MainCode
            // fallback are resolved when the rule calls it, not here.
            SetValidateRule(TextBoxContentValidateHelper.GetPriceValidateRule(()=> CurrentCode.IsBad ? UserManger.Current.MainCode : CurrentCode));
        }
        #endregion

        /// <summary>
        /// QuickOpenMenu is swallowed only outside embedded mode and for the futures product type.
        /// It is then forwarded to HotKeyManager and toggles the trade main window, closing the
        /// popup when the window is hidden. Every other hotkey value goes through the key filter
        /// below.
        /// </summary>
        public void DoublePreviewKeyDownHandler(HotkeyEnum hotkeyEnum, object sender, KeyEventArgs e)
        {
            if (hotkeyEnum == HotkeyEnum.QuickOpenMenu)
            {
                if (!AppManager.GetInstance().Embed)
                {
                    if (ApiController.Instance.productType == ProductType.Futures)
                    {
                        e.Handled = true;
                        HotKeyManager.SendAction(hotkeyEnum);
                        if (AppManager.GetInstance().TradeMainWindow.IsVisible)
                        {
                            AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Hidden;
                            this.layoutPopup.IsOpen = false;
                        }
                        else
                        {
                            AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            else
            {
                if (e.Key == Key.Space)
                {
                    e.Handled = true;
                    return;
                }
                // An accepted key on text that is neither a number nor a lone minus first clears
                // the box, so typing over an order type name starts a fresh number. Keys isNumber
                // rejects, including listed keys held with a modifier, are marked handled here.
                var r = sender as TextBox;
                if (isNumber(e) == true)
                {
                    double doubleV;
                    if (!double.TryParse(r.Text, out doubleV))
                    {
                        if (r.Text != "-")
                            r.Text = "";
                    }
                }
                else
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the host window so Unloaded can unhook that same window. Clicks anywhere in it, or
        /// the window losing activation, close the popup.
        /// </summary>
        private void DoubleTextBoxSpin_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            _hostWindow = window;
            if (window != null)
            {
                window.PreviewMouseDown += OnHostWindowPreviewMouseDown;
                window.Deactivated += OnHostWindowDeactivated;
            }
        }

        /// <summary>
        /// Detaches from the window stored at load and clears the field, so a repeated Unloaded
        /// does nothing.
        /// </summary>
        private void DoubleTextBoxSpin_UnLoaded(object sender, RoutedEventArgs e)
        {
            var window = _hostWindow;
            _hostWindow = null;
            if (window != null)
            {
                window.PreviewMouseDown -= OnHostWindowPreviewMouseDown;
                window.Deactivated -= OnHostWindowDeactivated;
            }
        }

        /// <summary>
        /// Non-numeric text, including empty text, is replaced by the long-side quote for the
        /// default OrderType, and a NaN quote shows as "--". The original text goes to RealString
        /// unless one is already saved.
        /// </summary>
        private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            double priceVal = 0.0;

            if (!double.TryParse(Text, out priceVal))
            {
                if (QuoteManager.Instance == null)
                    return;
                if (string.IsNullOrEmpty(this.RealString))
                    this.RealString = this.Text;
                // 修改盘口价格为对手价格
                OrderType orderType = default(OrderType);
                var code = CurrentCode.IsBad ? UserManger.Current.MainCode.InstrumentId : CurrentCode.InstrumentId;
                double price;
                QuoteManager.Instance.GetOrderQuote(code, orderType, OrderSide.Long, out price);
                // ConvertPrice is set before Text so that OnTextBoxTextChanged sees the new text
                // equal to ConvertPrice and keeps both fields.
                this.ConvertPrice = double.IsNaN(price) ? "--" : price.ToString();
                this.Text = this.ConvertPrice;
                this.SelectAll();
            }
        }

		private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
            ClosePricePopup();
            // 修改盘口价格为对手价格后未改动时还原
            if (!string.IsNullOrEmpty(this.ConvertPrice) && this.Text == this.ConvertPrice)
            {
                this.Text = this.RealString;
                this.ConvertPrice = string.Empty;
            }
            double priceVal;
            //如果小数位数少于品种小数位，则补足品种小数位数
            if(Double.TryParse(this.Text, out priceVal))
            {
                // Padding only lengthens: if GetDecimalNumber gives 2 for the tick, "3500.5"
                // becomes "3500.50", while text with as many or more decimals is left alone.
                var decimalNumVal = GetOffset();
                int decimalNum = Flight.Base.Extension.GetDecimalNumber(decimalNumVal);
                if (Flight.Base.Extension.GetDecimalNumber(priceVal) < decimalNum)
                {
                    this.Text = priceVal.ToString($"f{decimalNum}");
                }
            }
		}

        /// <summary>
        /// A point is allowed only when the box has text and no point yet, and a minus only where
        /// CheckNegative allows it.
        /// </summary>
        private void OnTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Equals("."))
            {
                if (CheckIfContains(Text, ".") || string.IsNullOrEmpty(this.Text))
                {
                    e.Handled = true;
                    return;
                }
            }

            else if (e.Text.Equals("-") && !CheckNegative(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Text matching neither the saved original nor the swapped-in quote means the user edited
        /// it, so the restore on blur is cancelled. The handlers' own writes match one of the two
        /// and keep the pair.
        /// </summary>
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // 修改盘口价格为对手价格，输入其他内容时
            if (this.Text != this.RealString && this.Text != this.ConvertPrice)
            {
                this.RealString = string.Empty;
                this.ConvertPrice = string.Empty;
            }
        }

        #region EventHanle

        private void OnHostWindowPreviewMouseDown(object sender, RoutedEventArgs args)
        {
            ClosePricePopup();
        }

        private void OnHostWindowDeactivated(object sender, EventArgs e)
        {
            ClosePricePopup();
        }

        private void Layout_popup_Opened(object sender, EventArgs e)
        {
            // Centres the popup under the box: a 300-wide tip under a 100-wide box gets offset
            // -100.
            layoutPopup.HorizontalOffset = -(_priceSelect.ActualWidth - this.ActualWidth) / 2;
            if (!EnablePopup)
            {
                // Shuts the popup without the mouse-over check that ClosePricePopup applies, since
                // the pointer is usually still on the box here.
                ClosePricePopupDirectly();
            }
        }
        #endregion

        #region function

        /// <summary>
        /// Receives the clicked label's order type description. Storing it in RealString as well
        /// makes it count as the box's own value rather than an edit.
        /// </summary>
        private void PriceSelectedChanged(string price)
        {
            Text = price;
            RealString = price;
            ClosePricePopup();
        }

        public void UpdateOrderTypeList(List<OrderType> orderTypes)
        {
            _priceSelect.UpdateOrderPrcie(orderTypes);
            OrderTypes = orderTypes;
        }

        /// <summary>
        /// Writes the same description text a tip click would produce.
        /// </summary>
        public void SetOrderTypePrice(OrderType orderType)
        {
            Text = orderType.GetEnumDescription();
        }

        public void UpdatePriceSelectTipOrderType(ProductClass product)
        {
            _priceSelect.UpdateOrderTypeByProductClass(product);
        }

        public void InitPriceSelect()
        {
            layoutPopup.Child = _priceSelect;
            layoutPopup.PlacementTarget = this;
            layoutPopup.Placement = PlacementMode.Bottom;

            _priceSelect.MouseLeave += (sender, e) => { ClosePricePopup(); };
            _priceSelect.PriceChanged += PriceSelectedChanged;
        }

        private bool CheckIfContains(string source, string containedChar)
        {
            if (string.IsNullOrEmpty(source)) return false;
            if (source.Contains(containedChar))
                return true;
            return false;
        }

        /// <summary>
        /// Returns true for digits, delete, backspace, left, right and point keys with no modifier,
        /// and for minus keys when SupportNegative is on. Other keys are marked handled; a listed
        /// key held with a modifier returns false with Handled reset.
        /// </summary>
        private bool isNumber(KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                    || e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right
                        || e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                {
                    e.Handled = false;
                    return false;
                }
                return true;
            }
            else
            {
                if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
                {
                    //如果支持负数，可以输入负号
                    if (SupportNegative)
                        return true;
                }
                e.Handled = true;
            }
            return false;
        }

        /// <summary>
        /// Unparseable text is replaced by the quote for BasePriceOrderType and BasePriceOrderSide
        /// before stepping, and a NaN quote stops the step.
        /// </summary>
        private void ModifyTextPirce(bool isAdd)
        {
            if (string.IsNullOrEmpty(this.Text))
                return;
            double price = 0;
            var code = CurrentCode.IsBad ? UserManger.Current.MainCode : CurrentCode;

            if (!double.TryParse(this.Text, out price))
            {
                QuoteManager.Instance.GetOrderQuote(code.InstrumentId, this.BasePriceOrderType, this.BasePriceOrderSide, out price);
            }
            if (double.IsNaN(price)) 
                return;
            var offset = GetOffset();
            double result = 0;
            // Decimal arithmetic tests whether the price sits on a tick without binary rounding
            // error. Off-tick prices snap to the next tick in the click direction: price 100.3
            // with tick 0.5 gives ceiling(200.6) × 0.5 = 100.5 up and 100.0 down.
            if ((decimal)price % (decimal)offset != 0)
            {
                result = (isAdd ? Math.Ceiling(price / offset) : Math.Floor(price / offset)) * Math.Abs(offset);

            }
            else
            {
                // On-tick prices move one signed tick; price 0 with tick 0.5 going down gives
                // -0.5, which becomes 0 unless negatives are allowed.
                offset = offset * (isAdd ? 1 : -1);
                result = ((price + offset) < 0 && !this.SupportNegative) ? 0 : (price + offset);
            }
            
            // The result is formatted with the decimal count GetDecimalNumber reports for the
            // tick, then selected so the next keystroke replaces it.
            int tick = offset.GetDecimalNumber();
            this.Text = result.ToString($"f{tick}");
            this.SelectAll();
        }

        /// <summary>
        /// Does nothing while the mouse is over the box, so clicking the box or moving from the tip
        /// back to it keeps the popup open.
        /// </summary>
        private void ClosePricePopup()
        {
            if (layoutPopup.IsOpen)
            {
                if (IsMouseOver)
                    return;
                layoutPopup.IsOpen = false;
            }
        }

        private void ClosePricePopupDirectly()
        {
            if (layoutPopup.IsOpen)
                layoutPopup.IsOpen = false;
        }

        /// <summary>
        /// Returns the PriceStep of the effective code's variety from QuerySupport.VarietyInfos, or
        /// 1 when that variety is not listed.
        /// </summary>
        private double GetOffset()
        {
            double offset = 1;
            string code = (CurrentCode.IsBad ? UserManger.Current.MainCode : CurrentCode).GetVarietyCode();
            if (QuerySupport.VarietyInfos.ContainsKey(code))
            {
                offset = QuerySupport.VarietyInfos[code].PriceStep;
            }
            return offset;
        }

        /// <summary>
        /// A minus is allowed only when negatives are on, the caret is at the start, and the text
        /// has no minus or is wholly selected. For example, "5" with the caret at 0 accepts it, but
        /// "-5" does not unless all of it is selected.
        /// </summary>
        private bool CheckNegative(string newValue)
        {
            if (!SupportNegative || newValue != "-" || SelectionStart > 0)
                return false;
            if (!string.IsNullOrEmpty(this.Text) && this.Text.Contains("-") && SelectionLength != this.Text.Length)
                return false;
            return true;
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only detaches the tip from the global product-class event; host-window handlers are
        /// removed by Unloaded instead.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_priceSelect != null)
                _priceSelect.Release();
        }
    }
}
