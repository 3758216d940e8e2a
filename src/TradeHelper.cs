/*
 * Static helpers that turn order-panel choices into order arguments and pre-trade checks for
 * futures accounts. Two async probes download configuration lists and pick the entry that matches
 * a company and counter. They write its qsid/wtid into the counter, resolve gateway host names to
 * IP addresses and record the account in one of two static lists. CanUseStopOrder and
 * SupportCondiOrder read those lists, so they stay false for an account until a probe has
 * succeeded for it. Closing orders are split into close-today and close-yesterday legs for SHFE
 * and INE positions, and the price, volume and risk-rate helpers combine user settings, quotes,
 * variety price steps and account assets, asking the user to confirm where needed.
 */
using Privotec.Api.Quotes;
using Flight.Base;
using Flight.Quote;
using Privotec.Common;
using Privotec.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Flight.TradeCenter;
using Flight.TradeCore;
using Jalsavan.Sdk;
using Flight.Sdk.Condition;
using Flight.FutureTrader.Controls;
using Jalsavan.Sdk.FuturePro;
using Flight.Sdk;
using Privotec.Sdk;

namespace Flight.FutureTrader
{
    public static class TradeHelper
    {
        /// <summary>
        /// Accounts for which SupportStopOrder found a usable item. Entries are only ever added in
        /// this class, so an account stays listed for the life of the process.
        /// </summary>
        private static List<BrokerAccount> _supportStopOrders = new List<BrokerAccount>();
        /// <summary>
        /// Accounts whose condition item allowed condition orders in SupportCondition. Being listed
        /// here also makes CanUseStopOrder return true.
        /// </summary>
        private static List<BrokerAccount> _supportCondiOrders = new List<BrokerAccount>();

        /// <summary>
        /// Maps a price-type label from the order panel to an OrderType by exact string match. Both
        /// limit labels, and any text not listed including null, fall back to Limit.
        /// </summary>
        public static OrderType GetOrderType(string type)
        {
            OrderType orderType = OrderType.Limit;
            switch (type)
            {
                case "排队价": orderType = OrderType.QueuePrice; break;
                case "对手价": orderType = OrderType.OpponentPrice; break;
                case "市价": orderType = OrderType.Market; break;
                case "中间价": orderType = OrderType.MiddlePrice; break;
                case "最新价": orderType = OrderType.LastPrice; break;
                case "指定价":
                case "限价": orderType = OrderType.Limit; break;
                default: break;
            }
            return orderType;
        }

        /// <summary>
        /// Either list qualifies the account, and both are empty until the async Support probes
        /// have completed for it.
        /// </summary>
        public static bool CanUseStopOrder(BrokerAccount account)
        {
            if (SupportCondiOrder(account)) 
                return true;
            return _supportStopOrders.Contains(account);
        }
        public static bool SupportCondiOrder(BrokerAccount account)
        {
            return _supportCondiOrders.Contains(account);
        }

        /// <summary>
        /// A null or empty list means "check the main trade caller's counter"; without a main
        /// caller the answer is false. Otherwise one CTP, Q7 or HYSDX entry in the list is enough.
        /// </summary>
        public static bool SupportOption(List<CounterType> counterTypes = null)
        {
            if (counterTypes == null || counterTypes.Any() == false)
            {
                if (TradeCallerManager.Main == null) 
                    return false;
                counterTypes = new List<CounterType>() { TradeCallerManager.Main.CounterType };
            }

            return counterTypes.Any(r => r.Equals(CounterType.CTP) || r.Equals(CounterType.Q7) || r.Equals(CounterType.HYSDX));
        }

        /// <summary>
        /// Uses the same fallback as SupportOption but checks against the four arbitrage-capable
        /// counter types; one match in the list is enough.
        /// </summary>
        public static bool SupportArbitrage(List<CounterType> counterTypes = null)
        {
            if (counterTypes == null || counterTypes.Any() == false)
            {
                if (TradeCallerManager.Main == null) 
                    return false;
                counterTypes = new List<CounterType>() { TradeCallerManager.Main.CounterType };
            }
            var supportList = new List<CounterType>() { CounterType.CTP, CounterType.QDJIN, CounterType.TORA, CounterType.SLJIN };
            return counterTypes.Any(r => supportList.Contains(r));
        }

        /// <summary>
        /// True when any API entry of the counter has a TradeIP beginning with "sm". A null
        /// counter, null ApiInfos or an empty list yields false.
        /// </summary>
        public static bool IsGuoMiCounter(Counter counter)
        {
            if (counter == null || counter.ApiInfos == null || counter.ApiInfos.Count == 0)
                return false;
            var guomi = counter.ApiInfos.Find(x => x.TradeIP.StartsWith("sm"));
            if (guomi != null)
                return true;
            return false;
        }

