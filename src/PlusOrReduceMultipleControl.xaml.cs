/*
 * Editor row for one PlusOrReduceMultiple entry. Besides the hot key handled as in the other rows,
 * it edits the entry's Multiple in a decimal numeric box limited by SetMaxAndMin(100, 0).
 * Construction adds the entry to the shared PlusOrReduceMultiples list. Each committed key or
 * multiple, and each delete, rewrites the saved keyboard config. The key box takes focus once
 * loaded, so a new row can receive a key press right away.
 */
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    /// <summary>
    /// PlusOrReduceMultipleControl.xaml 的交互逻辑
    /// </summary>
    public partial class PlusOrReduceMultipleControl : BaseKeyControl
    {
        private PlusOrReduceMultiple _plusOrReduceMultiple = new PlusOrReduceMultiple();

        public PlusOrReduceMultipleControl(PlusOrReduceMultiple plusOrReduceMultiple)
        {
            // Set first so DeleteBuySellControl reports this row's kind.
            _keyBoardOrderEnum = KeyBoardOrder.加减倍数;
            this.InitializeComponent();
            // The limits and decimal mode are applied before the stored multiple is written into
            // the box.
            BaselinePositionCtl.SetMaxAndMin(100, 0);
            BaselinePositionCtl.TextBox.IsDecimal = true;
            if (plusOrReduceMultiple != null)
            {
                _plusOrReduceMultiple = plusOrReduceMultiple;
                // Concatenating with "" turns the double into its default string form; for
                // example, 1.5 becomes "1.5".
                BaselinePositionCtl.Text = _plusOrReduceMultiple.Multiple+"";
                txtKey.Text = _plusOrReduceMultiple.Key;
            }
            Init();
            SetParentKeyboardConfig(_plusOrReduceMultiple);
            this.Loaded += PlusOrReduceMultipleControl_Loaded;
        }

        private void PlusOrReduceMultipleControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Deferred to Loaded so the box is in the visual tree when focus is requested.
            Keyboard.Focus(txtKey.KeyBoardInputTextBox);
        }

        private void Init()
        {
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(txtKey, false);
            txtKey.KeyBoardInputTextBox.PreviewKeyDown += TxtKey_PreviewKeyDown;
            txtKey.KeyBoardInputTextBox.LostKeyboardFocus += TxtKey_LostKeyboardFocus;
            txtKey.KeyBoardInputTextBox.TipMessage = "键值冲突,请重新设置";
            txtKey.SetMarkContent("请输入键值");
            // Multiple is committed only on losing focus, not on each keystroke.
            BaselinePositionCtl.TextBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            this.UpdateConfig();
        }

        private void TextBox_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            double outDouble;
            // Unparsable text leaves Multiple unchanged and skips saving, while "2.5" stores 2.5
            // and saves. Parsing follows the current culture.
            if (double.TryParse((sender as System.Windows.Controls.TextBox).Text, out outDouble))
            {
                _plusOrReduceMultiple.Multiple = outDouble;
                KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            }
        }

        private void TxtKey_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            var box = sender as TextBox;
            // Returning when the key is unchanged skips saving, and also avoids IsKeyRepeat
            // matching this entry against itself.
            if (box.Text.Equals(_plusOrReduceMultiple.Key))
            {
                return;
            }
            if (this.IsKeyRepeat(box.Text))
            {
                // A conflicting key is cleared before it is stored, so the entry is saved with an
                // empty key rather than a duplicate.
                box.Text = string.Empty;
            }
            _plusOrReduceMultiple.Key = box.Text;
            KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();

        }

        private void UpdateConfig()
        {
            // Adding only when absent keeps the same entry from appearing twice in the list if a
            // row is built for it again.
            if (!KeyBoradTradeManager.KeyBoardOrderKeys.PlusOrReduceMultiples.Contains(_plusOrReduceMultiple))
            {
                KeyBoradTradeManager.KeyBoardOrderKeys.PlusOrReduceMultiples.Add(_plusOrReduceMultiple);
                KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            }
        }

        private void iconDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (KeyBoradTradeManager.KeyBoardOrderKeys.PlusOrReduceMultiples.Contains(_plusOrReduceMultiple))
            {
                KeyBoradTradeManager.KeyBoardOrderKeys.PlusOrReduceMultiples.Remove(_plusOrReduceMultiple);
            }
            // Saves even if the entry was not in the list, then raises the deletion event for the
            // owner.
            KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            this.DeleteKeyInputControl();
        }
    }
}
