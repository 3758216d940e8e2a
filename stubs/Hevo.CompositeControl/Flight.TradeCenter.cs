// Stand-in for the absent host platform: the host's trade center (Flight.TradeCenter). TradeCaller
// is one logged-in connection to the trading counter (the in-memory CounterServer); the managers
// keep the logged-in callers, the multi-account list and the trade groups in memory.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Flight.Base;
using Flight.Sdk;
using Flight.Sdk.BusinessControls;
using Flight.Sdk.Condition;
using Flight.Sdk.CapturePackage;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;
using Hevo.Core.DataModel;
using Privotec.CompositeControl;

namespace Flight.TradeCenter
{
    public enum HedgeFlag
    {
        [Description("投机")] Speculation,
        [Description("套保")] Hedge,
    }

    /// <summary>Who uses a logged-in caller; one caller can serve several members.</summary>
    public enum UseTraderMember
    {
        Unknown, StatusCheck, CrossAccount, TestApi,
    }

    public enum MutliTradeAccountOperate
    {
        AddAccount, Edit, Delete, AdjustGroup, DragOver,
    }

    /// <summary>How a group order's lots are shared out among the group's accounts.</summary>
    public enum TradeGroupStrategy
    {
        /// <summary>Each account orders the entered lots times its own multiple.</summary>
        [OrderStrategy("倍数复制", "每个账户按设定的下单倍数复制下单")] Replication = 0,
        /// <summary>Each account orders the entered lots scaled by its balance against the first account's.</summary>
        [OrderStrategy("权益比例复制", "按账户权益与主账户权益之比复制下单")] ProportionReplication = 1,
        /// <summary>Every account orders the entered lots.</summary>
        [OrderStrategy("等量复制", "每个账户按相同手数下单")] MultipleReplication = 2,
        /// <summary>The entered lots are the total, shared out evenly.</summary>
        [OrderStrategy("平均分配", "总手数在账户间平均分配")] AverageSmart = 3,
        /// <summary>The entered lots are the total, shared out by each account's share.</summary>
        [OrderStrategy("按份额分配", "总手数按各账户分仓份额分配")] PropotionSmart = 4,
        /// <summary>The entered lots are the total, shared out by each account's balance.</summary>
        [OrderStrategy("按权益分配", "总手数按各账户权益比例分配")] ProportionCustom = 5,
        Reverse = Replication, GetVolume = Replication, Sharing = PropotionSmart, Proportion = PropotionSmart,
        QuarterProportion = AverageSmart, ContractProportion = ProportionCustom,
    }

    public class TransactionInfo
    {
        public BrokerAccount BrokerAccount { get; set; }
        public string ExecutionID { get; set; }
        public string OrderID { get; set; }
        public string ParentOrderID { get; set; }
        public string ConfirmID { get; set; }
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
        public ProductClass ProductClass { get; set; }
        public OrderSide OrderSide { get; set; }
        public Offset Offset { get; set; }
        public HedgeFlag HedgeFlag { get; set; }
        public double Price { get; set; }
        public int Volume { get; set; }
        public double Fee { get; set; }
        public double CloseProfit { get; set; }
        public DateTime ExecutionTime { get; set; }

        public TransactionInfo DeepCopy() => (TransactionInfo)MemberwiseClone();
    }

    /// <summary>A module element whose contract can be set from outside.</summary>
    public interface ISecuritySettable { }

    /// <summary>A module element that handles the host's global hot keys.</summary>
    public interface IHotKeyboardGlobal { }

    /// <summary>One logged-in connection to the trading counter.</summary>
    public class TradeCaller : IDisposable
    {
        private bool _loggedIn, _disposed;

        public TradeCaller() : this(UseTraderMember.Unknown) { }

        public TradeCaller(UseTraderMember member)
        {
            UseMembers.Add(member);
        }

        public List<UseTraderMember> UseMembers { get; } = new List<UseTraderMember>();

        public CounterType CounterType { get; private set; }

        public BrokerAccount BrokerAccount { get; private set; }

        public TradeAdapterCfg AdapterCfg { get; set; }

        /// <summary>Logged in and not disposed.</summary>
        public bool IsValid => _loggedIn && !_disposed;

        public event Action<BrokerAccount, string> OnConnected;
        public event Action<BrokerAccount, string> OnDisConnected;
        public event Action<BrokerAccount, bool> HasInited;
        public event Action<BrokerAccount, OrderInfo> OnOrderChanged;
        public event Action<BrokerAccount, TransactionInfo> OnTransactionChanged;
        public event Action<BrokerAccount, ExecOrderInfo> OnExecOrderChanged;
        public event Action<BrokerAccount> OnBankBrokerChanged;
        public event Action<BrokerAccount, TradeErrorType, string> OnError;
        public event Action<BrokerAccount, TradeMsg> Notify;
        public event Action<RequestArg> Requested;
        public event Action<ResponseArg> Responsed;

        /// <summary>Raised when the counter's positions of this account change.</summary>
        public event Action<BrokerAccount> PositionsChanged;

        /// <summary>Raised when the counter's funds of this account change.</summary>
        public event Action<BrokerAccount> AssetChanged;

