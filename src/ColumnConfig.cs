using System.Windows;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 列配置. One column of a query grid: QueryStyle builds the grid column from it, and the
    /// column header keeps it in its Tag. ID, SequenceNumber and Width are the part saved per
    /// widget (ColumnConfigsModel).
    /// </summary>
    public sealed class ColumnConfig
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 列名. Also the DataTable column name and the header text.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 宽度. A whole number because the saved layout stores it as one.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 列类型, which decides how the column sorts.
        /// </summary>
        public ColumnType ColumnType { get; set; }

        /// <summary>
        /// 水平对齐. Columns that do not set it are right-aligned, as numbers are.
        /// </summary>
        public HorizontalAlignment Horizontal { get; set; } = HorizontalAlignment.Right;

        /// <summary>
        /// 可见性
        /// </summary>
        public Visibility Visibility { get; set; }

        /// <summary>
        /// 排序号 (display position). -1 means none yet: QueryConfigsManager then gives the column
        /// its place from the saved layout or from its ID.
        /// </summary>
        public int SequenceNumber { get; set; } = -1;

        /// <summary>
        /// 列样式
        /// </summary>
        public ColumnStyleType ColumnStyle { get; set; }

        /// <summary>
        /// 颜色类型, read by the code that fills the cells to pick their brush key.
        /// </summary>
        public ColumnColorType ColorType { get; set; }
    }
}
