// Stand-in for the absent host platform: the host's strategy registry (Flight.TradeCenter.Strategy)
// and the window list the host keeps. Strategies that the module starts register here, and the
// module asks which contracts are being traded by a running strategy.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Flight.Base;
using Flight.Sdk.Controls;

namespace Flight.TradeCenter.Strategy
{
    public enum StrategyType
    {
        [Description("网格策略")] GridStrategy,
    }

    public enum StrategyState
    {
        Stop, Open, Runing,
    }

    /// <summary>Why a strategy stopped.</summary>
    public enum StopStrategyMode
    {
        [Description("手动停止")] Normal,
        [Description("止盈止损")] Market,
        [Description("收盘停止")] CloseMarket,
        [Description("交易错误")] TradeError,
        [Description("运行错误")] Error,
        [Description("账户异常")] AccountError,
        [Description("账户退出")] AccountLogout,
        [Description("账户关闭")] CloseAccount,
    }

    /// <summary>A running strategy as the registry knows it.</summary>
    public interface ITradeStrategy
    {
        StrategyType StrategyType { get; }
        StrategyState State { get; }
        string Symbol { get; }
    }

    public class StrategyRunningInfo
    {
        public TimeSpan RunningTime { get; set; }
        public int TradeCount { get; set; }
        public StrategyProfitInfo ProfitInfo { get; set; } = new StrategyProfitInfo();
    }

    /// <summary>A fill made by a strategy.</summary>
    public class TradeDeatilInfo
    {
        public DateTime ExecutionTime { get; set; }
        public OrderSide OrderSide { get; set; }
        public Offset Offset { get; set; }
        public double Price { get; set; }
        public int Volume { get; set; }
        public double Fee { get; set; }
        public double CloseProfit { get; set; }
    }

    /// <summary>The strategies running in the client, by id.</summary>
    public static class StrategyManager
    {
        public static ConcurrentDictionary<string, ITradeStrategy> Strategies { get; } = new ConcurrentDictionary<string, ITradeStrategy>();

        /// <summary>Whether a running strategy trades the contract.</summary>
        public static bool IsRunningByStrategy(string symbol)
            => Strategies.Values.Any(s => s.Symbol == symbol && s.State != StrategyState.Stop);
    }

    /// <summary>The windows the host has opened, for closing them all at shutdown.</summary>
    public sealed class WindowsControlCenter
    {
        public static WindowsControlCenter instance { get; } = new WindowsControlCenter();

        public List<Window> ListWindows => Application.Current?.Windows.Cast<Window>().ToList() ?? new List<Window>();
    }

    /// <summary>Window messages the host's quote application understands.</summary>
    public enum ConnectMessage
    {
        ShowEvent = 0x0400 + 100,
    }
}

namespace Flight.Sdk.Business.TradeCenter
{
    /// <summary>An order leg taken over by a two-key order: its id, time, offset, price and lots.</summary>
    public class TwoKeyTradeArgs
    {
        public string OrderID { get; set; }
        public DateTime OrderTime { get; set; }
        public Offset Offset { get; set; }
        public double Price { get; set; }
        public int Volume { get; set; }
    }
}

namespace Flight.Sdk.Controls
{
    /// <summary>A strategy's profit so far: amount and per-lot figures for closed and open positions.</summary>
    public class StrategyProfitInfo
    {
        public double CloseProfit { get; set; }
        public double CloseProfitUnit { get; set; }
        public double PositionProfit { get; set; }
        public double PositionProfitUnit { get; set; }
    }
}
