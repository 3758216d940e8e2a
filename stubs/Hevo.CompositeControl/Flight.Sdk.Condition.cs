// Stand-in for the absent host platform: the host's condition-order and stop-order service
// (Flight.Sdk.Condition), a server in the real client. The stand-in keeps each account's
// conditional orders and stop orders in memory once the account's condition service is
// initialised, applies the module's create, modify, start, pause, cancel and delete requests to
// them, answers queries by status, and reports every change through the change events. On each
// quote put in (QuoteManager.PutQuote) it evaluates the running orders of that contract against
// the last price: a price condition (价格条件 or a chart line's 手动 condition such as ">=3500"),
// and a stop order on the losing side (止损, 保本, 跟踪止损, 开仓止损: a sell stop at or below its
// trigger, a buy stop at or above it) or the winning side (止盈, 平仓止盈, 止盈止损: the reverse).
// A trailing stop first moves its trigger after the best price. A triggered order sends its order
// through the account's TradeCaller at the price its type takes from the quote (a limit at its
// own price) and becomes 已触发, with the counter's refusal, if any, as its error number and
// message; a reversing condition opens once its close has filled. Time conditions, price
// and time conditions and the other stop kinds are not evaluated: they stay waiting. An opening
// order sent with stop orders goes to the account's counter, and its stop orders run once it
// fills; so do the stop orders of a triggered condition.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Flight.Base;
using Flight.Sdk.CapturePackage;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.Core;
using Ths.Sdk.NewProtocol;

namespace Flight.Sdk.Condition
{
    /// <summary>Status of a conditional or stop order; the query tabs pass the first status of their group.</summary>
    public enum ConditionStatus
    {
        [Description("运行中")] Init = 0,
        [Description("已暂停")] Paused = 1,
        [Description("待确认")] WaitTouch = 2,
        [Description("已触发")] Executed = 3,
        [Description("触发失败")] CONDITION_NOTIFY_FAIL = 4,
        [Description("已修改")] LocalModified = 5,
        [Description("撤销中")] Canceling = 6,
        [Description("已撤销")] Canceled = 7,
        [Description("已删除")] Deleted = 8,
        [Description("已过期")] CONDITION_EXPIRED = 9,
        [Description("资金不足")] CONDITION_FIND_CASH_FAILED = 10,
        Valid = Init, CONDITION_INIT = Init, CONDITION_WAIT_PROCESS = Init,
        Triggered = Executed, CONDITION_TRIGGERED = Executed, CONDITION_NOTIFY_SUCCESS = Executed,
        LocalCanceling = Canceling, CONDITION_CANCELING = Canceling,
        Cancelled = Canceled, CONDITION_CANCELED = Canceled, CONDITION_CANCEL = Canceled,
        CONDITION_DEL = Deleted,
    }

    public enum StopType
    {
        [Description("止损")] StopLoss = 0,
        [Description("止盈")] StopProfit = 1,
        [Description("止盈止损")] ProfitLoss = 2,
        [Description("保本")] Guarantee = 3,
        [Description("跟踪止损")] Track = 4,
        [Description("开仓止损")] OpenLoss = 5,
        [Description("平仓止盈")] CloseProfit = 6,
        [Description("动态权益")] DynamicBalance = 7,
        [Description("风险止盈")] ProfitRisk = 8,
        Stop = StopLoss, Loss = StopLoss, StopLossStop = StopLoss,
        TakeProfit = StopProfit, Stop_Profit = StopProfit, TakeProftStop = StopProfit, Win = StopProfit,
        BreakEven = Guarantee,
    }

    /// <summary>How a stop order's trigger price is given.</summary>
    public enum TriggerPriceType
    {
        ByPrice, PriceDifference, DynamicTrack, PointType, ConditionType,
    }

    /// <summary>
    /// A conditional order's kind. The zero value is the manual kind, the one a chart line leaves
    /// unset; TriggerType and OptionType are other names of the price and price-and-time kinds.
    /// </summary>
    public enum ConditionType
    {
        [Description("手动")] Manual,
        [Description("价格条件")] PriceCondition,
        [Description("时间条件")] DelayType,
        [Description("价格+时间")] PriceAndTimeAddCondition,
        TriggerType = PriceCondition, OptionType = PriceAndTimeAddCondition,
    }

    /// <summary>Kinds of condition-order entry a counter offers.</summary>
    public enum ConditionEntry
    {
        BaseLimitStopOrder, SpreadStopOrder, OliveLosscut, OliveTakeProfit,
    }

    public enum CondiRequestType
    {
        Http, OESSocket,
    }

    public class SymbolInfo
    {
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
    }

    public class ConditionServerInfo
    {
        public List<string> AddressList { get; set; } = new List<string>();
    }

    public class StopOrderInfo
    {
        public BrokerAccount BrokerAccount { get; set; }
        public string StopID { get; set; }
        public string ParentOrderID { get; set; }
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
        public StopType StopType { get; set; }
        public OrderSide OrderSide { get; set; }
        public Offset Offset { get; set; }
        public OrderType OrderType { get; set; }
        public int Volume { get; set; }
        public double TriggerPx { get; set; }
        public TriggerPriceType StopTriggerPriceType { get; set; }
        public double PriceDifference { get; set; }
        public double DynamicTrackUnit { get; set; }
        public Hevo.Cbas.LimitStopBasePrice StopBasePrice { get; set; }
        public int ValidDays { get; set; }
        public ConditionStatus StopOrderStatus { get; set; }
        public DateTime ModifyTime { get; set; }
        public string TriggerTime { get; set; }
        public string ExpireDate { get; set; }
        /// <summary>The error number of the order sent on trigger: 0 when the counter took it.</summary>
        public int OrderNo { get; set; }
        public string ErrorMsg { get; set; }

