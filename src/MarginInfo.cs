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
    }
}
