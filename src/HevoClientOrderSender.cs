/*
 * Sends the resting orders of linked trend contracts from the main account to the external client
 * as one comma-separated message. Both change handlers refresh restingOrdersSended from the order
 * center and then call SendRestingOrderMessage. That method merges the orders into
 * restingMerOrdersSended and formats each one as a pipe-separated record. Both lists are instance
 * state reused on every send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flight.Base;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCenter.Strategy;
using System.Windows;
using Flight.API;
using Flight.Sdk;
using Jalsavan.Sdk;
using Hevo.Sdk;

namespace Flight.FutureTrader
{
    public class HevoClientOrderSender
    {
        /// <summary>
        /// Only AllRestingOrderChanged honours this flag; SingleRestingOrderChanged always notifies
        /// the toolbar.
        /// </summary>
        public bool UpdateTradeToolBar { get; set; } = true;

        /// <summary>
        /// Holds the last filtered snapshot; when the order center returns null it keeps its
        /// previous contents and these are resent.
        /// </summary>
        private List<OrderInfo> restingOrdersSended = new List<OrderInfo>();
        private List<OrderInfo> restingMerOrdersSended = new List<OrderInfo>();
        private readonly object orderSendLock = new object();

        internal void AllRestingOrderChanged()
        {
            if (UpdateTradeToolBar)
            {
                Jalsavan.Sdk.NotifyCommands.Instance.InvokeOpenOrderUpdatedToTradetoolbar();
            }

            if (UserManger.Current.MainTrendCodeList.Count == 0)
            {
                return;
            }

            // Re-reads every open order of the main account rather than using the changed order,
            // so the message always carries the full set.
            var restingOrders = DataCenterManger.OrderCenter.GetOpenOrderInfos(TradeCenter.TradeCallerManager.Main?.BrokerAccount);
            if (restingOrders != null)
            {
                var instrumentIdList = UserManger.Current.MainTrendCodeList.Select(dr => dr.InstrumentId).ToList();
                restingOrdersSended = restingOrders.Where(x => instrumentIdList.Contains(x.Symbol)).ToList();
            }

            SendRestingOrderMessage();
        }
        
        internal void SingleRestingOrderChanged(OrderInfo order)
        {
            Jalsavan.Sdk.NotifyCommands.Instance.InvokeOpenOrderUpdatedToTradetoolbar();

            if (UserManger.Current.MainTrendCodeList.Count == 0)
            {
                return;
            }

            var instrumentIdList = UserManger.Current.MainTrendCodeList.Select(dr => dr.InstrumentId).ToList();
            // Changes to contracts outside the linked list send nothing, since the message could
            // not differ.
            if (!instrumentIdList.Contains(order.Symbol))
            {
                //只发送联动合约相关的挂单数据
                return;
            }

            var restingOrders = DataCenterManger.OrderCenter.GetOpenOrderInfos(TradeCenter.TradeCallerManager.Main?.BrokerAccount);
            if (restingOrders != null)
            {
                restingOrdersSended = restingOrders.Where(x => instrumentIdList.Contains(x.Symbol)).ToList();
            }
               

            SendRestingOrderMessage();
        }
        

        private void SendRestingOrderMessage()
        {
		    if (ApiController.Instance.productType != ProductType.Trader)
            {
                return;
            }

            var OrderInfoStr = string.Empty;

            lock (orderSendLock)
            {
                //合并挂单, 将合约代码，开平方向，挂单方向和价格相同的合并
                restingMerOrdersSended.Clear();
                foreach (OrderInfo restingOrder in restingOrdersSended)
                {
                    // Orders of a symbol run by a strategy are hidden unless the
                    // "Strategy-Grid-OrderLine" setting is something other than "false".
                    if (StrategyManager.IsRunningByStrategy(restingOrder.Symbol) && SettingManager.Instance.GetValue("Strategy-Grid-OrderLine", "false", true) == "false")
                    {
                        continue;
                    }

                    //过滤组合交易品种挂单
                    if (restingOrder.ProductClass == ProductClass.Combination)
                    {
                        continue;
                    }

                    // Orders are merged when symbol, offset, side and price all match, summing
                    // quantities: buy-open orders of 2 and 3 lots at 3500 become one 5-lot entry.
                    OrderInfo mer = restingMerOrdersSended.Find(item => item.Symbol.Equals(restingOrder.Symbol) && item.Offset == restingOrder.Offset
                        && item.OrderSide == restingOrder.OrderSide && item.Price == restingOrder.Price);

                    if (mer == null)
                    {
                        // The first order of a group is deep-copied so that summing quantities
                        // never alters the orders held by the order center.
                        OrderInfo m = Flight.Sdk.FlightHelpers.DeepCopy<OrderInfo>(restingOrder);
                        restingMerOrdersSended.Add(m);
                    }
                    else
                    {
                        mer.Quantity = mer.Quantity + restingOrder.Quantity;
                    }
                }

                foreach (var restingOrder in restingMerOrdersSended)
                {
                    var tCode = new Code_F(restingOrder.Symbol);

                    // Record layout: code|quantity|K or P for open or other offset|B or S for buy
                    // or sell|price|IsMoNi flag.
                    var item = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", QuerySupport.GetJALSAVANCode(tCode), restingOrder.Quantity,
                    restingOrder.Offset == Offset.Open ? "K" : "P", restingOrder.OrderSide == OrderSide.Buy ? "B" : "S", restingOrder.Price,
                    CompanyCollection.IsMoNi(restingOrder.BrokerAccount).ToString());

                    OrderInfoStr += item + ",";
                }
            }

            if (!string.IsNullOrWhiteSpace(OrderInfoStr))
            {
                OrderInfoStr = OrderInfoStr.Substring(0, OrderInfoStr.Length - 1);
            }

            // An empty string is sent when nothing qualifies, so the receiver sees an empty list.
            ApiController.Instance.SendAsync(MsgType.RestingOrder_Send, OrderInfoStr);
        }
    }
}
