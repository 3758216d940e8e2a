/*
 * Cancels, re-prices and chases futures orders through the trading caller found for each order's
 * broker account, and turns each outcome into a ResultInfo. Following an order means cancelling it
 * and resending its unfilled quantity as a limit order at a fresh price. The super-follow entry
 * only supplies an over-price before following. Chasing repeats rounds of cancel, resend and poll,
 * moving the price further each round. The rounds share state through a KeepFollowArg that holds
 * the order to cancel next and the final result.
 */
using Flight.Base;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;
using Hevo.CompositeControl;
using Ths.Sdk;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
namespace Flight.FutureTrader
{
    public class OrderOperation
    {
        /// <summary>
        /// A null order or an account with no logged-in caller is refused before anything is sent;
        /// otherwise the caller's cancel result is mapped to code 0 or -1.
        /// </summary>
        public static async Task<ResultInfo> CancelOrder(OrderInfo order)
        {
            if (order == null)
            {
                return new ResultInfo(-1, "撤单委托单为空");
            }
            var trader = TradeCallerManager.Get(order.BrokerAccount);
            if (trader == null)
            {
                return new ResultInfo(-1, $"{order.BrokerAccount.AccountID}账号已退出或未登录");
            }
            var cancelArgs = new CancelOrderArg
            {
                OrderID = order.OrderID,
                Exchange = order.Exchange,
                Symbol = order.Symbol
            };
            var cancelOrderResult = await trader.CancelOrder(cancelArgs);
            if (cancelOrderResult.IsError)
            {
                return new ResultInfo(-1, cancelOrderResult.ErrorMsg);
            }
            return new ResultInfo(0, "OK");
        }
        /// <summary>
        /// Each cancel is awaited before the next starts. Orders whose account has no caller are
        /// skipped and not counted as failures. A failure is any result with a nonzero ErrorNo, and
        /// only the number of failures is reported, e.g. 2 failures out of 5 orders give -1 with
        /// the count 2.
        /// </summary>
        public static async Task<ResultInfo> CancelAll(List<OrderInfo> orderInfos)
        {
            if (orderInfos == null || !orderInfos.Any())
            {
                return new ResultInfo(-1, "暂无可撤的挂单");
            }
            // The loop runs over this separate list, so later changes to the caller's list do not
            // affect it.
            var order = new List<OrderInfo>();
            order.AddRange(orderInfos);
            if (order.Count == 0)
            {
                return new ResultInfo(-1, "暂无可撤的挂单");
            }

            List<string> errorList = new List<string>();
            foreach (var o in order)
            {
                var trader = TradeCallerManager.Get(o.BrokerAccount);
                if (trader == null) continue;
                var cancelArgs = new CancelOrderArg { OrderID = o.OrderID, Exchange = o.Exchange, Symbol = o.Symbol };
                // ConfigureAwait(false) means the rest of the loop may continue on a thread-pool
                // thread rather than the calling context.
                var cancelOrderResult = await trader.CancelOrder(cancelArgs).ConfigureAwait(false);
                if (cancelOrderResult.ErrorNo != 0)
                {
                    errorList.Add(o.OrderID);
                }
            }
            if (errorList.Count > 0)
                return new ResultInfo(-1, "撤单委托单失败数量：" + errorList.Count);
            return new ResultInfo(0, "OK");
        }
        /// <summary>
        /// The follow path is picked per account and contract: when the automatic stop switch is
        /// on, the order goes to StopLossOpenOperate, which receives neither the order list nor the
        /// parent order; otherwise it takes the local cancel-and-resend path.
        /// </summary>
        public static async Task<ResultInfo> OrderFollow(OrderInfo order, OrderType orderType, string orderDesc, double price = double.NaN, List<OrderInfo> orderInfos = null, ParentOrder parentOrder = null)
        {
            Code_F contract = new Code_F(order.Symbol);
            int type;
            int groupID;
            if (StopLossOpenOperate.GetAutoStopSwitch(order.BrokerAccount, contract, out type, out groupID))
            {
                return await StopLossOpenOperate.OrderFollow(order, orderType, orderDesc, price);
            }
            else
            {
                return await OrderFollowLocal(order, orderType, orderDesc, price, orderInfos, parentOrder);
            }
        }
        public static async Task<ResultInfo> OrderFollowLocal(OrderInfo order, OrderType orderType, string orderDesc, double price, List<OrderInfo> orderInfos, ParentOrder parentOrder)
        {
            // Without an explicit price, the quote for the requested order type on the order's own
            // side is used; if no quote is available, nothing is cancelled.
            if (double.IsNaN(price))
            {
                var qut = Quote.QuoteManager.Instance;
                if (!qut.GetOrderQuote(order.Symbol, orderType, order.OrderSide, out price))
                    return new ResultInfo(-1, orderType.GetEnumDescription() + "行情获取失败：" + order.Symbol);
            }
            // An order with a parent ID but no account ID stands for a group row. Each child in
            // the list that shares that parent ID is followed at the same price, with a
            // ParentOrder carrying the group's ID (null if the parent is not found) and no list,
            // so the children take the direct path below.
            if (!string.IsNullOrEmpty(order.ParentOrderID) && string.IsNullOrEmpty(order.BrokerAccount.AccountID) && orderInfos != null)
            {
                var follows = orderInfos.FindAll(x => x.ParentOrderID == order.ParentOrderID);
                var groupid = OrderParentManager.GetParentOrderByID(order.ParentOrderID);
                ParentOrder parentOrder1 = new ParentOrder
                {
                    GroupID = groupid?.GroupID
                };
                foreach (var f in follows)
                {
                    OrderFollowLocal(f, orderType, orderDesc, price, null, parentOrder1);
                }
                return new ResultInfo();
            }
            var trader = TradeCallerManager.Get(order.BrokerAccount);
            if (trader == null)
            {
                MessageTip.SetError("跟单失败", $"账号已退出或未登录", order.BrokerAccount);
                return new ResultInfo();
            }
            // The original order must be cancelled before anything is resent; a failed cancel
            // returns code 100 and sends no replacement.
            var cancelArgs = new CancelOrderArg { OrderID = order.OrderID, Exchange = order.Exchange, Symbol = order.Symbol };
            var cancelOrderResult = await trader.CancelOrder(cancelArgs);
            if (cancelOrderResult.IsError)
            {
                MessageTip.SetError("跟单失败", orderDesc + $" 撤单失败：{cancelOrderResult.ErrorMsg}", order.BrokerAccount);
                return new ResultInfo(100, orderDesc + $" 撤单失败：{cancelOrderResult.ErrorMsg}");
            }
            if (trader.CounterType == CounterType.MINI)
            {
                await Task.Delay(80);
            }
            // Only the unfilled remainder is resent, always as a limit order at the chosen price;
            // e.g. 10 lots with 4 filled resend 6.
            var sendOrder = new SendOrderArg
            {
                Symbol = order.Symbol,
                Exchange = order.Exchange,
                Offset = order.Offset,
                OrderSide = order.OrderSide,
                Quantity = order.Quantity - order.Filled,
                OrderType = OrderType.LimitedPrice,
                Price = price
            };
            ResultInfo<string> orderResult;
            // With a parent order, the resend goes through MultiSendOrder together with that
            // parent; otherwise it is a plain SendOrder.
            if (parentOrder != null)
            {
                orderResult = await trader.MultiSendOrder(sendOrder, parentOrder);
            }
            else
            {
                orderResult = await trader.SendOrder(sendOrder);
            }
            // A failed resend is shown through MessageTip against the account; the returned code
            // is 0 either way.
            if (orderResult.IsError)
            {
                MessageTip.SetError("跟单委托失败", orderDesc + $" 委托失败：{orderResult.ErrorMsg}", order.BrokerAccount);
            }
            return new ResultInfo(0, "OK");
        }
        /// <summary>
        /// The tick limit is 0 (no limit) for one fixed text value, the parsed number when the
        /// setting is numeric, and 1 otherwise. The round interval, in seconds, must parse as an
        /// integer or the chase is refused.
        /// </summary>
        public static async Task<ResultInfo> KeepFollow(OrderInfo order)
        {
            int step = -1;
            if (SettingManager.Instance.GetValue(ConfigureKeys.StopFollowPriceStep, "true", true) == "不终止")
                step = 0;
            else if (!int.TryParse(SettingManager.Instance.GetValue(ConfigureKeys.StopFollowPriceStep, "true", true), out step))
                step = 1;
            // Only a negative number can reach this refusal, because the other branches give 0 or
            // 1.
            if (step < 0)
            {
                return new ResultInfo(-1, "追加设定参数要大于0");
            }
            int time;
            if (int.TryParse(SettingManager.Instance.GetValue(ConfigureKeys.FollowPriceTriggeringConditions, "true", true), out time))
                return await SendFollowOrder(order, time, step);
            else
                return new ResultInfo(-1, "未设置追价时间间隔");
        }
        /// <summary>
        /// The price moves toward the market by one, then two, then three ticks per round, starting
        /// from the current price. count is the distance from the old order price in ticks, and the
        /// chase stops once it reaches stepLimit. Example: a buy at 100 with 1-point ticks, current
        /// price 102 and limit 5 starts count at 2. Round one bids 103 (count 3); round two would
        /// bid 105 (count 5), so it stops with the limit message instead.
        /// </summary>
        private static async Task<ResultInfo> SendFollowOrder(OrderInfo baseOrder, int timeOut, int stepLimit)
        {
            if (!Quote.QuoteManager.Instance.GetOrderQuote(baseOrder.Symbol, OrderType.CurrentPrice, baseOrder.OrderSide, out double prc))
            {
                return new ResultInfo(-1, baseOrder.Symbol + "行情获取失败");
            }
            string stepValues = "追价终止：\r\n当前价格超出追价价位限制";
            Code_F code = new Code_F(baseOrder.Symbol);
            var variety = code.GetVarietyCode();
            if (!QuerySupport.VarietyInfos.ContainsKey(variety))
                return new ResultInfo(-1, "不存在的品种" + variety);
            var priceStep = QuerySupport.VarietyInfos[variety].PriceStep;
            if (baseOrder.OrderSide == OrderSide.Buy)
            {
                // The order is refused at once if the current price is already past the limit,
                // measured in ticks from the original order price: one tick beyond the current
                // price, where the first round goes, must stay short of the limit.
                if (stepLimit != 0 && prc + priceStep >= baseOrder.Price + priceStep * stepLimit)
                {
                    return new ResultInfo(-1, stepValues);
                }

            }
            else if (baseOrder.OrderSide == OrderSide.Sell)
            {
                // This mirrors the buy check: for a sell, one tick under the current price must
                // stay above the old price minus the limit in ticks.
                if (stepLimit != 0 && prc - priceStep <= baseOrder.Price - priceStep * stepLimit)
                {
                    return new ResultInfo(-1, stepValues);
                }
            }
            var updown = baseOrder.OrderSide == OrderSide.Buy ? 1 : -1;
            int step = 0;
            // The starting distance is truncated to whole ticks, so 2.6 ticks counts as 2.
            int count = (int)Math.Abs((prc - baseOrder.Price) / priceStep);
            var arg = new KeepFollowArg();
            arg.CancelOrderID = baseOrder.OrderID;
            while (true)
            {
                if (step == 0)
                {
                    prc += updown * priceStep;
                    count++;
                }
                else if (step == 1)
                {
                    prc += updown * 2 * priceStep;
                    count += 2;
                }
                else
                {
                    prc += updown * 3 * priceStep;
                    count += 3;
                }
                // Rounding to three decimals keeps repeated tick additions from building up binary
                // fraction drift in the price sent.
                prc = Math.Round(prc, 3);
                // step counts rounds; the 100th increment ends the loop with code 0 without
                // sending, so at most 99 rounds are placed.
                if (++step >= 100)
                {
                    return new ResultInfo(0, "追价完成");
                }
                if (stepLimit != 0 && count >= stepLimit)
                {
                    return new ResultInfo(-1, stepValues);
                }
                // True ends the chase with whatever arg.Result holds. False means this round's
                // order was not filled, so a wider round follows.
                var result = await ExecuteKeepFollow(baseOrder, prc, timeOut, arg);//开始追价
                if (result)
                {
                    return arg.Result;
                }
            }
        }
        /// <summary>
        /// One chase round cancels the order in CancelOrderID, sends the unfilled remainder at the
        /// new price, waits, then finds the new order. It returns true to stop, with
        /// keepFollowArg.Result set, and false to go on. CancelOrderID moves to the new order so
        /// the next round cancels it.
        /// </summary>
        private static async Task<bool> ExecuteKeepFollow(OrderInfo baseOrder, double price, int timeOut, KeepFollowArg keepFollowArg)
        {
            keepFollowArg.Result = new ResultInfo();
            var trader = TradeCallerManager.Get(baseOrder.BrokerAccount);
            if (trader == null)
            {
                keepFollowArg.Result = new ResultInfo(-1, $"{baseOrder.BrokerAccount.AccountID}账号已退出或未登录");
                return true;
            }
            var cancelArgs = new CancelOrderArg { OrderID = keepFollowArg.CancelOrderID };
            var cancelResult = await trader.CancelOrder(cancelArgs);
            if (cancelResult.IsError)
            {
                keepFollowArg.Result = new ResultInfo(-1, "撤单失败，追价停止 \r\n原因：" + cancelResult.ErrorMsg);
                return true;
            }
            var orderArg = new SendOrderArg
            {
                Symbol = baseOrder.Symbol,
                Exchange = baseOrder.Exchange,
                Offset = baseOrder.Offset,
                OrderSide = baseOrder.OrderSide,
                OrderType = baseOrder.OrderType,
                Price = price,
                Quantity = baseOrder.Quantity - baseOrder.Filled
            };//追价委托
            var sendResult = await trader.SendOrder(orderArg);
            if (sendResult.IsError)//委托报错
            {
                keepFollowArg.Result = new ResultInfo(-1, "委托失败，追价停止 \r\n原因：" + sendResult.ErrorMsg);
                return true;
            }
            // The wait is one second shorter than the interval and never negative; e.g. an
            // interval of 3 waits 2000 ms, while 0 or 1 waits none.
            await Task.Run(async () => { await Task.Delay(Math.Max((timeOut - 1) * 1000, 0)); });//追价时间之内快速查询成交情况
            var ordersResult = await trader.GetOrderInfo();//查询追价委托
            if (ordersResult.IsError || ordersResult.Data == null || ordersResult.Data.Count == 0)//查询失败
            {
                keepFollowArg.Result = new ResultInfo(-1, "查询委托失败，追价停止 \r\n原因：" + ordersResult.ErrorMsg);
                return true;
            }

            //判断是否成交完成
            OrderInfo sendOrder = null;
            // The new order is found by the ID the send returned. Failing that, it is matched by
            // symbol, offset, side, price and quantity, taking the newest by OrderTime.
            if (!string.IsNullOrEmpty(sendResult.Data))
                sendOrder = ordersResult.Data.Find(x => x.OrderID == sendResult.Data);
            if (sendOrder == null)
            {
                var orders = ordersResult.Data.FindAll(x => x.Symbol == orderArg.Symbol && x.Offset == orderArg.Offset && x.OrderSide == orderArg.OrderSide &&
                                                        x.Price == orderArg.Price && x.Quantity == orderArg.Quantity);
                if (orders != null)
                {
                    sendOrder = orders.OrderByDescending(a => a.OrderTime).FirstOrDefault();
                }
            }
            if (sendOrder == null)
            {
                keepFollowArg.Result = new ResultInfo(-1, "委托失败，追价停止 \r\n原因：未找到委托");
                return true;
            }
            keepFollowArg.CancelOrderID = sendOrder.OrderID;
            // A fully traded order, or one partly traded and still queued, counts as success; any
            // other status returns false for another round.
            if (sendOrder.Status == OrderStatus.AllTraded || sendOrder.Status == OrderStatus.PartTradedQueueing)
            {
                var orderInfo = string.Format("{0}委托报价{1}已成交", orderArg.Symbol, price);
                keepFollowArg.Result = new ResultInfo(0, "追价成功：\r\n" + orderInfo);
                return true;
            }
            return false;
        }
        public static async Task<ResultInfo> SuperFollowHandle(OrderInfo order)
        {
            double price;
            var tryPrice = TradeHelper.TryGetOverPrice(new Code_F(order.Symbol), order.OrderSide, out price);
            if (tryPrice.IsError)
            {
                return tryPrice;
            }
            return await OrderOperation.OrderFollow(order, OrderType.LimitedPrice, "超价跟", price);
        }
    }
    /// <summary>
    /// Mutable state carried across chase rounds: the order to cancel next and the outcome of the
    /// latest round.
    /// </summary>
    public class KeepFollowArg
    {
        public string CancelOrderID { get; set; }
        public ResultInfo Result { get; set; }
    }
}
