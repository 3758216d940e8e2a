/*
 * Six order-list button kinds with Description display texts; numbering starts at 1, so default
 * value 0 matches no member.
 */
using System.ComponentModel;

namespace Flight.FutureTrader
{
    public enum OpenOrderBtnType
    {
        [Description("撤单")]
        CancelOrder = 1, //撤单

        [Description("对价跟")]
        CptFollow, //对价跟

        [Description("排队跟")]
        LineFollow, //排队跟

        [Description("连续追")]
        KeepFollow, //连续追

        [Description("全撤")]
        CancelAll, //全撤

        [Description("市价跟")]
        MarketFollow, //市价跟
    }
}
