/*
 * Bridges cloud condition orders between this trader and an external client over ApiController
 * messages. ConditionOrderChanged stores the latest order list and sends the waiting manual orders
 * for linked contracts as ToHevoString records. Incoming text lines go through GetOperateType and
 * ToCondiOrderInfo, and OperateConditionOrder then dispatches them to create, update or delete on
 * the UI thread. ValidOrderInfos is the shared state: UpdateConditionOrder can only modify orders
 * that a prior ConditionOrderChanged call stored. Every rejection or failed call ends with
 * InvokeQryConditionInfoToParent.
 */
using Flight.API;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.Funds;
using Flight.Sdk;
using Flight.Sdk.Business;
using Flight.Sdk.Basic;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalsavan.Sdk;
using Jalsavan.Sdk.HQ;
using Hevo.Sdk;
using Hevo.Api.Orders;

namespace Flight.FutureTrader
{
    public class ConditionInteractHelper
    {

        /// <summary>
        /// Guards both the filtering in ConditionOrderChanged and the string building in
        /// SendConditionOrderMessage; because C# lock is reentrant on the same thread, the nested
        /// lock taken by SendConditionOrderMessage inside ConditionOrderChanged does not deadlock.
        /// </summary>
        private static readonly object conditionOrderSendLock = new object();

        /// <summary>
        /// 当前有效条件单信息
        /// </summary>
        private static List<CondiOrderInfo> ValidOrderInfos = new List<CondiOrderInfo>();

        public static async void ShowConditionWindow(string symbol, BrokerAccount account = null, TradeGroup group = null, bool multiAccount = false)
        {
            // With multiAccount set the per-account support check is skipped, so account may be
            // null in that mode.
            if (multiAccount == false)
            {
                if (!TradeHelper.SupportCondiOrder(account))
                {
                    return;
                }
            }

            // A gate evaluated before any window work; an error result stops the method after
            // showing its message.
            ResultInfo result = await StopOrderSign.Process(StopOrderLocation.CondiOperate);
            if (result.IsError)
            {
                MessageShow.ShowTip(result.ErrorMsg, null, null, "确定");
                return;
            }
            // Acts as a toggle: a second call while the window is open closes it instead of
            // opening another.
            var openedWin = AppManager.GetInstance().GetOpenedWin<SetCondOrderWindow>();
            if (openedWin == null)
            {
                openedWin = new SetCondOrderWindow(AppManager.GetInstance().ParentWindow, symbol, account, group, multiAccount);
                openedWin.Show();
            }
            else
            {
                openedWin.Close();
            }
        }

        public static void OpenConditionLineSetWin(string code)
        {
            if (TradeHelper.SupportCondiOrder(TradeCenter.TradeCallerManager.Main?.BrokerAccount))
            {
                // An empty code falls back to the current instrument of the user; an unparseable
                // code makes the method return silently.
                Code_F tCode = new Code_F(string.IsNullOrEmpty(code) ? UserManger.Current.HevoCurrentCode.InstrumentId : code);
                if (tCode.IsBad)
                {
                    return;
                }

                var openedWin = AppManager.GetInstance().GetOpenedWin<ConditionLineSetWindow>();
                if (openedWin == null)
                {
                    openedWin = new ConditionLineSetWindow(tCode);
                    openedWin.Show();
                }
                else
                {
                    openedWin.Close();
                }
            }
            else
            {
                MessageShow.ShowTip("当前期货公司不支持云条件单!", null, null, "确定");
            }
        }

        public static void ConditionOrderChanged(List<CondiOrderInfo> orderInfos)
        {
            // Stored before the linked-contract check so that updates still find their old order
            // even when nothing is sent.
            ValidOrderInfos = orderInfos;

            if (UserManger.Current.MainTrendCodeList.Count == 0)
            {
                return;
            }

            var conditionOrders = orderInfos;

            lock (conditionOrderSendLock)
            {
                var conditionSended = new List<CondiOrderInfo>();
                if (conditionOrders != null)
                {
                    var instrumentIdList = UserManger.Current.MainTrendCodeList.Select(dr => dr.InstrumentId).ToList();
                    // Only orders whose Symbol is among the linked trend contracts are forwarded;
                    // a null list sends an empty selection, which becomes "CLEAR".
                    conditionSended = conditionOrders.Where(x => instrumentIdList.Contains(x.Symbol)).ToList();
                }
                
                SendConditionOrderMessage(conditionSended);
            }
        }

