/*
 * Runs the quick-trade actions for one contract on one account: reversing the net available
 * position, locking the net position with an opposite opening order, closing the net position and
 * cancelling all open orders. Each action works out a net quantity from the long and short
 * entries. It then picks a price from the configured order type, using TradeHelper.GetOverPrice
 * for ShouBanJia or otherwise a quote for the chosen side. Orders go through BackHandOperate,
 * StopLossOpenOperate or the account's trader, and failures go to SetErrorTips, which shows or
 * suppresses the tip depending on whether the caller is keyboard trading, mouse trading or
 * anything else.
 */
using Flight.Base;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Hevo.CompositeControl;
using Hevo.Sdk;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ths.Sdk;
using System.Windows;
using Flight.TradeCore;
using Hevo.Util;

namespace Flight.FutureTrader
{
    public class FastTradePublicMethod
    {
        /// <summary>
        /// These two strings are compared with the type argument in SetErrorTips to decide which
        /// tip setting applies.
        /// </summary>
        public const string KeyBoardTrade = "键盘下单";
        public const string MouseTrade = "旋风下单";
        /// <summary>
        /// 反手
        /// </summary>
        public static async Task BackHand(Code_F code, BrokerAccount brokerAccount, List<PositionInfo> positionInfos, string type, Window window)
        {
            // The names are crossed: longpostion receives the short side's available lots and
            // shortpostion the long side's, so netPosition below is long available minus short
            // available.
            int longpostion = 0;
            int shortpostion = 0;
            PositionInfo shortPositionInfo = positionInfos?.Find(o => o.PosSide == PosSide.PosShort);
            PositionInfo longPositionInfo = positionInfos?.Find(o => o.PosSide == PosSide.PosLong);
            if (positionInfos != null && positionInfos.Count > 0)
            {
                if (shortPositionInfo != null)
                {
                    longpostion = shortPositionInfo.Position - shortPositionInfo.Frozen;
                }
                if (longPositionInfo != null)
                {
                    shortpostion = longPositionInfo.Position - longPositionInfo.Frozen;
                }
            }
            // Example: long 5 available and short 2 available give shortpostion 5, longpostion 2
            // and netPosition 3, so 3 lots of the long position are reversed; a negative value
            // reverses the short position by its absolute value.
            int netPosition = (shortpostion - longpostion);
            if (netPosition == 0)
            {
                SetErrorTips(type, "反手无效", "当前合约可用净持仓数量为0", brokerAccount);
                return;
            }

            int executeQty = Math.Abs(netPosition);

            // For ShouBanJia the order goes out as XianJia at the TradeHelper.GetOverPrice price
            // for the position's side; any other type is passed as is with NaN, leaving
            // SendBackHandOrder to fetch a quote.
            OrderType backhandType = SettingHelpers.GetPriceOrderType(ConfigureKeys.BackhandOrderType);
            double overPrice = double.NaN;
            ResultInfo result = null;
            if (netPosition > 0)
            {
                if (backhandType == OrderType.ShouBanJia)//反手赚的大
                {
                    // A missing position ends the action silently, with no tip.
                    if (longPositionInfo == null)
                    {
                        return;
                    }
                    overPrice = TradeHelper.GetOverPrice(code, longPositionInfo.PosSide);
                    result = await BackHandOperate.SendBackHandOrder(brokerAccount, longPositionInfo, executeQty, OrderType.XianJia, overPrice);
                }
                else//反手跑的比较快
                {
                    result = await BackHandOperate.SendBackHandOrder(brokerAccount, longPositionInfo, executeQty, backhandType, double.NaN);
                }
            }
            else
            {
                if (backhandType == OrderType.ShouBanJia)//反手赚的大
                {
                    if (shortPositionInfo == null)
                    {
                        return;
                    }
                    overPrice = TradeHelper.GetOverPrice(code, shortPositionInfo.PosSide);
                    result = await BackHandOperate.SendBackHandOrder(brokerAccount, shortPositionInfo, executeQty, OrderType.XianJia, overPrice);
                }
                else//反手跑的比较快
                {
                    result = await BackHandOperate.SendBackHandOrder(brokerAccount, shortPositionInfo, executeQty, backhandType, double.NaN);
                }
            }
            // result stays null only when one of the silent returns was taken; any error from
            // SendBackHandOrder, such as too few available lots or a failed quote, becomes a tip.
            if (result != null && result.IsError)
            {
                SetErrorTips(type, "反手无效", result.ErrorMsg, brokerAccount);
            }



        }
        /// <summary>
        /// 一键锁仓
        /// </summary>
        public static async Task ExecuteKeyLock(Code_F code, BrokerAccount brokerAccount, List<PositionInfo> positionInfos, string type, Window window)
        {
            // Locking uses total positions, not available ones: longPosition becomes long minus
            // short, and the smaller side is topped up with an opening order so both sides hold
            // the same lots.
            PositionInfo shortPositionInfo = positionInfos?.Find(o => o.PosSide == PosSide.PosShort);
            PositionInfo longPositionInfo = positionInfos?.Find(o => o.PosSide == PosSide.PosLong);

            int shortPosition = shortPositionInfo == null ? 0 : shortPositionInfo.Position;
            int longPosition = (longPositionInfo == null ? 0 : longPositionInfo.Position) - shortPosition;
            //净持仓数量
            OrderType locktype = SettingHelpers.GetPriceOrderType(ConfigureKeys.LockOrderType);
            List<SendOrderArg> sendOrderArgs = new List<SendOrderArg>();
            SendOrderArg sendOrderArg2 = new SendOrderArg() { Exchange = code.Exchange, Symbol = code.InstrumentId, OrderType = OrderType.XianJia, };
            double price = 0;

            // Example: long 5 and short 2 give 3, so 3 lots are opened with a Sell; long 1 and
            // short 4 give -3, so 3 lots are opened with a Buy.
            if (longPosition == 0)
            {
                SetErrorTips(type, "锁仓无效", "当前合约净持仓数量为0", brokerAccount);
                return;
            }
            else if (longPosition < 0)
            {
                
                // ShouBanJia takes its price from TradeHelper.GetOverPrice for the side being
                // held; other types look up a quote for the opening side; the order itself is
                // always sent as XianJia.
                if (locktype == OrderType.ShouBanJia)
                {
                    price = TradeHelper.GetOverPrice(code,  PosSide.PosShort);
                }
                else
                {
                    // A failed quote lookup returns silently, without sending the order.
                    if (!QuoteManager.Instance.GetOrderQuote(code.InstrumentId, locktype, OrderSide.Buy, out price))
                    {
                        return;
                    }
                }
                sendOrderArg2.Offset = Offset.Open;
                sendOrderArg2.Quantity = -longPosition;
                sendOrderArg2.Price = price;
                sendOrderArg2.OrderSide = OrderSide.Buy;
                sendOrderArgs.Add(sendOrderArg2);
            }
            else if (longPosition > 0)
            {
                
                if (locktype == OrderType.ShouBanJia)
                {
                    price = TradeHelper.GetOverPrice(code,  PosSide.PosLong);
                }
                else
                {
                    // The sell side returns silently on a failed quote in the same way.
                    if (!QuoteManager.Instance.GetOrderQuote(code.InstrumentId, locktype, OrderSide.Sell, out price))
                    {
                        return;
                    }
                }
                sendOrderArg2.Offset = Offset.Open;
                sendOrderArg2.Quantity = longPosition;
                sendOrderArg2.Price = price;
                sendOrderArg2.OrderSide = OrderSide.Sell;
                sendOrderArgs.Add(sendOrderArg2);
            }

            // The list holds at most one order; it goes through
            // StopLossOpenOperate.SendOrderAutoStop, and a failure shows a tip.
            foreach (SendOrderArg sendOrderArg in sendOrderArgs)
            {
                ResultInfo<string> result = await StopLossOpenOperate.SendOrderAutoStop(brokerAccount, sendOrderArg);
                if (result.IsError)
                {
                    SetErrorTips(type, "锁仓无效", result.ErrorMsg, brokerAccount);
                }
            }
        }
        /// <summary>
        /// 平净持仓  
        /// </summary>   
        public static async Task ExecuteFlatNetPosition(Code_F code, BrokerAccount brokerAccount, string type, Window window, double price = double.NaN)
        {
            // The account's positions are narrowed to this contract; if there are none, both
            // entries stay null and the net is zero, which leads to the zero tip.
            List<PositionInfo> positionInfos = DataCenterManger.PositionCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId);
            PositionInfo shortPositionInfo = positionInfos?.Find(o => o.PosSide == PosSide.PosShort);
            PositionInfo longPositionInfo = positionInfos?.Find(o => o.PosSide == PosSide.PosLong);

