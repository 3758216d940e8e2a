/*
 * A TextBox for numeric entry that signals step requests instead of changing its own value. The
 * mouse wheel while focused, the template's up and down RepeatButtons, and the Up and Down keys
 * all go through InvokeUpOrDown, which raises UpDownClick with the direction when that direction
 * is enabled. A rule given to SetValidateRule runs on every text change and drives IsWarning and
 * WarningText; WarningText feeds a TextBlock placed in the template's PART_Popup. Gaining focus
 * selects all the text, later mouse-ups alternate between reselecting everything and leaving the
 * caret, and losing focus strips leading zeros.
 */
using Flight.Base;
using Flight.FutureTrader.CustomControls;
using Flight.TradeCenter;
using Hevo.Interface;
using Hevo.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 带提示信息的TextBox
    /// </summary>
    public class FlightTextBoxWithUpDown : TextBox, IHotKeyboardGlobal
    {
        /// <summary>
        /// 是否警告错误
        /// </summary>
        public static readonly DependencyProperty IsWarningProperty =
            DependencyProperty.Register("IsWarning", typeof(bool), typeof(FlightTextBoxWithUpDown),
            new PropertyMetadata(false));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(FlightTextBoxWithUpDown),
            new PropertyMetadata(new CornerRadius(0)));

        public static readonly DependencyProperty IsShowUpDownProperty =
        DependencyProperty.Register("IsShowUpDown", typeof(bool), typeof(FlightTextBoxWithUpDown),
        new PropertyMetadata(true));

        /// <summary>
        /// 是否显示上下调整按钮
        /// </summary>
        public bool IsShowUpDown
        {
            get { return (bool)GetValue(IsShowUpDownProperty); }
            set { SetValue(IsShowUpDownProperty, value); }
        }

        /// <summary>
        /// Defaults to true. When false, InvokeUpOrDown raises nothing for the up direction from
        /// any source; IsEnableDown does the same for down.
        /// </summary>
        public static readonly DependencyProperty IsEnableUpProperty =
       DependencyProperty.Register("IsEnableUp", typeof(bool), typeof(FlightTextBoxWithUpDown),
       new PropertyMetadata(true));

        public bool IsEnableUp
        {
            get { return (bool)GetValue(IsEnableUpProperty); }
            set { SetValue(IsEnableUpProperty, value); }
        }

        public static readonly DependencyProperty IsEnableDownProperty =
        DependencyProperty.Register("IsEnableDown", typeof(bool), typeof(FlightTextBoxWithUpDown),
        new PropertyMetadata(true));

        public bool IsEnableDown
        {
            get { return (bool)GetValue(IsEnableDownProperty); }
            set { SetValue(IsEnableDownProperty, value); }
        }

        public event Action<FlightTextBoxWithUpDown, bool> UpDownClick;

        /// <summary>
        /// Both stay null until OnApplyTemplate finds PART_Popup in the template.
        /// </summary>
        Popup popupTip;
        TextBlock tbTip;

        private string _warningText = null;
        /// <summary>
        /// 警告提示信息
        /// </summary>
        public string WarningText
        {
            get

            {
                return _warningText;
            }
            set
            {
                _warningText = value;
                // Before the template is applied the value lives only in the field, and
                // OnApplyTemplate copies it into the new TextBlock.
                if (tbTip != null)
                {
                    tbTip.Text = value;
                }
            }
        }

        public static readonly DependencyProperty WaterMarkProperty =
            DependencyProperty.Register("WaterMark", typeof(string), typeof(FlightTextBoxWithUpDown),
            new PropertyMetadata(null));

        /// <summary>
        /// 水印
        /// </summary>
        public string WaterMark
        {
            get
            {
                return (string)GetValue(WaterMarkProperty);
            }
            set
            {
                SetValue(WaterMarkProperty, value);
            }
        }

        /// <summary>
        /// 警告错误
        /// </summary>
        public bool IsWarning
        {
            get
            {
                return (bool)GetValue(IsWarningProperty);
            }
            set
            {
                SetValue(IsWarningProperty, value);
            }
        }

        /// <summary>
        ///  边框属性
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }

            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Defaults to true, which makes the key handler swallow Space so no spaces get typed.
        /// </summary>
        public static readonly DependencyProperty IsIgnoreSpaceProperty =
          DependencyProperty.Register("IsIgnoreSpace", typeof(bool), typeof(FlightTextBoxWithUpDown),
          new PropertyMetadata(true));

        public bool IsIgnoreSpace
        {
            get { return (bool)GetValue(IsIgnoreSpaceProperty); }

            set { SetValue(IsIgnoreSpaceProperty, value); }
        }
        /// <summary>
        /// Holds one entry, added in the constructor, that maps HotkeyEnum.CancelCondition to the
        /// Space/Up/Down handler. Nothing in this class calls that handler directly, so those keys
        /// act only when code reading this dictionary invokes it.
        /// </summary>
        public Dictionary<HotkeyEnum, Action<object, System.Windows.Input.KeyEventArgs>> HotKeyGlobalHandleDic { get; set; } = new Dictionary<HotkeyEnum, Action<object, System.Windows.Input.KeyEventArgs>>();

        public static readonly DependencyProperty EnableValidateRuleProperty =
            DependencyProperty.Register("EnableValidateRule", typeof(bool), typeof(FlightTextBoxWithUpDown),
            new PropertyMetadata(true));

        /// <summary>
        /// 是否启用校验规则；关闭时文本不再校验
        /// </summary>
        public bool EnableValidateRule
        {
            get { return (bool)GetValue(EnableValidateRuleProperty); }
            set { SetValue(EnableValidateRuleProperty, value); }
        }

        /// <summary>
        /// Host hot keys pressed in this box, with the key event; raised before the box handles
        /// the key.
        /// </summary>
        public Action<HotkeyEnum, object, KeyEventArgs> PreviewKeyDownAction { get; set; }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Runs for every key, with HotKeyManager.Find supplying the HotkeyEnum; the base
            // TextBox handling follows whatever the host did with the event.
            PreviewKeyDownAction?.Invoke(HotKeyManager.Find(e), this, e);
            base.OnPreviewKeyDown(e);
        }

        public FlightTextBoxWithUpDown()
        {
            this.MouseWheel += (sender, e) =>
            {
                // Only wheel events whose Source is this box are used, and only while it holds
                // keyboard focus. In any other case the event is left unhandled and keeps bubbling
                // to parent elements.
                if (e.Source is FlightTextBoxWithUpDown quoteTextBox)
                {
                    if (!this.IsKeyboardFocused)
                    {
                        return;
                    }
                    // A positive Delta steps up, and zero or negative steps down. Marking the
                    // event handled stops parent elements from also reacting to the wheel.
                    if (e.Delta > 0)
                    {
                        InvokeUpOrDown(true);
                    }
                    else
                    {
                        InvokeUpOrDown(false);
                    }
                    e.Handled = true;
                }
            };
            this.HotKeyGlobalHandleDic.Add(HotkeyEnum.CancelCondition, this.FlightTextBoxWithUpDown_PreviewKeyDown);
            this.PreviewMouseUp += (sender, e) =>
            {
                // The first mouse-up after focus posts SelectAll through the dispatcher, so it
                // runs after the current mouse handling completes. The next mouse-up only clears
                // the flag and leaves the caret where the user clicked, and the cycle then
                // repeats.
                if (!_isLastSelectAll)
                {
                    _isLastSelectAll = true;
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        SelectAll();
                    });
                }
                else if (_isLastSelectAll)
                {
                    _isLastSelectAll = false;
                }
            };

            this.GotKeyboardFocus += (sender, e) =>
            {
                SelectAll();
            };

            this.LostKeyboardFocus += (sender, e) =>
            {
                // Resetting the flag makes the first click after refocusing select all again.
                _isLastSelectAll = false;
                // Zeros are stripped only when focus leaves, so text is not rewritten while the
                // user types. The resulting Text change triggers validation again.
                ClearHeadZero();
            };
            this.TextChanged += (sender, e) =>
            {
                // Runs the stored rule on every change, including programmatic ones such as those
                // from ClearHeadZero.
                InvokeValidateRule();
            };
        }

        private void FlightTextBoxWithUpDown_PreviewKeyDown(object sender,System.Windows.Input.KeyEventArgs e)
        {
            // Checked in this order, so with IsIgnoreSpace off Space falls through untouched. Up
            // and Down are marked handled so the key goes no further once a step is requested.
            if (e.Key == Key.Space && IsIgnoreSpace)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                InvokeUpOrDown(true);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                InvokeUpOrDown(false);

                e.Handled = true;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Every named part is optional. A template without PART_Popup gets no warning tip, and
            // a missing borderUp or borderDown button simply gets no Click handler.
            popupTip = this.Template.FindName("PART_Popup", this) as Popup;
            if (popupTip != null)
            {
                tbTip = new TextBlock()
                {
                    Text = this.WarningText
                };
                var tipUI = CustomHelper.GetTipPopupChild(tbTip);
                popupTip.Child = tipUI;
            }

            RepeatButton upBtn = this.Template.FindName("borderUp", this) as RepeatButton;
            RepeatButton downBtn = this.Template.FindName("borderDown", this) as RepeatButton;
            if (upBtn != null)
            {
                // RepeatButton raises Click repeatedly while held, so holding a button keeps
                // raising UpDownClick.
                upBtn.Click += OnUpBtnMouseDown;
            }
            if (downBtn != null)
            {
                downBtn.Click += OnDownBtnMouseDown;
            }
        }

        private void OnUpBtnMouseDown(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InvokeUpOrDown(true);
            // Returns keyboard focus to the box after a button click. The wheel handler needs that
            // focus, and gaining it also fires the select-all on focus.
            this.Focus();
        }

        private void OnDownBtnMouseDown(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InvokeUpOrDown(false);
            this.Focus();
        }

        /// <summary>
        /// Each direction is gated by its own enable flag, and a disabled direction is dropped
        /// silently. The text is never changed here; the UpDownClick subscriber decides what a step
        /// does.
        /// </summary>
        private void InvokeUpOrDown(bool isUp = true)
        {
            if (isUp && IsEnableUp)
            {
                UpDownClick?.Invoke(this, true);
            }
            if (!isUp && IsEnableDown)
            {
                UpDownClick?.Invoke(this, false);
            }
        }

        private bool _isLastSelectAll = false;

        /// <summary>
        /// Text containing a '.' goes to the decimal path, and anything else goes to the integer
        /// path.
        /// </summary>
        private void ClearHeadZero()
        {
            if (this.Text.Contains("."))
            {
                ClearDoubleHeadZero();
            }
            else
            {
                ClearNumberHeadZero();
            }
        }

        /// <summary>
        /// 去除数值头部0 
        /// </summary>
        private void ClearNumberHeadZero()
        {
            // '007' parses to 7 and becomes '7', and '00' becomes '0'. A lone '0' is skipped by
            // the length check. Text that long.TryParse rejects, such as '0x' or a value beyond
            // the long range, stays as typed.
            if (this.Text.Length > 1 && this.Text.StartsWith("0"))
            {
                if (long.TryParse(this.Text, out long result))
                {
                    this.Text = result.ToString();
                }
            }
        }

        /// <summary>
        /// 去除小数头部0
        /// </summary>
        private void ClearDoubleHeadZero()
        {
            var index = this.Text.IndexOf('.');
            if (index < 0 || index > this.Text.Length)
            {
                return;
            }

            // finIndex is the position just after the first '0'. If that character is '.', as in
            // '0.5' or '10.5', the text is left alone, and '1.50' returns because finIndex reaches
            // the end. '00.5' passes both checks and is reparsed into '0.5', and '01.50' becomes
            // '1.5'. With no '0' at all, IndexOf gives -1 and finIndex becomes 0, so the whole
            // text is reparsed and '12.5' stays '12.5'.
            var finIndex = this.Text.IndexOf('0') + 1;
            if (finIndex < 0 || finIndex >= this.Text.Length)
            {
                return;
            }
            if (this.Text.Substring(finIndex, 1) == ".")
            {
                return;
            }
            if (double.TryParse(this.Text, out double result))
            {
                this.Text = result.ToString();
            }
        }
        private Func<string, ResultInfo> ValidateRule;
        /// <summary>
        /// Checks the current text at once, so a warning appears without waiting for the next edit.
        /// Passing null stops later checks but leaves any current warning in place.
        /// </summary>
        public void SetValidateRule(Func<string, ResultInfo> funcRule)
        {
            this.ValidateRule = funcRule;
            InvokeValidateRule();
        }
        /// <summary>
        /// A rule returning IsError sets the warning and its message; otherwise both are cleared.
        /// With no rule, or with EnableValidateRule off, nothing changes.
        /// </summary>
        public void InvokeValidateRule()
        {
            if (ValidateRule == null || !EnableValidateRule)
            {
                return;
            }
            // The rule receives the raw text, which may be empty. It must return a non-null
            // ResultInfo, because IsError is read without a check.
            var result = ValidateRule(this.Text);
            if (result.IsError)
            {
                this.IsWarning = true;
                this.WarningText = result.ErrorMsg;
            }
            else
            {
                this.IsWarning = false;
                this.WarningText = null;
            }
        }
    }
}