        /// <summary>
        /// 向热键精灵发送条件单数据
        /// </summary>
        /// <param name="condiOrderInfos"></param>
        private static void SendConditionOrderMessage(List<CondiOrderInfo> condiOrderInfos)
        {
            // Only the Trader product type talks to the external client; other product types drop
            // the message.
            if (ApiController.Instance.productType != ProductType.Trader)
            {
                return;
            }

            string conditionStr = string.Empty;

            lock (conditionOrderSendLock)
            {
                foreach (var condiOrderInfo in condiOrderInfos)
                {
                    // Only manual orders still waiting to trigger are sent; triggered, cancelled
                    // or automatic ones are omitted.
                    if (condiOrderInfo.ConditionType == ConditionType.Manual && condiOrderInfo.CondiOrderStatus == ConditionStatus.WaitTouch)
                    {
                        var tStr = ToHevoString(condiOrderInfo);
                        conditionStr += tStr + ",";
                    }
                }
            }

            // Records are comma-separated and the trailing comma is trimmed. When no order
            // qualifies the literal "CLEAR" is sent, so the receiver can wipe its lines rather
            // than keep stale ones.
            if (!string.IsNullOrWhiteSpace(conditionStr))
            {
                conditionStr = conditionStr.Substring(0, conditionStr.Length - 1);
            }
            else
            {
                conditionStr = "CLEAR";
            }

            ApiController.Instance.SendAsync(MsgType.ConditionOrder_Send, conditionStr);
        }