        public StopOrderInfo DeepCopy() => (StopOrderInfo)MemberwiseClone();

        public T DeepCopy<T>() where T : StopOrderInfo => (T)MemberwiseClone();
    }

    public class CondiOrderInfo
    {
        public BrokerAccount BrokerAccount { get; set; }
        public string ConditionID { get; set; }
        public string ParentOrderID { get; set; }
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
        public ConditionType ConditionType { get; set; }
        /// <summary>The condition as the order window wrote it.</summary>
        public string Condition { get; set; }
        /// <summary>The second condition of a price-and-time order.</summary>
        public string ConditionAdded { get; set; }
        public OrderSide OrderSide { get; set; }
        public Offset Offset { get; set; }
        public OrderType OrderType { get; set; }
        public double OrderPrice { get; set; }
        public int Volume { get; set; }
        public bool IsReverse { get; set; }
        public double PriceLimitUnit { get; set; }
        public int ValidDays { get; set; }
        public ConditionStatus CondiOrderStatus { get; set; }
        public List<StopOrderInfo> StopOrders { get; set; }
        public bool HasStopOrder => StopOrders != null && StopOrders.Count > 0;
        public DateTime ModifyTime { get; set; }
        public string TriggerTime { get; set; }
        public string ExpireDate { get; set; }
        public int OrderNo { get; set; }
        public string ErrorMsg { get; set; }

        public CondiOrderInfo DeepCopy()
        {
            var copy = (CondiOrderInfo)MemberwiseClone();
            copy.StopOrders = StopOrders?.Select(s => s.DeepCopy()).ToList();
            return copy;
        }
    }

    /// <summary>An order and the stop orders attached to it.</summary>
    public class CondiRelativeOrderInfo
    {
        public string OrderSysID { get; set; }
        public List<StopOrderInfo> StopOrderList { get; set; } = new List<StopOrderInfo>();
    }

    /// <summary>Whether the signed-in user is one of the maker's own users; no one is here.</summary>
    public static class InnerUser
    {
        public static bool IsInner() => false;
    }

    public static class ConditionHelper
    {
        /// <summary>The condition-order entries each account's counter offers.</summary>
        public static ConcurrentDictionary<BrokerAccount, List<ConditionEntry>> CondiOrderEntryList { get; } = new ConcurrentDictionary<BrokerAccount, List<ConditionEntry>>();
    }

    /// <summary>A key press reported with a usage statistic.</summary>
    public class CbasKeyInput
    {
        public static CbasKeyInput NoneKey => new CbasKeyInput();
        public int Key_value { get; set; }
        public bool Shift_press { get; set; }
    }

    public enum CbasBurying
    {
        None, Default,
    }

    public static class ChartHelpers
    {
        public static FormattedText GetFormattedText(string text, Brush brush, double size)
            => new FormattedText(text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Microsoft YaHei"), size, brush, 1.0);
    }

    public class ConfirmButton : Button { }

    public class CancelButton : Button { }

    /// <summary>The connection to the condition service: which accounts it serves.</summary>
    public static class CondiRequest
    {
        private static readonly List<BrokerAccount> InitedList = new List<BrokerAccount>();

        public static CondiRequestType CondiRequestType { get; private set; } = CondiRequestType.Http;

        /// <summary>Accounts whose condition service is initialised.</summary>
        public static List<BrokerAccount> InitedAccounts { get { lock (InitedList) return InitedList.ToList(); } }

        /// <summary>An account's condition service finished initialising, successfully or not.</summary>
        public static event Action<BrokerAccount, bool> Inited;

        public static event Action<RequestArg> Requested;

        public static event Action<ResponseArg> Responsed;

        /// <summary>Registers the account with the service; returns an error text, empty on success.</summary>
        public static Task<string> Init(CondiLoginReq loginInfo, List<string> addressList, bool isSDK, BrokerAccount account)
        {
            int id = TradeCaller.NextRequestID();
            Requested?.Invoke(new RequestArg { ID = id, BrokerAccount = account?.AccountID, Type = BusinessType.CondiLogin, Args = new List<object> { loginInfo?.client_id } });
            string error = account == null ? "账户为空"
                : string.IsNullOrWhiteSpace(loginInfo?.client_id) ? "资金账号为空" : string.Empty;
            if (string.IsNullOrEmpty(error))
            {
                lock (InitedList) if (!InitedList.Contains(account)) InitedList.Add(account);
                CondiRequestType = isSDK ? CondiRequestType.Http : CondiRequestType.OESSocket;
            }
            Responsed?.Invoke(new ResponseArg { ID = id, Result = new ResultInfo(string.IsNullOrEmpty(error) ? 0 : -1, error) });
            Inited?.Invoke(account, string.IsNullOrEmpty(error));
            return Task.FromResult(error);
        }

        internal static bool IsInited(BrokerAccount account) { lock (InitedList) return account != null && InitedList.Contains(account); }

        /// <summary>Errors a batch operation may pass over: the order already being in the requested state.</summary>
        public static bool CanSkipError(int errorNo) => errorNo == ConditionStore.AlreadyInState;
    }

    /// <summary>The service's order book: conditional and stop orders by account.</summary>
    internal static class ConditionStore
    {
        internal const int AlreadyInState = 1001;
        internal static readonly object Sync = new object();
        private static int _seq;