        public void Load(CounterType counterType) => CounterType = counterType;

        public void Load(CounterType counterType, BrokerAccount account)
        {
            CounterType = counterType;
            BrokerAccount = account;
        }

        /// <summary>Opens the connection to the counter address; as over the network, OnConnected comes after Connect has returned.</summary>
        public void Connect()
        {
            if (_disposed) return;
            Task.Run(() => { if (!_disposed) OnConnected?.Invoke(BrokerAccount, AdapterCfg?.Address); });
        }

        /// <summary>Connects and logs in with the AdapterCfg account and password.</summary>
        public Task<ResultInfo> Init()
        {
            if (BrokerAccount == null && AdapterCfg != null)
                BrokerAccount = new BrokerAccount { AccountID = AdapterCfg.BrokerAccount, CompanyID = AdapterCfg.CompanyID };
            int id = Report(BusinessType.Login, AdapterCfg?.BrokerAccount);
            var result = CounterServer.Login(BrokerAccount, AdapterCfg?.Password);
            if (result.ErrorNo == 0)
            {
                _loggedIn = true;
                CounterServer.Attach(this);
                Connect();
            }
            else
            {
                OnError?.Invoke(BrokerAccount, TradeErrorType.LoginError, result.ErrorMsg);
            }
            Responded(id, result);
            return Task.FromResult(result);
        }

        /// <summary>Contracts come from the host's quote side, not from the counter.</summary>
        /// <summary>
        /// The stand-in counter keeps no contract list of its own: a caller always takes its
        /// contracts from the quote side, so the end of its loading is never raised as HasInited.
        /// </summary>
        public bool IsGetContractInfosFromHevo() => true;

        public void InitAdapterContractInfos(List<ContractInfo> contracts)
        {
            ContractInfos = contracts?.ToList() ?? new List<ContractInfo>();
        }

        /// <summary>The contracts this caller trades, as handed over at login.</summary>
        public List<ContractInfo> ContractInfos { get; private set; } = new List<ContractInfo>();

        private ResultInfo NotLoggedIn() => new ResultInfo(-1, "交易账号未登录");

        private static int _requestSeq;

        /// <summary>The next request id, unique over the counter and the condition service.</summary>
        internal static int NextRequestID() => System.Threading.Interlocked.Increment(ref _requestSeq);

        /// <summary>Reports the request; its id, which its reply carries.</summary>
        private int Report(BusinessType type, object args)
        {
            int id = NextRequestID();
            Requested?.Invoke(new RequestArg
            {
                ID = id,
                Type = type,
                Args = new List<object> { args },
                BrokerName = AdapterCfg?.BrokerName,
                Address = AdapterCfg?.Address,
                BrokerAccount = BrokerAccount?.AccountID,
            });
            return id;
        }

        private void Responded(int id, ResultInfo result)
        {
            Responsed?.Invoke(new ResponseArg { ID = id, Result = result });
        }

        public Task<ResultInfo<string>> SendOrder(SendOrderArg arg) => MultiSendOrder(arg, null);

        /// <summary>Sends one account's leg of a group order under the parent order.</summary>
        public Task<ResultInfo<string>> MultiSendOrder(SendOrderArg arg, ParentOrder parentOrder)
        {
            if (!IsValid) return Task.FromResult(new ResultInfo<string>(-1, "交易账号未登录", null));
            int id = Report(BusinessType.SendOrder, arg);
            if (parentOrder != null) OrderParentManager.Register(parentOrder);
            var result = CounterServer.SendOrder(BrokerAccount, arg, parentOrder?.ParentOrderID);
            if (parentOrder != null && result.ErrorNo == 0) parentOrder.OrderIDs.Add(result.Data);
            Responded(id, result);
            return Task.FromResult(result);
        }

        public Task<ResultInfo> CancelOrder(CancelOrderArg arg)
        {
            if (!IsValid) return Task.FromResult(NotLoggedIn());
            int id = Report(BusinessType.CancelOrder, arg);
            var result = CounterServer.CancelOrder(BrokerAccount, arg?.OrderID);
            Responded(id, result);
            return Task.FromResult(result);
        }

        public Task<ResultInfo<List<OrderInfo>>> GetOrderInfo()
            => Task.FromResult(IsValid ? new ResultInfo<List<OrderInfo>>(0, "", CounterServer.OrdersOf(BrokerAccount)) : new ResultInfo<List<OrderInfo>>(-1, "交易账号未登录", new List<OrderInfo>()));

        public Task<ResultInfo<List<PositionInfo>>> GetPositionInfo(bool includeOption = false)
            => Task.FromResult(IsValid ? new ResultInfo<List<PositionInfo>>(0, "", CounterServer.PositionsOf(BrokerAccount)) : new ResultInfo<List<PositionInfo>>(-1, "交易账号未登录", new List<PositionInfo>()));

        public Task<ResultInfo<List<TransactionInfo>>> GetTransactionInfo()
            => Task.FromResult(IsValid ? new ResultInfo<List<TransactionInfo>>(0, "", CounterServer.TradesOf(BrokerAccount)) : new ResultInfo<List<TransactionInfo>>(-1, "交易账号未登录", new List<TransactionInfo>()));

