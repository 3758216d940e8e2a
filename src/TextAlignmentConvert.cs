using System;
using System.Windows;
using System.Windows.Data;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Text alignment of a long/short ("多空") cell when long and short positions are shown apart
    /// (the PositionDissection setting): long cells align left, short cells right, anything else,
    /// such as the blank cell of a total row, in the centre.
    /// </summary>
    public class TextAlignmentConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string side = System.Convert.ToString(value);
            if (side == "多")
            {
                return TextAlignment.Left;
            }
            if (side == "空")
            {
                return TextAlignment.Right;
            }
            return TextAlignment.Center;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter; the grids are read-only.
            throw new NotSupportedException();
        }
    }
}
