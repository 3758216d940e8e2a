namespace Flight.FutureTrader
{
    /// <summary>
    /// 列样式类型
    /// </summary>
    public enum ColumnStyleType
    {
        /// <summary>
        /// 无下划线文本
        /// </summary>
        Default = 0,

        /// <summary>
        /// 有下划线文本
        /// </summary>
        TextLink,

        /// <summary>
        /// 显示气泡
        /// </summary>
        ShowTip,

        /// <summary>
        /// 组合框
        /// </summary>
        Combox,
    }
}
