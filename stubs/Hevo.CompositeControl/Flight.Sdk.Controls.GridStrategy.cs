// Stand-in for the absent host platform: the host's grid strategy (Flight.Sdk.Controls). From a
// base price it buys each time the price falls by LongPoint ticks from the last fill and sells
// each time it rises by ShortPoint ticks, within MaxPosition lots, and stops on its stop
// configuration, after RunTimes round trips, or on request. GridStrategy trades live through a
// TradeCaller on the quotes the host puts in; GridStrategyTest replays history prices.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Flight.Base;
using Flight.Quote;
using Flight.TradeCenter;
using Flight.TradeCenter.Strategy;
using Flight.TradeCenter.Strategy.StrategyClass;
using Flight.TradeCore;

namespace Flight.Sdk.Controls
{
    public enum StrategyStopType
    {
        /// <summary>Loss or profit in ticks per lot held.</summary>
        [Description("按点数")] StopUnit = 1,
        /// <summary>Loss or profit in money.</summary>
        [Description("按金额")] StopAmount = 2,
        /// <summary>Loss or profit price levels.</summary>
        [Description("按价格")] StopPrice = 3,
    }

    public class StrategyStopConfig
    {
        public StrategyStopType StopType { get; set; }
        public double StopLossValue { get; set; }
        public double StopProfitValue { get; set; }
    }

    public class GridStrategyConfig
    {
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
        /// <summary>The side of the first order, placed at OpenPrice.</summary>
        public OrderSide OpenOrderSide { get; set; }
        public double OpenPrice { get; set; }
        public OrderType OrderType { get; set; }
        /// <summary>Ticks the price falls from the last fill before the grid buys.</summary>
        public int LongPoint { get; set; }
        /// <summary>Ticks the price rises from the last fill before the grid sells.</summary>
        public int ShortPoint { get; set; }
        public int Volume { get; set; }
        public int MaxPosition { get; set; }
        /// <summary>Round trips before the strategy stops; 0 runs until stopped.</summary>
        public int RunTimes { get; set; }
        public StrategyStopConfig StopConfig { get; set; } = new StrategyStopConfig();
        /// <summary>Whether the position is closed when the session ends.</summary>
        public bool AutoClose { get; set; }
    }

    /// <summary>The grid rules on a stream of prices, whoever executes the orders.</summary>
    internal sealed class GridEngine
    {
        private readonly GridStrategyConfig _config;
        private readonly double _step, _unit;
        private double _lastFill;
        private double _avgPrice;
        private int _closedLots;
        private bool _started;

        internal GridEngine(GridStrategyConfig config)
        {
            _config = config;
            var code = new Ths.Sdk.Code_F(config.Symbol);
            QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out var variety);
            _step = variety != null && variety.PriceStep > 0 ? variety.PriceStep : 1d;
            _unit = variety != null && variety.TradeUnit > 0 ? variety.TradeUnit * Math.Max(variety.BidUnit, 1) : 1d;
        }

        /// <summary>Signed lots held: long positive, short negative.</summary>
        internal int Net { get; private set; }

        internal StrategyRunningInfo Info { get; } = new StrategyRunningInfo();

        internal List<TradeDeatilInfo> Trades { get; } = new List<TradeDeatilInfo>();

        /// <summary>The order the grid wants at this price, if any: side and lots.</summary>
        internal (OrderSide Side, int Lots)? Decide(double price)
        {
            if (!_started)
            {
                bool reached = _config.OpenOrderSide == OrderSide.Buy ? price <= _config.OpenPrice : price >= _config.OpenPrice;
                return reached ? (_config.OpenOrderSide, _config.Volume) : ((OrderSide, int)?)null;
            }
            if (price <= _lastFill - _config.LongPoint * _step && Net + _config.Volume <= _config.MaxPosition)
                return (OrderSide.Buy, _config.Volume);
            if (price >= _lastFill + _config.ShortPoint * _step && -(Net - _config.Volume) <= _config.MaxPosition)
                return (OrderSide.Sell, _config.Volume);
            return null;
        }