        /// <summary>
        /// Downloads the stop-order item list and picks an item whose trimmed, upper-cased Counter
        /// equals the counter type name and whose company matches. On a hit it copies qsid/wtid
        /// into the counter, builds the gateway address list and registers the account for stop
        /// orders, returning code 0 with the addresses. An empty list, no match or a failure during
        /// address handling each give code -1 with a message.
        /// </summary>
        public async static Task<ResultInfo<ConditionServerInfo>> SupportStopOrder(ICompany company, Counter counter, BrokerAccount account)
        {
            ResultInfo<ConditionServerInfo> ret;
            var list = await FuturesWebDataHelper.GetFuturesDataAsync<List<FutureTradeItem>>("https://futures-config.example/v1/api/futuresitem", FuturesDataType.StopOrder, true);
            if (list == null || list.Count == 0)
            {
                return new ResultInfo<ConditionServerInfo>(-1, "不支持条件单", null);
            }

            FutureTradeItem supportStopOrder = null;
            foreach (var item in list)
            {
                // The company matches when the trimmed CompID equals the company ID or the trimmed
                // CompName equals the trimmed company name. && binds tighter than ||, so each null
                // test guards only its own side.
                bool isMatchedCompany = (item.CompID != null && item.CompID.Trim() == company.CompanyID ||
                                         item.CompName != null && item.CompName.Trim() == company.CompanyName.Trim());
                if (item.Counter == null || item.Counter.Trim().ToUpper() != counter.CounterType.ToString() || isMatchedCompany == false)
                    continue;
                // CanStop 1 enables the item for every user and 2 only for inner users; any other
                // value skips it.
                if (item.CanStop != 1 && (item.CanStop != 2 || !InnerUser.IsInner()))
                    continue;
                // The first qualifying item is always taken. A later qualifying item replaces it
                // only when its ItemMark equals the counter ID as text, so the last such marked
                // item wins and unmarked items never displace an earlier choice.
                if (supportStopOrder != null && item.ItemMark != counter.CounterID.ToString())
                    continue;

                supportStopOrder = item;
            }

            if (supportStopOrder != null)
            {
                // A null qsid or wtid keeps the counter's current value. These writes happen
                // before the try, so the catch below must clear them again.
                counter.OutCompanyID = (supportStopOrder.qsid == null ? counter.OutCompanyID : supportStopOrder.qsid.Trim());
                counter.OutCounterID = (supportStopOrder.wtid == null ? counter.OutCounterID : supportStopOrder.wtid.Trim());
                try
                {
                    var serverInfo = new ConditionServerInfo() { AddressList = new List<string>() };
                    // Value5 holds comma-separated "host:port" entries. A blank Value5 leaves the
                    // list empty, and that still returns success with no addresses.
                    if (!string.IsNullOrWhiteSpace(supportStopOrder.Value5))
                    {
                        serverInfo.AddressList = supportStopOrder.Value5.Trim().Split(',').ToList();
                    }
                    for (int i = 0; i < serverInfo.AddressList.Count; i++)
                    {
                        // Entries whose host part contains a dotted IPv4 pattern are kept as
                        // written. Any other host is resolved through DNS and replaced by the
                        // first returned address plus the original port. A lookup failure, an
                        // empty result or a missing port on that path throws into the catch.
                        Regex ip = new Regex(@"((?:(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d)))\.){3}(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d))))");
                        string[] addr = serverInfo.AddressList[i].Split(':');
                        if (!ip.IsMatch(addr[0]))
                        {
                            var ips = Dns.GetHostAddresses(addr[0]);
                            serverInfo.AddressList[i] = $"{ips[0]}:{addr[1]}";
                        }
                    }
                    // The account is registered only after every address has been handled, so a
                    // failed probe leaves it out of the stop-order list.
                    if (!_supportStopOrders.Contains(account))
                    {
                        _supportStopOrders.Add(account);
                    }
                    return new ResultInfo<ConditionServerInfo>(0, "OK", serverInfo);
                }
                catch (Exception ex)
                {
                    // Clears the qsid/wtid values written above so the counter does not keep
                    // identifiers from an item whose addresses could not be used.
                    counter.OutCompanyID = "";
                    counter.OutCounterID = "";
                    APMLogger.AddTradeExceptionAndLocal(ex, "TradeHelper.SupportStopOrder", ex.ToString());
                    return new ResultInfo<ConditionServerInfo>(-1, "止盈止损单配置错误", null);
                }
            }
            // Reached when items were downloaded but none matched the company, counter and CanStop
            // rules.
            ret = new ResultInfo<ConditionServerInfo>(-1, "该期货柜台不支持条件单", null);
            return ret;
        }

