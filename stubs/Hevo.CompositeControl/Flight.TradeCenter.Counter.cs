// Stand-in for the absent host platform: the broker's trading counter that the host's
// TradeCaller connects to. It is an in-memory counter: it keeps the orders the module sends,
// fills a resting order when a quote put in through OnQuote crosses its price, keeps positions,
// trades, funds, bank transfers (checked against the bank's password), settlement statements and
// the login password (which it can change) per account, and reports every change back through
// the TradeCaller events. It holds nothing the module, the host or a test did not put in: funds
// come from deposits and transfers, bank accounts from AddBank, margin and fee rates from the
// account's MarginRates and Commissions, statements from PutSettlement, the monitoring-center
// login token from CFMMCToken.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Flight.Base;
using Flight.Sdk.BusinessControls;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;

namespace Flight.TradeCenter
{
    /// <summary>One account at the counter.</summary>
    public class CounterAccount
    {
        internal readonly List<OrderInfo> Orders = new List<OrderInfo>();
        internal readonly List<TransactionInfo> Trades = new List<TransactionInfo>();
        internal readonly List<PositionInfo> Positions = new List<PositionInfo>();
        internal readonly List<TransferSerial> Transfers = new List<TransferSerial>();
        internal readonly List<ForQuoteInfo> ForQuotes = new List<ForQuoteInfo>();
        internal readonly List<ExecOrderInfo> ExecOrders = new List<ExecOrderInfo>();
        internal readonly List<SMCertInfo> Certs = new List<SMCertInfo>();
        internal readonly Dictionary<string, double> BankBalances = new Dictionary<string, double>();
        internal readonly Dictionary<string, string> BankPasswords = new Dictionary<string, string>();
        internal readonly Dictionary<string, int> FrozenToday = new Dictionary<string, int>();
        /// <summary>What each working open order holds, by order id: margin, or a bought option's premium.</summary>
        internal readonly Dictionary<string, double> OrderMargins = new Dictionary<string, double>();

        internal CounterAccount(BrokerAccount account)
        {
            BrokerAccount = account;
            Asset = new AssetInfo { BrokerAccount = account };
        }

        public BrokerAccount BrokerAccount { get; }

        /// <summary>The login password the counter checks fund transfers against; set at the first login.</summary>
        public string Password { get; internal set; }

        public string PIN { get; internal set; }

        internal AssetInfo Asset { get; }

        /// <summary>Bank accounts signed to this futures account.</summary>
        public List<ContractBank> Banks { get; } = new List<ContractBank>();

        /// <summary>Settlement statements by trading day (yyyyMMdd).</summary>
        public Dictionary<int, string> Settlements { get; } = new Dictionary<int, string>();

        /// <summary>The trading day whose statement was confirmed, or -1.</summary>
        public int SettlementConfirmDay { get; set; } = -1;

        /// <summary>Margin ratio by variety code (fraction of the contract value).</summary>
        public Dictionary<string, double> MarginRates { get; } = new Dictionary<string, double>();

        /// <summary>Fee per lot by variety code.</summary>
        public Dictionary<string, double> Commissions { get; } = new Dictionary<string, double>();

        /// <summary>Broker notices shown after login.</summary>
        public List<string> Notices { get; } = new List<string>();

        public DateTime OpenDate { get; set; } = DateTime.Today;

        /// <summary>The futures market monitoring center's login token of the account, or null.</summary>
        public Hevo.Core.DataModel.CFMMCTradingAccount CFMMCToken { get; set; }

        /// <summary>Money already in the account at the start of the trading day.</summary>
        public void Deposit(double amount)
        {
            lock (CounterServer.Sync)
            {
                Asset.PreBalance += amount;
                CounterServer.Recalculate(this);
            }
            CounterServer.RaiseAsset(this);
        }

        /// <summary>Signs a bank account to this account, with its balance and the password the bank checks.</summary>
        public void AddBank(ContractBank bank, double balance, string password)
        {
            lock (CounterServer.Sync)
            {
                Banks.Add(bank);
                BankBalances[bank.BankAccount] = balance;
                BankPasswords[bank.BankAccount] = password;
            }
        }

        public void PutSettlement(int tradingDay, string text)
        {
            lock (CounterServer.Sync) Settlements[tradingDay] = text;
        }
    }