        public Task<ResultInfo<AssetInfo>> GetAssetInfo()
            => Task.FromResult(IsValid ? new ResultInfo<AssetInfo>(0, "", CounterServer.AssetOf(BrokerAccount)) : new ResultInfo<AssetInfo>(-1, "交易账号未登录", null));

        /// <summary>Margin for the lots at the price, from the counter's margin ratio of the variety.</summary>
        public Task<MarginRate> GetMargin(string symbol, double price, int volume)
        {
            if (BrokerAccount == null) return Task.FromResult(new MarginRate());
            double margin = CounterServer.MarginFor(CounterServer.GetAccount(BrokerAccount), symbol, price, volume);
            return Task.FromResult(new MarginRate { MarginLong = margin, MarginShort = margin });
        }

        /// <summary>Margin an order of the side needs.</summary>
        public async Task<double> GetMargin(string symbol, double price, int volume, OrderSide side)
        {
            var rate = await GetMargin(symbol, price, volume);
            return side == OrderSide.Buy ? rate.MarginLong : rate.MarginShort;
        }

        public Task<MarginRate> GetMargin(Ths.Sdk.Code_F code, double price, int volume) => GetMargin(code?.InstrumentId, price, volume);

        public Task<double> GetCommision(OrderInfo order)
        {
            if (BrokerAccount == null || order == null) return Task.FromResult(0d);
            return Task.FromResult(CounterServer.CommissionFor(CounterServer.GetAccount(BrokerAccount), order.Symbol, order.Quantity));
        }

        public Task<ResultInfo<string>> GetSettlementInfo(GetSettlementInfoArg arg)
        {
            if (!IsValid) return Task.FromResult(new ResultInfo<string>(-1, "交易账号未登录", null));
            var account = CounterServer.GetAccount(BrokerAccount);
            lock (CounterServer.Sync)
            {
                return Task.FromResult(account.Settlements.TryGetValue(arg.TradingDay, out var text)
                    ? new ResultInfo<string>(0, "", text)
                    : new ResultInfo<string>(-1, "未查询到结算单", null));
            }
        }

        /// <summary>Data is the confirmed trading day, or -1 while the statement is unconfirmed.</summary>
        public Task<ResultInfo<int>> GetSettlementInfoConfirm()
        {
            if (!IsValid) return Task.FromResult(new ResultInfo<int>(-1, "交易账号未登录", -1));
            return Task.FromResult(new ResultInfo<int>(0, "", CounterServer.GetAccount(BrokerAccount).SettlementConfirmDay));
        }

        public Task<ResultInfo> SettlementInfoConfirm()
        {
            if (!IsValid) return Task.FromResult(NotLoggedIn());
            CounterServer.GetAccount(BrokerAccount).SettlementConfirmDay = int.Parse(DateTime.Today.ToString("yyyyMMdd"));
            return Task.FromResult(new ResultInfo(0, "结算单已确认"));
        }

        public Task<ResultInfo<TradeLoginInfo>> GetTradeLoginInfo()
            => Task.FromResult(IsValid ? new ResultInfo<TradeLoginInfo>(0, "", new TradeLoginInfo { TradingDay = DateTime.Today.ToString("yyyyMMdd") }) : new ResultInfo<TradeLoginInfo>(-1, "交易账号未登录", null));

        public Task<ResultInfo<InvestorInfo>> GetInvestorInfo()
            => Task.FromResult(IsValid ? new ResultInfo<InvestorInfo>(0, "", new InvestorInfo { OpenDate = CounterServer.GetAccount(BrokerAccount).OpenDate }) : new ResultInfo<InvestorInfo>(-1, "交易账号未登录", null));

        public Task<ResultInfo<List<string>>> GetNoticeInfo()
        {
            if (!IsValid) return Task.FromResult(new ResultInfo<List<string>>(-1, "交易账号未登录", null));
            var account = CounterServer.GetAccount(BrokerAccount);
            lock (CounterServer.Sync) return Task.FromResult(new ResultInfo<List<string>>(0, "", account.Notices.ToList()));
        }

        public Task<ResultInfo<List<ContractBank>>> GetContractBanks()
        {
            if (!IsValid) return Task.FromResult(new ResultInfo<List<ContractBank>>(-1, "交易账号未登录", new List<ContractBank>()));
            var account = CounterServer.GetAccount(BrokerAccount);
            lock (CounterServer.Sync) return Task.FromResult(new ResultInfo<List<ContractBank>>(0, "", account.Banks.ToList()));
        }

        public Task<ResultInfo<double>> GetBankBalance(GetBankBalanceArg arg)
            => Task.FromResult(IsValid ? CounterServer.BankBalance(BrokerAccount, arg) : new ResultInfo<double>(-1, "交易账号未登录", 0d));

        public Task<ResultInfo> ReqBankToBroker(BankBrokerTransferArg arg)
            => Task.FromResult(IsValid ? CounterServer.Transfer(BrokerAccount, arg, true) : NotLoggedIn());

        public Task<ResultInfo> ReqBrokerToBank(BankBrokerTransferArg arg)
            => Task.FromResult(IsValid ? CounterServer.Transfer(BrokerAccount, arg, false) : NotLoggedIn());