        /// <summary>
        /// 热键精灵操作条件单(新增、修改、删除)
        /// </summary>
        /// <param name="conditionLineInfo"></param>
        public static void OperateConditionOrder(string conditionLineInfo)
        {
            CondiOrderInfo cond;
            var account = TradeCenter.TradeCallerManager.Main?.BrokerAccount;

            // Parses the 11-field line; a Defualt type or a null order means the line was empty or
            // had the wrong field count.
            var operateType = GetOperateType(conditionLineInfo, out cond);

            if (operateType == OperateType.Defualt || cond == null) return;

            // Runs synchronously on the UI dispatcher, because the validation below and the
            // create, update and delete paths show message boxes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var tCode = new Code_F(cond.Symbol);

                VarietyInfo vInfo;
                // Rejects contracts whose variety has no VarietyInfo entry, then TAS contracts,
                // before any server call.
                if (!Jalsavan.Sdk.QuerySupport.VarietyInfos.TryGetValue(tCode.GetVarietyCode(), out vInfo))
                {
                    MessageShow.ShowTip("条件单不支持的合约品种", null, null, "确定");
                    Jalsavan.Sdk.NotifyCommands.Instance.InvokeQryConditionInfoToParent();
                    return;
                }
                if (tCode.IsTAS())
                {
                    MessageShow.ShowTip("条件单暂不支持TAS合约", null, null, "确定");
                    Jalsavan.Sdk.NotifyCommands.Instance.InvokeQryConditionInfoToParent();
                    return;
                }

                if (operateType == OperateType.Add)
                {
                    CreateConditionOrder(account, cond);
                }
                else if (operateType == OperateType.Update)
                {
                    UpdateConditionOrder(account, cond);
                }
                else if (operateType == OperateType.Delete)
                {
                    DeleteConditionOrder(account, cond);
                }
            });
        }



        public static async void CreateConditionOrder(BrokerAccount account, CondiOrderInfo info)
        {
            // A failed risk check aborts creation; the parent is still notified so the drawn line
            // can be reverted.
            if (!await TradeHelper.CheckRiskRate(info, account, LayoutWindowManager.GetWindowWithInCursor()))
            {
                Jalsavan.Sdk.NotifyCommands.Instance.InvokeQryConditionInfoToParent();
                return;
            }

            // Validity defaults to the last entry of GetValidDaysItems when no setting is stored.
            var validDays = SettingManager.Instance.GetValue(ConfigureKeys.CondiExpire, CondiOrderData.GetValidDaysItems().Last(), true);
            // When the price-limit setting is "true", a missing or non-integer priceUnit attribute
            // falls back to 1.
            if (SettingManager.Instance.GetValueByAttributeName(ConfigureKeys.CondiPriceLimit, "value") == "true")
            {
                int priceUnit;
                if (!int.TryParse(SettingManager.Instance.GetValueByAttributeName(ConfigureKeys.CondiPriceLimit, "priceUnit"), out priceUnit))
                {
                    priceUnit = 1;
                }
                info.PriceLimitUnit = priceUnit;
            }
            info.ValidDays = CondiOrderData.GetValidDay(validDays);

            List<StopOrderInfo> stopOrders = null;
            // Attached stop orders are looked up only for opening orders; closing and reversing
            // orders are sent without them.
            if (info.Offset == Offset.Open)
            {
                stopOrders = StopLossOpenOperate.GetAttachStopOrders(account, info.Symbol, info.OrderSide);
            }

            ResultInfo ret = null;
            if (info.IsReverse)
            {
                ret = await CondiOrderOp.CreateReversingTrade(account, info);
            }
            else
            {
                ret = await CondiOrderOp.CreatePlus(account, info, stopOrders, null);
            }

            if (ret.IsError)
            {
                MessageShow.ShowTip("创建条件单失败!", null, null, "确定");
                Jalsavan.Sdk.NotifyCommands.Instance.InvokeQryConditionInfoToParent();
                return;
            }
            else
            {
                Jalsavan.Sdk.NotifyCommands.Instance.InvokeOnCondiOrderCreated();
            }

            // Builds the action label for the usage record: open gives buy or sell, reverse gives
            // the reverse labels, otherwise the close labels, each keyed on OrderSide.
            string log = string.Empty;
            if (info.Offset == Offset.Open)
                log = info.OrderSide == OrderSide.Buy ? "买" : "卖";
            else if (info.IsReverse)
                log = info.OrderSide == OrderSide.Buy ? "反空" : "反多";
            else
                log = info.OrderSide == OrderSide.Buy ? "平空" : "平多";

            log += "条件单";

            CbasCenter.SendCbas(4096, FKeyInput.Resting, FMouseInput.LeftMouseClick, "画线下单", log, "创建");
        }

        public static async void UpdateConditionOrder(BrokerAccount account, CondiOrderInfo info)
        {
            // Only the Condition of the incoming order is applied; every other field comes from a
            // deep copy of the stored order, so ValidOrderInfos itself is not changed.
            var oldInfo = ValidOrderInfos.Find(x => x.ConditionID.Equals(info.ConditionID));
            if (oldInfo == null)
            {
                return;
            }
            var newInfo = Flight.Sdk.FlightHelpers.DeepCopy<CondiOrderInfo>(oldInfo);
            newInfo.Condition = info.Condition;
            ResultInfo ret;
            // Orders with stop orders are checked against their new base price and sent through
            // ModifyPlus; orders without them use plain Modify.
            if (newInfo.StopOrders != null && newInfo.StopOrders.Count > 0)
            {
                foreach (var item in newInfo.StopOrders)
                {
                    if (item.StopTriggerPriceType == TriggerPriceType.ByPrice)
                    {
                        double basePrice = 0;
                        // The base price is the order price for limit orders. Otherwise it is the
                        // number in the condition with comparison signs and spaces stripped: ">=
                        // 3500" gives 3500. An unparsable condition leaves it at 0.
                        if (newInfo.OrderType == OrderType.Limit)
                        {
                            basePrice = newInfo.OrderPrice;
                        }
                        else
                        {
                            double.TryParse(newInfo.Condition.Replace(">", "").Replace("<", "").Replace("=", "").Replace(" ", ""), out basePrice);
                        }

                        if (item.StopType == StopType.Loss)
                        {
                            // A stop loss must lie on the losing side of the base price: for a buy
                            // at base 3500, a loss trigger of 3510 or 3500 is rejected, while 3490
                            // passes. A sell is checked the other way round.
                            if ((newInfo.OrderSide == OrderSide.Buy && item.TriggerPx >= basePrice)
                                || ((newInfo.OrderSide == OrderSide.Sell && item.TriggerPx <= basePrice)))
                            {
                                MessageShow.ShowTip("条件单止损价格设置不合理，此次修改失败!", null, null, "确定");
                                Jalsavan.Sdk.NotifyCommands.Instance.InvokeQryConditionInfoToParent();
                                return;
                            }
                        }
                        else if (item.StopType == StopType.Win)
                        {
                            // A take profit is the mirror case: for a buy at base 3500 the trigger
                            // must be above 3500, for a sell below it.
                            if ((newInfo.OrderSide == OrderSide.Buy && item.TriggerPx <= basePrice)
                            || ((newInfo.OrderSide == OrderSide.Sell && item.TriggerPx >= basePrice)))
                            {
                                MessageShow.ShowTip("条件单止盈价格设置不合理，此次修改失败!", null, null, "确定");
                                Jalsavan.Sdk.NotifyCommands.Instance.InvokeQryConditionInfoToParent();
                                return;
                            }
                        }
                    }
                }
                ret = await CondiOrderOp.ModifyPlus(account, newInfo, newInfo.StopOrders);
            }
            else
            {
                ret = await CondiOrderOp.Modify(account, newInfo);
            }

            if (ret.IsError)
            {
                MessageShow.ShowTip("修改条件单失败!", null, null, "确定");
                Jalsavan.Sdk.NotifyCommands.Instance.InvokeQryConditionInfoToParent();
            }
        }

        public static async void DeleteConditionOrder(BrokerAccount account, CondiOrderInfo info)
        {
            ResultInfo ret = await CondiOrderOp.Cancel(account, info.ConditionID);

            // The usage record is sent before the result is checked, so it is recorded even when
            // cancellation fails.
            CbasCenter.SendCbas(4096, FKeyInput.Resting, FMouseInput.LeftMouseClick, "条件单", "取消");

            if (ret.IsError)
            {
                MessageShow.ShowTip("删除条件单失败!", null, null, "确定");
                Jalsavan.Sdk.NotifyCommands.Instance.InvokeQryConditionInfoToParent();
            }
        }


        /// <summary>
        /// 将条件单CondiOrderInfo转换成字符串
        /// 格式：条件单ID|合约|市场|条件|委托方向|开平(1-开仓 2-平仓)|手数|委托类型|委托价|反向|模拟交易标志|止损止盈类型
        /// </summary>
        public static string ToHevoString(CondiOrderInfo info)
        {
            // Produces 12 pipe-separated fields, unlike the 11 that ToCondiOrderInfo accepts. The
            // offset is written as 1 for open and 2 otherwise.
            Code_F tcode = new Code_F(info.Symbol);

            var stopOrderStr = "";
            if (info.HasStopOrder && info.StopOrders != null)
            {
                // Each stop order contributes its StopType as an integer digit with no separator
                // between them. The field is empty when HasStopOrder is false or StopOrders is
                // null.
                foreach (var item in info.StopOrders)
                {
                    stopOrderStr += ((int)item.StopType).ToString();
                }
            }

            return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}|{11}",
                                                            info.ConditionID,
                                                            QuerySupport.GetJALSAVANCode(tcode),
                                                            QuerySupport.GetJALSAVANMarket(tcode),
                                                            info.Condition,
                                                            (int)info.OrderSide,
                                                            info.Offset == Offset.Open ? 1 : 2,
                                                            info.Volume,
                                                            (int)info.OrderType,
                                                            info.OrderPrice,
                                                            info.IsReverse.ToString(),
                                                            CompanyCollection.IsMoNi(info.BrokerAccount).ToString(),
                                                            stopOrderStr
                                                            );
        }

        public static CondiOrderInfo ToCondiOrderInfo(string conditionLineInfo)
        {
            if (string.IsNullOrWhiteSpace(conditionLineInfo))
                return null;

            // Field 0 is the operation code read by GetOperateType and field 3 is not read here.
            // Convert calls throw on non-numeric or non-boolean text in fields 5 to 10.
            var strs = conditionLineInfo.Split('|');
            if (strs.Length != 11)
                return null;
            Code_F tCode = new Code_F(strs[2]);
            var cd = strs[4];
            OrderSide side = (OrderSide)Convert.ToInt32(strs[5]);
            if (!string.IsNullOrWhiteSpace(cd))
            {
                // Splits the condition after the last character of its first '=': ">=3512.37"
                // gives ">=" and 3512.37. Without '=' the prefix is empty and the whole text is
                // parsed. A failed parse yields 0.
                int index = cd.IndexOf('=');
                var exp = cd.Substring(0, index + 1);
                double sep;
                double.TryParse(cd.Substring(index + 1), out sep);

                VarietyInfo vType;
                Jalsavan.Sdk.QuerySupport.VarietyInfos.TryGetValue(tCode.GetVarietyCode(), out vType);

                // When the variety is known the price is moved onto its price step with
                // GetNearestPrice, taking the side into account. Otherwise the parsed number is
                // kept as is.
                cd = exp + (vType != null ? TradeHelper.GetNearestPrice(sep, vType.PriceStep, side).ToString() : sep.ToString());
            }


            var info = new CondiOrderInfo
            {
                ConditionID = strs[1],
                Symbol = tCode.InstrumentId,
                Exchange = tCode.Exchange,
                Condition = cd,
                OrderSide = side,
                Offset = (Offset)Convert.ToInt32(strs[6]),
                Volume = Convert.ToInt32(strs[7]),
                OrderType = (OrderType)Convert.ToInt32(strs[8]),
                OrderPrice = Convert.ToDouble(strs[9]),
                IsReverse = Convert.ToBoolean(strs[10]),
            };

           
            return info;
        }

        public static OperateType GetOperateType(string conditionLineInfo, out CondiOrderInfo condiOrderInfo)
        {
            condiOrderInfo = null;
            if (string.IsNullOrWhiteSpace(conditionLineInfo))
                return OperateType.Defualt;

            var strs = conditionLineInfo.Split('|');
            if (strs.Length != 11)
                return OperateType.Defualt;

            // Convert.ToInt32 throws on a non-numeric operation field; the value is cast to
            // OperateType without range checking.
            var operate = Convert.ToInt32(strs[0]);

            condiOrderInfo = ToCondiOrderInfo(conditionLineInfo);

            return (OperateType)operate;
        }
    }
}
