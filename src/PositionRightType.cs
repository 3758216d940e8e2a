/*
 * Position actions numbered zero to nine; only the first three carry Description labels:
 * counterparty, over and market price.
 */
using System.ComponentModel;

namespace Flight.FutureTrader
{
    public enum PositionRightType
    {
        [Description("对手价")]
        CptClose = 0,
        [Description("超价")]
        OverClose = 1,
        [Description("市价")]
        MktClose = 2,
        ModifyPrice = 3,
        OldShangHaiClose = 4,
        BackHand = 5,
        OverBackHand = 6,
        MktBackHand = 7,
        CloseAll = 8,
        Refresh = 9
    }
}
