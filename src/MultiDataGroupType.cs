namespace Flight.FutureTrader
{
    /// <summary>
    /// 组合类型
    /// </summary>
    public enum MultiDataGroupType 
    {
        /// <summary>
        /// 持仓资金综合
        /// </summary>
        Collection,

        /// <summary>
        /// 资金持仓明细
        /// </summary>
        Detail,

        /// <summary>
        /// 手工指定组
        /// </summary>
        Specified,
    }
}
