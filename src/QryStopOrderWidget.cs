using System;
using System.Collections.Generic;
using Flight.Sdk.Condition;

namespace Flight.FutureTrader
{
    public static class QryStopOrderWidget
    {
        /// <summary>
        /// 有效损盈单更新: called with an account's valid stop orders each time the stop-order panel
        /// has queried its pending ones.
        /// </summary>
        public static Action<List<StopOrderInfo>> AllStopOrderChanged = orders => { };
    }
}