    /// <summary>The in-memory trading counter shared by every TradeCaller.</summary>
    public static class CounterServer
    {
        internal static readonly object Sync = new object();
        private static readonly Dictionary<BrokerAccount, CounterAccount> Accounts = new Dictionary<BrokerAccount, CounterAccount>();
        private static readonly Dictionary<string, (double Bid, double Ask)> LastQuotes = new Dictionary<string, (double, double)>();
        private static readonly List<TradeCaller> Callers = new List<TradeCaller>();
        private static int _orderSeq, _tradeSeq, _serialSeq;

        /// <summary>The account's state at the counter, made on first use.</summary>
        public static CounterAccount GetAccount(BrokerAccount account)
        {
            lock (Sync)
            {
                if (!Accounts.TryGetValue(account, out var state))
                    Accounts[account] = state = new CounterAccount(account.DeepCopy());
                return state;
            }
        }

        internal static void Attach(TradeCaller caller) { lock (Sync) if (!Callers.Contains(caller)) Callers.Add(caller); }

        internal static void Detach(TradeCaller caller) { lock (Sync) Callers.Remove(caller); }

        private static List<TradeCaller> CallersOf(BrokerAccount account)
        {
            lock (Sync) return Callers.Where(c => c.IsValid && c.BrokerAccount == account).ToList();
        }

        /// <summary>Checks a login: the account and password must be filled in.</summary>
        internal static ResultInfo Login(BrokerAccount account, string password)
        {
            if (account == null || string.IsNullOrWhiteSpace(account.AccountID))
                return new ResultInfo(-1, "资金账号不能为空");
            if (string.IsNullOrWhiteSpace(password))
                return new ResultInfo(-1, "交易密码不能为空");
            var state = GetAccount(account);
            lock (Sync)
            {
                if (state.Password == null) state.Password = password;
                else if (state.Password != password) return new ResultInfo(-1, "资金账号或密码错误");
            }
            return new ResultInfo(0, "登录成功");
        }

        /// <summary>Changes the login password: the old password must be the counter's.</summary>
        internal static ResultInfo UpdatePassword(BrokerAccount account, string oldPassword, string newPassword)
        {
            if (string.IsNullOrWhiteSpace(newPassword))
                return new ResultInfo(-1, "新密码不能为空");
            var state = GetAccount(account);
            lock (Sync)
            {
                if (state.Password != oldPassword) return new ResultInfo(-1, "原密码错误");
                state.Password = newPassword;
            }
            return new ResultInfo(0, "密码修改成功");
        }

        /// <summary>The best bid and ask of a contract: resting orders that they cross are filled.</summary>
        public static void OnQuote(string symbol, double bid1, double ask1)
        {
            List<CounterAccount> touched;
            lock (Sync)
            {
                LastQuotes[symbol] = (bid1, ask1);
                touched = Accounts.Values.Where(a => a.Orders.Any(o => o.Symbol == symbol && o.IsOpen())).ToList();
            }
            foreach (var account in touched)
            {
                foreach (var order in OpenOrders(account, symbol))
                    TryFill(account, order);
            }
            foreach (var account in Accounts.Values.ToList().Where(a => a.Positions.Any(p => p.Symbol == symbol)))
            {
                lock (Sync) Recalculate(account);
                RaisePositions(account);
                RaiseAsset(account);
            }
        }

        private static List<OrderInfo> OpenOrders(CounterAccount account, string symbol)
        {
            lock (Sync) return account.Orders.Where(o => o.Symbol == symbol && o.IsOpen()).ToList();
        }

        internal static double TradeUnit(string symbol)
        {
            var code = new Ths.Sdk.Code_F(symbol);
            return QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out var v) && v.TradeUnit > 0 ? v.TradeUnit : 1d;
        }

        internal static double MarginFor(CounterAccount account, string symbol, double price, int volume)
        {
            string variety = new Ths.Sdk.Code_F(symbol).GetVarietyCode();
            double rate = account.MarginRates.TryGetValue(variety, out var r) ? r : 0d;
            return price * TradeUnit(symbol) * volume * rate;
        }

        /// <summary>What an open order holds while it works: a bought option's premium, otherwise margin.</summary>
        private static double OpenHold(CounterAccount account, string symbol, OrderSide side, double price, int volume)
            => side == OrderSide.Buy && new Ths.Sdk.Code_F(symbol).ProductClass == ProductClass.Option
                ? price * TradeUnit(symbol) * volume
                : MarginFor(account, symbol, price, volume);

        internal static double CommissionFor(CounterAccount account, string symbol, int volume)
        {
            string variety = new Ths.Sdk.Code_F(symbol).GetVarietyCode();
            return (account.Commissions.TryGetValue(variety, out var c) ? c : 0d) * volume;
        }