        /// <summary>
        /// Works like SupportStopOrder but matches condition items by trimmed company ID and
        /// numeric CounterId, and the last matching item wins. Besides the GatewayAddress list, it
        /// may register the account for condition orders and store the account's allowed
        /// ConditionEntry values in ConditionHelper.CondiOrderEntryList.
        /// </summary>
        public async static Task<ResultInfo<ConditionServerInfo>> SupportCondition(ICompany company, Counter counter, BrokerAccount account)
        {
            ResultInfo<ConditionServerInfo> ret;
            var list = await FuturesWebDataHelper.GetFuturesDataAsync<List<ConditionItem>>("https://futures-config.example/v1/api/condition", FuturesDataType.Condition, true);
            if (list == null || list.Count == 0)
            {
                return new ResultInfo<ConditionServerInfo>(-1, "不支持条件单", null);
            }

            ConditionItem supportItem = null;
            foreach (var item in list)
            {
                bool isMatchedCompany = (item.CompanyID != null && item.CompanyID.Trim() == company.CompanyID);
                if (isMatchedCompany == false || item.CounterId != counter.CounterID)
                    continue;

                // The same CanStop rule as for stop orders selects the item; CanCondition is
                // checked separately further down.
                if (item.CanStop != 1 && (item.CanStop != 2 || !InnerUser.IsInner()))
                    continue;

                supportItem = item;
            }

            if (supportItem != null)
            {
                counter.OutCompanyID = (supportItem.qsid == null ? counter.OutCompanyID : supportItem.qsid.Trim());
                counter.OutCounterID = (supportItem.wtid == null ? counter.OutCounterID : supportItem.wtid.Trim());
                var serverInfo = new ConditionServerInfo() { AddressList = new List<string>() };
                try
                {
                    if (!string.IsNullOrWhiteSpace(supportItem.GatewayAddress))
                    {
                        serverInfo.AddressList = supportItem.GatewayAddress.Trim().Split(',').ToList();
                    }
                    // Addresses are resolved as in SupportStopOrder: literal IPv4 hosts are kept,
                    // others get the first DNS address, and failures land in the catch.
                    for (int i = 0; i < serverInfo.AddressList.Count; i++)
                    {
                        Regex ip = new Regex(@"((?:(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d)))\.){3}(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d))))");
                        string[] addr = serverInfo.AddressList[i].Split(':');
                        if (!ip.IsMatch(addr[0]))
                        {
                            var ips = Dns.GetHostAddresses(addr[0]);
                            serverInfo.AddressList[i] = $"{ips[0]}:{addr[1]}";
                        }
                    }

                    // CanCondition uses the same 1-for-all, 2-for-inner-users rule. An item can
                    // pass CanStop yet fail here, and then the result is still OK but the account
                    // is not added to the condition-order list.
                    if (supportItem.CanCondition == 1 || (supportItem.CanCondition == 2 && InnerUser.IsInner()))
                    {
                        if (!_supportCondiOrders.Contains(account))
                            _supportCondiOrders.Add(account);
                    }

                    // A blank ConditionType leaves any entry list already stored for the account
                    // untouched.
                    if (!string.IsNullOrWhiteSpace(supportItem.ConditionType))
                    {
                        // Each comma-separated token is parsed as an int; non-numeric tokens and
                        // duplicates are dropped and order is kept, so "3,1,3,x" gives entries 3
                        // and 1.
                        var strarry = supportItem.ConditionType.Trim().Split(',');
                        List<ConditionEntry> list2 = new List<ConditionEntry>();
                        foreach (var str in strarry)
                        {
                            int k = 0;
                            if (int.TryParse(str, out k) && !list2.Contains((ConditionEntry)k))
                                list2.Add((ConditionEntry)k);
                        }
                        // The update delegate ignores the old value, so a new probe replaces the
                        // account's previous entry list outright.
                        ConditionHelper.CondiOrderEntryList.AddOrUpdate(account, list2, (x, y) =>
                        {
                            return list2;
                        });
                    }
                    return new ResultInfo<ConditionServerInfo>(0, "OK", serverInfo);
                }
                catch (Exception ex)
                {
                    // As in SupportStopOrder, identifiers written before the failure are cleared
                    // before the error result is returned.
                    counter.OutCompanyID = "";
                    counter.OutCounterID = "";
                    APMLogger.AddTradeExceptionAndLocal(ex, "TradeHelper.SupportCondition", ex.ToString());
                    return new ResultInfo<ConditionServerInfo>(-1, "云条件单配置错误", null);
                }
            }

            ret = new ResultInfo<ConditionServerInfo>(-1, "该期货柜台不支持条件单", null);
            return ret;
        }

        /// <summary>
        /// Buy and Sell each produce a single Open limit order at orderPrice for volume lots. Close
        /// delegates to CloseOrderArgs with the given position and ignores code, and a null
        /// position gives an empty list. Any other button type also returns an empty list.
        /// </summary>
        public static List<SendOrderArg> BuildSendOrderArgs(Code_F code, double orderPrice, int volume, Flight.FutureTrader.Controls.TradeButtonType buttonType, PositionInfo position = null)
        {
            List<SendOrderArg> sendOrderArgs = new List<SendOrderArg>();
            SendOrderArg sendOrder = new SendOrderArg()
            {
                Exchange = code.Exchange,
                Symbol = code.InstrumentId,
                Price = orderPrice,
                OrderType = OrderType.Limit,
            };
            if (buttonType == Flight.FutureTrader.Controls.TradeButtonType.Close)
            {
                sendOrderArgs = CloseOrderArgs(position, volume, orderPrice);
            }
            else if (buttonType == Flight.FutureTrader.Controls.TradeButtonType.Sell)
            {
                sendOrder.Offset = Offset.Open;
                sendOrder.Quantity = volume;
                sendOrder.OrderSide = OrderSide.Sell;
                sendOrderArgs.Add(sendOrder);
            }
            else if (buttonType == Flight.FutureTrader.Controls.TradeButtonType.Buy)
            {
                sendOrder.Offset = Offset.Open;
                sendOrder.Quantity = volume;
                sendOrder.OrderSide = OrderSide.Buy;
                sendOrderArgs.Add(sendOrder);
            }

            return sendOrderArgs;
        }

