/*
 * A TextBox that captures a single key assignment and can show a tip popup above itself when that
 * key conflicts. CloseOrOpenTips is the one switch: it sets IsConflict and opens or closes the
 * popup, and it copies TipMessage into the tip text only when the popup opens from closed. Losing
 * keyboard focus always hides the tip and clears IsConflict. The constructor applies a style from
 * the trade resources, turns off the input method editor and builds the popup content around the
 * tip TextBlock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Privotec.UI;

namespace Flight.FutureTrader
{
    public class KeyBoardInputTextBox : TextBox
    {
        /// <summary>
        /// CloseOrOpenTips keeps this equal to the last show/hide request, so a style can bind to
        /// it; the default is false.
        /// </summary>
        public static readonly DependencyProperty IsConflictProperty =
            DependencyProperty.Register("IsConflict", typeof(bool), typeof(KeyBoardInputTextBox), new PropertyMetadata(false));
        /// <summary>
        /// Read only when the popup opens, so changing it while the tip is visible does not update
        /// the shown text.
        /// </summary>
        public static readonly DependencyProperty TipMessageProperty =
            DependencyProperty.Register("TipMessage", typeof(string), typeof(KeyBoardInputTextBox), new PropertyMetadata(string.Empty));

        public bool IsConflict
        {
            get { return (bool)GetValue(IsConflictProperty); }
            set { SetValue(IsConflictProperty, value); }
        }
        public string TipMessage
        {
            get { return (string)GetValue(TipMessageProperty); }
            set { SetValue(TipMessageProperty, value); }
        }

        /// <summary>
        /// The text element inside the popup child; its Text is refreshed from TipMessage each time
        /// the popup goes from closed to open.
        /// </summary>
        private TextBlock tbTip;

        /// <summary>
        /// 准备提示信息
        /// </summary>
        private Popup _popupTip = new Popup
        {
            AllowsTransparency = true,
            PopupAnimation = PopupAnimation.Slide,
            Placement = PlacementMode.Top,
            StaysOpen = false
        };


        public KeyBoardInputTextBox()
        {
            this.Focusable = true;
            this.TextAlignment = TextAlignment.Center;
            var style = Privotec.UI.ResourcesManager.Current.TradeResources["KeyBoardInputTextBoxStyle"] as Style;
            // Registering the style as this instance's implicit TextBox style and then binding to
            // it by resource reference applies it to this control only, without changing
            // application-wide resources.
            this.Resources.Add(typeof(TextBox), style);
            this.SetResourceReference(TextBox.StyleProperty, typeof(TextBox));
            tbTip = new TextBlock { FontSize = 12 };
            var child = Privotec.Sdk.PopUpTipslHelper.GetTipPopupChild(tbTip, 160, 20);
            // With the input method disabled, key presses arrive as plain key events rather than
            // going through composition.
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(this, false);
            _popupTip.Child = child;
            // Together with Placement Top, this anchors the popup directly above the text box;
            // StaysOpen false also closes it when the user clicks outside.
            _popupTip.PlacementTarget = this;
            // Going through CloseOrOpenTips here also resets IsConflict to false, not just the
            // popup.
            this.LostKeyboardFocus += KeyBoardInputTextBox_LostKeyboardFocus;
        }

        private void KeyBoardInputTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CloseOrOpenTips(false);
        }
        /// <summary>
        /// 关闭或弹出提示
        /// </summary>
        /// <param name="isShow"></param>
        public void CloseOrOpenTips(bool isShow)
        {
            IsConflict = isShow;
            if (isShow)
            {
                // A second show request while the tip is already open leaves the displayed text
                // unchanged.
                if (!_popupTip.IsOpen)
                {
                    tbTip.Text = TipMessage;
                    _popupTip.IsOpen = true;
                }
            }
            else
            {
                _popupTip.IsOpen = false;
            }
        }
    }
}
