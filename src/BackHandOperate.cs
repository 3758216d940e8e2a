/*
 * Reverses a held futures position in two stages: SendBackHandOrder sends the closing orders and
 * records each returned order ID with its price and symbol under the account, and fills of those
 * closing orders later trigger opening orders on the other side. The static constructor hooks the
 * order, fill and trader events. OnOrderDataChanged rewrites a recorded ID into the order's own
 * ID, and OnTransactionDataChanged matches fills against recorded IDs and sends the opening order.
 * OnTraderChanged drops an account's records when its trader goes away, and every access to the
 * two per-account caches runs under one shared async lock.
 */
using Flight.Base;
using Flight.Quote;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;
using Hevo.CompositeControl;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Hevo.Util.EnumExtension;

namespace Flight.FutureTrader
{
    /// <summary>
    /// One pending closing order: the ID it is tracked by, the price to reuse for the opening
    /// order, and the symbol to open.
    /// </summary>
    class BackHandArg
    {
        internal string OrderID { get; set; }
        internal double Price { get; set; }
        internal string Symbol { get; set; }
    }
    /// <summary>
    /// 反手操作
    /// </summary>
    public static class BackHandOperate
    {
        /// <summary>
        /// Closing orders still waiting for fills, per account; SendBackHandOrder adds entries,
        /// OnOrderDataChanged rewrites their IDs and OnTransactionDataChanged looks them up.
        /// </summary>
        private static readonly Dictionary<BrokerAccount, List<BackHandArg>> _closeOrderLocalId = new Dictionary<BrokerAccount, List<BackHandArg>>();
        /// <summary>
        /// Serializes the sender and the event handlers, so a fill cannot be examined while a
        /// closing order's ID is still being recorded.
        /// </summary>
        private static readonly AsyncLock _threadAsyncLock = new AsyncLock();
        static BackHandOperate()
        {
            DataCenterManger.OrderCenter.OrderDataChanged += OnOrderDataChanged;
            DataCenterManger.TradeCenter.TransactionDataChanged += OnTransactionDataChanged;
            TradeCallerManager.TraderChanged += OnTraderChanged;
        }

        #region 下单

        /// <summary>
        /// 反手
        /// </summary>
        public async static Task<ResultInfo> SendBackHandOrder(BrokerAccount account, PositionInfo position, int backHandCount, OrderType orderType, double price = double.NaN)
        {
            if (position == null)
            {
                return new ResultInfo(-1, "未指定反手的持仓！");
            }

            // A long position is closed by selling and a short one by buying; the same side is
            // used to pick the quote.
            OrderSide orderSide = position.PosSide == PosSide.PosLong ? OrderSide.Sell : OrderSide.Buy;

            // NaN means no price was given, so the quote for this side and order type is looked up
            // into price; the given or looked-up price is also stored for the later opening order.
            if (double.IsNaN(price) && !QuoteManager.Instance.GetOrderQuote(position.Symbol, orderType, orderSide, out price))
            {
                return new ResultInfo(-1, position.Symbol + orderType.GetDescription() + "行情获取失败！");
            }

            // Only unfrozen lots count: with Position 10 and Frozen 4, 6 are available, so a
            // request for 8 fails and one for 5 goes on with enableVol set to 5.
            int enableVol = position.Position - position.Frozen;

            if (enableVol < backHandCount)
            {
                return new ResultInfo(-1, "持仓可用数量不足！");
            }
            enableVol = backHandCount;

            var trader = TradeCallerManager.Get(position.BrokerAccount);
            if (trader == null)
            {
                return new ResultInfo(-1, position.BrokerAccount.AccountID + "交易账号已退出！");
            }

            // TradeHelper.CloseOrderArgs may split the close into several orders; each is sent and
            // recorded on its own, and the first failure returns at once, leaving earlier orders
            // sent and recorded.
            List<SendOrderArg> args = TradeHelper.CloseOrderArgs(position, enableVol, price);
            foreach (var item in args)
            {
                LogHelper.Trade.LogInfo($"backhand close order,account:{account} symbol:{item.Symbol} quantity:{item.Quantity} price:{item.Price} orderside:{item.OrderSide}");

                // The lock is held from the send until the ID is recorded, so an order update or
                // fill for this order that arrives meanwhile waits and then finds the entry.
                using (await _threadAsyncLock.LockAsync())
                {
                    var result1 = await trader.SendOrder(item);
                    if (result1.IsError)
                    {
                        LogHelper.Trade.LogError($"backhand close order failed {result1.ErrorMsg} {trader.BrokerAccount} {position.Symbol} {enableVol} {price}");
                        return new ResultInfo(-1, $"平仓委托失败{result1.ErrorMsg}{trader.BrokerAccount}！");
                    }
                    else if (!string.IsNullOrEmpty(result1.Data))
                    {
                        // An empty ID leaves the order unrecorded, so its fills never open the
                        // opposite side; records are keyed by the account argument, while the
                        // trader was found from the position's account.
                        LogHelper.Trade.LogInfo("backhand close order result OrderID " + result1.Data);
                        if (_closeOrderLocalId.TryGetValue(account, out var listA))
                        {
                            listA.Add(new BackHandArg() { OrderID = result1.Data, Price = price, Symbol = position.Symbol });
                        }
                        else
                        {
                            List<BackHandArg> list = new List<BackHandArg>();
                            list.Add(new BackHandArg() { OrderID = result1.Data, Price = price, Symbol = position.Symbol });
                            _closeOrderLocalId[account] = list;
                        }
                    }
                }
            }
            return new ResultInfo(0, "ok");
        }

