/*
 * Turns a bound value into a bool for a button's enabled state: true only when the value's string
 * form parses as a uint greater than zero. The conversion works one way only.
 */
namespace Flight.FutureTrader
{
    using System;
    using System.Windows.Data;
    class FillBtnEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            uint v;
            // Parsing the string form accepts numbers and text alike; "-3", "1.5" or non-numeric
            // text fail to parse and give false.
            if (!uint.TryParse(value.ToString(), out v))
                return false;
            if (v > 0)
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
