/*
 * Runs a stop-loss and take-profit input panel for a futures order. Each side has five linked
 * inputs: tick count, price difference, trigger price, expected amount and expected rate, and
 * editing any one recomputes the others. ConvertToPoint turns an edit into a whole tick count,
 * then UpdateStopLossInput or UpdateStopProfitInput derives the rest from the variety's price
 * step, trade unit and bid unit, the open price and side, and a margin fetched asynchronously. The
 * shared _isInChanging flag keeps programmatic writes from feeding back into the change handlers.
 * Checkboxes turn the input groups on and off, and GetStopArguments returns the chosen tick
 * counts, trailing amount and stop order type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Flight.FutureTrader.Controls;
using Flight.Base;
using Privotec.CompositeControl;
using Jalsavan.Sdk;
using Privotec.Util;
using Flight.Sdk;
using Privotec.Sdk;
using Privotec.CompositeControl.Trade;
using Flight.TradeCenter;
using Privotec.UI;
using Privotec.UI.Controls;

namespace Flight.FutureTrader.CustomControls
{
    /// <summary>
    /// StopLossProfitControl
    /// </summary>
    public class StopLossProfitControl
    {
        #region Constructor

        /// <summary>
        /// Sets up the panel for one instrument and account. The code must be assigned before
        /// InitControl, because the spin boxes are created with CurrentCode.InstrumentId; this
        /// assignment replaces the default from the field initializer.
        /// </summary>
        public StopLossProfitControl(Code_F code, BrokerAccount account)
        {
            Account = account;
            _currentCode = code;
            InitControl();
            // Controls must exist before handlers are attached. InitData runs last, so the
            // handlers and rules are in place when the first values are written.
            BindEvents();
            InitData();
        }

        #endregion Constructor

        #region Field

        /// <summary>
        /// Re-entrancy guard shared by both sides. It is true only while UpdateStopLossInput or
        /// UpdateStopProfitInput writes derived values, and every change handler returns early
        /// while it is set.
        /// </summary>
        private bool _isInChanging = false;
        /// <summary>
        /// Lot count used by the margin request and by the offset callbacks. Changing it does not
        /// recompute any field.
        /// </summary>
        private int _volume = 1;
        /// <summary>
        /// Backing value for OpenPrice. Trigger prices are this value plus or minus the price
        /// difference, depending on side.
        /// </summary>
        private double _openPrice;
        /// <summary>
        /// Margin from the most recent GetMargin call. ExpectedRateGetOffsetCallBack is
        /// synchronous, so it reads this cached value instead of requesting a new one.
        /// </summary>
        private double _currentMargin;

        #endregion Field

        #region Visual
        //止盈止损跳数的改变和价差、价格、预期盈亏的联动

        public CheckBox CheckLoss;
        public CheckBox CheckProfit;
        public CheckBox CheckDynamicTrack;
        /// <summary>
        /// Tick-count inputs. They are the common unit that every other field is converted to and
        /// from.
        /// </summary>
        public FlightNumberTextBoxSpin NumberStopLossPoint;
        public FlightNumberTextBoxSpin NumberStopProfitPoint;
        /// <summary>
        /// Price-difference, trigger-price, expected-amount and expected-rate inputs for each side,
        /// followed by the trailing amount box.
        /// </summary>
        public FlightDoubleOnlyTextBoxSpin DoubleStopLossPriceDiff;
        public FlightDoubleOnlyTextBoxSpin DoubleStopProfitPriceDiff;
        public FlightDoubleOnlyTextBoxSpin DoubleStopLossPrice;
        public FlightDoubleOnlyTextBoxSpin DoubleStopProfitPrice;
        public FlightDoubleOnlyTextBoxSpin DoubleStopLossExpected;
        public FlightDoubleOnlyTextBoxSpin DoubleStopProfitExpected;
        public FlightDoubleOnlyTextBoxSpin DoubleStopLossExpectedRate;
        public FlightDoubleOnlyTextBoxSpin DoubleStopProfitExpectedRate;
        public FlightDoubleOnlyTextBoxSpin DoubleTrackUnit;
        /// <summary>
        /// Row holding the clock icon, label and validity-period button. It is public so a host
        /// layout can place it.
        /// </summary>
        public DockPanel DpValid;

        /// <summary>
        /// Shows the current validity period. Clicking it opens validMenu beneath it.
        /// </summary>
        private Button customBtnValid;
        private ContextMenu validMenu;
        /// <summary>
        /// Popup used by ShowAdjustedTip when leaving a field rewrote its value to a tick-aligned
        /// one.
        /// </summary>
        private TipBox _tipBox;

        /// <summary>
        /// Creates every control with shared styling. The loss and profit boxes start checked;
        /// BindEvents later sets them to false after subscribing, so their Unchecked handlers run
        /// and disable the input groups.
        /// </summary>
        private void InitControl()
        {
            CheckLoss = GetCheckBoxWithStyle();
            CheckLoss.HorizontalAlignment = HorizontalAlignment.Left;
            CheckLoss.Content = "止损";
            CheckLoss.IsChecked = true;

            CheckProfit = GetCheckBoxWithStyle();
            CheckProfit.Content = "止盈";
            CheckProfit.IsChecked = true;

            CheckDynamicTrack = GetCheckBoxWithStyle();
            CheckDynamicTrack.Content = "动态追踪，价格回撤幅度";
            CheckDynamicTrack.SetResourceReference(Control.FontSizeProperty, FontKeys.Smaller);
            CheckDynamicTrack.HorizontalAlignment = HorizontalAlignment.Left;

            NumberStopLossPoint = GetFlightNumberTextBoxSpinWithStyle();
            NumberStopProfitPoint = GetFlightNumberTextBoxSpinWithStyle();

            DoubleStopLossPriceDiff = GetDoubleOnlyTextBoxSpinWithStyle(CurrentCode.InstrumentId);
            DoubleStopProfitPriceDiff = GetDoubleOnlyTextBoxSpinWithStyle(CurrentCode.InstrumentId);
            DoubleStopLossPrice = GetDoubleOnlyTextBoxSpinWithStyle(CurrentCode.InstrumentId);
            DoubleStopProfitPrice = GetDoubleOnlyTextBoxSpinWithStyle(CurrentCode.InstrumentId);
            // The expected-amount spins get a callback that returns the money value of one tick
            // across Volume lots. The rate spins get no instrument id and a callback based on the
            // cached margin.
            DoubleStopLossExpected = GetDoubleOnlyTextBoxSpinWithStyle(CurrentCode.InstrumentId, ExpectedGetOffsetCallback);
            DoubleStopProfitExpected = GetDoubleOnlyTextBoxSpinWithStyle(CurrentCode.InstrumentId, ExpectedGetOffsetCallback);
            DoubleStopLossExpectedRate = GetDoubleOnlyTextBoxSpinWithStyle(null, ExpectedRateGetOffsetCallBack);
            DoubleStopProfitExpectedRate = GetDoubleOnlyTextBoxSpinWithStyle(null, ExpectedRateGetOffsetCallBack);
            DoubleTrackUnit = GetDoubleOnlyTextBoxSpinWithStyle(CurrentCode.InstrumentId);
            // The trailing amount starts disabled. SetStopLossIsEnable enables it only when both
            // stop loss and dynamic tracking are checked.
            DoubleTrackUnit.IsEnabled = false;

            var iconValidTime = new PrivotecIconConst("DrawingGroup.Clock") { Width = 14, Margin = new Thickness(0, 0, 7, 0) };
            var tbValidTime = new TextBlock()
            {
                Text = "止盈止损有效期：",
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The validity label comes from settings, falling back to
            // CondiOrderData.GetValidDay(1) when nothing is stored. UpdateValid repeats this read.
            var strValidTime = SettingManager.Instance.GetValue(ConfigureKeys.StopValidCount, CondiOrderData.GetValidDay(1));
            customBtnValid = new Button()
             {
                 Content = strValidTime,
                 IsTabStop = false
             };
            var style = Application.Current.Resources["CustomComboBox"] as Style;
            // Registers the shared combo-box style as the implicit Button style inside this
            // button's own resources, so only this button takes it.
            customBtnValid.Resources.Add(typeof(Button), style);

            DpValid = new DockPanel() { 
                LastChildFill = false,
                VerticalAlignment = VerticalAlignment.Center 
            };
            DpValid.AddChildFLight(iconValidTime, Dock.Left);
            DpValid.AddChildFLight(tbValidTime, Dock.Left);
            DpValid.AddChildFLight(customBtnValid, Dock.Left);
            DpValid.SetResourceReference(Control.FontSizeProperty, FontKeys.Smaller);

            TextBlock tipText = new TextBlock();
            UIElement popupContorl = PopUpTipslHelper.GetTipPopupChild(tipText, 124, 20);
            // The tip box shows its message through tipText inside the popup child, with
            // TimerInterval set to 3000.
            _tipBox = new TipBox(null, popupContorl, tipText);
            _tipBox.TimerInterval = 3000;
        }

        public BrokerAccount Account { get; set; }

        /// <summary>
        /// Default only; the constructor overwrites it with its code argument.
        /// </summary>
        private Code_F _currentCode = UserManger.Current.MainCode;
        /// <summary>
        /// A different code pushes its variety code to the instrument-bound spins, then reloads
        /// tick counts and derived values for the new instrument. Assigning the same instance does
        /// nothing.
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
                // The two rate spins are not updated here; they were created without an instrument
                // id.
                DoubleStopLossPriceDiff.VarietyCode = _currentCode.GetVarietyCode();
                DoubleStopLossPrice.VarietyCode = _currentCode.GetVarietyCode();
                DoubleStopProfitPriceDiff.VarietyCode = _currentCode.GetVarietyCode();
                DoubleStopProfitPrice.VarietyCode = _currentCode.GetVarietyCode();
                DoubleStopLossExpected.VarietyCode = _currentCode.GetVarietyCode();
                DoubleStopProfitExpected.VarietyCode = _currentCode.GetVarietyCode();
                DoubleTrackUnit.VarietyCode = _currentCode.GetVarietyCode();
                UpdateStopInputValue();
            }
        }

        /// <summary>
        /// Every assignment, even of an unchanged value, refreshes the trigger prices and rates
        /// from the current tick counts.
        /// </summary>
        public double OpenPrice
        {
            get { return _openPrice; }
            set
            {
                _openPrice = value;
                UpdateStopInputWhenOpenPriceChanged();
            }
        }

        public OrderSide OpenOrderSide { get; set; }

        /// <summary>
        /// Stored only. The new value takes effect at the next margin request or offset callback.
        /// </summary>
        public int Volume
        {
            get { return _volume; }
            set
            {
                if (_volume == value) 
                {
                    return;
                }
                _volume = value;
            }
        }
        #endregion Visual

        #region Init

        /// <summary>
        /// Checkboxes are kept out of the tab order and use the smaller font resource.
        /// </summary>
        CheckBox GetCheckBoxWithStyle()
        {
            var checkBox = new CheckBox()
            {
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                IsTabStop = false,
            };
            checkBox.SetResourceReference(Control.FontSizeProperty, FontKeys.Smaller);
            return checkBox;
        }

        /// <summary>
        /// Tick-count spin starting at "1", the same fallback UpdateStopInputValue uses when no
        /// count is configured.
        /// </summary>
        FlightNumberTextBoxSpin GetFlightNumberTextBoxSpinWithStyle()
        {
            var spin = new FlightNumberTextBoxSpin()
            {
                IsShowPopup = false,
                MinWidth = 70,
                Height = 24,
                VerticalAlignment = VerticalAlignment.Center,
                Text = "1"
            };
            spin.SetResourceReference(Control.FontSizeProperty, FontKeys.Small);
            return spin;
        }

        /// <summary>
        /// Double-only spin bounded to ±9.99999999999999e+11 with negative input switched off. The
        /// instrumentId and callback go straight to the spin's constructor.
        /// </summary>
        FlightDoubleOnlyTextBoxSpin GetDoubleOnlyTextBoxSpinWithStyle(string instrumentId = null, Func<double> callback = null)
        {
            var spin = new FlightDoubleOnlyTextBoxSpin(instrumentId, -9.99999999999999e+11, 9.99999999999999e+11, callback)
            {
                MinWidth = 70,
                Height = 24,
                SupportNegative = false,
            };
            spin.SetResourceReference(Control.FontSizeProperty, FontKeys.Small);
            return spin;
        }

        /// <summary>
        /// Subscribes every handler, resets the checkboxes, then attaches the validation rules.
        /// </summary>
        private void BindEvents()
        {
            CheckLoss.Checked += OnLossChecked;
            CheckLoss.Unchecked += OnLossUnChecked;
            CheckProfit.Checked += OnProfitChecked;
            CheckProfit.Unchecked += OnProfitUnChecked;
            CheckDynamicTrack.Checked += OnCbDynamicTrackChecked;
            CheckDynamicTrack.Unchecked += OnCbDynamicTrackUnChecked;
            DoubleTrackUnit.ValueChanged += OnDynamicTrackChanged;
            // These assignments follow the subscriptions. CheckLoss and CheckProfit therefore go
            // from true to false and fire OnLossUnChecked and OnProfitUnChecked, which leave both
            // input groups disabled at start. CheckDynamicTrack was never checked, so its
            // assignment raises nothing.
            CheckLoss.IsChecked = false;
            CheckProfit.IsChecked = false;
            CheckDynamicTrack.IsChecked = false;
            //	止损跳点
            NumberStopLossPoint.ValueChanged += OnLossPointChanged;

            // 止损价差
            DoubleStopLossPriceDiff.ValueChanged += OnLossPriceDiffChanged;
            DoubleStopLossPrice.ValueChanged += OnLossPriceChanged;
            DoubleStopLossExpected.ValueChanged += OnLossExpectedChanged;
            DoubleStopLossExpectedRate.ValueChanged += OnLossExpectedRateChanged;
            // Leaving any loss field except the tick box snaps that field to the tick grid through
            // OnLossLostFocus.
            DoubleStopLossPriceDiff.LostFocus += OnLossLostFocus;
            DoubleStopLossPrice.LostFocus += OnLossLostFocus;
            DoubleStopLossExpected.LostFocus += OnLossLostFocus;
            DoubleStopLossExpectedRate.LostFocus += OnLossLostFocus;

            // 止盈跳点

            NumberStopProfitPoint.ValueChanged += OnProfitPointChanged;
            DoubleStopProfitPriceDiff.ValueChanged += OnProfitPriceDiffChanged;
            DoubleStopProfitPrice.ValueChanged += OnProfitPriceChanged;
            DoubleStopProfitExpected.ValueChanged += OnProfitExpectedChanged;
            DoubleStopProfitExpectedRate.ValueChanged += OnProfitExpectedRateChanged;
            DoubleStopProfitPriceDiff.LostFocus += OnProfitLostFocus;
            DoubleStopProfitPrice.LostFocus += OnProfitLostFocus;
            DoubleStopProfitExpected.LostFocus += OnProfitLostFocus;
            DoubleStopProfitExpectedRate.LostFocus += OnProfitLostFocus;

            //验证规则
            NumberStopLossPoint.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableIntValidateRule("跳点"));
            // Tick counts must be non-empty integers. Price difference, expected amount and
            // expected rate must be numeric and non-zero, through GetValidateRule.
            NumberStopProfitPoint.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableIntValidateRule("跳点"));
            DoubleStopLossPriceDiff.SetValidateRule(GetValidateRule("价差"));
            DoubleStopProfitPriceDiff.SetValidateRule(GetValidateRule("价差"));
            // Trigger-price rules read the side and OpenPrice when they run, not when they are
            // created.
            DoubleStopLossPrice.SetValidateRule(GetPriceValidateRule(true));
            DoubleStopProfitPrice.SetValidateRule(GetPriceValidateRule(false));
            DoubleStopLossExpected.SetValidateRule(GetValidateRule("盈亏￥"));
            DoubleStopProfitExpected.SetValidateRule(GetValidateRule("盈亏￥"));
            DoubleStopLossExpectedRate.SetValidateRule(GetValidateRule("盈亏%"));
            DoubleStopProfitExpectedRate.SetValidateRule(GetValidateRule("盈亏%"));
            // The trailing amount is checked against the current instrument through a lambda, so a
            // later CurrentCode change is picked up.
            DoubleTrackUnit.SetValidateRule(TextBoxContentValidateHelper.GetPriceDiffValidateRule("回撤价位", () => CurrentCode));

            customBtnValid.Click += OnValidBtnClick;
        }

        private void InitData()
        {
            UpdateStopInputValue();
            InitValidContextMenu();
        }

        /// <summary>
        /// Reloads the stored validity period into the button after the setting has changed
        /// elsewhere.
        /// </summary>
        public void UpdateValid()
        {
            var strValidTime = SettingManager.Instance.GetValue(ConfigureKeys.StopValidCount, CondiOrderData.GetValidDay(1));
            customBtnValid.Content = strValidTime;
        }

        /// <summary>
        /// Loads the configured automatic stop tick counts for the account and instrument, writes
        /// them, and recomputes both sides. For example, stored counts 0 and 3 become 1 and 3.
        /// </summary>
        public void UpdateStopInputValue()
        {
            try
            {
                int lossPoint;
                int profitPoint;
                StopLossOpenOperate.GetAutoStopSwitch(Account, CurrentCode, out lossPoint, out profitPoint);
                // A zero count from settings is replaced by 1, matching the spin default.
                lossPoint = (lossPoint == 0 ? 1 : lossPoint);
                profitPoint = (profitPoint == 0 ? 1 : profitPoint);
                NumberStopLossPoint.Text = lossPoint.ToString();
                NumberStopProfitPoint.Text = profitPoint.ToString();
                // The tick box is excluded because it was written directly above.
                UpdateStopLossInput(lossPoint, NumberStopLossPoint);
                UpdateStopProfitInput(profitPoint, NumberStopProfitPoint);

                VarietyInfo varietyInfo;
                if (QuerySupport.VarietyInfos.TryGetValue(CurrentCode.GetVarietyCode(), out varietyInfo))
                {
                    // The trailing amount defaults to the price step times the loss tick count,
                    // e.g. 0.2 × 5 = 1.0. It is written only when the variety is known; otherwise
                    // the box keeps its previous text.
                    DoubleTrackUnit.Text = (varietyInfo.PriceStep * lossPoint).ToString();
                }
            }
            catch(Exception exc)
            {
                // Failures are logged under the name InitStopInputValue and are not rethrown.
                APMLogger.AddTradeExceptionAndLocal(exc, "StopLossProfitControl.InitStopInputValue", exc.ToString() ?? "");
            }
        }
        #endregion Init

        #region Event

        /// <summary>
        /// 止损、开关的改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLossChecked(object sender, RoutedEventArgs e)
        {
            // Loss enablement also depends on the dynamic-track box, so the same method handles
            // both check and uncheck.
            SetStopLossIsEnable();
        }

        /// <summary>
        /// 止损、开关的改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLossUnChecked(object sender, RoutedEventArgs e)
        {
            SetStopLossIsEnable();
        }

        /// <summary>
        /// 止盈、开关的改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProfitChecked(object sender, RoutedEventArgs e)
        {
            // Profit fields depend only on their own checkbox.
            SetStopProfitIsEnable(true);
        }

        /// <summary>
        /// 止盈开关的改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProfitUnChecked(object sender, RoutedEventArgs e)
        {
            SetStopProfitIsEnable(false);
        }

        /// <summary>
        /// 动态止损，开关改变
        /// </summary>
        private void OnCbDynamicTrackChecked(object sender, RoutedEventArgs e)
        {
            // Enabling comes first. TryGetDynamicTrackUnit, called inside OnDynamicTrackChanged,
            // requires DoubleTrackUnit.IsEnabled, which SetStopLossIsEnable has just set.
            SetStopLossIsEnable();
            double trackPriceUnit;
            if (double.TryParse(DoubleTrackUnit.Text, out trackPriceUnit))
            {
                // Replays the current trailing amount, so the loss fields reflect it as soon as
                // tracking is turned on.
                OnDynamicTrackChanged(trackPriceUnit);
            }
        }

        /// <summary>
        /// 动态止损，开关改变
        /// </summary>
        private void OnCbDynamicTrackUnChecked(object sender, RoutedEventArgs e)
        {
            SetStopLossIsEnable();
        }

        /// <summary>
        /// 动态止损，追踪幅度
        /// </summary>
        /// <param name="trackPrice"></param>
        private void OnDynamicTrackChanged(double trackPrice)
        {
            // Turns a trailing amount into loss ticks and rewrites every loss field. It does
            // nothing unless tracking is active and the box text parses and matches the price
            // step. The amount converted is the trackPrice argument.
            double trackPriceUnit;
            if (!TryGetDynamicTrackUnit(out trackPriceUnit))
            {
                return;
            }
            string variety = CurrentCode.GetVarietyCode();
            if (!QuerySupport.VarietyInfos.ContainsKey(variety))
            {
                return;
            }
            VarietyInfo varietyInfo = QuerySupport.VarietyInfos[variety];
            // The quotient is rounded to the nearest tick. For example, 1.0 / 0.2 gives 5
            // ticks.
            int point = (int)Math.Round(trackPrice / varietyInfo.PriceStep);
            // No exclusions, so the tick box and every derived loss field take the converted
            // value.
            UpdateStopLossInput(point);
        }

        /// <summary>
        /// Placement is set on each click, so the menu always opens directly beneath the button.
        /// </summary>
        private void OnValidBtnClick(object sender, RoutedEventArgs e)
        {
            validMenu.PlacementTarget = customBtnValid;
            validMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            validMenu.IsOpen = true;
        }

        #region Loss

        /// <summary>
        /// A tick-count edit recomputes the other loss fields and leaves the box being typed in
        /// untouched.
        /// </summary>
        private void OnLossPointChanged(int point)
        {
            if (_isInChanging)
            {
                return;
            }
            UpdateStopLossInput(point, NumberStopLossPoint);
        }

        /// <summary>
        /// Each non-tick handler converts its value to ticks and excludes itself, so the user's
        /// text survives while the other fields follow. For example, a difference of 1.1 with step
        /// 0.2 gives 5.5, rounded to even 6; the tick box shows 6 and the difference box keeps 1.1
        /// until focus leaves it.
        /// </summary>
        private async void OnLossPriceDiffChanged(double priceDiff)
        {
            if (_isInChanging)
            {
                return;
            }
            int point = await ConvertToPoint(priceDiff, StopInputType.PriceDiff, true);
            UpdateStopLossInput(point, DoubleStopLossPriceDiff);
        }

        /// <summary>
        /// The price case passes isLoss = true, so the distance is measured below the open price
        /// for a buy and above it for a sell.
        /// </summary>
        private async void OnLossPriceChanged(double price)
        {
            if (_isInChanging)
            {
                return;
            }
            int point = await ConvertToPoint(price, StopInputType.Price, true);
            UpdateStopLossInput(point, DoubleStopLossPrice);
        }

        private async void OnLossExpectedChanged(double expected)
        {
            if (_isInChanging)
            {
                return;
            }
            int point = await ConvertToPoint(expected, StopInputType.Expected, true);
            UpdateStopLossInput(point, DoubleStopLossExpected);
        }

        private async void OnLossExpectedRateChanged(double expectedRate)
        {
            if (_isInChanging)
            {
                return;
            }
            int point = await ConvertToPoint(expectedRate, StopInputType.ExpectedRate, true);
            UpdateStopLossInput(point, DoubleStopLossExpectedRate);
        }

        /// <summary>
        /// 失去焦点后根据最小变动价位刷新价差、价格、预期盈亏
        /// </summary>
        private async void OnLossLostFocus(object sender, RoutedEventArgs e)
        {
            //如果不是从子元素派生来的不处理
            if (sender != e.Source)
            {
                return;
            }
            // Redraws from the tick count, not from the field's own text, so the field being left
            // is rewritten to its tick-aligned value. The method only gets here for events raised
            // on the spin itself.
            int point;
            if (!int.TryParse(NumberStopLossPoint.Text, out point))
            {
                return;
            }
            FlightTextBoxWithUpDown source = sender as FlightTextBoxWithUpDown;
            if (source == null)
            {
                return;
            }
            // A field flagged IsWarning keeps its text as typed instead of being overwritten.
            if (source.IsWarning)
            {
                return;
            }
            string textBefore = source.Text;
            // Awaited so that textAfter reads the rewritten value. Example: step 0.2, typed
            // difference 1.1, tick count 6; the difference becomes 1.2 and a tip appears.
            await UpdateStopLossInput(point);
            string textAfter = source.Text;
            ShowAdjustedTip(textBefore, textAfter, source);
        }

        #endregion Loss

        #region Profit

        /// <summary>
        /// Profit handlers mirror the loss ones, using the profit tick box and
        /// UpdateStopProfitInput.
        /// </summary>
        private void OnProfitPointChanged(int point)
        {
            if (_isInChanging)
            {
                return;
            }
            UpdateStopProfitInput(point, NumberStopProfitPoint);
        }

        private async void OnProfitPriceDiffChanged(double priceDiff)
        {
            if (_isInChanging)
            {
                return;
            }
            int point = await ConvertToPoint(priceDiff, StopInputType.PriceDiff, true);
            UpdateStopProfitInput(point, DoubleStopProfitPriceDiff);
        }

        private async void OnProfitPriceChanged(double price)
        {
            if (_isInChanging)
            {
                return;
            }
            // isLoss = false measures the distance above the open price for a buy and below it for
            // a sell. The other profit handlers pass true, which ConvertToPoint reads only in its
            // price case.
            int point = await ConvertToPoint(price, StopInputType.Price, false);
            UpdateStopProfitInput(point, DoubleStopProfitPrice);
        }

        private async void OnProfitExpectedChanged(double expected)
        {
            if (_isInChanging)
            {
                return;
            }
            int point = await ConvertToPoint(expected, StopInputType.Expected, true);
            UpdateStopProfitInput(point, DoubleStopProfitExpected);
        }

        private async void OnProfitExpectedRateChanged(double expectedRate)
        {
            if (_isInChanging)
            {
                return;
            }
            int point = await ConvertToPoint(expectedRate, StopInputType.ExpectedRate, true);
            UpdateStopProfitInput(point, DoubleStopProfitExpectedRate);
        }

        private async void OnProfitLostFocus(object sender, RoutedEventArgs e)
        {
            //如果不是从子元素派生来的不处理
            if (sender != e.Source)
            {
                return;
            }
            int point;
            if (!int.TryParse(NumberStopProfitPoint.Text, out point))
            {
                return;
            }
            FlightTextBoxWithUpDown source = sender as FlightTextBoxWithUpDown;
            if (source == null)
            {
                return;
            }
            if (source.IsWarning)
            {
                return;
            }
            string textBefore = source.Text;
            // Same sequence as OnLossLostFocus: rewrite from the profit tick count, then report if
            // the number changed.
            await UpdateStopProfitInput(point);
            string textAfter = source.Text;
            ShowAdjustedTip(textBefore, textAfter, source);
        }

        #endregion Profit

        #endregion Event

        #region Method
        /// <summary>
        /// Adds one menu item per validity option. Choosing an item shows it on the button and
        /// saves it to settings.
        /// </summary>
        private void InitValidContextMenu()
        {
            var validList = CondiOrderData.GetValidDaysItems();
            validMenu = new ContextMenu();
            foreach (var valid in validList)
            {
                var customItem = new MenuItem() { Header = valid };
                validMenu.Items.Add(customItem);
                customItem.Click += (s1, e1) =>
                {
                    // The clicked item's header serves as both the button label and, through
                    // ToString, the stored value.
                    var valItem = (s1 as MenuItem).Header;
                    customBtnValid.Content = valItem;
                    SettingManager.Instance.SetValue(SettingPage.SettingPageKeys.StopValidCount, valItem.ToString());
                };
            }
        }

        /// <summary>
        /// 根据止损止盈跳数刷新止损止盈价差、价格、预期盈亏
        /// 用于开通单、 追单 等修改开通单价格时
        /// </summary>
        private void UpdateStopInputWhenOpenPriceChanged()
        {
            // Recomputes from the existing tick counts after an open price change. Tick count,
            // difference and expected amount don't depend on the open price and are excluded.
            // Example: buy, 5 ticks of 0.2, open 100 to 101 moves the loss price from 99.0 to
            // 100.0. An unparseable count leaves that side unchanged.
            int lossPoint;
            if (int.TryParse(NumberStopLossPoint.Text, out lossPoint))
            {
                UpdateStopLossInput(lossPoint, NumberStopLossPoint, DoubleStopLossPriceDiff, DoubleStopLossExpected);
            }
            int profitPoint;
            if (int.TryParse(NumberStopProfitPoint.Text, out profitPoint))
            {
                UpdateStopProfitInput(profitPoint, NumberStopProfitPoint, DoubleStopProfitPriceDiff, DoubleStopProfitExpected);
            }
        }

        /// <summary>
        /// 根据止损止盈跳数刷新止损止盈价差、价格、预期盈亏
        /// </summary>
        /// <param name="point">止损止盈跳数</param>
        /// <param name="exceptElements">需要排除的不刷新的控件</param>
        private async Task UpdateStopLossInput(int point, params object[] exceptElements)
        {
            //不让刷新的话清除控件除外
            if (_isInChanging)
            {
                return;
            }
            // Derives every loss field from a tick count and skips the controls listed in
            // exceptElements. It returns without writing when the variety is unknown.
            string variety = CurrentCode.GetVarietyCode();
            if (!QuerySupport.VarietyInfos.ContainsKey(variety))
            {
                return;
            }
            VarietyInfo varietyInfo = QuerySupport.VarietyInfos[variety];
            // Worked example: PriceStep 0.2 and point 5 give a price difference of 1.0.
            double priceDiff = varietyInfo.PriceStep * point;
            // The loss trigger sits on the adverse side: a buy opened at 100 gives 99.0, a sell
            // gives 101.0.
            double price = OpenOrderSide == OrderSide.BUY ? OpenPrice - priceDiff : OpenPrice + priceDiff;
            // Expected amount without a Volume term: 1.0 × TradeUnit 10 × BidUnit 1 = 10.
            double expected = priceDiff * varietyInfo.TradeUnit * varietyInfo.BidUnit;
            // Awaited before the guard is raised, so other handlers can still run while the margin
            // request is pending.
            double m = await GetMargin();
            // With margin 200, 10 / 200 is passed through FormatPercent with pattern 0.00 and the
            // percent sign removed, giving a value such as 5.00. ConvertToPoint divides that value
            // by 100 when reading it back.
            string expectedRate = expected.Divide(m, 0d).FormatPercent("0.00").Replace("%", "");
            // Difference and price get as many decimals as the price step has; step 0.2 yields
            // "1.0" and "99.0".
            int decimalNumber = varietyInfo.PriceStep.GetDecimalNumber();
            // The guard covers only the writes. Handlers triggered by these Text assignments
            // return at once instead of converting again.
            _isInChanging = true;
            if (!exceptElements.Contains(NumberStopLossPoint))
            {
                NumberStopLossPoint.Text = point.ToString();
            }
            if (!exceptElements.Contains(DoubleStopLossPriceDiff))
            {
                DoubleStopLossPriceDiff.Text = priceDiff.ToString(string.Format("f{0}", decimalNumber));
            }
            // Price and rate boxes are also skipped while focused, so a field being typed in is
            // not replaced mid-edit even when it is not excluded.
            if (!exceptElements.Contains(DoubleStopLossPrice) && !DoubleStopLossPrice.IsFocused)
            {
                DoubleStopLossPrice.Text = price.ToString(string.Format("f{0}", decimalNumber));
            }

            if (!exceptElements.Contains(DoubleStopLossExpected))
            {
                DoubleStopLossExpected.Text = expected.ToString();
            }
            if (!exceptElements.Contains(DoubleStopLossExpectedRate) && !DoubleStopLossExpectedRate.IsFocused)
            {
                DoubleStopLossExpectedRate.Text = expectedRate.ToString();
            }
            // Cleared once all writes finish, so later user edits are handled again.
            _isInChanging = false;
        }

        /// <summary>
        /// Same derivation as UpdateStopLossInput, except the trigger sits on the favourable side.
        /// </summary>
        private async Task UpdateStopProfitInput(int point, params object[] exceptElements)
        {
            if (_isInChanging)
            {
                return;
            }
            string variety = CurrentCode.GetVarietyCode();
            if (!QuerySupport.VarietyInfos.ContainsKey(variety))
            {
                return;
            }
            VarietyInfo varietyInfo = QuerySupport.VarietyInfos[variety];
            double priceDiff = varietyInfo.PriceStep * point;
            // A buy opened at 100 with a 1.0 difference gives a profit trigger of 101.0; a sell
            // gives 99.0.
            double price = OpenOrderSide == OrderSide.BUY ? OpenPrice + priceDiff : OpenPrice - priceDiff;
            double expected = priceDiff * varietyInfo.TradeUnit * varietyInfo.BidUnit;
            double m = await GetMargin();
            string expectedRate = expected.Divide(m, 0d).FormatPercent("0.00").Replace("%", "");
            int decimalNumber = varietyInfo.PriceStep.GetDecimalNumber();
            _isInChanging = true;
            if (!exceptElements.Contains(NumberStopProfitPoint))
            {
                NumberStopProfitPoint.Text = point.ToString();
            }
            if (!exceptElements.Contains(DoubleStopProfitPriceDiff))
            {
                DoubleStopProfitPriceDiff.Text = priceDiff.ToString(string.Format("f{0}", decimalNumber));
            }
            if (!exceptElements.Contains(DoubleStopProfitPrice) && !DoubleStopProfitPrice.IsFocused)
            {
                DoubleStopProfitPrice.Text = price.ToString(string.Format("f{0}", decimalNumber));
            }
            if (!exceptElements.Contains(DoubleStopProfitExpected))
            {
                DoubleStopProfitExpected.Text = expected.ToString();
            }
            if (!exceptElements.Contains(DoubleStopProfitExpectedRate) && !DoubleStopProfitExpectedRate.IsFocused)
            {
                DoubleStopProfitExpectedRate.Text = expectedRate.ToString();
            }
            _isInChanging = false;
        }

        /// <summary>
        /// Shows a tip only when leaving a field changed its numeric value. A text-only change such
        /// as "1" to "1.0", or unparseable text, produces no tip.
        /// </summary>
        private void ShowAdjustedTip(string textBefore, string textAfter, FlightTextBoxWithUpDown sender)
        {
            if (textBefore == textAfter)
            {
                return;
            }
            double tempDouble;
            if (!double.TryParse(textBefore, out tempDouble))
            {
                return;
            }
            double tempDouble2;
            if (!double.TryParse(textAfter, out tempDouble2))
            {
                return;
            }
            if (tempDouble == tempDouble2)
            {
                return;
            }
            string name = string.Empty;
            // Picks the label by field. A price-difference field is matched by this first test and
            // passes the later chain unchanged.
            if (sender == DoubleStopLossPriceDiff || sender == DoubleStopProfitPriceDiff)
            {
                name = "价差";
            }
            if (sender == DoubleStopLossPrice || sender == DoubleStopProfitPrice)
            {
                name = "价格";
            }
            else if (sender == DoubleStopLossExpected || sender == DoubleStopProfitExpected)
            {
                name = "盈亏￥";
            }
            else if (sender == DoubleStopLossExpectedRate || sender == DoubleStopProfitExpectedRate)
            {
                name = "盈亏%";
            }
            // The tip appears above the field that was adjusted.
            _tipBox.ShowTip(sender, System.Windows.Controls.Primitives.PlacementMode.Top, "已调整为符合最小变动价位的" + name);
        }

        #region Calc

        /// <summary>
        /// 将价差、价格、预期盈亏转化为点数
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="inputType">类型</param>
        /// <param name="isLoss">是否止损</param>
        /// <returns>点数</returns>
        private async Task<int> ConvertToPoint(double value, StopInputType inputType, bool isLoss = true)
        {
            // Returns 0 ticks when the variety is unknown; the caller then writes a zero tick
            // count.
            int point = 0;
            string variety = CurrentCode.GetVarietyCode();
            if (!QuerySupport.VarietyInfos.ContainsKey(variety))
            {
                return point;
            }
            VarietyInfo varietyInfo = QuerySupport.VarietyInfos[variety];
            // Every case uses Math.Round's default midpoint-to-even rule, so exactly 2.5 ticks
            // becomes 2 and 3.5 becomes 4.
            switch (inputType)
            {
                case StopInputType.PriceDiff:
                    point = (int)Math.Round(value / varietyInfo.PriceStep);
                    break;
                case StopInputType.Price:
                    //做多止损价小于开通单价（止盈价大于开通单价），反之亦然
                    double priceDiff = (OpenOrderSide == OrderSide.BUY && !isLoss || OpenOrderSide == OrderSide.SELL && isLoss) ?
                        value - OpenPrice : OpenPrice - value;
                    //小于0为0
                    priceDiff = Math.Max(priceDiff, 0);
                    // Example: buy loss, open 100, price 99 gives a distance of 1.0, which is 5
                    // ticks at step 0.2. A price on the wrong side, such as 101, gives a negative
                    // distance that is clamped to 0 ticks.
                    point = (int)Math.Round(priceDiff / varietyInfo.PriceStep);
                    break;
                // Example: expected amount 10 / (10 × 1) / 0.2 = 5 ticks.
                case StopInputType.Expected:
                    //（预期盈亏/（交易单位*价格变动单位））/最小变动价格=跳数
                    point = (int)Math.Round((value / (varietyInfo.TradeUnit * varietyInfo.BidUnit)) / varietyInfo.PriceStep);
                    break;
                case StopInputType.ExpectedRate:
                    //（预期盈亏率% * 保证金)/（交易单位*价格变动单位）/最小变动价格=跳数
                    double m = await GetMargin();
                    // The rate is a percentage: 5 → 0.05 × margin 200 = 10 → 10 / 10 / 0.2 = 5
                    // ticks. A margin of 0, returned when there is no trade caller, gives 0 ticks.
                    point = (int)Math.Round((value / 100 * m / (varietyInfo.TradeUnit * varietyInfo.BidUnit)) / varietyInfo.PriceStep);
                    break;
                default:
                    break;
            }
            return point;
        }
        #endregion Calc

        /// <summary>
        /// 根据勾选状态设置输入元素的可用状态
        /// </summary>
        private void SetStopLossIsEnable()
        {
            // Loss fields are editable only when stop loss is on and dynamic tracking is off.
            if (CheckLoss.IsChecked.Value && !CheckDynamicTrack.IsChecked.Value)
            {
                NumberStopLossPoint.IsEnabled = true;
                DoubleStopLossPriceDiff.IsEnabled = true;
                DoubleStopLossPrice.IsEnabled = true;
                DoubleStopLossExpected.IsEnabled = true;
                DoubleStopLossExpectedRate.IsEnabled = true;
            }
            else
            {
                NumberStopLossPoint.IsEnabled = false;
                DoubleStopLossPriceDiff.IsEnabled = false;
                DoubleStopLossPrice.IsEnabled = false;
                DoubleStopLossExpected.IsEnabled = false;
                DoubleStopLossExpectedRate.IsEnabled = false;
            }

            // Tracking can be toggled only while stop loss is checked.
            if (CheckLoss.IsChecked.Value)
            {
                CheckDynamicTrack.IsEnabled = true;
            }
            else
            {
                CheckDynamicTrack.IsEnabled = false;
            }
            // The trailing box needs both boxes checked. IsDynamicTrackEnable reads this IsEnabled
            // value.
            if
             (CheckLoss.IsChecked.Value && CheckDynamicTrack.IsChecked.Value)
            {
                DoubleTrackUnit.IsEnabled = true;
            }
            else
            {
                DoubleTrackUnit.IsEnabled = false;
            }
        }

        /// <summary>
        /// 根据勾选状态设置输入元素的可用状态
        /// </summary>
        private void SetStopProfitIsEnable(bool isEnable)
        {
            // Profit fields follow the flag passed by the check handlers.
            NumberStopProfitPoint.IsEnabled = isEnable;
            DoubleStopProfitPriceDiff.IsEnabled = isEnable;
            DoubleStopProfitPrice.IsEnabled = isEnable;
            DoubleStopProfitExpected.IsEnabled = isEnable;
            DoubleStopProfitExpectedRate.IsEnabled = isEnable;
        }

        /// <summary>
        /// 为自动交易设置提供输入
        /// </summary>
        /// <returns></returns>
        internal bool GetStopArguments(out int lossPoint, out double trackPriceUnit, out int profitPoint, out StopOrderType stopOrderType)
        {
            // Outputs default to zero and None, so a false return leaves defined values.
            lossPoint = 0;
            trackPriceUnit = 0;
            profitPoint = 0;
            stopOrderType = StopOrderType.None;
            //为值自动交易添加的判断，快速下单菜单中自动交易没有设置止盈止损的控件
            if (CheckLoss.Visibility == Visibility.Collapsed || CheckProfit.Visibility == Visibility.Collapsed)
            {
                // Returns false when either checkbox is collapsed, meaning the host hides stop
                // settings.
                return false;
            }
            // Also returns false when neither side is checked. Otherwise the result is true, even
            // if a tick count fails to parse.
            if (!CheckLoss.IsChecked.Value && !CheckProfit.IsChecked.Value)
            {
                return false;
            }
            bool isLossEnable = GetStopLossArguments(out lossPoint, out trackPriceUnit);
            bool isProfitEnable = GetStopProfitArguments(out profitPoint);
            // Both sides give LimitStopOrder, loss only gives LimitStopLoss, profit only gives
            // LimitStopProfit. At least one box is checked here, so one branch always sets the
            // type.
            if (isLossEnable && isProfitEnable)
            {
                stopOrderType = StopOrderType.LimitStopOrder;
            }
            else if (isLossEnable)
            {
                stopOrderType = StopOrderType.LimitStopLoss;
            }
            else if (isProfitEnable)
            {
                stopOrderType = StopOrderType.LimitStopProfit;
            }
            return true;
        }

        private bool GetStopLossArguments(out int lossPoint, out double trackPriceUnit)
        {
            trackPriceUnit = 0;
            lossPoint = 0;
            if (!CheckLoss.IsChecked.Value)
            {
                return false;
            }
            // Unparseable text leaves lossPoint at 0 and still returns true.
            int.TryParse(NumberStopLossPoint.Text, out lossPoint);
            // The trailing amount is filled only when tracking is active and the amount matches
            // the price step; otherwise it stays 0.
            if (IsDynamicTrackEnable())
            {
                TryGetDynamicTrackUnit(out trackPriceUnit);
            }
            return true;
        }

        private bool GetStopProfitArguments(out int profitPoint)
        {
            profitPoint = 0;
            if (!CheckProfit.IsChecked.Value)
            {
                return false;
            }
            // Unparseable text leaves profitPoint at 0 and still returns true.
            int.TryParse(NumberStopProfitPoint.Text, out profitPoint);
            return true;
        }

        /// <summary>
        /// Builds a validator for numeric, non-zero fields with name inserted into the messages. It
        /// returns code -1 on failure and 0 with "ok" on success.
        /// </summary>
        private Func<string, ResultInfo> GetValidateRule(string name)
        {
            return (text) =>
                    {
                        if (string.IsNullOrEmpty(text))
                        {
                            return new ResultInfo(-1, "请输入" + name);
                        }
                        double tempDouble;
                        if (!double.TryParse(text, out tempDouble))
                        {
                            return new ResultInfo(-1, "请输入合理内容");
                        }
                        // Zero would convert to 0 ticks and put the trigger at the open price.
                        if (tempDouble == 0)
                        {
                            return new ResultInfo(-1, name + "不可为0");
                        }
                        return new ResultInfo(0, "ok");
                    };
        }

        /// <summary>
        /// The trigger price must lie strictly on the correct side of OpenPrice, read when the rule
        /// runs.
        /// </summary>
        private Func<string, ResultInfo> GetPriceValidateRule(bool isLoss)
        {
            return (text) =>
            {
                if (string.IsNullOrEmpty(text))
                {
                    return new ResultInfo(-1, "请输入价格");
                }
                double tempDouble;
                if (!double.TryParse(text, out tempDouble))
                {
                    return new ResultInfo(-1, "请输入正确的价格");
                }

                if (isLoss)
                {
                    // A buy stop loss must be below the open price and a sell stop loss above it;
                    // equal is rejected.
                    if (OpenOrderSide == OrderSide.BUY ? tempDouble >= OpenPrice : tempDouble <= OpenPrice)
                    {
                        return new ResultInfo(-1, "止损触发价不合理");
                    }
                }
                else
                {
                    // A buy take-profit must be above the open price and a sell take-profit below
                    // it; equal is rejected.
                    if (OpenOrderSide == OrderSide.BUY ? tempDouble <= OpenPrice : tempDouble >= OpenPrice)
                    {
                        return new ResultInfo(-1, "止盈触发价不合理");
                    }
                }
                return new ResultInfo(0, "ok");
            };
        }

        /// <summary> 
        /// 请求保证金
        /// </summary>
        private async Task<double> GetMargin()
        {
            //已选择下单账户
            TradeCaller caller = TradeCallerManager.Get(Account);
            // Without a trade caller for the account the margin is 0, which makes displayed rates
            // 0.
            if (caller == null)
            {
                return 0;
            }
            //单据保证金
            MarginInfo info = await caller.GetMargin(CurrentCode.InstrumentId, OpenPrice, Volume);
            // Takes the larger of the long and short margins for this order at OpenPrice and
            // Volume.
            double m = Math.Max(info.MarginLong, info.MarginShort);
            // Cached for ExpectedRateGetOffsetCallBack.
            _currentMargin = m;
            return m;
        }

        /// <summary>
        /// Money value of one tick across Volume lots, for the expected-amount spins, or 0.01 when
        /// the variety is unknown. Example: 0.2 × 10 × 1 × 2 lots = 4.
        /// </summary>
        private double ExpectedGetOffsetCallback()
        {
            double offset = 0.01;
            string variety = CurrentCode.GetVarietyCode();
            VarietyInfo varietyInfo;
            if (!QuerySupport.VarietyInfos.TryGetValue(variety, out varietyInfo))
            {
                return offset;
            }
            offset = varietyInfo.PriceStep * varietyInfo.TradeUnit * varietyInfo.BidUnit * Volume;
            return offset;
        }

        private double ExpectedRateGetOffsetCallBack()
        {
            double offset = 0.01;
            string variety = CurrentCode.GetVarietyCode();
            VarietyInfo varietyInfo;
            if (!QuerySupport.VarietyInfos.TryGetValue(variety, out varietyInfo))
            {
                return offset;
            }
            double expected = varietyInfo.PriceStep * varietyInfo.TradeUnit * varietyInfo.BidUnit * Volume;
            // The same one-tick value as a percentage of the cached margin, never below 0.01.
            // Example: 4 / 200 × 100 = 2. It relies on the margin GetMargin last stored, which is
            // 0 until the first call.
            offset = Math.Max(offset, expected.Divide(_currentMargin, 0d) * 100);
            // Rounded to two decimals to match the rate display.
            offset = Math.Round(offset, 2);
            return offset;
        }

        /// <summary>
        /// 在OrderParameter/在OrderParameter中用于改变止盈止损布局
        /// 交易页面的样式布局不同
        /// </summary>
        public void ChangeStyleToVertival()
        {
            // In the vertical layout, each side's boxes form one column: the top tick box has
            // rounded upper corners, the bottom rate box has rounded lower corners, and the boxes
            // between are square.
            CheckDynamicTrack.Margin = new Thickness(0, 0, 0, 6);
            CheckDynamicTrack.VerticalAlignment = VerticalAlignment.Bottom;
            CheckProfit.HorizontalAlignment = HorizontalAlignment.Right;
            NumberStopLossPoint.CornerRadius = new CornerRadius(2, 2, 0, 0);
            NumberStopProfitPoint.CornerRadius = new CornerRadius(2, 2, 0, 0);
            DoubleStopLossPriceDiff.CornerRadius = new CornerRadius(0);
            DoubleStopProfitPriceDiff.CornerRadius = new CornerRadius(0);
            DoubleStopLossPrice.CornerRadius = new CornerRadius(0);
            DoubleStopProfitPrice.CornerRadius = new CornerRadius(0);
            DoubleStopLossExpected.CornerRadius = new CornerRadius(0);
            DoubleStopProfitExpected.CornerRadius = new CornerRadius(0);
            DoubleStopLossExpectedRate.CornerRadius = new CornerRadius(0, 0, 2, 2);
            DoubleStopProfitExpectedRate.CornerRadius = new CornerRadius(0, 0, 2, 2);
        }

        /// <summary>
        /// The horizontal layout rounds every corner and moves the tracking checkbox's spacing to
        /// its right side.
        /// </summary>
        public void ChangeStyleToHorizontal()
        {
            CheckDynamicTrack.Margin = new Thickness(0, 0, 6, 0);
            CheckDynamicTrack.VerticalAlignment = VerticalAlignment.Center;
            CheckProfit.HorizontalAlignment = HorizontalAlignment.Left;
            NumberStopLossPoint.CornerRadius = new CornerRadius(2);
            NumberStopProfitPoint.CornerRadius = new CornerRadius(2);
            DoubleStopLossPriceDiff.CornerRadius = new CornerRadius(2);
            DoubleStopProfitPriceDiff.CornerRadius = new CornerRadius(2);
            DoubleStopLossPrice.CornerRadius = new CornerRadius(2);
            DoubleStopProfitPrice.CornerRadius = new CornerRadius(2);
            DoubleStopLossExpected.CornerRadius = new CornerRadius(2);
            DoubleStopProfitExpected.CornerRadius = new CornerRadius(2);
            DoubleStopLossExpectedRate.CornerRadius = new CornerRadius(2);
            DoubleStopProfitExpectedRate.CornerRadius = new CornerRadius(2);
        }

        /// <summary>
        /// True only when tracking is active, the text parses, and TradeHelper.IsMatchPriceStep
        /// accepts the amount for the current code. On a false return the out value may still hold
        /// the parsed amount.
        /// </summary>
        public bool TryGetDynamicTrackUnit(out double trackPriceUnit)
        {
            trackPriceUnit = 0;
            if (!IsDynamicTrackEnable())
            {
                return false;
            }
            if (!double.TryParse(DoubleTrackUnit.Text, out trackPriceUnit))
            {
                return false;
            }
            //不匹配最小变动价位退出
            if (!TradeHelper.IsMatchPriceStep(CurrentCode, trackPriceUnit))
            {
                return false;
            }
            return true;
        }

        public bool IsDynamicTrackEnable()
        {
            // Requires both boxes checked and the trailing box enabled. After SetStopLossIsEnable
            // these three conditions agree.
            return CheckLoss.IsChecked.Value
                   && CheckDynamicTrack.IsChecked.Value
                   && DoubleTrackUnit.IsEnabled == true;
        }
        #endregion Method

        /// <summary>
        /// Returns to the start state. Any checked box fires its Unchecked handler and disables its
        /// inputs, and tick counts go back to "1" while the other fields keep their text.
        /// </summary>
        public void ClearData()
        {
            CheckLoss.IsChecked = false;
            CheckProfit.IsChecked = false;
            CheckDynamicTrack.IsChecked = false;
            NumberStopLossPoint.Text = "1";
            NumberStopProfitPoint.Text = "1";
        }
    }
}
