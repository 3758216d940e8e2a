using System.Threading.Tasks;
using Flight.Base;
using Flight.TradeCenter;
using Flight.TradeCore;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>
    /// Accounts logged in to the stand-in counter as LoginTrader leaves them: the caller
    /// initialised and registered with TradeCallerManager.
    /// </summary>
    internal static class HostArrange
    {
        internal static async Task<TradeCaller> LogIn(BrokerAccount account, string password)
        {
            var caller = new TradeCaller();
            caller.Load(CounterType.CTP, account);
            caller.AdapterCfg = new TradeAdapterCfg { BrokerAccount = account.AccountID, CompanyID = account.CompanyID, Password = password };
            Assert.Equal(0, (await caller.Init()).ErrorNo);
            TradeCallerManager.AddTradeCaller(caller);
            return caller;
        }

        internal static void LogOut(BrokerAccount account)
            => TradeCallerManager.RemoveTradeCaller(account, UseTraderMember.Unknown, true);
    }
}
