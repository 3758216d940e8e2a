/*
 * Orders DataRows by one named column for sorting, reading each cell as text and parsing it
 * according to the ColumnType given at construction. Blank cells map to int.MinValue, so they sort
 * before any parsed value, while non-blank text that fails to parse counts as zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Flight.Base;
using Flight.TradeCenter;

namespace Flight.FutureTrader
{
    public  class TableColumnCompare : IComparer<DataRow>
    {
        public string ColumnName { set; get; }

        public ColumnType ColumnType { set; get; }
        public TableColumnCompare(string columnName, ColumnType columnType)
        {
            ColumnName = columnName;
            this.ColumnType = columnType;
        }

        /*
         * 1、两个都是数字；
         * 2、两个转换为浮点数进行比较；
         * 3、两个是百分号形式的字符串
         */

        public int Compare(DataRow x, DataRow y)
        {
            // A DBNull cell gives an empty string here, so it is treated as blank below.
            var xStr = x[ColumnName].ToString();
            var yStr = y[ColumnName].ToString();

            if (ColumnType==ColumnType.Number)
            {
                var xVal1 = GetIntValue(xStr);
                var yVal1 = GetIntValue(yStr);
                return xVal1.CompareTo(yVal1);
            }

            if (ColumnType == ColumnType.Preceise)
            {
                var valx = GetDoubleValue(xStr);
                var xVal2 = GetDoubleValue(yStr);
                return valx.CompareTo(xVal2);
            }

            if (ColumnType==ColumnType.Percentage)
            {
                // Only a trailing percent sign is removed before dividing by 100, so "12.5%" and
                // "12.5" both become 0.125.
                var xVal3 = GetPercentValue(xStr);
                var yVal3 = GetPercentValue(yStr);
                return xVal3.CompareTo(yVal3);
            }
            if (ColumnType==ColumnType.Time)
            {
                DateTime timex, timey;
                // If either value is not a date, both are compared as plain strings instead.
                if (DateTime.TryParse(xStr,out timex)&&DateTime.TryParse(yStr,out timey))
                {
                    return timex.TradeTimeCompare(timey);
                }
                return xStr.CompareTo(yStr);
            }
            // Any other column type reports the two rows as equal.
            return 0;
        }

        private int GetIntValue(string str)
        {
            int iVal = 0;
            int.TryParse(str, out iVal);
            // For example, "" gives int.MinValue, "abc" gives 0 and "42" gives 42.
            return string.IsNullOrWhiteSpace(str) ? int.MinValue : iVal;
        }

        private double GetDoubleValue(string str)
        {
            double dVal = 0.0;
            double.TryParse(str, out dVal);
            return string.IsNullOrWhiteSpace(str) ? int.MinValue : dVal;
        }

        private double GetPercentValue(string str)
        {
            if (str == null) return 0.0;
            double dVal = 0;
            double.TryParse(str.TrimEnd('%'), out dVal);
            return string.IsNullOrWhiteSpace(str) == false ? dVal / 100.0 : int.MinValue;
        }

    }
}