        internal static string NextID(string prefix) => prefix + System.Threading.Interlocked.Increment(ref _seq).ToString(CultureInfo.InvariantCulture);

        /// <summary>The statuses a query tab covers; the tab passes the first status of its group.</summary>
        internal static bool InGroup(ConditionStatus status, ConditionStatus tab)
        {
            switch (tab)
            {
                case ConditionStatus.Init:
                case ConditionStatus.Paused:
                case ConditionStatus.WaitTouch:
                    return status == ConditionStatus.Init || status == ConditionStatus.Paused || status == ConditionStatus.WaitTouch;
                case ConditionStatus.Executed:
                case ConditionStatus.CONDITION_NOTIFY_FAIL:
                case ConditionStatus.LocalModified:
                    return status == ConditionStatus.Executed || status == ConditionStatus.CONDITION_NOTIFY_FAIL || status == ConditionStatus.LocalModified;
                default:
                    return status == ConditionStatus.Canceling || status == ConditionStatus.Canceled
                        || status == ConditionStatus.CONDITION_EXPIRED || status == ConditionStatus.CONDITION_FIND_CASH_FAILED;
            }
        }

        /// <summary>Orders of a finished group are listed only while younger than the given days; 0 lists them all.</summary>
        internal static bool InWindow(DateTime modified, int days) => days <= 0 || modified >= DateTime.Now.AddDays(-days);

        internal static ResultInfo NotInited() => new ResultInfo(-1, "条件单服务未初始化");

        /// <summary>A quote put in: the running orders of the contract are evaluated against its last price.</summary>
        internal static void OnQuote(string symbol, double lastPrice)
        {
            if (double.IsNaN(lastPrice)) return;
            CondiOrderOp.OnQuote(symbol, lastPrice);
            StopOrderOp.OnQuote(symbol, lastPrice);
        }

        /// <summary>Whether the price meets a price condition, "&gt;=3500" or "&lt;=3500" as the module writes them.</summary>
        internal static bool Reached(string condition, double price)
        {
            string text = (condition ?? string.Empty).Replace(" ", "");
            if (text.Length < 2 || !double.TryParse(text.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out double target)) return false;
            return text.StartsWith(">=", StringComparison.Ordinal) ? price >= target
                : text.StartsWith("<=", StringComparison.Ordinal) && price <= target;
        }

        /// <summary>Sends the order of a triggered condition or stop: a limit at its own price, other types at the price the quote gives.</summary>
        internal static Task<ResultInfo<string>> Send(BrokerAccount account, string symbol, Exchange_F exchange, OrderSide side, Offset offset, OrderType type, double limitPrice, int volume)
        {
            var trader = TradeCallerManager.Get(account);
            if (trader == null) return Task.FromResult(new ResultInfo<string>(-1, "交易账号未登录", null));
            double price = type == OrderType.Limit ? limitPrice
                : Flight.Quote.QuoteManager.Instance.GetOrderQuote(symbol, type, side, out double quoted) ? quoted : 0;
            return trader.SendOrder(new SendOrderArg { Symbol = symbol, Exchange = exchange, OrderSide = side, Offset = offset, OrderType = type, Price = price, Quantity = volume });
        }

        internal static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>Checks and applies a state change: start, pause, cancel or delete.</summary>
        internal static ResultInfo Change(ConditionStatus current, ConditionStatus target, Action<ConditionStatus> apply)
        {
            if (current == target) return new ResultInfo(AlreadyInState, "状态未改变");
            bool running = current == ConditionStatus.Init || current == ConditionStatus.Paused || current == ConditionStatus.WaitTouch;
            if (target != ConditionStatus.Deleted && !running)
            {
                return new ResultInfo(-1, "单子已结束，不能修改状态");
            }
            apply(target);
            return new ResultInfo(0, "操作成功");
        }
    }

    /// <summary>Conditional orders: an order sent when its condition is met.</summary>
    public static class CondiOrderOp
    {
        private static readonly Dictionary<BrokerAccount, List<CondiOrderInfo>> Orders = new Dictionary<BrokerAccount, List<CondiOrderInfo>>();
        private static readonly Dictionary<BrokerAccount, List<CondiRelativeOrderInfo>> Relative = new Dictionary<BrokerAccount, List<CondiRelativeOrderInfo>>();

        public static event Action<BrokerAccount, CondiOrderInfo> CondiOrderChanged;

        /// <summary>Stop orders were attached to a sent order.</summary>
        public static event Action<BrokerAccount, CondiRelativeOrderInfo> OrderRelativeConditionCreated;

        private static List<CondiOrderInfo> Of(BrokerAccount account)
        {
            if (!Orders.TryGetValue(account, out var list)) Orders[account] = list = new List<CondiOrderInfo>();
            return list;
        }

        private static void Raise(BrokerAccount account, CondiOrderInfo order) => CondiOrderChanged?.Invoke(account, order.DeepCopy());

        /// <summary>The running status of a new or restarted order: a chart line's manual condition waits for its touch.</summary>
        private static ConditionStatus Initial(CondiOrderInfo order) => order.ConditionType == ConditionType.Manual ? ConditionStatus.WaitTouch : ConditionStatus.Init;

