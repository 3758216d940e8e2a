/*
 * Closes futures positions through the trading caller of each position's broker account, in three
 * ways: everything in one symbol after cancelling its open orders, a fraction of one position, or
 * only the yesterday part of an SHFE or INE position. Closing sides are the opposite of the
 * position side. Prices come from an explicit value, the quote manager or an over-price helper.
 * The public methods catch exceptions and return them, like other refusals, as a ResultInfo with
 * code -1. A failing send stops later sends without undoing earlier ones.
 */
using Flight.Base;
using Ths.Sdk;
using Flight.Quote;
using Flight.TradeCore;
using Hevo.CompositeControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.Sdk;

namespace Flight.FutureTrader
{
    public class PositionOperation
    {
        /// <summary>
        /// 快捷平仓
        /// </summary>
        /// <param name="symbol">平仓合约</param>
        /// <param name="account">交易账号</param>
        /// <returns></returns>
        public static async Task<ResultInfo> CloseBySymbolAsync(string symbol, BrokerAccount account)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol))
                {
                    return new ResultInfo(-1, "合约号为空");
                }

                // Open orders on the symbol are cancelled and one second passes before positions
                // are read, because the closable quantity later subtracts Frozen. The cancel
                // result is not checked.
                var openOrders = TradeCenter.DataCenter.DataCenterManger.OrderCenter
                                .GetOpenOrderInfos(account)
                                .Where(r => r.Symbol == symbol).ToList();

                if (openOrders.Count > 0)
                {
                    await OrderOperation.CancelAll(openOrders);
                    await Task.Delay(1000);
                }

                List<PositionInfo> positionList = TradeCenter.DataCenter.DataCenterManger.PositionCenter
                                                    .Get(account).Where(r => r.Symbol == symbol).ToList();

                // The price type for this close comes from the AccountClearOrderType setting.
                OrderType orderType = SettingHelpers.GetPriceOrderType(Sdk.ConfigureKeys.AccountClearOrderType);

                return await ClearPosition(positionList, orderType);
            }
            catch (Exception ex)
            {
                return new ResultInfo(-1, ex.Message);
            }

        }

        /// <summary>
        /// 平仓
        /// </summary>
        /// <param name="positionList">合约持仓列表</param>
        /// <param name="orderType">报价方式</param>
        /// <returns></returns>
        private async static Task<ResultInfo> ClearPosition(List<PositionInfo> positionList, OrderType orderType)
        {
            // Positions are closed in list order, and the method returns at the first price, login
            // or send failure; orders already sent for earlier positions remain. A null list is
            // refused, while an empty list succeeds with nothing sent.
            if (positionList == null)
            {
                return new ResultInfo(-1, "无法获取到持仓列表");
            }

            foreach (var pos in positionList)
            {
                var side = pos.PosSide == PosSide.Buy ? OrderSide.Sell : OrderSide.Buy;

                double price;
                // Over-price is looked up for the position side, while other price types are
                // quoted for the closing side.
                if (orderType == OrderType.OverPrice)
                {
                    if (pos == null)
                    {
                        return new ResultInfo(-1, $"无法获取到合约超价");
                    }
                    var overPriceResult = TradeHelper.TryGetOverPrice(new Code_F(pos.Symbol), pos.PosSide, out price);
                    if (overPriceResult.IsError)
                    {
                        return overPriceResult;
                    }
                }
                else
                {
                    var qut = QuoteManager.Instance;
                    var quoteResult = qut.GetOrderQuote(pos.Symbol, orderType, side, out price);
                    if (!quoteResult)
                    {
                        return new ResultInfo(-1, pos.Symbol + orderType.GetEnumDescription() + "行情获取失败");
                    }
                }
                var trader = TradeCallerManager.Get(pos.BrokerAccount);
                if (trader == null)
                {
                    return new ResultInfo(-1, $"交易账号{pos.BrokerAccount}已退出，请重新登录");
                }
                // On SHFE and INE, today's and older positions close with different offsets. The
                // plain Close takes the available quantity minus today's part, and a second
                // CloseToday order takes today's part. Example: 10 held, 2 frozen and 3 today give
                // Close 5, then CloseToday 3; other exchanges close all 8 in one order.
                var qty = pos.Position - pos.Frozen;
                var canCloseQty = (pos.Exchange == Exchange_F.SHFE || pos.Exchange == Exchange_F.INE) ? qty - pos.TodayEnablePosition : qty;//上海特殊处理   
                var arg = new SendOrderArg
                {
                    Symbol = pos.Symbol,
                    Exchange = pos.Exchange,
                    Offset = Offset.Close,
                    OrderSide = side,
                    OrderType = OrderType.LimitedPrice,
                    Price = price,
                    Quantity = canCloseQty
                };
                // A zero or negative remainder sends no plain close, but the CloseToday step below
                // still runs.
                if (canCloseQty > 0)
                {
                    var orderResult = await trader.SendOrder(arg);
                    if (orderResult.IsError)
                    {
                        return new ResultInfo(-1, "平仓失败：" + orderResult.ErrorMsg);
                    }
                }

                if (pos.Exchange == Exchange_F.SHFE || pos.Exchange == Exchange_F.INE)
                {
                    if (pos.TodayEnablePosition > 0)//上海市场平今仓 
                    {
                        // The same argument object is reused with only offset and quantity
                        // changed, so price and side match the first order.
                        arg.Offset = Offset.CloseToday;
                        arg.Quantity = pos.TodayEnablePosition;
                        var orderResult = await trader.SendOrder(arg);
                        if (orderResult.IsError)
                        {
                            return new ResultInfo(-1, "平今仓失败：" + orderResult.ErrorMsg);
                        }
                    }
                }
            }
            return new ResultInfo(0, "OK");
        }

        /// <summary>
        /// 平仓 
        /// </summary>
        /// <param name="position">合约持仓</param>
        /// <param name="percent">平仓比例</param>
        /// <param name="orderType">报价方式</param>
        /// <param name="price">价格</param>
        /// <returns></returns>
        public static async Task<ResultInfo> ClosePositionAsync(PositionInfo position, double percent, OrderType orderType, double price = double.NaN)
        {
            // Available quantity is Position minus Frozen, multiplied by percent and truncated, so
            // 7 available at 0.5 gives 3; a result of 0 is refused. An explicit price skips
            // quoting. Otherwise, over-price comes from TradeHelper.GetOverPrice for the position
            // side, and any other type from the quote manager for the closing side.
            try
            {
                var trader = TradeCallerManager.Get(position.BrokerAccount);
                if (trader == null)
                {
                    return new ResultInfo(-1, $"交易账号{position.BrokerAccount}已退出，请重新登录");
                }
                var side = position.PosSide == PosSide.Buy ? OrderSide.Sell : OrderSide.Buy;
                if (double.IsNaN(price))
                {
                    if (orderType == OrderType.OverPrice)
                    {
                        var code = new Code_F(position.Symbol);
                        price = TradeHelper.GetOverPrice(code, position.PosSide);
                    }
                    else
                    {
                        var qut = QuoteManager.Instance;
                        var quoteResult = qut.GetOrderQuote(position.Symbol, orderType, side, out price);
                        if (!quoteResult)
                        {
                            return new ResultInfo(-1, position.Symbol + orderType.GetEnumDescription() + "行情获取失败");
                        }
                    }
                }
                int qty = (int)((position.Position - position.Frozen) * percent);
                if (qty <= 0)
                {
                    return new ResultInfo(-1, "平仓可用数量必须大于0!");
                }
                // TradeHelper.CloseOrderArgs turns the quantity into one or more orders, which are
                // sent in sequence until one fails.
                var orderArgs = TradeHelper.CloseOrderArgs(position, qty, price);
                foreach (var arg in orderArgs)
                {
                    var orderResult = await trader.SendOrder(arg);
                    if (orderResult.IsError)
                    {
                        // An error result whose ErrorNo is 0 is reported with the fixed success
                        // text, still under code -1.
                        string msg = orderResult.ErrorNo == 0 ? "委托成功" : orderResult.ErrorMsg;
                        return new ResultInfo(-1, msg);
                    }
                }
                return new ResultInfo(0, "OK");
            }
            catch (Exception ex)
            {
                return new ResultInfo(-1, ex.Message);
            }
        }
        /// <summary>
        /// Closes only the yesterday part of an SHFE or INE position, as one limit order, and
        /// refuses a null position, a logged-out account or any other exchange.
        /// </summary>
        public static async Task<ResultInfo> CloseSHFEPositionAsync(PositionInfo position, OrderType orderType, double price = double.NaN)
        {
            try
            {
                if (position == null)
                {
                    return new ResultInfo(-1, $"持仓已刷新，请重新选择");
                }
                var trader = TradeCallerManager.Get(position.BrokerAccount);
                if (trader == null)
                {
                    return new ResultInfo(-1, $"交易账号{position.BrokerAccount}已退出，请重新登录");
                }
                // The exchange check comes before quoting, so no quote is requested for contracts
                // that cannot take this close.
                if (position.Exchange != Exchange_F.SHFE && position.Exchange != Exchange_F.INE)
                {
                    return new ResultInfo(-1, $"非上海市场合约，\r\n不能进行平上海老仓操作");
                }
                var side = position.PosSide == PosSide.Buy ? OrderSide.Sell : OrderSide.Buy;
                // Without an explicit price, the quote manager is asked for the given type on the
                // closing side; unlike ClosePositionAsync, there is no separate over-price branch.
                if (double.IsNaN(price))
                {
                    var qut = QuoteManager.Instance;
                    var quoteResult = qut.GetOrderQuote(position.Symbol, orderType, side, out price);
                    if (!quoteResult)
                    {
                        return new ResultInfo(-1, position.Symbol + orderType.GetEnumDescription() + "行情获取失败");
                    }
                }

                // Yesterday quantity is Position minus Frozen minus TodayEnablePosition, e.g. 10,
                // 2 and 3 give 5; zero or less is refused.
                var canCloseQty = position.Position - position.Frozen - position.TodayEnablePosition;//上海特殊处理     
                if (canCloseQty <= 0)
                {
                    return new ResultInfo(-1, "昨仓可用数量必须大于0!");
                }
                var arg = new SendOrderArg
                {
                    Symbol = position.Symbol,
                    Exchange = position.Exchange,
                    Offset = Offset.Close,
                    OrderSide = side,
                    OrderType = OrderType.LimitedPrice,
                    Price = price,
                    Quantity = canCloseQty
                };
                var orderResult = await trader.SendOrder(arg);
                if (orderResult.IsError)
                {
                    string msg = orderResult.ErrorNo == 0 ? "委托成功" : orderResult.ErrorMsg;
                    return new ResultInfo(-1, msg);
                }

                return new ResultInfo(0, "OK");
            }
            catch (Exception ex)
            {
                return new ResultInfo(-1, ex.Message);
            }
        }
    }
}
