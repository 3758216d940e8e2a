/*
 * A text block whose Text is computed from three of its own dependency properties through a
 * multi-binding and PointPriceConverter. Changing PriceStep, IsPoint or ExchangeText re-runs the
 * converter. The converter reads the exchange text as a number and shows either a price difference
 * converted from points or a tick count converted from a price difference.
 */
using Flight.Company;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Flight.FutureTrader.Controls
{
    public class PointPriceExchangeTextBlock : TextBlock
    {
        public static readonly DependencyProperty PriceStepProperty = DependencyProperty.Register("PriceStep", typeof(double), typeof(PointPriceExchangeTextBlock), new PropertyMetadata(0.0));

        public virtual double PriceStep
        {

            get { return (double)GetValue(PriceStepProperty); }
            set { SetValue(PriceStepProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so the text shows the points-to-price conversion unless IsPoint is set
        /// to false.
        /// </summary>
        public static readonly DependencyProperty IsPointProperty = DependencyProperty.Register("IsPoint", typeof(Boolean), typeof(PointPriceExchangeTextBlock), new PropertyMetadata(true));

        public virtual Boolean IsPoint
        {
            get { return (Boolean)GetValue(IsPointProperty); }
            set
            {
                if (IsPoint == value) return;

                SetValue(IsPointProperty, value);

            }
        }

        public static readonly DependencyProperty ExchangeTextProperty = DependencyProperty.Register("ExchangeText", typeof(string), typeof(PointPriceExchangeTextBlock), new PropertyMetadata(""));

        public virtual String ExchangeText
        {
            get { return (String)GetValue(ExchangeTextProperty); }
            set
            {
                if (ExchangeText == value) return;

                SetValue(ExchangeTextProperty, value);

            }
        }

        public PointPriceExchangeTextBlock()
        {

            // The binding is OneWay, so Text is only ever computed from the properties and
            // ConvertBack is not called.
            var multiBinding = new MultiBinding { Mode = BindingMode.OneWay };

            // Each binding uses this control as its source, so the control's own properties feed
            // its own Text.
            var binding1 = new Binding
            {
                Path = new PropertyPath("PriceStep"),
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            var binding2 = new Binding
            {
                Path = new PropertyPath("IsPoint"),
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            var binding3 = new Binding
            {
                Path = new PropertyPath("ExchangeText"),
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            multiBinding.Bindings.Add(binding1);
            multiBinding.Bindings.Add(binding2);
            multiBinding.Bindings.Add(binding3);
            multiBinding.Converter = new PointPriceConverter();
            // Assigning Text directly after this point would replace the binding.
            SetBinding(TextBlock.TextProperty, multiBinding);
        }


    }

    public class PointPriceConverter : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects PriceStep, IsPoint and ExchangeText in that order; any other count yields
            // null, which the text block shows as empty.
            if (values == null || values.Length != 3)
                return null;
            double priceStep;
            // Each value is turned into a string and parsed with the current culture, not the
            // converter's culture argument. Any value that does not parse yields null.
            if (!double.TryParse(values[0].ToString(), out priceStep))
                return null;
            bool isPoint;
            if (!bool.TryParse(values[1].ToString(), out isPoint))
                return null;
            double exchange;
            if (!double.TryParse(values[2].ToString(), out exchange))
                return null;
            // Zero or negative amounts show nothing.
            if (exchange <= 0)
                return null;

            int pointSize;
            if (isPoint)
            {

                // Point mode multiplies the amount by the step; for example, 4 points with a step
                // of 0.5 shows a price difference of 2.
                var exchangeValue = exchange * priceStep;
                return $"折合价差{exchangeValue}";
            }

            // Price mode divides by the step and rounds to the nearest whole tick, with halves
            // going to even. For example, 1.3 with a step of 0.5 gives 2.6, shown as 3.
            pointSize = (int)Math.Round(exchange / priceStep);

            return $"折合跳点数{pointSize}";


        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported.
            return null;
        }
    }
}
