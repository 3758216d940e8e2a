/*
 * A radio button that carries two dependency properties, IsBuy and CornerRadius, so a style or
 * template can tell a buy button from a sell button and shape its border. The class adds no
 * behaviour beyond storing these values.
 */
using Flight.Company;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.Controls
{
    public class BuySellRadioButton : RadioButton
    {
        /// <summary>
        /// Registered with a default of false, so a button is not a buy button until IsBuy is set.
        /// </summary>
        public static readonly DependencyProperty IsBuyProperty = DependencyProperty.Register("IsBuy", typeof(Boolean), typeof(BuySellRadioButton), new PropertyMetadata(false));
        public virtual Boolean IsBuy
        {
            get { return (Boolean)GetValue(IsBuyProperty); }
            set
            {
                // Skips SetValue when the value is unchanged. Bindings and styles set the
                // dependency property directly and never pass through this check.
                if (IsBuy == value) return;

                SetValue(IsBuyProperty, value);

            }
        }

        /// <summary>
        /// The default zero radius gives square corners.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(BuySellRadioButton), new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Corner radius of the button's border, for the template; a pair of buttons side by side
        /// rounds only its outer corners.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public BuySellRadioButton()
        {
        }
    }
}