        public Task<ResultInfo<List<TransferSerial>>> GetTransferSerial(GetTransferSerialArg arg)
        {
            if (!IsValid) return Task.FromResult(new ResultInfo<List<TransferSerial>>(-1, "交易账号未登录", new List<TransferSerial>()));
            var account = CounterServer.GetAccount(BrokerAccount);
            lock (CounterServer.Sync)
                return Task.FromResult(new ResultInfo<List<TransferSerial>>(0, "",
                    account.Transfers.Where(t => string.IsNullOrEmpty(arg?.BankID) || t.BankID == arg.BankID).ToList()));
        }

        /// <summary>Sends a request for quote on a contract.</summary>
        public Task<ResultInfo> SendForQuote(SymbolInfo symbol)
        {
            if (!IsValid) return Task.FromResult(NotLoggedIn());
            if (string.IsNullOrWhiteSpace(symbol?.Symbol)) return Task.FromResult(new ResultInfo(-1, "合约代码不能为空"));
            var account = CounterServer.GetAccount(BrokerAccount);
            lock (CounterServer.Sync)
                account.ForQuotes.Add(new ForQuoteInfo { Symbol = symbol.Symbol, Exchange = symbol.Exchange, InsertTime = DateTime.Now, StatusMsg = "询价成功" });
            return Task.FromResult(new ResultInfo(0, "询价成功"));
        }

        public Task<ResultInfo<List<ForQuoteInfo>>> GetForQuote()
        {
            if (!IsValid) return Task.FromResult(new ResultInfo<List<ForQuoteInfo>>(-1, "交易账号未登录", new List<ForQuoteInfo>()));
            var account = CounterServer.GetAccount(BrokerAccount);
            lock (CounterServer.Sync) return Task.FromResult(new ResultInfo<List<ForQuoteInfo>>(0, "", account.ForQuotes.ToList()));
        }

        /// <summary>Sends an option exercise or abandon order for held option lots, and holds those lots.</summary>
        public Task<ResultInfo<string>> SendExecOrder(SendExecOrderArg arg)
        {
            if (!IsValid) return Task.FromResult(new ResultInfo<string>(-1, "交易账号未登录", null));
            if (arg == null || string.IsNullOrWhiteSpace(arg.Symbol) || arg.Quantity <= 0)
                return Task.FromResult(new ResultInfo<string>(-1, "行权数量必须大于0", null));
            var account = CounterServer.GetAccount(BrokerAccount);
            ExecOrderInfo exec;
            lock (CounterServer.Sync)
            {
                var position = account.Positions.Find(p => p.Symbol == arg.Symbol && p.PosSide == arg.PosSide);
                if (position == null || position.Position - position.Frozen < arg.Quantity)
                    return Task.FromResult(new ResultInfo<string>(-1, "可行权持仓不足", null));
                // The lots asked for are held, as a resting close holds them; no exercise cancel releases them.
                position.Frozen += arg.Quantity;
                exec = new ExecOrderInfo
                {
                    BrokerAccount = BrokerAccount,
                    OrderID = CounterServer.NextOrderId().ToString(),
                    Symbol = arg.Symbol,
                    Exchange = arg.Exchange,
                    Quantity = arg.Quantity,
                    ActionType = arg.ActionType,
                    OrderTime = DateTime.Now,
                    StatusMsg = "已报",
                };
                account.ExecOrders.Add(exec);
            }
            OnExecOrderChanged?.Invoke(BrokerAccount, exec);
            CounterServer.RaisePositions(account);
            return Task.FromResult(new ResultInfo<string>(0, "行权委托成功", exec.OrderID));
        }

        /// <summary>
        /// The monitoring-center login token the counter holds for the account (put in by the host
        /// or a test through CounterAccount.CFMMCToken); an error while it holds none.
        /// </summary>
        public Task<ResultInfo<CFMMCTradingAccount>> GetCFMMCTradingAccountToken()
        {
            if (!IsValid) return Task.FromResult(new ResultInfo<CFMMCTradingAccount>(-1, "交易账号未登录", null));
            var token = CounterServer.GetAccount(BrokerAccount).CFMMCToken;
            return Task.FromResult(token == null
                ? new ResultInfo<CFMMCTradingAccount>(-1, "监控中心令牌服务不可用", null)
                : new ResultInfo<CFMMCTradingAccount>(0, "", token));
        }

        /// <summary>Changes the account's login password at the counter from the password this caller logged in with.</summary>
        public Task<ResultInfo> UpdateUserPassword(string newPassword)
        {
            if (!IsValid) return Task.FromResult(NotLoggedIn());
            var result = CounterServer.UpdatePassword(BrokerAccount, AdapterCfg?.Password, newPassword);
            if (result.ErrorNo == 0 && AdapterCfg != null) AdapterCfg.Password = newPassword;
            return Task.FromResult(result);
        }

        /// <summary>
        /// Certificate requests are made before login: a caller that is not logged in is checked
        /// against the counter with its AdapterCfg account and password.
        /// </summary>
        private ResultInfo CheckCertCaller()
        {
            if (IsValid) return new ResultInfo(0, "");
            if (_disposed || BrokerAccount == null) return NotLoggedIn();
            return CounterServer.Login(BrokerAccount, AdapterCfg?.Password);
        }