        /// <summary>
        /// When a trader is removed (isAdd false), both the pending closing orders and the seen
        /// fill IDs of that account are discarded, so later fills for that account no longer reopen
        /// anything.
        /// </summary>
        private async static void OnTraderChanged(BrokerAccount account, bool isAdd)
        {
            if (isAdd) return;
            using (await _threadAsyncLock.LockAsync())
            {
                if (_closeOrderLocalId.TryGetValue(account, out var list))
                {
                    _closeOrderLocalId.Remove(account);
                }
                if (_tradeIdDic.TryGetValue(account, out var idList))
                {
                    _tradeIdDic.Remove(account);
                }
            }
        }

        /// <summary>
        /// Recorded IDs may have the form FrontID|SessionID|OrderRef; when an update's three fields
        /// match such an entry, it is replaced by one carrying order.OrderID with the same price
        /// and symbol, so fills, which are matched by OrderID, can find it.
        /// </summary>
        public async static void OnOrderDataChanged(BrokerAccount account, OrderInfo order)
        {
            if (order == null || string.IsNullOrEmpty(order.OrderID))
            {
                return;
            }
            try
            {
                using (await _threadAsyncLock.LockAsync())
                {
                    if (!_closeOrderLocalId.TryGetValue(account, out var list))
                    {
                        return;
                    }
                    int index = -1;
                    foreach (var item in list)
                    {
                        // IDs with fewer than three parts are left alone, and only the first
                        // matching entry is rewritten.
                        var str = item.OrderID.Split('|');
                        if (str.Length >= 3)
                        {
                            if (order.FrontID.ToString() == str[0]
                                && order.SessionID == str[1]
                                && order.OrderRef == str[2])
                            {
                                index = list.IndexOf(item);
                                break;
                            }
                        }
                    }
                    if (index >= 0)
                    {
                        list[index] = new BackHandArg() { OrderID = order.OrderID, Price = list[index].Price, Symbol = list[index].Symbol };
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError("backhand OnOrderDataChanged exception: " + ex.ToString());
            }

        }


        /// <summary>
        /// 处理反手成交缓存
        /// </summary>
        static Dictionary<BrokerAccount, List<string>> _tradeIdDic = new Dictionary<BrokerAccount, List<string>>();
        /// <summary>
        /// Reacts only to closing fills of recorded orders and ignores an ExecutionID already seen
        /// for the account. Each new fill sends an opening limit order at the recorded price for
        /// the fill's volume, on the fill's own side, so a Sell that closed a long opens a short.
        /// </summary>
        private async static void OnTransactionDataChanged(BrokerAccount account, TransactionInfo info)
        {
            if (info == null || info.Offset == Offset.Open || info.Offset == Offset.Unknown)
            {
                return;
            }
            try
            {
                using (await _threadAsyncLock.LockAsync())
                {
                    if (!_closeOrderLocalId.TryGetValue(account, out var list))
                    {
                        return;
                    }
                    var r = list.Find(o => o.OrderID == info.OrderID);
                    if (r == null)
                    {
                        return;
                    }

                    // For a combination symbol only fills of the leg with ID 0 go on, so one
                    // opening order on the combination is sent per fill of that leg rather than
                    // one per leg.
                    if (ArbitrageHelper.IsCombineSymbol(r.Symbol) && ArbitrageHelper.GetLegID(r.Symbol, info.Symbol) != 0)
                    {
                        return;
                    }

                    // The seen list per account grows with each handled fill and is cleared only
                    // when the account's trader is removed.
                    List<string> tradeList;
                    if (_tradeIdDic.TryGetValue(account, out tradeList))
                    {
                        if (tradeList.Contains(info.ExecutionID))
                        {
                            return;
                        }
                    }
                    if (_tradeIdDic.TryGetValue(account, out tradeList))
                    {
                        tradeList.Add(info.ExecutionID);
                    }
                    else
                    {

                        tradeList = new List<string>();
                        tradeList.Add(info.ExecutionID);
                        _tradeIdDic[account] = tradeList;
                    }


                    // The opening order takes the recorded symbol rather than the fill's, so for a
                    // combination the combination itself is opened.
                    var arg = new SendOrderArg()
                    {
                        Symbol = r.Symbol,
                        Exchange = info.Exchange,
                        Offset = Offset.Open,
                        OrderSide = info.OrderSide,
                        OrderType = OrderType.XianJia,
                        Price = r.Price,
                        Quantity = info.Volume
                    };

                    SendOpenOrder(account, arg);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError("backhand OnTransactionDataChanged exception: " + ex.ToString());
            }

        }


        /// <summary>
        /// Sends the opening order through StopLossOpenOperate.SendOrderAutoStop; the trader lookup
        /// only confirms the account still has a trader and names it in the error tip shown on
        /// failure.
        /// </summary>
        private async static Task SendOpenOrder(BrokerAccount account, SendOrderArg arg)
        {
            TradeCaller trader = TradeCallerManager.Get(account);
            if (trader == null)
            {
                LogHelper.Trade.LogError($"backhand open order get trader fail,account: {account}");
                return;
            }
            LogHelper.Trade.LogInfo($"backhand open order,account:{account} symbol:{arg.Symbol} quantity:{arg.Quantity} price:{arg.Price} orderside:{arg.OrderSide}");

            ResultInfo<string> result = await StopLossOpenOperate.SendOrderAutoStop(account, arg);
            if (result.IsError)
            {
                MessageTip.SetError("反手开仓委托失败", result.ErrorMsg, trader.BrokerAccount);
                LogHelper.Trade.LogError($"backhand open order failed {result.ErrorMsg} {trader.BrokerAccount}");
            }
        }
    }
    #endregion
}