        /// <summary>
        /// 获取平仓参数
        /// </summary>
        public static List<SendOrderArg> GetCloseOrderArgs(PosSide posSide, Code_F code, BrokerAccount brokerAccount, int volumn, double price)
        {
            var closeOrderArgs = new List<SendOrderArg>();
            // Looks up the account's position for this symbol on the requested side. A missing
            // account entry or no such position returns an empty list with no message.
            PositionInfo position = Flight.TradeCenter.DataCenter.DataCenterManger.PositionCenter.Get(brokerAccount)?.Find(o => o.Symbol == code.InstrumentId && o.PosSide == posSide);
            if (position == null || code.InstrumentId != position.Symbol)
            {
                return closeOrderArgs;
            }
            // Frozen lots cannot be closed again, so Position 10 with Frozen 3 leaves 7 available.
            int currentVolumn = position.Position - position.Frozen;
            if (currentVolumn <= 0)
            {
                MessageShow.ShowTip("可用仓位不足");
                return closeOrderArgs;
            }
            // When more lots are requested than are available, the CloseAvailableConfirm setting
            // (on by default) asks whether to close only the available lots. Declining returns an
            // empty list, otherwise the request is cut down, e.g. 9 requested with 7 available
            // closes 7.
            if (currentVolumn < volumn)
            {
                if (SettingManager.Instance.GetValue(ConfigureKeys.CloseAvailableConfirm, "true", true) == "true")
                {
                    bool ret = MessageShow.ShowWarn("可用持仓手数：" + currentVolumn.ToString() + "\r\n按照可用手数发委托？");
                    if (!ret)
                        return closeOrderArgs;
                }
                volumn = currentVolumn;
            }
            closeOrderArgs = CloseOrderArgs(position, volumn, price);
            return closeOrderArgs;
        }

        /// <summary>
        /// 获取平仓参数
        /// </summary>
        public static List<SendOrderArg> CloseOrderArgs(PositionInfo position, int volume, double price)
        {
            List<SendOrderArg> closeOrderArgs = new List<SendOrderArg>();
            if (position == null)
            {
                return closeOrderArgs;
            }
            // Closing a long position sells and closing a short position buys.
            OrderSide orderSide = position.PosSide == PosSide.Long ? OrderSide.Sell : OrderSide.Buy;
            // 非上期所自动上期能平优先平今
            if (position.Exchange != Exchange_F.SHFE && position.Exchange != Exchange_F.INE)
            {
                // Outside SHFE and INE one plain Close leg carries the whole volume.
                SendOrderArg closeOrder = new SendOrderArg()
                {
                    Exchange = position.Exchange,
                    Symbol = position.Symbol,
                    Price = price,
                    OrderType = OrderType.Limit,
                    Offset = Offset.Close,
                    Quantity = volume,
                    OrderSide = orderSide
                };
                closeOrderArgs.Add(closeOrder);
                return closeOrderArgs;
            }
            else
            {
                Code_F code_F = new Code_F(position.Symbol);
                // Example: Position 10, Frozen 2 and TodayEnablePosition 3 give 5 closable
                // yesterday lots.
                int yesterDayPosition = position.Position - position.Frozen - position.TodayEnablePosition;//昨日持仓
                //非首选平今的交易所平仓优先平昨
                if (SettingManager.SetNotFirstCloseToday(code_F))
                {
                    // Yesterday-first: with 5 yesterday lots and volume 7 this emits Close 5 then
                    // CloseToday 2; with volume 4 it emits only Close 4. A negative yesterday
                    // count yields no Close leg.
                    int closeYesterday = Math.Min(yesterDayPosition, volume);
                    if (closeYesterday > 0)
                    {
                        SendOrderArg sendOrderArg = new SendOrderArg()
                        {
                            Exchange = position.Exchange,
                            Symbol = position.Symbol,
                            Price = price,
                            OrderType = OrderType.Limit,
                            Offset = Offset.Close,
                            Quantity = closeYesterday,
                            OrderSide = orderSide
                        };
                        closeOrderArgs.Add(sendOrderArg);
                        volume -= closeYesterday;
                    }
                    // The remainder goes to CloseToday without being capped by
                    // TodayEnablePosition.
                    if (volume > 0)
                    {
                        SendOrderArg sendOrderArg = new SendOrderArg()
                        {
                            Exchange = position.Exchange,
                            Symbol = position.Symbol,
                            Price = price,
                            OrderType = OrderType.Limit,
                            Offset = Offset.CloseToday,
                            Quantity = volume,
                            OrderSide = orderSide
                        };

                        closeOrderArgs.Add(sendOrderArg);
                    }
                }
                else
                {
                    // Today-first: with TodayEnablePosition 3 and volume 7 this emits CloseToday 3
                    // then Close 4; volume 0 emits no legs at all.
                    int closeToday = Math.Min(position.TodayEnablePosition, volume);
                    if (closeToday > 0)
                    {
                        SendOrderArg sendOrderArg = new SendOrderArg()
                        {
                            Exchange = position.Exchange,
                            Symbol = position.Symbol,
                            Price = price,
                            OrderType = OrderType.Limit,
                            Offset = Offset.CloseToday,
                            Quantity = closeToday,
                            OrderSide = orderSide
                        };
                        closeOrderArgs.Add(sendOrderArg);
                        volume -= closeToday;
                    }
                    if (volume > 0)
                    {
                        SendOrderArg sendOrderArg = new SendOrderArg()
                        {
                            Exchange = position.Exchange,
                            Symbol = position.Symbol,
                            Price = price,
                            OrderType = OrderType.Limit,
                            Offset = Offset.Close,
                            Quantity = volume,
                            OrderSide = orderSide
                        };
                        closeOrderArgs.Add(sendOrderArg);
                    }
                }
            }
            return closeOrderArgs;
        }

