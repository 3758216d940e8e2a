/*
 * Tests batch login of several broker accounts through TradeLoginManager against a test counter.
 * The constructor registers a company with one CTP counter and a variety, sets empty condition and
 * stop data, and clears the first-login flag so a batch skips the trade-lock prompt. Tests build
 * accounts through Account, which records each one so Dispose can log it out and put back the
 * previous main caller. LogIn runs one batch, collects its per-account events in a Batch and waits
 * up to five seconds for LoginComplete. The HostState collection keeps these tests from running
 * alongside others that touch the same host-wide state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Flight.Base;
using Flight.FutureTrader.MultiTrade;
using Flight.FutureTrader.TradeLogic;
using Flight.TradeCenter;
using Jalsavan.Sdk.FuturePro;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>
    /// Multi-account login: TradeLoginManager logs the chosen accounts in at the counter through
    /// LoginTrader and reports each account's outcome, the failures gathered in LoginComplete.
    /// </summary>
    [Collection("HostState")]
    public class MultiAccountTests : IDisposable
    {
        /// <summary>
        /// Every account built here points at this company and counter, which the constructor
        /// registers with API 1.
        /// </summary>
        private const string CompanyID = "MA8";
        private const int CounterID = 81;
        /// <summary>
        /// Holds every account a test creates, so Dispose can log each one out even when an
        /// assertion failed midway.
        /// </summary>
        private readonly List<BrokerAccount> _used = new List<BrokerAccount>();
        /// <summary>
        /// Captured when the instance is created, which xUnit does once per test, so Dispose can
        /// restore the main caller a test replaced.
        /// </summary>
        private readonly TradeCaller _mainBefore = TradeCallerManager.Main;

        public MultiAccountTests()
        {
            // The company list outlives each test instance, so the company is added only if it is
            // not already there.
            if (!CompanyCollection.Companies.Exists(c => c.CompanyID == CompanyID))
            {
                var counter = new Counter { CounterID = CounterID, CounterName = "MA8-CTP", CounterType = CounterType.CTP };
                counter.ApiInfos.Add(new ApiInfo { ApiID = 1, TradeIP = "YOUR_TRADE_ADDRESS", QuoteIP = "YOUR_QUOTE_ADDRESS" });
                var company = new CompanyItem { CompanyID = CompanyID, CompanyName = "多账户测试期货" };
                company.CounterList.Add(counter);
                CompanyCollection.Companies.Add(company);
            }
            // Contracts come from the quote side's varieties; the counter offers no condition orders.
            QuerySupport.VarietyInfos.TryAdd("ma8", new VarietyInfo { Type = "ma8", Name = "多账户测试", TradeUnit = 10, PriceStep = 1 });
            // Stop-order data is also set to an empty JSON array, alongside the condition list.
            FuturesWebDataHelper.PutFuturesData(FuturesDataType.Condition, "[]");
            FuturesWebDataHelper.PutFuturesData(FuturesDataType.StopOrder, "[]");
            // The first batch of a run asks for the trade-lock password in TradeLockWindow (WPF, not
            // loadable here); passing it is what OpenLockWindow records in this field. The tests so
            // begin behind the first-login check (FirstLoginVerification -> TradeLockWindow, which
            // the platform sign-in refuses), not on the program's own path.
            typeof(TradeLockManager).GetField("_isFirstLoginMulitAccout", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        public void Dispose()
        {
            foreach (var account in _used)
                HostArrange.LogOut(account);
            // The earlier main is restored only if a test changed it, and only when that earlier
            // caller is null or still valid.
            if (TradeCallerManager.Main != _mainBefore && (_mainBefore == null || _mainBefore.IsValid))
                TradeCallerManager.SetMain(_mainBefore);
        }

        /// <summary>
        /// Builds an account on the test company's counter with API 1 and records it for logout.
        /// The password decides the outcome here: an empty one is refused by the counter.
        /// </summary>
        private BrokerAccount Account(string id, string password)
        {
            var account = new BrokerAccount { AccountID = id, CompanyID = CompanyID, CounterID = CounterID, ApiID = 1, Password = password };
            _used.Add(account);
            return account;
        }

        /// <summary>What one TradeLoginManager batch reported.</summary>
        private sealed class Batch
        {
            /// <summary>
            /// Result of LoginAccounts. When it is false, LogIn neither waits nor fills Failed, so
            /// Failed stays null.
            /// </summary>
            public bool Started;
            /// <summary>
            /// Each entry is "kind id", where kind is logging, success or failed. The entries are
            /// added from the manager's event handlers, hence a concurrent queue.
            /// </summary>
            public readonly ConcurrentQueue<string> Events = new ConcurrentQueue<string>();
            /// <summary>The failures LoginComplete reported, or null when it was not raised.</summary>
            public Dictionary<BrokerAccount, string> Failed;

            /// <summary>
            /// Returns the entries of one kind with the "kind " prefix removed, sorted so
            /// assertions do not depend on the order accounts finished. For example, "failed
            /// ma8-03:msg" read with Of("failed") gives "ma8-03:msg".
            /// </summary>
            public List<string> Of(string kind) => Events.Where(e => e.StartsWith(kind + " ")).Select(e => e.Substring(kind.Length + 1)).OrderBy(e => e).ToList();
        }

        private static async Task<Batch> LogIn(params BrokerAccount[] accounts)
        {
            var batch = new Batch();
            // Completed from the LoginComplete handler. TrySetResult ignores any later raise
            // instead of throwing.
            var complete = new TaskCompletionSource<Dictionary<BrokerAccount, string>>();
            var manager = new TradeLoginManager();
            manager.LoggingIn += a => batch.Events.Enqueue("logging " + a.AccountID);
            manager.LoginSuccess += a => batch.Events.Enqueue("success " + a.AccountID);
            manager.AccountLoginFailed += (a, msg) => batch.Events.Enqueue($"failed {a.AccountID}:{msg}");
            // The failures are copied into a new dictionary, so the batch keeps its own snapshot.
            manager.LoginComplete += failed => complete.TrySetResult(new Dictionary<BrokerAccount, string>(failed));
            batch.Started = await manager.LoginAccounts(accounts.ToList());
            // Waits at most five seconds for LoginComplete. On timeout Failed stays null, and the
            // assertions made on it then fail.
            if (batch.Started && await Task.WhenAny(complete.Task, Task.Delay(5000)) == complete.Task)
            {
                // After completion, the loop waits up to 50 times 10 ms until success and failed
                // events together number one per account. Logging events are left out of that
                // count.
                batch.Failed = await complete.Task;
                // The last account's LoginSuccess is raised just after the LoginComplete it sets off.
                for (int i = 0; i < 50 && batch.Events.Count(e => !e.StartsWith("logging ")) < accounts.Length; i++)
                    await Task.Delay(10);
            }
            return batch;
        }

        [Fact]
        public async Task Logging_in_several_accounts_reports_the_one_the_counter_refuses_and_logs_the_others_in()
        {
            var good = Account("ma8-01", "pw1");
            var other = Account("ma8-02", "pw2");
            // The empty password makes this the account the counter refuses.
            var refused = Account("ma8-03", "");

            var batch = await LogIn(good, other, refused);

            Assert.True(batch.Started);
            // Exactly one failure is expected: the refused account, with the counter's
            // empty-password message.
            var failure = Assert.Single(batch.Failed);
            Assert.Equal(refused, failure.Key);
            Assert.Equal("交易密码不能为空", failure.Value);
            Assert.Equal(new[] { "ma8-01", "ma8-02", "ma8-03" }, batch.Of("logging"));
            Assert.Equal(new[] { "ma8-01", "ma8-02" }, batch.Of("success"));
            Assert.Equal(new[] { "ma8-03:交易密码不能为空" }, batch.Of("failed"));
            foreach (var account in new[] { good, other })
            {
                // Each accepted account gets a valid caller whose members include StatusCheck.
                var caller = TradeCallerManager.Get(account);
                Assert.True(caller?.IsValid, $"{account} not logged in");
                Assert.Contains(UseTraderMember.StatusCheck, caller.UseMembers);
            }
            // A refused account leaves no caller registered.
            Assert.Null(TradeCallerManager.Get(refused));
        }

        [Fact]
        public async Task A_refused_account_can_be_logged_in_again_once_its_password_is_entered()
        {
            var account = Account("ma8-11", "");
            // The first batch fails on the empty password. Setting the password on the same
            // account object then lets a second batch succeed, so a refusal does not block a
            // retry.
            var first = await LogIn(account);
            Assert.Single(first.Failed);

            account.Password = "pw11";
            var retry = await LogIn(account);

            Assert.Empty(retry.Failed);
            Assert.True(TradeCallerManager.Get(account)?.IsValid);
        }

        [Fact]
        public async Task Accounts_already_logged_in_for_status_are_not_logged_in_again()
        {
            var account = Account("ma8-21", "pw21");
            await LogIn(account);
            var caller = TradeCallerManager.Get(account);
            Assert.NotNull(caller);

            // The account already has a caller for status. LoginAccounts therefore returns false,
            // no event fires, and the existing caller is kept.
            var again = await LogIn(account);

            Assert.False(again.Started);
            Assert.Empty(again.Events);
            Assert.Same(caller, TradeCallerManager.Get(account));
        }

        [Fact]
        public async Task The_main_account_logged_in_alone_joins_the_batch_on_its_existing_caller()
        {
            var main = Account("ma8-31", "pw31");
            // A single login outside any batch, with UseTraderMember.Unknown. Its caller is then
            // made main.
            var single = await new LoginTrader().BeginLogin(main, main.ApiID, UseTraderMember.Unknown);
            Assert.False(single.IsError, single.ErrorMsg);
            var caller = TradeCallerManager.Get(main);
            TradeCallerManager.SetMain(caller);

            var batch = await LogIn(main);

            Assert.True(batch.Started);
            Assert.Empty(batch.Failed);
            Assert.Equal(new[] { "ma8-31" }, batch.Of("success"));
            Assert.Same(caller, TradeCallerManager.Get(main));
            // The batch reuses the existing caller and appends StatusCheck after Unknown, rather
            // than creating a new caller.
            Assert.Equal(new[] { UseTraderMember.Unknown, UseTraderMember.StatusCheck }, caller.UseMembers);
        }
    }
}
