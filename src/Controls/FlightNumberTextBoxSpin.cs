/*
 * A WPF spin text box for whole-number lot entry, bounded by MinValue and MaxValue.
 * PreviewTextInput filters keystrokes, and every text change then passes through
 * OnTextBoxTextChanged. That handler restores an out-of-range number, raises ValueChanged and
 * refreshes the up/down buttons. A mouse-up on the box opens a popup holding a NumberSelectTip,
 * whose picked preset is written back through Text so it passes the same range check. The popup
 * closes when focus is lost, when the pointer leaves the tip, or on a host window mouse-down or
 * deactivation; the host window handlers are attached on Loaded and removed on Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Privotec.CompositeControl;
using Flight.FutureTrader.Controls;
using Hevo.Sdk;
using Flight.API;
using Hevo.Interface;
using System.Threading.Tasks;
using Ths.Sdk;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// 值范围[minValue,maxValue]
    /// </summary>
    public class FlightNumberTextBoxSpin : FlightTextBoxWithUpDown
    {

        /// <summary>
        /// Base for percentage presets when no max-lots callback was supplied.
        /// </summary>
        public int MaxLots;

        /// <summary>
        /// Last value seen by the text-changed handler, used to roll back an out-of-range entry.
        /// </summary>
        private int _lastValue = 0;
        /// <summary>
        /// Caret position saved before each text input so a rejected keystroke can put the caret
        /// back.
        /// </summary>
        private int _oldSelectionStart = 0;


        /// <summary>
        /// When set, it replaces MaxLots as the base for percentage presets and is awaited each
        /// time one is picked.
        /// </summary>
        private Func<Task<int>> _getMaxLotsCallBack;

        /// <summary>
        /// Kept so Unloaded removes its handlers from the same window that Loaded subscribed to.
        /// </summary>
        private Window _hostWindow;

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Both bounds share OnMaxMinValueChanged, and the constructor overwrites their 0 defaults.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = 
            DependencyProperty.Register("MaxValue", typeof(int), typeof(FlightNumberTextBoxSpin), new PropertyMetadata(0, OnMaxMinValueChanged));

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(int), typeof(FlightNumberTextBoxSpin), new PropertyMetadata(0, OnMaxMinValueChanged));

        private static void OnMaxMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FlightNumberTextBoxSpin spin = d as FlightNumberTextBoxSpin;
            // With MinValue 1 and MaxValue 100, the tooltip ends in "1-100".
            spin.ToolTip = string.Format("设置范围:{0}-{1}", spin.MinValue, spin.MaxValue);
        }

        public bool IsShowPopup
        {
            get { return (bool)GetValue(IsShowPopupProperty); }
            set { SetValue(IsShowPopupProperty, value); }
        }

        /// <summary>
        /// When false, OnLayoutOpened closes the popup as soon as it opens.
        /// </summary>
        public static readonly DependencyProperty IsShowPopupProperty =
            DependencyProperty.Register("IsShowPopup", typeof(bool), typeof(FlightNumberTextBoxSpin), new PropertyMetadata(true));

        public bool OnlyShowNumPopup
        {
            get { return (bool)GetValue(OnlyShowNumPopupProperty); }
            set 
            { 
                SetValue(OnlyShowNumPopupProperty, value); 
                // Only this setter passes the value on to the tip; a SetValue call such as a
                // binding updates the property without reaching numberSelect.
                this.numberSelect.OnlyShowNumPopup = value; 
            }
        }

        public static readonly DependencyProperty OnlyShowNumPopupProperty =
            DependencyProperty.Register("OnlyShowNumPopup", typeof(bool), typeof(FlightNumberTextBoxSpin), new PropertyMetadata(false));

        /// <summary>
        /// Raised with the accepted value, or with MinValue when Nullable is false and the text is
        /// not a number.
        /// </summary>
        public event Action<int> ValueChanged;

        /// <summary>
        /// Default range is 0 to 999999.
        /// </summary>
        public FlightNumberTextBoxSpin() : this(999999, 0)
        {

        }

        public FlightNumberTextBoxSpin(Func<Task<int>> GetMaxLotsCallBack = null) : this(999999, 0)
        {
            // Stored after the chained constructor has already set the range and bound the events.
            _getMaxLotsCallBack = GetMaxLotsCallBack;
        }

        private Code_F _code = Code_F._badValue;
        public Code_F CurrentCode 
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
                // Forwarded so the tip's presets follow the current code.
                this.numberSelect.CurrentCode = value;
            }
        }

        /// <summary>
        /// 是否可以以空字符串换值，true:是 false:否
        /// 非空时，替换为minvalue
        /// </summary>
        public bool Nullable { get; set; } = true;

        
        #region 初始化

        /// <summary>
        /// StaysOpen is true, so the popup closes only when this class sets IsOpen to false; its
        /// child and placement are set on Loaded.
        /// </summary>
        private Popup layoutPopup = new Popup() { AllowsTransparency = true, StaysOpen = true };
        private NumberSelectTip numberSelect = new NumberSelectTip();

        public FlightNumberTextBoxSpin(int max, int min)
        {
            var textBoxStyle = Application.Current.Resources["TextBoxStyleWithUpDown"] as Style;
            this.Resources.Add(typeof(TextBox), textBoxStyle);
            this.MaxValue = max;
            this.MinValue = min;
            this.SetResourceReference(TextBox.StyleProperty, typeof(TextBox));
            // With the input method disabled, text arrives as plain keystrokes that
            // PreviewTextInput can filter.
            InputMethod.SetIsInputMethodEnabled(this, false);
            this.VerticalContentAlignment = VerticalAlignment.Center;

            BindEvents();
        }

        private void BindEvents()
        {
            this.Loaded += FlightNumberTextBoxSpin_Loaded;
            this.Unloaded += FlightNumberTextBoxSpin_UnLoaded;

            layoutPopup.Opened += OnLayoutOpened;
            numberSelect.NumberChanged += NumberSelectedChanged;

            // Adds this handler to the base delegate without dropping any handler already there.
            base.PreviewKeyDownAction = base.PreviewKeyDownAction + NumPreviewKeyDownHandler;
            base.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableIntValidateRule("手数"));
            this.LostFocus += (sender, e) => { ClosePopup(); };
            this.PreviewMouseUp += OnTextBoxPreviewMouseUp;
            this.PreviewTextInput += (sender, e) => 
            {
                _oldSelectionStart = base.SelectionStart;

                // A keystroke passes only if it is all digits or an allowed leading minus; any
                // other text is swallowed before it reaches Text.
                if (!isNumberic(e.Text) && !CheckNegative(e.Text))
                {
                    e.Handled = true;
                }
            };
            this.TextChanged += OnTextBoxTextChanged;
            // The event argument is a bool: true steps up, false steps down.
            base.UpDownClick += (sender, e) => { InOrDecreaseValue(e); };
            numberSelect.MouseLeave += (sender, e) => { ClosePopup(); };
        }

        /// <summary>
        /// Acts only on keys not yet handled. In Stock mode, when the app is not embedded, the
        /// OpenQimingWindow hotkey sends its action and toggles TradeMainWindow, closing the popup
        /// when the window is hidden.
        /// </summary>
        public void NumPreviewKeyDownHandler(HotkeyEnum hotkeyEnum, object obj, KeyEventArgs e)
        {
            if (e.Handled == false)
            {
                if (hotkeyEnum == HotkeyEnum.OpenQimingWindow)
                {
                    if (AppManager.GetInstance().Embed == false && ApiController.Instance.productType == ProductType.Stock)
                    {
                        HotKeyManager.SendAction(hotkeyEnum);
                        e.Handled = true;
                        if (AppManager.GetInstance().TradeMainWindow.IsVisible)
                        {
                            AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Hidden;
                            layoutPopup.IsOpen = false;
                        }
                        else
                        {
                            AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Visible;
                        }   
                    }
                }
                else if(e.Key == Key.Space)
                {
                    //禁止输入空格
                    e.Handled = true;
                }
            }
        }
        #endregion


        #region 事件

        private void OnLayoutOpened(object sender, EventArgs e)
        {
            // Centres the tip under the box: a 200-wide tip under a 100-wide box gives an offset
            // of -50.
            this.layoutPopup.HorizontalOffset = -(numberSelect.ActualWidth - this.ActualWidth) / 2;
            if (!IsShowPopup)
            {
                ClosePopupDirectly();
            }
        }

        private void FlightNumberTextBoxSpin_Loaded(object sender, RoutedEventArgs e)
        {
           
            this.layoutPopup.Child = this.numberSelect;
            this.layoutPopup.PlacementTarget = this;
            this.layoutPopup.Placement = PlacementMode.Bottom;

            var window = Window.GetWindow(this);
            _hostWindow = window;
            if (window != null)
            {
                // A mouse-down anywhere in the window closes the popup, but ClosePopup keeps it
                // open when the press is on this box.
                window.PreviewMouseDown += OnHostWindowPreviewMouseDown;
                window.Deactivated += OnHostWindowDeactivated;
            }

        }

        private void FlightNumberTextBoxSpin_UnLoaded(object sender, RoutedEventArgs e)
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
        /// A preset such as "25%" becomes a share of the maximum, truncated: 25% of 7 is 1.75,
        /// which gives 1. An unreadable ratio gives 0. A plain number is parsed directly, and an
        /// unparsable one yields 0 because TryParse overwrites its out value.
        /// </summary>
        private async void NumberSelectedChanged(string number)
        {
            int lot = 0;
            if (number.EndsWith("%"))
            {
                number = number.Replace("%", "");
                double ratio = 0;
                double.TryParse(number, out ratio);
                int max = MaxLots;
                if(_getMaxLotsCallBack != null)
                {
                    // The await resumes on the UI thread, so Text is still set on it afterwards.
                    max = await _getMaxLotsCallBack.Invoke();
                }
                lot = (int)(max * ratio / 100);
            }
            else
            {
                int lots = MinValue;
                int.TryParse(number, out lots);
                lot = lots;
            }


            // This assignment goes through OnTextBoxTextChanged, so a preset outside [MinValue,
            // MaxValue] is turned back into the previous value, or MinValue when that is out of
            // range.
            this.Text = lot.ToString();
            ClosePopup();
        }

        private void OnHostWindowPreviewMouseDown(object sender, RoutedEventArgs args)
        {
            ClosePopup();
        }
       
        private void OnHostWindowDeactivated(object sender, EventArgs e)
        {
            ClosePopup();
        }

        /// <summary>
        /// Any mouse-up on the box opens the popup, and OnLayoutOpened then positions or closes it.
        /// </summary>
        private void OnTextBoxPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.layoutPopup.IsOpen = true;
        }

        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            int value = 1;
            if (int.TryParse(Text, out value))
            {
                // With range 1-100 and a last value of 20, typing to 200 restores 20.
                if (value > this.MaxValue || value < this.MinValue)
                {
                    // An out-of-range number is rejected by restoring the last accepted value, or
                    // MinValue when that value is itself out of range.
                    // Setting Text re-enters this handler with that valid value, and the caret
                    // goes back to where PreviewTextInput recorded it before the keystroke.
                    value = (_lastValue > this.MaxValue || _lastValue < this.MinValue) ? this.MinValue : _lastValue;
                    this.Text = value.ToString();
                    this.SelectionStart = _oldSelectionStart;
                }

                // After a rollback, the nested handler call has already raised the restored value,
                // so listeners see it twice.
                ValueChanged?.Invoke(value);
            }
            else
            {
                // With Nullable false, empty or unparsable text becomes MinValue, selected so the
                // next keystroke replaces it.
                if (!Nullable)
                {
                    value = MinValue;
                    this.Text = MinValue.ToString();
                    this.SelectAll();
                    ValueChanged?.Invoke(value);
                }
            }

            this.UpdateUpOrDownIsEnable();

            // When Nullable is true and the text is empty, TryParse has left value at 0, so 0
            // becomes the rollback value.
            _lastValue = value;
        }

        #endregion

        #region 函数

        /// <summary>
        /// Leaves the popup open while the pointer is over the text box, so clicks on the box do
        /// not close it.
        /// </summary>
        private void ClosePopup()
        {
            if (this.layoutPopup.IsOpen)
            {
                if (this.IsMouseOver)
                {
                    return;
                }
                else
                {
                    this.layoutPopup.IsOpen = false;
                }

            }
        }


        /// <summary>
        /// Closes whatever the pointer position, used when IsShowPopup is false.
        /// </summary>
        private void ClosePopupDirectly()
        {
            if (this.layoutPopup.IsOpen)
            {
                this.layoutPopup.IsOpen = false;
            }
        }


        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not only ASCII ones.
        /// </summary>
        private bool isNumberic(string _str)
        {
            if (string.IsNullOrEmpty(_str))
            {
                return false;
            }

            var str = _str;
            for (int i = 0; i < str.Length; i++)
            {
                if (!char.IsDigit(str[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private void InOrDecreaseValue(bool isAdd = true)
        {

            // On empty text, up gives MinValue+1, or "1" when MinValue is negative; down does
            // nothing.
            if (string.IsNullOrEmpty(Text))
            {
                if (isAdd)
                    Text = MinValue < 0 ? "1" : (MinValue + 1).ToString();
                return;
            }

            int value = 0;
            if (int.TryParse(Text, out value))
            {
                if (isAdd)
                {
                    // Clamping before the step keeps the result in range: with MaxValue 100 and
                    // text 100, value becomes 99 and the text stays 100.
                    if (value + 1 > MaxValue)
                    {
                        value = MaxValue - 1;
                    }
                    Text = (value + 1).ToString();
                }
                else
                {
                    if (value - 1 < MinValue)
                    {
                        value = MinValue + 1;
                    }

                    Text = (value - 1).ToString();
                }

                // Selecting the result lets the next keystroke replace it.
                this.SelectAll();
            }


        }

        /// <summary>
        /// Text that is not a number leaves both flags as they were. Because of the early return,
        /// only the down button is disabled when MinValue equals MaxValue.
        /// </summary>
        private void UpdateUpOrDownIsEnable()
        {
            int value = 0;
            if(!int.TryParse(Text,out value))
            {
                return;
            }

            this.IsEnableDown = true;
            this.IsEnableUp = true;
            if(value == MinValue)
            {
                this.IsEnableDown = false;
                return;
            }
            if(value == MaxValue)
            {
                this.IsEnableUp = false;
                return;
            }
        }

        private bool CheckNegative(string newValue)
        {
            // A minus is allowed only when negatives are in range, it is the typed text, and the
            // caret is at the start: with MinValue -10, text "5" and the caret at 0, typing gives
            // "-5".
            if(MinValue >= 0 || newValue != "-" || SelectionStart > 0)
            {
                return false;
            }

            // A second minus is refused unless the whole text is selected and will be replaced.
            if (!string.IsNullOrEmpty(Text) && Text.Contains("-") && SelectionLength != Text.Length)
            {
                return false;
            }

           
            return true;

        }

        #endregion

    }
}
