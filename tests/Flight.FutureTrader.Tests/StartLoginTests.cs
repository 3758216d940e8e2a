/*
 * Drives TradeLogin.Login and LoginTrader against a test company with four counters, then checks
 * what TradeCallerManager and LoginTrader hold afterwards. A good login registers a valid
 * TradeCaller. Bad input, an unusable counter, a wrong password or missing contracts are refused
 * with a message and leave the account free. A second main login is refused, while another member
 * shares the caller. Address choice, login history and broker notices are checked as well. The
 * constructor adds the company and a quote contract to global lists only when they are missing.
 * Dispose logs out every account the test tried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flight.Base;
using Flight.FutureTrader.TradeLogic;
using Flight.Sdk;
using Flight.TradeCenter;
using Privotec.CompositeControl.Trade;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>
    /// The login the login window drives (TradeLogin over LoginTrader) against the stand-in counter,
    /// the login history it keeps, and the broker notices the notice window lists.
    /// </summary>
    [Collection("HostState")]
    public class StartLoginTests : IDisposable
    {
        /// <summary>
        /// These IDs exist only in this test data, so lookups by them cannot hit real entries.
        /// </summary>
        private const string CompanyID = "t4-company";
        private const string Symbol = "t4rb2499";

        private readonly ICompany _company;
        /// <summary>
        /// Every account passed through Login, recorded before the attempt whatever its outcome, so
        /// Dispose can log it out.
        /// </summary>
        private readonly List<BrokerAccount> _loggedIn = new List<BrokerAccount>();

        public StartLoginTests()
        {
            // xUnit builds a new instance for each test, but CompanyCollection is global, so a
            // company added by an earlier instance is reused.
            _company = CompanyCollection.Companies.Find(c => c.CompanyID == CompanyID);
            if (_company == null)
            {
                _company = new CompanyItem
                {
                    CompanyID = CompanyID,
                    CompanyName = "T4 期货",
                    CounterList = new List<Counter>
                    {
                        new Counter
                        {
                            // Counter 1 has two addresses. Counters 2 to 4 each lack one thing the
                            // login checks: an address, a loadable root certificate file, or an
                            // auth file.
                            CounterID = 1, CounterName = "t4-front", CounterType = CounterType.CTP, BrokerID = "9999",
                            ApiInfos = new List<ApiInfo>
                            {
                                new ApiInfo { ApiID = 1, TradeIP = "trade-a.t4.example:41205", QuoteIP = "quote-a.t4.example:41213" },
                                new ApiInfo { ApiID = 2, TradeIP = "trade-b.t4.example:41205", QuoteIP = "quote-b.t4.example:41213" },
                            },
                        },
                        new Counter { CounterID = 2, CounterName = "t4-no-address", CounterType = CounterType.CTP, ApiInfos = new List<ApiInfo>() },
                        new Counter { CounterID = 3, CounterName = "t4-no-cert", CounterType = CounterType.CTP, CertFile = "t4-missing-root.cer", ApiInfos = new List<ApiInfo> { new ApiInfo { ApiID = 1, TradeIP = "trade-c.t4.example:41205" } } },
                        new Counter { CounterID = 4, CounterName = "t4-no-auth", CounterType = CounterType.CTP, AuthFile = "t4-missing-auth.dat", ApiInfos = new List<ApiInfo> { new ApiInfo { ApiID = 1, TradeIP = "trade-d.t4.example:41205" } } },
                    },
                };
                CompanyCollection.Companies.Add(_company);
            }
            // Stands for the contract list the quote side supplies; the first test expects the
            // caller to receive this contract.
            if (!QuerySupport.ContractInfosFromQuotes.Any(c => c.Symbol == Symbol))
                QuerySupport.ContractInfosFromQuotes.Add(new ContractInfo { Symbol = Symbol, ContractName = "螺纹2499", Exchange = Exchange_F.SHFE, ProductClass = ProductClass.Future });
        }

        public void Dispose()
        {
            // Frees every attempted account so none stays registered for the next test in the
            // collection.
            foreach (BrokerAccount account in _loggedIn)
                HostArrange.LogOut(account);
        }

        private Counter CounterOf(int counterID) => _company.CounterList.Find(c => c.CounterID == counterID);

        /// <summary>
        /// Builds the key TradeCallerManager and LoginTrader use to find an account; the counter
        /// defaults to 1, the usable one.
        /// </summary>
        private static BrokerAccount Account(string accountID, int counterID = 1) => new BrokerAccount { CompanyID = CompanyID, CounterID = counterID, AccountID = accountID };

        /// <summary>Logs in as the login window does; a login that never finishes fails the test instead of hanging it.</summary>
        private Task<ResultInfo<TradeCaller>> Login(string accountID, string password, int counterID = 1, int apiID = 1)
        {
            // The trimmed ID is recorded because the login registers the trimmed form: logging in
            // as " t4-good " registers t4-good.
            _loggedIn.Add(Account(accountID?.Trim(), counterID));
            // WaitAsync throws a TimeoutException after 60 seconds, failing the test instead of
            // blocking it.
            return TradeLogin.Login(_company, CounterOf(counterID), apiID, accountID, password).WaitAsync(TimeSpan.FromSeconds(60));
        }

        [Fact]
        public async Task A_good_login_connects_the_caller_registers_it_and_hands_it_the_quote_side_contracts()
        {
            ResultInfo<TradeCaller> result = await Login(" t4-good ", "secret");

            Assert.False(result.IsError, result.ErrorMsg);
            Assert.True(result.Data.IsValid);
            // The padded input is found under the trimmed ID, and the logging flag is cleared once
            // the login has finished.
            Assert.Same(result.Data, TradeCallerManager.Get(Account("t4-good")));
            Assert.Equal("t4-good", result.Data.AdapterCfg.BrokerAccount);
            Assert.Contains(result.Data.ContractInfos, c => c.Symbol == Symbol);
            Assert.False(LoginTrader.IsAccoutLogging(Account("t4-good")));
        }

        [Theory]
        [InlineData(null, "t4-input", "secret", "请选择期货公司")]
        [InlineData(1, " ", "secret", "请输入资金账户")]
        [InlineData(1, "t4-input", "", "请输入密码")]
        public async Task A_login_with_missing_input_is_refused_before_the_counter_is_asked(int? counterID, string accountID, string password, string message)
        {
            // Calls TradeLogin directly rather than Login, so the account is not recorded for
            // logout. A space-only account counts as missing.
            ResultInfo<TradeCaller> result = await TradeLogin.Login(_company, counterID == null ? null : CounterOf(counterID.Value), 1, accountID, password);

            Assert.Equal(message, result.ErrorMsg);
            Assert.Null(result.Data);
        }

        [Fact]
        public async Task A_wrong_password_is_refused_by_the_counter_and_the_account_can_still_log_in_with_the_right_one()
        {
            Assert.False((await Login("t4-wrong", "right")).IsError);
            // Logs out first, so the wrong password reaches the counter instead of being refused
            // as an account already logged in.
            HostArrange.LogOut(Account("t4-wrong"));

            ResultInfo<TradeCaller> refused = await Login("t4-wrong", "wrong");

            Assert.True(refused.IsError);
            Assert.Equal("资金账号或密码错误", refused.ErrorMsg);
            Assert.Null(TradeCallerManager.Get(Account("t4-wrong")));
            Assert.False(LoginTrader.IsAccoutLogging(Account("t4-wrong")));
            // A refused login leaves no caller and no logging flag behind, so the right password
            // succeeds again.
            Assert.False((await Login("t4-wrong", "right")).IsError);
        }

        [Theory]
        [InlineData(99, "获取柜台信息失败")]
        [InlineData(2, "获取柜台地址信息失败")]
        [InlineData(3, "加载国密根证书失败")]
        [InlineData(4, "认证文件加载失败！")]
        public async Task A_counter_the_login_cannot_use_refuses_it_with_the_reason_and_leaves_the_account_free(int counterID, string message)
        {
            // Counter 99 is not in the company, so an unlisted counter is built; its login fails
            // on the counter lookup.
            Counter counter = CounterOf(counterID) ?? new Counter { CounterID = counterID, CounterName = "t4-unlisted" };
            BrokerAccount account = Account("t4-counter", counterID);

            ResultInfo<TradeCaller> result = await TradeLogin.Login(_company, counter, 1, "t4-counter", "secret");

            Assert.Equal(message, result.ErrorMsg);
            Assert.Null(TradeCallerManager.Get(account));
            Assert.False(LoginTrader.IsAccoutLogging(account));
        }

        [Fact]
        public async Task A_logged_in_account_is_refused_a_second_main_login_but_shared_with_another_member()
        {
            TradeCaller first = (await Login("t4-twice", "secret")).Data;

            ResultInfo<TradeCaller> again = await Login("t4-twice", "secret");
            // Another member, StatusCheck, asks for the same account through LoginTrader and gets
            // the existing caller, joining its UseMembers, while the repeated main login is
            // refused.
            ResultInfo<TradeCaller> shared = await new LoginTrader().BeginLogin(Account("t4-twice"), 1, UseTraderMember.StatusCheck);

            Assert.Equal("该账号已登录", again.ErrorMsg);
            Assert.True(first.IsValid);
            Assert.False(shared.IsError);
            Assert.Same(first, shared.Data);
            Assert.Contains(UseTraderMember.StatusCheck, first.UseMembers);
        }

        [Theory]
        [InlineData(2, "trade-b.t4.example:41205", "trade-a.t4.example:41205")]
        [InlineData(7, "trade-a.t4.example:41205", "trade-b.t4.example:41205")]
        public async Task The_login_uses_the_chosen_address_or_else_the_first_and_keeps_the_others_for_failover(int apiID, string address, string backup)
        {
            // API 2 takes the second address. API 7 does not exist, so the first address is used.
            // Either way the other address is the only failover entry. The account ID includes
            // apiID, so the two theory rows do not collide.
            ResultInfo<TradeCaller> result = await Login("t4-address" + apiID, "secret", apiID: apiID);

            Assert.Equal(address, result.Data.AdapterCfg.Address);
            Assert.Equal(new[] { backup }, result.Data.AdapterCfg.OtherAddresses);
        }

        [Fact]
        public async Task When_no_contract_can_be_loaded_the_login_fails_and_its_caller_is_dropped()
        {
            // Copies the global contract and variety lists so finally can restore them for later
            // tests.
            List<ContractInfo> contracts = QuerySupport.ContractInfosFromQuotes.ToList();
            Dictionary<string, VarietyInfo> varieties = QuerySupport.VarietyInfos.ToDictionary(v => v.Key, v => v.Value);
            QuerySupport.ContractInfosFromQuotes.Clear();
            QuerySupport.VarietyInfos.Clear();
            try
            {
                ResultInfo<TradeCaller> result = await Login("t4-nocontract", "secret");

                Assert.Equal("初始化合约失败!请检查网络后重试", result.ErrorMsg);
                // The caller comes back but is invalid and unregistered, and the logging flag is
                // cleared, so the account stays free.
                Assert.False(result.Data.IsValid);
                Assert.Null(TradeCallerManager.Get(Account("t4-nocontract")));
                Assert.False(LoginTrader.IsAccoutLogging(Account("t4-nocontract")));
            }
            finally
            {
                QuerySupport.ContractInfosFromQuotes.AddRange(contracts);
                foreach (var variety in varieties)
                    QuerySupport.VarietyInfos[variety.Key] = variety.Value;
            }
        }

        [Fact]
        public void The_login_history_keeps_each_account_once_with_its_latest_login_last_and_no_password()
        {
            // Keeps the stored history string, since SaveHistory writes the shared setting, and
            // restores it in finally.
            string saved = SettingManager.Instance.GetValue("TradeLoginHistory");
            try
            {
                var history = new List<SettingAccount>
                {
                    new SettingAccount { CompanyID = CompanyID, CounterID = 1, Account = "t4-old" },
                    new SettingAccount { CompanyID = CompanyID, CounterID = 1, Account = "t4-other" },
                };
                // Adding an account already in the history moves it to the end: t4-old, t4-other
                // becomes t4-other, t4-old. The password given with it is not written.
                TradeLogin.SaveHistory(TradeLogin.AddToHistory(history, new BrokerAccount { CompanyID = CompanyID, CounterID = 1, AccountID = "t4-old", Password = "secret" }));

                Assert.Equal(new[] { "t4-other", "t4-old" }, TradeLogin.ReadHistory().Select(a => a.Account));
                Assert.DoesNotContain("secret", SettingManager.Instance.GetValue("TradeLoginHistory"));
            }
            finally
            {
                SettingManager.Instance.SetValue("TradeLoginHistory", saved);
            }
        }

        [Fact]
        public void The_notice_window_lists_only_the_broker_s_notices_newest_trade_day_first_in_stored_order_within_a_day()
        {
            var cache = new NoticeInfo
            {
                BrokerNoticeList = new List<BrokerNotice>
                {
                    new BrokerNotice { BrokerName = "other", NoticeList = { new Notice { NoticeDate = "20240105", Content = "x" } } },
                    new BrokerNotice
                    {
                        BrokerName = "t4-broker",
                        NoticeList =
                        {
                            new Notice { NoticeDate = "20240102", Content = "a" },
                            new Notice { NoticeDate = "20240103", Content = "b" },
                            new Notice { NoticeDate = "20240102", Content = "c" },
                        },
                    },
                },
            };

            // Only the named broker's notices come back: the later trade day's notice b comes
            // first, then a and c in stored order. An unknown broker gives an empty list.
            Assert.Equal(new[] { "b", "a", "c" }, cache.GetBrokerNotices("t4-broker").Select(n => n.Content));
            Assert.Empty(cache.GetBrokerNotices("unknown"));
        }
    }
}
