/*
 * Turns keyboard-triggered trading actions on one instrument and broker account into trade
 * requests: buy or sell orders, closing, reversing, locking or netting positions, and cancelling
 * open orders. Buy and sell requests share one path, ExecuteBuyOrSell. It prices the order, builds
 * order arguments for auto, open or close mode, runs a risk check and sends each argument. Lookups
 * read DataCenterManger's position and order centers, and most actions show a tip instead of
 * acting when nothing matches and KeyBoardOrderKeys.IsShowKeyboardTips is set. CancelOneOrder
 * shares the _orders dictionary with the order-changed handler, which the constructor subscribes,
 * so it can wait for a cancel to be confirmed before a new order goes out.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Business;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;
using Privotec.CompositeControl;
using Privotec.Interface;
using Privotec.Sdk;
using Jalsavan.Sdk;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using KeyBoardOrderKeys = Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys;

namespace Flight.FutureTrader
{
    public class KeyBoardOrderExecute
    {
        #region
        /// <summary>
        /// Timestamp passed to the previous LimitClick call, starting at 0. Every call overwrites
        /// it, whether or not that call was throttled.
        /// </summary>
        private int _lastDate;

        /// <summary>
        /// 键盘下单委托类型转报单委托类型
        /// </summary>
        /// <param name="orderTypeEnum"></param>
        /// <returns></returns>
        private OrderType ChangeOrderType(KeyBoardOrderType orderTypeEnum)
        {
            // Maps the keyboard price choice to the quote lookup type used in ExecuteBuyOrSell. 市价
            // becomes 即成剩撤, and any value not listed here falls back to 对方最优, the same as 对手价.
            if (orderTypeEnum == KeyBoardOrderType.最新价) 
            {
                return OrderType.最新价;
            }
            else if(orderTypeEnum == KeyBoardOrderType.对手价)
            {
                return OrderType.对方最优;
            }
            else if (orderTypeEnum == KeyBoardOrderType.挂单价)
            {
                return OrderType.本方最优;
            }
            else if (orderTypeEnum == KeyBoardOrderType.市价)
            {
                return OrderType.即成剩撤;
            }
            else if (orderTypeEnum == KeyBoardOrderType.超价)
            {
                return OrderType.超价;
            }
            else
            {
                return OrderType.对方最优;
            }
        }

        /// <summary>
        /// 下单时间限制
        /// </summary>
        /// <param name="timespan">时间戳</param>
        /// <param name="limitMilliseconds">时间限制</param>
        /// <returns></returns>
        public bool LimitClick(int timespan, int limitMilliseconds)
        {
            // Returns true when this call comes sooner than limitMilliseconds after the previous
            // one. Example: _lastDate 1000, timespan 1300, limit 500 gives 300 < 500, so true;
            // timespan 1600 with limit 500 gives 600, so false.
            int milliseconds = timespan - _lastDate;
            Trace.WriteLine(milliseconds);
            if (milliseconds < limitMilliseconds)
            {
                // Both branches record the new timestamp, so repeated fast clicks are measured
                // against each other rather than against the last accepted click.
                _lastDate = timespan;
                return true;
            }
            else
            {
                _lastDate = timespan;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// 订单集合
        /// </summary>
        private Dictionary<string, OrderInfo> _orders = new Dictionary<string, OrderInfo>();

        /// <summary>
        /// 添加订单数据刷新事件
        /// </summary>
        public KeyBoardOrderExecute()
        {
            // Subscribing here lets CancelOneOrder see status updates for the orders it tracks as
            // soon as the instance exists.
            this.AddOrderDataChangedEvent();
        }

        /// <summary>
        /// 添加订单事件
        /// </summary>
        public void AddOrderDataChangedEvent()
        {
            // Removing before adding keeps a single subscription even if this method is called
            // more than once, so the handler never runs twice per event.
            DataCenterManger.OrderCenter.OrderDataChanged -= OrderCenter_OrderDataChanged;
            DataCenterManger.OrderCenter.OrderDataChanged += OrderCenter_OrderDataChanged;
        }

        /// <summary>
        /// 移除订单事件
        /// </summary>
        public void RemoveOrderDataChangedEvent()
        {
            // The event source keeps a reference to this instance through the handler until it is
            // removed here.
            DataCenterManger.OrderCenter.OrderDataChanged -= OrderCenter_OrderDataChanged;
        }

        /// <summary>
        /// 订单变化事件
        /// </summary>
        /// <param name="brokerAccount"></param>
        /// <param name="orderInfo"></param>
        private void OrderCenter_OrderDataChanged(BrokerAccount brokerAccount, OrderInfo orderInfo)
        {
            // Updates without an order ID cannot be matched to a tracked entry, so they are
            // ignored.
            if (orderInfo == null || String.IsNullOrEmpty(orderInfo.OrderID))
            {
                return;
            }
            // Only orders that CancelOneOrder registered are refreshed; all other order updates
            // are dropped so the dictionary holds just the orders being waited on.
            if(_orders.ContainsKey(orderInfo.OrderID))
            {
                _orders[orderInfo.OrderID] = orderInfo;
            }
        }

        public async Task CancelOneOrder(Code_F code, BrokerAccount brokerAccount, OrderSide orderSide)
        {
            // Collects open orders on this instrument and side; a null order list for the account
            // leaves orderInfos null, and the method then does nothing.
            var orderInfos = DataCenterManger.OrderCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId && o.IsOpen() && o.OrderSide == orderSide);
            if(orderInfos != null && orderInfos.Count > 0)
            {
                // Picks the most recent open order by OrderTime as the one to cancel.
                var order = orderInfos.OrderByDescending(o => o.OrderTime).FirstOrDefault();
                CancelOrderArg cancelOrderArg = new CancelOrderArg()
                {
                    OrderID = order.OrderID,
                    Exchange = order.Exchange,
                    Symbol = order.Symbol
                };
                // Registering the order before sending the cancel lets
                // OrderCenter_OrderDataChanged replace it with newer copies while this method
                // waits.
                if(!this._orders.ContainsKey(order.OrderID))
                {
                    this._orders.Add(order.OrderID, order);
                }
                // If the cancel request fails, a tip is shown and the method returns before the
                // polling loop and the removal below.
                ResultInfo cancelResult = await TradeCallerManager.Main.CancelOrder(cancelOrderArg);
                if (cancelResult.IsError)
                {
                    MessageShow.ShowTip("撤单失败：" + cancelResult.ErrorMsg, Application.Current.MainWindow, null, "确定");
                    return;
                }
                // Polls the tracked copy up to 100 times at 20 ms, roughly 2 seconds, so the
                // caller's new order goes out after the cancel is confirmed or that time has
                // passed.
                for (int i = 0; i < 100; i++)
                {
                    this._orders.TryGetValue(order.OrderID, out OrderInfo newOrder);
                    if (newOrder.Status == OrderStatus.CANCELD)
                    {
                        break;
                    }
                    else 
                    {
                        await Task.Delay(20);
                    }
                }
                // Stops tracking the order whether or not CANCELD was seen.
                _orders.Remove(order.OrderID);
            }
        }

        private async Task ExecuteBuyOrSell(OpenOrClose openOrClose, KeyBoardOrderType orderTypeEnum, OrderSide orderSide, int volumn, Code_F code, BrokerAccount brokerAccount)
        {
            // The variety code must be in QuerySupport.VarietyInfos; otherwise a tip is shown and
            // no order is built.
            if(!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out VarietyInfo variety))
            {
                MessageShow.ShowTip("请输入支持的品种！", Application.Current.MainWindow, null, "确定");
                return;
            }
            // Stays NaN until one of the branches below fills in a price.
            double order_price = double.NaN;
            // For 超价 the buy side is priced from the short side and the sell side from the long
            // side through TradeHelper.GetOverPrice; other types read a price from the quote
            // manager.
            if (orderTypeEnum == KeyBoardOrderType.超价)
            {
                if(orderSide == OrderSide.Buy)
                {
                    //买
                    order_price = TradeHelper.GetOverPrice(code, PosSide.Short);
                }
                else
                {
                    order_price = TradeHelper.GetOverPrice(code, PosSide.Long);
                }
            }
            else
            {
                QuoteManager.Instance.GetOrderQuote(code.InstrumentId, ChangeOrderType(orderTypeEnum), orderSide, out order_price);
            }

            var openArgs = new List<SendOrderArg>();
            // The order is always sent as 限价 at the price chosen above, whatever keyboard price
            // type was picked.
            var sendOrderArg = new SendOrderArg()
            {
                Exchange = code.Exchange,
                Symbol = code.InstrumentId,
                Price = order_price,
                OrderType = OrderType.限价,
            };
            // Auto mode asks the user to confirm, then lets TwoKeyTradeManager decide the open and
            // close split for the volume. It uses TradeCallerManager.Main.BrokerAccount rather
            // than the brokerAccount argument.
            if (openOrClose == OpenOrClose.自动开平)
            {
                //采用统一接口进行自动开平调用
                if(orderSide == OrderSide.Buy)
                {
                    // Declining the confirmation dialog ends the request before any order
                    // arguments are built.
                    if(!MessageShow.QuesionAction("委托", new List<string>() { code.InstrumentId, order_price.ToString(), "买", "自动开平" }, null, TradeType.未知, null))
                    {
                        return;
                    }
                    openArgs = await TwoKeyTradeManager.GetTwoKeySendOrderAgrs(TradeCallerManager.Main.BrokerAccount, code, volumn, order_price, TradeButtonType.Buy);
                }
                else
                {
                    if (!MessageShow.QuesionAction("委托", new List<string>() { code.InstrumentId, order_price.ToString(), "卖", "自动开平" }, null, TradeType.未知, null))
                    {
                        return;
                    }
                    openArgs = await TwoKeyTradeManager.GetTwoKeySendOrderAgrs(TradeCallerManager.Main.BrokerAccount, code, volumn, order_price, TradeButtonType.Sell);
                }
                // A null result from the two-key manager means no orders are sent and no message
                // is shown here.
                if (openArgs == null)
                {
                    return;
                }
            }
            else if(openOrClose == OpenOrClose.开仓)
            {
                // With auto-cancel on, the newest open order on the same side is cancelled first,
                // and CancelOneOrder waits for the cancel before the new open order is added.
                if (KeyBoardOrderKeys.IsAutoCancel)
                {
                    await this.CancelOneOrder(code, brokerAccount, orderSide);
                }
                // Open mode sends exactly one argument carrying the full volume.
                sendOrderArg.Offset = Offset.开仓;
                sendOrderArg.Quantity = volumn;
                sendOrderArg.OrderSide = orderSide;
                openArgs.Add(sendOrderArg);
            }
            else if(openOrClose == OpenOrClose.平仓)
            {
                if (KeyBoardOrderKeys.IsAutoCancel)
                {
                    await this.CancelOneOrder(code, brokerAccount, orderSide);
                }
                // A buy closes short positions and a sell closes long ones, so the opposite
                // position side is passed.
                openArgs = TradeHelper.GetCloseOrderArgs(orderSide == OrderSide.Buy ? PosSide.Short : PosSide.Long, code, brokerAccount, volumn, order_price);
                // No close arguments means no position on that side to close, so an error tip
                // names the missing side and nothing is sent.
                if (openArgs == null || openArgs.Count == 0)
                {
                    MessageTip.SetError("平仓无效", (orderSide == OrderSide.Buy ? "当前合约没有可用空仓持仓" : "当前合约没有可用多仓持仓"), brokerAccount);
                    return;
                }
            }

            // If openOrClose matches none of the three modes, openArgs is still the empty list, so
            // the risk check and the send loop below work on nothing.
            Window window = Window.GetWindow(Application.Current.MainWindow);
            // The whole batch is checked against risk limits once, before any argument is sent; a
            // failed check sends none of them.
            if (!await TradeHelper.CheckRiskRate(openArgs, TradeCallerManager.Main?.BrokerAccount, window))
            {
                return;
            }
            foreach (var item in openArgs)
            {
                ResultInfo resultInfo;
                
                // Auto-mode arguments go straight to SendOrder, while open and close arguments go
                // through StopLossOpenOperate.SendOrderAutoStop.
                if (openOrClose == OpenOrClose.自动开平)
                {
                    //进行统一报单
                    resultInfo = await TradeCallerManager.Main.SendOrder(item);
                }
                else
                {
                    resultInfo = await StopLossOpenOperate.SendOrderAutoStop(TradeCallerManager.Main.BrokerAccount, item);
                }
                // Each failure shows its own tip, and the loop continues with the remaining
                // arguments.
                if(resultInfo.IsError)
                {
                    MessageShow.ShowTip(resultInfo.ErrorMsg, Application.Current.MainWindow, null, "确定");
                }
            }
        }
        /// <summary>
        /// 买入报单
        /// </summary>
        /// <param name="purchaselimit"></param>
        /// <param name="volumn"></param>
        /// <param name="code"></param>
        /// <param name="brokerAccount"></param>
        /// <returns></returns>
        public async Task ExecutePurchaselimit(Privotec.Interface.Purchaselimit purchaselimit, int volumn, Code_F code, BrokerAccount brokerAccount)
        {
            // Buy entry point: reads the mode and price type from the purchaselimit setting and
            // forces the buy side.
            await this.ExecuteBuyOrSell(purchaselimit.OpenOrCloseEnum, purchaselimit.OrderTypeEnum, OrderSide.Buy, volumn, code, brokerAccount);
        }

        public async Task ExecutesellLimit(Privotec.Interface.SellLimit sellLimit, int volumn, Code_F code, BrokerAccount brokerAccount)
        {
            // Sell entry point: same path as the buy one, with the sell side forced.
            await ExecuteBuyOrSell(sellLimit.OpenOrCloseEnum, sellLimit.OrderTypeEnum, OrderSide.Sell, volumn, code, brokerAccount);
        }

        public async Task ExecuteOneKeyClosePosition(Code_F code, BrokerAccount brokerAccount)
        {
            var positionInfos = DataCenterManger.PositionCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId);
            // The price type for closing is read from the RatioPingCang setting before the
            // position check, and both closes below use it.
            var order_type = SettingHelpers.GetPriceOrderType(ConfigureKeys.RatioPingCang);
            // With no position and tips turned off, neither branch acts, so the call does nothing.
            if (positionInfos == null || positionInfos.Count == 0)
            {
                if (KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetError("一键平仓无效", "当前合约没有持仓", brokerAccount);
                    return;
                }
            }
            else
            {
                // The short position is closed first and awaited before the long one; each is
                // skipped when that side has no position.
                var shortPosition = positionInfos.Find(o => o.PosSide == PosSide.Short);
                if (shortPosition != null)
                {
                    //平空
                    await PositionOperation.ClosePositionAsync(shortPosition, 1, order_type, double.NaN);
                }

                var longposition = positionInfos.Find(o => o.PosSide == PosSide.Long);
                if (longposition != null)
                {
                    //平多
                    await PositionOperation.ClosePositionAsync(longposition, 1, order_type, double.NaN);
                }
            }
        }

        public async Task ExecuteOneKeyBackhand(Code_F code, BrokerAccount brokerAccount)
        {
            var positionInfos = DataCenterManger.PositionCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId);
            // The early return only happens when tips are shown; with tips off, control continues
            // to BackHand with the null or empty position list.
            if (positionInfos == null || positionInfos.Count == 0)
            {
                if (KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetError("一键反手无效", "当前合约没有持仓", brokerAccount);
                    return;
                }
            }
            await FastTradePublicMethod.BackHand(code, brokerAccount, positionInfos, "键盘下单", Application.Current.MainWindow).ConfigureAwait(false);
        }

        public async Task ExecuteOneKeyCloseAndCancel(Code_F code, BrokerAccount brokerAccount)
        {
            var positionInfos = DataCenterManger.PositionCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId);
            var orderInfos = DataCenterManger.OrderCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId && o.IsOpen());
            // The tip and early return need both no position and no open order, and tips turned
            // on; otherwise CloseBySymbolAsync runs for the instrument.
            if (positionInfos == null || positionInfos.Count == 0)
            {
                if (orderInfos == null || orderInfos.Count == 0)
                {
                    if (KeyBoardOrderKeys.IsShowKeyboardTips)
                    {
                        MessageTip.SetError("一键平仓与撤单无效", "当前合约没有持仓和委托", brokerAccount);
                        return;
                    }
                }
            }
            await PositionOperation.CloseBySymbolAsync(code.InstrumentId, brokerAccount);
        }

        public async Task ExecuteOneKeyLock(Code_F code, BrokerAccount brokerAccount)
        {
            var positionInfos = DataCenterManger.PositionCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId);
            // As in ExecuteOneKeyBackhand, the return only happens when tips are on; otherwise
            // ExecuteKeyLock is called anyway.
            if (positionInfos == null || positionInfos.Count == 0)
            {
                if (KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetError("一键锁仓无效", "当前合约没有持仓", brokerAccount);
                    return;
                }
            }
            await FastTradePublicMethod.ExecuteKeyLock(code, brokerAccount, positionInfos, "键盘下单", Application.Current.MainWindow).ConfigureAwait(false);
        }

        public async Task ExecuteFlatNetPosition(Code_F code, BrokerAccount brokerAccount, double price = double.NaN)
        {
            // A NaN price is passed through unchanged when the caller gives none.
            await FastTradePublicMethod.ExecuteFlatNetPosition(code, brokerAccount, "键盘下单", Application.Current.MainWindow, price);
        }

        public async Task ExecuteCancelAllOrders(Code_F code, BrokerAccount brokerAccount)
        {
            // Cancels through the shared fast-trade routine, labelled with the keyboard-order
            // source string.
            await FastTradePublicMethod.ExecuteCancelAllOrders(code, brokerAccount, "键盘下单", Application.Current.MainWindow);
        }

        public async Task ExecuteCancelBuyOrders(Code_F code, BrokerAccount brokerAccount)
        {
            // Gathers every open buy order on the instrument for this account.
            var orderInfos = DataCenterManger.OrderCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId && o.IsOpen() && o.OrderSide == OrderSide.Buy);
            if(orderInfos != null && orderInfos.Count > 0)
            {
                // Orders are cancelled one at a time; the first failed cancel shows a tip and
                // stops the rest, leaving later orders open.
                foreach (var orderInfo in orderInfos)
                {
                    CancelOrderArg cancelOrderArg = new CancelOrderArg()
                    {
                        OrderID = orderInfo.OrderID,
                        Exchange = orderInfo.Exchange,
                        Symbol = orderInfo.Symbol
                    };
                    ResultInfo cancelResult = await TradeCallerManager.Main.CancelOrder(cancelOrderArg);
                    if (cancelResult.IsError)
                    {
                        MessageShow.ShowTip("撤单失败：" + cancelResult.ErrorMsg, Application.Current.MainWindow, null, "确定");
                        return;
                    }
                }
            }
            else
            {
                if(KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetError("撤买入无效", "当前合约无买入委托", brokerAccount);
                }
            }
        }

        public async Task ExecuteCancelSellOrders(Code_F code, BrokerAccount brokerAccount)
        {
            // Sell-side counterpart of ExecuteCancelBuyOrders, with the same stop-on-first-failure
            // rule.
            var orderInfos = DataCenterManger.OrderCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId && o.IsOpen() && o.OrderSide == OrderSide.Sell);
            if (orderInfos != null && orderInfos.Count > 0)
            {
                foreach (var orderInfo in orderInfos)
                {
                    CancelOrderArg cancelOrderArg = new CancelOrderArg()
                    {
                        OrderID = orderInfo.OrderID,
                        Exchange = orderInfo.Exchange,
                        Symbol = orderInfo.Symbol
                    };
                    ResultInfo cancelResult = await TradeCallerManager.Main.CancelOrder(cancelOrderArg);
                    if (cancelResult.IsError)
                    {
                        MessageShow.ShowTip("撤单失败：" + cancelResult.ErrorMsg, Application.Current.MainWindow, null, "确定");
                        return;
                    }
                }
            }
            else
            {
                if (KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetError("撤卖出无效", "当前合约无卖出委托", brokerAccount);
                }
            }
        }

        public async Task ExecuteCancelFirstOrders(Code_F code, BrokerAccount brokerAccount)
        {
            var orderInfos = DataCenterManger.OrderCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId && o.IsOpen());
            if (orderInfos != null && orderInfos.Count > 0)
            {
                // Sorting by OrderTime in descending order means the newest open order on the
                // instrument is the one cancelled.
                var order = orderInfos.OrderByDescending(o => o.OrderTime).FirstOrDefault();
                CancelOrderArg cancelOrderArg = new CancelOrderArg()
                {
                    OrderID = order.OrderID,
                    Exchange = order.Exchange,
                    Symbol = order.Symbol
                };
                ResultInfo cancelResult = await TradeCallerManager.Main.CancelOrder(cancelOrderArg);
                if (cancelResult.IsError)
                {
                    MessageShow.ShowTip("撤单失败：" + cancelResult.ErrorMsg, Application.Current.MainWindow, null, "确定");
                    return;
                }
            }
            else
            {
                if(KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetError("撤最近一笔无效", "当前合约没有委托", brokerAccount);
                }
            }
        }

        public async Task ExecuteCancelLastOrders(Code_F code, BrokerAccount brokerAccount) 
        {
            var orderInfos = DataCenterManger.OrderCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId && o.IsOpen());
            if (orderInfos != null && orderInfos.Count > 0)
            {
                // Sorting by OrderTime in ascending order means the oldest open order on the
                // instrument is the one cancelled.
                var order = orderInfos.OrderBy(o => o.OrderTime).FirstOrDefault();
                CancelOrderArg cancelOrderArg = new CancelOrderArg()
                {
                    OrderID = order.OrderID,
                    Exchange = order.Exchange,
                    Symbol = order.Symbol
                };
                ResultInfo cancelResult = await TradeCallerManager.Main.CancelOrder(cancelOrderArg);
                if (cancelResult.IsError)
                {
                    MessageShow.ShowTip("撤单失败：" + cancelResult.ErrorMsg, Application.Current.MainWindow, null, "确定");
                    return;
                }
            }
            else
            {
                if (KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetError("撤最早一笔无效", "当前合约没有委托", brokerAccount);
                }
            }
        }
    }
}
