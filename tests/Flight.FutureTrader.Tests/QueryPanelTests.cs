/*
 * Tests of the query panels' logic and of the order operations behind them. QueryPanelTests runs
 * conversions with no counter: a position is written into a grid row through PosViewConvert and
 * read back, order and trade lists are sorted by trading day, and price texts and conditions are
 * checked or parsed. QueryPanelOrderTests logs accounts in through HostArrange, sends orders with
 * a TradeCaller, runs an OrderOperation or condition call, then reads the orders back from the
 * counter to see how each ended. Both classes are in the "HostState" collection, so xUnit runs
 * them one at a time while they write the shared variety table, quotes and settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Flight.Base;
using Flight.FutureTrader.Controls.Condition;
using Flight.FutureTrader.Query;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;
using Hevo.Core;
using Ths.Sdk.NewProtocol;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>
    /// What the query panels run without a window: position rows, the order of orders and fills,
    /// the price checks, the conditions of conditional orders.
    /// </summary>
    [Collection("HostState")]
    public class QueryPanelTests
    {
        /// <summary>The position grid's columns, typed as QryPositionControl types them.</summary>
        private static readonly (string Name, ColumnType ColumnType, ColumnColorType ColorType)[] PositionColumns =
            new[] { "品种", "标的", "合约号", "交易所", "多空", "买卖", "交易类型", "账户", "期商账号", "账户编号", "投保" }
                .Select(n => (n, ColumnType.String, ColumnColorType.Custom))
                .Concat(new[] { "总仓", "可用", "今仓", "今可用", "TAS仓位", "份数" }.Select(n => (n, ColumnType.Number, ColumnColorType.Custom)))
                .Concat(new[] { "开仓均价", "市值", "价值", "保证金", "持仓均价", "TAS成本", "入市价差" }.Select(n => (n, ColumnType.Preceise, ColumnColorType.Custom)))
                .Concat(new[] { "盈利价差", "逐笔浮盈", "盈亏", "盯市浮盈", "实时盈亏" }.Select(n => (n, ColumnType.Preceise, ColumnColorType.RiseByZero)))
                .Append(("浮盈比例", ColumnType.Percentage, ColumnColorType.RiseByZero))
                .Append(("资金占比", ColumnType.Percentage, ColumnColorType.Custom))
                .ToArray();

        /// <summary>
        /// Each field gets a distinct, non-default value, so a value written into or read from the
        /// wrong column breaks the round trip; ProductClass stays at its default. The account
        /// parameter lets the merge test build two positions that differ only in account.
        /// </summary>
        private static PositionInfo SamplePosition(string account = "t5-pos-1") => new PositionInfo
        {
            BrokerAccount = new BrokerAccount { AccountID = account, CompanyID = "t5co", CounterID = 7 },
            Symbol = "qpr2409",
            Exchange = Exchange_F.DCE,
            PosSide = PosSide.Short,
            HedgeFlag = HedgeFlag.Hedge,
            Position = 10,
            Frozen = 3,
            TodayPositon = 4,
            TodayEnablePosition = 2,
            TasPosition = 1,
            TasPositionCost = 3499.5,
            OpenAvgPrice = 3500.4,
            HoldAvgPrice = 3501.2,
            DropIncome = -120.5,
            DropIncomeFloat = 250.25,
            Margin = 35004,
            MarketValue = 350040,
            PositionInfoEx = new PositionInfoEx { ProfitUnit = 2.5, ProfitRatio = 0.125, FundRatio = 0.35 },
        };

        /// <summary>
        /// One RowValue-typed column per entry of PositionColumns, 31 in all, so each cell holds a
        /// RowValue and any column BuildDataRow does not write stays DBNull.
        /// </summary>
        private static DataTable PositionTable()
        {
            var table = new DataTable();
            foreach (var column in PositionColumns)
            {
                table.Columns.Add(column.Name, typeof(RowValue));
            }
            return table;
        }

        /// <summary>A row added as the position panel adds it.</summary>
        private static DataRow Row(DataTable table, PositionInfo position)
        {
            // Rows.Add with no values appends a row of DBNull cells and returns it, so
            // BuildDataRow fills a row already in the table, as the panel's rows are.
            DataRow row = table.Rows.Add();
            // BuildPosDict maps the position to values keyed by column name; BuildDataRow writes
            // them into the row by the column list.
            PosViewConvert.BuildDataRow(PositionColumns, row, PosViewConvert.BuildPosDict(position));
            return row;
        }

        /// <summary>
        /// Every field the grid carries, gathered into nested value tuples so one Assert.Equal
        /// compares them all element by element.
        /// </summary>
        private static object Shown(PositionInfo p) => (p.BrokerAccount, p.Symbol, p.Exchange, p.ProductClass, p.PosSide, p.HedgeFlag,
            (p.Position, p.Frozen, p.TodayPositon, p.TodayEnablePosition, p.TasPosition, p.TasPositionCost),
            (p.OpenAvgPrice, p.HoldAvgPrice, p.DropIncome, p.DropIncomeFloat, p.Margin, p.MarketValue),
            (p.PositionInfoEx.ProfitUnit, p.PositionInfoEx.ProfitRatio, p.PositionInfoEx.FundRatio));

        [Fact]
        public void A_position_row_reads_back_as_the_position_it_shows()
        {
            PositionInfo position = SamplePosition();

            // Round trip: position to dictionary to row, then ToPositionInfo back; the result must
            // match on every shown field.
            Assert.Equal(Shown(position), Shown(PosViewConvert.ToPositionInfo(Row(PositionTable(), position))));
        }

        [Fact]
        public void A_row_merged_from_several_accounts_reads_back_without_an_account()
        {
            // GetPositionCollection merges the two same-symbol positions of t5-pos-1 and t5-pos-2;
            // Single asserts they became one row.
            var merged = new List<PositionInfo> { SamplePosition("t5-pos-1"), SamplePosition("t5-pos-2") }.GetPositionCollection().Single();

            PositionInfo read = PosViewConvert.ToPositionInfo(Row(PositionTable(), merged));

            // The merged row belongs to no one account, so the read-back account has an empty
            // unique ID, while the lots add up: 10 + 10 = 20.
            Assert.Equal(string.Empty, read.BrokerAccount.GetUniqueAccountID());
            Assert.Equal(20, read.Position);
        }

        [Fact]
        public void A_profit_push_rewrites_the_profit_cells_and_keeps_the_lots()
        {
            DataRow row = Row(PositionTable(), SamplePosition());
            PositionInfo pushed = SamplePosition();
            // The push also changes the lots, to show that the profit dictionary does not carry
            // them.
            pushed.Position = 99;
            pushed.DropIncomeFloat = -80;
            pushed.Margin = 36000;
            pushed.PositionInfoEx.ProfitRatio = -0.2;

            // Only the cells named in BuildPosProfitDict are rewritten; the rest keep what Row
            // wrote.
            PosViewConvert.BuildDataRow(PositionColumns, row, PosViewConvert.BuildPosProfitDict(pushed));
            PositionInfo read = PosViewConvert.ToPositionInfo(row);

            // Position stays 10 rather than 99, while float profit, margin and profit ratio take
            // the pushed -80, 36000 and -0.2.
            Assert.Equal((10, -80d, 36000d, -0.2), (read.Position, read.DropIncomeFloat, read.Margin, read.PositionInfoEx.ProfitRatio));
            // A null push yields an empty dictionary, so BuildDataRow would write nothing.
            Assert.Empty(PosViewConvert.BuildPosProfitDict(null));
        }

        [Fact]
        public void Rows_that_show_no_position_read_as_none()
        {
            DataTable table = PositionTable();
            DataRow total = table.Rows.Add();
            // A totals row: only summed cells, float profit and share count, with no account or
            // symbol.
            PosViewConvert.BuildDataRow(PositionColumns, total, new Dictionary<string, object> { { "逐笔浮盈", 12.5 }, { "份数", 20 } });
            DataRow deleted = Row(table, SamplePosition());
            // AcceptChanges first makes the row Unchanged, so Delete marks it Deleted and keeps it
            // in the table; Delete on a row still in the Added state would remove it outright.
            table.AcceptChanges();
            deleted.Delete();
            DataRow dropped = Row(table, SamplePosition());
            // Remove detaches the row, leaving its RowState Detached.
            table.Rows.Remove(dropped);

            // Null, a totals row, a deleted row and a detached row each read as null.
            Assert.Null(PosViewConvert.ToPositionInfo(null));
            Assert.Null(PosViewConvert.ToPositionInfo(total));
            Assert.Null(PosViewConvert.ToPositionInfo(deleted));
            Assert.Null(PosViewConvert.ToPositionInfo(dropped));
        }

        [Theory]
        [InlineData(PosSide.Long, ProductClass.Future, "多空")]
        [InlineData(PosSide.Short, ProductClass.Option, "买卖")]
        public void The_side_reads_back_from_the_column_the_product_shows_it_in(PosSide side, ProductClass product, string column)
        {
            PositionInfo position = SamplePosition();
            position.PosSide = side;
            // The product class decides the side column: a future shows its side under 多空, an
            // option under 买卖.
            position.ProductClass = product;
            DataRow row = Row(PositionTable(), position);

            // The other side column was never written, so it still holds DBNull.
            Assert.Equal(DBNull.Value, row[column == "多空" ? "买卖" : "多空"]);
            Assert.Equal(side, PosViewConvert.ToPositionInfo(row).PosSide);
        }

        /// <summary>
        /// TimeSpan.Parse reads "10:00" as hours and minutes and "19:59:59" with seconds.
        /// </summary>
        private static DateTime At(string time) => DateTime.Today + TimeSpan.Parse(time);

        [Fact]
        public void Working_orders_list_by_trading_day_and_newest_order_number_first_within_a_second()
        {
            // Three orders share 10:00 with IDs "9", " 10" and "8"; the 21:00 one is in the night
            // session.
            var orders = new[] { ("10:00", "9"), ("21:00", "3"), ("10:00", " 10"), ("14:00", "12"), ("10:00", "8") }
                .Select(o => new OrderInfo { OrderTime = At(o.Item1), OrderID = o.Item2 }).ToList();

            // The 21:00 order opens the trading day, so it is oldest and comes last. Within 10:00
            // the IDs compare as numbers: " 10" precedes 9 and 8, where an ordinal descending
            // string sort would give 9, 8, " 10".
            Assert.Equal(new[] { "12", " 10", "9", "8", "3" }, orders.OrderByTimeDescThenID().Select(o => o.OrderID));
        }

        [Fact]
        public void Orders_from_20_00_on_open_the_trading_day()
        {
            var orders = new[] { "09:00", "20:00", "14:59", "23:30", "19:59:59" }
                .Select(t => new OrderInfo { OrderID = t, OrderTime = At(t) }).ToList();

            // Ascending by trading day: orders from 20:00 on come first, and 19:59:59 is the last
            // of the day, one second before the next day opens.
            Assert.Equal(new[] { "20:00", "23:30", "09:00", "14:59", "19:59:59" }, orders.OrderByTime().Select(o => o.OrderID));
        }

        [Fact]
        public void Trades_list_newest_first_with_the_night_session_last()
        {
            var trades = new[] { "14:30", "21:00", "09:05", "22:10" }
                .Select(t => new TransactionInfo { ExecutionID = t, ExecutionTime = At(t) }).ToList();

            // Newest first: the day session's 14:30 and 09:05, then the night session's 22:10 and
            // 21:00, which began the day.
            Assert.Equal(new[] { "14:30", "09:05", "22:10", "21:00" }, trades.OrderByTimeDesc().Select(t => t.ExecutionID));
        }

        [Theory]
        [InlineData("3500.2", 3000, 4000, null)]
        [InlineData("3500.3", 3000, 4000, "需是最小变动价位0.2的整数倍")]
        [InlineData("4000.2", 3000, 4000, "价格需在跌停价3000和涨停价4000之间")]
        [InlineData("", 3000, 4000, "请输入价格")]
        [InlineData("abc", 3000, 4000, "请输入价格")]
        public void A_set_price_keeps_the_price_step_within_the_limit_prices(string text, double lower, double upper, string error)
        {
            // The 0.2 step in the error text comes from the "qpr" variety, so it must be
            // registered before CheckPrice.
            QueryPanelHost.AddVariety();

            // With limits 3000 and 4000: 3500.2 is 17501 steps of 0.2 and passes; 3500.3 is no
            // whole number of steps; 4000.2 is a whole number of steps but above the upper limit;
            // empty text and "abc" do not parse as a price.
            ResultInfo result = TwoBtnPriceCheck.CheckPrice(text, lower, upper, "qpr2409");

            // A passing check compares as null, so one data column holds both outcomes.
            Assert.Equal(error, result.IsError ? result.ErrorMsg : null);
        }

        [Fact]
        public void A_price_condition_reads_back_as_written()
        {
            // Building ">=" with 3500.2 and parsing the text back must give the same comparison
            // and price.
            Assert.True(SetCondOrderRules.TryParsePriceCondition(SetCondOrderRules.BuildPriceCondition(">=", 3500.2), out string readCompare, out double readPrice));
            Assert.Equal((">=", 3500.2), (readCompare, readPrice));
        }

        [Theory]
        [InlineData(" <= 3500 ", true)]
        [InlineData(">3500", false)]
        [InlineData(">=abc", false)]
        [InlineData("", false)]
        public void Only_a_comparison_and_a_price_read_as_a_price_condition(string text, bool isCondition)
        {
            // Outer and inner spaces are accepted; a lone ">", a non-numeric price and empty text
            // are not.
            Assert.Equal(isCondition, SetCondOrderRules.TryParsePriceCondition(text, out _, out _));
        }

        /// <summary>As the conditional-order grid shows them: the price of price-and-time types in ConditionAdded, their time in Condition.</summary>
        [Theory]
        [InlineData(ConditionType.PriceCondition, "Condition", false)]
        [InlineData(ConditionType.DelayType, null, true)]
        [InlineData(ConditionType.PriceAndTimeAddCondition, "ConditionAdded", true)]
        public void Each_condition_type_keeps_its_price_and_time_where_the_grid_shows_them(ConditionType type, string priceField, bool hasTime)
        {
            // A price condition keeps its price in Condition with no time, a delay has no price
            // field but a time, and price-and-time keeps its price in ConditionAdded with a time.
            Assert.Equal((priceField, hasTime), (SetCondOrderRules.PriceConditionField(type), SetCondOrderRules.HasTimeCondition(type)));
        }
    }

    /// <summary>Arranges host state for the tests that trade through the stand-in counter.</summary>
    internal static class QueryPanelHost
    {
        /// <summary>The variety of this file: tick 0.2 at the Dalian exchange.</summary>
        public static void AddVariety()
        {
            // Writes the "qpr" entry of the shared variety table, replacing any earlier one, so
            // every test may call it.
            QuerySupport.VarietyInfos["qpr"] = new VarietyInfo { Type = "qpr", Name = "查询测试", Market = Exchange_F.DCE, PriceStep = 0.2, TradeUnit = 10 };
        }
    }

    /// <summary>
    /// Working and conditional orders through the stand-in counter and condition service: an
    /// order sent, then cancelled or followed, ends as the counter reports it.
    /// </summary>
    [Collection("HostState")]
    public sealed class QueryPanelOrderTests : IDisposable
    {
        /// <summary>
        /// Accounts this test logged in, kept so Dispose can log each out before the next test in
        /// the collection.
        /// </summary>
        private readonly List<BrokerAccount> _loggedIn = new List<BrokerAccount>();

        /// <summary>
        /// xUnit builds a new instance per test, so the variety is registered before each one.
        /// </summary>
        public QueryPanelOrderTests()
        {
            QueryPanelHost.AddVariety();
        }

        public void Dispose()
        {
            // Dispose runs after a failing test too, removing the callers logged in before the
            // failure.
            _loggedIn.ForEach(HostArrange.LogOut);
        }

        /// <summary>
        /// Accounts share company t5co and counter 7; each test uses its own IDs so its callers and
        /// orders do not mix with another test's.
        /// </summary>
        private static BrokerAccount Account(string id) => new BrokerAccount { AccountID = id, CompanyID = "t5co", CounterID = 7 };

        private async Task<TradeCaller> LogIn(string id)
        {
            var caller = await HostArrange.LogIn(Account(id), "t5-pw");
            // Records the caller's own account, the one registered with TradeCallerManager.
            _loggedIn.Add(caller.BrokerAccount);
            return caller;
        }

        /// <summary>
        /// Limit prices 110 and 90; the follow theory reads its prices from this quote: ask for
        /// opponent, bid for queue, upper limit for market.
        /// </summary>
        private static void Quote(string symbol, double last, double bid, double ask)
            => QuoteManager.Instance.PutQuote(symbol, new QuoteInfo { LastPrice = last, BidPrice1 = bid, AskPrice1 = ask, UpperLimitPx = 110, LowerLimitPx = 90 });

        /// <summary>Sends an order and returns it as the counter holds it.</summary>
        private static async Task<OrderInfo> Send(TradeCaller caller, string symbol, OrderSide side, double price, int lots = 2, ParentOrder parent = null)
        {
            var arg = new SendOrderArg { Symbol = symbol, Exchange = Exchange_F.DCE, OrderSide = side, Offset = Offset.Open, OrderType = OrderType.Limit, Price = price, Quantity = lots };
            // With a parent the order goes through MultiSendOrder, which sends it under that
            // parent.
            ResultInfo<string> sent = parent == null ? await caller.SendOrder(arg) : await caller.MultiSendOrder(arg, parent);
            Assert.False(sent.IsError, sent.ErrorMsg);
            // The send returns the order ID in Data; reading the order back gives its status and
            // fields as the counter set them.
            return (await Orders(caller)).Single(o => o.OrderID == sent.Data);
        }

        private static async Task<List<OrderInfo>> Orders(TradeCaller caller) => (await caller.GetOrderInfo()).Data;

        /// <summary>
        /// Looks the order up afresh, as the counter may have changed its status since it was sent.
        /// </summary>
        private static async Task<OrderStatus> StatusOf(TradeCaller caller, OrderInfo order) => (await Orders(caller)).Single(o => o.OrderID == order.OrderID).Status;

        [Fact]
        public async Task Cancelling_a_working_order_cancels_it_at_the_counter()
        {
            TradeCaller caller = await LogIn("t5-cancel-1");
            OrderInfo order = await Send(caller, "qpr2409", OrderSide.Buy, 95);

            // The logged-out case below shows CancelOrder looks up the caller by the order's
            // account before cancelling.
            ResultInfo result = await OrderOperation.CancelOrder(order);

            Assert.Equal(0, result.ErrorNo);
            Assert.Equal(OrderStatus.Canceled, await StatusOf(caller, order));
        }

        [Fact]
        public async Task Cancelling_fails_with_the_reason_for_no_order_a_logged_out_account_or_a_filled_order()
        {
            TradeCaller caller = await LogIn("t5-cancel-2");
            Quote("qpr2410", 100.2, 100, 100.4);
            // Buying at the ask of 100.4 fills at once, giving an order that can no longer be
            // cancelled.
            OrderInfo filled = await Send(caller, "qpr2410", OrderSide.Buy, 100.4);
            // No caller is registered for this account, as it never logged in.
            OrderInfo loggedOut = new OrderInfo { BrokerAccount = Account("t5-cancel-out"), OrderID = "1", Symbol = "qpr2410" };

            Assert.Equal("撤单委托单为空", (await OrderOperation.CancelOrder(null)).ErrorMsg);
            Assert.Equal("t5-cancel-out账号已退出或未登录", (await OrderOperation.CancelOrder(loggedOut)).ErrorMsg);
            Assert.Equal("委托已成交或已撤销", (await OrderOperation.CancelOrder(filled)).ErrorMsg);
        }

        [Fact]
        public async Task Cancel_all_cancels_each_working_order_and_counts_the_failures()
        {
            TradeCaller first = await LogIn("t5-cancelall-1");
            TradeCaller second = await LogIn("t5-cancelall-2");
            Quote("qpr2411", 100.2, 100, 100.4);
            // orders[0] and orders[1] rest (buy 95 under the ask, sell 105 over the bid),
            // orders[2] fills on sending at the ask, and orders[3] belongs to an account never
            // logged in.
            var orders = new List<OrderInfo>
            {
                await Send(first, "qpr2411", OrderSide.Buy, 95),
                await Send(second, "qpr2411", OrderSide.Sell, 105),
                await Send(second, "qpr2411", OrderSide.Buy, 100.4),
                new OrderInfo { BrokerAccount = Account("t5-cancelall-out"), OrderID = "1", Symbol = "qpr2411" },
            };

            ResultInfo result = await OrderOperation.CancelAll(orders);

            // Two of the four cannot be cancelled, yet the message counts one failure; both
            // resting orders end cancelled.
            Assert.Equal("撤单委托单失败数量：1", result.ErrorMsg);
            Assert.Equal(OrderStatus.Canceled, await StatusOf(first, orders[0]));
            Assert.Equal(OrderStatus.Canceled, await StatusOf(second, orders[1]));
            Assert.Equal("暂无可撤的挂单", (await OrderOperation.CancelAll(new List<OrderInfo>())).ErrorMsg);
        }

        /// <summary>The toolbar's 排队跟 names the queue price OrderType.Line.</summary>
        [Theory]
        [InlineData(OrderType.Opponent, 100.4)]
        [InlineData(OrderType.Line, 100)]
        [InlineData(OrderType.Market, 110)]
        public async Task Following_an_order_cancels_it_and_sends_its_lots_at_the_price_of_the_follow(OrderType followType, double price)
        {
            // The follow type is part of the account ID, so each theory case logs in its own
            // account.
            TradeCaller caller = await LogIn("t5-follow-" + followType);
            Quote("qpr2412", 100.2, 100, 100.4);
            OrderInfo order = await Send(caller, "qpr2412", OrderSide.Buy, 95);

            // Following cancels the 2-lot buy and resends it: opponent at the ask 100.4, queue at
            // the bid 100, market at the upper limit 110.
            ResultInfo result = await OrderOperation.OrderFollow(order, followType, "跟单");

            Assert.Equal(0, result.ErrorNo);
            Assert.Equal(OrderStatus.Canceled, await StatusOf(caller, order));
            // The counter now holds two orders for the account, so the one with a different ID is
            // the new one.
            OrderInfo followed = (await Orders(caller)).Single(o => o.OrderID != order.OrderID);
            Assert.Equal((price, 2, OrderSide.Buy), (followed.Price, followed.Quantity, followed.OrderSide));
        }

        [Fact]
        public async Task Modifying_the_price_resends_the_order_at_the_price_set()
        {
            TradeCaller caller = await LogIn("t5-modify");
            Quote("qpr2412", 100.2, 100, 100.4);
            OrderInfo order = await Send(caller, "qpr2412", OrderSide.Sell, 105);

            // A Limit follow with a price modifies: the sell at 105 is cancelled and resent at
            // 104.2, above the bid of 100, so it queues.
            await OrderOperation.OrderFollow(order, OrderType.Limit, "限价", 104.2);

            Assert.Equal(OrderStatus.Canceled, await StatusOf(caller, order));
            OrderInfo modified = (await Orders(caller)).Single(o => o.OrderID != order.OrderID);
            Assert.Equal((104.2, OrderStatus.NoTradeQueueing), (modified.Price, modified.Status));
        }

        [Fact]
        public async Task Following_without_a_quote_leaves_the_order_working()
        {
            TradeCaller caller = await LogIn("t5-follow-noquote");
            OrderInfo order = await Send(caller, "qpr2501", OrderSide.Buy, 95);

            ResultInfo result = await OrderOperation.OrderFollow(order, OrderType.Opponent, "对价跟");

            // No quote was put for qpr2501, so the opponent price fails and the original order is
            // left working, uncancelled.
            Assert.Equal("对手价行情获取失败：qpr2501", result.ErrorMsg);
            Assert.Equal(OrderStatus.NoTradeQueueing, await StatusOf(caller, order));
        }

        [Fact]
        public async Task Following_an_order_the_counter_has_filled_reports_the_failed_cancel_and_sends_nothing()
        {
            TradeCaller caller = await LogIn("t5-follow-filled");
            Quote("qpr2412", 100.2, 100, 100.4);
            OrderInfo order = await Send(caller, "qpr2412", OrderSide.Buy, 100.4);

            ResultInfo result = await OrderOperation.OrderFollow(order, OrderType.Limit, "限价", 100.2);

            // The buy filled when sent, so the cancel fails with ErrorNo 100 and no new order is
            // sent.
            Assert.Equal(100, result.ErrorNo);
            Assert.Single(await Orders(caller));
        }

        [Fact]
        public async Task Following_a_trade_group_row_follows_each_account_order_under_one_parent_of_the_group()
        {
            TradeCaller first = await LogIn("t5-group-1");
            TradeCaller second = await LogIn("t5-group-2");
            Quote("qpr2412", 100.2, 100, 100.4);
            // Both children go under this parent, 2 and 3 lots; its ParentOrderID is read after
            // the sends.
            var parent = new ParentOrder { GroupID = "t5-group" };
            var children = new List<OrderInfo> { await Send(first, "qpr2412", OrderSide.Buy, 95, 2, parent), await Send(second, "qpr2412", OrderSide.Buy, 95, 3, parent) };
            // The group row as the grid shows it: no account, the parent's ID and the summed 5
            // lots.
            var groupRow = new OrderInfo { BrokerAccount = new BrokerAccount(), ParentOrderID = parent.ParentOrderID, Symbol = "qpr2412", OrderSide = OrderSide.Buy, Quantity = 5 };

            // NaN means no set price; the children passed in are the account orders the follow
            // acts on.
            await OrderOperation.OrderFollow(groupRow, OrderType.Opponent, "对价跟", double.NaN, children);

            var followed = new List<OrderInfo>();
            foreach (var (caller, child) in new[] { (first, children[0]), (second, children[1]) })
            {
                Assert.Equal(OrderStatus.Canceled, await StatusOf(caller, child));
                followed.Add((await Orders(caller)).Single(o => o.OrderID != child.OrderID));
            }
            // Each child is followed with its own lots at the ask 100.4, not with the row's 5.
            Assert.Equal(new[] { (100.4, 2), (100.4, 3) }, followed.Select(o => (o.Price, o.Quantity)));
            // All follow orders share one parent, and that parent keeps the group ID.
            Assert.Single(followed.Select(o => o.ParentOrderID).Distinct());
            Assert.Equal("t5-group", OrderParentManager.GetParentOrderByID(followed[0].ParentOrderID).GroupID);
        }

        [Fact]
        public async Task Over_price_follow_sends_the_order_the_set_ticks_beyond_the_opposite_price()
        {
            TradeCaller caller = await LogIn("t5-overprice");
            Quote("qpr2412", 100.2, 100, 100.4);
            // Over-price setting for variety qpr, keyed by the exchange's enum description.
            SettingManager.Instance.UpdateOverPrice(Exchange_F.DCE.GetEnumDescription(), "qpr", "2|3");
            OrderInfo order = await Send(caller, "qpr2412", OrderSide.Sell, 105);

            ResultInfo result = await OrderOperation.SuperFollowHandle(order);

            Assert.Equal(0, result.ErrorNo);
            OrderInfo followed = (await Orders(caller)).Single(o => o.OrderID != order.OrderID);
            // For this sell the follow lands 3 ticks of 0.2 under the bid of 100, at 99.4;
            // compared to 6 decimals because 100 - 3 * 0.2 in doubles need not match exactly.
            Assert.Equal(100 - 3 * 0.2, followed.Price, 6);
        }

        /// <summary>Sets the continuous follow's step limit and interval for the test, and restores them.</summary>
        private static async Task<ResultInfo> KeepFollow(OrderInfo order, string stepLimit)
        {
            // Saves the current values, null when unset, so they can be put back.
            string oldStep = SettingManager.Instance.GetValue(ConfigureKeys.StopFollowPriceStep, null);
            string oldInterval = SettingManager.Instance.GetValue(ConfigureKeys.FollowPriceTriggeringConditions, null);
            SettingManager.Instance.SetValue(ConfigureKeys.StopFollowPriceStep, stepLimit);
            SettingManager.Instance.SetValue(ConfigureKeys.FollowPriceTriggeringConditions, "1");
            try
            {
                return await OrderOperation.KeepFollow(order);
            }
            finally
            {
                // The finally restores both even if KeepFollow throws, so later tests in the
                // collection see the earlier settings.
                SettingManager.Instance.SetValue(ConfigureKeys.StopFollowPriceStep, oldStep);
                SettingManager.Instance.SetValue(ConfigureKeys.FollowPriceTriggeringConditions, oldInterval);
            }
        }

        [Fact]
        public async Task Continuous_follow_chases_the_unfilled_lots_by_ticks_until_the_counter_fills_them()
        {
            TradeCaller caller = await LogIn("t5-keepfollow");
            // Bid 100.2, ask 100.4; the buy of 3 at 100 rests one tick under the bid.
            Quote("qpr2503", 100.2, 100.2, 100.4);
            OrderInfo order = await Send(caller, "qpr2503", OrderSide.Buy, 100, 3);
            // The row of the order once one of its lots has filled.
            order.Filled = 1;

            ResultInfo result = await KeepFollow(order, "3");

            Assert.Equal(0, result.ErrorNo);
            Assert.Equal(OrderStatus.Canceled, await StatusOf(caller, order));
            OrderInfo chased = (await Orders(caller)).Single(o => o.OrderID != order.OrderID);
            // The 2 unfilled lots (3 sent, 1 marked filled) are chased to the ask 100.4, 2 ticks
            // above 100 and within the limit of 3, where they fill.
            Assert.Equal((100.4, 2, OrderStatus.AllTraded), (chased.Price, chased.Quantity, chased.Status));
        }

        [Fact]
        public async Task Continuous_follow_stops_when_the_market_is_beyond_the_step_limit()
        {
            TradeCaller caller = await LogIn("t5-keepfollow-limit");
            // The ask of 101.2 is 6 ticks of 0.2 above the buy at 100, beyond the limit of 3, so
            // following stops and the order stays working.
            Quote("qpr2504", 101, 101, 101.2);
            OrderInfo order = await Send(caller, "qpr2504", OrderSide.Buy, 100);

            ResultInfo result = await KeepFollow(order, "3");

            Assert.StartsWith("追价终止", result.ErrorMsg);
            Assert.Equal(OrderStatus.NoTradeQueueing, await StatusOf(caller, order));
        }

        [Fact]
        public async Task A_trade_group_conditional_order_is_modified_through_its_running_legs_only()
        {
            BrokerAccount first = Account("t5-cond-1"), second = Account("t5-cond-2");
            foreach (BrokerAccount account in new[] { first, second })
            {
                // Init returns an empty string on success; each account logs in to the condition
                // service on its own.
                Assert.Equal(string.Empty, await CondiRequest.Init(new CondiLoginReq { client_id = account.AccountID }, new List<string>(), true, account));
            }
            var parent = new CondiParentOrder { GroupID = "t5-cond-group" };
            var legs = new[] { first, second }.Select(a => new CondiOrderInfo { Symbol = "qpr2412", ConditionType = ConditionType.PriceCondition, Condition = ">=101", Volume = 1 }).ToList();
            await CondiOrderOp.CreatePlus(first, legs[0], null, parent);
            await CondiOrderOp.CreatePlus(second, legs[1], null, parent);
            // An order of the first account with no parent, which must not count as part of the
            // group.
            await CondiOrderOp.CreatePlus(first, new CondiOrderInfo { Symbol = "qpr2412", Volume = 1 }, null, null);
            // Cancelling the second leg leaves only the first running.
            await CondiOrderOp.Cancel(second, legs[1].ConditionID);

            List<CondiOrderInfo> running = SetCondOrderRules.GetGroupOrders(parent.ParentOrderID);

            // ConditionIDs are read after CreatePlus set them; only the running leg of this parent
            // returns, not the cancelled leg or the ungrouped order.
            Assert.Equal(legs[0].ConditionID, Assert.Single(running).ConditionID);
            Assert.Empty(SetCondOrderRules.GetGroupOrders("t5-no-such-parent"));
        }
    }
}