        private static PosSide ClosedSide(OrderSide side) => side == OrderSide.Buy ? PosSide.Short : PosSide.Long;

        private static PositionInfo FindPosition(CounterAccount account, string symbol, PosSide side, HedgeFlag hedge)
            => account.Positions.Find(p => p.Symbol == symbol && p.PosSide == side && p.HedgeFlag == hedge);

        private static string Key(PositionInfo p) => $"{p.Symbol}|{p.PosSide}|{p.HedgeFlag}";

        internal static ResultInfo<string> SendOrder(BrokerAccount brokerAccount, SendOrderArg arg, string parentOrderID)
        {
            if (arg == null || string.IsNullOrWhiteSpace(arg.Symbol))
                return new ResultInfo<string>(-1, "合约代码不能为空", null);
            if (arg.Quantity <= 0)
                return new ResultInfo<string>(-1, "委托数量必须大于0", null);
            var account = GetAccount(brokerAccount);
            OrderInfo order;
            lock (Sync)
            {
                LastQuotes.TryGetValue(arg.Symbol, out var quote);
                double refPrice = arg.Price > 0 ? arg.Price : (arg.OrderSide == OrderSide.Buy ? quote.Ask : quote.Bid);
                if (refPrice <= 0)
                    return new ResultInfo<string>(-1, "无有效委托价格", null);
                double hold = 0d;
                if (arg.Offset == Offset.Open)
                {
                    hold = OpenHold(account, arg.Symbol, arg.OrderSide, refPrice, arg.Quantity);
                    double fee = CommissionFor(account, arg.Symbol, arg.Quantity);
                    if (hold + fee > 0 && hold + fee > account.Asset.Available)
                        return new ResultInfo<string>(-1, "可用资金不足", null);
                }
                else
                {
                    var position = FindPosition(account, arg.Symbol, ClosedSide(arg.OrderSide), arg.HedgeFlag);
                    int available = position == null ? 0 : position.Position - position.Frozen;
                    int availableToday = position == null ? 0 : position.TodayPositon - Frozen(account, position);
                    if (arg.Quantity > available || (arg.Offset == Offset.CloseToday && arg.Quantity > availableToday))
                        return new ResultInfo<string>(-1, "可平仓位不足", null);
                    position.Frozen += arg.Quantity;
                    if (arg.Offset == Offset.CloseToday) account.FrozenToday[Key(position)] = Frozen(account, position) + arg.Quantity;
                    position.TodayEnablePosition = position.TodayPositon - Frozen(account, position);
                }
                order = new OrderInfo
                {
                    BrokerAccount = account.BrokerAccount,
                    OrderID = (++_orderSeq).ToString(CultureInfo.InvariantCulture),
                    ParentOrderID = parentOrderID,
                    ConfirmID = _orderSeq.ToString(CultureInfo.InvariantCulture),
                    OrderRef = _orderSeq.ToString(CultureInfo.InvariantCulture),
                    Symbol = arg.Symbol,
                    Exchange = arg.Exchange,
                    ProductClass = new Ths.Sdk.Code_F(arg.Symbol).ProductClass,
                    OrderSide = arg.OrderSide,
                    Offset = arg.Offset,
                    OrderType = arg.OrderType,
                    HedgeFlag = arg.HedgeFlag,
                    Price = arg.Price,
                    Quantity = arg.Quantity,
                    Status = OrderStatus.NoTradeQueueing,
                    OrderTime = DateTime.Now,
                };
                if (order.Offset == Offset.Open)
                    account.OrderMargins[order.OrderID] = hold;
                account.Orders.Add(order);
                Recalculate(account);
            }
            RaiseOrder(account, order);
            RaisePositions(account);
            RaiseAsset(account);
            TryFill(account, order);
            return new ResultInfo<string>(0, "委托成功", order.OrderID);
        }

        /// <summary>Moves a working order to a new price; it fills when the last quote crosses it.</summary>
        internal static ResultInfo AlterPrice(BrokerAccount brokerAccount, string orderID, double price)
        {
            var account = GetAccount(brokerAccount);
            OrderInfo order;
            lock (Sync)
            {
                order = account.Orders.Find(o => o.OrderID == orderID);
                if (order == null || !order.IsOpen())
                    return new ResultInfo(-1, "委托不存在或已结束");
                order.Price = price;
                if (order.Offset == Offset.Open)
                    account.OrderMargins[order.OrderID] = OpenHold(account, order.Symbol, order.OrderSide, price, order.Quantity - order.Filled);
                Recalculate(account);
            }
            RaiseOrder(account, order);
            RaiseAsset(account);
            TryFill(account, order);
            return new ResultInfo(0, "改价成功");
        }

