using System;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 列类型
    /// </summary>
    public enum ColumnType
    {
        /// <summary>
        /// 字符串
        /// </summary>
        String = 0,

        /// <summary>
        /// 价格
        /// </summary>
        Preceise = 1,

        /// <summary>
        /// 正负数字
        /// </summary>
        Number = 2,

        /// <summary>
        /// 正负数字加百分比
        /// </summary>
        Percentage = 3,

        /// <summary>
        /// 时间
        /// </summary>
        Time = 4,
    }
}
