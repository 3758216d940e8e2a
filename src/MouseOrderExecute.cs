/*
 * Carries out mouse-order actions for one contract and broker account: opening or closing by
 * direction, closing positions, reversing, locking, flattening the net position, cancelling, and
 * repricing resting orders. Most methods read the account's positions or orders from
 * DataCenterManger and filter them by the contract's InstrumentId. They then either hand the
 * records to shared helpers such as FastTradePublicMethod, or build order arguments and send them
 * through the account's trader. The window given to the constructor is passed to confirmation
 * dialogs and helpers as their owner. Error results are shown through MessageTip, and the "nothing
 * to act on" tips appear only when MouseOrderConfig.MouseOrderIsShowTips is set.
 */
using Flight.Sdk.Business.HelpManager;
using System;
using System.Collections.Generic;
using Flight.Base;
using Flight.UI;
using System.Collections.Concurrent;
using Flight.TradeCore;
using Ths.Sdk;
using System.Threading.Tasks;
using Hevo.Sdk;
using Flight.Sdk;
using Flight.Sdk.Business.TradeManager;
using Flight.TradeCenter.DataCenter;
using Hevo.CompositeControl;
using Hevo.Interface;
using System.Windows;
using Flight.TradeCenter;
using System.Windows.Controls;
using Flight.TradeOrders;
using Ths.Sdk.Runtime.Data;
using Flight.CompositeControl.FrameControl;
using Flight.FutureTrader.Controls;

namespace Flight.FutureTrader
{
    public class MouseOrderExecute
    {
        /// <summary>
        /// Owner window for confirmations and shared helpers. It is set once, in the constructor.
        /// </summary>
        private Window _window;
        public MouseOrderExecute(Window window)
        {
            _window = window;
        }
        /// <summary>
        /// Sends one order for a trade group through TradeGroupOrder. If the result is an error, it
        /// shows a tip that names the group; nothing is returned to the caller.
        /// </summary>
        public void TradeGroupSendOrder(TradeGroup tradeGroup, Code_F code, OrderSide orderSide, double price, int volume, TradeButtonType btnType, DependencyObject control)
        {
            var resultInfo = TradeGroupOrder.TradeGroupSendOrder(tradeGroup, code, orderSide, price, volume, btnType,control);
            if (resultInfo.IsError)
            {
                MessageTip.SetError("下单失败" + tradeGroup.GroupName, resultInfo.ErrorMsg, null);
            }
        }

        /// <summary>
        /// Builds a list of SendOrderArg according to the direction type, passes the list through a
        /// risk-rate check, then sends each argument in turn. Any direction type other than the
        /// three handled here leaves the list empty, so the risk check and the send loop run with
        /// no orders.
        /// </summary>
        public async Task ExecuteBuyOrSell(MouseOrderDirectionType mouseOrderDirectionType, OrderSide orderSide, int volumn, Code_F code,
            BrokerAccount brokerAccount, double price, OrderCommand orderCommand = OrderCommand.Common, HedgeFlag hedgeFlag = HedgeFlag.Speculation)
        {
            // The contract's variety must be a key in QuerySupport.VarietyInfos. If it is not, an
            // error tip is shown and nothing is sent.
            if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out VarietyInfo varietyInfo))
            {
                MessageTip.SetError("下单无效", "请输入支持的品种！", brokerAccount);
                return;
            }

            // With no trader for the account, the method returns without sending anything and
            // without a tip.
            var trader = TradeCallerManager.Get(brokerAccount);
            if (trader == null)
            {
                return;
            }

            List<SendOrderArg> orderArgs = new List<SendOrderArg>();