        private static int Frozen(CounterAccount account, PositionInfo p) => account.FrozenToday.TryGetValue(Key(p), out int f) ? f : 0;

        internal static ResultInfo CancelOrder(BrokerAccount brokerAccount, string orderID)
        {
            var account = GetAccount(brokerAccount);
            OrderInfo order;
            lock (Sync)
            {
                order = account.Orders.Find(o => o.OrderID == orderID);
                if (order == null)
                    return new ResultInfo(-1, "委托不存在");
                if (!order.IsOpen())
                    return new ResultInfo(-1, "委托已成交或已撤销");
                order.Status = OrderStatus.Canceled;
                Release(account, order, order.Quantity - order.Filled);
                Recalculate(account);
            }
            RaiseOrder(account, order);
            RaisePositions(account);
            RaiseAsset(account);
            return new ResultInfo(0, "撤单成功");
        }

        /// <summary>Gives back what a working order held: frozen lots of a close, frozen margin of an open.</summary>
        private static void Release(CounterAccount account, OrderInfo order, int volume)
        {
            if (order.Offset == Offset.Open)
            {
                account.OrderMargins.Remove(order.OrderID);
                return;
            }
            var position = FindPosition(account, order.Symbol, ClosedSide(order.OrderSide), order.HedgeFlag);
            if (position == null) return;
            position.Frozen = Math.Max(0, position.Frozen - volume);
            if (order.Offset == Offset.CloseToday)
                account.FrozenToday[Key(position)] = Math.Max(0, Frozen(account, position) - volume);
            position.TodayEnablePosition = position.TodayPositon - Frozen(account, position);
        }

        private static void TryFill(CounterAccount account, OrderInfo order)
        {
            TransactionInfo trade;
            lock (Sync)
            {
                if (!order.IsOpen() || !LastQuotes.TryGetValue(order.Symbol, out var quote)) return;
                double price;
                if (order.OrderSide == OrderSide.Buy)
                {
                    if (quote.Ask <= 0 || (order.Price > 0 && order.Price < quote.Ask)) return;
                    price = quote.Ask;
                }
                else
                {
                    if (quote.Bid <= 0 || (order.Price > 0 && order.Price > quote.Bid)) return;
                    price = quote.Bid;
                }
                int volume = order.Quantity - order.Filled;
                Release(account, order, volume);
                order.Filled += volume;
                order.Status = OrderStatus.AllTraded;
                trade = new TransactionInfo
                {
                    BrokerAccount = account.BrokerAccount,
                    ExecutionID = (++_tradeSeq).ToString(CultureInfo.InvariantCulture),
                    OrderID = order.OrderID,
                    ParentOrderID = order.ParentOrderID,
                    ConfirmID = order.ConfirmID,
                    Symbol = order.Symbol,
                    Exchange = order.Exchange,
                    ProductClass = order.ProductClass,
                    OrderSide = order.OrderSide,
                    Offset = order.Offset,
                    HedgeFlag = order.HedgeFlag,
                    Price = price,
                    Volume = volume,
                    Fee = CommissionFor(account, order.Symbol, volume),
                    ExecutionTime = DateTime.Now,
                };
                trade.CloseProfit = ApplyTrade(account, trade);
                account.Asset.Commission += trade.Fee;
                account.Trades.Add(trade);
                Recalculate(account);
            }
            foreach (var caller in CallersOf(account.BrokerAccount)) caller.RaiseTransaction(trade);
            RaiseOrder(account, order);
            RaisePositions(account);
            RaiseAsset(account);
        }