        /// <summary>
        /// Returns now when today is a trading day and the clock is already past closeTime.
        /// Otherwise it returns the previous trading day from TradeDate, or yesterday when that
        /// lookup reports an error.
        /// </summary>
        public async static Task<DateTime> GetLastTradeDay(string closeTime = "150000")
        {
            if (await TradeDate.IsTradeDay(DateTime.Now))
            {
                // Digit strings of equal length compare in time order, so at 15:30:00 "153000"
                // sorts after "150000" and today counts as the last trading day.
                if (DateTime.Now.ToString("HHmmss").CompareTo(closeTime) > 0)
                    return DateTime.Now;
            }
            var ret = await TradeDate.GetLastTradeDay(DateTime.Now);
            if (!ret.IsError)
                return ret.Data;
            return DateTime.Now.AddDays(-1);
        }
        /// <summary>
        /// Returns now when today is a trading day and the clock is still before openTime. From
        /// openTime on, or on a non-trading day, it tests the next 14 days in order and returns the
        /// first trading day, keeping the current time of day. If none of them is a trading day it
        /// falls back to tomorrow.
        /// </summary>
        public async static Task<DateTime> GetCurrentTradeDay(string openTime = "210000")
        {
            if (await TradeDate.IsTradeDay(DateTime.Now))
            {
                if (DateTime.Now.ToString("HHmmss").CompareTo(openTime) < 0)
                    return DateTime.Now;
            }
            for (int i = 1; i < 15; i++)
            {
                var tempDT = DateTime.Now.AddDays(i);
                if (await TradeDate.IsTradeDay(tempDT))
                    return tempDT;
            }
            return DateTime.Now.AddDays(1);
        }

        /// <summary>
        /// 获取最接近档位的价格，当做空时返回比price大一个最接近的档位，其他情况返回比price最接近档的价格
        /// </summary>
        public static decimal GetNearestPrice(double price, double priceStep, OrderSide orderSide)
        {
            // Decimal keeps the remainder test exact for steps like 0.1 or 0.2 that binary doubles
            // cannot represent.
            decimal priceTemp = price.ToDecimal();
            decimal pricStepTemp = priceStep.ToDecimal();
            // With a zero step there is no grid to snap to, so the price comes back unchanged, as
            // it does for prices already on the grid.
            if (pricStepTemp == decimal.Zero)
            {
                return priceTemp;
            }
            if (priceTemp % pricStepTemp == decimal.Zero)
            {
                return priceTemp;
            }
            // The multiple comes from a double division truncated toward zero. Example: 100.3 with
            // step 0.5 gives 200 and 100.0; Sell then adds a step to give 100.5, while other sides
            // keep 100.0.
            var mutiple = (int)(price / priceStep);
            var nearestPrice = pricStepTemp * mutiple;
            return orderSide == OrderSide.Sell ? nearestPrice + pricStepTemp : nearestPrice;
        }

        /// <summary>
        /// 获取超价后的价格
        /// </summary>
        public static double GetOverPrice(Code_F code, PosSide posSid)
        {
            // The position side becomes the side of the order that would close it, so a long
            // position is priced as a Sell.
            OrderSide orderSide = posSid == PosSide.Long ? OrderSide.Sell : OrderSide.Buy;
            return GetOverPrice(code, orderSide);
        }
        public static double GetOverPrice(Code_F code, OrderSide orderSide)
        {
            double retPrice = 0;
            OrderType priceType;
            int overPriceTickCount;
            // Settings give the quote type to start from and how many ticks to move past it for
            // this instrument and side.
            SettingHelpers.GetOverPricePoint(code.InstrumentId, code.Exchange, orderSide, out priceType, out overPriceTickCount);

            // If the quote cannot be read, the value GetOrderQuote left in retPrice is returned.
            // If the variety has no price-step entry, the unadjusted quote is returned.
            if (Flight.Quote.QuoteManager.Instance.GetOrderQuote(code.InstrumentId, priceType, orderSide, out retPrice) == false)
                return retPrice;
            string type = code.GetVarietyCode();
            if (QuerySupport.VarietyInfos.ContainsKey(type) == false)
                return retPrice;
            double priceStep = QuerySupport.VarietyInfos[type].PriceStep;
            // Buy moves up and Sell moves down: quote 3500, step 1 and 2 ticks give 3502 for Buy
            // and 3498 for Sell.
            retPrice = (orderSide == OrderSide.Buy ? retPrice + overPriceTickCount * priceStep : retPrice - overPriceTickCount * priceStep);
            return retPrice;
        }
        public static ResultInfo TryGetOverPrice(Code_F code, PosSide posSid, out double overPrice)
        {
            // Long positions are priced as Sell orders and short positions as Buy orders, as in
            // GetOverPrice.
            var orderSide = posSid == PosSide.Long ? OrderSide.Sell : OrderSide.Buy;
            return TryGetOverPrice(code, orderSide, out overPrice);
        }
        /// <summary>
        /// Same calculation as GetOverPrice, but a failed quote or an unknown variety is reported
        /// as a -1 result instead of a partial price, and overPrice stays 0 in those cases.
        /// </summary>
        public static ResultInfo TryGetOverPrice(Code_F code, OrderSide orderSide, out double overPrice)
        {
            overPrice = 0;
            OrderType priceType;
            int overPriceTickCount;
            SettingHelpers.GetOverPricePoint(code.InstrumentId, code.Exchange, orderSide, out priceType, out overPriceTickCount);

            double retPrice = 0;
            if (Flight.Quote.QuoteManager.Instance.GetOrderQuote(code.InstrumentId, priceType, orderSide, out retPrice) == false)
                return new ResultInfo(-1, $"{priceType.GetEnumDescription()}行情获取失败：{code.InstrumentId}");
            string type = code.GetVarietyCode();
            if (QuerySupport.VarietyInfos.ContainsKey(type) == false)
                return new ResultInfo(-1, "不支持的合约");
            double priceStep = QuerySupport.VarietyInfos[type].PriceStep;
            overPrice = (orderSide == OrderSide.Buy ? retPrice + overPriceTickCount * priceStep : retPrice - overPriceTickCount * priceStep);
            return new ResultInfo(0, "ok");
        }

