/*
 * A text box for entering an account's order multiple, a number from 0 to 999 with at most one
 * decimal place. Keystrokes are checked before they land. TextChanged turns non-empty text that
 * cannot be parsed into "0". When keyboard focus leaves, the value is sent to TradeAccountManager
 * for the bound BrokerAccount. If that succeeds, the value is written back, formatted, into
 * OrderMultiple and the text. The box focuses itself when loaded visible and selects all its text
 * whenever it gains focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flight.Base;
using Flight.TradeCenter;
using Hevo.UI;

namespace Flight.FutureTrader
{
    public class MultiGirdOrderMultipleEditText : TextBox
    {
        /// <summary>
        /// 下单倍数
        /// </summary>
        public static readonly DependencyProperty OrderMultipleProperty =
            DependencyProperty.Register("OrderMultiple", typeof(string), typeof(MultiGirdOrderMultipleEditText), new PropertyMetadata(null));

        /// <summary>
        /// Written only after the account manager accepts a value on focus loss. It holds "0" for
        /// zero and one decimal place otherwise.
        /// </summary>
        public string OrderMultiple
        {
            get { return (string)GetValue(OrderMultipleProperty); }
            set { SetValue(OrderMultipleProperty, value); }
        }

        /// <summary>
        /// 多网格批量下单账号
        /// </summary>
        public static readonly DependencyProperty MultiGirdNumInputTextBrokerAccountProperty =
            DependencyProperty.Register(nameof(MultiGirdNumInputTextBrokerAccount), typeof(BrokerAccount), typeof(MultiGirdOrderMultipleEditText), new PropertyMetadata(null));

        public BrokerAccount MultiGirdNumInputTextBrokerAccount
        {
            get { return (BrokerAccount)GetValue(MultiGirdNumInputTextBrokerAccountProperty); }
            set { SetValue(MultiGirdNumInputTextBrokerAccountProperty, value); }
        }

        public MultiGirdOrderMultipleEditText()
        {
            var style = ResourcesManager.Current.TradeResources["MultiGirdNumInputTextStyle"] as Style;
            this.Resources.Add(typeof(TextBox), style);
            this.SetResourceReference(StyleProperty, typeof(TextBox));
            //根据键盘输入事件限制文本长度
            this.PreviewTextInput += new TextCompositionEventHandler(MultiGirdNumInputText_PreviewTextInput);
            this.TextChanged += new TextChangedEventHandler(MultiGirdNumInputText_TextChanged);
            this.LostKeyboardFocus += MultiGirdOrderMultipleEditText_LostFocus;
            this.GotKeyboardFocus += MultiGirdOrderMultipleEditText_GotFocus;
            this.Loaded += MultiGirdOrderMultipleEditText_Loaded;
            // Five characters are enough for the largest accepted input, such as "999.9".
            this.MaxLength = 5;
            this.SetSelectionAllOnGotFocus(this);
        }

        private void MultiGirdOrderMultipleEditText_Loaded(object sender, RoutedEventArgs e)
        {
            // Focuses the box on load only when it is visible.
            if (this.IsVisible)
            {
                this.Focus();
                e.Handled = true;
            }
        }

        private void MultiGirdOrderMultipleEditText_GotFocus(object sender, RoutedEventArgs e)
        {
            this.SelectAll();
        }

        /// <summary>
        /// 判断文字输入框的值
        /// </summary>
        /// <date>2015-11-04</date
        private void MultiGirdNumInputText_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            decimal number = 0;
            // Empty text is allowed so the box can be cleared while typing. Any other text that
            // cannot be parsed becomes "0".
            if (!decimal.TryParse(textbox.Text, out number) && !string.IsNullOrEmpty(textbox.Text))
            {
                textbox.Text = "0";
            }
        }

        /// <summary>
        /// 获得焦点全选
        /// </summary>
        /// <date>2015-11-04</date>
        private void SetSelectionAllOnGotFocus(TextBox textbox)
        {
            // The first click into an unfocused box focuses it and swallows the mouse press, so
            // the press cannot move the caret and undo the select-all. On gaining focus, the
            // handler selects all and is detached; it is attached again on losing focus. Clicks
            // made while the box already has focus therefore act normally.
            MouseButtonEventHandler OnPreviewMouseDown = delegate (object sender, MouseButtonEventArgs e)
            {
                textbox.Focus();
                e.Handled = true;
            };
            RoutedEventHandler OnLostFocus = delegate (object sender, RoutedEventArgs e)
            {
                textbox.PreviewMouseDown += OnPreviewMouseDown;
            };
            RoutedEventHandler OnGetFocus = delegate (object sender, RoutedEventArgs e)
            {
                textbox.SelectAll();
                textbox.PreviewMouseDown -= OnPreviewMouseDown;
            };

            textbox.PreviewMouseDown += OnPreviewMouseDown;
            textbox.LostFocus += OnLostFocus;
            textbox.GotFocus += OnGetFocus;
        }

        private void MultiGirdOrderMultipleEditText_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal orderMultiple;
            if (decimal.TryParse(this.Text, out orderMultiple))
            {
                // Only a parsed value reaches the account manager. If the manager reports an
                // error, OrderMultiple and the text stay as they were.
                var result = TradeAccountManager.SetAccountUserOrderMultiple(MultiGirdNumInputTextBrokerAccount, orderMultiple);
                if (!result.IsError)
                {
                    // Examples: 2 gives "2.0", 1.5 gives "1.5", and 0 gives "0".
                    OrderMultiple = orderMultiple == 0 ? "0" : orderMultiple.ToString("f1");
                    this.Text = OrderMultiple;
                }
            }
            else
            {
                // For empty or unparseable text, 0 is stored. A failed TryParse leaves
                // orderMultiple at 0, so the text becomes "0".
                var result = TradeAccountManager.SetAccountUserOrderMultiple(MultiGirdNumInputTextBrokerAccount, 0);
                if (!result.IsError)
                {
                    OrderMultiple = orderMultiple == 0 ? "0" : orderMultiple.ToString("f1");
                    this.Text = OrderMultiple;
                }
            }
        }

        /// <summary>
        /// 输入控制函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MultiGirdNumInputText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox == null)
                return;

            // The check is run on the text as it would look after the insert. Replaced selected
            // text is removed first.
            var strInput = textbox.Text.Remove(textbox.SelectionStart, textbox.SelectionLength).Insert(textbox.SelectionStart, e.Text);
            double number;
            if (!double.TryParse(strInput, out number))
            {
                e.Handled = true;
                return;
            }

            // At most one digit is allowed after the point. Example: "12.3" plus a typed "4" gives
            // "12.34", which is rejected. "12." is still accepted.
            if (strInput.Split('.').Length > 1 && strInput.Split('.')[1].Length > 1)
            {
                e.Handled = true;
                return;
            }

            // The value must stay between 0 and 999. Example: "99" plus a typed "9" gives "999",
            // which is accepted, but "1000" is rejected.
            if (number < 0 || number > 999)
            {
                e.Handled = true;
                return;
            }
        }
    }
}