        /// <summary>Enrols a security certificate for this terminal.</summary>
        public Task<ResultInfo> CertEnroll()
        {
            var check = CheckCertCaller();
            if (check.IsError) return Task.FromResult(check);
            var account = CounterServer.GetAccount(BrokerAccount);
            lock (CounterServer.Sync)
            {
                if (!string.IsNullOrEmpty(AdapterCfg?.PIN)) account.PIN = AdapterCfg.PIN;
                account.Certs.ForEach(c => c.IsCurrent = false);
                account.Certs.Add(new SMCertInfo
                {
                    CertID = Guid.NewGuid().ToString("N"),
                    DeviceID = Environment.MachineName,
                    CertStartTime = DateTime.Now,
                    CertExpireTime = DateTime.Now.AddYears(1),
                    IsCurrent = true,
                });
            }
            return Task.FromResult(new ResultInfo(0, "证书申请成功"));
        }

        /// <summary>The account's certificates; the answer comes back later, as over the network.</summary>
        public Task<ResultInfo<List<SMCertInfo>>> CertQuery() => Task.Run(() =>
        {
            if (!IsValid) return new ResultInfo<List<SMCertInfo>>(-1, "交易账号未登录", new List<SMCertInfo>());
            var account = CounterServer.GetAccount(BrokerAccount);
            lock (CounterServer.Sync) return new ResultInfo<List<SMCertInfo>>(0, "", account.Certs.ToList());
        });

        /// <summary>Extends the current certificate by a year.</summary>
        public Task<ResultInfo> CertDelay()
        {
            if (!IsValid) return Task.FromResult(NotLoggedIn());
            var account = CounterServer.GetAccount(BrokerAccount);
            lock (CounterServer.Sync)
            {
                var cert = account.Certs.Find(c => c.IsCurrent);
                if (cert == null) return Task.FromResult(new ResultInfo(-1, "本机无证书"));
                cert.CertExpireTime = cert.CertExpireTime.AddYears(1);
            }
            return Task.FromResult(new ResultInfo(0, "证书延期成功"));
        }

        public Task<ResultInfo> CertRevoke(string certID)
        {
            if (!IsValid) return Task.FromResult(NotLoggedIn());
            var account = CounterServer.GetAccount(BrokerAccount);
            lock (CounterServer.Sync)
            {
                if (account.Certs.RemoveAll(c => c.CertID == certID) == 0) return Task.FromResult(new ResultInfo(-1, "证书不存在"));
            }
            return Task.FromResult(new ResultInfo(0, "证书注销成功"));
        }

        public Task<ResultInfo> ResetPin(string pin)
        {
            var check = CheckCertCaller();
            if (check.IsError) return Task.FromResult(check);
            if (string.IsNullOrWhiteSpace(pin)) return Task.FromResult(new ResultInfo(-1, "PIN码不能为空"));
            CounterServer.GetAccount(BrokerAccount).PIN = pin;
            return Task.FromResult(new ResultInfo(0, "PIN码重置成功"));
        }

        internal void RaiseOrder(OrderInfo order) => OnOrderChanged?.Invoke(BrokerAccount, order);

        internal void RaiseTransaction(TransactionInfo trade) => OnTransactionChanged?.Invoke(BrokerAccount, trade.DeepCopy());

        internal void RaisePositions() => PositionsChanged?.Invoke(BrokerAccount);

        internal void RaiseAsset() => AssetChanged?.Invoke(BrokerAccount);

        internal void RaiseBankBroker() => OnBankBrokerChanged?.Invoke(BrokerAccount);

        public void Dispose()
        {
            if (_disposed) return;
            bool wasValid = IsValid;
            _disposed = true;
            CounterServer.Detach(this);
            if (wasValid) OnDisConnected?.Invoke(BrokerAccount, AdapterCfg?.Address);
        }
    }

    /// <summary>The logged-in trade callers; the first one added is the main caller.</summary>
    public static class TradeCallerManager
    {
        private static readonly object Sync = new object();
        private static readonly List<TradeCaller> Callers = new List<TradeCaller>();

        /// <summary>A caller was added (true) or removed (false) for the account.</summary>
        public static event Action<BrokerAccount, bool> TraderChanged;

        /// <summary>The main caller changed; the argument is the new main account's id, or null.</summary>
        public static event Action<string> MainTraderChanged;

        /// <summary>Raised with the old main caller just before the main caller changes.</summary>
        public static event Action<TradeCaller> TraderBeforeChanged;

        public static TradeCaller Main { get; private set; }

        public static TradeCaller Get(BrokerAccount account)
        {
            if (account == null) return null;
            lock (Sync) return Callers.Find(c => c.BrokerAccount == account);
        }

        public static int GetTradeCallersCount() { lock (Sync) return Callers.Count; }

        public static List<TradeCaller> GetTradeCallers() { lock (Sync) return Callers.ToList(); }

