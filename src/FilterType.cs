namespace Flight.FutureTrader
{
    /// <summary>
    /// Order list filter; All shows every order, IsOpen only unfinished ones.
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// 全部
        /// </summary>
        All,

        /// <summary>
        /// 未结
        /// </summary>
        IsOpen,

        /// <summary>
        /// 已取消
        /// </summary>
        Canceled,

        /// <summary>
        /// 全成交
        /// </summary>
        Filled,
    }
}
