/*
 * Edits an account's remark name in a grid, limits its length and rejects a name that another
 * broker account already uses. On every edit, TextChanged checks the text against the account list
 * from TradeAccountManager and opens a popup tip above the box for the length limit or a
 * duplicate. On losing keyboard focus the text is checked again, cleared if it is a duplicate or
 * blank, and saved for GirdEditTextBrokerAccount. The duplicate check and the save need
 * GirdEditTextBrokerAccount to be set; the length warning does not.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Flight.Base;
using Flight.TradeCenter;
using System.Windows.Controls;
using Hevo.UI;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using Hevo.Sdk;

namespace Flight.FutureTrader
{
    public class MultGirdUserNameEditText : TextBox
    {
        private TextBlock _tbTip;

        /// <summary>
        /// The account whose remark this box edits; a matching name that belongs to this same
        /// account does not count as a duplicate.
        /// </summary>
        public BrokerAccount GirdEditTextBrokerAccount
        {
            get { return (BrokerAccount)this.GetValue(GirdEditTextBrokerAccountProperty); }
            set { this.SetValue(GirdEditTextBrokerAccountProperty, value); }
        }

        // Using a DependencyProperty as the backing store for GirdEditTextBrokerAccount.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GirdEditTextBrokerAccountProperty =
            DependencyProperty.Register("GirdEditTextBrokerAccount", typeof(BrokerAccount), typeof(MultGirdUserNameEditText), new PropertyMetadata(null));

        /// <summary>
        /// Character limit. MaxLength is bound to it, and the warning shows once the length reaches
        /// it, so with the default 10 the tenth character opens the tip.
        /// </summary>
        public int WainingCount
        {
            get { return (int)this.GetValue(WainingCountProperty); }
            set { this.SetValue(WainingCountProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WainingCount.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WainingCountProperty =
            DependencyProperty.Register("WainingCount", typeof(int), typeof(MultGirdUserNameEditText), new PropertyMetadata(10));


        /// <summary>
        /// Written by TextChanged whenever the tip opens or closes, so styles or bindings can mark
        /// the box.
        /// </summary>
        public bool IsShowWarning
        {
            get { return (bool)this.GetValue(IsShowWarningProperty); }
            set { this.SetValue(IsShowWarningProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsShowWarning.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsShowWarningProperty =
            DependencyProperty.Register("IsShowWarning", typeof(bool), typeof(MultGirdUserNameEditText), new PropertyMetadata(false));

        /// <summary>
        /// StaysOpen false lets a click elsewhere close the tip; Placement Top puts it above the
        /// PlacementTarget set in the constructor.
        /// </summary>
        Popup _popupTip = new Popup()
        {
            AllowsTransparency = true,
            PopupAnimation = PopupAnimation.Slide,
            Placement = PlacementMode.Top,
            StaysOpen = false
        };


        public MultGirdUserNameEditText()
        {

            this.Focusable = true;
            // The trade style is stored under the TextBox type key in this control's own resources
            // and then applied by resource reference to that key.
            var style = Hevo.UI.ResourcesManager.Current.TradeResources["GirdEditTextStyle"] as Style;
            this.Resources.Add(typeof(TextBox), style);
            this.SetResourceReference(TextBox.StyleProperty, typeof(TextBox));
            this.SetBinding(TextBox.MaxLengthProperty, new Binding("WainingCount") { Source = this });
            // The text uses WainingCount as it is at construction; TextChanged rebuilds it before
            // opening, so a later change to the limit still shows correctly.
            _tbTip = new System.Windows.Controls.TextBlock() { Text = $"不可超过{WainingCount}个字" };
            var child = PopUpTipslHelper.GetTipPopupChild(_tbTip,124,20);
            _popupTip.Child = child;
            _popupTip.PlacementTarget = this;
            this.TextChanged += TextBox_TextChanged;
            this.LostKeyboardFocus += MultGirdUserNameEditText_LostKeyboardFocus;
            this.Loaded += MultGirdUserNameEditText_Loaded;
            this.IsVisibleChanged += GirdEditText_IsVisibleChanged;
            SetSelectionAllOnGotFocus(this);
        }

        private void MultGirdUserNameEditText_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A name held by a different broker account is dropped and whitespace-only text becomes
        /// empty, so an invalid entry is saved as an empty user name.
        /// </summary>
        private void MultGirdUserNameEditText_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.GirdEditTextBrokerAccount != null)
            {
                var account = TradeAccountManager.GetAccounts(string.Empty, null, true)?.Find(o => o.UserName.Equals(this.Text));
                if (account != null && account.BrokerAccount != this.GirdEditTextBrokerAccount)
                {
                    this.Text = string.Empty;
                }

                if (string.IsNullOrWhiteSpace(Text))
                {
                    this.Text = string.Empty;
                }

                TradeAccountManager.SetAccountUserName(GirdEditTextBrokerAccount, this.Text);
            }
        }

        /// <summary>
        /// Makes a click into an unfocused box select all its text. The mouse-down handler focuses
        /// the box and swallows the click so caret placement cannot undo the selection. GotFocus
        /// selects all and unhooks that handler, so clicks inside a focused box behave normally,
        /// and LostFocus hooks it again.
        /// </summary>
        private void SetSelectionAllOnGotFocus(TextBox textbox)
        {
            MouseButtonEventHandler OnPreviewMouseDown = (sender, e) =>
            {
                textbox.Focus();//获取焦点
                e.Handled = true;//表明此处理结束。整个事件结束,不再传播。
            };

            RoutedEventHandler OnLostFocus = (sender, e) =>
            {
                //失去焦点的时候注册点击全选（以便能够获得焦点）
                textbox.PreviewMouseDown += OnPreviewMouseDown;
            };

            RoutedEventHandler OnSelectAll = (sender, e) =>
            {
                textbox.SelectAll();
                //全选的话说明一已经点了，那么不再需要MouseDown全选
                textbox.PreviewMouseDown -= OnPreviewMouseDown;
            };

            textbox.PreviewMouseDown += OnPreviewMouseDown;
            textbox.LostFocus += OnLostFocus;
            textbox.GotFocus += OnSelectAll;
        }
        /// <summary>
        /// Hiding the box also closes the tip, so it does not stay over other content.
        /// </summary>
        private void GirdEditText_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                _popupTip.IsOpen = false;
            }
        }
        /// <summary>
        /// The length check wins first, then a duplicate name held by another broker account;
        /// otherwise the tip closes. Example: with limit 10 and a 4-character name owned by another
        /// account, the duplicate tip opens.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as MultGirdUserNameEditText;

            var accountUserName = TradeAccountManager.GetAccounts(string.Empty, null, true)?.Find(o => o.UserName.Equals(textBox.Text));

            if (textBox.Text.Length >= this.WainingCount)
            {
                textBox.IsShowWarning = true;
                // An already open tip keeps its text, so moving from one warning to the other
                // keeps the first wording until the tip closes.
                if (!_popupTip.IsOpen)
                {
                    _tbTip.Text = $"不可超过{WainingCount}个字";
                    _popupTip.IsOpen = true;
                }
            }

            else if (accountUserName != null && !string.IsNullOrEmpty(textBox.Text) && this.GirdEditTextBrokerAccount != null && accountUserName.BrokerAccount != this.GirdEditTextBrokerAccount)
            {
                textBox.IsShowWarning = true;
                if (!_popupTip.IsOpen)
                {
                    _tbTip.Text = "不可与其它账户备注重复";
                    _popupTip.IsOpen = true;
                }
            }
            else
            {
                textBox.IsShowWarning = false;
                _popupTip.IsOpen = false;
            }
        }
    }


}