        public static void AddTradeCaller(TradeCaller caller)
        {
            if (caller == null) return;
            bool newMain;
            lock (Sync)
            {
                if (Callers.Contains(caller)) return;
                Callers.RemoveAll(c => c.BrokerAccount == caller.BrokerAccount);
                Callers.Add(caller);
                newMain = Main == null;
            }
            if (newMain) SetMain(caller);
            DataCenterManger.Track(caller.BrokerAccount);
            TraderChanged?.Invoke(caller.BrokerAccount, true);
        }

        /// <summary>Makes the account's caller the main one.</summary>
        public static void SetMain(TradeCaller caller)
        {
            TraderBeforeChanged?.Invoke(Main);
            Main = caller;
            MainTraderChanged?.Invoke(caller?.BrokerAccount?.AccountID);
        }

        /// <summary>Drops the member's use of the account's caller; the caller logs out when no member is left or when forced.</summary>
        public static void RemoveTradeCaller(BrokerAccount account, UseTraderMember member, bool force)
        {
            var caller = Get(account);
            if (caller == null) return;
            lock (Sync)
            {
                caller.UseMembers.Remove(member);
                if (!force && member != UseTraderMember.Unknown && caller.UseMembers.Count > 0) return;
                Callers.Remove(caller);
            }
            caller.Dispose();
            if (Main == caller) SetMain(GetTradeCallers().FirstOrDefault());
            TraderChanged?.Invoke(account, false);
        }
    }

    /// <summary>The multi-account list: accounts the user added, their group, name, multiple and share.</summary>
    public static class TradeAccountManager
    {
        private static readonly object Sync = new object();
        private static readonly List<TradeAccount> Accounts = new List<TradeAccount>();

        public static event Action<TradeAccount, MutliTradeAccountOperate> AccountChanged;

        /// <summary>Account, new group id, old group id.</summary>
        public static event Action<BrokerAccount, string, string> AccountGroupChanged;

        public static List<TradeAccount> GetAccounts() { lock (Sync) return Accounts.OrderBy(a => a.Sequence).ToList(); }

        /// <summary>The accounts of a group ("" for every account), optionally only logged-in ones, with or without the unticked ones.</summary>
        public static List<TradeAccount> GetAccounts(string groupID, bool? isLogined = null, bool includeUnavailable = false)
        {
            return GetAccounts().Where(a => (string.IsNullOrEmpty(groupID) || a.GroupID == groupID)
                && (isLogined == null || GetLoginStatus(a.BrokerAccount) == isLogined.Value)
                && (includeUnavailable || a.IsAvailable)).ToList();
        }

        public static List<TradeAccount> GetAccounts(TradeGroup group, bool onlyLogined = false, bool includeUnavailable = false)
            => group == null ? new List<TradeAccount>() : GetAccounts(group.GroupID, onlyLogined ? true : (bool?)null, includeUnavailable);

        public static TradeAccount GetAccount(BrokerAccount account)
        {
            lock (Sync) return Accounts.Find(a => a.BrokerAccount == account);
        }

        public static bool GetLoginStatus(BrokerAccount account) => TradeCallerManager.Get(account)?.IsValid == true;

        /// <summary>The account's user name, else its account id.</summary>
        public static string GetAccountName(BrokerAccount account)
        {
            var trade = GetAccount(account);
            return string.IsNullOrWhiteSpace(trade?.UserName) ? account?.AccountID : trade.UserName;
        }

        /// <summary>The counter name and account id, e.g. "SimNow-10001".</summary>
        public static string GetBrokerAccountName(BrokerAccount account)
        {
            if (account == null) return string.Empty;
            var counter = CompanyCollection.GetCounter(account);
            return counter == null ? account.AccountID : $"{counter.CounterName}-{account.AccountID}";
        }

        public static string GetFullAccountName(BrokerAccount account)
        {
            var trade = GetAccount(account);
            return string.IsNullOrWhiteSpace(trade?.UserName) ? GetBrokerAccountName(account) : $"{trade.UserName}({GetBrokerAccountName(account)})";
        }

        public static List<BrokerAccount> ToBrokerAccounts(IEnumerable<TradeAccount> accounts) => accounts?.Select(a => a.BrokerAccount).ToList() ?? new List<BrokerAccount>();

        public static ResultInfo AddAccount(TradeAccount account)
        {
            if (account?.BrokerAccount == null) return new ResultInfo(-1, "账户不能为空");
            lock (Sync)
            {
                if (Accounts.Exists(a => a.BrokerAccount == account.BrokerAccount)) return new ResultInfo(-1, "该账户已存在");
                account.Sequence = Accounts.Count == 0 ? 0 : Accounts.Max(a => a.Sequence) + 1;
                Accounts.Add(account);
            }
            AccountChanged?.Invoke(account, MutliTradeAccountOperate.AddAccount);
            return new ResultInfo(0, "添加成功");
        }

        public static ResultInfo Remove(BrokerAccount account)
        {
            TradeAccount removed;
            lock (Sync)
            {
                removed = Accounts.Find(a => a.BrokerAccount == account);
                if (removed == null) return new ResultInfo(-1, "账户不存在");
                Accounts.Remove(removed);
            }
            AccountChanged?.Invoke(removed, MutliTradeAccountOperate.Delete);
            return new ResultInfo(0, "");
        }

        public static ResultInfo Remove(TradeAccount account) => Remove(account?.BrokerAccount);

