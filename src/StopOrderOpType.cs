/*
 * Operations on stop-loss/take-profit orders, numbered with gaps: single-order actions 1–4,
 * per-contract 6–8, all-orders 11–13, deletion 16–17 and refresh 21.
 */
using System.ComponentModel;

namespace Flight.FutureTrader
{
    public enum StopOrderOpType
    {
        [Description("暂停")]
        Pause = 1,
        [Description("启动")]
        Start = 2,
        [Description("修改")]
        Modify = 3,
        [Description("取消 ")]
        Cancel = 4,
        [Description("暂停该合约损盈单")]
        PauseContract = 6,
        [Description("启动该合约损盈单")]
        StartContract = 7,
        [Description("取消该合约损盈单")]
        CancelContract = 8,
        /// <summary>
        /// Each all-orders value is its per-contract counterpart plus five: PauseContract 6 becomes
        /// PauseAll 11, and CancelContract 8 becomes CancelAll 13.
        /// </summary>
        [Description("暂停全部")]
        PauseAll = 11,
        [Description("启动全部")]
        StartAll = 12,
        [Description("取消全部")]
        CancelAll = 13,
        [Description("删除")]
        Delete = 16,
        [Description("删除全部")]
        DeleteAll = 17,
        [Description("刷新")]
        Refresh = 21
    }
}
