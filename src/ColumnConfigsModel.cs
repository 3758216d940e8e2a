namespace Flight.FutureTrader 
{
    /// <summary>
    /// 列元数据模型
    /// </summary>
    public sealed class ColumnConfigsModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int SequenceNumber { get; set; }

        /// <summary>
        /// 宽度
        /// </summary>
        public int Width { get; set; }
    }
}
