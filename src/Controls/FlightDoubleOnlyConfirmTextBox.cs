using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// A price box (FlightDoubleOnlyTextBoxSpin) that, like NumberConfirmTextBox, can ask for a
    /// confirmation before a changed value is accepted.
    /// </summary>
    public class FlightDoubleOnlyConfirmTextBox : FlightDoubleOnlyTextBoxSpin
    {
        /// <summary>When true, a changed value is confirmed in a tip before it is accepted.</summary>
        public bool ConfirmWhenTextChanged { get; set; }

        /// <summary>Raised with the text once a change is confirmed.</summary>
        public event Action<string> TextChangeConfirmed;

        private string _lastText = "";
        private PriceModifyConfirmTip _confirmTip;
        private readonly Popup _confirmPopup = new Popup { AllowsTransparency = true, StaysOpen = true, Placement = PlacementMode.Bottom };

        public FlightDoubleOnlyConfirmTextBox()
        {
            Loaded += OnLoaded;
            LostKeyboardFocus += OnLostKeyboardFocus;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _confirmTip = new PriceModifyConfirmTip(this, string.Empty);
            _confirmTip.ModifyConfirmed += OnModifyConfirmed;
            _confirmPopup.Child = _confirmTip;
            _confirmPopup.PlacementTarget = this;
        }

        private void OnModifyConfirmed(bool modify)
        {
            _confirmPopup.IsOpen = false;
            IsReadOnly = false;
            IsEnableUp = true;
            IsEnableDown = true;
            if (!modify)
            {
                // A cancelled change puts back the last accepted text.
                Text = _lastText;
                return;
            }
            _lastText = Text;
            TextChangeConfirmed?.Invoke(Text);
        }

        private void OnLostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (_lastText == Text)
                return;

            if (ConfirmWhenTextChanged)
            {
                _confirmTip.SetPrice(Text);
                _confirmPopup.IsOpen = true;
                // Locked while the tip waits for an answer.
                IsReadOnly = true;
                IsEnableUp = false;
                IsEnableDown = false;
            }
            else
            {
                // Without confirmation the change is taken as it is, as NumberConfirmTextBox does.
                _lastText = Text;
            }
        }
    }
}
