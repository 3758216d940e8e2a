/*
 * A WPF spin text box for prices that accepts only digits and points, keeps values between a
 * minimum and a maximum, and caps decimal places at those of the price step. GetOffset supplies
 * the step, so the constructor's callback, PriceStep or the variety lookup sets both the spin
 * increment and the allowed precision. TextChanged rolls a bad edit back to the last accepted
 * value and restores the caret position that PreviewTextInput saved just before the keystroke. The
 * up and down buttons snap onto the step grid or move along it. A bool-negating converter sits
 * alongside.
 */
using Flight.Base;
using Flight.Sdk;
using Hevo.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Globalization;

namespace Flight.FutureTrader.Controls
{
    public class FlightDoubleOnlyTextBoxSpin : FlightTextBoxWithUpDown
    {
        private double _minValue;
        private double _maxValue;
        /// <summary>
        /// Last value seen by TextChanged; edits that go over the maximum or past the decimal cap
        /// are rolled back to it.
        /// </summary>
        private double _lastValue;
        /// <summary>
        /// Caret position captured in PreviewTextInput before a keystroke, restored when
        /// TextChanged rolls that keystroke back.
        /// </summary>
        private int _oldSelectionStart;
        private string _variety = "";

        /// <summary>
        /// When false, TextChanged skips the minimum and maximum clamps; the decimal-place cap
        /// still applies.
        /// </summary>
        public bool IsLimit { get; set; } = true;

        /// <summary>
        /// Write-only; replaces the variety code that GetOffset looks up when there is no callback
        /// and no positive PriceStep.
        /// </summary>
        public string VarietyCode
        {
            set { _variety = value; }
        }

        public double PriceStep { get; set; }

        /// <summary>
        /// Whether a negative value may be entered; the box's input takes only digits and the
        /// point, so no minus sign can be typed either way.
        /// </summary>
        public bool SupportNegative { get; set; }

        /// <summary>
        /// Raised from TextChanged with each parsed value after clamping or rollback; not raised
        /// while the text fails to parse.
        /// </summary>
        public event Action<double> ValueChanged;

        public FlightDoubleOnlyTextBoxSpin() : this(null, 0, 999999999999.999, null)
        {  
        }

        /// <summary>	
        ///		构造函数。	
        /// </summary>	
        /// <param name="symbol">合约代码</param>	
        /// <param name="low">取值下界</param>	
        /// <param name="high">取值上界</param>	
        /// <param name="offsetCallBack">公共委托</param>	
        public FlightDoubleOnlyTextBoxSpin(string symbol = null,double low = 0, double high = 999999999999.999, Func<double> offsetCallBack = null)
        {
            // Adds the themed style as this control's implicit TextBox style, then binds Style to
            // that key through a resource reference.
            var resource = Theme.CurrentResources["TextBoxStyleWithUpDown"] as Style;
            this.Resources.Add(typeof(TextBox), resource);
            this.SetResourceReference(StyleProperty, typeof(TextBox));

            if (!string.IsNullOrEmpty(symbol))
            {
                Code_F code_F = new Code_F(symbol);
                _variety = code_F.GetVarietyCode();
            }
            _minValue = low;
            _maxValue = high;
            MaxLength = 15;
            
            _offsetCallBack = offsetCallBack;

            InputMethod.SetIsInputMethodEnabled(this, false);
            IsUndoEnabled = false;
            BindEvents();
        }

        void BindEvents()
        {
            TextChanged += OnTextBoxTextChanged;
            LostFocus += OnTextBoxLostFocus;
            PreviewTextInput += OnTextBoxPreviewTextInput;
            // The flag from the spin buttons picks the direction of the step.
            UpDownClick += (sender,e) => {
                ModifyTextPrice(e);
            };
        }

        /// <summary>
        /// Assigning Text inside this handler raises TextChanged again, so each correction is
        /// checked again with the new text. Below the minimum the text jumps to the minimum. Above
        /// the maximum or past the decimal cap it rolls back: with a 0.01 step, a pasted 1.234
        /// restores the previous value.
        /// </summary>
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            double value;
            if (double.TryParse(Text, out value))
            {
                if (value < _minValue && IsLimit)
                {
                    value = _minValue;
                    Text = _minValue.ToString();
                    this.SelectAll();
                }
                if (value > _maxValue && IsLimit)
                {
                    value = _lastValue;
                    Text = _lastValue.ToString();
                    this.SelectionStart=_oldSelectionStart;
                }
                int currentCount = Text.ToDouble(0).GetDecimalNumber();
                int maxDigital = GetMaxDigitalNumer();
                if (currentCount > maxDigital)
                {
                    value = _lastValue;
                    Text = _lastValue.ToString();
                    this.SelectionStart = _oldSelectionStart;
                }
                if (ValueChanged!=null)
                    ValueChanged(value);
     
            }
            // When parsing fails, TryParse leaves value at 0, so 0 becomes the next rollback
            // target.
            UpdateUpOrDownIsEnable();
            _lastValue = value; 
            
        }