        /// <summary>Triggers the running price conditions of the contract that the last price meets.</summary>
        internal static void OnQuote(string symbol, double lastPrice)
        {
            var due = new List<CondiOrderInfo>();
            lock (ConditionStore.Sync)
            {
                foreach (var order in Orders.Values.SelectMany(l => l))
                {
                    bool running = order.CondiOrderStatus == ConditionStatus.Init || order.CondiOrderStatus == ConditionStatus.WaitTouch;
                    bool priced = order.ConditionType == ConditionType.PriceCondition || order.ConditionType == ConditionType.Manual;
                    if (order.Symbol != symbol || !running || !priced || !ConditionStore.Reached(order.Condition, lastPrice)) continue;
                    // Taken at once, so that a quote arriving while its order is sent does not trigger it again.
                    order.CondiOrderStatus = ConditionStatus.Executed;
                    due.Add(order);
                }
            }
            foreach (var order in due) _ = Execute(order);
        }

        /// <summary>Reversing orders whose close waits for its fill, by the close's id at the counter.</summary>
        private static readonly Dictionary<string, CondiOrderInfo> Reversing = new Dictionary<string, CondiOrderInfo>();

        /// <summary>
        /// Sends a triggered order; a reversing one closes the lots on the other side and opens
        /// them on its own once the close fills. A refusal is reported as the module reads it: the
        /// order is triggered, with the counter's error number in OrderNo and its message.
        /// </summary>
        private static async Task Execute(CondiOrderInfo order)
        {
            var account = order.BrokerAccount;
            var sent = await ConditionStore.Send(account, order.Symbol, order.Exchange, order.OrderSide, order.IsReverse ? Offset.Close : order.Offset, order.OrderType, order.OrderPrice, order.Volume);
            lock (ConditionStore.Sync)
            {
                order.CondiOrderStatus = ConditionStatus.Executed;
                order.OrderNo = sent.ErrorNo;
                order.ErrorMsg = sent.IsError ? sent.ErrorMsg : null;
                order.TriggerTime = ConditionStore.Now();
                order.ModifyTime = DateTime.Now;
            }
            // The close's result is written first, so that a refused open, reported on the close's fill, stays.
            if (order.IsReverse && !sent.IsError) await OpenOnFill(account, sent.Data, order);
            if (!sent.IsError && order.HasStopOrder) await StopOrderOp.RunOnFill(account, sent.Data, order.StopOrders, order.Volume);
            Raise(account, order);
        }

        /// <summary>Keeps a reversing order's sent close until it fills.</summary>
        private static async Task OpenOnFill(BrokerAccount account, string closeID, CondiOrderInfo order)
        {
            var trader = TradeCallerManager.Get(account);
            trader.OnTransactionChanged -= OnCloseFilled;
            trader.OnTransactionChanged += OnCloseFilled;
            lock (ConditionStore.Sync) Reversing[closeID] = order;
            // The close may have filled while it was being sent, before its id was known.
            var fill = (await trader.GetTransactionInfo()).Data?.Find(t => t.OrderID == closeID);
            if (fill != null) OnCloseFilled(account, fill);
        }

        /// <summary>
        /// Opens the lots of a reversing order's filled close, on the order's own side; a refused
        /// open is reported on the order as a refused trigger is.
        /// </summary>
        private static async void OnCloseFilled(BrokerAccount account, TransactionInfo trade)
        {
            CondiOrderInfo order;
            lock (ConditionStore.Sync)
            {
                if (!Reversing.Remove(trade.OrderID, out order)) return;
            }
            var sent = await ConditionStore.Send(account, order.Symbol, order.Exchange, order.OrderSide, Offset.Open, order.OrderType, order.OrderPrice, trade.Volume);
            if (!sent.IsError) return;
            lock (ConditionStore.Sync)
            {
                order.OrderNo = sent.ErrorNo;
                order.ErrorMsg = sent.ErrorMsg;
                order.ModifyTime = DateTime.Now;
            }
            Raise(account, order);
        }

        private static ResultInfo Add(BrokerAccount account, CondiOrderInfo info, List<StopOrderInfo> stopOrders, CondiParentOrder parentOrder, bool reverse)
        {
            if (!CondiRequest.IsInited(account)) return ConditionStore.NotInited();
            if (info == null || string.IsNullOrWhiteSpace(info.Symbol)) return new ResultInfo(-1, "合约代码不能为空");
            if (info.Volume <= 0 && !reverse) return new ResultInfo(-1, "委托数量必须大于0");
            var order = info.DeepCopy();
            lock (ConditionStore.Sync)
            {
                order.BrokerAccount = account;
                order.ConditionID = ConditionStore.NextID("C");
                order.ParentOrderID = parentOrder?.ParentOrderID ?? order.ParentOrderID;
                order.IsReverse = order.IsReverse || reverse;
                order.CondiOrderStatus = Initial(order);
                order.ModifyTime = DateTime.Now;
                order.ExpireDate = order.ValidDays > 0 ? DateTime.Today.AddDays(order.ValidDays).ToString("yyyyMMdd") : string.Empty;
                if (stopOrders != null) order.StopOrders = stopOrders.Select(s => s.DeepCopy()).ToList();
                Of(account).Add(order);
                if (parentOrder != null) parentOrder.ChildOrderIDs[account.AccountID] = order.ConditionID;
            }
            info.ConditionID = order.ConditionID;
            Raise(account, order);
            return new ResultInfo(0, "条件单创建成功");
        }

        public static Task<ResultInfo> CreatePlus(BrokerAccount account, CondiOrderInfo info, List<StopOrderInfo> stopOrders, CondiParentOrder parentOrder)
            => Task.FromResult(Add(account, info, stopOrders, parentOrder, false));

