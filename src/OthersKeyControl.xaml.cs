/*
 * Editor row for one OtherTradeBoardKey. It shows the entry's key and the description of its enum
 * value, and registers the entry in the shared OtherTradeBoardKeys list. It rewrites the saved
 * keyboard config whenever a changed key is committed or the row is deleted. Key presses go
 * through the base class's PreviewKeyDown handler, and the key is written back to the entry only
 * when the box loses focus.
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
    /// OthersKeyControl.xaml 的交互逻辑
    /// </summary>
    public partial class OthersKeyControl : BaseKeyControl
    {
        private OtherTradeBoardKey _otherTradeBoardKey = new OtherTradeBoardKey();

        public OthersKeyControl(OtherTradeBoardKey otherTradeBoardKey)
        {
            // Set first so DeleteBuySellControl reports this row's kind.
            _keyBoardOrderEnum = KeyBoardOrder.方向买卖;
            InitializeComponent();
            // With null, the fresh default entry created by the field initialiser is used, and
            // both text boxes keep their initial content.
            if (otherTradeBoardKey != null)
            {
                _otherTradeBoardKey = otherTradeBoardKey;
                txtKey.Text = _otherTradeBoardKey.Key;
                txtName.Text = _otherTradeBoardKey.KeyBoardOrderEnum.GetDescription();
            }
            Init();
            // Passed after Init so the base class can exclude this entry's own key from conflict
            // tips.
            SetParentKeyboardConfig(_otherTradeBoardKey);
        }

        private void Init()
        {
            // Turning off the input method keeps IME composition from intercepting the keys the
            // user presses.
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(txtKey, false);
            txtKey.KeyBoardInputTextBox.PreviewKeyDown += TxtKey_PreviewKeyDown;
            txtKey.KeyBoardInputTextBox.LostKeyboardFocus += TxtKey_LostKeyboardFocus;
            txtKey.KeyBoardInputTextBox.TipMessage = "键值冲突,请重新设置";
            txtKey.SetMarkContent("请输入键值");
            this.UpdateConfig();
        }

        private void TxtKey_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            var box = sender as TextBox;
            // Returning when the key is unchanged skips saving, and also avoids IsKeyRepeat
            // matching this entry against itself.
            if (box.Text.Equals(_otherTradeBoardKey.Key))
            {
                return;
            }
            // A conflicting key is cleared before it is stored, so the entry is saved with an
            // empty key rather than a duplicate.
            if (this.IsKeyRepeat(box.Text))
            {
                box.Text = string.Empty;
            }
            _otherTradeBoardKey.Key = box.Text;
            KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();

        }

        private void UpdateConfig()
        {
            // Adding only when absent keeps the same entry from appearing twice in the list if a
            // row is built for it again.
            if (!KeyBoradTradeManager.KeyBoardOrderKeys.OtherTradeBoardKeys.Contains(_otherTradeBoardKey))
            {
                KeyBoradTradeManager.KeyBoardOrderKeys.OtherTradeBoardKeys.Add(_otherTradeBoardKey);
                KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            }
        }

        private void iconDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (KeyBoradTradeManager.KeyBoardOrderKeys.OtherTradeBoardKeys.Contains(_otherTradeBoardKey))
            {
                KeyBoradTradeManager.KeyBoardOrderKeys.OtherTradeBoardKeys.Remove(_otherTradeBoardKey);
            }
            // Saves even if the entry was not in the list, then raises the deletion event for the
            // owner.
            KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            this.DeleteKeyInputControl();
        }
    }
}
