using Flight.Base;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 账户分析的创建
    /// </summary>
    public static class AccountAnalyzeFactory
    {
        /// <summary>
        /// The account's settlement handler; null without an account.
        /// </summary>
        public static IAccountAnalyze MakeAccountAnalyze(BrokerAccount account)
        {
            if (account == null)
            {
                return null;
            }

            return new AccountSettlementHandler(account);
        }
    }
}