        /// <summary>
        /// Opens or closes position lots for a fill and returns the close profit. An option's fill
        /// moves its premium instead: a buy pays it, a sell receives it, and a close books no profit.
        /// </summary>
        private static double ApplyTrade(CounterAccount account, TransactionInfo trade)
        {
            double unit = TradeUnit(trade.Symbol);
            bool option = trade.ProductClass == ProductClass.Option;
            if (option) account.Asset.Premium += trade.Price * unit * trade.Volume * (trade.OrderSide == OrderSide.Sell ? 1 : -1);
            if (trade.Offset == Offset.Open)
            {
                var side = trade.OrderSide == OrderSide.Buy ? PosSide.Long : PosSide.Short;
                var position = FindPosition(account, trade.Symbol, side, trade.HedgeFlag);
                if (position == null)
                {
                    position = new PositionInfo
                    {
                        BrokerAccount = account.BrokerAccount,
                        Symbol = trade.Symbol,
                        Exchange = trade.Exchange,
                        ProductClass = trade.ProductClass,
                        PosSide = side,
                        HedgeFlag = trade.HedgeFlag,
                    };
                    account.Positions.Add(position);
                }
                double cost = position.OpenAvgPrice * position.Position + trade.Price * trade.Volume;
                position.Position += trade.Volume;
                position.TodayPositon += trade.Volume;
                position.OpenAvgPrice = cost / position.Position;
                position.HoldAvgPrice = position.OpenAvgPrice;
                position.TodayEnablePosition = position.TodayPositon - Frozen(account, position);
                return 0d;
            }
            var closed = FindPosition(account, trade.Symbol, ClosedSide(trade.OrderSide), trade.HedgeFlag);
            if (closed == null) return 0d;
            int volume = Math.Min(trade.Volume, closed.Position);
            double sign = closed.PosSide == PosSide.Long ? 1 : -1;
            double profit = option ? 0d : (trade.Price - closed.OpenAvgPrice) * volume * unit * sign;
            int yesterday = closed.Position - closed.TodayPositon;
            int fromToday = trade.Offset == Offset.CloseToday ? volume : Math.Max(0, volume - yesterday);
            closed.Position -= volume;
            closed.TodayPositon -= Math.Min(fromToday, closed.TodayPositon);
            closed.DropIncome += profit;
            closed.TodayEnablePosition = closed.TodayPositon - Frozen(account, closed);
            if (closed.Position == 0)
            {
                account.Positions.Remove(closed);
                account.FrozenToday.Remove(Key(closed));
            }
            account.Asset.CloseProfit += profit;
            return profit;
        }

        /// <summary>
        /// Marks positions to the last quote and recomputes the funds. A held option posts no
        /// margin, and no option adds floating profit: its value at the quote is the option balance.
        /// </summary>
        internal static void Recalculate(CounterAccount account)
        {
            var asset = account.Asset;
            double floating = 0, margin = 0, optionValue = 0;
            foreach (var p in account.Positions)
            {
                double unit = TradeUnit(p.Symbol);
                double mark = p.OpenAvgPrice;
                bool option = p.ProductClass == ProductClass.Option;
                if (LastQuotes.TryGetValue(p.Symbol, out var q) && q.Bid > 0 && q.Ask > 0) mark = (q.Bid + q.Ask) / 2;
                p.DropIncomeFloat = (mark - p.OpenAvgPrice) * p.Position * unit * (p.PosSide == PosSide.Long ? 1 : -1);
                p.MarketValue = mark * p.Position * unit;
                p.Margin = option && p.PosSide == PosSide.Long ? 0d : MarginFor(account, p.Symbol, p.OpenAvgPrice, p.Position);
                p.PositionInfoEx.ProfitRatio = p.Margin > 0 ? p.DropIncomeFloat / p.Margin : 0;
                if (option) optionValue += p.MarketValue * (p.PosSide == PosSide.Long ? 1 : -1);
                else floating += p.DropIncomeFloat;
                margin += p.Margin;
            }
            double frozenMargin = 0, frozenPremium = 0, frozenFee = 0;
            foreach (var o in account.Orders.Where(o => o.IsOpen() && o.Offset == Offset.Open))
            {
                double held = account.OrderMargins.TryGetValue(o.OrderID, out var m) ? m : 0d;
                if (o.ProductClass == ProductClass.Option && o.OrderSide == OrderSide.Buy) frozenPremium += held;
                else frozenMargin += held;
                frozenFee += CommissionFor(account, o.Symbol, o.Quantity - o.Filled);
            }
            asset.DropIncome = floating;
            asset.Margin = margin;
            asset.FrozenMargin = frozenMargin;
            asset.FrozenBalance = frozenPremium;
            asset.FrozenCommission = frozenFee;
            asset.OptionBalance = optionValue;
            asset.CurrentBalance = asset.PreBalance + asset.InBalance - asset.OutBalance + asset.CloseProfit + floating - asset.Commission + asset.Premium;
            asset.MarketValue = asset.CurrentBalance + optionValue;
            asset.Available = asset.CurrentBalance - margin - frozenMargin - frozenPremium - frozenFee - Math.Max(0, floating);
            asset.Withdraw = Math.Max(0, asset.Available);
        }

