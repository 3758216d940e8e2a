using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flight.Base;
using Flight.FutureTrader.CustomControls.Strategy;
using Flight.TradeCenter;
using Hevo.Core;
using Hevo.Core.Protocols;
using Ths.Sdk;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>
    /// The grid strategy's checks before a start (the minimum step that covers the fees, the
    /// largest position the funds carry) and the history-test replay window.
    /// </summary>
    [Collection("HostState")]
    public class GridStrategyTests : IDisposable
    {
        private const string Variety = "tqz";
        private readonly List<TradeCaller> _callers = new List<TradeCaller>();

        public GridStrategyTests()
        {
            // Assigning by key means a later test's constructor overwrites the entry instead of
            // clashing with it; Dispose does not remove it.
            QuerySupport.VarietyInfos[Variety] = new VarietyInfo { Type = Variety, Market = Exchange_F.DCE, PriceStep = 2, TradeUnit = 5 };
        }

        public void Dispose()
        {
            foreach (var caller in _callers)
                HostArrange.LogOut(caller.BrokerAccount);
        }

        /// <summary>
        /// arrange changes the counter account before the login.
        /// </summary>
        private async Task<TradeCaller> LogIn(string accountId, Action<CounterAccount> arrange)
        {
            var account = new BrokerAccount { AccountID = accountId, CompanyID = "t10co" };
            arrange(CounterServer.GetAccount(account));
            var caller = await HostArrange.LogIn(account, "pw");
            _callers.Add(caller);
            return caller;
        }

        [Fact]
        public async Task Grid_step_must_cover_the_open_and_close_fee_of_one_lot_counted_in_price_ticks()
        {
            var trader = await LogIn("t10-grid-fee", a => a.Commissions[Variety] = 4);

            // (4 + 4) / (price step 2 * 5 per lot) = 0.8 ticks.
            Assert.Equal(0.8, await StrategyHelper.GetMinProfitPoint(trader, new Code_F(Variety + "2409"), 3000), 6);
        }

        [Fact]
        public async Task Without_the_variety_or_a_trader_no_minimum_grid_step_is_asked()
        {
            // A commission is set only for tqy, which this file never registers as a variety; a
            // null trader with the registered variety is also expected to give 0.
            var trader = await LogIn("t10-grid-nofee", a => a.Commissions["tqy"] = 4);

            Assert.Equal(0, await StrategyHelper.GetMinProfitPoint(trader, new Code_F("tqy2409"), 3000));
            Assert.Equal(0, await StrategyHelper.GetMinProfitPoint(null, new Code_F(Variety + "2409"), 3000));
        }

        [Fact]
        public async Task Grid_maximum_position_is_the_whole_lots_the_available_funds_cover_at_the_long_margin_of_one_lot()
        {
            var trader = await LogIn("t10-grid-margin", a => { a.MarginRates[Variety] = 0.1; a.Deposit(10000); });

            // One lot at 3000: 3000 * 5 * 0.1 = 1500 margin; 10000 / 1500 = 6.67 -> 6 lots.
            Assert.Equal(6, await StrategyHelper.GetMaxVolume(trader, new Code_F(Variety + "2409"), 3000));
        }

        [Fact]
        public async Task Grid_maximum_position_is_none_for_an_account_whose_funds_are_unknown_and_one_without_a_trader()
        {
            // This caller is loaded but never initialised or registered with TradeCallerManager,
            // and it is not added to _callers. The helper is expected to give 0 for it.
            var loggedOut = new TradeCaller();
            loggedOut.Load(CounterType.CTP, new BrokerAccount { AccountID = "t10-grid-out", CompanyID = "t10co" });
            CounterServer.GetAccount(loggedOut.BrokerAccount).MarginRates[Variety] = 0.1;

            Assert.Equal(0, await StrategyHelper.GetMaxVolume(loggedOut, new Code_F(Variety + "2409"), 3000));
            // With no trader, GetMaxVolume is expected to give 1, unlike GetMinProfitPoint, which
            // gives 0.
            Assert.Equal(1, await StrategyHelper.GetMaxVolume(null, new Code_F(Variety + "2409"), 3000));
        }

        /// <summary>
        /// A null volume writes only the latest price and leaves the volume field out of the tick.
        /// </summary>
        private static void PutTick(string symbol, DateTime time, double price, long? volume)
        {
            var values = new Dictionary<Field, FieldValue> { [QuoteFields.latest] = new FieldValue(price) };
            if (volume.HasValue)
                values[QuoteFields.latest_transaction_volume] = new FieldValue(volume.Value);
            QuoteDataCenter.Instance.PutTrade(new Security("DCE", symbol), time, values);
        }

        [Fact]
        public async Task History_test_replays_the_ticks_of_the_chosen_period_bounds_included()
        {
            string symbol = Variety + "2501";
            var start = new DateTime(2024, 3, 1, 9, 1, 0);
            // Ticks one second before the start and one second after the end surround the window.
            // Only the ticks exactly at start and end are expected back, so both bounds are
            // inclusive.
            PutTick(symbol, start.AddSeconds(-1), 3000, 1);
            PutTick(symbol, start, 3002, 2);
            PutTick(symbol, start.AddMinutes(1), 3004, 3);
            PutTick(symbol, start.AddMinutes(1).AddSeconds(1), 3006, 4);

            var ticks = await new HistoryQuote(start, start.AddMinutes(1)).RequestHistoryData(new Code_F(symbol));

            Assert.Equal(new[] { (start, 3002d, 2), (start.AddMinutes(1), 3004d, 3) },
                ticks.Select(t => (t.DateTime, t.LastPrice, t.LastVolume)));
        }

        [Fact]
        public async Task History_test_leaves_out_a_tick_without_its_volume()
        {
            string symbol = Variety + "2502";
            var start = new DateTime(2024, 3, 1, 9, 0, 0);
            // This tick carries no volume field.
            PutTick(symbol, start, 3000, null);
            PutTick(symbol, start.AddSeconds(1), 3002, 5);

            var ticks = await new HistoryQuote(start, start.AddMinutes(1)).RequestHistoryData(new Code_F(symbol));

            Assert.Equal(new[] { 3002d }, ticks.Select(t => t.LastPrice));
        }
    }
}
