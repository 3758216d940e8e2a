namespace Flight.FutureTrader
{
    /// <summary>
    /// RiseByZero colours values by sign, with zero shown black.
    /// </summary>
    public enum ColumnColorType
    {
        /// <summary>
        /// 自定义
        /// </summary>
        Custom = 0,

        /// <summary>
        /// 红涨绿跌，0显示黑色
        /// </summary>
        RiseByZero,
    }
}