        internal static ResultInfo Transfer(BrokerAccount brokerAccount, BankBrokerTransferArg arg, bool bankToFutures)
        {
            var account = GetAccount(brokerAccount);
            TransferSerial serial;
            lock (Sync)
            {
                var bank = account.Banks.Find(b => b.BankID == arg.BankID && (string.IsNullOrEmpty(arg.BankAccount) || b.BankAccount == arg.BankAccount));
                if (bank == null)
                    return new ResultInfo(-1, "未签约该银行");
                if (arg.BankPassword != account.BankPasswords[bank.BankAccount])
                    return new ResultInfo(-1, "银行密码错误");
                if (string.IsNullOrEmpty(arg.FundPassword) || arg.FundPassword != account.Password)
                    return new ResultInfo(-1, "资金密码错误");
                if (arg.TradeAmount <= 0)
                    return new ResultInfo(-1, "转账金额必须大于0");
                double bankBalance = account.BankBalances.TryGetValue(bank.BankAccount, out var b) ? b : 0d;
                if (bankToFutures && arg.TradeAmount > bankBalance)
                    return new ResultInfo(-1, "银行余额不足");
                if (!bankToFutures && arg.TradeAmount > account.Asset.Withdraw)
                    return new ResultInfo(-1, "可取资金不足");
                account.BankBalances[bank.BankAccount] = bankBalance + (bankToFutures ? -arg.TradeAmount : arg.TradeAmount);
                if (bankToFutures) account.Asset.InBalance += arg.TradeAmount;
                else account.Asset.OutBalance += arg.TradeAmount;
                serial = new TransferSerial
                {
                    PlateSerialID = ++_serialSeq,
                    TradeTime = DateTime.Now,
                    TransferType = bankToFutures ? TransferType.BankToFuture : TransferType.FutureToBank,
                    BankID = bank.BankID,
                    BankName = bank.BankName,
                    BankAccount = bank.BankAccount,
                    TradeAmount = arg.TradeAmount,
                    ErrorMsg = "成功",
                };
                account.Transfers.Add(serial);
                Recalculate(account);
            }
            foreach (var caller in CallersOf(brokerAccount)) caller.RaiseBankBroker();
            RaiseAsset(account);
            return new ResultInfo(0, "转账成功");
        }

        internal static ResultInfo<double> BankBalance(BrokerAccount brokerAccount, GetBankBalanceArg arg)
        {
            var account = GetAccount(brokerAccount);
            lock (Sync)
            {
                var bank = account.Banks.Find(b => b.BankID == arg.BankID && (string.IsNullOrEmpty(arg.BankAccount) || b.BankAccount == arg.BankAccount));
                if (bank == null)
                    return new ResultInfo<double>(-1, "未签约该银行", 0d);
                if (arg.BankPassword != account.BankPasswords[bank.BankAccount])
                    return new ResultInfo<double>(-1, "银行密码错误", 0d);
                return new ResultInfo<double>(0, "查询成功", account.BankBalances.TryGetValue(bank.BankAccount, out var b) ? b : 0d);
            }
        }

        internal static void RaiseOrder(CounterAccount account, OrderInfo order)
        {
            var copy = order.DeepCopy();
            foreach (var caller in CallersOf(account.BrokerAccount)) caller.RaiseOrder(copy);
        }

        internal static void RaisePositions(CounterAccount account)
        {
            foreach (var caller in CallersOf(account.BrokerAccount)) caller.RaisePositions();
        }

        internal static void RaiseAsset(CounterAccount account)
        {
            foreach (var caller in CallersOf(account.BrokerAccount)) caller.RaiseAsset();
        }

        internal static List<OrderInfo> OrdersOf(BrokerAccount account) { var s = GetAccount(account); lock (Sync) return s.Orders.Select(o => o.DeepCopy()).ToList(); }

        internal static List<TransactionInfo> TradesOf(BrokerAccount account) { var s = GetAccount(account); lock (Sync) return s.Trades.Select(t => t.DeepCopy()).ToList(); }

        internal static List<PositionInfo> PositionsOf(BrokerAccount account) { var s = GetAccount(account); lock (Sync) return s.Positions.Select(p => p.DeepCopy()).ToList(); }

        internal static AssetInfo AssetOf(BrokerAccount account)
        {
            var s = GetAccount(account);
            lock (Sync)
            {
                var a = (AssetInfo)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(s.Asset, null);
                return a;
            }
        }

        internal static int NextOrderId() { lock (Sync) return ++_orderSeq; }
    }
}
