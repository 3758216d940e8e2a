using System;
using System.Windows;
using System.Windows.Data;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// One-way converter for WPF bindings that shows an element only when it has text.
    /// </summary>
    public class VisibilityByStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-string value returns UnsetValue, so the binding uses its fallback.
            if (!(value is string str))
            {
                return DependencyProperty.UnsetValue;
            }

            if (!string.IsNullOrEmpty(str))
                return Visibility.Visible;

            // Hidden rather than Collapsed, so the element keeps its layout space while empty.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Reverse conversion is not supported and always yields UnsetValue.
            return DependencyProperty.UnsetValue;
        }
    }
}