        /// <summary>
        /// 检查账户风险度
        /// </summary>
        public async static Task<bool> CheckRiskRate(List<SendOrderArg> orderArgs, BrokerAccount account, Window ownerWindow = null)
        {
            // Estimates the account's risk rate after the open legs fill and asks the user to
            // confirm when it reaches the configured limit. It returns true without asking when
            // the tip setting is off, the list is null or empty, or it has no Open leg.
            if (orderArgs == null || orderArgs.Count == 0 || SettingManager.Instance.GetValue("Security-TipRiskRate", "true", true) != "true")
                return true;

            if (orderArgs.Any(r => r.Offset == Offset.Open) == false)
                return true;

            bool success = true;
            // The limit is stored as a percentage. The default "true" does not parse as a number,
            // so an unset limit turns the check off.
            string riskRateLimit = SettingManager.Instance.GetValue("Security-RiskRateLimit", "true", true);
            double rateLimit;
            if (double.TryParse(riskRateLimit, out rateLimit) == false)
                return true;

            // A stored "70" becomes 0.70.
            rateLimit = rateLimit / 100;
            AssetInfo assetInfo = Flight.TradeCenter.DataCenter.DataCenterManger.AssestCenter.Get(account);
            // Current risk is the share of balance in use: balance 100000 with 40000 available
            // gives 0.6.
            double riskRate = 1 - Extension.Divide(assetInfo.Available, assetInfo.CurrentBalance, 0);
            // Each open leg adds its margin as a share of balance, and close legs add nothing. A
            // 15000 margin turns 0.6 into 0.75, which reaches a 70 limit and triggers the prompt.
            foreach (var item in orderArgs)
            {
                if (item.Offset == Offset.Open)
                {
                    // A missing trade caller returns true at once, even if earlier legs have
                    // already been added.
                    TradeCaller caller = TradeCallerManager.Get(account);
                    if (caller == null)
                        return true;
                    double margin = await caller.GetMargin(item.Symbol, item.Price, item.Quantity, item.OrderSide);
                    riskRate += margin / assetInfo.CurrentBalance;
                }
            }
            
            // Rounding to three places happens before the comparison, so 0.6996 becomes 0.7 and
            // meets a 70 limit.
            riskRate = Math.Round(riskRate, 3, MidpointRounding.AwayFromZero);
            if (riskRate >= rateLimit)
            {
                var str = string.Format("预期的账号风险度为{0}%\r\n提醒：账号风险度不宜超{1}%，请减少开仓手数！\r\n您是否要继续开仓？", (riskRate * 100).ToString("f1"), riskRateLimit);
                // The user's answer becomes the result. OnRiskRateNoMoreShow is handed to the
                // dialog so the tip can be switched off from there.
                success = MessageShow.ShowRisk(str, "提示", "Security-TipRiskRate", ownerWindow, OnRiskRateNoMoreShow).Value;
            }
            return success;
        }