            if (mouseOrderDirectionType == MouseOrderDirectionType.OpenPosition)
            {
                if (orderSide == OrderSide.Buy)
                {
                    // If the user declines the confirmation, orderArgs stays the empty list
                    // created above. No order goes out, but the risk check still runs on the empty
                    // list.
                    if (MessageShow.QuesionAction("委托", new List<string>() { code.InstrumentId, price.ToString(), "买" , "自动开平" },
                        null, TradeType.Common, _window))
                    {
                        // Open and close orders are split against the brokerAccount argument.
                        orderArgs = await TwoKeyTradeManager.GetTwoKeySendOrderAgrs(brokerAccount, code, volumn, price, TradeButtonType.Buy);
                    }
                }
                else
                {
                    if (MessageShow.QuesionAction("委托", new List<string>() { code.InstrumentId, price.ToString(), "卖", "自动开平" },
                        null, TradeType.Common, _window))
                    {
                        orderArgs = await TwoKeyTradeManager.GetTwoKeySendOrderAgrs(brokerAccount, code, volumn, price, TradeButtonType.Sell);
                    }
                }
                // Only a null result from the split stops here. An empty list falls through to the
                // risk check.
                if (orderArgs == null)
                {
                    return;
                }
            }
            else if (mouseOrderDirectionType == MouseOrderDirectionType.OpenLongPosition)
            {
                // Builds a single limit order that opens on the given side. Its HedgeFlag and
                // OrderCommand are assigned again from the same parameters in the send loop.
                SendOrderArg sendOrderArg = new SendOrderArg()
                {
                    Exchange = code.Exchange,
                    Symbol = code.InstrumentId,
                    Price = price,
                    OrderType = OrderType.LimitOrder,
                    HedgeFlag = hedgeFlag,
                    OrderCommand = orderCommand,
                    Offset = Offset.Open,
                    Quantity = volumn,
                    OrderSide = orderSide,
                };
                orderArgs.Add(sendOrderArg);
            }
            else if (mouseOrderDirectionType == MouseOrderDirectionType.ClosePosition)
            {
                // A buy closes short holdings and a sell closes long holdings, so the side passed
                // is the opposite of orderSide. For example, orderSide Buy with volumn 3 asks
                // TradeHelper for close arguments against the Short position.
                orderArgs = TradeHelper.GetCloseOrderArgs(orderSide == OrderSide.Buy ? PosSide.Short : PosSide.Long, code, brokerAccount, volumn, price);
                if (orderArgs == null || orderArgs.Count == 0)
                {
                    if (MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowTips)
                    {
                        MessageTip.SetError("平仓无效", orderSide == OrderSide.Buy ? "当前合约没有可用空仓持仓" : "当前合约没有可用多仓持仓", brokerAccount);
                    }
                    return;
                }
            }
            // The risk-rate check receives the application's main window as its owner, not
            // _window. If the check returns false, no order is sent.
            var window = Window.GetWindow(Application.Current.MainWindow);
            if (!await TradeHelper.CheckRiskRate(orderArgs, brokerAccount, window))
            {
                return;
            }

