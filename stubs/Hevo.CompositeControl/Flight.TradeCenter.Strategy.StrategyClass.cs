// Stand-in for the absent host platform: the tick record of the strategy back-tests
// (Flight.TradeCenter.Strategy.StrategyClass).
using System;

namespace Flight.TradeCenter.Strategy.StrategyClass
{
    /// <summary>One historical trade of a contract: its time, price and volume.</summary>
    public class HistoryQuoteInfo
    {
        public DateTime DateTime { get; set; }

        public double LastPrice { get; set; }

        public int LastVolume { get; set; }
    }
}