        /// <summary>
        /// 校验账户当前风险度，时间条件单或时间附加条件单开仓，
        /// </summary>
        public async static Task<bool> CheckRiskRate(CondiOrderInfo condiOrderInfo, BrokerAccount account, Window ownerWindow = null)
        {
            // Only an opening condition order is checked. Close, close-today and close-yesterday
            // orders pass straight through.
            if (condiOrderInfo == null || condiOrderInfo.Offset == Offset.Close || condiOrderInfo.Offset == Offset.CloseToday || condiOrderInfo.Offset == Offset.CloseYesterday || SettingManager.Instance.GetValue("Security-TipRiskRate", "true", true) != "true")
                return true;

            string riskRateLimit = SettingManager.Instance.GetValue("Security-RiskRateLimit", "true", true);
            double rateLimit;
            if (double.TryParse(riskRateLimit, out rateLimit) == false)
                return true;

            rateLimit = rateLimit / 100;
            AssetInfo assetInfo = Flight.TradeCenter.DataCenter.DataCenterManger.AssestCenter.Get(account);
            double riskRate = 1 - Extension.Divide(assetInfo.Available, assetInfo.CurrentBalance, 0);

            double price = 0;
            if (condiOrderInfo.OrderType == OrderType.Limit)
            {
                price = condiOrderInfo.OrderPrice;
            }
            else if (condiOrderInfo.ConditionType == ConditionType.PriceAndTimeAddCondition || condiOrderInfo.ConditionType == ConditionType.PriceCondition)
            {
                // PriceCondition reads Condition and PriceAndTimeAddCondition reads
                // ConditionAdded. Comparison signs are stripped before parsing, so ">=3500" gives
                // 3500; a parse failure is logged and the order passes.
                if (double.TryParse((condiOrderInfo.ConditionType == ConditionType.PriceCondition ? condiOrderInfo.Condition : condiOrderInfo.ConditionAdded).Replace("<", "").Replace(">", "").Replace("=", "").Trim(), out price) == false)
                {
                    LogHelper.Trade.LogWarn("CheckRiskRate 时间/时间附加价格条件单取价格出错，Condition:" + condiOrderInfo.Condition + "，ConditionAdded:" + condiOrderInfo.ConditionAdded);
                    return true;
                }
            }
            else
            {
                return true;
            }

            TradeCaller caller = TradeCallerManager.Get(account);
            if (caller == null)
                return true;
            // The margin for the full volume at that price is added to current risk, then rounded
            // and compared as in the list overload.
            double margin = await caller.GetMargin(condiOrderInfo.Symbol, price, condiOrderInfo.Volume, condiOrderInfo.OrderSide);
            riskRate += margin / assetInfo.CurrentBalance;
            riskRate = Math.Round(riskRate, 3, MidpointRounding.AwayFromZero);
            bool con = true;
            if (riskRate >= rateLimit)
            {
                var str = string.Format("预期的账号风险度为{0}%\r\n提醒：账号风险度不宜超{1}%，请减少开仓手数！\r\n您是否要继续开仓？", (riskRate * 100).ToString("f1"), riskRateLimit);
                con = MessageShow.ShowRisk(str, "提示", "Security-TipRiskRate", ownerWindow, OnRiskRateNoMoreShow).Value;
            }
            return con;
        }

        /// <summary>
        /// First broadcasts the enable flag and limit as they stand before the change, so those
        /// listeners still see the tip enabled. Then it switches the tip setting off and announces
        /// which setting changed.
        /// </summary>
        private static void OnRiskRateNoMoreShow(string configureKey)
        {
            var enable = SettingManager.Instance.GetValue("Security-TipRiskRate", "true", true) == "true";
            var riskRateLimit = SettingManager.Instance.GetValue("Security-RiskRateLimit", "true", true);
            NotifyCommands.Instance.InvokeRiskRateChanged(enable, riskRateLimit);
            SettingManager.Instance.SetValue("Security-TipRiskRate", "false");
            NotifyCommands.Instance.InvokeTradeSettingsChanged("Security-TipRiskRate");
        }

        /// <summary>
        /// 判断期权虚实
        /// </summary>
        /// <param name="code">期权</param>
        /// <param name="price">标的现价</param>
        public static OptionMoneyType GetOptionMoneyType(Code_F code, double price)
        {
            // Non-options, a NaN underlying price and a zero underlying price are all reported as
            // out of the money.
            if (code.ProductClass != ProductClass.Options || double.IsNaN(price) || price == 0)
                return OptionMoneyType.OutofTheMoney;
            // Exact equality makes a strike equal to the price at the money for both calls and
            // puts.
            if (code.ExecutePrice == price)
                return OptionMoneyType.AtTheMoney;
            // Strike 3000 with the underlying at 3100 puts a call in the money and a put out of
            // the money. Option sides other than Call or Put end as out of the money.
            if (code.OptionSide == OptionSide.Call)//是认购期权
            {
                if (price > code.ExecutePrice)
                {
                    return OptionMoneyType.InTheMoney;
                }
                return OptionMoneyType.OutofTheMoney;
            }
            else if (code.OptionSide == OptionSide.Put)//是认沽期权
            {
                if (price < code.ExecutePrice)
                {
                    return OptionMoneyType.InTheMoney;
                }
                return OptionMoneyType.OutofTheMoney;
            }
            return OptionMoneyType.OutofTheMoney;
        }

        /// <summary>
        /// Picks the symbol to show first. It uses the saved LastSymbol when that is a future, or
        /// an option or arbitrage contract the main counter supports. Otherwise it takes the first
        /// SHFE main contract in the user's contract list, then the first SHFE future, or an empty
        /// string.
        /// </summary>
        public static string GetFirstSymbol()
        {
            string symstr = SettingManager.Instance.GetValue("LastSymbol", "", true);

            if (!string.IsNullOrWhiteSpace(symstr))
            {
                Code_F code = new Code_F(symstr);
                if (code.ProductClass == ProductClass.Futures
                    || (code.ProductClass == ProductClass.Options && SupportOption())
                    || (code.ProductClass == ProductClass.Arbitrage && SupportArbitrage()))
                    return symstr;
            }

            List<ContractInfo> list = UserManger.Current.ContractInfos;
            if (list == null)
                return "";
            ContractInfo retItem = null;
            retItem = list.Find(x => x.Exchange == Exchange_F.SHFE && IsMainContract(new Code_F(x.Symbol)));
            if (retItem == null)
                retItem = list.Find(x => x.Exchange == Exchange_F.SHFE && x.ProductClass == ProductClass.Futures);
            return retItem?.Symbol ?? "";
        }

