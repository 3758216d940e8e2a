/*
 * Two one-way WPF value converters turn a bound value into Visible or Hidden. Hidden keeps the
 * element's layout space, and ConvertBack returns null in both.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Flight.FutureTrader
{
    public class ColumnSingleMulitpleVisiableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int: 0 shows the column and any other number hides it,
            // while null or another type throws on the cast.
            if ((int)value == 0)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class MainVisiableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null is handled like false, so an unset source hides the element.
            if (value == null)
            {
                return Visibility.Hidden;
            }

            if ((bool) value)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
