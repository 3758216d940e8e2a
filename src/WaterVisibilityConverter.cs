/*
 * Binding converter that returns Visible when the bound value is null or its ToString is empty,
 * and Collapsed for anything else, including whitespace or "0". It converts one way only, and
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 水印是否显示
    /// </summary>
    public class WaterVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
