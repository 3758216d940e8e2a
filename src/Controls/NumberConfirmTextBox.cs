/*
 * Guards numeric edits with a confirmation popup. When keyboard focus leaves and the text differs
 * from the last accepted value, the box either accepts it silently or, if ConfirmWhenTextChanged
 * is set, shows the tip below itself and locks typing and the spin buttons. The tip's answer then
 * restores the previous text, or accepts the new text and raises TextChangeConfirmed. The tip is
 * built and attached to the popup on Loaded.
 */
using System;
using System.Windows.Controls;

namespace Flight.FutureTrader.Controls
{
    //带确认提示功能的数字文本框
    public class NumberConfirmTextBox : FlightNumberTextBoxSpin
    {
        //是否在文本发生改变后立即校验
        public bool ConfirmWhenTextChanged { get; set; }

        public event Action<string> TextChangeConfirmed;

        /// <summary>
        /// Last accepted text; it starts empty, so any non-empty text at the first focus loss
        /// counts as a change.
        /// </summary>
        private string _lastText = "";  //上次的值

        private PriceModifyConfirmTip _priceConfirmTip;         //价格调整确认Tip

        private System.Windows.Controls.Primitives.Popup _confirmPopup = new System.Windows.Controls.Primitives.Popup { AllowsTransparency = true, StaysOpen = true };

        public NumberConfirmTextBox()
        {
            this.Loaded += NumberConfirmTextBox_Loaded;
            this.LostKeyboardFocus += NumberConfirmTextBox_LostFocus;   //改成键盘失去焦点触发，兼容追价（FirstFocus,FirstClick）
        }

        private void NumberConfirmTextBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _priceConfirmTip = new PriceModifyConfirmTip(this, string.Empty);
            _priceConfirmTip.ModifyConfirmed += PiceConfirmTip_ModifyConfirmed;

            _confirmPopup.Child = _priceConfirmTip;
            _confirmPopup.PlacementTarget = this;
            _confirmPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        }

        private void PiceConfirmTip_ModifyConfirmed(bool modify)
        {
            _confirmPopup.IsOpen = false;
            IsReadOnly = false;             //IsReadOnly不封装成IsEnable，就是不想影响文本框的内容，放文本框的内容变灰
            IsEnableUp = true;
            IsEnableDown = true;
            // Rejected: revert to the last accepted value without raising any event.
            if (!modify)
            {
                this.Text = _lastText;
            }
            else
            {
                _lastText = this.Text;
                if (TextChangeConfirmed != null)
                    TextChangeConfirmed(this.Text);
            }
        }

        private void NumberConfirmTextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unchanged text skips confirmation, so leaving the box without edits shows no popup.
            if (_lastText == this.Text)
                return;

            if (this.ConfirmWhenTextChanged)
            {
                _priceConfirmTip.SetPrice(this.Text);
                _confirmPopup.IsOpen = true;

                IsReadOnly = true;             //IsReadOnly不封装成IsEnable，就是不想影响文本框的内容，放文本框的内容变灰
                IsEnableUp = false;
                IsEnableDown = false;
            }
            else
                _lastText = this.Text;
        }
    }
}
