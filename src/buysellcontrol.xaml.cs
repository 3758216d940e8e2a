/*
 * Edits one keyboard order entry, either a purchase limit or a sell limit depending on which
 * constructor is called, and keeps it registered in KeyBoradTradeManager.KeyBoardOrderKeys. Each
 * constructor loads the entry's open/close mode, order type and key into the UI, then Init wires
 * the handlers and adds the entry to the matching shared list. Every edit writes straight into the
 * entry object and calls SaveKeyBoardOrderKeysConfig, so there is no separate save step. The key
 * box captures one key per press, showing the conflict tip when IsKeyRepeat reports a clash, and
 * when focus leaves it clears a key that still clashes. Deleting removes the entry from its list,
 * saves and calls DeleteKeyInputControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;

namespace Flight.FutureTrader
{
    /// <summary>
    /// BuySellControl.xaml 的交互逻辑
    /// </summary>
    public partial class BuySellControl : BaseKeyControl
    {
        /// <summary>
        /// Replaced by the caller's entry in purchase mode. In sell mode it stays a fresh default,
        /// but its Key is still part of the comparison in TxtKey_LostKeyboardFocus.
        /// </summary>
        Privotec.Interface.Purchaselimit _purchaselimit = new Privotec.Interface.Purchaselimit();

        Privotec.Interface.SellLimit _sellLimit = new Privotec.Interface.SellLimit();

        public BuySellControl(Privotec.Interface.KeyBoardOrder keyBoardOrderEnum, Privotec.Interface.Purchaselimit purchaselimit)
        {
            InitializeComponent();
            _keyBoardOrderEnum = keyBoardOrderEnum;
            if (purchaselimit != null)
            {
                _purchaselimit = purchaselimit;
            }
            // SelectedValue is the enum's integer value, so the combo items must carry matching
            // integers. These are set before Init attaches the SelectionChanged handlers, so
            // loading the values triggers no save.
            this.OpenCloseComboBox.SelectedValue = Convert.ToInt32(_purchaselimit.OpenOrCloseEnum);
            this.keyBoarOrderTypeComboBox.SelectedValue = Convert.ToInt32(_purchaselimit.OrderTypeEnum);
            this.txtKey.Text = _purchaselimit.Key;
            // Init must come after the field assignment, because AddConfig registers whichever
            // entry object the field holds at that moment.
            Init();
            this.Loaded += BuySellControl_Loaded;
        }

        private void BuySellControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is requested on Loaded, once the control is in the visual tree, so the user
            // can press a key right away.
            System.Windows.Input.Keyboard.Focus(this.txtKey.KeyBoardInputTextBox);
        }

        /// <summary>
        /// Sell-mode counterpart of the purchase constructor, with the same order of steps applied
        /// to _sellLimit.
        /// </summary>
        public BuySellControl(Privotec.Interface.KeyBoardOrder keyBoardOrderEnum, Privotec.Interface.SellLimit sellLimit)
        {
            InitializeComponent();
            _keyBoardOrderEnum = keyBoardOrderEnum;
            if (sellLimit != null)
            {
                _sellLimit = sellLimit;
            }
            this.OpenCloseComboBox.SelectedValue = Convert.ToInt32(_sellLimit.OpenOrCloseEnum);
            this.keyBoarOrderTypeComboBox.SelectedValue = Convert.ToInt32(_sellLimit.OrderTypeEnum);
            this.txtKey.Text = _sellLimit.Key;
            Init();
            this.Loaded += BuySellControl_Loaded;
        }

        private void Init()
        {
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(txtKey, false);
            OpenCloseComboBox.SelectionChanged += OpenCloseComboBox_SelectionChanged;
            keyBoarOrderTypeComboBox.SelectionChanged += keyBoarOrderTypeComboBox_SelectionChanged;

            // Hooked on the inner box's preview event so the handler runs before the TextBox
            // processes the key.
            txtKey.KeyBoardInputTextBox.PreviewKeyDown += TxtKey_PreviewKeyDown;
            txtKey.KeyBoardInputTextBox.LostKeyboardFocus += TxtKey_LostKeyboardFocus;
            txtKey.KeyBoardInputTextBox.TipMessage = "键值冲突,请重新设置";
            txtKey.SetMarkContent("请输入键值");

            AddConfig();

            // The question icon is visible only while the active entry's mode is Open; the combo
            // handler applies the same rule after each change.
            this.iconQuestion.Visibility = _keyBoardOrderEnum == Privotec.Interface.KeyBoardOrder.PurchaseLimits ? (_purchaselimit.OpenOrCloseEnum==Privotec.Interface.OpenOrClose.Open?Visibility.Visible:Visibility.Hidden):(_sellLimit.OpenOrCloseEnum==Privotec.Interface.OpenOrClose.Open?Visibility.Visible:Visibility.Hidden);
        }

        private void TxtKey_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txtKey = sender as System.Windows.Controls.TextBox;
            // An unchanged key saves nothing. Example: the entry holds "F1" and the user leaves
            // with "F1" still shown, so the method returns here.
            if (txtKey.Text.Equals(_purchaselimit.Key) || txtKey.Text.Equals(_sellLimit.Key))
            {
                return;
            }
            // A clashing key is stored as empty rather than duplicated. Example: if
            // IsKeyRepeat("F2") is true, the box is cleared and the Key below becomes "".
            if (IsKeyRepeat(txtKey.Text))
            {
                txtKey.Text = string.Empty;
            }
            if (_keyBoardOrderEnum == Privotec.Interface.KeyBoardOrder.PurchaseLimits)
            {
                _purchaselimit.Key = txtKey.Text;
            }
            else
            {
                _sellLimit.Key = txtKey.Text;
            }
            Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
        }

        private void TxtKey_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var txtKey = sender as System.Windows.Controls.TextBox;
            // Backspace clears the whole key, not one character. The method returns before
            // e.Handled is set, so the now-empty box still receives the key.
            if (e.Key == System.Windows.Input.Key.Back)
            {
                txtKey.Text = string.Empty;
                return;
            }
            string inputKey;
            // When GetInputString yields nothing, the text stays as it was, but the key is still
            // marked handled below.
            if (GetInputString(e.Key, out inputKey))
            {
                // The conflict check runs only when the new key differs both from the text shown
                // and from the saved key. Pressing the same key again, or the saved key, leaves
                // the tip in its current state.
                if (!inputKey.Equals(txtKey.Text) && !inputKey.Equals(_keyBoardOrderEnum == Privotec.Interface.KeyBoardOrder.PurchaseLimits ? _purchaselimit.Key : _sellLimit.Key))
                {
                    if (!IsKeyRepeat(inputKey))
                    {
                        this.txtKey.KeyBoardInputTextBox.CloseOrOpenTips(false);
                    }
                    else
                    {
                        this.txtKey.KeyBoardInputTextBox.CloseOrOpenTips(true);
                    }
                }
                txtKey.Text = inputKey;
                // Selecting the captured key highlights it in the box.
                txtKey.SelectAll();
            }
            // Marking each key handled stops the TextBox from inserting characters itself, so only
            // the string from GetInputString appears.
            e.Handled = true;
        }

        private void OpenCloseComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as System.Windows.Controls.ComboBox;

            // Enum.Parse accepts the numeric string form, e.g. "1" becomes the OpenOrClose member
            // whose value is 1.
            var openOrCloseEnum = (Privotec.Interface.OpenOrClose)Enum.Parse(typeof(Privotec.Interface.OpenOrClose), comboBox.SelectedValue?.ToString());

            if (_keyBoardOrderEnum == Privotec.Interface.KeyBoardOrder.PurchaseLimits)
            {
                _purchaselimit.OpenOrCloseEnum = openOrCloseEnum;
            }
            else
            {
                _sellLimit.OpenOrCloseEnum = openOrCloseEnum;
            }

            this.iconQuestion.Visibility = openOrCloseEnum == Privotec.Interface.OpenOrClose.Open ? Visibility.Visible : Visibility.Hidden;


            Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
        }

        private void keyBoarOrderTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as System.Windows.Controls.ComboBox;
            if (_keyBoardOrderEnum == Privotec.Interface.KeyBoardOrder.PurchaseLimits)
            {
                _purchaselimit.OrderTypeEnum = (Privotec.Interface.KeyBoardOrderType)Enum.Parse(typeof(Privotec.Interface.KeyBoardOrderType), comboBox.SelectedValue.ToString());
            }
            else
            {
                _sellLimit.OrderTypeEnum = (Privotec.Interface.KeyBoardOrderType)Enum.Parse(typeof(Privotec.Interface.KeyBoardOrderType), comboBox.SelectedValue.ToString());
            }
            Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
        }

        private void AddConfig()
        {
            if (_keyBoardOrderEnum == Privotec.Interface.KeyBoardOrder.PurchaseLimits)
            {
                // Contains keeps an entry that is already listed from being added again, and a
                // save happens only when something is actually added.
                if (!Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys.Purchaselimits.Contains(_purchaselimit))
                {
                    Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys.Purchaselimits.Add(_purchaselimit);
                    Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
                }
            }
            else
            {
                var sourceSellLimit = Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys.SellLimits;
                if (!sourceSellLimit.Contains(_sellLimit))
                {
                    sourceSellLimit.Add(_sellLimit);
                    Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
                }

            }
        }

        private void iconDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_keyBoardOrderEnum == Privotec.Interface.KeyBoardOrder.PurchaseLimits)
            {
                var sourcesPurchaselimit = Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys.Purchaselimits;
                // The removal is skipped if the entry is not in the list, but the save and
                // DeleteKeyInputControl run either way.
                if (sourcesPurchaselimit.Contains(_purchaselimit))
                {
                    sourcesPurchaselimit.Remove(_purchaselimit);
                }
            }
            else
            {
                var sellLimit = Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys.SellLimits;
                if (sellLimit.Contains(_sellLimit))
                {
                    sellLimit.Remove(_sellLimit);
                }
            }
            Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            DeleteKeyInputControl();
        }
    }
}
