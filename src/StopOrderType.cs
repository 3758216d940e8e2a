/*
 * Internal stop-order kinds: none, three limit variants, three specified-price variants and
 * dynamic tracking, numbered zero to seven.
 */
using System.ComponentModel;

namespace Flight.FutureTrader
{
    internal enum StopOrderType
    {
        [Description("不设置")]
        None = 0,
        [Description("限价止损止盈")]
        LimitStopOrder = 1,
        [Description("限价止损")]
        LimitStopLoss = 2,
        [Description("限价止盈")]
        LimitStopProfit = 3,
        /// <summary>
        /// Values 4 to 6 mirror the limit values 1 to 3 with a specified price: both, loss only,
        /// profit only.
        /// </summary>
        [Description("指定价格止损止盈")]
        PriceStopOrder = 4,
        [Description("指定价格止损")]
        PriceStopLoss = 5,
        [Description("指定价格止盈")]
        PriceStopProfit = 6,
        [Description("动态追踪")]
        DynamicTrack = 7
    }
}