            // The hedge flag and order command from the parameters are applied to every argument,
            // including those built by the helpers.
            foreach (var orderArg in orderArgs)
            {
                orderArg.HedgeFlag = hedgeFlag;
                orderArg.OrderCommand = orderCommand;
                ResultInfo resultInfo;
                // OpenPosition orders go straight to the trader, and every other direction goes
                // through StopLossOpenOperate.SendOrderAutoStop. An error result shows its own tip
                // and does not stop the remaining orders.
                if (mouseOrderDirectionType == MouseOrderDirectionType.OpenPosition)
                {
                    resultInfo = await trader.SendOrder(orderArg);
                }
                else
                {
                    resultInfo = await StopLossOpenOperate.SendOrderAutoStop(brokerAccount, orderArg);
                }

                if (resultInfo.IsError)
                {
                    MessageTip.SetError("交易无效", resultInfo.ErrorMsg, brokerAccount);
                }
            }
        }

        /// <summary>
        /// Closes the contract's positions: every side when isAll is true, otherwise only posSide.
        /// Find returns the first match, so at most one short record and one long record are
        /// closed. Each is closed with the argument 1 and the price type configured under
        /// RatioPingCang, and the short side is awaited first.
        /// </summary>
        public async Task ExecuteClosePosition(Code_F code, BrokerAccount brokerAccount, bool isAll, PosSide posSide = PosSide.Short)
        {
            var positionInfos = DataCenterManger.PositionCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId && (isAll || o.PosSide == posSide));
            var priceType = SettingHelpers.GetPriceOrderType(ConfigureKeys.RatioPingCang);
            if (positionInfos == null || positionInfos.Count == 0)
            {
                if (MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowTips)
                {
                    MessageTip.SetError("平仓无效", "当前合约没有持仓", brokerAccount);
                }
                return;
            }

            if (positionInfos != null && positionInfos.Count > 0)
            {
                var short_Net = positionInfos.Find(o => o.PosSide == PosSide.Short);
                if (short_Net != null)
                {
                    await PositionOperation.ClosePositionAsync(short_Net, 1, priceType);
                }
                var long_Net = positionInfos.Find(o => o.PosSide == PosSide.Long);
                if (long_Net != null)
                {
                    await PositionOperation.ClosePositionAsync(long_Net, 1, priceType);
                }
            }
        }

        public async Task ExecuteBackhand(Code_F code, BrokerAccount brokerAccount)
        {
            // Collects every position record of the contract on this account. If there are none,
            // an optional tip is shown and nothing is sent.
            var positions = DataCenterManger.PositionCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId);
            if (positions == null || positions.Count == 0)
            {
                if (MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowTips)
                {
                    MessageTip.SetError("反手无效", "当前合约没有持仓", brokerAccount);
                }
                return;
            }
            await FastTradePublicMethod.BackHand(code, brokerAccount, positions, "旋风下单", _window).ConfigureAwait(false);
        }

        /// <summary>
        /// Hands the contract's position records to FastTradePublicMethod.ExecuteKeyLock, using the
        /// same empty-check and tip rule as ExecuteBackhand.
        /// </summary>
        public async Task ExecuteOneKeyLock(Code_F code, BrokerAccount brokerAccount)
        {
            var positions = DataCenterManger.PositionCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId);
            if (positions == null || positions.Count == 0)
            {
                if (MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowTips)
                {
                    MessageTip.SetError("锁仓无效", "当前合约没有持仓", brokerAccount);
                }
                return;
            }
            await FastTradePublicMethod.ExecuteKeyLock(code, brokerAccount, positions, "旋风下单", _window).ConfigureAwait(false);
        }

        /// <summary>
        /// Flattening is left wholly to the shared helper. The price defaults to NaN and is passed
        /// on unchanged.
        /// </summary>
        public async Task ExecuteFlatNetPosition(Code_F code, BrokerAccount brokerAccount,double price=double.NaN)
        {
            await FastTradePublicMethod.ExecuteFlatNetPosition(code, brokerAccount, "旋风下单", _window, price).ConfigureAwait(false);
        }

        /// <summary>
        /// Cancels only those open orders of the contract whose price equals price, compared
        /// exactly as doubles. Every cancel request is started before any is awaited, so they
        /// overlap, and each error result shows its own tip.
        /// </summary>
        public async Task ExecuteCancelOrders(Code_F code, BrokerAccount brokerAccount, double price)
        {
            var tradeCaller = TradeCallerManager.Get(brokerAccount);
            if (tradeCaller == null)
            {
                return;
            }

            List<Task<ResultInfo>> tasks = new List<Task<ResultInfo>>();
            // With no matching order, the optional tip reports that nothing can be cancelled.
            var orders = DataCenterManger.OrderCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId && o.IsOpen() && o.Price == price);
            if (orders != null && orders.Count > 0)
            {
                foreach (var order in orders)
                {
                    var cancelOrderArg = new CancelOrderArg() { OrderID = order.OrderID, Exchange = order.Exchange, Symbol = order.Symbol };
                    var task = tradeCaller?.CancelOrder(cancelOrderArg);
                    tasks.Add(task);
                }
                foreach (var task in tasks)
                {
                    var result = await task;
                    if (result.IsError)
                    {
                        MessageTip.SetError("撤单无效", result.ErrorMsg, brokerAccount);
                    }
                }
            }
            else if(MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowTips)
            {
                MessageTip.SetError("撤单无效", "当前合约可撤委托数量为0", brokerAccount);
            }
        }

        /// <summary>
        /// Moves each open order of the contract that rests at oriPrice to price through
        /// OrderOperation.OrderFollow, one order at a time. The first non-zero ErrorNo shows a tip
        /// and stops the loop, so later orders keep the old price.
        /// </summary>
        public async Task ExecuteOrderFollowHandle(Code_F code, BrokerAccount brokerAccount, double oriPrice, double price = double.NaN)
        {
            var orders = DataCenterManger.OrderCenter.Get(brokerAccount)?.FindAll(o => o.Symbol == code.InstrumentId && o.IsOpen() && o.Price == oriPrice);
            if (orders != null && orders.Count > 0)
            {
                foreach (var order in orders)
                {
                    var result = await OrderOperation.OrderFollow(order, OrderType.LimitOrder, "旋风下单", price).ConfigureAwait(false);
                    if (result.ErrorNo != 0)
                    {
                        // For ErrorNo 100, the account's open orders are also requested again
                        // before the tip is shown.
                        if (result.ErrorNo == 100)
                        {
                            DataCenterManger.OrderCenter.Request(order.BrokerAccount, "QryOpenOrderWidget ErrorNo=100", false);
                        }
                        MessageTip.SetError("改价无效", result.ErrorMsg, brokerAccount);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the contract's orders through the shared helper. Unlike ExecuteCancelOrders,
        /// this call takes no price filter.
        /// </summary>
        public async Task ExecuteCancelAllOrders(Code_F code, BrokerAccount brokerAccount)
        {
            await FastTradePublicMethod.ExecuteCancelAllOrders(code, brokerAccount, "旋风下单", _window).ConfigureAwait(false);
        }
    }
}
