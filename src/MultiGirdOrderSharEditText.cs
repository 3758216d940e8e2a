/*
 * A text box for entering an account's per-order share count, a whole number from 0 to 999.
 * Keystrokes with a decimal point or out of range are blocked before they land. Empty, unparseable
 * or zero text is reset to a selected "0". When focus leaves, the number is sent to
 * TradeAccountManager for the bound BrokerAccount and, on success, stored in OrderShare. The box
 * focuses itself when loaded visible and selects all its text when it gains focus.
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
    public class MultiGirdOrderSharEditText : TextBox
    {
        /// <summary>
        /// 每份下单份数
        /// </summary>
        public static readonly DependencyProperty OrderShareProperty =
            DependencyProperty.Register("OrderShare", typeof(int), typeof(MultiGirdOrderSharEditText), new PropertyMetadata(0));

        /// <summary>
        /// Written only after the account manager accepts a value on focus loss. The default is 0.
        /// </summary>
        public int OrderShare
        {
            get { return (int)GetValue(OrderShareProperty); }
            set { SetValue(OrderShareProperty, value); }
        }

        /// <summary>
        /// 多网格批量下单账号
        /// </summary>
        public static readonly DependencyProperty MultiGirdIntegerInputTextBrokerAccountProperty =
            DependencyProperty.Register(nameof(MultiGirdIntegerInputTextBrokerAccount), typeof(BrokerAccount), typeof(MultiGirdOrderSharEditText), new PropertyMetadata(null));

        public BrokerAccount MultiGirdIntegerInputTextBrokerAccount
        {
            get { return (BrokerAccount)GetValue(MultiGirdIntegerInputTextBrokerAccountProperty); }
            set { SetValue(MultiGirdIntegerInputTextBrokerAccountProperty, value); }
        }

        public MultiGirdOrderSharEditText()
        {
            var style = ResourcesManager.Current.TradeResources["MultiGirdIntegerInputTextStyle"] as Style;
            this.Resources.Add(typeof(TextBox), style);
            this.SetResourceReference(StyleProperty, typeof(TextBox));
            //根据键盘输入事件限制文本长度
            this.PreviewTextInput += new TextCompositionEventHandler(MultiGirdNumInputText_PreviewTextInput);
            this.TextChanged += new TextChangedEventHandler(MultiGirdNumInputText_TextChanged);
            // These use the routed LostFocus and GotFocus events, not the keyboard-focus events.
            this.LostFocus += MultiGirdOrderSharEditText_LostFocus;
            this.GotFocus += MultiGirdOrderSharEditText_GotFocus;
            this.Loaded += MultiGirdOrderSharEditText_Loaded;
            // Five characters cover any accepted whole number up to 999.
            this.MaxLength = 5;
            this.SetSelectionAllOnGotFocus(this);
        }

        private void MultiGirdOrderSharEditText_Loaded(object sender, RoutedEventArgs e)
        {
            // Focuses the box on load only when it is visible.
            if (this.IsVisible)
            {
                this.Focus();
                e.Handled = true;
            }
        }

        private void MultiGirdOrderSharEditText_GotFocus(object sender, RoutedEventArgs e)
        {
            this.SelectAll();
        }

        /// <summary>
        /// 获得焦点全选
        /// </summary>
        /// <date>2015-11-04</date>
        private void SetSelectionAllOnGotFocus(TextBox textbox)
        {
            // The first click into an unfocused box focuses it and swallows the press, so the
            // caret does not replace the selection. On gaining focus it selects all and detaches;
            // losing focus attaches it again.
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

        /// <summary>
        /// 判断文字输入框的值
        /// </summary>
        /// <date>2015-11-04</date
        private void MultiGirdNumInputText_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            int number;
            // Empty or unparseable text becomes a selected "0". Example: deleting the last digit
            // leaves "0" ready to be overwritten.
            if (!int.TryParse(textbox.Text, out number))
            {
                textbox.Text = "0";
                // Selected, so that the next digit typed replaces the 0 instead of going before it.
                textbox.SelectAll();
                number = 0;
            }
            else
            {
                // A parsed zero such as "00" is normalised to "0" and selected.
                if (number == 0)
                {
                    textbox.Text = "0";
                    textbox.SelectAll();
                    number = 0;
                }
            }
        }

        private void MultiGirdOrderSharEditText_LostFocus(object sender, RoutedEventArgs e)
        {
            int orderMultiple;
            // If the manager reports an error, OrderShare keeps its previous value and the text is
            // left as typed.
            if (int.TryParse(this.Text, out orderMultiple))
            {
                var result = TradeAccountManager.SetAccountUserOrderShare(MultiGirdIntegerInputTextBrokerAccount, orderMultiple);
                if (!result.IsError)
                {
                    OrderShare = orderMultiple;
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
            // The check uses the text as it would look after the typed characters replace the
            // selection at the caret.
            var strInput = textbox.Text.Remove(textbox.SelectionStart, textbox.SelectionLength).Insert(textbox.SelectionStart, e.Text);
            double number;
            if (!double.TryParse(strInput, out number))
            {
                e.Handled = true;
                return;
            }

            // Any decimal point is refused, so only whole numbers get through.
            if (strInput.Contains("."))
            {
                e.Handled = true;
                return;
            }
            // Example: "99" plus a typed "9" gives "999", which is accepted; "1000" is rejected.
            if (number < 0 || number > 999)
            {
                e.Handled = true;
                return;
            }
        }
    }
}