            int shortPosition = shortPositionInfo == null ? 0 : shortPositionInfo.Position;
            // Net from totals: long 5 (1 frozen) and short 2 give 3, so the long position is
            // chosen and closed by 3 lots, which is allowed because 4 are available.
            int longPosition = (longPositionInfo == null ? 0 : longPositionInfo.Position) - shortPosition;

            //净持仓数量
            OrderType closeOrderType = SettingHelpers.GetPriceOrderType(ConfigureKeys.RatioPingCang);
            PositionInfo pos = null;
            if (longPosition > 0)
            {
                // A price passed in is used unchanged; only NaN triggers the ShouBanJia or quote
                // lookup, on the Sell side when closing long and the Buy side when closing short.
                if (double.IsNaN(price) && longPositionInfo != null)
                {
                    if (closeOrderType == OrderType.ShouBanJia)
                    {
                        price = TradeHelper.GetOverPrice(code,  PosSide.PosLong);
                    }
                    else if (!QuoteManager.Instance.GetOrderQuote(longPositionInfo.Symbol, closeOrderType, OrderSide.Sell, out price))
                    {
                        return;
                    }
                }
                pos = longPositionInfo;
            }
            else if (longPosition < 0)
            {
                if (double.IsNaN(price) && shortPositionInfo != null)
                {
                    if (closeOrderType == OrderType.ShouBanJia && shortPositionInfo != null)
                    {
                        price = TradeHelper.GetOverPrice(code,  PosSide.PosShort);
                    }
                    else if (!QuoteManager.Instance.GetOrderQuote(shortPositionInfo.Symbol, closeOrderType, OrderSide.Buy, out price))
                    {
                        return;
                    }
                }
                pos = shortPositionInfo;
            }
            else
            {
                SetErrorTips(type, "平净持仓无效", "当前合约净持仓为0", brokerAccount);
                return;
            }
            if (pos != null)
            {
                // The net lots must fit within the chosen side's unfrozen lots; otherwise nothing
                // is sent and a tip is shown.
                longPosition = Math.Abs(longPosition);
                int enableVol = pos.Position - pos.Frozen;
                if (longPosition > enableVol)
                {
                    SetErrorTips(type, "平净持仓无效", "净持仓可用手数不足", brokerAccount);
                    return;
                }

                var trader = TradeCallerManager.Get(pos.BrokerAccount);
                // TradeHelper.CloseOrderArgs may split the close into several orders; each is sent
                // in turn, and a failure shows a tip while the remaining orders are still sent.
                var sendOrderArgs = TradeHelper.CloseOrderArgs(pos, longPosition, price);
                foreach (var arg in sendOrderArgs)
                {
                    ResultInfo<string> result = await trader.SendOrder(arg);
                    if (result.IsError)
                    {
                        SetErrorTips(type, "平净持仓无效", result.ErrorMsg, brokerAccount);
                    }
                }


            }
        }
        /// <summary>
        /// 全部撤单
        /// </summary>
        public static async Task ExecuteCancelAllOrders(Code_F code, BrokerAccount brokerAccount, string type, Window window)
        {
            // With no trader the action returns without a tip.
            TradeCaller trader = TradeCallerManager.Get(brokerAccount);
            if (trader == null)
            {
                return;
            }
            List<Task<ResultInfo>> tasks = new List<Task<ResultInfo>>();
            // Only orders for this contract for which IsOpen returns true are cancelled.
            List<OrderInfo> orders = DataCenterManger.OrderCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId && o.IsOpen());
            if (orders != null && orders.Count > 0)
            {
                foreach (var order in orders)
                {
                    var cancelOrderArg = new CancelOrderArg()
                    {
                        OrderID = order.OrderID,
                        Exchange = order.Exchange,
                        Symbol = order.Symbol,
                    };
                    // Every cancel request is started before any is awaited, so they run together;
                    // results are then checked in the order sent, and each failure shows its own
                    // tip.
                    Task<ResultInfo> task = trader.CancelOrder(cancelOrderArg);
                    tasks.Add(task);
                }
                foreach (Task<ResultInfo> task in tasks)
                {
                    var result = await task;
                    if (result.IsError)
                    {
                        SetErrorTips(type, "全部撤单无效", result.ErrorMsg, brokerAccount);

                    }
                }
            }
            else
            {
                SetErrorTips(type, "全部撤单无效", "当前合约没有委托", brokerAccount);

            }

           

        }

        /// <summary>
        /// Keyboard calls show the tip only when IsShowKeyboardTips is set, mouse calls only when
        /// MouseOrderIsShowTips is set, and any other type always shows it; a null action is shown
        /// as an empty title.
        /// </summary>
        private static void SetErrorTips(string type, string action, string tips, BrokerAccount brokerAccount)
        {

            if (type == KeyBoardTrade)
            {
                if (KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetError(action ?? "", tips, brokerAccount);
                }
                else 
                {
                    return;
                }
            }
            else if (type == MouseTrade)
            {
                if (MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowTips)
                {
                    MessageTip.SetError(action ?? "", tips, brokerAccount);
                }
            }
            else
            {
                MessageTip.SetError(action ?? "", tips, brokerAccount);
            }
        }
    }
}
