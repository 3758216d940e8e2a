// Stand-in for the absent host platform: the host's trade data centers (Flight.TradeCenter.DataCenter).
// They keep each logged-in account's orders, trades, positions and funds as its TradeCaller
// reports them, answer the module's queries from what they keep, and raise the module's change
// events when the counter reports a change.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Flight.Base;
using Flight.TradeCore;

namespace Flight.TradeCenter.DataCenter
{
    /// <summary>
    /// Order states. Active (also WaitOpen) is an order sent but not yet working at the exchange;
    /// NoTradeQueueing is a working order with nothing filled, the state the module can cancel,
    /// modify and chase.
    /// </summary>
    public enum OrderStatus
    {
        StatusNil, PreBeforeSend, Active, PartTradedQueueing, AllTraded, Canceled, NoTradeQueueing,
        WaitOpen = Active, PortionFilledInQueue = PartTradedQueueing, Filled = AllTraded, Excuted = AllTraded, Cancelled = Canceled, CANCELD = Canceled,
    }

    /// <summary>A group order: the legs sent for each account of a trade group.</summary>
    public class ParentOrder
    {
        private static int _seq;

        public ParentOrder()
        {
            ParentOrderID = "P" + System.Threading.Interlocked.Increment(ref _seq);
        }

        public string ParentOrderID { get; set; }

        public string GroupID { get; set; }

        /// <summary>Ids of the orders sent under this parent.</summary>
        public List<string> OrderIDs { get; } = new List<string>();
    }

    public static class OrderParentManager
    {
        private static readonly ConcurrentDictionary<string, ParentOrder> Parents = new ConcurrentDictionary<string, ParentOrder>();

        internal static void Register(ParentOrder parent) => Parents[parent.ParentOrderID] = parent;

        public static ParentOrder GetParentOrderByID(string parentOrderID)
            => parentOrderID != null && Parents.TryGetValue(parentOrderID, out var p) ? p : null;

        /// <summary>The parent order of the group that an order was sent under.</summary>
        public static ParentOrder GetParentOrder(string orderID, string groupID)
            => Parents.Values.FirstOrDefault(p => p.GroupID == groupID && p.OrderIDs.Contains(orderID));
    }

    /// <summary>Keeps one kind of data per account, loaded from and updated by the account's caller.</summary>
    public abstract class AccountDataCenter<T>
    {
        protected readonly ConcurrentDictionary<BrokerAccount, List<T>> Data = new ConcurrentDictionary<BrokerAccount, List<T>>();
        private readonly ConcurrentDictionary<TradeCaller, bool> _attached = new ConcurrentDictionary<TradeCaller, bool>();

        /// <summary>Accounts whose data has been loaded.</summary>
        public ConcurrentDictionary<BrokerAccount, bool> InitedAccounts { get; } = new ConcurrentDictionary<BrokerAccount, bool>();

        protected TradeCaller Ensure(BrokerAccount account)
        {
            var caller = TradeCallerManager.Get(account);
            if (caller == null || !caller.IsValid) return null;
            if (_attached.TryAdd(caller, true))
            {
                Attach(caller);
                Load(caller);
            }
            return caller;
        }

        internal void Forget(BrokerAccount account)
        {
            Data.TryRemove(account, out _);
            InitedAccounts.TryRemove(account, out _);
            foreach (var caller in _attached.Keys.Where(c => c.BrokerAccount == account).ToList())
            {
                _attached.TryRemove(caller, out _);
                Detach(caller);
            }
        }

        internal void Clear()
        {
            foreach (var account in Data.Keys.ToList()) Forget(account);
        }

        protected abstract void Attach(TradeCaller caller);

        protected abstract void Detach(TradeCaller caller);

        protected abstract List<T> Query(TradeCaller caller);

        protected void Load(TradeCaller caller)
        {
            Data[caller.BrokerAccount] = Query(caller) ?? new List<T>();
            InitedAccounts[caller.BrokerAccount] = true;
        }

        /// <summary>The account's data; an account without a logged-in caller has none.</summary>
        public List<T> Get(BrokerAccount account)
        {
            account = account ?? TradeCallerManager.Main?.BrokerAccount;
            if (account == null || Ensure(account) == null) return new List<T>();
            return Data.TryGetValue(account, out var list) ? list.ToList() : new List<T>();
        }

        public List<T> Get<TAccounts>(TAccounts accounts) where TAccounts : IEnumerable<BrokerAccount>
            => (accounts == null ? Enumerable.Empty<BrokerAccount>() : accounts).SelectMany(a => Get(a)).ToList();

        /// <summary>Reloads the account's data from the counter; source names the caller for the log.</summary>
        public System.Threading.Tasks.Task Request(BrokerAccount account, string source, bool option = false)
        {
            var caller = account == null ? null : Ensure(account);
            if (caller == null) return System.Threading.Tasks.Task.CompletedTask;
            Hevo.Util.LogHelper.Trade.LogInfo($"{GetType().Name} request {account} from {source}");
            Load(caller);
            OnReloaded(account);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>The main account's data.</summary>
        public List<T> Get() => Get(TradeCallerManager.Main?.BrokerAccount);

        protected virtual void OnReloaded(BrokerAccount account) { }
    }

    public class OrderDataCenter : AccountDataCenter<OrderInfo>
    {
        /// <summary>An order of the account was added or changed.</summary>
        public event Action<BrokerAccount, OrderInfo> OrderDataChanged;

        /// <summary>A working order of the account was added or changed.</summary>
        public event Action<BrokerAccount, OrderInfo> OnEffectOrderChanged;

        public List<OrderInfo> GetOpenOrderInfos(BrokerAccount account) => Get(account).FindAll(o => o.IsOpen());