        /// <summary>Offset of an order of the side: it closes what is held on the other side first.</summary>
        internal Offset OffsetFor(OrderSide side) => side == OrderSide.Buy ? (Net < 0 ? Offset.Close : Offset.Open) : (Net > 0 ? Offset.Close : Offset.Open);

        /// <summary>Applies a fill and returns true when a round trip finished.</summary>
        internal bool Fill(OrderSide side, int lots, double price, double fee, DateTime time)
        {
            _started = true;
            _lastFill = price;
            int signed = side == OrderSide.Buy ? lots : -lots;
            double closeProfit = 0;
            var offset = OffsetFor(side);
            if (offset == Offset.Close)
            {
                int closing = Math.Min(lots, Math.Abs(Net));
                closeProfit = (price - _avgPrice) * closing * _unit * Math.Sign(Net);
                _closedLots += closing;
                Net += side == OrderSide.Buy ? closing : -closing;
                if (Net == 0) _avgPrice = 0;
            }
            else
            {
                _avgPrice = (_avgPrice * Math.Abs(Net) + price * lots) / (Math.Abs(Net) + lots);
                Net += signed;
            }
            var profit = Info.ProfitInfo;
            profit.CloseProfit += closeProfit - fee;
            profit.CloseProfitUnit = _closedLots > 0 ? profit.CloseProfit / _closedLots : 0;
            Trades.Add(new TradeDeatilInfo { ExecutionTime = time, OrderSide = side, Offset = offset, Price = price, Volume = lots, Fee = fee, CloseProfit = closeProfit });
            bool roundTrip = offset == Offset.Close;
            if (roundTrip) Info.TradeCount++;
            return roundTrip;
        }

        /// <summary>Marks the held lots to the price.</summary>
        internal void Mark(double price)
        {
            var profit = Info.ProfitInfo;
            profit.PositionProfit = Net == 0 ? 0 : (price - _avgPrice) * Net * _unit;
            profit.PositionProfitUnit = Net == 0 ? 0 : profit.PositionProfit / Math.Abs(Net) / _unit / _step;
        }

        /// <summary>Whether the stop configuration is met at the price.</summary>
        internal bool StopReached(double price)
        {
            var stop = _config.StopConfig;
            if (stop == null) return false;
            var profit = Info.ProfitInfo;
            switch (stop.StopType)
            {
                case StrategyStopType.StopUnit:
                    if (Net == 0) return false;
                    double ticks = (price - _avgPrice) / _step * Math.Sign(Net);
                    return (stop.StopLossValue > 0 && -ticks >= stop.StopLossValue) || (stop.StopProfitValue > 0 && ticks >= stop.StopProfitValue);
                case StrategyStopType.StopAmount:
                    double total = profit.CloseProfit + profit.PositionProfit;
                    return (stop.StopLossValue > 0 && -total >= stop.StopLossValue) || (stop.StopProfitValue > 0 && total >= stop.StopProfitValue);
                case StrategyStopType.StopPrice:
                    return (stop.StopLossValue > 0 && (_config.OpenOrderSide == OrderSide.Buy ? price <= stop.StopLossValue : price >= stop.StopLossValue))
                        || (stop.StopProfitValue > 0 && (_config.OpenOrderSide == OrderSide.Buy ? price >= stop.StopProfitValue : price <= stop.StopProfitValue));
                default:
                    return false;
            }
        }