        private static void Edit(BrokerAccount account, Action<TradeAccount> change, MutliTradeAccountOperate op = MutliTradeAccountOperate.Edit)
        {
            TradeAccount trade;
            lock (Sync)
            {
                trade = Accounts.Find(a => a.BrokerAccount == account);
                if (trade == null) return;
                change(trade);
            }
            AccountChanged?.Invoke(trade, op);
        }

        public static ResultInfo SetAccountGroup(BrokerAccount account, string groupID)
        {
            string old = GetAccount(account)?.GroupID;
            if (old == null) return new ResultInfo(-1, "账户不存在");
            if (!string.IsNullOrEmpty(groupID) && !TradeGroupManager.Groups.Exists(g => g.GroupID == groupID)) return new ResultInfo(-1, "交易组不存在");
            Edit(account, a => a.GroupID = groupID ?? string.Empty, MutliTradeAccountOperate.AdjustGroup);
            AccountGroupChanged?.Invoke(account, groupID ?? string.Empty, old);
            return new ResultInfo(0, "");
        }

        public static void SetAccountUserName(BrokerAccount account, string name) => Edit(account, a => a.UserName = name);

        public static ResultInfo SetAccountUserOrderMultiple(BrokerAccount account, decimal multiple)
        {
            if (multiple < 0) return new ResultInfo(-1, "下单倍数不能小于0");
            if (GetAccount(account) == null) return new ResultInfo(-1, "账户不存在");
            Edit(account, a => a.OrderMultiple = multiple);
            return new ResultInfo(0, "");
        }

        public static ResultInfo SetAccountUserOrderShare(BrokerAccount account, int share)
        {
            if (share < 0) return new ResultInfo(-1, "分仓份额不能小于0");
            if (GetAccount(account) == null) return new ResultInfo(-1, "账户不存在");
            Edit(account, a => a.OrderShare = share);
            return new ResultInfo(0, "");
        }

        public static void SetAccountIsAvailable(List<BrokerAccount> accounts, bool available)
        {
            foreach (var account in accounts ?? new List<BrokerAccount>()) Edit(account, a => a.IsAvailable = available);
        }

        public static void SetAccounPassword(BrokerAccount account, string password) => Edit(account, a => a.BrokerAccount.Password = password);

        public static ResultInfo SetAccountApi(BrokerAccount account, int apiID)
        {
            if (GetAccount(account) == null) return new ResultInfo(-1, "账户不存在");
            Edit(account, a => a.BrokerAccount.ApiID = apiID);
            return new ResultInfo(0, "");
        }

        public static ResultInfo SetAccountCounter(BrokerAccount account, int counterID, int apiID)
        {
            if (GetAccount(account) == null) return new ResultInfo(-1, "账户不存在");
            Edit(account, a => { a.BrokerAccount.CounterID = counterID; a.BrokerAccount.ApiID = apiID; });
            return new ResultInfo(0, "");
        }

        /// <summary>Moves the account to the top of the list.</summary>
        public static void UpTop(BrokerAccount account)
        {
            Edit(account, a => a.Sequence = Accounts.Min(x => x.Sequence) - 1, MutliTradeAccountOperate.DragOver);
        }
    }

    /// <summary>The trade groups: named sets of accounts that order together by a strategy.</summary>
    public static class TradeGroupManager
    {
        private static int _seq;

        public static List<TradeGroup> Groups { get; } = new List<TradeGroup>();

        public static event Action<TradeGroup> AddTradeGroupEvent;
        public static event Action<TradeGroup> RemoveTradeGroupEvent;
        public static event Action<TradeGroup> UpdateGroupStrategyEvent;

        public static ResultInfo<TradeGroup> AddGroup(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return new ResultInfo<TradeGroup>(-1, "交易组名称不能为空", null);
            if (Groups.Exists(g => g.GroupName == name)) return new ResultInfo<TradeGroup>(-1, "交易组名称已存在", null);
            var group = new TradeGroup { GroupID = $"G{DateTime.Now:yyyyMMddHHmmss}{++_seq}", GroupName = name, OrderStrategy = TradeGroupStrategy.Replication };
            Groups.Add(group);
            AddTradeGroupEvent?.Invoke(group);
            return new ResultInfo<TradeGroup>(0, "创建成功", group);
        }

        /// <summary>Removes the group; its accounts move out of any group.</summary>
        public static ResultInfo RemoveGroup(string groupID)
        {
            var group = Groups.Find(g => g.GroupID == groupID);
            if (group == null) return new ResultInfo(-1, "交易组不存在");
            foreach (var account in TradeAccountManager.GetAccounts(groupID, null, true))
                TradeAccountManager.SetAccountGroup(account.BrokerAccount, string.Empty);
            Groups.Remove(group);
            RemoveTradeGroupEvent?.Invoke(group);
            return new ResultInfo(0, "");
        }

        public static void UpdateGroupStrategy(string groupID, TradeGroupStrategy strategy)
        {
            var group = Groups.Find(g => g.GroupID == groupID);
            if (group == null) return;
            group.OrderStrategy = strategy;
            UpdateGroupStrategyEvent?.Invoke(group);
        }