        /// <summary>A conditional order that reverses the position when triggered.</summary>
        public static Task<ResultInfo> CreateReversingTrade(BrokerAccount account, CondiOrderInfo info)
            => Task.FromResult(Add(account, info, null, null, true));

        public static Task<ResultInfo> Modify(BrokerAccount account, CondiOrderInfo info) => ModifyPlus(account, info, info?.StopOrders);

        public static Task<ResultInfo> ModifyPlus(BrokerAccount account, CondiOrderInfo info, List<StopOrderInfo> stopOrders)
        {
            if (!CondiRequest.IsInited(account)) return Task.FromResult(ConditionStore.NotInited());
            CondiOrderInfo order;
            lock (ConditionStore.Sync)
            {
                int i = Of(account).FindIndex(o => o.ConditionID == info?.ConditionID);
                if (i < 0) return Task.FromResult(new ResultInfo(-1, "条件单不存在"));
                var old = Of(account)[i];
                if (!ConditionStore.InGroup(old.CondiOrderStatus, ConditionStatus.Init)) return Task.FromResult(new ResultInfo(-1, "条件单已结束，不能修改"));
                order = info.DeepCopy();
                order.BrokerAccount = account;
                order.CondiOrderStatus = old.CondiOrderStatus;
                order.ModifyTime = DateTime.Now;
                order.StopOrders = stopOrders?.Select(s => s.DeepCopy()).ToList();
                Of(account)[i] = order;
            }
            Raise(account, order);
            return Task.FromResult(new ResultInfo(0, "条件单修改成功"));
        }

        private static Task<ResultInfo> SetStatus(BrokerAccount account, string conditionID, ConditionStatus target)
        {
            if (!CondiRequest.IsInited(account)) return Task.FromResult(ConditionStore.NotInited());
            CondiOrderInfo order;
            ResultInfo result;
            lock (ConditionStore.Sync)
            {
                order = Of(account).Find(o => o.ConditionID == conditionID);
                if (order == null) return Task.FromResult(new ResultInfo(-1, "条件单不存在"));
                if (target == ConditionStatus.Init) target = Initial(order);
                result = ConditionStore.Change(order.CondiOrderStatus, target, s => { order.CondiOrderStatus = s; order.ModifyTime = DateTime.Now; });
                if (result.ErrorNo == 0 && target == ConditionStatus.Deleted) Of(account).Remove(order);
            }
            if (result.ErrorNo == 0) Raise(account, order);
            return Task.FromResult(result);
        }

        public static Task<ResultInfo> Start(BrokerAccount account, string conditionID, CondiParentOrder parentOrder = null) => SetStatus(account, conditionID, ConditionStatus.Init);

        public static Task<ResultInfo> Pause(BrokerAccount account, string conditionID, CondiParentOrder parentOrder = null) => SetStatus(account, conditionID, ConditionStatus.Paused);

        public static Task<ResultInfo> Cancel(BrokerAccount account, string conditionID, CondiParentOrder parentOrder = null) => SetStatus(account, conditionID, ConditionStatus.Canceled);

        public static Task<ResultInfo> Remove(BrokerAccount account, string conditionID, CondiParentOrder parentOrder = null) => SetStatus(account, conditionID, ConditionStatus.Deleted);

        /// <summary>The account's orders in the status group, finished ones only within the given days.</summary>
        public static Task<ResultInfo<List<CondiOrderInfo>>> Get(BrokerAccount account, ConditionStatus status, int days)
        {
            if (!CondiRequest.IsInited(account)) return Task.FromResult(new ResultInfo<List<CondiOrderInfo>>(-1, "条件单服务未初始化", null));
            lock (ConditionStore.Sync)
                return Task.FromResult(new ResultInfo<List<CondiOrderInfo>>(0, "", Of(account)
                    .Where(o => ConditionStore.InGroup(o.CondiOrderStatus, status) && ConditionStore.InWindow(o.ModifyTime, days))
                    .Select(o => o.DeepCopy()).ToList()));
        }

        /// <summary>The account's running conditional orders.</summary>
        public static List<CondiOrderInfo> GetValidOrder(BrokerAccount account)
        {
            if (account == null) return new List<CondiOrderInfo>();
            lock (ConditionStore.Sync)
                return Of(account).Where(o => ConditionStore.InGroup(o.CondiOrderStatus, ConditionStatus.Init)).Select(o => o.DeepCopy()).ToList();
        }

        /// <summary>Orders with stop orders attached, optionally of one order.</summary>
        public static Task<ResultInfo<List<CondiRelativeOrderInfo>>> GetNestRelativeOrders(BrokerAccount account, string orderSysID)
        {
            lock (ConditionStore.Sync)
            {
                var list = Relative.TryGetValue(account, out var l) ? l : new List<CondiRelativeOrderInfo>();
                return Task.FromResult(new ResultInfo<List<CondiRelativeOrderInfo>>(0, "", list.Where(r => orderSysID == null || r.OrderSysID == orderSysID).ToList()));
            }
        }

        /// <summary>Moves a working order to a new price at the counter, and its attached stop orders with it.</summary>
        public static Task<ResultInfo> NestRelativeOrderAlterPrice(BrokerAccount account, OrderInfo order, CondiRelativeOrderInfo relative, double price)
        {
            if (order == null || relative == null) return Task.FromResult(new ResultInfo(-1, "委托不存在"));
            double shift = price - order.Price;
            var result = CounterServer.AlterPrice(account, order.OrderID, price);
            if (result.ErrorNo != 0) return Task.FromResult(result);
            lock (ConditionStore.Sync)
            {
                foreach (var stop in relative.StopOrderList) stop.TriggerPx += shift;
            }
            return Task.FromResult(result);
        }

