/*
 * Defines the XML element and attribute names used for saved DataGrid settings, plus a model
 * holding one widget's grid settings: name, config key, sort column, sort direction and a list of
 * column entries.
 */
using System.Collections.Generic;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Holds only static read-only strings, so callers use the keys without creating an instance.
    /// </summary>
    public sealed class QueryDataGridConfigsXmlKeys
    {
        /// <summary>
        /// The string values, not the field names, are the literal XML names, so their exact
        /// spelling is what must match.
        /// </summary>
        public static readonly string Version = "Verison";
        public static readonly string RootNode = "QueryTableCinfigs";
        /// <summary>
        /// Element for one widget; the attribute keys below pair with the GridDataConfigsModel
        /// properties of the same meaning.
        /// </summary>
        public static readonly string WidgetConfigNode = "WidgetDataGridConfigs";
        public static readonly string WidgetNameAttribute = "WidgetName";
        public static readonly string WidgetConfigKeyAttribute = "WidgetConfigKey";
        public static readonly string WidgetSortColumnIDAttribute = "SortColumnID";
        public static readonly string WidgetSortDirectionAscendingAttribute = "SortDirectionAscending";

        /// <summary>
        /// Element and attribute keys for each column entry: its ID, sequence number and width.
        /// </summary>
        public static readonly string ColumnConfigNode = "ColumnConfigs";
        public static readonly string ColumnIDAttribute = "ID";
        public static readonly string ColumnSequenceNumberAttribute = "SequenceNumber";
        public static readonly string ColumnWidthAttribute = "Width";
    }

    /// <summary>
    /// DataGrid的配置文件
    /// </summary>
    public class GridDataConfigsModel
    {
        /// <summary>
        /// 窗体名称
        /// </summary>
        public string WidgetName { get; set; }
        /// <summary>
        /// 窗体配置键
        /// </summary>
        public string WidgetConfigKey { get; set; }

        /// <summary>
        /// DataGrid排序列名
        /// </summary>
        public string WidgetSortColumnID { get; set; }
        /// <summary>
        /// 排序方式(默认为升序)
        /// </summary>
        public bool WidgetSortDirectionAsceding { get; set; } = true;
        /// <summary>
        /// DataGrid列
        /// </summary>
        public List<ColumnConfigsModel> ColumnConfigs { get; set; } = new List<ColumnConfigsModel>();
    }
}
