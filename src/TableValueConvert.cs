using System;
using System.Windows;
using System.Windows.Data;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Converts a query-grid cell (a RowValue) for a cell binding: with long_id 1 it gives the
    /// brush of the cell's brush key, used as the cell foreground; otherwise it gives the cell
    /// text, null when the text is empty so that no empty tooltip shows.
    /// </summary>
    public class TableValueConvert : IValueConverter
    {
        /// <summary>
        /// 1 converts to the foreground brush; any other value converts to the text.
        /// </summary>
        public int long_id;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            RowValue cell = value as RowValue;
            if (long_id == 1)
            {
                // A cell never filled (DBNull, e.g. the blank cells of a total row) keeps the
                // foreground the cell style gives it.
                if (cell == null)
                {
                    return DependencyProperty.UnsetValue;
                }
                return Theme.Brushes[cell.BrushKey];
            }
            if (cell == null || string.IsNullOrEmpty(cell.Value))
            {
                return null;
            }
            return cell.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter; the grids are read-only.
            throw new NotSupportedException();
        }
    }
}
