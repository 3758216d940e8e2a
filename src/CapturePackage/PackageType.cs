using Flight.FutureTrader.CapturePackage;
using System.ComponentModel;

namespace Flight.FutureTrader.CapturePackage
{
    /// <summary>
    /// Kinds of captured message; even values are requests, odd values are pushes.
    /// </summary>
    internal enum PackageType
    {
        /// <summary>
        /// 交易请求
        /// </summary>
        [Description("交易请求")]
        TradeRequest = 0,
        /// <summary>
        /// 交易推送
        /// </summary>
        [Description("交易推送")]
        TradePush = 1,
        /// <summary>
        /// 条件单请求
        /// </summary>
        [Description("条件单请求")]
        CondiRequest = 2,
        /// <summary>
        /// 条件单推送
        /// </summary>
        [Description("条件单推送")]
        CondiPush = 3
    }

}
