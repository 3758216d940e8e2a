/*
 * Ways a stop value can be entered: ticks, price difference, price, profit-and-loss amount or
 * profit-and-loss rate, each with a Chinese Description label.
 */
using System.ComponentModel;
namespace Flight.FutureTrader.CustomControls
{
    public enum StopInputType
    {
        [Description("跳点")]
        Point = 0,
        [Description("价差")]
        PriceDiff = 1,
        [Description("价格")]
        Price = 2,
        [Description("盈亏值")]
        Expected = 3,
        [Description("盈亏率")]
        ExpectedRate = 4
    }
}
