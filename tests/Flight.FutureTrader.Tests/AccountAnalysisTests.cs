using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flight.Base;
using Flight.FutureTrader.AccountAnalyze;
using Flight.TradeCenter;
using Hevo.Sdk;
using Hevo.Util;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>
    /// The background account analysis: the handler asks the counter for the statement of every
    /// trading day from the account's open date to the day before the trading day, newest first,
    /// and reports progress, success or an error. The analysis service is absent, so nothing is
    /// parsed by its script and an upload is refused.
    /// </summary>
    [Collection("HostState")]
    public class AccountAnalysisTests : IDisposable
    {
        /// <summary>
        /// Qsid and Wtid are the counter's outer ids, and the tests build the local store's account
        /// key from them with Db.GetAccountKey(id, Qsid, Wtid).
        /// </summary>
        private const string CompanyId = "t9-aa-co";
        private const string Qsid = "t9q";
        private const string Wtid = "t9w";
        /// <summary>
        /// Dispose removes no rows this store holds, and each test uses its own account id, so rows
        /// inserted by one test are keyed apart from those of another.
        /// </summary>
        private static readonly AccountAnalyzeDbManager Db = AccountAnalyzeDbManager.Instance;
        /// <summary>
        /// Only accounts logged in through Account() are recorded here; the agreement tests never
        /// log in.
        /// </summary>
        private readonly List<BrokerAccount> _loggedIn = new List<BrokerAccount>();

        public AccountAnalysisTests()
        {
            // CounterID 1 matches the CounterID that Account() gives every BrokerAccount, which
            // ties those accounts to this CTP counter.
            CompanyCollection.Companies.Add(new CompanyItem
            {
                CompanyID = CompanyId,
                CounterList = { new Counter { CounterID = 1, CounterType = CounterType.CTP, OutCompanyID = Qsid, OutCounterID = Wtid } },
            });
        }

        public void Dispose()
        {
            foreach (var account in _loggedIn)
            {
                HostArrange.LogOut(account);
            }
            CompanyCollection.Companies.RemoveAll(c => c.CompanyID == CompanyId);
        }

        /// <summary>The five trading days before today, newest first (the counter trades on weekdays).</summary>
        private static List<DateTime> LastFiveTradingDays()
        {
            var days = new List<DateTime>();
            // The loop starts at yesterday, so today is never included, and it skips only
            // weekends. Run on a Monday, it gives the previous Friday, Thursday, Wednesday,
            // Tuesday and Monday.
            for (var day = DateTime.Today.AddDays(-1); days.Count < 5; day = day.AddDays(-1))
            {
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                {
                    days.Add(day);
                }
            }
            return days;
        }

        /// <summary>
        /// For example, 5 March 2024 becomes 20240305, the integer key under which PutSettlement
        /// files a statement.
        /// </summary>
        private static int Yyyymmdd(DateTime day) => int.Parse(day.ToString("yyyyMMdd"));

        /// <summary>
        /// A logged-in account opened on the oldest of the five days, with the statements of the
        /// given days at the counter.
        /// </summary>
        private async Task<BrokerAccount> Account(string id, IEnumerable<DateTime> statementDays)
        {
            var account = new BrokerAccount { AccountID = id, CompanyID = CompanyId, CounterID = 1 };
            var counter = CounterServer.GetAccount(account);
            // The open date is the oldest of the five days, which bounds the run to these five
            // days; the first test expects five progress reports.
            counter.OpenDate = LastFiveTradingDays().Last();
            foreach (var day in statementDays)
            {
                // A day that is not passed in has no statement at the counter.
                counter.PutSettlement(Yyyymmdd(day), "statement " + Yyyymmdd(day));
            }

            await HostArrange.LogIn(account, "pw");
            _loggedIn.Add(account);
            return account;
        }

        /// <summary>
        /// The event handlers lock this object while they record; Errors keeps the isNewUser flag
        /// of each error report.
        /// </summary>
        private sealed class Run
        {
            public readonly List<double> Progress = new List<double>();
            public int Successes;
            public readonly List<bool> Errors = new List<bool>();
        }

        /// <summary>
        /// Runs the analysis to its end: the processing flag cleared and the success or error
        /// reported.
        /// </summary>
        private static async Task<Run> Analyze(BrokerAccount account)
        {
            var run = new Run();
            // RunContinuationsAsynchronously stops the test's continuation from running inline
            // inside the event handler that completes the source.
            var processed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var reported = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<bool, bool> onProcessingChanged = (isProcessing, isBackground) =>
            {
                // Only the change to not processing completes the source. The handler does not
                // check which analysis changed the flag.
                if (!isProcessing) processed.TrySetResult(true);
            };
            IAccountAnalyze analyze = AccountAnalyzeFactory.MakeAccountAnalyze(account);
            analyze.RequestSettlementProgressing += v => { lock (run) run.Progress.Add(v); };
            // The first success or error completes reported; a later report is still counted, but
            // TrySetResult leaves the finished source alone.
            analyze.RequestSettlementSuccess += () => { lock (run) run.Successes++; reported.TrySetResult(true); };
            analyze.RequestSettlementError += isNewUser => { lock (run) run.Errors.Add(isNewUser); reported.TrySetResult(true); };
            AccountAnalyzeManager.Instance.IsProcessingChanged += onProcessingChanged;
            try
            {
                await analyze.StartAnalyzeAsync();
                // Waiting on both sources means the run has ended and reported. WaitAsync throws
                // TimeoutException after 60 seconds, so a run that never ends fails the test
                // instead of hanging it.
                await Task.WhenAll(processed.Task, reported.Task).WaitAsync(TimeSpan.FromSeconds(60));
            }
            finally
            {
                // Removing the handler in finally means a timeout cannot leave it attached to the
                // singleton manager for later tests.
                AccountAnalyzeManager.Instance.IsProcessingChanged -= onProcessingChanged;
            }
            analyze.Dispose();
            return run;
        }

        [Fact]
        public async Task Analysis_requests_every_trading_day_from_the_open_date_to_the_day_before_the_trading_day()
        {
            var account = await Account("t9-aa-1", LastFiveTradingDays());

            var run = await Analyze(account);

            Assert.Empty(run.Errors);
            Assert.Equal(1, run.Successes);
            // Five requested days give steps of 19 each, ending at 95.
            Assert.Equal(new double[] { 19, 38, 57, 76, 95 }, run.Progress);
        }

        [Fact]
        public async Task A_day_missing_at_the_counter_stops_the_run_there_with_an_error()
        {
            const int missing = 4;
            var days = LastFiveTradingDays();
            // The list runs newest first, so leaving out index 4 removes the oldest day's
            // statement.
            var account = await Account("t9-aa-3", days.Where((_, i) => i != missing));

            var run = await Analyze(account);

            Assert.Equal(0, run.Successes);
            // No first upload is on record with the service, so the account counts as a new user.
            Assert.Equal(new[] { true }, run.Errors);
            // The oldest day is requested last, so the expected count is missing + 1 = 5 progress
            // reports.
            Assert.Equal(missing + 1, run.Progress.Count);
        }

        [Fact]
        public async Task A_day_already_in_the_local_store_is_not_requested_again()
        {
            var days = LastFiveTradingDays();
            // The counter lacks the newest day, days[0], but the store holds it, so a success
            // shows that this day was not requested from the counter.
            var account = await Account("t9-aa-4", days.Skip(1));
            Db.Insert(SettlementType.Asset, new SettlementDBModel
            {
                AccountKey = Db.GetAccountKey("t9-aa-4", Qsid, Wtid),
                Date = days[0].ToString("yyyyMMdd"),
                Content = "[]",
            });

            var run = await Analyze(account);

            Assert.Empty(run.Errors);
            Assert.Equal(1, run.Successes);
        }

        [Fact]
        public async Task The_request_limit_from_the_config_keeps_only_the_newest_days()
        {
            var account = await Account("t9-aa-5", LastFiveTradingDays().Take(2));
            // The account opened five trading days ago, but the counter holds only the two newest
            // days. With the limit at 2, a success shows that the older three days were never
            // asked for.
            AccountAnalyzeConfig.Instance.SetValue("MAXREQUESTCOUNT", "2");
            Run run;
            try
            {
                run = await Analyze(account);
            }
            finally
            {
                // Setting null in finally restores the default for later tests even if Analyze
                // throws.
                AccountAnalyzeConfig.Instance.SetValue("MAXREQUESTCOUNT", null);
            }

            Assert.Empty(run.Errors);
            Assert.Equal(1, run.Successes);
            Assert.Equal(new double[] { 48, 95 }, run.Progress);
        }

        [Fact]
        public async Task A_stored_statement_whose_upload_the_service_refuses_ends_in_an_error()
        {
            var account = await Account("t9-aa-6", LastFiveTradingDays());
            string key = Db.GetAccountKey("t9-aa-6", Qsid, Wtid);
            // With the account recorded in the store, the run is expected to end in an error: the
            // last progress value is 96, one step past the 95 of the five requests.
            Db.InsertAccount(new SettlementAccount { AccountKey = key, AccountName = "t9", Currency = "人民币", ZhuBi = "0" });

            var run = await Analyze(account);

            Assert.Equal(0, run.Successes);
            Assert.Equal(new[] { true }, run.Errors);
            Assert.Equal(96, run.Progress.Last());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task The_agreement_is_asked_and_no_authorisation_is_given_without_the_service(bool agrees)
        {
            // This account is never logged in.
            var account = new BrokerAccount { AccountID = "t9-aa-8", CompanyID = CompanyId, CounterID = 1 };
            int asked = 0;

            // The callback counts how often the agreement is asked and answers with agrees; both
            // answers are expected to give no authorisation.
            var auth = await AccountAnalyzeAgreement.TryGetAccountAnalyzeAuth(account, () => { asked++; return agrees; });

            Assert.Equal(1, asked);
            Assert.Null(auth);
        }

        [Fact]
        public async Task Without_an_account_the_agreement_is_not_asked()
        {
            int asked = 0;

            // With a null account the result is null and the callback is never called.
            var auth = await AccountAnalyzeAgreement.TryGetAccountAnalyzeAuth(null, () => { asked++; return true; });

            Assert.Equal(0, asked);
            Assert.Null(auth);
        }
    }
}
