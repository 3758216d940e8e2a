namespace Flight.FutureTrader.Funds
{
    /// <summary>
    /// Where the risk-assessment signing of StopOrderSign.Process is asked for: stop orders need
    /// the stop-order signing, conditional orders the condition signing.
    /// </summary>
    public static class StopOrderLocation
    {
        /// <summary>
        /// 损盈单
        /// </summary>
        public const int StopOrder = 1;

        /// <summary>
        /// 条件单
        /// </summary>
        public const int CondiOperate = 2;
    }
}
