/*
 * Internal condition-order operations: create, modify and reactivate, numbered zero to two with
 * Chinese labels.
 */
using System.ComponentModel;

namespace Flight.FutureTrader
{
    internal enum SetCondOrderType
    {
        [Description("创建")]
        Create = 0,
        [Description("修改")]
        Modify = 1,
        [Description("激活")]
        ReActive = 2
    }
}
