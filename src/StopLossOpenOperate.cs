/*
 * Places futures opening orders that carry automatic stop-loss and take-profit conditional orders,
 * and keeps a per-account cache of the conditional orders linked to orders already placed.
 * GetAutoStopSwitch and TryGetVarietyStopPoint read the settings that decide whether a stop is
 * attached and how many price ticks away it sits. SendOrderAutoStop and StopLossProfitInsertOrder
 * check the arguments, build one opening condition plus closing stop orders on the opposite side,
 * and submit them through StopOrderOp for one account or for each account of a trade group.
 * OrderFollow reprices an order either by altering its linked condition or by cancelling it and
 * sending it again. The cache is filled lazily for each account, dropped when the account's trader
 * is removed, and patched when a new linked condition is created; the tip and confirmation helpers
 * turn the same settings or cached conditions into display text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flight.Base;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.Sdk.Condition;
using Hevo.Util;
using Ths.Sdk;
using System;
using Flight.Quote;
using Flight.TradeCore;
using Flight.FutureTrader.Controls;
using System.Windows;
using Flight.FutureTrader.SettingPage;
using System.Linq.Expressions;
using Flight.Sdk;
using Hevo.Cbas;

namespace Flight.FutureTrader
{
    public static class StopLossOpenOperate
    {
        /// <summary>
        /// Runs once, the first time the class is used, so the cache only starts following trader
        /// removals and new linked conditions after any member of this class has been touched.
        /// </summary>
        static StopLossOpenOperate()
        {
            TradeCallerManager.TraderChanged += OnTraderChanged;
            CondiOrderOp.OrderRelativeConditionCreated += OnOrderRelativeConditionCreated;
        }

        #region 关联报单缓存

        /// <summary>
        /// Cache of linked conditional orders for each account. A key that is present means the
        /// account has been queried or a query is in flight; the value can be an empty list, either
        /// as an in-flight placeholder or because the query returned nothing.
        /// </summary>
        private static Dictionary<BrokerAccount, List<CondiRelativeOrderInfo>> _dicCondiRelativeOrderInfos = new Dictionary<BrokerAccount, List<CondiRelativeOrderInfo>>();

        /// <summary>
        /// 条件单账号关联报单条件发生更新
        /// </summary>
        public static event Action<BrokerAccount> OrderRelativeConditionsChanged;

        /// <summary>
        /// 查询报单关联条件单
        /// </summary>
        internal static CondiRelativeOrderInfo FindRelativeCondition(BrokerAccount account, OrderInfo order)
        {
            CondiRelativeOrderInfo conditionOrderInfo = null;
            //先刷新账号关联报单缓存
            UpdateOrderRelativeConditions(account);
            // The refresh above is not awaited, so this lookup sees the cache as it stands once
            // the refresh first yields; on a first call that can be the empty placeholder list,
            // which gives null.
            if (_dicCondiRelativeOrderInfos.TryGetValue(account, out var relativeConditionList))
            {
                // Orders for options and option strategies can carry several linked IDs joined by
                // '-'; only the first part is matched, so "12345-2" is looked up as "12345".
                string orderSysId = order.OrderID;
                if (orderSysId.Contains("-"))
                {
                    //纯期权，期权策略委托，可能返回关联多个
                    orderSysId = orderSysId.Split('-')[0];
                }
                if (relativeConditionList != null)
                {
                    conditionOrderInfo = relativeConditionList.Find(r => r.OrderSysID.Equals(orderSysId));
                }
            }
            else
            {
                LogHelper.Trade.LogInfo("_dicCondiRelativeOrderInfos does not contais " + account.AccountID + " orderid: " + order.OrderID);
            }
            return conditionOrderInfo;
        }

        /// <summary>
        /// 更新账户关联报单信息
        /// </summary>
        private static async Task UpdateOrderRelativeConditions(BrokerAccount account)
        {
            // Each account is queried at most once while its key stays present. The query is
            // skipped when the account has no order for which IsOpen() holds and whose
            // ProductClass equals the current user's product class, and in that case nothing is
            // cached, so the check runs again on the next call.
            if (_dicCondiRelativeOrderInfos.ContainsKey(account))
            {
                return;
            }
            //账号无期货报单，仿真期货不查
            if (!DataCenterManger.OrderCenter.Get(account).FindAll(x => x.IsOpen() && x.ProductClass == UserManger.Current.ProductClass).Any())
            {
                return;
            }
            // The empty list is stored before the await so that a second call arriving during the
            // query returns early at the ContainsKey check instead of starting a second query.
            _dicCondiRelativeOrderInfos[account] = new List<CondiRelativeOrderInfo>();
            ResultInfo<List<CondiRelativeOrderInfo>> rs = await CondiOrderOp.GetNestRelativeOrders(account, null);
            if (!rs.IsError)
            {
                if (rs.Data != null && rs.Data.Any())
                {
                    // The placeholder is replaced only when data comes back, and listeners are
                    // told only then; an empty successful result leaves the empty list in place
                    // and raises no event.
                    _dicCondiRelativeOrderInfos[account] = rs.Data;
                    OrderRelativeConditionsChanged?.Invoke(account);
                }
            }
            else
            {
                // On error the key is removed again so that the next call retries the query rather
                // than treating the account as already loaded.
                _dicCondiRelativeOrderInfos.Remove(account);
                LogHelper.Trade.LogError("Account: " + account.AccountID + " GetNestRelativeOrders error: " + rs.ErrorMsg);
            }
        }
        #endregion

        /// <summary>
        /// 改价
        /// </summary>
        internal static async Task<ResultInfo<string>> OrderFollow(OrderInfo order, OrderType orderType, string orderDesc, double price = double.NaN)
        {
            // A NaN price means "use the market"; GetOrderQuote then writes the quote for the
            // requested order type into price, and a failed quote ends the call before anything is
            // cancelled or sent.
            if (double.IsNaN(price) && !QuoteManager.Instance.GetOrderQuote(order.Symbol, orderType, order.OrderSide, out price))
            {
                return new ResultInfo<string>(-1, $"{orderType.GetEnumDescription()}行情获取失败：{order.Symbol}");
            }

            //获取报单关联止损条件单
            await UpdateOrderRelativeConditions(order.BrokerAccount);
            // When the order already has a linked stop condition, the condition service changes
            // the price and keeps the link; otherwise the order is cancelled and placed again at
            // the new price, which may attach fresh automatic stops.
            CondiRelativeOrderInfo conditionOrderInfo = FindRelativeCondition(order.BrokerAccount, order);
            if (conditionOrderInfo != null)
            {
                //改委托关联止损条件单
                var r = await CondiOrderOp.NestRelativeOrderAlterPrice(order.BrokerAccount, order, conditionOrderInfo, price);
                // Only the error number and message of the alter-price result are passed back; the
                // result carries no data.
                return new ResultInfo<string>(r.ErrorNo, r.ErrorMsg);
            }
            //无关联条件单
            return await CancelAndAutoStop(order, orderDesc, price);
        }

        /// <summary>
        /// 撤单跟随，并报新止损单
        /// </summary>
        private static async Task<ResultInfo<string>> CancelAndAutoStop(OrderInfo order, string orderDesc, double price)
        {
            // Fails with -1 when no trader is registered for the account, for example after
            // logout, before any cancel is sent.
            var trader = TradeCallerManager.Get(order.BrokerAccount);
            if (trader is null)
            {
                return new ResultInfo<string>(-1, "账号已退出或未登录");
            }

            //撤单
            CancelOrderArg cancelOrderArg = new CancelOrderArg()
            {
                OrderID = order.OrderID,
                Exchange = order.Exchange,
                Symbol = order.Symbol,
            };
            //撤单
            var rCancel = await trader.CancelOrder(cancelOrderArg);
            // A failed cancel returns error number 100, not -1, and nothing new is sent, so the
            // original order is left as it was.
            if (rCancel.IsError)
            {
                return new ResultInfo<string>(100, orderDesc + " 撤单失败：" + rCancel.ErrorMsg);
            }

            // On a standard counter the replacement waits 80 ms after the cancel reply before
            // sending; no wait is made for other counter types.
            if (trader.CounterType == CounterType.standardCounterType)
            {
                await Task.Delay(80);
            }

            //报单
            SendOrderArg sendOrderArg = new SendOrderArg()
            {
                Symbol = order.Symbol,
                Exchange = order.Exchange,
                Offset = order.Offset,
                OrderSide = order.OrderSide,
                Quantity = order.Quantity - order.Filled,
                OrderType = OrderType.LimitOrder,
                Price = price,
            };

            // The replacement is a limit order for the unfilled remainder only: an order for 10
            // lots with 3 filled is sent again for 7. It goes through SendOrderAutoStop, so an
            // opening order may come back as an open-plus-stop condition instead of a plain order.
            return await SendOrderAutoStop(order.BrokerAccount, sendOrderArg);
        }

        internal static async Task<ResultInfo<string>> SendOrderAutoStop(BrokerAccount account, SendOrderArg sendOrderArg)
        {
            // Fails with -1 and the account ID when no trader is registered for the account.
            var trader = TradeCallerManager.Get(account);
            if (trader is null)
            {
                return new ResultInfo<string>(-1, account.AccountID + "账号已退出或未登录");
            }

            //报单
            if (sendOrderArg.Offset != Offset.OpenPosition)
            {
                // Anything that does not open a position is sent as a plain order; automatic stops
                // only apply to opening orders.
                return await trader.SendOrder(sendOrderArg);
            }

            // If the symbol's variety is not in VarietyInfos, or the automatic stop switch is off,
            // the order is sent plainly instead of failing.
            Code_F code = new Code_F(sendOrderArg.Symbol);
            //下单品种
            if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out VarietyInfo varietyInfo))
            {
                return await trader.SendOrder(sendOrderArg);
            }

            // lossPoint and profitPoint are counts of price ticks, not prices; they are turned
            // into price differences with the variety's PriceStep further on.
            int lossPoint, profitPoint;
            //获取基础止损止盈参数
            if (!GetAutoStopSwitch(account, code, out lossPoint, out profitPoint))
            {
                return await trader.SendOrder(sendOrderArg);
            }

            // The default strategy is stored as the description text of a StopOrderType; text that
            // matches none gives None.
            var defaultStopType = GetStopType(SettingManager.Instance.GetValue(ConfigureKeys.AutoStopDefaultStrategy, StopOrderType.LimitStopOrder.GetDescription()));
            //做多（卖开）为负，做空（买开）为正
            var stopArg = new StopOpenArg()
            {
                Symbol = sendOrderArg.Symbol,
                OrderSide = sendOrderArg.OrderSide,
                OpenPrice = sendOrderArg.Price,
                OpenVolume = sendOrderArg.Quantity,
                StopOrderType = defaultStopType,
                LossPoint = lossPoint,
                ProfitPoint = profitPoint,
            };

            // Dynamic tracking needs the distance as a price difference: 5 loss ticks with a
            // PriceStep of 0.2 give a DynamicTrack of 1.0. This value is what makes
            // BuildStopOrderList create the tracking stop.
            if (defaultStopType == StopOrderType.DynamicTrack)
            {
                //动态追踪传价差，点数必须传值
                stopArg.DynamicTrack = lossPoint * varietyInfo.PriceStep;
            }

            // Goes down the single-account path with no group and no owner window, so the risk
            // check and argument checks in StopLossProfitInsertOrder apply; a rejected check means
            // the open order is not sent at all.
            var rc = await StopLossProfitInsertOrder(null, account, stopArg);
            return new ResultInfo<string>(rc.ErrorNo, rc.ErrorMsg);
        }

        /// <summary>
        /// 获取提示信息
        /// </summary>
        internal static string GetAutoStopCbasContent(BrokerAccount account, Code_F code)
        {
            // The tick counts are read but not used here; only the switch decides whether the
            // label text or an empty string comes back.
            if (GetAutoStopSwitch(account, code, out var lossPoint, out var profitPoint))
            {
                return "自动止损止盈";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 是否允许开仓止损止盈
        /// </summary>
        /// <param name="account">账户</param>
        /// <param name="code">合约</param>
        /// <param name="lossPoint">止损点数</param>
        /// <param name="profitPoint">止盈点数</param>
        /// <returns>true.开平自动止损止盈</returns>
        internal static bool GetAutoStopSwitch(BrokerAccount account, Code_F code, out int lossPoint, out int profitPoint)
        {
            // Both counts start at 0 so that an exception or an early return leaves them defined.
            lossPoint = 0;
            profitPoint = 0;
            try
            {
                //获取基础止损止盈参数
                TryGetVarietyStopPoint(code, out lossPoint, out profitPoint);

                // The tick counts are read before any other check, so callers get the configured
                // values even when the method goes on to return false.
                if (account == null)
                {
                    return false;
                }
                //看是否有止损条件单权限
                if (!ConditionHelper.CondiOrderEntryList.TryGetValue(account, out var entrys))
                {
                    return false;
                }
                // The account needs at least one of the two stop condition entries; either one is
                // enough.
                if (!entrys.Contains(ConditionEntry.BaseLimitStopOrder) && !entrys.Contains(ConditionEntry.SpreadStopOrder))
                {
                    return false;
                }
                if (code == null)
                {
                    return false;
                }


                // TAS contracts and anything that is not a future never get automatic stops.
                if (code.IsTAS())
                {
                    return false;
                }
                if (code.ProductClass != ProductClass.Future)
                {
                    return false;
                }
                //开平自动止损止盈
                var stopWhenOpen = SettingManager.Instance.GetValue(ConfigureKeys.StopAutoWhenOpen, "false");
                // The setting is compared with the exact lowercase text "true", so any other text,
                // including "True", turns the feature off.
                if (!stopWhenOpen.Equals("true"))
                {
                    return false;
                }

                // Only the limit stop and dynamic tracking strategies can be used automatically;
                // price-trigger strategies and None return false.
                StopOrderType stopOrderType = GetStopType(SettingManager.Instance.GetValue(ConfigureKeys.AutoStopDefaultStrategy, StopOrderType.LimitStopOrder.GetDescription()));
                //仅限限价和动态追踪且点数必须大于0
                switch (stopOrderType)
                {
                    case StopOrderType.LimitStopOrder:
                    case StopOrderType.DynamicTrack:
                        // Dynamic tracking needs a positive loss tick count, because the tracking
                        // distance is derived from it. A limit stop needs at least one of the two
                        // counts to be positive: loss 0 and profit 10 gives true with a
                        // take-profit only.
                        if (stopOrderType == StopOrderType.DynamicTrack && lossPoint <= 0)
                        {
                            return false;
                        }
                        if (lossPoint <= 0 && profitPoint <= 0)
                        {
                            return false;
                        }
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "StopLossOpenOperate.GetAutoStopSwitch", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The stop kind a setting text names; the text is the kind's description, for example
        /// "动态追踪" is DynamicTrack. Unknown text is None, which places no automatic stop.
        /// </summary>
        internal static StopOrderType GetStopType(string text)
        {
            // Walks every value of the enum and returns the first whose description equals the
            // text exactly.
            foreach (StopOrderType type in Enum.GetValues(typeof(StopOrderType)))
            {
                if (type.GetDescription() == text)
                {
                    return type;
                }
            }
            return StopOrderType.None;
        }

        /// <summary>
        /// 获取合约品种止损止盈点
        /// 开平自动止损止盈配置参数：全局、品种
        /// </summary>
        internal static bool TryGetVarietyStopPoint(Code_F code, out int lossPoint, out int profitPoint)
        {
            // Both counts are 0 on every false return that happens before the settings are read.
            lossPoint = 0;
            profitPoint = 0;
            try
            {
                // Bad codes and varieties missing from VarietyInfos give no stop points.
                if (code == null || code.IsBad)
                {
                    return false;
                }
                //下单品种
                if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out VarietyInfo varietyInfo))
                {
                    return false;
                }


                //品种默认点数  market
                var valueGlobalLoss = SettingManager.Instance.GetValueByAttributeName(ConfigureKeys.StopGlobalPoint, GlobalPointSettingType.Stop.ToString());
                var valueGlobalProfit = SettingManager.Instance.GetValueByAttributeName(ConfigureKeys.StopGlobalPoint, GlobalPointSettingType.Profit.ToString());
                // Global tick counts come first; text that is not an integer parses to 0.
                int.TryParse(valueGlobalLoss, out lossPoint);
                int.TryParse(valueGlobalProfit, out profitPoint);

                //获取是否设置品种止损止盈，品种优先级高于全局
                string key = $"Stop-LossProfitPointSet[@market='{code.Exchange.GetEnumDescription()}'][@kind='{code.GetVarietyCode()}']";
                // A variety entry overrides both global counts together, not one at a time: "5|10"
                // gives loss 5 and profit 10, while "5|" gives loss 5 and profit 0, because the
                // empty part fails to parse and TryParse writes 0.
                string value = SettingManager.Instance.GetValue(key, "", false);
                if (!string.IsNullOrEmpty(value))
                {
                    string[] v = value.Split('|');
                    int.TryParse(v[0], out lossPoint);//止损
                    int.TryParse(v[1], out profitPoint);//止盈
                }
                // The method reports success only when at least one count is positive after the
                // override.
                var stopSwitch = lossPoint > 0 || profitPoint > 0;
                if (!stopSwitch)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "StopLossOpenOperate.TryGetVarietyStopPoint", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 止损止盈开仓报单
        /// </summary>
        /// <param name="group">交易组信息</param>
        /// <param name="account">账号信息</param>
        /// <param name="stopArg">止损开仓参数</param>
        /// <returns>报单结果</returns>
        internal static async Task<ResultInfo> StopLossProfitInsertOrder(TradeGroup group, BrokerAccount account, StopOpenArg stopArg, Window ownerWindow = null)
        {
            // Errors from the argument checks are returned before anything is built or sent.
            Code_F code = new Code_F(stopArg.Symbol);

            ResultInfo resultInfo = CheckArgs(code, stopArg);
            if (resultInfo.IsError)
            {
                return resultInfo;
            }

            // The open condition and the stop list are built once; the group path then adjusts
            // their volumes for each account.
            CondiOrderInfo orderOpen = BuildOpenCondition(code, stopArg);
            List<StopOrderInfo> listStop = BuildStopOrderList(code, stopArg);

            //提交组委托
            if (group != null)
            {
                // Orders for a trade group skip the risk check below and go to every selected
                // account of the group.
                return await CreateStopLossOrder(group, orderOpen, listStop);
            }

            //风控检查
            if (!await TradeHelper.CheckRiskRate(orderOpen, account, ownerWindow))
            {
                // A refused risk check returns error number 0, the same number as success, with
                // the refusal message.
                return new ResultInfo(0, "风险度过高，撤销操作");
            }

            //单账号
            ResultInfo result = await StopOrderOp.CreateMultiple(account, orderOpen, listStop);

            // Any failure from StopOrderOp is passed on with error number -1 and a prefixed
            // message.
            if (result.IsError)
            {
                return new ResultInfo(-1, "止损开仓创建失败：" + result.ErrorMsg);
            }
            else
            {
                return new ResultInfo(0, "OK");
            }
        }

        /// <summary>
        /// Checks run in this order: the code, the variety, futures only, not TAS, a price that is
        /// not NaN, a price on the tick grid, and a positive volume; the first one that fails
        /// supplies the message.
        /// </summary>
        private static ResultInfo CheckArgs(Code_F code, StopOpenArg stopArg)
        {
            //下单品种
            if (code.IsBad)
            {
                return new ResultInfo(-1, "合约号有误");
            }

            if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out var varietyInfo))
            {
                return new ResultInfo(-1, "止损开仓不支持该合约品种");
            }

            if (code.ProductClass != ProductClass.Future)
            {
                return new ResultInfo(-1, "止损开仓只支持期货合约");
            }

            if (code.IsTAS())
            {
                return new ResultInfo(-1, "止损开仓暂不支持TAS合约");
            }
            if (double.IsNaN(stopArg.OpenPrice))
            {
                return new ResultInfo(-1, "请输入正确的开仓价");
            }
            // Decimal arithmetic is used so that the remainder is exact for tick sizes like 0.1 or
            // 0.2. With a step of 2, a price of 3501 leaves 1 and is refused, and 3502 passes.
            if ((decimal)stopArg.OpenPrice % (decimal)varietyInfo.PriceStep != 0)
            {
                return new ResultInfo(-1, "开仓价不符合最小变动价位");
            }
            if (stopArg.OpenVolume <= 0)
            {
                return new ResultInfo(-1, "请输入正确的开仓手数");
            }
            return new ResultInfo(0, "ok");
        }

        private static CondiOrderInfo BuildOpenCondition(Code_F code, StopOpenArg stopArg)
        {
            // The valid-days setting is read as text and turned into a day count with GetValidDay,
            // with the text GetValidDay(1) gives as the default.
            var validDay = SettingManager.Instance.GetValue(ConfigureKeys.StopValidCount, CondiOrderData.GetValidDay(1));
            var day = CondiOrderData.GetValidDay(validDay);
            CondiOrderInfo orderOpen = new CondiOrderInfo
            {
                Symbol = code.InstrumentId,
                Exchange = code.Exchange,
                OrderSide = stopArg.OrderSide,
                Offset = Offset.OpenPosition,
                OrderType = OrderType.LimitOrder,
                OrderPrice = stopArg.OpenPrice,
                Volume = stopArg.OpenVolume,
                ValidDays = day
            };
            return orderOpen;
        }

        private static List<StopOrderInfo> BuildStopOrderList(Code_F code, StopOpenArg stopArg)
        {
            // An empty list comes back when the strategy and the counts select no stop, for
            // example LimitStopLoss with a loss count of 0.
            List<StopOrderInfo> stopOrders = new List<StopOrderInfo>();

            Flight.Base.VarietyInfo varietyInfo;
            // Every caller in this class has already checked that the variety is in VarietyInfos,
            // so varietyInfo is set here.
            QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out varietyInfo);

            string validDay = SettingManager.Instance.GetValue(ConfigureKeys.StopValidCount, CondiOrderData.GetValidDay(1));
            int day = CondiOrderData.GetValidDay(validDay);

            LimitStopBasePrice basePirce;
            // When the setting text is not a LimitStopBasePrice name, TryParse leaves the enum's
            // default value as the base price.
            Enum.TryParse<LimitStopBasePrice>(SettingManager.Instance.GetValue(SettingPage.SettingPageKeys.StopBasePrice, LimitStopBasePrice.LastPrice.ToString()), out basePirce);
            // The loss and profit order types are stored as text, with "对手价" as the default, and
            // turned into an OrderType through GetOrderType.
            string lossOrderType = SettingManager.Instance.GetValue(ConfigureKeys.StopOrderPriceType, "对手价");
            string profitOrderType = SettingManager.Instance.GetValue(ConfigureKeys.StopProfitPriceType, "对手价");
            // LimitStopOrder gives both a loss and a profit stop, LimitStopLoss only the loss and
            // LimitStopProfit only the profit; each is added only when its tick count is positive.
            if (stopArg.StopOrderType == StopOrderType.LimitStopOrder || stopArg.StopOrderType == StopOrderType.LimitStopLoss)
            {
                if (stopArg.LossPoint > 0)
                {
                    StopOrderInfo stopLoss = GetStopOrder(code, stopArg.OrderSide, CondiOrderData.GetOrderType(lossOrderType), stopArg.OpenVolume, day);

                    stopLoss.StopType = StopType.StopLoss;
                    // For a buy opening the loss lies below the base, so the difference is
                    // negative: 5 ticks at 0.2 give -1.0, while a sell opening gives +1.0.
                    double stopLossTick = stopArg.OrderSide == OrderSide.Buy ? -stopArg.LossPoint * varietyInfo.PriceStep : stopArg.LossPoint * varietyInfo.PriceStep;
                    //止损基准价
                    stopLoss.StopBasePrice = basePirce;

                    // A positive DynamicTrack turns the limit loss into a trailing stop whose
                    // distance is the absolute tick difference; otherwise it stays a fixed signed
                    // difference from the base price.
                    if (stopArg.DynamicTrack > 0d)
                    {
                        stopLoss.StopTriggerPriceType = TriggerPriceType.DynamicTrack;
                        stopLoss.PriceDifference = Math.Abs(stopLossTick);
                    }
                    else
                    {
                        stopLoss.StopTriggerPriceType = TriggerPriceType.PriceDifference;
                        stopLoss.PriceDifference = stopLossTick;
                    }

                    stopOrders.Add(stopLoss);
                }
            }

            // The profit difference has the opposite sign to the loss: a buy opening with 10 ticks
            // at 0.2 gets +2.0, and a sell opening gets -2.0.
            if (stopArg.StopOrderType == StopOrderType.LimitStopOrder || stopArg.StopOrderType == StopOrderType.LimitStopProfit)
            {
                if (stopArg.ProfitPoint > 0)
                {
                    StopOrderInfo stopProfit = GetStopOrder(code, stopArg.OrderSide, CondiOrderData.GetOrderType(profitOrderType), stopArg.OpenVolume, day);

                    stopProfit.StopType = StopType.Stop_Profit;
                    double stopProfitTick = stopArg.OrderSide == OrderSide.Buy ? stopArg.ProfitPoint * varietyInfo.PriceStep : -stopArg.ProfitPoint * varietyInfo.PriceStep;//卖点数为负
                    stopProfit.StopBasePrice = basePirce;
                    stopProfit.PriceDifference = stopProfitTick;
                    stopProfit.StopTriggerPriceType = TriggerPriceType.PriceDifference;
                    stopOrders.Add(stopProfit);
                }
            }

            // The price-trigger strategies use the caller's absolute trigger prices and set no
            // base price or difference; these stops are added whatever the trigger values are.
            if (stopArg.StopOrderType == StopOrderType.PriceStopLoss || stopArg.StopOrderType == StopOrderType.PriceStopOrder)
            {
                StopOrderInfo stopLoss = GetStopOrder(code, stopArg.OrderSide, CondiOrderData.GetOrderType(lossOrderType), stopArg.OpenVolume, day);

                stopLoss.StopType = StopType.StopLoss;
                stopLoss.TriggerPx = stopArg.LossTriggerPrice;
                stopOrders.Add(stopLoss);
            }
            if (stopArg.StopOrderType == StopOrderType.PriceStopProfit || stopArg.StopOrderType == StopOrderType.PriceStopOrder)
            {
                StopOrderInfo stopProfit = GetStopOrder(code, stopArg.OrderSide, CondiOrderData.GetOrderType(profitOrderType), stopArg.OpenVolume, day);

                stopProfit.StopType = StopType.Stop_Profit;
                stopProfit.TriggerPx = stopArg.ProfitTriggerPrice;
                stopOrders.Add(stopProfit);
            }
            // A DynamicTrack strategy without a positive DynamicTrack distance adds no stop at
            // all.
            if (stopArg.StopOrderType == StopOrderType.DynamicTrack && stopArg.DynamicTrack > 0d)
            {
                StopOrderInfo stopLoss = GetStopOrder(code, stopArg.OrderSide, CondiOrderData.GetOrderType(lossOrderType), stopArg.OpenVolume, day);

                stopLoss.StopType = StopType.StopLoss;
                stopLoss.StopBasePrice = basePirce;
                stopLoss.StopTriggerPriceType = TriggerPriceType.DynamicTrack;
                stopLoss.PriceDifference = stopArg.DynamicTrack;
                stopOrders.Add(stopLoss);
            }

            return stopOrders;
        }

        /// <summary>
        /// 获取附加止损条件单
        /// </summary>
        internal static List<StopOrderInfo> GetAttachStopOrders(BrokerAccount account, string symbol,OrderSide openOrderOrderSide)
        {
            // An empty list means no stops should be attached, whether the switch is off or the
            // variety is unknown.
            List<StopOrderInfo> stopOrders = new List<StopOrderInfo>();
            var code = new Code_F(symbol);
            // The stops are built for the side of the opening order; GetStopOrder turns them to
            // the opposite side to close it.
            if (!GetAutoStopSwitch(account, code, out var lossPoint, out var profitPoint))
            {
                return stopOrders;
            }
            //获取品种信息
            if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out VarietyInfo varietyInfo))
            {
                return stopOrders;
            }
            //获取止损止盈默认策略
            var defaultStopType = GetStopType(SettingManager.Instance.GetValue(ConfigureKeys.AutoStopDefaultStrategy, StopOrderType.LimitStopOrder.GetDescription()));
            // No open price or open volume is set here; only the side, the strategy and the tick
            // counts reach BuildStopOrderList.
            StopOpenArg stopArg = new StopOpenArg
            {
                Symbol = symbol,
                OrderSide = openOrderOrderSide,
                StopOrderType = defaultStopType,
                LossPoint = lossPoint,
                ProfitPoint = profitPoint
            };
            if (defaultStopType == StopOrderType.DynamicTrack)
            {
                stopArg.DynamicTrack = lossPoint * varietyInfo.PriceStep;
            }
            stopOrders = BuildStopOrderList(code, stopArg);
            return stopOrders;
        }

        /// <summary>
        /// 获取委托单提示信息
        /// </summary>
        internal static List<string> GetAutoStopTip(BrokerAccount account, Code_F code)
        {
            // An empty list comes back when the switch is off or the variety is missing.
            List<string> list = new List<string>();
            if (GetAutoStopSwitch(account, code, out var lossPoint, out var profitPoint))
            {
                if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out var varietyInfo))
                {
                    return list;
                }

                //获取止损止盈默认策略
                var defaultStopType = GetStopType(SettingManager.Instance.GetValue(ConfigureKeys.AutoStopDefaultStrategy, StopOrderType.LimitStopOrder.GetDescription()));
                // Dynamic tracking only shows the loss distance; otherwise each positive count
                // becomes a price-difference line, so 4 loss ticks at 0.5 give "止损价差 2".
                if (defaultStopType == StopOrderType.DynamicTrack)
                {
                    if (lossPoint > 0)
                    {
                        list.Add("动态追踪价差 " + (lossPoint * varietyInfo.PriceStep));
                    }
                }
                else
                {
                    if (lossPoint > 0)
                    {
                        list.Add("止损价差 " + (lossPoint * varietyInfo.PriceStep));
                    }
                    if (profitPoint > 0)
                    {
                        list.Add("止盈价差 " + (profitPoint * varietyInfo.PriceStep));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取委托单提示信息
        /// </summary>
        internal static List<string> GetAutoStopTip(BrokerAccount account, OrderInfo order)
        {
            // The stops actually linked to the order take priority over what the current settings
            // would attach.
            List<string> values = GetOpenOrderStopInfo(account, order);
            if (values.Any())
            {
                return values;
            }
            //如果获取委托关联的止损条件单没收到，再用默认配置
            Code_F code = new Code_F(order.Symbol);
            return GetAutoStopTip(account, code);
        }

        internal static List<string> GetOpenOrderStopInfo(BrokerAccount account, OrderInfo order)
        {
            // The result stays empty when no linked condition is cached for the order or it has no
            // stop orders.
            List<string> values = new List<string>();
            CondiRelativeOrderInfo conditionOrderInfo = FindRelativeCondition(account, order);
            if (conditionOrderInfo != null)
            {
                var stopOrderList = conditionOrderInfo.StopOrderList;
                // Only the first loss entry and the first profit entry are shown. Values are shown
                // without sign, because the stored differences are negative or positive depending
                // on the opening side.
                if (stopOrderList != null && stopOrderList.Any())
                {
                    // A loss that is neither dynamic tracking nor a price difference is shown as
                    // an absolute trigger price.
                    var lossInfo = stopOrderList.Find(r => r.StopType == StopType.StopLoss);
                    if (lossInfo != null)
                    {
                        if (lossInfo.StopTriggerPriceType == TriggerPriceType.DynamicTrack)
                        {
                            values.Add($"动态追踪价差 {Math.Abs(lossInfo.PriceDifference)}");
                        }
                        else if (lossInfo.StopTriggerPriceType == TriggerPriceType.PriceDifference)
                        {
                            values.Add($"止损价差 {Math.Abs(lossInfo.PriceDifference)}");
                        }
                        else
                        {
                            values.Add($"止损价 {Math.Abs(lossInfo.TriggerPx)}");
                        }
                    }
                    var profitInfo = stopOrderList.Find(r => r.StopType == StopType.Stop_Profit);
                    if (profitInfo != null)
                    {
                        if (profitInfo.StopTriggerPriceType == TriggerPriceType.PriceDifference)
                        {
                            values.Add($"止盈价差 {Math.Abs(profitInfo.PriceDifference)}");
                        }
                        else
                        {
                            values.Add($"止盈价 {Math.Abs(profitInfo.TriggerPx)}");
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// 交易组各账户创建止损开仓单
        /// </summary>
        private static async Task<ResultInfo> CreateStopLossOrder(TradeGroup group, CondiOrderInfo condiOrder, List<StopOrderInfo> stopOrders)
        {
            // The accounts that are iterated come from GetAccounts with true, and the main account
            // from the call without it; an empty selected list fails before any order is sent.
            List<TradeAccount> accounts = TradeAccountManager.GetAccounts(group, true);
            if (accounts.Count == 0)
            {
                return new ResultInfo(-1, "交易组中无选中的账户");
            }

            // The whole group fails when the main account has no registered trader, even if other
            // selected accounts are logged in.
            TradeAccount mainAccount = TradeAccountManager.GetAccounts(group).First();
            //主账户没有连上，直接提示失败
            if (TradeCallerManager.Get(mainAccount.BrokerAccount) == null)
            {
                return new ResultInfo(-1, $"主账户{mainAccount.BrokerAccount}未登录，请先登录或更改主账户");
            }

            List<string> errorAccounts = new List<string>();
            // The total volume is kept before the loop because condiOrder.Volume is overwritten
            // for each account, and each account's quantity must be computed from the original
            // total.
            int orginVolume = condiOrder.Volume;
            foreach (var account in accounts)
            {
                // Accounts whose computed quantity is 0 or less are skipped and are not counted as
                // failures.
                int quantity = TradeGroupManager.GetOrderQuantity(group, orginVolume, account);
                if (quantity > 0)
                {
                    // The same open condition and stop objects are reused for every account: their
                    // volume is set before each call, and the calls are awaited one after another.
                    // A failed account is logged and printed, and the loop goes on to the
                    // remaining accounts.
                    condiOrder.Volume = quantity;
                    stopOrders.ForEach(s => s.Volume = quantity);
                    ResultInfo rc = await StopOrderOp.CreateMultiple(account.BrokerAccount, condiOrder, stopOrders);
                    if (rc.IsError)
                    {
                        errorAccounts.Add(account.BrokerAccount.AccountID);
                        LogHelper.Trade.LogError($"Group Strategy StopLossOpen Eror: {account.BrokerAccount} {rc.ErrorMsg}");
                        NotifyCommands.Instance.InvokePrintLogMessage(rc.ErrorMsg, account.BrokerAccount);
                    }
                }
            }
            if (errorAccounts.Count > 0)
            {
                return new ResultInfo(-1, "账号" + string.Join(",", errorAccounts) + "止损开仓创建失败");
            }
            else
            {
                return new ResultInfo(0, "OK");
            }
        }

        /// <summary>
        /// Builds a closing order on the side opposite the opening: a buy opening gets a sell stop
        /// with the EliminatePosition offset, at the opening volume and with the given valid days.
        /// </summary>
        private static StopOrderInfo GetStopOrder(Code_F code, OrderSide orderSide, OrderType condiOrderType, int openOrderVolumn, int validDays)
        {
            StopOrderInfo stopOrderInfo = new StopOrderInfo
            {
                Symbol = code.InstrumentId,
                Exchange = code.Exchange,
                OrderSide = orderSide == OrderSide.Buy ? OrderSide.Sell : OrderSide.Buy,
                Offset = Offset.EliminatePosition,
                Volume = openOrderVolumn,
                ValidDays = validDays,
                OrderType = condiOrderType
            };
            return stopOrderInfo;
        }

        /// <summary>
        /// 开仓止损止盈报单前验证
        /// </summary>
        internal static bool ConfirmBeforeSubmit(
            BrokerAccount account,
            Code_F code,
            int volumn,
            OrderSide currentOrderSide,
            StopOrderType currentStopType,
            double insertOrderPrice,
            double lossTriggerPrice = 0d,
            double profitTriggerPrice = 0d,
            int lossPoint = 0,
            int profitPoint = 0,
            double trackUnit = 0d,
            Window ownerWindow = null)
        {
            Flight.Base.VarietyInfo varietyInfo;
            // Shows a tip and returns false when the variety is unknown, before any other check or
            // dialog.
            if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out varietyInfo))
            {
                MessageShow.ShowTip("止损开仓不支持该品种", ownerWindow);
                return false;
            }

            //开仓、加仓
            string action = GetActionName(code.InstrumentId, currentOrderSide, volumn, account);
            // The confirmation lines start with the contract, price, action, "开仓" and the lot
            // count; each strategy branch below adds its stop lines.
            List<string> listShow = new List<string> { code.ToString(), insertOrderPrice.ToString(), action, "开仓", volumn + "手" };
            if (currentStopType == StopOrderType.PriceStopLoss)
            {
                ResultInfo rc = ValidateTriggerPrice(currentOrderSide, StopType.StopLoss, insertOrderPrice, lossTriggerPrice, code.GetVarietyCode());
                if (rc.IsError)
                {
                    MessageShow.ShowTip(rc.ErrorMsg, ownerWindow);
                    return false;
                }

                string stopLossPriceMsg = "止损触发价：" + lossTriggerPrice.ToString();
                listShow.Add(stopLossPriceMsg);
            }
            else if (currentStopType == StopOrderType.PriceStopProfit)
            {
                ResultInfo rc = ValidateTriggerPrice(currentOrderSide, StopType.Stop_Profit, insertOrderPrice, profitTriggerPrice, code.GetVarietyCode());
                if (rc.IsError)
                {
                    MessageShow.ShowTip(rc.ErrorMsg, ownerWindow);
                    return false;
                }

                string stopProfitPriceMsg = "止盈触发价：" + profitTriggerPrice.ToString();
                listShow.Add(stopProfitPriceMsg);
            }
            else if (currentStopType == StopOrderType.PriceStopOrder)
            {
                ResultInfo loss = ValidateTriggerPrice(currentOrderSide, StopType.StopLoss, insertOrderPrice, lossTriggerPrice, code.GetVarietyCode());
                ResultInfo profit = ValidateTriggerPrice(currentOrderSide, StopType.Stop_Profit, insertOrderPrice, profitTriggerPrice, code.GetVarietyCode());
                // When both trigger prices fail, the two messages are shown together; otherwise
                // the loss message is shown first, then the profit message.
                if (loss.IsError && profit.IsError)
                {
                    MessageShow.ShowTip($"{loss.ErrorMsg}，\r{profit.ErrorMsg}", ownerWindow);
                    return false;
                }
                else
                {
                    if (loss.IsError)
                    {
                        MessageShow.ShowTip(loss.ErrorMsg, ownerWindow);
                        return false;
                    }
                    if (profit.IsError)
                    {
                        MessageShow.ShowTip(profit.ErrorMsg, ownerWindow);
                        return false;
                    }
                }
                string stopLossPriceMsg = "止损触发价：" + lossTriggerPrice.ToString();
                string stopProfitPriceMsg = "止盈触发价：" + profitTriggerPrice.ToString();
                listShow.Add(stopLossPriceMsg);
                listShow.Add(stopProfitPriceMsg);
            }
            else if (currentStopType == StopOrderType.DynamicTrack)
            {
                if (trackUnit > 0d)
                {
                    string trailMsg = "动态追踪价差：" + trackUnit.ToString();
                    listShow.Add(trailMsg);
                }
            }
            else if (currentStopType != default(StopOrderType))//盈损单联动，盈损价差联动
            {
                // For the limit strategies the tick counts are shown as price differences; a loss
                // line is skipped for LimitStopProfit and a profit line for LimitStopLoss. The
                // enum's default value adds no stop line.
                if (lossPoint > 0 && currentStopType != StopOrderType.LimitStopProfit)
                {
                    string stopLossPoint = "止损价差：" + (lossPoint * varietyInfo.PriceStep).ToString();
                    listShow.Add(stopLossPoint);
                }
                if (profitPoint > 0 && currentStopType != StopOrderType.LimitStopLoss)
                {
                    string stopProfitPoint = "止盈价差：" + (profitPoint * varietyInfo.PriceStep).ToString();
                    listShow.Add(stopProfitPoint);
                }
            }

            // The result is the user's answer to the confirmation dialog once every check has
            // passed.
            if (!MessageShow.QuesionAction("止损开仓", listShow, ownerWindow: ownerWindow))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks run in this order: the variety, the open price is not NaN, the open price is on
        /// the tick grid, the trigger is not NaN, the trigger is on the tick grid, and the trigger
        /// lies on the correct side; the first one that fails supplies the message.
        /// </summary>
        private static ResultInfo ValidateTriggerPrice(OrderSide orderSide, StopType stopType, double openOrderPrice, double triggerPrice, string varietyCode)
        {
            Flight.Base.VarietyInfo varietyInfo;
            if (!QuerySupport.VarietyInfos.TryGetValue(varietyCode, out varietyInfo))
            {
                return new ResultInfo(-1, "止损开仓不支持该合约品种");
            }
            if (double.IsNaN(openOrderPrice))
            {
                return new ResultInfo(-1, "请输入正确的开仓价");
            }
            if ((decimal)openOrderPrice % (decimal)varietyInfo.PriceStep != 0)
            {
                return new ResultInfo(-1, "开仓价不符合最小变动价位");
            }
            if (double.IsNaN(triggerPrice))
            {
                return new ResultInfo(-1, "请输入正确的" + stopType.GetEnumDescription() + "价");
            }

            if ((decimal)triggerPrice % (decimal)varietyInfo.PriceStep != 0)
            {
                return new ResultInfo(-1, stopType.GetEnumDescription() + "价不符合最小变动价位");
            }

            if (!IsTriggerPriceValid(orderSide, stopType, openOrderPrice, triggerPrice) || double.IsNaN(triggerPrice))
            {
                return new ResultInfo(-1, stopType.GetEnumDescription() + "价格输入有误");
            }

            return new ResultInfo(0, "ok");
        }

        /// <summary>
        /// The comparisons are strict. For a buy at 3500 a loss trigger must be below it (3490
        /// passes, 3500 and 3510 fail) and a profit trigger above it; for a sell the two directions
        /// are reversed.
        /// </summary>
        private static bool IsTriggerPriceValid(OrderSide orderside, StopType stopType, double openOrderPrice, double triPrice)
        {
            bool valid = true;
            if (orderside == OrderSide.Buy)
            {
                valid = stopType == StopType.StopLoss ? openOrderPrice > triPrice : openOrderPrice < triPrice;
            }
            else
            {
                valid = stopType == StopType.StopLoss ? openOrderPrice < triPrice : openOrderPrice > triPrice;
            }
            return valid;
        }

        /// <summary>
        /// Builds the action label from the account's positions in the contract. With no position
        /// it is a plain buy or sell, with two entries it is adding to the same side, and with one
        /// side it is adding or, against it, a lock or a reversal.
        /// </summary>
        private static string GetActionName(string instrumentId, OrderSide orderSide, int volumn, BrokerAccount account)
        {
            List<PositionInfo> positionlist = DataCenterManger.PositionCenter?.Get(account);
            List<PositionInfo> positions = positionlist?.FindAll(a => a.Symbol == instrumentId);
            PositionInfo positionBull = positionlist?.Find(a => a.Symbol == instrumentId && a.PosSide == PosSide.PosLong);
            PositionInfo positionSide = positionlist?.Find(a => a.Symbol == instrumentId && a.PosSide == PosSide.PosShort);
            string action = string.Empty;
            // Missing position data is treated the same as holding no position.
            if (positions == null || !positions.Any())//无此仓位
            {
                action = orderSide == OrderSide.Buy ? "买多" : "卖空";
            }
            else if (positions.Count == 2)//持有双仓
            {
                action = orderSide == OrderSide.Buy ? "加多" : "加空";
            }
            else
            {
                if (positionBull != null)
                {
                    if (orderSide == OrderSide.Buy)
                    {
                        action = "加多";
                    }
                    else
                    {
                        // Selling against a long is labelled a lock when the long covers the
                        // volume: a long of 5 with a sell of 3 gives "锁仓", and a sell of 8 gives
                        // "卖空". Buying against a short works the same way.
                        action = positionBull.Position >= volumn ? "锁仓" : "卖空";
                    }
                }
                if (positionSide != null)
                {
                    if (orderSide == OrderSide.Buy)
                    {
                        action = positionSide.Position >= volumn ? "锁仓" : "买多";
                    }
                    else
                    {
                        action = "加空";
                    }
                }
            }

            return action;
        }

        /// <summary>
        /// 账户断开
        /// </summary>
        private static void OnTraderChanged(BrokerAccount account, bool isAdd)
        {
            // Added traders are ignored; only a removal clears the account's cache, so the next
            // lookup queries the account again.
            if (isAdd)
            {
                return;
            }
            if (_dicCondiRelativeOrderInfos.TryGetValue(account, out var conditionOrders))
            {
                _dicCondiRelativeOrderInfos.Remove(account);
            }
        }
        /// <summary>
        /// 条件单创建
        /// </summary>
        /// <param name="account"></param>
        /// <param name="condiRelativeOrder"></param>
        private static void OnOrderRelativeConditionCreated(BrokerAccount account, CondiRelativeOrderInfo condiRelativeOrder)
        {
            // A new linked condition replaces any cached entry with the same OrderSysID. If none
            // exists, Remove is given null, finds nothing and the list is unchanged before the new
            // entry is appended.
            if (_dicCondiRelativeOrderInfos.TryGetValue(account, out var conditionOrders))
            {
                conditionOrders.Remove(conditionOrders.Find(r => r.OrderSysID == condiRelativeOrder.OrderSysID));//去除旧数据
                conditionOrders.Add(condiRelativeOrder);
            }
            else
            {
                // An account with no cache entry gets a list holding just this condition. Its key
                // is then present, so a later UpdateOrderRelativeConditions returns early and does
                // not run the full query for that account.
                conditionOrders = new List<CondiRelativeOrderInfo>();
                conditionOrders.Add(condiRelativeOrder);
                _dicCondiRelativeOrderInfos[account] = conditionOrders;
            }
            // Listeners are told about the account in both branches, whether an entry was replaced
            // or a new list was created.
            OrderRelativeConditionsChanged?.Invoke(account);
        }
    }
}
