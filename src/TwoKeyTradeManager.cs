/*
 * Turns a buy or sell click on one futures contract into the limit orders to send, reusing the
 * account's pending orders on the same side. GetTwoKeySendOrderAgrs asks GetTwokeyArgs for three
 * things: close args against uncovered opposite position, the pending orders to cancel, and the
 * new legs to re-place at the clicked price. It then cancels those orders and waits on a shared
 * semaphore, which OnEffectOrderChanged releases once every tracked cancellation is reported.
 * Finally it builds the new legs, splitting close legs between close-today and close-yesterday on
 * SHFE and INE. The static constructor subscribes both event handlers, and _cancelOrderDic holds
 * the per-account IDs still awaiting cancellation.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.Sdk.Business.TradeCenter;
using Flight.TradeCenter.DataCenter.Trade.Order;
using Flight.TradeCore;
using Ths.Sdk;
using Flight.TradeCenter;
using Hevo.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCenter.DataCenter.Trade.Position;
using System.Threading;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 双开逻辑
    /// </summary>
    public static class TwoKeyTradeManager
    {
        /// <summary>
        /// Starts at 0 with a maximum of 1, so Wait in GetTwoKeySendOrderAgrs blocks until
        /// OnEffectOrderChanged releases it. One instance serves every account.
        /// </summary>
        private static SemaphoreSlim _semaphoreSlim;
        /// <summary>
        /// Per account, holds the IDs of orders cancelled by GetTwoKeySendOrderAgrs whose Canceled
        /// status has not arrived yet. IDs leave one by one in OnEffectOrderChanged, as a group on
        /// the wait timeout, or all at once when the account is removed.
        /// </summary>
        private static Dictionary<BrokerAccount, List<string>> _cancelOrderDic;
        /// <summary>
        /// Runs once before the class is first used, so both handlers are subscribed before any
        /// cancellation is tracked.
        /// </summary>
        static TwoKeyTradeManager()
        {
            _semaphoreSlim = new SemaphoreSlim(0, 1);
            _cancelOrderDic = new Dictionary<BrokerAccount, List<string>>();
            DataCenterManger.OrderCenter.OnEffectOrderChanged += OnEffectOrderChanged;
            Flight.TradeCenter.TradeCallerManager.TraderChanged += OnTraderChanged;
        }

        /// <summary>
        /// Counts down tracked cancellations: an order reported Canceled is struck from its
        /// account's list, and an emptied list releases the waiting caller. Untracked orders and
        /// any other status are ignored.
        /// </summary>
        private static void OnEffectOrderChanged(BrokerAccount arg1, OrderInfo arg2)
        {
            if (arg2 == null || arg2.Status != OrderStatus.Canceled)
            {
                return;
            }
            try
            {
                if (_cancelOrderDic.TryGetValue(arg1, out var info))
                {
                    if (info.Contains(arg2.OrderID))
                    {
                        info.Remove(arg2.OrderID);
                        // Releases only once every tracked ID is confirmed and the count is zero.
                        // Releasing while already at the maximum of one would throw
                        // SemaphoreFullException.
                        if (info.Count == 0 && _semaphoreSlim.CurrentCount == 0)
                        {
                            LogHelper.Trade.LogInfo($"Twokey _semaphoreSlim Release");
                            _semaphoreSlim.Release();
                            LogHelper.Trade.LogInfo($"Twokey remove cancel orderid {arg2.OrderID}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. An error raised before Release leaves the waiter to its
                // 3000 ms timeout.
                LogHelper.Trade.LogError($"Twokey OnEffectOrderChanged error {ex.ToString()}");
            }
        }


        /// <summary>
        /// When an account is removed (isAdd false), its pending cancellation IDs are dropped.
        /// Additions need no action.
        /// </summary>
        private static void OnTraderChanged(BrokerAccount account, bool isAdd)
        {
            if (isAdd)
            {
                return;
            }
            if (_cancelOrderDic.TryGetValue(account, out var info))
            {
                _cancelOrderDic.Remove(account);
            }
        }
        /// <summary>
        /// Builds the final order list for a click of volume lots at price. GetTwokeyArgs plans it,
        /// the chosen pending orders are cancelled, the legs in listNewOrderParams become
        /// SendOrderArgs, and args with equal Offset and Price are merged. If an exception is
        /// thrown, it is logged and the args gathered so far are still merged and returned.
        /// </summary>
        public static async Task<List<SendOrderArg>> GetTwoKeySendOrderAgrs(BrokerAccount account, Ths.Sdk.Code_F code, int volume, double price, TradeButtonType tradeButtonType)
        {
            IEnumerable<OrderInfo> infos = DataCenterManger.OrderCenter.GetOpenOrderInfos(account).Where(r => r.Symbol == code.InstrumentId);
            var side = tradeButtonType == TradeButtonType.Buy ? OrderSide.Buy : OrderSide.Sell;
            // Pending orders of every offset on the click's side; the IDs chosen for cancellation
            // are matched against these.
            List<OrderInfo> openInfos = infos?.Where(r => r.OrderSide == side).ToList();
            List<SendOrderArg> orderArgs = new List<SendOrderArg>();
            List<TwoKeyTradeArgs> listNewOrderParams = new List<TwoKeyTradeArgs>();
            List<string> listOrderID = new List<string>();
            try
            {
                orderArgs = GetTwokeyArgs(account, code, price, volume, tradeButtonType, ref listNewOrderParams, ref listOrderID);
                // Stays empty when the click fits inside uncovered position, and then nothing is
                // cancelled.
                if (listOrderID.Any())
                {
                    List<OrderInfo> cancelOrders = openInfos.Where(r => listOrderID.Contains(r.OrderID)).ToList();
                    if (cancelOrders != null && cancelOrders.Any())
                    {
                        // If cancelling reports an error, no IDs are tracked and no wait happens,
                        // but the new legs are still built below.
                        var result = await OrderOperation.CancelAll(cancelOrders).ConfigureAwait(false);
                        if (!result.IsError)
                        {
                            // The account may already have IDs listed from an earlier click, so
                            // the new IDs are appended to that list.
                            if (!_cancelOrderDic.TryGetValue(account, out var cancelInfoList))
                            {
                                cancelInfoList = new List<string>();
                                // Every cancelled order's ID is tracked, so the wait ends once
                                // all of them are confirmed.
                                cancelInfoList.AddRange(cancelOrders.Select(r => r.OrderID));
                                _cancelOrderDic.Add(account, cancelInfoList);
                            }
                            else
                            {
                                cancelInfoList.AddRange(cancelOrders.Select(r => r.OrderID));
                            }

                            LogHelper.Trade.LogInfo($"Twokey begin wait for semaphoreSlim");
                            // Blocks the calling thread for up to 3000 ms. On timeout the IDs are
                            // no longer tracked. The new orders are built either after all
                            // confirmations or after the timeout.
                            if (!_semaphoreSlim.Wait(3000))
                            {
                                cancelInfoList.RemoveAll(r => cancelOrders.Any(c => c.OrderID == r));
                            }
                            LogHelper.Trade.LogInfo($"Twokey end wait for semaphoreSlim");
                        }
                    }
                }

                // Each leg re-places the consumed volume of a cancelled order at the clicked
                // price, keeping that order's offset.
                if (listNewOrderParams.Any())
                {
                    // Buying closes the Sell position and selling closes the Buy position, the
                    // same pick GetTwokeyArgs makes.
                    var posside = tradeButtonType == TradeButtonType.Buy ? PosSide.Sell : PosSide.Buy;
                    var positionInfo = DataCenterManger.PositionCenter.Get(account).Where(r => r.Symbol == code.InstrumentId)?.FirstOrDefault(r => r.PosSide == posside);
                    // Close capacity is split three ways: closable = Position − Frozen, today =
                    // TodayEnablePosition, yesterday = the rest. Example: Position 10, Frozen 2
                    // and TodayEnablePosition 3 give 8, 3 and 5. With no position, all three are
                    // 0.
                    var canCloseVolume = positionInfo == null ? 0 : positionInfo.Position - positionInfo.Frozen;
                    var closeTodayVolume = positionInfo == null ? 0 : positionInfo.TodayEnablePosition;
                    var closeYesTodayVolume = positionInfo == null ? 0 : canCloseVolume - closeTodayVolume;
                    foreach (var item in listNewOrderParams)
                    {
                        if (item.Offset == Offset.Close || item.Offset == Offset.CloseToday)
                        {
                            // TradeHelper.CloseOrderArgs may return several args for one leg; each
                            // one is checked below against the running today and yesterday
                            // counters.
                            var closesargs = TradeHelper.CloseOrderArgs(positionInfo, item.Volume, item.Price);
                            if (closesargs != null && closesargs.Any())
                            {
                                // Only SHFE and INE args are reworked between close-today and
                                // close; other exchanges take the helper's args as they are.
                                if (positionInfo.Exchange == Exchange_F.F_SHFE || positionInfo.Exchange == Exchange_F.F_INE)
                                {
                                    foreach (var it in closesargs)
                                    {
                                        // The counters are saved before this arg so a split can
                                        // send exactly what was left. The counter for the arg's
                                        // own offset is decremented first, even when the arg is
                                        // later sent unchanged.
                                        var closeTodayCache = closeTodayVolume;
                                        var closeYesTodayCache = closeYesTodayVolume;
                                        if (it.Offset == Offset.CloseToday)
                                        {
                                            closeTodayVolume -= it.Quantity;
                                        }
                                        else
                                        {
                                            closeYesTodayVolume -= it.Quantity;
                                        }

                                        // When SetNotFirstCloseToday(code) is false, close-today
                                        // args draw on today's volume first. Example: with today
                                        // at 2 and an arg of CloseToday 5, the counter falls from
                                        // 2 to −3, so CloseToday 2 and Close 3 are sent.
                                        if (!SettingManager.SetNotFirstCloseToday(code) && it.Offset == Offset.CloseToday)
                                        {
                                            //先平今
                                            if (closeTodayVolume <= 0 && closeTodayCache > 0)
                                            {
                                                SendOrderArg sendOrder1 = GetNewSendOrderArg(it, Offset.CloseToday, closeTodayCache);
                                                orderArgs.Add(sendOrder1);
                                                if (closeTodayVolume < 0)
                                                {
                                                    SendOrderArg sendOrder2 = GetNewSendOrderArg(it, Offset.Close, it.Quantity - closeTodayCache);
                                                    orderArgs.Add(sendOrder2);
                                                }
                                            }
                                            else if (closeTodayVolume > 0)
                                            {
                                                // Today's volume covers this order whole, so it
                                                // goes as it is.
                                                orderArgs.Add(it);
                                            }
                                            else
                                            {
                                                // Today's volume was already used up before this
                                                // arg. It is re-sent as Close only if yesterday's
                                                // volume can hold all of it; otherwise no order is
                                                // added for it.
                                                if (closeYesTodayVolume > 0 && closeYesTodayVolume - it.Quantity >= 0)
                                                {
                                                    SendOrderArg sendOrdernew = GetNewSendOrderArg(it, Offset.Close, it.Quantity);
                                                    orderArgs.Add(sendOrdernew);
                                                    closeYesTodayVolume -= it.Quantity;
                                                }
                                            }
                                        }
                                        else if (SettingManager.SetNotFirstCloseToday(code) && it.Offset == Offset.Close)
                                        {
                                            // Mirror case for when the setting is true: close args
                                            // draw on yesterday's volume first and the overflow
                                            // goes to CloseToday. Example: with yesterday at 1 and
                                            // an arg of Close 4, the counter falls to −3, so Close
                                            // 1 and CloseToday 3 are sent.
                                            if (closeYesTodayVolume <= 0 && closeYesTodayCache > 0)
                                            {
                                                SendOrderArg sendOrder1 = GetNewSendOrderArg(it, Offset.Close, closeYesTodayCache);
                                                orderArgs.Add(sendOrder1);
                                                if (closeYesTodayVolume < 0)
                                                {
                                                    SendOrderArg sendOrder2 = GetNewSendOrderArg(it, Offset.CloseToday, it.Quantity - closeYesTodayCache);
                                                    orderArgs.Add(sendOrder2);
                                                }
                                            }
                                            else if (closeYesTodayVolume > 0)
                                            {
                                                // Yesterday's volume covers this order whole, so it
                                                // goes as it is.
                                                orderArgs.Add(it);
                                            }
                                            else
                                            {
                                                // Yesterday's volume was already used up before this
                                                // arg. It is re-sent as CloseToday only if today's
                                                // volume can hold all of it; otherwise it adds
                                                // nothing.
                                                if (closeTodayVolume > 0 && closeTodayVolume - it.Quantity >= 0)
                                                {
                                                    SendOrderArg sendOrdernew = GetNewSendOrderArg(it, Offset.CloseToday, it.Quantity);
                                                    orderArgs.Add(sendOrdernew);
                                                    closeTodayVolume -= it.Quantity;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Args whose offset is not the one the setting favours
                                            // are sent unchanged.
                                            orderArgs.Add(it);
                                        }
                                    }
                                }
                                else
                                {
                                    orderArgs.AddRange(closesargs);
                                }
                            }
                        }
                        else if (item.Offset == Offset.Open)
                        {
                            // Open legs become new limit orders at the leg's price, on the click's
                            // side.
                            SendOrderArg sendOrder = new SendOrderArg
                            {
                                Exchange = code.Exchange,
                                Symbol = code.InstrumentId,
                                Price = item.Price,
                                OrderType = OrderType.Limit,
                                Offset = item.Offset,
                                Quantity = item.Volume,
                                OrderSide = side,
                            };
                            orderArgs.Add(sendOrder);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "TwoKeyTradeManager.GetTwoKeySendOrderAgrs", $"{ex.ToString()}");
            }

            // Merges args that share Offset and Price into the first of them by adding Quantity;
            // side and symbol are not compared. Example: Close 2 at 3500 and Close 3 at 3500
            // become one Close 5. The first arg object is changed in place.
            List<SendOrderArg> newOrderArgst = new List<SendOrderArg>();
            foreach (var item in orderArgs)
            {
                var middleOrderSendArg = newOrderArgst.FirstOrDefault(r => r.Offset == item.Offset && r.Price == item.Price);
                if (middleOrderSendArg != null)
                {
                    middleOrderSendArg.Quantity += item.Quantity;
                    continue;
                }
                newOrderArgst.Add(item);
            }
            return newOrderArgst;
        }

        /// <summary>
        /// Plans a click. It returns close args for the part covered by uncovered opposite
        /// position, fills listOrderID with same-side pending orders to cancel and
        /// listNewOrderParams with legs to re-place, and adds an Open arg for any volume left.
        /// Pending close orders are consumed before pending open orders.
        /// </summary>
        private static List<SendOrderArg> GetTwokeyArgs(BrokerAccount account, Ths.Sdk.Code_F code, double price, int volume, TradeButtonType tradeButtonType, ref List<TwoKeyTradeArgs> listNewOrderParams, ref List<string> listOrderID)
        {
            IEnumerable<OrderInfo> infos = DataCenterManger.OrderCenter.GetOpenOrderInfos(account).Where(r => r.Symbol == code.InstrumentId);
            var side = tradeButtonType == TradeButtonType.Buy ? OrderSide.Buy : OrderSide.Sell;
            var posside = tradeButtonType == TradeButtonType.Buy ? PosSide.Sell : PosSide.Buy;
            // Same-side pending orders are split by offset into Close, CloseToday and Open.
            List<OrderInfo> occInfos = infos?.Where(r => r.Offset == Offset.Close && r.OrderSide == side)?.ToList();
            List<OrderInfo> othInfos = infos?.Where(r => r.Offset == Offset.CloseToday && r.OrderSide == side)?.ToList();
            List<OrderInfo> openInfos = infos?.Where(r => r.Offset == Offset.Open && r.OrderSide == side)?.ToList();
            var positionInfo = DataCenterManger.PositionCenter.Get(account).Where(r => r.Symbol == code.InstrumentId)?.FirstOrDefault(r => r.PosSide == posside);
            List<SendOrderArg> orderArgs = new List<SendOrderArg>();
            List<TwoKeyTradeArgs> allOCCParams = new List<TwoKeyTradeArgs>();
            List<TwoKeyTradeArgs> allOTHParams = new List<TwoKeyTradeArgs>();
            SendOrderArg sendOrder1 = new SendOrderArg
            {
                Exchange = code.Exchange,
                Symbol = code.InstrumentId,
                Price = price,
                OrderType = OrderType.Limit,
            };

            var occ = TransferOrderParams(occInfos);
            if (occ.Any())
            {
                // A Buy consumes the highest-priced pending orders first and a Sell the lowest; on
                // equal prices the oldest order goes first.
                var occOrders = tradeButtonType == TradeButtonType.Buy ? occ.OrderByDescending(r => r.Price).ThenBy(r => r.OrderTime) : occ.OrderBy(r => r.Price).ThenBy(r => r.OrderTime);
                allOCCParams.AddRange(occOrders);
            }
            var oth = TransferOrderParams(othInfos);
            if (oth.Any())
            {
                var othOrders = tradeButtonType == TradeButtonType.Buy ? oth.OrderByDescending(r => r.Price).ThenBy(r => r.OrderTime) : oth.OrderBy(r => r.Price).ThenBy(r => r.OrderTime);
                // When the setting returns false, close-today orders go ahead of close orders and
                // are consumed first.
                if (SettingManager.SetNotFirstCloseToday(code))
                {
                    allOCCParams.AddRange(othOrders);
                }
                else
                {
                    allOCCParams.InsertRange(0, othOrders);
                }
            }





            var open = TransferOrderParams(openInfos);
            if (open.Any())
            {
                var openOrders = tradeButtonType == TradeButtonType.Buy ? open.OrderByDescending(r => r.Price).ThenBy(r => r.OrderTime) : open.OrderBy(r => r.Price).ThenBy(r => r.OrderTime);
                allOTHParams.AddRange(openOrders);
            }


            if (positionInfo != null && volume > 0)
            {
                var tAmount = allOCCParams.Where(r => r.Offset == Offset.Close || r.Offset == Offset.CloseToday).Sum(r => r.Volume);
                // Position not already held by pending close orders. Example: Position 10, pending
                // closes of 4 and a click of 8 give canCloseCount 6 and leave volume at 2. Close
                // args for 6 are made, and the remaining 2 lots are taken from pending orders.
                var canCloseCount = positionInfo.Position - tAmount;
                var funcicalVol = volume;
                volume -= canCloseCount;
                // The click fits inside uncovered position, so the whole original volume is closed
                // and no pending order is touched.
                if (volume <= 0)
                {
                    orderArgs = TradeHelper.CloseOrderArgs(positionInfo, funcicalVol, price);
                    return orderArgs;
                }

                if (canCloseCount > 0)
                {
                    orderArgs = TradeHelper.CloseOrderArgs(positionInfo, canCloseCount, price);
                }
            }

            // Remaining volume is drawn from pending close orders, then from pending open orders.
            // A true result means it ran out inside one order, so nothing is opened.
            if (RemoveTwoKeyOpenQuantity(allOCCParams, price, ref volume, ref listNewOrderParams, ref listOrderID))
            {
                return orderArgs;
            }

            if (RemoveTwoKeyOpenQuantity(allOTHParams, price, ref volume, ref listNewOrderParams, ref listOrderID))
            {
                return orderArgs;//True表示开仓数量够扣除
            }

            // Any volume left after both lists becomes a new Open order at the clicked price.
            if (volume > 0)
            {
                sendOrder1.Offset = Offset.Open;
                sendOrder1.Quantity = volume;
                sendOrder1.OrderSide = side;
                orderArgs.Add(sendOrder1);
            }
            return orderArgs;
        }

        /// <summary>
        /// 扣除双开数量（True表示开仓数量够扣除）
        /// </summary>
        private static bool RemoveTwoKeyOpenQuantity(List<TwoKeyTradeArgs> twoKeyArgList, double price, ref int volume, ref List<TwoKeyTradeArgs> listNewOrderParams, ref List<string> listOrderID)
        {
            // Walks the list in order and marks each touched order for cancellation. Example:
            // pending orders of 3 and 5 with volume 4 give a leg of 3 (volume 1), then a leg of 1
            // and a return of true. Only the consumed part of the last order is re-placed. If
            // volume reaches exactly 0, the loop ends and false is returned.
            foreach (var item in twoKeyArgList)
            {
                if (volume <= 0)
                {
                    break;
                }
                listOrderID.Add(item.OrderID);

                var itemVolume = item.Volume;
                if (itemVolume > volume)
                {
                    TwoKeyTradeArgs twokeyArg = new TwoKeyTradeArgs
                    {
                        Price = price,
                        Volume = volume,
                        Offset = item.Offset
                    };
                    listNewOrderParams.Add(twokeyArg);
                    return true;
                }
                TwoKeyTradeArgs twokeyArg1 = new TwoKeyTradeArgs
                {
                    Price = price,
                    Volume = itemVolume,
                    Offset = item.Offset
                };
                listNewOrderParams.Add(twokeyArg1);
                volume = volume - itemVolume;
            }
            return false;
        }

        /// <summary>
        /// Copies each order's ID, price, quantity, offset and time. Null or empty input gives an
        /// empty list.
        /// </summary>
        private static List<TwoKeyTradeArgs> TransferOrderParams(List<OrderInfo> orderInfos)
        {
            List<TwoKeyTradeArgs> args = new List<TwoKeyTradeArgs>();
            if (orderInfos != null && orderInfos.Any())
            {
                foreach (var item in orderInfos)
                {
                    string orderID = item.OrderID;
                    double price = item.Price;
                    int volume = item.Quantity;
                    Offset offset = item.Offset;
                    DateTime orderTime = item.OrderTime;
                    TwoKeyTradeArgs twoKeyTradeArgs = new TwoKeyTradeArgs
                    {
                        OrderID = orderID,
                        Price = price,
                        Volume = volume,
                        Offset = offset,
                        OrderTime = orderTime,
                    };
                    args.Add(twoKeyTradeArgs);
                }
            }
            return args;
        }

        /// <summary>
        /// Copies exchange, symbol, price, type and side from arg, with the given offset and
        /// quantity, so a split leg keeps its original price.
        /// </summary>
        private static SendOrderArg GetNewSendOrderArg(SendOrderArg arg, Offset offset, int quantity)
        {
            SendOrderArg sendOrder1 = new SendOrderArg
            {
                Exchange = arg.Exchange,
                Symbol = arg.Symbol,
                Price = arg.Price,
                OrderType = arg.OrderType,
                Offset = offset,
                Quantity = quantity,
                OrderSide = arg.OrderSide,
            };
            return sendOrder1;
        }

    }
}
