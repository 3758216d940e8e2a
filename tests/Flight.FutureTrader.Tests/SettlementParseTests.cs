/*
 * Checks the statement parsers CtpParse, UfxParse, KsftParse and FixParse. Each takes a JSON array
 * of sections and stores every non-empty section's rows in the AccountAnalyzeDbManager singleton.
 * The rows go under a key built from the parser's three constructor strings, and the account is
 * stored when a currency is found. Rows are read back as JSON objects keyed by numeric field
 * codes. Each test uses its own key strings, so rows stored by other tests in the shared store
 * never mix in.
 */
using System.Collections.Generic;
using System.Linq;
using Flight.FutureTrader.AccountAnalyze;
using Hevo.Util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>
    /// The broker statement parsers: a statement, as the settlement script hands it over (a JSON
    /// array of sections with "segment", "attr" and "val"), is stored by section under the codes of
    /// the row fields.
    /// </summary>
    public class SettlementParseTests
    {
        /// <summary>
        /// One store shared by every test; it is never cleared, so isolation rests on distinct
        /// account keys.
        /// </summary>
        private static readonly AccountAnalyzeDbManager Db = AccountAnalyzeDbManager.Instance;

        /// <summary>
        /// One row becomes a flat val array and several rows become an array of arrays, so the
        /// tests cover both shapes.
        /// </summary>
        private static JObject Section(string segment, string[] attr, params string[][] rows)
            => new JObject
            {
                ["segment"] = segment,
                ["attr"] = new JArray(attr),
                ["val"] = rows.Length == 1 ? new JArray(rows[0]) : new JArray(rows.Select(r => new JArray(r))),
            };

        private static JObject Header(string segment, string name, string date)
            => Section(segment, new[] { "客户名称", "日期" }, new[] { name, date });

        private static string Statement(params JObject[] sections) => new JArray(sections).ToString();

        /// <summary>
        /// Flattens every stored record of one section type for an account; each record's Content
        /// is a JSON array of row objects.
        /// </summary>
        private static List<JObject> Rows(SettlementType type, string accountKey)
            => Db.Query(type, accountKey, "", null).SelectMany(r => JArray.Parse(r.Content)).Cast<JObject>().ToList();

        [Fact]
        public void Ctp_statement_is_stored_by_section_with_the_header_date_and_currency()
        {
            var parser = new CtpParse("ctp-1", "q1", "w1");
            var account = parser.Parse(Statement(
                Header("交易结算单(逐笔对冲)", "张三", "20240105"),
                Section("资金状况", new[] { "统计日期", "期初结存", "客户权益" }, new[] { "x", "1000", "1200" }),
                Section("出入金明细", new[] { "发生日期", "入金", "出金", "币种" }, new[] { "20240105", "500", "0", "人民币" })));

            string key = Db.GetAccountKey("ctp-1", "q1", "w1");
            var saved = Db.QueryAccount(key);
            // Parse returns the same object the store holds.
            Assert.Same(account, saved);
            Assert.Equal("张三", saved.AccountName);
            Assert.Equal("20240105", saved.Date);
            Assert.Equal("人民币", saved.Currency);
            // ZhuBi is 0 for this header segment and 1 for the other header kind in the next test,
            // so the segment title decides it.
            Assert.Equal("0", saved.ZhuBi);

            var asset = Assert.Single(Rows(SettlementType.Asset, key));
            // The section's own first column held x, yet 1001 holds the header date, so the header
            // date replaces that column.
            Assert.Equal("20240105", (string)asset["1001"]);
            Assert.Equal("1000", (string)asset["1002"]);
            Assert.Equal("1200", (string)asset["1014"]);
            var serial = Assert.Single(Rows(SettlementType.BankSerial, key));
            Assert.Equal("500", (string)serial["1203"]);
            Assert.Equal("人民币", (string)serial["1206"]);
            // No trade section was given, so no trade rows exist.
            Assert.Empty(Rows(SettlementType.Trade, key));
        }

        [Fact]
        public void A_statement_without_a_currency_column_stores_its_sections_but_not_the_account()
        {
            var parser = new CtpParse("ctp-2", "q1", "w1");
            var account = parser.Parse(Statement(
                Header("交易结算单(盯市)", "李四", "20240108"),
                Section("资金状况", new[] { "期初结存" }, new[] { "300" })));

            string key = Db.GetAccountKey("ctp-2", "q1", "w1");
            Assert.Equal("1", account.ZhuBi);
            // Without a currency the parsed account is not stored under its key, yet its asset
            // section still is.
            Assert.Null(Db.QueryAccount(key));
            Assert.Equal("300", (string)Assert.Single(Rows(SettlementType.Asset, key))["1002"]);
        }

        [Fact]
        public void Every_row_of_a_section_is_kept_and_an_empty_section_writes_nothing()
        {
            var parser = new CtpParse("ctp-3", "q1", "w1");
            parser.Parse(Statement(
                Header("交易结算单", "王五", "20240109"),
                Section("持仓明细", new[] { "合约", "持仓量" }, new[] { "rb2405", "2" }, new[] { "m2405", "5" }),
                new JObject { ["segment"] = "成交记录", ["attr"] = new JArray("合约"), ["val"] = new JArray() }));

            string key = Db.GetAccountKey("ctp-3", "q1", "w1");
            var rows = Rows(SettlementType.PositionDetail, key);
            // Both rows are kept in their given order. The trade section with an empty val array
            // writes no record at all, so Db.Query itself returns nothing.
            Assert.Equal(new[] { "rb2405", "m2405" }, rows.Select(r => (string)r["1402"]));
            Assert.Equal(new[] { "2", "5" }, rows.Select(r => (string)r["1407"]));
            Assert.Empty(Db.Query(SettlementType.Trade, key, "", null));
        }

        [Fact]
        public void Ufx_derives_the_balance_from_market_values_and_drops_underscores_from_sides()
        {
            var parser = new UfxParse("ufx-1", "q2", "w2");
            parser.Parse(Statement(
                Header("交易结算单", "赵六", "20240110"),
                Section("资金状况", new[] { "当前余额", "客户权益", "客户市值", "期权市值" }, new[] { "", "999", "120000", "20000" }),
                Section("成交记录", new[] { "合约代码", "买卖" }, new[] { "cu2405", "买_入" })));

            string key = Db.GetAccountKey("ufx-1", "q2", "w2");
            var asset = Assert.Single(Rows(SettlementType.Asset, key));
            // The current balance is blank, so it is derived as customer market value minus option
            // market value: 120000 - 20000 = 100000. The same value also replaces the 999 given
            // for field 1014.
            Assert.Equal("100000", (string)asset["1003"]);
            Assert.Equal("100000", (string)asset["1014"]);
            // The underscore in 买_入 is dropped before storing.
            Assert.Equal("买入", (string)Assert.Single(Rows(SettlementType.Trade, key))["1105"]);
        }

        [Fact]
        public void Ksft_puts_the_amount_in_the_column_its_direction_names()
        {
            var parser = new KsftParse("ksft-1", "q3", "w3");
            parser.Parse(Statement(
                Header("交易结算单", "钱七", "20240111"),
                Section("出入金明细", new[] { "发生日期", "方向", "金额" },
                    new[] { "20240111", "入金", "800" }, new[] { "20240111", "出金", "200" })));

            var rows = Rows(SettlementType.BankSerial, Db.GetAccountKey("ksft-1", "q3", "w3"));
            // Ksft gives one amount plus a direction: 入金 puts 800 in 1203 and leaves 1204 absent,
            // and 出金 puts 200 in 1204 and leaves 1203 absent.
            Assert.Equal("800", (string)rows[0]["1203"]);
            Assert.Null((string)rows[0]["1204"]);
            Assert.Equal("200", (string)rows[1]["1204"]);
            Assert.Null((string)rows[1]["1203"]);
        }

        [Fact]
        public void Fix_splits_signed_amounts_and_trims_side_and_offset_words()
        {
            var parser = new FixParse("fix-1", "q4", "w4");
            parser.Parse(Statement(
                Header("交易结算单", "孙八", "20240112"),
                Section("出入金明细", new[] { "日期", "发生金额", "币种" },
                    new[] { "20240112", "-1500.50", "CNY" }, new[] { "20240112", "300.00", "CNY" }),
                Section("成交记录", new[] { "合约", "买卖", "开平" }, new[] { "IF2403", "卖出", "平仓" })));

            string key = Db.GetAccountKey("fix-1", "q4", "w4");
            var serials = Rows(SettlementType.BankSerial, key);
            // A negative amount goes to 1204 without its sign as 1500.5, with 0.00 in 1203. A
            // positive amount stays as given in 1203, with 0.00 in 1204.
            Assert.Equal("1500.5", (string)serials[0]["1204"]);
            Assert.Equal("0.00", (string)serials[0]["1203"]);
            Assert.Equal("300.00", (string)serials[1]["1203"]);
            Assert.Equal("0.00", (string)serials[1]["1204"]);
            var trade = Assert.Single(Rows(SettlementType.Trade, key));
            // 卖出 is cut to 卖 and 平仓 to 平.
            Assert.Equal("卖", (string)trade["1105"]);
            Assert.Equal("平", (string)trade["1111"]);
            // The account is stored here because the 币种 column supplies CNY as its currency.
            Assert.Equal("CNY", Db.QueryAccount(key).Currency);
        }
    }
}
