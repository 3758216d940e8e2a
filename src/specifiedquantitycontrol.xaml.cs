/*
 * Edits one specified-quantity entry (hand count and key) held in the shared SpecifiedQuantitys
 * list. The constructor fixes the order kind to Specified, bounds the hand box with
 * SetMaxAndMin(999999, 1), loads the fields only when an entry is passed, and runs Init, which
 * wires the handlers and registers the entry through UpdateKeyConfig. The same entry object then
 * goes to SetParentKeyboardConfig. Each edit writes into the entry and saves at once, and deleting
 * removes it, saves and calls DeleteKeyInputControl.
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
    /// SpecifiedQuantityControl.xaml 的交互逻辑
    /// </summary>
    public partial class SpecifiedQuantityControl : BaseKeyControl
    {
        Privotec.Interface.SpecifiedQuantity _specifiedQuantity = new Privotec.Interface.SpecifiedQuantity();

        public SpecifiedQuantityControl(Privotec.Interface.SpecifiedQuantity specifiedQuantity)
        {
            _keyBoardOrderEnum = Privotec.Interface.KeyBoardOrder.Specified;
            InitializeComponent();
            baselinePositionCtl.SetMaxAndMin(999999, 1);

            // With null, the fresh default entry is kept, and Init still adds it to the shared
            // list.
            if (specifiedQuantity != null)
            {
                _specifiedQuantity = specifiedQuantity;

                baselinePositionCtl.Text = _specifiedQuantity.Hands.ToString();

                this.txtKey.Text = _specifiedQuantity.Key;
            }
            // Must follow the field assignment, so UpdateKeyConfig registers the caller's entry
            // rather than the default one.
            Init();
            SetParentKeyboardConfig(_specifiedQuantity);
            this.Loaded += SpecifiedQuantityControl_Loaded;
        }

        private void SpecifiedQuantityControl_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Keyboard.Focus(this.txtKey.KeyBoardInputTextBox);
        }

        private void Init()
        {
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(txtKey, false);
            baselinePositionCtl.TextBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;

            txtKey.KeyBoardInputTextBox.PreviewKeyDown += TxtKey_PreviewKeyDown;
            txtKey.KeyBoardInputTextBox.LostKeyboardFocus += TxtKey_LostKeyboardFocus;
            txtKey.KeyBoardInputTextBox.TipMessage = "键值冲突,请重新设置";
            txtKey.SetMarkContent("请输入键值");

            UpdateKeyConfig();
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txtHand = (sender as System.Windows.Controls.TextBox);
            int hand;
            // A non-integer such as "" or "abc" leaves Hands unchanged and skips the save.
            if (int.TryParse(txtHand.Text, out hand))
            {
                _specifiedQuantity.Hands = hand;
                Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            }

        }

        private void TxtKey_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txtKey = sender as System.Windows.Controls.TextBox;
            // An unchanged key returns early, so leaving the box without editing writes nothing.
            if (txtKey.Text.Equals(_specifiedQuantity.Key))
            {
                return;
            }
            // Example: if another entry already uses "F4", IsKeyRepeat is true and this entry is
            // saved with an empty key.
            if (IsKeyRepeat(txtKey.Text))
            {
                txtKey.Text = string.Empty;
            }
            _specifiedQuantity.Key = txtKey.Text;
            Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
        }

        private void UpdateKeyConfig()
        {
            var sourceSpecifiedQuantitys = Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys.SpecifiedQuantitys;
            // Contains keeps an entry that is already listed from being added twice.
            if (!sourceSpecifiedQuantitys.Contains(_specifiedQuantity))
            {
                sourceSpecifiedQuantitys.Add(_specifiedQuantity);
                Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            }
        }

        private void iconDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var sourceSpecifiedQuantitys = Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys.SpecifiedQuantitys;
            // The save and DeleteKeyInputControl run even when the entry was not found.
            if (sourceSpecifiedQuantitys.Contains(_specifiedQuantity))
            {
                sourceSpecifiedQuantitys.Remove(_specifiedQuantity);
            }
            Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            DeleteKeyInputControl();
        }

    }
}
