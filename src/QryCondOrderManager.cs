/*
 * Keeps one static list of CondiOrderInfo, written through the public setter and read only via
 * GetValidCondOrders. That method returns a new list holding the same element references, so
 * callers may change their copy without affecting the stored list. The stored list must not be
 * null.
 */
using Flight.Sdk.Condition;
using System.Collections.Generic;

namespace Flight.FutureTrader
{
    public class QryCondOrderManager
    {

        public static List<CondiOrderInfo> ValidCondOrders { private get; set; } = new List<CondiOrderInfo>();
        public static List<CondiOrderInfo> GetValidCondOrders()
        {
            List<CondiOrderInfo> copyedOrders = new List<CondiOrderInfo>();
            ValidCondOrders.ForEach(x =>
            {
                copyedOrders.Add(x);
            });
            return copyedOrders;
        }
        
    }
}
