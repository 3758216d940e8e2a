using System;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Value type, so each assignment or return copies both rates.
    /// </summary>
    public struct MarginInfo
    {
        public Double MarginLong { get; set; }
        public Double MarginShort { get; set; }

        /// <summary>The counter reports margins as its own rate pair.</summary>
        public static implicit operator MarginInfo(Flight.TradeCore.MarginRate rate)
            => new MarginInfo { MarginLong = rate.MarginLong, MarginShort = rate.MarginShort };
    }
}
