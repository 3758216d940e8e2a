/*
 * Turns context-menu and button actions on working orders into cancel, follow and price-change
 * requests. Both OpenOrderHandle overloads can replace the cached order list, then dispatch to one
 * handler per action. The button overload first asks for confirmation. Follow actions go through
 * OrderFollowHandle, which passes the cached list to OrderOperation.OrderFollow and shows any
 * error. CancelHandle uses the same list to find sibling child orders, so callers should pass the
 * current list before acting on child orders.
 */
using System.Threading.Tasks;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;
using Privotec.CompositeControl;
using Privotec.UI.Controls;
using System.Collections.Generic;
using System.Windows;
using Jalsavan.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 委托查询表格操作逻辑
    /// </summary>
    public class QryOpenOrderOperate
    {
        /// <summary>
        /// Dialog built by ModifyPriceOrder; each call replaces it, so only the latest dialog is
        /// kept.
        /// </summary>
        private TradeWindow windowPriceSet;
        /// <summary>
        /// Price editor shown inside windowPriceSet; ModifyPriceOrder reads SettedPrice from it
        /// after the dialog closes.
        /// </summary>
        private TwoBtnPriceSetWidget windowClosePrice;

        /// <summary>
        /// Menu entry point with no confirmation step; an action value without a case returns
        /// without doing anything.
        /// </summary>
        public async Task OpenOrderHandle(OrderInfo order, OpenOrderRightType rightType, List<OrderInfo> orderInfos = null)
        {
            // A null list keeps the previous cache, so later follow and cancel calls still see the
            // earlier orders.
            if (orderInfos != null)
            {
                _orderInfos = orderInfos;
            }
            switch (rightType)
            {
                case OpenOrderRightType.CancelOrder:
                    await this.CancelHandle(order).ConfigureAwait(false);
                    break;
                case OpenOrderRightType.CptFollow:
                    await this.CtpFollowHandle(order).ConfigureAwait(false);
                    break;
                case OpenOrderRightType.LineFollow:
                    await this.LineFollowHandle(order).ConfigureAwait(false);
                    break;
                case OpenOrderRightType.MarketFollow:
                    await this.MarketFollowHandle(order).ConfigureAwait(false);
                    break;
                case OpenOrderRightType.ModifyPrice:
                    await this.ModifyPriceOrder(order).ConfigureAwait(false);
                    break;
                case OpenOrderRightType.KeepFollow:
                    await this.KeepFollowHandle(order).ConfigureAwait(false);
                    break;
                case OpenOrderRightType.SuperFollow:
                    await this.SuperFollowHandle(order).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Button entry point: bType is cast to OpenOrderBtnType, and nothing runs until the user
        /// confirms.
        /// </summary>
        public async Task OpenOrderHandle(OrderInfo order, int bType, Window ownerWindow=null, List<OrderInfo> orderInfos = null)
        {
            OpenOrderBtnType btnType = (OpenOrderBtnType)bType;
            // Confirmation lines show the remaining quantity, e.g. Quantity 5 with Filled 2 gives
            // "3手".
            List<string> quesInfo = new List<string>()
            {
                order.Symbol,
                "初始价格",
                order.Price.ToString(),
                (order.Quantity-order.Filled).ToString()+"手"
            };
            switch (btnType)
            {
                case OpenOrderBtnType.CancelOrder:
                    break;
                case OpenOrderBtnType.CancelAll:
                    break;
                // Every type other than the two cancel types also lists the account's auto
                // stop-loss/profit tips.
                default:
                    List<string> temps = StopLossOpenOperate.GetAutoStopTip(order.BrokerAccount,order);
                    quesInfo.AddRange(temps);
                    break;
            }
            // Declining returns before the cache update, so a rejected dialog leaves _orderInfos
            // unchanged.
            if(!MessageShow.QuesionAction(btnType.GetEnumDescription(),quesInfo,ownerWindow:ownerWindow))
            {
                return;
            }
            if (orderInfos != null)
            {
                _orderInfos = orderInfos;
            }
            // Only these five button types lead to an action; any other value, CancelAll included,
            // returns after the dialog with nothing sent.
            switch (btnType)
            {
                case OpenOrderBtnType.CancelOrder:
                    await this.CancelHandle(order).ConfigureAwait(false);
                    break;
                case OpenOrderBtnType.CptFollow:
                    await this.CtpFollowHandle(order).ConfigureAwait(false);
                    break;
                case OpenOrderBtnType.LineFollow:
                    await this.LineFollowHandle(order).ConfigureAwait(false);
                    break;
                case OpenOrderBtnType.KeepFollow:
                    await this.KeepFollowHandle(order).ConfigureAwait(false);
                    break;
                case OpenOrderBtnType.MarketFollow:
                    await this.MarketFollowHandle(order).ConfigureAwait(false);
                    break;
            }
        }

        public async Task CancelHandle(OrderInfo order)
        {
            CancelOrderArg arg = new CancelOrderArg
            {
                OrderID = order.OrderID,
                Exchange = order.Exchange,
                Symbol = order.Symbol,
            };
            // A child of a parent order with no account ID is not cancelled on its own: every
            // cached order sharing its ParentOrderID and having an account ID is cancelled instead.
            // Those calls are awaited in turn, and their failures surface through MessageTip.
            if (!string.IsNullOrEmpty(order.ParentOrderID) && string.IsNullOrEmpty(order.BrokerAccount.AccountID))
            {
                var childOrderInfos = _orderInfos.FindAll(x => x.ParentOrderID == order.ParentOrderID && !string.IsNullOrEmpty(x.BrokerAccount?.AccountID));
                foreach (var child in childOrderInfos)
                {
                    await this.CancelHandle(child).ConfigureAwait(false);
                }
                return;
            }
            // A missing caller means the account is logged out or never logged in, so the error is
            // shown against that account.
            var tradeCaller = TradeCallerManager.Get(order.BrokerAccount);
            if (tradeCaller == null)
            {
                MessageTip.SetError("撤单失败", "账号已退出或未登录", order.BrokerAccount);
                return;
            }
            // Any error text from the broker appears in the account's tip area; a successful
            // cancel shows nothing.
            var result = await tradeCaller.CancelOrder(arg);
            if (result.IsError)
            {
                MessageTip.SetError("撤单失败", result.ErrorMsg, order.BrokerAccount);
            }
        }

        /// <summary>
        /// Cancels the given orders in one batch; a null list returns silently, while an empty list
        /// shows a "nothing to cancel" tip.
        /// </summary>
        public async Task CanceAlllHandle(List<OrderInfo> orderInfos)
        {
            if (orderInfos == null)
            {
                return;
            }
            // The working list is a new copy, so the caller's list is never changed here.
            List<OrderInfo> canCancelOrders = new List<OrderInfo>();
            // 获取可撤单列表
            canCancelOrders.AddRange(orderInfos);

            if (canCancelOrders.Count == 0)
            {
                MessageShow.ShowTip("暂无可撤的挂单");
                return;
            }
            // Any nonzero ErrorNo is shown to the user as its message.
            var result = await OrderOperation.CancelAll(canCancelOrders);
            if (result.ErrorNo != 0)
            {
                MessageShow.ShowTip(result.ErrorMsg);
            }
        }

        /// <summary>
        /// Follows at the opponent price; the default NaN price means no explicit price is given.
        /// </summary>
        public async Task CtpFollowHandle(OrderInfo order)
        {
            await OrderFollowHandle(order, OrderType.Opponent, "对价跟").ConfigureAwait(false);
        }

        public async Task LineFollowHandle(OrderInfo order)
        {
            await OrderFollowHandle(order, OrderType.Queue, "排队跟").ConfigureAwait(false);
        }

        public async Task MarketFollowHandle(OrderInfo order)
        {
            await OrderFollowHandle(order, OrderType.Market, "市价跟").ConfigureAwait(false);
        }

        /// <summary>
        /// Shared path for every follow action; price stays NaN unless a limit price is supplied.
        /// </summary>
        public async Task OrderFollowHandle(OrderInfo order, OrderType orderType, string orderDesc, double price = double.NaN)
        {
            // The cached list is passed along so the operation can see related orders.
            var result = await OrderOperation.OrderFollow(order, orderType, orderDesc, price, _orderInfos);
            if (result.ErrorNo != 0)
            {
                MessageShow.ShowTip(result.ErrorMsg);
            }
            // ErrorNo 100 also shows its message and, in addition, re-requests this account's
            // orders from the order center.
            if (result.ErrorNo == 100)
            {
                DataCenterManger.OrderCenter.Request(order.BrokerAccount, "QryOpenOrderWidget ErrorNo=100");
            }
        }

        /// <summary>
        /// Looks up an over-price for the symbol and order side; if the lookup fails, its error is
        /// shown and no order is sent.
        /// </summary>
        public async Task SuperFollowHandle(OrderInfo order)
        {
            var result = TradeHelper.TryGetOverPrice(new Code_F(order.Symbol), order.OrderSide, out double price);
            if (result.IsError)
            {
                MessageShow.ShowTip(result.ErrorMsg);
                return;
            }

            // The found price is sent as a limit order through the common follow path.
            await OrderFollowHandle(order, OrderType.Limit, "超价跟", price).ConfigureAwait(false);
        }

        /// <summary>
        /// Continuous following is refused for orders in StatusNil, Active or Cancelled status.
        /// </summary>
        public async Task KeepFollowHandle(OrderInfo order)
        {
            if (order.Status == OrderStatus.StatusNil
                || order.Status == OrderStatus.Active
                || order.Status == OrderStatus.Cancelled)
            {
                MessageShow.ShowTip("当前委托状态不支持连续追");
                return;
            }
            // The setting defaults to "true", which never equals "市价", so without a saved value
            // the KeepFollow path runs.
            if (SettingManager.Instance.GetValue(ConfigureKeys.FollowingPrice, "true", true) == "市价")
            {
                await OrderFollowHandle(order, OrderType.Market, "市价跟").ConfigureAwait(false);
            }
            else
            {
                var resultInfo = await OrderOperation.KeepFollow(order);
                // The message is shown whether KeepFollow succeeds or fails.
                MessageShow.ShowTip(resultInfo.ErrorMsg);
            }
        }

        public async Task ModifyPriceOrder(OrderInfo order)
        {
            QuoteInfo info = null;
            // A quote is needed to get the price limits that bound the editor; without one,
            // nothing is shown.
            if (!QuoteManager.Instance.GetQuoteInfo(order.Symbol, out info))
            {
                MessageShow.ShowTip("获取行情失败：" + order.Symbol);
                return;
            }
            // The summary uses the full Quantity, not the unfilled part.
            var content = $"{order.Symbol} {order.OrderSide.GetEnumDescription()} {order.Offset.GetEnumDescription()} {order.Quantity}手";
            // Auto-stop tips here come from the main caller's account, not from
            // order.BrokerAccount.
            List<string> quesInfo = StopLossOpenOperate.GetAutoStopTip(TradeCallerManager.Main.BrokerAccount,order);
            // The editor starts at the order's price and is bounded by the lower and upper limit
            // prices.
            windowClosePrice = new TwoBtnPriceSetWidget(content, order.Price, info.LowerLimitPx, info.UpperLimitPx, order.Symbol, quesInfo);
            // Fixed width 304, with height sized to content but never below 194.
            windowPriceSet = new TradeWindow(false)
            {
                Width = 304,
                MinHeight = 194,
                Content = windowClosePrice,
                SizeToContent = SizeToContent.Height
            };
            windowPriceSet.ResizeMode = ResizeMode.NoResize;
            // Sets the title to "操作确认" and hides the maximize and minimize buttons once the window
            // loads.
            windowPriceSet.Loaded += WindowActionLoaded;
            windowPriceSet.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ShowDialog blocks until the window closes; only a true result leads on to placing
            // the order.
            bool? result = windowPriceSet.ShowDialog();
            if (result != true)
            {
                return;
            }
            // Re-sends the order as a limit order at the price the user chose.
            await this.OrderFollowHandle(order, OrderType.Limit, "限价", windowClosePrice.SettedPrice).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the title to "提示" and hides the maximize and minimize buttons when a caption bar
        /// exists, then unsubscribes itself so it runs only once per window.
        /// </summary>
        private void WindowTipLoaded(object obj, System.EventArgs e)
        {
            var win = obj as TradeWindow;
            if (win.CaptionBar != null)
            {
                win.SetTitleContent("提示");
                win.Title = "提示";
                win.MaximizeButton.Visibility = Visibility.Collapsed;
                win.MinimizeButton.Visibility = Visibility.Collapsed; ;
            }
            win.Loaded -= WindowTipLoaded;
        }

        private void WindowActionLoaded(object obj, System.EventArgs e)
        {
            var win = obj as TradeWindow;
            if (win.CaptionBar != null)
            {
                win.SetTitleContent("操作确认");
                win.Title = "操作确认";
                win.MaximizeButton.Visibility = Visibility.Collapsed;
                win.MinimizeButton.Visibility = Visibility.Collapsed; ;
            }
            win.Loaded -= WindowActionLoaded;
        }

        /// <summary>
        /// Clears the window's content when it has a caption bar.
        /// </summary>
        private void WindowTipClosed(object obj, System.EventArgs e)
        {
            var win = obj as TradeWindow;
            if (win.CaptionBar != null)
            {
                win.Content = null;
            }
            win.Loaded -= WindowTipClosed;
        }

        /// <summary>
        /// Starts empty so FindAll in CancelHandle works before any list is given; later
        /// assignments store the caller's list itself, not a copy.
        /// </summary>
        private List<OrderInfo> _orderInfos = new List<OrderInfo>();
    }
}