        protected override List<OrderInfo> Query(TradeCaller caller) => caller.GetOrderInfo().Result.Data;

        protected override void Attach(TradeCaller caller) => caller.OnOrderChanged += OnOrder;

        protected override void Detach(TradeCaller caller) => caller.OnOrderChanged -= OnOrder;

        private void OnOrder(BrokerAccount account, OrderInfo order)
        {
            var list = Data.GetOrAdd(account, a => new List<OrderInfo>());
            lock (list)
            {
                int i = list.FindIndex(o => o.OrderID == order.OrderID);
                if (i >= 0) list[i] = order; else list.Add(order);
            }
            OrderDataChanged?.Invoke(account, order);
            if (order.IsOpen() || order.Filled > 0 || order.Status == OrderStatus.Canceled) OnEffectOrderChanged?.Invoke(account, order);
        }
    }

    public class TransactionDataCenter : AccountDataCenter<TransactionInfo>
    {
        public event Action<BrokerAccount, TransactionInfo> TransactionDataChanged;

        protected override List<TransactionInfo> Query(TradeCaller caller) => caller.GetTransactionInfo().Result.Data;

        protected override void Attach(TradeCaller caller) => caller.OnTransactionChanged += OnTrade;

        protected override void Detach(TradeCaller caller) => caller.OnTransactionChanged -= OnTrade;

        private void OnTrade(BrokerAccount account, TransactionInfo trade)
        {
            var list = Data.GetOrAdd(account, a => new List<TransactionInfo>());
            lock (list) list.Add(trade);
            TransactionDataChanged?.Invoke(account, trade);
        }
    }

    public class PositionDataCenter : AccountDataCenter<PositionInfo>
    {
        /// <summary>The account's positions after a change.</summary>
        public event Action<BrokerAccount, List<PositionInfo>> PositionUpdatedNotify;

        /// <summary>Positions of one contract whose floating profit changed.</summary>
        public event Action<string, List<PositionInfo>> PositionProfitUpdated;

        protected override List<PositionInfo> Query(TradeCaller caller) => caller.GetPositionInfo(true).Result.Data;

        protected override void Attach(TradeCaller caller) => caller.PositionsChanged += OnPositions;

        protected override void Detach(TradeCaller caller) => caller.PositionsChanged -= OnPositions;

        protected override void OnReloaded(BrokerAccount account) => PositionUpdatedNotify?.Invoke(account, Get(account));

        private void OnPositions(BrokerAccount account)
        {
            var caller = TradeCallerManager.Get(account);
            if (caller == null) return;
            var before = Data.TryGetValue(account, out var old) ? old : new List<PositionInfo>();
            Load(caller);
            var now = Get(account);
            PositionUpdatedNotify?.Invoke(account, now);
            foreach (var symbol in now.Where(p => !before.Any(b => b.Symbol == p.Symbol && b.PosSide == p.PosSide && b.DropIncomeFloat == p.DropIncomeFloat))
                .Select(p => p.Symbol).Distinct())
                PositionProfitUpdated?.Invoke(symbol, now.FindAll(p => p.Symbol == symbol));
        }

        /// <summary>Whether the variety's positions are valued at the settlement price rather than the last price.</summary>
        public static bool UseSettlementPx(VarietyInfo variety) => false;
    }

    public class AssetDataCenter : AccountDataCenter<AssetInfo>
    {
        public event Action<BrokerAccount, AssetInfo> OnAssetInfoChanged;

        public new AssetInfo Get(BrokerAccount account) => base.Get(account).FirstOrDefault();

        protected override List<AssetInfo> Query(TradeCaller caller)
        {
            var asset = caller.GetAssetInfo().Result.Data;
            return asset == null ? new List<AssetInfo>() : new List<AssetInfo> { asset };
        }

        protected override void Attach(TradeCaller caller) => caller.AssetChanged += OnAsset;

        protected override void Detach(TradeCaller caller) => caller.AssetChanged -= OnAsset;

        protected override void OnReloaded(BrokerAccount account) => OnAssetInfoChanged?.Invoke(account, Get(account));

        private void OnAsset(BrokerAccount account)
        {
            var caller = TradeCallerManager.Get(account);
            if (caller == null) return;
            Load(caller);
            OnAssetInfoChanged?.Invoke(account, Get(account));
        }
    }

    /// <summary>The data centers of the logged-in accounts.</summary>
    public static class DataCenterManger
    {
        static DataCenterManger()
        {
            TradeCallerManager.TraderChanged += (account, added) =>
            {
                if (added) return;
                OrderCenter.Forget(account);
                TradeCenter.Forget(account);
                PositionCenter.Forget(account);
                AssestCenter.Forget(account);
            };
        }

        public static OrderDataCenter OrderCenter { get; } = new OrderDataCenter();

        public static TransactionDataCenter TradeCenter { get; } = new TransactionDataCenter();

        public static PositionDataCenter PositionCenter { get; } = new PositionDataCenter();

        public static AssetDataCenter AssestCenter { get; } = new AssetDataCenter();

        /// <summary>Keeps a logged-in account's data from login on, so its changes are reported before anyone asks for it.</summary>
        internal static void Track(BrokerAccount account)
        {
            OrderCenter.Get(account);
            TradeCenter.Get(account);
            PositionCenter.Get(account);
            AssestCenter.Get(account);
        }

        /// <summary>Drops all kept data once no account is logged in.</summary>
        public static void Close()
        {
            OrderCenter.Clear();
            TradeCenter.Clear();
            PositionCenter.Clear();
            AssestCenter.Clear();
        }
    }
}