        /// <summary>
        /// 报单价格是否符合最小变动价位
        /// </summary>
        public static bool IsMatchPriceStep(Code_F code, double price)
        {
            try
            {
                // A null or bad code never matches.
                if (code == null || code.IsBad)
                    return false;
                // NaN prices and prices outside the decimal range are accepted unchecked, since
                // the decimal cast below cannot represent them.
                if (double.IsNaN(price) || price > (double)decimal.MaxValue || price < (double)decimal.MinValue)
                    return true;
                var type = code.GetVarietyCode();
                // Varieties without a price-step entry are accepted. With step 1, 3501.0 passes
                // and 3501.5 fails.
                if (QuerySupport.VarietyInfos.ContainsKey(type))
                {
                    double step = QuerySupport.VarietyInfos[type].PriceStep;
                    if ((decimal)price % (decimal)step != 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Logs the exception and rethrows it, so callers still see the failure.
                APMLogger.AddTradeExceptionAndLocal(ex, "TradeHelper.IsMatchPriceStep", ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns one lot for a null or bad code. Otherwise it uses either a percentage of the
        /// affordable lots or a per-variety lot setting, depending on MoneyPercent.
        /// </summary>
        public async static Task<int> GetDefaultVolume(Code_F code_F, BrokerAccount account)
        {
            int defaultVolume = 1;
            if (code_F == null || code_F.IsBad)
                return defaultVolume;
            //自动计算
            if (SettingManager.Instance.GetValue(ConfigureKeys.MoneyPercent, "true", true) == "true")
            {
                // If the percent attribute does not parse, tempVolume stays 1 and one lot is used.
                string ratioStr = SettingManager.Instance.GetValueByAttributeName(ConfigureKeys.MoneyPercent, "percent");
                int tempVolume = 1;
                int ratio = 0;
                if (int.TryParse(ratioStr, out ratio))
                {
                    QuoteInfo quoteInfoTemp;
                    // Uses the cached quote if there is one, otherwise fetches a real-time quote;
                    // if none arrives the result is one lot.
                    if (!Flight.Quote.QuoteManager.Instance.GetQuoteInfo(code_F.InstrumentId, out quoteInfoTemp))
                    {
                        quoteInfoTemp = await Flight.Quote.QuoteManager.Instance.GetRealTimeQuote(code_F.InstrumentId);
                        if (quoteInfoTemp == null)
                        {
                            return defaultVolume;
                        }
                    }
                    TradeCaller trader = TradeCallerManager.Get(account);
                    if (trader == null)
                        return defaultVolume;
                    // Margin for a single lot at the last price gives the cost of one lot.
                    MarginInfo marginInfo = await trader.GetMargin(code_F, quoteInfoTemp.LastPrice, 1);
                    AssetInfo assetInfo = Flight.TradeCenter.DataCenter.DataCenterManger.AssestCenter.Get(trader.BrokerAccount);
                    // A missing asset record or a zero balance returns one lot.
                    if (assetInfo == null || assetInfo.CurrentBalance == 0)
                        return defaultVolume;
                    // Available 100000 with MarginLong 7000 gives 14 lots after the int cast, and
                    // 14 * 30 / 100 = 4 in integer arithmetic. MarginLong is used whatever the
                    // side, and a result of 0 becomes 1 below.
                    tempVolume = (int)Extension.Divide(assetInfo.Available, marginInfo.MarginLong, 0) * ratio / 100;
                }
                defaultVolume = tempVolume > 0 ? tempVolume : 1;
            }
            else
            {
                //自定义输入数量
                if (QuerySupport.VarietyInfos.Count == 0)
                    return defaultVolume;
                if (!QuerySupport.VarietyInfos.ContainsKey(code_F.GetVarietyCode()))
                    return defaultVolume;
                // Lot settings are keyed by the variety's Type, while arbitrage contracts use the
                // exchange name followed by "Arbitrage".
                string type = QuerySupport.VarietyInfos[code_F.GetVarietyCode()].Type;
                if (code_F.ProductClass == ProductClass.Arbitrage)
                    type = code_F.Exchange.ToString() + ProductClass.Arbitrage.ToString();
                // A missing or non-numeric stored value gives one lot.
                if (!int.TryParse(SettingManager.Instance.GetLotsByVariety(type), out defaultVolume))
                    defaultVolume = 1;
            }
            return defaultVolume;
        }

        /// <summary>
        /// A null code falls back to the user's MainCode. Options and arbitrage are kept only when
        /// the main counter supports them; everything else becomes Futures.
        /// </summary>
        public static ProductClass GetDefaultProductClass(Code_F code = null)
        {
            if (code == null)
                code = UserManger.Current.MainCode;

            if (code.ProductClass == ProductClass.Options && SupportOption())
            {
                return ProductClass.Options;
            }
            else if (code.ProductClass == ProductClass.Arbitrage && SupportArbitrage())
            {
                return ProductClass.Arbitrage;
            }

            return ProductClass.Futures;
        }

        /// <summary>
        /// Converts the contract to a market/stock code pair and asks the MainContractClass
        /// instance. Null, bad or unmappable codes are never main contracts.
        /// </summary>
        public static bool IsMainContract(Code_F code)
        {
            if (code == null || code.IsBad)
                return false;

            string marketCode, stockCode;
            if (QuerySupport.GetJALSAVANMarketCode(code, out marketCode, out stockCode))
            {
                Privotec.Core.Security sec = new Privotec.Core.Security(marketCode, stockCode);
                return MainContractClass.Getinstance().IsMainContract(sec);
            }
            return false;
        }
    }
}
