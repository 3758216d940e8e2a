/*
 * Settings categories, each with a Chinese Description label. Values run from zero to ten in
 * order, and then Option jumps to 20, so the values are not contiguous.
 */
using System.ComponentModel;

namespace Flight.FutureTrader
{
    public enum SettingType
    {
        [Description("通用")]
        General = 0,
        [Description("基本设置")]
        Basic = 1,
        [Description("默认手数")]
        DefaultLots = 2,
        [Description("超价")]
        OverPrice = 3,
        [Description("追价")]
        FollowPrice = 4,
        [Description("交易安全")]
        Security = 5,
        [Description("条件单")]
        Condition = 6,
        [Description("止损止盈")]
        StopOrder = 7,
        [Description("键盘下单")]
        KeyBoardOrder = 8,
        [Description("旋风下单")]
        MouseOrder = 9,
        /// <summary>
        /// Future at 10 and Option at 20 are labeled futures trading and options trading.
        /// </summary>
        [Description("期货交易")]
        Future = 10,
        [Description("期权交易")]
        Option = 20
    }
}