        private void OnTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsNumberic(e.Text))
                e.Handled = true;

            // Saved even for rejected input, so a rollback in TextChanged can put the caret back.
            _oldSelectionStart = this.SelectionStart;

            int index = Text.IndexOf('.');
            // Only typing to the right of an existing point counts against the decimal cap.
            bool isAfterPoint = index != -1 && SelectionStart > index;

            int currentCount = Text.ToDouble(0).GetDecimalNumber();
            int maxDigital = GetMaxDigitalNumer();

            // Refuses another decimal digit once the cap is reached, unless the selection is at
            // least as long as the typed text and so replaces digits. With step 0.1, text 2.5 and
            // the caret at the end, typing 7 is refused.
            if (currentCount >= maxDigital && isAfterPoint
                && SelectionLength < e.Text.Length)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pads to the step's decimal places on leaving the box, so step 0.01 turns 5 into 5.00;
        /// values with more places are left as they are.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            double value;
            if (double.TryParse(Text, out value))
            {
                int decimalCount = GetOffset().GetDecimalNumber();
                if (value.GetDecimalNumber() < decimalCount)
                {
                    Text = value.ToString(string.Format("f{0}", decimalCount));
                }
            }
        }

        /// <summary>
        /// Allowed decimal places: those of the step, or 2 when GetDecimalNumber reports none for
        /// it, as for a step of 1 or 5.
        /// </summary>
        private int GetMaxDigitalNumer()
        {
            int count = GetOffset().GetDecimalNumber();

            if (count != 0)
            {
                return count;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// True only for non-empty text made entirely of digits and points; several points still
        /// pass here, and double.TryParse rejects them later.
        /// </summary>
        public bool IsNumberic(string _str)

        {

            if (string.IsNullOrEmpty(_str))

                return false;



            string c;

            for (int i = 0; i < _str.Length; i++)

            {

                c = _str.Substring(i, 1);

                if (!char.IsDigit(Convert.ToChar(c)) && c != ".")

                    return false;

            }

            return true;

        }

        /// <summary>
        /// Off-grid values snap to the next step multiple in the chosen direction, and on-grid
        /// values move one step but never below 0. With step 0.2, 1.3 up gives ceil(6.5)=7, times
        /// 0.2 is 1.4, and down gives 6 times 0.2, which is 1.2. 1.4 down gives 1.2, and 0 down
        /// stays 0. The new text then passes through TextChanged, which applies the bounds.
        /// </summary>
        private void ModifyTextPrice(bool isAdd)
        {
            double old_value;
            if (!double.TryParse(Text, out old_value))
                return;

            double offset = GetOffset();
            double value = 0;

            // The remainder is taken in decimal because in double 0.3 % 0.1 is not 0, which would
            // treat an on-grid value as off-grid.
            if ((decimal)old_value % (decimal)offset != 0)
            {
                value = (isAdd ? Math.Ceiling(old_value / offset) : Math.Floor(old_value / offset)) * Math.Abs(offset);
            }
            else
            {
                offset *= isAdd ? 1 : -1;
                value = (old_value + offset) < 0 ? 0 : (old_value + offset);
            }

            // Rounds the display to the step's decimal places, which hides rounding error left by
            // the double arithmetic.
            int decimalCount = offset.GetDecimalNumber();
            Text = value.ToString(string.Format("f{0}", decimalCount));
            SelectAll();
        }

        /// <summary>
        /// Disables down at exactly the minimum and up at exactly the maximum; text that does not
        /// parse leaves both flags as they were.
        /// </summary>
        private void UpdateUpOrDownIsEnable()
        {
            double value;
            if (!double.TryParse(Text, out value))
                return;

            IsEnableDown = true;
            IsEnableUp = true;

            if(value == _minValue)
            {
                IsEnableDown = false;
                return;
            }

            if (value == _maxValue)
            {
                IsEnableUp = false;
            }
        }

        private Func<double> _offsetCallBack;

        /// <summary>
        /// Picks the step in this order: the callback's result, a positive PriceStep, the variety's
        /// PriceStep from QuerySupport.VarietyInfos, and 0.01 when none of these applies.
        /// </summary>
        private double GetOffset()
        {
            double offset = 0.01;

            if (_offsetCallBack != null)
            {
                offset = _offsetCallBack();
            }
            else if (PriceStep > 0)
            {
                offset = PriceStep;
            }
            else
            {
                if (QuerySupport.VarietyInfos.ContainsKey(_variety))
                {
                    offset = QuerySupport.VarietyInfos[_variety].PriceStep;
                }
            }

            return offset;
        }

    }

    /// <summary>
    /// 布尔值取反
    /// </summary>
    public class ReverseBoolConverter : IValueConverter
    {
        /// <summary>
        /// A non-bool input returns UnsetValue, so the binding falls back to its FallbackValue or
        /// to the property's default.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Negates again, so a two-way binding writes back the source's original sense.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
