/*
 * Turns stop-line strings passed down from JavaScript in a CEF browser into cloud
 * stop-loss/take-profit orders. GetOperateType parses the pipe-separated string into an operation
 * and a StopOrderInfo. OperateStopOrder then moves to the WPF dispatcher, and OperateStop adds,
 * updates or deletes the order, asking for confirmation when the settings call for it.
 * MotifyStopOrder parses the same format but opens an edit window instead. Results come back
 * through UpdateStopOrderStatus or DeleteStopOrder, which refresh the parent's stop display and
 * send tracking events.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Hevo.Cbas;
using Hevo.Sdk;
using Hevo.UI.Controls;
using Hevo.Util;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 云损盈单 操作类型
    /// </summary>
    public class StopInteractHelper
    {

        /// <summary>
        /// 操作云损盈单
        /// </summary>
        /// <param name="stopLineInfo"></param>
        public static void OperateStopOrder(string stopLineInfo)
        {
            StopOrderInfo stopOrderInfo;
            // The account is read before the dispatcher call. It is null when
            // TradeCallerManager.Main is null.
            var account = TradeCallerManager.Main?.BrokerAccount;
            OperateType operateType = StopInteractHelper.GetOperateType(stopLineInfo, out stopOrderInfo);
            // A blank or malformed string gives Defualt and no order, so nothing is shown.
            if (operateType == OperateType.Defualt || stopOrderInfo == null)
                return;

            // Dispatcher.Invoke runs OperateStop synchronously on the UI thread, which the
            // confirmation windows need because WPF windows must be created there.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                //确认操作
                OperateStop(operateType, stopOrderInfo, account);
            });
        }

        /// <summary>
        /// 操作线上的损益单
        /// </summary>
        /// <param name="operateType"></param>
        /// <param name="orderInfo"></param>
        private static void OperateStop(OperateType operateType, StopOrderInfo orderInfo, BrokerAccount account)
        {
            try
            {
                if (operateType == OperateType.Add)
                {
                    // For Add, the price type comes from the stop-loss setting, or from the
                    // take-profit setting when the line is a StopProfit. Both default to 对手价, and
                    // CondiOrderData maps the result to the OrderType stored on the order.
                    string priceType = SettingManager.Instance.GetValue(ConfigureKeys.StopOrderPriceType, "对手价", true);
                    if (orderInfo.StopType == StopType.StopProfit)
                        priceType = SettingManager.Instance.GetValue(ConfigureKeys.StopProfitPriceType, "对手价", true);
                    OrderType orderType = CondiOrderData.GetOrderType(priceType); ;
                    orderInfo.OrderType = orderType;
                    bool conform = true;
                    // The confirmation window appears only when the setting reads true, in any
                    // letter case; otherwise the order is created directly. Only an explicit false
                    // from ShowDialog cancels.
                    if (SettingManager.Instance.GetValue(ConfigureKeys.ShowCreateStopWin, "true", true).Equals("true", System.StringComparison.OrdinalIgnoreCase))
                    {
                        ConfirmAddStopWin sOrderInfo = new ConfirmAddStopWin(AppManager.GetInstance().ParentWindow, orderInfo);
                        if (sOrderInfo.ShowDialog() == false)
                        {
                            conform = false;
                        }
                    }
                    //确认
                    if (conform)
                    {
                        CreateStopOrder(account, orderInfo);
                    }
                    else
                    {
                        // On cancel, the parent is asked to re-query stop info, so its display
                        // follows the stored orders instead of the cancelled change.
                        NotifyCommands.Instance.InvokeQryStopInfoToParent();
                    }
                }
                else if (operateType == OperateType.Update)
                {
                    bool isConform = true;
                    // For Update, the line's StopID must match a currently valid order. No match
                    // is treated as an order that is still being created, so the user sees a tip
                    // and the display is refreshed.
                    StopOrderInfo oldStopLossInfo = StopOrderOp.GetValidOrder(account).Find(x => x.StopID == orderInfo.StopID);
                    if (oldStopLossInfo == null)
                    {
                        MessageShow.ShowTip("云损盈单正在创建中，请稍后操作", ownerElement: null, targetArea: null, "确定");
                        NotifyCommands.Instance.InvokeQryStopInfoToParent();
                        return;
                    }

                    // Edits go to a deep copy, so the stored order stays untouched if the user
                    // cancels. Only the type, trigger price, side and volume come from the line;
                    // every other field keeps its stored value.
                    StopOrderInfo tempOrderInfo = oldStopLossInfo.DeepCopy<StopOrderInfo>();
                    tempOrderInfo.StopType = orderInfo.StopType;
                    tempOrderInfo.TriggerPx = orderInfo.TriggerPx;
                    tempOrderInfo.OrderSide = orderInfo.OrderSide;
                    tempOrderInfo.Volume = orderInfo.Volume;
                    if (SettingManager.Instance.GetValue(ConfigureKeys.ShowMotifyStopWin, "true", true).Equals("true", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The last argument is true when the edit changes the stop type, for
                        // example turning a stop-loss into a take-profit.
                        ConfirmEditStopWin confimEdit = new ConfirmEditStopWin(AppManager.GetInstance().ParentWindow, tempOrderInfo, (oldStopLossInfo.StopType != tempOrderInfo.StopType));
                        if (confimEdit.ShowDialog() == false)
                        {
                            isConform = false;
                        }
                    }

                    //确认
                    if (isConform)
                    {
                        UpdateStopOrder(account, tempOrderInfo);
                    }
                    else
                    {
                        NotifyCommands.Instance.InvokeQryStopInfoToParent();
                    }
                }
                else if (operateType == OperateType.Delete)
                {
                    // Delete runs without any confirmation dialog.
                    DeleteStopOrder(account, orderInfo);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception thrown in this block refreshes the parent's stop display and is
                // logged as fatal.
                NotifyCommands.Instance.InvokeQryStopInfoToParent();
                LogHelper.Quote.LogFatal("OperateStopOrder faltal:" + ex.ToString());
            }

        }

        /// <summary>
        /// 右键修改云盈损
        /// </summary>
        /// <param name="stopLineInfo"></param>
        public static void MotifyStopOrder(string stopLineInfo)
        {
            StopOrderInfo stopOrderInfo;
            // The operation type is ignored here; any well-formed line opens the edit window for
            // its order.
            StopInteractHelper.GetOperateType(stopLineInfo, out stopOrderInfo);
            if (stopOrderInfo == null)
                return;

            var account = TradeCallerManager.Main?.BrokerAccount;

            StopOrderInfo oldStopLossInfo = StopOrderOp.GetValidOrder(account).Find(x => x.StopID == stopOrderInfo.StopID);
            // Unlike the update path in OperateStop, a missing order returns silently.
            if (oldStopLossInfo == null)
                return;
            // Uses the same copy-and-overlay as the update path, so the edit window starts from
            // the stored order with the line's four values.
            StopOrderInfo tempstopInfo = oldStopLossInfo.DeepCopy<StopOrderInfo>();
            tempstopInfo.StopType = stopOrderInfo.StopType;
            tempstopInfo.TriggerPx = stopOrderInfo.TriggerPx;
            tempstopInfo.OrderSide = stopOrderInfo.OrderSide;
            tempstopInfo.Volume = stopOrderInfo.Volume;


            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // This window is owned by the application's main window, not by the AppManager
                // parent window that the confirm dialogs use.
                MotifyStopOrderWin motifyStopOrder = new MotifyStopOrderWin(System.Windows.Application.Current.MainWindow, tempstopInfo, account, null, null);
                motifyStopOrder.ShowDialog();
            });
        }

        /// <summary>
        /// 获取损盈单操作类型
        /// </summary>
        /// <param name="stopLineInfo">CEF JS传下来的字符串</param>
        /// <param name="stopOrderInfo"></param>
        /// <returns></returns>
        public static OperateType GetOperateType(string stopLineInfo, out StopOrderInfo stopOrderInfo)
        {
            stopOrderInfo = null;
            if (string.IsNullOrWhiteSpace(stopLineInfo))
                return OperateType.Defualt;

            //操作类型|StopOrderId|Instrument|StopOrderType|1买2卖|closePrice|手数
            string[] temp = stopLineInfo.Split('|');
            // Exactly seven fields are required, that is, six '|' separators. Any other count
            // returns Defualt with stopOrderInfo left null.
            if (temp.Length != 7)
                return OperateType.Defualt;

            // Field 2 is the instrument. Its variety code selects the VarietyInfo whose PriceStep
            // is used to round the price.
            Code_F code_F = new Code_F(temp[2]);
            double price = 0;
            // A price that cannot be parsed stays 0. The other numeric fields go through Convert,
            // which throws on non-numeric text.
            double.TryParse(temp[5], out price);

            VarietyInfo vInfo = null;
            QuerySupport.VarietyInfos.TryGetValue(code_F.GetVarietyCode(), out vInfo);
            OrderSide orderSide = (OrderSide)System.Convert.ToInt32(temp[4]);
            // GetNearestPrice rounds the raw price to the variety's PriceStep and also receives
            // the order side. TriggerPx stores this rounded value, not the raw one.
            decimal newprice = TradeHelper.GetNearestPrice(price, vInfo.PriceStep, orderSide);

            stopOrderInfo = new StopOrderInfo()
            {
                StopID = temp[1],
                Symbol = code_F.InstrumentId,
                StopType = (StopType)System.Convert.ToInt32(temp[3]),
                OrderSide = (OrderSide)System.Convert.ToInt32(temp[4]),
                TriggerPx = System.Convert.ToDouble(newprice),
                Volume = System.Convert.ToInt32(temp[6])
            };
            // Field 0 becomes the OperateType through a plain cast. A number that is not Add,
            // Update or Delete makes OperateStop do nothing.
            return (OperateType)System.Convert.ToInt32(temp[0]);
        }

        /// <summary>
        /// 创建条件单（损赢单）
        /// </summary>
        /// <param name="account"></param>
        /// <param name="stopOrderInfo"></param>
        public async static void CreateStopOrder(BrokerAccount account, StopOrderInfo stopOrderInfo)
        {
            Code_F code_F = new Code_F(stopOrderInfo.Symbol);
            // The exchange is taken from the symbol, not from the line.
            stopOrderInfo.Exchange = code_F.Exchange;
            // Valid days come from the setting, which defaults to the text that GetValidDay(1)
            // produces. That text is then converted back through GetValidDay.
            string valueDays = SettingManager.Instance.GetValue(ConfigureKeys.StopValidCount, CondiOrderData.GetValidDay(1), true);
            stopOrderInfo.ValidDays = CondiOrderData.GetValidDay(valueDays);
            // Dynamic tracking is turned off for orders created here.
            stopOrderInfo.DynamicTrackUnit = 0;

            ResultInfo ret = await StopOrderOp.Create(account, stopOrderInfo, null);

            // The two labels name the action in the failure tip and in the tracking event.
            UpdateStopOrderStatus(account, ret, "创建", "创建");
        }

        /// <summary>
        /// 修改条件单
        /// </summary>
        /// <param name="account"></param>
        /// <param name="stopOrderInfo"></param>
        public async static void UpdateStopOrder(BrokerAccount account, StopOrderInfo stopOrderInfo)
        {
            Code_F code_F = new Code_F(stopOrderInfo.Symbol);
            stopOrderInfo.Exchange = code_F.Exchange;
            stopOrderInfo.DynamicTrackUnit = 0;

            ResultInfo ret = await StopOrderOp.Modify(account, stopOrderInfo, null);

            // Modify uses 修改 in the tip but 改价 in the tracking event.
            UpdateStopOrderStatus(account, ret, "修改", "改价");
        }

        private static void UpdateStopOrderStatus(BrokerAccount account, ResultInfo result, string tipName, string cbasName)
        {
            // Failures are shown, and the display refreshed, only while a trade main window
            // exists.
            if (result.IsError)
            {
                if (AppManager.GetInstance().TradeMainWindow != null)
                {
                    MessageShow.ShowTip("云损盈单" + tipName + "失败：" + result.ErrorMsg, ownerElement: null, targetArea: null, "确定");
                    NotifyCommands.Instance.InvokeQryStopInfoToParent();
                }
            }
            else
            {
                //不要用QryStopInfoToParent，因为查询返回比这个慢
                NotifyCommands.Instance.InvokeOnStopOrderCreated();

                //模拟券商特殊打点
                if (CompanyCollection.IsMoNi(account))
                    CbasControl.SendActionAnywhere(24964, "Product.FutureTrade", CbasKeyInput.NoneKey, CbasMouseInput.LeftButtonDown, CbasBurying.None, null, new string[] { "条件单", "画线止盈止损", cbasName, "模拟" });
                else
                    CbasControl.SendActionAnywhere(24964, "Product.FutureTrade", CbasKeyInput.NoneKey, CbasMouseInput.LeftButtonDown, CbasBurying.None, null, new string[] { "条件单", "画线止盈止损", cbasName });
            }
        }

        /// <summary>
        /// 删除条件单
        /// </summary>
        /// <param name="account"></param>
        /// <param name="stopOrderInfo"></param>
        public async static void DeleteStopOrder(BrokerAccount account, StopOrderInfo stopOrderInfo)
        {
            ResultInfo ret = await StopOrderOp.Remove(account, stopOrderInfo.StopID, null);

            // This tracking event is sent whether or not the removal succeeded.
            CbasCenter.SendCbas(0x1000, FKeyInput.NoneKey, FMouseInput.LeftButtonDown, new string[] { "损盈单", "删除" });

            if (ret.IsError)
            {
                if (AppManager.GetInstance().TradeMainWindow != null)
                {
                    MessageShow.ShowTip("云损盈单删除失败：" + ret.ErrorMsg, ownerElement: null, targetArea: null, "确定");
                    NotifyCommands.Instance.InvokeQryStopInfoToParent();
                }
            }
            else
            {
                //不要用QryStopInfoToParent，因为查询返回比这个慢
                NotifyCommands.Instance.InvokeOnStopOrderCreated();
            }
        }
    }
}