        /// <summary>Records stop orders attached to a sent order (the counter side of a stop-loss open).</summary>
        internal static void AttachRelative(BrokerAccount account, CondiRelativeOrderInfo relative)
        {
            lock (ConditionStore.Sync)
            {
                if (!Relative.TryGetValue(account, out var list)) Relative[account] = list = new List<CondiRelativeOrderInfo>();
                list.Add(relative);
            }
            OrderRelativeConditionCreated?.Invoke(account, relative);
        }
    }

    /// <summary>Stop orders: stop-loss, take-profit and their kinds on positions.</summary>
    public static class StopOrderOp
    {
        private static readonly Dictionary<BrokerAccount, List<StopOrderInfo>> Orders = new Dictionary<BrokerAccount, List<StopOrderInfo>>();

        public static event Action<BrokerAccount, StopOrderInfo> StopOrderChanged;

        /// <summary>A stop order's trigger price moved: account, stop id, new price.</summary>
        public static event Action<BrokerAccount, string, double> TriggerPriceChanged;

        private static List<StopOrderInfo> Of(BrokerAccount account)
        {
            if (!Orders.TryGetValue(account, out var list)) Orders[account] = list = new List<StopOrderInfo>();
            return list;
        }

        private static void Raise(BrokerAccount account, StopOrderInfo order) => StopOrderChanged?.Invoke(account, order.DeepCopy());

