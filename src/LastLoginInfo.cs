namespace Flight.FutureTrader
{
    /// <summary>
    /// The trade day ("yyyyMMdd") an account last logged in, so its broker notices are fetched at
    /// most once per trade day.
    /// </summary>
    public class LastLoginInfo
    {
        /// <summary>
        /// For the XML serializer.
        /// </summary>
        public LastLoginInfo()
        {
        }

        public LastLoginInfo(string tradeDay, string brokerAccount)
        {
            LastLoginDate = tradeDay;
            LastLoginAccount = brokerAccount;
        }

        public string LastLoginAccount { get; set; }

        public string LastLoginDate { get; set; }
    }
}
