/*
 * Sends one order for every selected account of a trade group. TradeGroupSendOrder checks the
 * group and its main account synchronously, then hands the per-account work to a background task
 * and returns success at once. Send errors therefore reach the user only through MessageTip and
 * the trade log. For close orders, each account's quantity is capped by its free position. An
 * optional confirmation dialog listing the shortfalls runs on the UI thread before anything is
 * sent.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.MultiTrade;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.CompositeControl;
using Hevo.Sdk.ModuleModel;
using Hevo.Util;
using Ths.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using Flight.Sdk;
using Flight.TradeCenter.DataCenter;
using Hevo.UI;
using Label = System.Windows.Controls.Label;

namespace Flight.FutureTrader
{
    public class TradeGroupOrder
    {
        public static ResultInfo TradeGroupSendOrder(TradeGroup tradeGroup, Code_F code, OrderSide orderSide, double price, int volume, TradeButtonType btnType, DependencyObject control)
        {
            // Looks the group up again by GroupID in the live list, so a group deleted since the
            // caller got its instance is rejected.
            tradeGroup = TradeGroupManager.Groups.Find(x => { return x.GroupID == tradeGroup.GroupID; });
            if (tradeGroup == null)
            {
                return new ResultInfo(-1, "该交易组已不存在");
            }

            var Accounts = TradeAccountManager.GetAccounts(tradeGroup, true);
            if (Accounts.Count == 0)
            {
                return new ResultInfo(-1, "该交易组中无选中的账户");
            }

            // The main account is the first of all the group's accounts, selected or not, and must
            // have a logged-in caller.
            var account = TradeAccountManager.GetAccounts(tradeGroup).First();
            if (TradeCallerManager.Get(account.BrokerAccount) == null)
            {
                return new ResultInfo(-1, $"主账户{account.BrokerAccount}未登录，请先登录或更改主账户");
            }

            Task.Run(async () =>
            {
                try
                {
                // The setting is stored as text; only the exact string "true" enables the
                // shortfall dialog, and the default is "true".
                var closeMode = SettingManager.Instance.GetValue(ConfigureKeys.CloseAvailableConfirm, "true", true) == "true";
                var closeOrderWarnList = new List<Tuple<BrokerAccount, int, int>>();

                // A buy close acts on a short position and a sell close on a long one.
                PosSide posSide = orderSide == OrderSide.Buy ? PosSide.Short : PosSide.Long;
                var sendOrders = new List<Tuple<BrokerAccount, int, PositionInfo>>();
                foreach (var tradeAccount in Accounts)
                {
                    if (!(TradeCallerManager.Get(tradeAccount.BrokerAccount) is TradeCaller caller)) continue;
                    
                    // Accounts with no logged-in caller or with a computed quantity of zero or
                    // less are skipped without notice.
                    int quantity = TradeGroupManager.GetOrderQuantity(tradeGroup,  volume, tradeAccount);
                    if (quantity <= 0) continue;

                    if (btnType == TradeButtonType.Close)
                    {

                        //需先验证可平数量
                        PositionInfo positionInfo = DataCenterManger.PositionCenter.Get(tradeAccount.BrokerAccount)
                            .Find(a => a.Symbol == code.InstrumentId && a.PosSide == posSide);
                        if (positionInfo == null)
                        {
                            continue;
                        }

                        // Free quantity is held minus frozen; e.g. quantity 5, position 4 and
                        // frozen 1 give 3, so a warning (account, 5, 3) is recorded and 3 lots are
                        // sent.
                        var avaliable = (positionInfo.Position - positionInfo.Frozen);
                        if ( quantity > avaliable)
                        {
                            closeOrderWarnList.Add(new Tuple<BrokerAccount, int, int>(positionInfo.BrokerAccount, quantity, avaliable));
                        }
                        sendOrders.Add(new Tuple<BrokerAccount, int, PositionInfo>( tradeAccount.BrokerAccount, Math.Min(quantity, avaliable), positionInfo));
                    }
                    else
                        sendOrders.Add(new Tuple<BrokerAccount, int, PositionInfo>(tradeAccount.BrokerAccount, quantity, null));
                }

                if (sendOrders == null || sendOrders.Count == 0)
                {
                    MessageTip.SetError("交易无效", "平仓手数不足！", null);
                    return;
                }

                if (closeMode && closeOrderWarnList.Count > 0)
                {
                    bool cancelOrder = false;
                    // Invoke blocks this background task until the dialog closes; any result other
                    // than true cancels the whole group order.
                    control.Dispatcher.Invoke(new Action(() =>
                    { 
                        ClosePositionWarnWindow win = new ClosePositionWarnWindow(closeOrderWarnList, control.GetOwnerWindow());
                        cancelOrder = win.ShowDialog() != true;
                    }));
                    if(cancelOrder) 
                        return;
                }

                // Orders whose offset is CloseToday go under o and all others under i; both carry
                // the group ID.
                var i = new ParentOrder() { GroupID = tradeGroup.GroupID };
                var o = new ParentOrder() { GroupID = tradeGroup.GroupID };

                    var tasklist = new List<Dictionary<BrokerAccount, Task<ResultInfo<string>>>>();
                foreach (Tuple<BrokerAccount, int, PositionInfo> sendOrder in sendOrders)
                {
                    var caller = TradeCallerManager.Get(sendOrder.Item1);
                    //到后台交易服务器发送开/平仓请求
                    var sendarg = TradeHelper.BuildSendOrderArgs(
                        code,
                        price,
                        sendOrder.Item2,
                        btnType,
                        sendOrder.Item3);
                    // One account can yield several order args, and each is sent and tracked as
                    // its own task.
                    foreach (SendOrderArg send in sendarg)
                    {
                        var pr = caller.MultiSendOrder(send, send.Offset == Offset.CloseToday ? o : i);
                            Dictionary<BrokerAccount, Task<ResultInfo<string>>> p = new Dictionary<BrokerAccount, Task<ResultInfo<string>>>();
                            p.Add(sendOrder.Item1, pr);
                            tasklist.Add(p);
                        }
                }

                // All orders have already started; awaiting them in turn only collects results,
                // and each failure is logged and shown against its account.
                foreach (var taskBrokerDic in tasklist)
                {
                    var dic = taskBrokerDic.First();
                    var result = await dic.Value;
                    if (result.ErrorNo != 0)
                    {
                        LogHelper.Trade.LogError("Group Strategy SendOrder Error: " + dic.Key.AccountID + " " + result.ErrorMsg);
                        MessageTip.SetError("下单失败", result.ErrorMsg, dic.Key);
                    }
                }
            }
                catch (Exception e)
                {
                    // Exceptions are only logged, since the caller has already received success.
                    LogHelper.Trade.LogError(e.ToString());
                }
            });
            return new ResultInfo();
        }
    }
}