        /// <summary>-1 for a stop on the losing side of its position, 1 for one on the winning side, 0 for a kind not set off by a price.</summary>
        private static int Side(StopType type)
        {
            switch (type)
            {
                case StopType.StopLoss:
                case StopType.Guarantee:
                case StopType.Track:
                case StopType.OpenLoss:
                    return -1;
                case StopType.StopProfit:
                case StopType.CloseProfit:
                case StopType.ProfitLoss:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>The distance a trailing stop keeps from the best price; 0 for a fixed trigger.</summary>
        private static double Trail(StopOrderInfo stop)
            => stop.StopTriggerPriceType == TriggerPriceType.DynamicTrack ? Math.Abs(stop.PriceDifference)
                : stop.StopType == StopType.OpenLoss ? stop.DynamicTrackUnit : 0;

        /// <summary>
        /// Moves the trailing stops of the contract after the last price and triggers the running
        /// stops it reaches: a sell stop (closing a long) on the losing side at or below its
        /// trigger, on the winning side at or above it; a buy stop the reverse.
        /// </summary>
        internal static void OnQuote(string symbol, double lastPrice)
        {
            var moved = new List<StopOrderInfo>();
            var due = new List<StopOrderInfo>();
            lock (ConditionStore.Sync)
            {
                foreach (var stop in Orders.Values.SelectMany(l => l).Where(o => o.Symbol == symbol && o.StopOrderStatus == ConditionStatus.Init))
                {
                    bool sell = stop.OrderSide == OrderSide.Sell;
                    double trail = Trail(stop);
                    double next = sell ? lastPrice - trail : lastPrice + trail;
                    if (trail > 0 && (stop.TriggerPx <= 0 || (sell ? next > stop.TriggerPx : next < stop.TriggerPx)))
                    {
                        stop.TriggerPx = next;
                        moved.Add(stop.DeepCopy());
                    }
                    int side = Side(stop.StopType);
                    if (side == 0 || !((side < 0) == sell ? lastPrice <= stop.TriggerPx : lastPrice >= stop.TriggerPx)) continue;
                    stop.StopOrderStatus = ConditionStatus.Executed;
                    due.Add(stop);
                }
            }
            foreach (var stop in moved) TriggerPriceChanged?.Invoke(stop.BrokerAccount, stop.StopID, stop.TriggerPx);
            foreach (var stop in due) _ = Execute(stop);
        }

        /// <summary>Sends a triggered stop's closing order; a refusal is reported as a conditional order's is.</summary>
        private static async Task Execute(StopOrderInfo stop)
        {
            var sent = await ConditionStore.Send(stop.BrokerAccount, stop.Symbol, stop.Exchange, stop.OrderSide, Offset.Close, stop.OrderType, stop.TriggerPx, stop.Volume);
            lock (ConditionStore.Sync)
            {
                stop.StopOrderStatus = ConditionStatus.Executed;
                stop.OrderNo = sent.ErrorNo;
                stop.ErrorMsg = sent.IsError ? sent.ErrorMsg : null;
                stop.TriggerTime = ConditionStore.Now();
                stop.ModifyTime = DateTime.Now;
            }
            Raise(stop.BrokerAccount, stop);
        }

        /// <summary>Creates a stop order; a group order's legs share the parent order's id.</summary>
        public static Task<ResultInfo> Create(BrokerAccount account, StopOrderInfo info, Flight.TradeCenter.DataCenter.ParentOrder groupOrder = null)
        {
            if (!CondiRequest.IsInited(account)) return Task.FromResult(ConditionStore.NotInited());
            if (info == null || string.IsNullOrWhiteSpace(info.Symbol)) return Task.FromResult(new ResultInfo(-1, "合约代码不能为空"));
            if (info.Volume <= 0) return Task.FromResult(new ResultInfo(-1, "委托数量必须大于0"));
            if (info.TriggerPx <= 0 && info.StopTriggerPriceType == TriggerPriceType.ByPrice) return Task.FromResult(new ResultInfo(-1, "触发价必须大于0"));
            var order = info.DeepCopy();
            var parentOrder = groupOrder == null ? null : MultiCondiOrderManager.ForGroupOrder(groupOrder);
            lock (ConditionStore.Sync)
            {
                order.BrokerAccount = account;
                order.StopID = ConditionStore.NextID("S");
                order.ParentOrderID = parentOrder?.ParentOrderID ?? order.ParentOrderID;
                order.StopOrderStatus = ConditionStatus.Init;
                order.ModifyTime = DateTime.Now;
                order.ExpireDate = order.ValidDays > 0 ? DateTime.Today.AddDays(order.ValidDays).ToString("yyyyMMdd") : string.Empty;
                Of(account).Add(order);
                if (parentOrder != null) parentOrder.ChildOrderIDs[account.AccountID] = order.StopID;
            }
            info.StopID = order.StopID;
            Raise(account, order);
            return Task.FromResult(new ResultInfo(0, "止损止盈单创建成功"));
        }

        /// <summary>Stop orders waiting for their opening order to fill, by the order's id at the counter.</summary>
        private static readonly Dictionary<string, (BrokerAccount Account, CondiRelativeOrderInfo Relative)> Unfilled = new Dictionary<string, (BrokerAccount, CondiRelativeOrderInfo)>();

        /// <summary>
        /// Sends an opening order to the account's counter with its stop orders attached to it; the
        /// stop orders run once the order fills.
        /// </summary>
        public static async Task<ResultInfo> CreateMultiple(BrokerAccount account, CondiOrderInfo openOrder, List<StopOrderInfo> stopOrders)
        {
            if (!CondiRequest.IsInited(account)) return ConditionStore.NotInited();
            var trader = TradeCallerManager.Get(account);
            if (trader == null) return new ResultInfo(-1, "交易账号未登录");
            var sent = await trader.SendOrder(new SendOrderArg
            {
                Symbol = openOrder.Symbol,
                Exchange = openOrder.Exchange,
                OrderSide = openOrder.OrderSide,
                Offset = openOrder.Offset,
                OrderType = openOrder.OrderType,
                Price = openOrder.OrderPrice,
                Quantity = openOrder.Volume,
            });
            if (sent.IsError) return sent;
            await RunOnFill(account, sent.Data, stopOrders, openOrder.Volume);
            return new ResultInfo(0, "止损开仓委托成功");
        }

        /// <summary>Attaches stop orders to a sent opening order, covering its lots; they run once it fills.</summary>
        internal static async Task RunOnFill(BrokerAccount account, string orderID, List<StopOrderInfo> stopOrders, int volume)
        {
            var trader = TradeCallerManager.Get(account);
            if (trader == null) return;
            trader.OnTransactionChanged -= OnOpenFilled;
            trader.OnTransactionChanged += OnOpenFilled;
            var relative = new CondiRelativeOrderInfo { OrderSysID = orderID, StopOrderList = stopOrders?.Select(s => s.DeepCopy()).ToList() ?? new List<StopOrderInfo>() };
            relative.StopOrderList.ForEach(s => s.Volume = volume);
            lock (ConditionStore.Sync) Unfilled[relative.OrderSysID] = (account, relative);
            CondiOrderOp.AttachRelative(account, relative);
            // The order may have filled while it was being sent, before its id was known.
            var fill = (await trader.GetTransactionInfo()).Data?.Find(t => t.OrderID == relative.OrderSysID);
            if (fill != null) OnOpenFilled(account, fill);
        }

        /// <summary>Runs the stop orders of a filled opening order, their trigger prices taken from the fill price.</summary>
        private static void OnOpenFilled(BrokerAccount account, TransactionInfo trade)
        {
            (BrokerAccount Account, CondiRelativeOrderInfo Relative) pending;
            lock (ConditionStore.Sync)
            {
                if (!Unfilled.Remove(trade.OrderID, out pending)) return;
            }
            foreach (var stop in pending.Relative.StopOrderList)
            {
                if (stop.StopTriggerPriceType == TriggerPriceType.PriceDifference) stop.TriggerPx = trade.Price + stop.PriceDifference;
                // A trailing stop starts its distance below a long's fill and above a short's.
                if (stop.StopTriggerPriceType == TriggerPriceType.DynamicTrack) stop.TriggerPx = trade.Price + (stop.OrderSide == OrderSide.Sell ? -stop.PriceDifference : stop.PriceDifference);
                Create(pending.Account, stop);
            }
        }

        public static Task<ResultInfo> Modify(BrokerAccount account, StopOrderInfo info, CondiParentOrder parentOrder = null)
        {
            if (!CondiRequest.IsInited(account)) return Task.FromResult(ConditionStore.NotInited());
            StopOrderInfo order;
            bool moved;
            lock (ConditionStore.Sync)
            {
                int i = Of(account).FindIndex(o => o.StopID == info?.StopID);
                if (i < 0) return Task.FromResult(new ResultInfo(-1, "止损止盈单不存在"));
                var old = Of(account)[i];
                if (!ConditionStore.InGroup(old.StopOrderStatus, ConditionStatus.Init)) return Task.FromResult(new ResultInfo(-1, "止损止盈单已结束，不能修改"));
                order = info.DeepCopy();
                order.BrokerAccount = account;
                order.StopOrderStatus = old.StopOrderStatus;
                order.ModifyTime = DateTime.Now;
                moved = old.TriggerPx != order.TriggerPx;
                Of(account)[i] = order;
            }
            Raise(account, order);
            if (moved) TriggerPriceChanged?.Invoke(account, order.StopID, order.TriggerPx);
            return Task.FromResult(new ResultInfo(0, "止损止盈单修改成功"));
        }

        private static Task<ResultInfo> SetStatus(BrokerAccount account, string stopID, ConditionStatus target)
        {
            if (!CondiRequest.IsInited(account)) return Task.FromResult(ConditionStore.NotInited());
            StopOrderInfo order;
            ResultInfo result;
            lock (ConditionStore.Sync)
            {
                order = Of(account).Find(o => o.StopID == stopID);
                if (order == null) return Task.FromResult(new ResultInfo(-1, "止损止盈单不存在"));
                result = ConditionStore.Change(order.StopOrderStatus, target, s => { order.StopOrderStatus = s; order.ModifyTime = DateTime.Now; });
                if (result.ErrorNo == 0 && target == ConditionStatus.Deleted) Of(account).Remove(order);
            }
            if (result.ErrorNo == 0) Raise(account, order);
            return Task.FromResult(result);
        }

        public static Task<ResultInfo> Start(BrokerAccount account, string stopID, CondiParentOrder parentOrder = null) => SetStatus(account, stopID, ConditionStatus.Init);

        public static Task<ResultInfo> Pause(BrokerAccount account, string stopID, CondiParentOrder parentOrder = null) => SetStatus(account, stopID, ConditionStatus.Paused);

        public static Task<ResultInfo> Cancel(BrokerAccount account, string stopID, CondiParentOrder parentOrder = null) => SetStatus(account, stopID, ConditionStatus.Canceled);

        public static Task<ResultInfo> Remove(BrokerAccount account, string stopID, CondiParentOrder parentOrder = null) => SetStatus(account, stopID, ConditionStatus.Deleted);

        /// <summary>The account's stop orders in the status group, finished ones only within the given days, optionally of one contract.</summary>
        public static Task<ResultInfo<List<StopOrderInfo>>> Get(BrokerAccount account, ConditionStatus status, int days, string symbol)
        {
            if (!CondiRequest.IsInited(account)) return Task.FromResult(new ResultInfo<List<StopOrderInfo>>(-1, "条件单服务未初始化", null));
            lock (ConditionStore.Sync)
                return Task.FromResult(new ResultInfo<List<StopOrderInfo>>(0, "", Of(account)
                    .Where(o => ConditionStore.InGroup(o.StopOrderStatus, status) && ConditionStore.InWindow(o.ModifyTime, days)
                        && (string.IsNullOrEmpty(symbol) || o.Symbol == symbol))
                    .Select(o => o.DeepCopy()).ToList()));
        }

        /// <summary>The account's running stop orders.</summary>
        public static List<StopOrderInfo> GetValidOrder(BrokerAccount account)
        {
            if (account == null) return new List<StopOrderInfo>();
            lock (ConditionStore.Sync)
                return Of(account).Where(o => ConditionStore.InGroup(o.StopOrderStatus, ConditionStatus.Init)).Select(o => o.DeepCopy()).ToList();
        }

        /// <summary>The running stop order with the id, of any account.</summary>
        public static StopOrderInfo GetValidOrder(string stopID)
        {
            lock (ConditionStore.Sync)
                return Orders.Values.SelectMany(l => l).FirstOrDefault(o => o.StopID == stopID && ConditionStore.InGroup(o.StopOrderStatus, ConditionStatus.Init))?.DeepCopy();
        }
    }

    /// <summary>Group conditional and stop orders: the legs created for each account of a trade group.</summary>
    public static class MultiCondiOrderManager
    {
        private static readonly ConcurrentDictionary<string, CondiParentOrder> Parents = new ConcurrentDictionary<string, CondiParentOrder>();

        internal static void Register(CondiParentOrder parent) => Parents[parent.ParentOrderID] = parent;

        /// <summary>The condition-side parent of a group order, under the same id.</summary>
        internal static CondiParentOrder ForGroupOrder(Flight.TradeCenter.DataCenter.ParentOrder groupOrder)
            => Parents.GetOrAdd(groupOrder.ParentOrderID, id => new CondiParentOrder(id) { GroupID = groupOrder.GroupID });

        public static CondiParentOrder GetParentOrderByID(string parentOrderID)
            => parentOrderID != null && Parents.TryGetValue(parentOrderID, out var p) ? p : null;

        public static CondiParentOrder GetParentOrder(string conditionID, string groupID)
            => Parents.Values.FirstOrDefault(p => p.GroupID == groupID && p.ChildOrderIDs.ContainsValue(conditionID));
    }
}

namespace Hevo.Core
{
    /// <summary>A group conditional or stop order: the legs created for the accounts of a trade group.</summary>
    public class CondiParentOrder
    {
        private static int _seq;

        public CondiParentOrder()
        {
            ParentOrderID = "CP" + System.Threading.Interlocked.Increment(ref _seq);
            Flight.Sdk.Condition.MultiCondiOrderManager.Register(this);
        }

        internal CondiParentOrder(string parentOrderID)
        {
            ParentOrderID = parentOrderID;
        }

        public string ParentOrderID { get; set; }

        public string GroupID { get; set; }

        /// <summary>The leg of each account: account id to the leg's condition or stop id.</summary>
        public Dictionary<string, string> ChildOrderIDs { get; } = new Dictionary<string, string>();
    }
}