        internal bool RunTimesDone => _config.RunTimes > 0 && Info.TradeCount >= _config.RunTimes;
    }

    /// <summary>A grid strategy trading live on one account.</summary>
    public class GridStrategy : ITradeStrategy
    {
        private readonly TradeCaller _trader;
        private readonly GridEngine _engine;
        private readonly string _id = Guid.NewGuid().ToString("N");
        private readonly Dictionary<string, OrderSide> _working = new Dictionary<string, OrderSide>();
        private readonly HashSet<string> _filled = new HashSet<string>();
        private OrderSide? _sending;
        private readonly object _sync = new object();
        private DateTime _started;

        public GridStrategy(TradeCaller trader, GridStrategyConfig config)
        {
            _trader = trader;
            Config = config;
            _engine = new GridEngine(config);
        }

        public GridStrategyConfig Config { get; }

        public StrategyStopConfig StopConfig => Config.StopConfig;

        public string Symbol => Config.Symbol;

        public StrategyType StrategyType => StrategyType.GridStrategy;

        public StrategyState State { get; private set; } = StrategyState.Stop;

        public StrategyRunningInfo RunningInfo
        {
            get
            {
                if (State == StrategyState.Open) _engine.Info.RunningTime = DateTime.Now - _started;
                return _engine.Info;
            }
        }

        /// <summary>The strategy's own position in the contract.</summary>
        public List<PositionInfo> PositionInfos => _engine.Net == 0 ? new List<PositionInfo>() : new List<PositionInfo>
        {
            new PositionInfo { BrokerAccount = _trader?.BrokerAccount, Symbol = Symbol, Exchange = Config.Exchange, PosSide = _engine.Net > 0 ? PosSide.Long : PosSide.Short, Position = Math.Abs(_engine.Net) },
        };

        public event Action<StrategyProfitInfo> OnProfitChanged;

        /// <summary>The strategy stopped by itself: why, and a message.</summary>
        public event Action<StopStrategyMode, string> OnStrategyStoped;

        /// <summary>The strategy finished, however it stopped.</summary>
        public event Action<StopStrategyMode> OnStrategyClosed;

        public void Start()
        {
            if (State == StrategyState.Open) return;
            if (_trader == null || !_trader.IsValid)
            {
                OnStrategyStoped?.Invoke(StopStrategyMode.AccountError, "交易账号未登录");
                return;
            }
            State = StrategyState.Open;
            _started = DateTime.Now;
            StrategyManager.Strategies[_id] = this;
            _trader.OnTransactionChanged += OnTrade;
            QuoteManager.Instance.ReadyDataed += OnQuote;
            if (QuoteManager.Instance.GetQuoteInfo(Symbol, out var quote)) OnQuote(Symbol, quote);
        }

        private async void OnQuote(string symbol, QuoteInfo quote)
        {
            if (symbol != Symbol || State != StrategyState.Open || double.IsNaN(quote.LastPrice)) return;
            _engine.Mark(quote.LastPrice);
            OnProfitChanged?.Invoke(RunningInfo.ProfitInfo);
            if (_engine.StopReached(quote.LastPrice))
            {
                // The page that receives the stop decides whether the position is closed.
                OnStrategyStoped?.Invoke(StopStrategyMode.Market, "触发止盈止损");
                Stop(StopStrategyMode.Market, false);
                return;
            }
            (OrderSide Side, int Lots)? decision;
            lock (_sync)
            {
                if (_working.Count > 0 || _sending != null) return;
                decision = _engine.Decide(quote.LastPrice);
                if (decision == null) return;
                _sending = decision.Value.Side;
            }
            var result = await Send(decision.Value.Side, _engine.OffsetFor(decision.Value.Side), OrderType.Limit, quote.LastPrice, decision.Value.Lots);
            if (result.ErrorNo != 0)
            {
                OnStrategyStoped?.Invoke(StopStrategyMode.TradeError, result.ErrorMsg);
                Stop(StopStrategyMode.TradeError, false);
            }
        }

        /// <summary>Sends one of the strategy's orders, the side set in _sending by the caller.</summary>
        private async System.Threading.Tasks.Task<ResultInfo<string>> Send(OrderSide side, Offset offset, OrderType orderType, double price, int lots)
        {
            var result = await _trader.SendOrder(new SendOrderArg
            {
                Symbol = Symbol,
                Exchange = Config.Exchange,
                OrderSide = side,
                Offset = offset,
                OrderType = orderType,
                Price = price,
                Quantity = lots,
            });
            lock (_sync)
            {
                _sending = null;
                if (result.ErrorNo == 0 && !_filled.Contains(result.Data)) _working[result.Data] = side;
            }
            return result;
        }

        private void OnTrade(BrokerAccount account, TransactionInfo trade)
        {
            bool roundTrip;
            lock (_sync)
            {
                // An order can fill while it is still being sent, before its id is known.
                if (!_working.TryGetValue(trade.OrderID, out var side))
                {
                    if (_sending != trade.OrderSide || trade.Symbol != Symbol) return;
                    side = trade.OrderSide;
                }
                _working.Remove(trade.OrderID);
                _filled.Add(trade.OrderID);
                roundTrip = _engine.Fill(side, trade.Volume, trade.Price, trade.Fee, trade.ExecutionTime);
            }
            OnProfitChanged?.Invoke(RunningInfo.ProfitInfo);
            if (State == StrategyState.Stop && _engine.Net == 0) _trader.OnTransactionChanged -= OnTrade;
            if (roundTrip && _engine.RunTimesDone && State == StrategyState.Open)
            {
                OnStrategyStoped?.Invoke(StopStrategyMode.Normal, "已达到运行次数");
                Stop(StopStrategyMode.Normal, false);
            }
        }

        /// <summary>Stops the strategy, closing its position when asked.</summary>
        public void Stop(StopStrategyMode mode, bool closePosition)
        {
            if (State == StrategyState.Stop) return;
            State = StrategyState.Stop;
            _engine.Info.RunningTime = DateTime.Now - _started;
            QuoteManager.Instance.ReadyDataed -= OnQuote;
            StrategyManager.Strategies.TryRemove(_id, out _);
            if (closePosition) ClearPosition();
            if (_engine.Net == 0) _trader.OnTransactionChanged -= OnTrade;
            OnStrategyClosed?.Invoke(mode);
        }

        /// <summary>Closes the strategy's position at the close price type of the strategy settings.</summary>
        public void ClearPosition()
        {
            int net = _engine.Net;
            if (net == 0 || _trader == null) return;
            var side = net > 0 ? OrderSide.Sell : OrderSide.Buy;
            var orderType = SettingHelpers.GetStrategyOrderType(SettingManager.Instance.GetValue("Strategy-Grid-CloseOrderType", null));
            QuoteManager.Instance.GetOrderQuote(Symbol, orderType, side, out double price);
            lock (_sync) _sending = side;
            _ = Send(side, Offset.Close, orderType, double.IsNaN(price) ? 0 : price, Math.Abs(net));
        }
    }

    /// <summary>A grid strategy replayed on history prices.</summary>
    public class GridStrategyTest
    {
        private GridEngine _engine;

        public BrokerAccount Account { get; set; }

        public GridStrategyConfig Config { get; private set; }

        public StrategyRunningInfo RunningInfo => _engine?.Info;

        public List<TradeDeatilInfo> TradeInfos => _engine?.Trades ?? new List<TradeDeatilInfo>();

        /// <summary>The replay finished: why, and a message.</summary>
        public event Action<StopStrategyMode, string> OnStrategyClosed;

        /// <summary>Replays the prices in time order; false when there is nothing to replay.</summary>
        public bool Start(GridStrategyConfig config, List<HistoryQuoteInfo> history)
        {
            if (config == null || history == null || history.Count == 0) return false;
            Config = config;
            _engine = new GridEngine(config);
            var ordered = history.OrderBy(h => h.DateTime).ToList();
            var account = Account == null ? null : CounterServer.GetAccount(Account);
            foreach (var tick in ordered)
            {
                _engine.Mark(tick.LastPrice);
                if (_engine.StopReached(tick.LastPrice))
                {
                    Finish(ordered, StopStrategyMode.Market, "触发止盈止损");
                    return true;
                }
                var decision = _engine.Decide(tick.LastPrice);
                if (decision == null) continue;
                double fee = account == null ? 0 : CounterServer.CommissionFor(account, config.Symbol, decision.Value.Lots);
                if (_engine.Fill(decision.Value.Side, decision.Value.Lots, tick.LastPrice, fee, tick.DateTime) && _engine.RunTimesDone)
                {
                    Finish(ordered, StopStrategyMode.Normal, "已达到运行次数");
                    return true;
                }
            }
            Finish(ordered, StopStrategyMode.CloseMarket, "回测结束");
            return true;
        }

        private void Finish(List<HistoryQuoteInfo> ordered, StopStrategyMode mode, string message)
        {
            _engine.Info.RunningTime = ordered.Last().DateTime - ordered.First().DateTime;
            OnStrategyClosed?.Invoke(mode, message);
        }
    }

    /// <summary>A text box for numbers.</summary>
    public class NumbiricTextBox : TextBox { }
}
