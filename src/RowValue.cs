using System;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 表格单元格的值: the text a query-grid cell shows together with the key of the brush it is
    /// drawn with. DataTable columns of the query grids are typed RowValue.
    /// </summary>
    public sealed class RowValue : IComparable
    {
        /// <summary>
        /// The value is kept as the text it shows, e.g. 12.5 becomes "12.5" and null becomes "".
        /// </summary>
        public RowValue(object value, string brushKey)
        {
            Value = Convert.ToString(value);
            BrushKey = brushKey;
        }

        /// <summary>
        /// 显示文本
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// 前景色资源键
        /// </summary>
        public string BrushKey { get; }

        /// <summary>
        /// The shown text, so row lookups such as row["状态"].ToString() and TableColumnCompare
        /// read the cell text.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// Used when a grid sorts the DataView itself: two numbers compare by value, anything else
        /// by text in the current culture.
        /// </summary>
        public int CompareTo(object obj)
        {
            string other = Convert.ToString(obj);
            if (double.TryParse(Value, out double x) && double.TryParse(other, out double y))
            {
                return x.CompareTo(y);
            }
            return string.Compare(Value, other, StringComparison.CurrentCulture);
        }
    }
}
