using System.ComponentModel;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 条件单操作类型
    /// </summary>
    public enum CondOrderOpType
    {
        /// <summary>
        /// Every operation button at once; not an operation of its own, so it has no menu item.
        /// </summary>
        All = 0,

        /// <summary>
        /// Values have gaps, so they cannot be used as contiguous indexes.
        /// </summary>
        [Description("暂停")]
        Pause = 1,

        [Description("启动")]
        Start = 2,

        [Description("修改")]
        Modify = 3,

        /// <summary>
        /// The label carries a trailing space; keep it in mind when matching by text.
        /// </summary>
        [Description("取消 ")]
        Cancel = 4,

        [Description("暂停该合约条件单")]
        PauseContract = 6,

        [Description("启动该合约条件单")]
        StartContract = 7,

        [Description("取消该合约条件单")]
        CancelContract = 8,

        [Description("暂停全部")]
        PauseAll = 11,

        [Description("启动全部")]
        StartAll = 12,

        [Description("取消全部")]
        CancelAll = 13,

        [Description("重新激活")]
        ReActive = 15,

        [Description("删除")]
        Delete = 16,

        [Description("删除全部")]
        DeleteAll = 17,

        [Description("刷新")]
        Refresh = 21,
    }
}
