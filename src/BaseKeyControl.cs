/*
 * Base class for the key-binding editor rows. A derived control hands its stored key entry to
 * SetParentKeyboardConfig, wires its key text box to TxtKey_PreviewKeyDown, and calls
 * DeleteKeyInputControl when the row is removed. Key presses become text through
 * HotKeyDictionaries.KeyBoardTradeDic in GetInputString. IsKeyRepeat then checks that text against
 * all entries in the six shared lists of KeyBoradTradeManager.KeyBoardOrderKeys to find a
 * conflict.
 */
using Hevo.Common.Extension;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    public abstract class BaseKeyControl : UserControl
    {
        /// <summary>
        /// Raised with this control and its _keyBoardOrderEnum so the owner can remove the row;
        /// derived constructors set that enum value before anything else.
        /// </summary>
        public event Action<BaseKeyControl, KeyBoardOrder> DeleteBuySellControl;
        /// <summary>
        /// The entry this row edits. Its own key is excluded from the conflict tip, so pressing the
        /// key it already has shows no warning.
        /// </summary>
        private KeyboardConfig _keyboardConfig;
        protected KeyBoardOrder _keyBoardOrderEnum;

        public void SetParentKeyboardConfig(KeyboardConfig keyboardConfig)
        {
            _keyboardConfig = keyboardConfig;
        }

        public void DeleteKeyInputControl()
        {
            this.DeleteBuySellControl?.Invoke(this, this._keyBoardOrderEnum);
        }

        public void TxtKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyBoardInputTextBox n = sender as KeyBoardInputTextBox;
            if (n == null)
            {
                return;
            }
            // Backspace clears the box and returns before Handled is set, so it is the only way to
            // empty the key by keyboard.
            if (e.Key == Key.Back)
            {
                n.Text = string.Empty;
                return;
            }
            string text;
            if (this.GetInputString(e.Key, out text))
            {
                // The tip state changes only when the new text differs from both the box and the
                // stored key. For example, pressing the key already shown leaves the tip as it was
                // but still rewrites and reselects the text.
                if (!text.Equals(n.Text))
                {
                    if (!text.Equals(_keyboardConfig?.Key))
                    {
                        if (!IsKeyRepeat(text))
                        {
                            n.CloseOrOpenTips(false);
                        }
                        else
                        {
                            n.CloseOrOpenTips(true);
                        }
                    }
                }
                n.Text = text;
                n.SelectAll();
            }
            // Every key other than Backspace is marked handled, mapped or not, so raw typing never
            // reaches the text box and only mapped keys change its text.
            e.Handled = true;
        }

        public bool GetInputString(Key key, out string text)
        {
            if (HotKeyDictionaries.KeyBoardTradeDic.ContainsKey(key))
            {
                text = HotKeyDictionaries.KeyBoardTradeDic[key];
                return true;
            }
            text = string.Empty;
            return false;
        }

        public bool IsKeyRepeat(string key)
        {
            // Entries with blank keys are skipped, so empty text never counts as a conflict. The
            // lists include the caller's own entry, which is why callers first exclude the stored
            // key.
            if (KeyBoradTradeManager.KeyBoardOrderKeys.Purchaselimits.Find(o => !string.IsNullOrWhiteSpace(o.Key) && o.Key.Equals(key)) != null
                || KeyBoradTradeManager.KeyBoardOrderKeys.SellLimits.Find(o => !string.IsNullOrWhiteSpace(o.Key) && o.Key.Equals(key)) != null
                || KeyBoradTradeManager.KeyBoardOrderKeys.HandPlusOrReduces.Find(o => !string.IsNullOrWhiteSpace(o.Key) && o.Key.Equals(key)) != null
                || KeyBoradTradeManager.KeyBoardOrderKeys.SpecifiedQuantitys.Find(o => !string.IsNullOrWhiteSpace(o.Key) && o.Key.Equals(key)) != null
                || KeyBoradTradeManager.KeyBoardOrderKeys.PlusOrReduceMultiples.Find(o => !string.IsNullOrWhiteSpace(o.Key) && o.Key.Equals(key)) != null
                || KeyBoradTradeManager.KeyBoardOrderKeys.OtherTradeBoardKeys.Find(o => !string.IsNullOrWhiteSpace(o.Key) && o.Key.Equals(key)) != null            )
            {
                return true;
            }
            return false;
        }
    }


}