        public static void UpTop(string groupID)
        {
            var group = Groups.Find(g => g.GroupID == groupID);
            if (group == null) return;
            Groups.Remove(group);
            Groups.Insert(0, group);
        }

        /// <summary>True when every account of the group is logged in, false when none is, null otherwise.</summary>
        public static bool? GetLoginStatus(string groupID)
        {
            var accounts = TradeAccountManager.GetAccounts(groupID, null, true);
            int logged = accounts.Count(a => TradeAccountManager.GetLoginStatus(a.BrokerAccount));
            if (accounts.Count > 0 && logged == accounts.Count) return true;
            return logged == 0 ? false : (bool?)null;
        }

        public static bool IsAllAccountsChecked(string groupID) => TradeAccountManager.GetAccounts(groupID, null, true).All(a => a.IsAvailable);

        public static int GetOrderQuantity(string groupID, int volume, BrokerAccount account)
            => GetOrderQuantity(Groups.Find(g => g.GroupID == groupID), volume, TradeAccountManager.GetAccount(account));

        /// <summary>The lots one account of the group orders when the group orders the given lots.</summary>
        public static int GetOrderQuantity(TradeGroup group, int volume, TradeAccount account)
        {
            if (group == null || account == null || volume <= 0) return 0;
            var members = TradeAccountManager.GetAccounts(group.GroupID, true, false);
            int index = members.FindIndex(a => a.BrokerAccount == account.BrokerAccount);
            if (index < 0) return 0;
            double Balance(TradeAccount a) => DataCenterManger.AssestCenter.Get(a.BrokerAccount)?.CurrentBalance ?? 0d;
            switch (group.OrderStrategy)
            {
                case TradeGroupStrategy.Replication:
                    return (int)Math.Floor(volume * Math.Max(account.OrderMultiple, 0m));
                case TradeGroupStrategy.MultipleReplication:
                    return volume;
                case TradeGroupStrategy.ProportionReplication:
                {
                    double main = Balance(members[0]);
                    return main <= 0 ? 0 : (int)Math.Floor(volume * Balance(account) / main);
                }
                case TradeGroupStrategy.AverageSmart:
                    return Share(volume, members.Select(a => 1d).ToList(), index);
                case TradeGroupStrategy.PropotionSmart:
                    return Share(volume, members.Select(a => (double)Math.Max(a.OrderShare, 0)).ToList(), index);
                case TradeGroupStrategy.ProportionCustom:
                    return Share(volume, members.Select(Balance).ToList(), index);
                default:
                    return volume;
            }
        }

        /// <summary>Shares the total out by the weights: whole lots first, the rest to the largest remainders, earlier accounts first on ties.</summary>
        private static int Share(int total, List<double> weights, int index)
        {
            double sum = weights.Sum();
            if (sum <= 0) return 0;
            var exact = weights.Select(w => total * w / sum).ToList();
            var lots = exact.Select(e => (int)Math.Floor(e)).ToList();
            int left = total - lots.Sum();
            foreach (int i in Enumerable.Range(0, weights.Count).OrderByDescending(i => exact[i] - lots[i]).ThenBy(i => i).Take(left))
                lots[i]++;
            return lots[index];
        }
    }

    /// <summary>A yes/no answer of the trading calendar that can be awaited or read at once.</summary>
    public readonly struct TradeDayAnswer
    {
        private readonly bool _value;

        public TradeDayAnswer(bool value) { _value = value; }

        public System.Runtime.CompilerServices.TaskAwaiter<bool> GetAwaiter() => Task.FromResult(_value).GetAwaiter();

        public static implicit operator bool(TradeDayAnswer answer) => answer._value;
    }

    /// <summary>Trading calendar: weekdays are trading days.</summary>
    public static class TradeDate
    {
        public static TradeDayAnswer IsTradeDay(DateTime date) => new TradeDayAnswer(date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday);

        /// <summary>The last trading day before the date.</summary>
        public static Task<ResultInfo<DateTime>> GetLastTradeDay(DateTime date)
        {
            var day = date.Date.AddDays(-1);
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday) day = day.AddDays(-1);
            return Task.FromResult(new ResultInfo<DateTime>(0, "", day));
        }

        /// <summary>The calendar date a trading-session time falls on: night-session times belong to the evening before.</summary>
        public static Task<DateTime> GetNatureDate(DateTime time) => Task.FromResult(time);
    }
}

namespace Flight.TradeCenter
{
    /// <summary>The user's personal-center settings, by setting path such as "basic_set/trade_safe/lock_trade".</summary>
    public sealed class personal_center
    {
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> _values = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

        public static personal_center instance { get; } = new personal_center();

        /// <summary>The stored value, or null when the setting was never made.</summary>
        public string GetValue(string path) => _values.TryGetValue(path, out var v) ? v : null;

        public void SetValue(string path, string value) => _values[path] = value;
    }
}

namespace Hevo.Core.DataModel
{
    /// <summary>The login token of the futures market monitoring center for one account.</summary>
    public class CFMMCTradingAccount
    {
        public string ParticipantID { get; set; }
        public string AccountID { get; set; }
        public string KeyID { get; set; }
        public string Token { get; set; }
    }
}
