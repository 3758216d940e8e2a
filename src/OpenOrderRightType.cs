/*
 * Actions on open orders, numbered zero to nine, each with a Chinese Description label: refresh,
 * cancel, five follow modes, cancel all, follow all and modify price.
 */
using System.ComponentModel;

namespace Flight.FutureTrader
{
    public enum OpenOrderRightType
    {
        [Description("刷新")]
        Refresh = 0,
        [Description("撤单")]
        CancelOrder = 1,
        /// <summary>
        /// The five follow modes are labeled counterparty-price, queue, continuous, over-price and
        /// market follow.
        /// </summary>
        [Description("对价跟")]
        CptFollow = 2,
        [Description("排队跟")]
        LineFollow = 3,
        [Description("连续跟")]
        KeepFollow = 4,
        [Description("超价跟")]
        SuperFollow = 5,
        [Description("市价跟")]
        MarketFollow = 6,
        [Description("撤销所有挂单")]
        CancelAllOrder = 7,
        [Description("全追")]
        AllFollow = 8,
        [Description("改价")]
        ModifyPrice = 9
    }
}
