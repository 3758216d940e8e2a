/*
 * Tests how the trader builds orders and reads chart messages. Orders are built through
 * TradeHelper, OrderBoxOrders, BackHandOperate and StopLossOpenOperate. The chart messages are
 * pipe-separated lines handled by ConditionInteractHelper and StopInteractHelper. The constructor
 * registers three varieties of its own and adds one to the close-today-first list. Tests seed
 * quotes with Quote and settings with Setting, which restores the old value on dispose. Tests that
 * need a logged-in caller get it from HostArrange and log out in finally. The HostState collection
 * keeps these tests apart from others sharing the same process-wide quotes, settings and callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;
using Ths.Sdk;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>
    /// Order entry: the orders built for the board buttons and the order box, the toolbar's
    /// over prices, the back-hand re-open after a fill, attached stops, and the chart-line
    /// message codecs.
    /// </summary>
    [Collection("HostState")]
    public class OrderEntryTests
    {
        /// <summary>
        /// Used for every account here; each account is on counter 1.
        /// </summary>
        private const string Company = "t6-oe";
        // Varieties of this file only: a Dalian one, a Shanghai one closing yesterday's lots first
        // and a Shanghai one closing today's lots first.
        private const string Dce = "oed", Shfe = "oes", ShfeToday = "oet";

        public OrderEntryTests()
        {
            // Dce gets a price step of 1 and both Shanghai varieties a step of 2. The tick
            // arithmetic in the expectations below depends on these steps.
            Variety(Dce, Exchange_F.DCE, 1);
            Variety(Shfe, Exchange_F.SHFE, 2);
            Variety(ShfeToday, Exchange_F.SHFE, 2);
            // ShfeToday is appended to the comma-separated FirstTypeList only when absent, so
            // other entries are kept. For example "ab" becomes "ab,oet", and an empty value
            // becomes just "oet".
            string firstToday = SettingManager.Instance.GetValue(ConfigureKeys.FirstTypeList, string.Empty);
            if (!firstToday.Split(',').Contains(ShfeToday))
                SettingManager.Instance.SetValue(ConfigureKeys.FirstTypeList, string.IsNullOrEmpty(firstToday) ? ShfeToday : firstToday + "," + ShfeToday);
        }

        /// <summary>
        /// Assigning by index overwrites any existing entry, so each construction resets the
        /// variety. Every variety gets a trade unit of 10.
        /// </summary>
        private static void Variety(string code, Exchange_F market, double step)
            => QuerySupport.VarietyInfos[code] = new VarietyInfo { Type = code, Name = code, Market = market, PriceStep = step, TradeUnit = 10 };

        private static Code_F Code(string variety) => new Code_F(variety + "2409");

        /// <summary>
        /// Position on the variety's 2409 contract, with the exchange taken from the registered
        /// variety. The frozen and today arguments set Frozen and TodayEnablePosition.
        /// </summary>
        private static PositionInfo Held(string variety, PosSide side, int lots, int frozen = 0, int today = 0) => new PositionInfo
        {
            Symbol = variety + "2409",
            Exchange = QuerySupport.VarietyInfos[variety].Market,
            PosSide = side,
            Position = lots,
            Frozen = frozen,
            TodayEnablePosition = today,
        };

        /// <summary>
        /// Renders orders as "Side/Offset/Qty@Price" joined by spaces, so an empty list gives an
        /// empty string.
        /// </summary>
        private static string Describe(IEnumerable<SendOrderArg> args)
            => string.Join(" ", args.Select(a => $"{a.OrderSide}/{a.Offset}/{a.Quantity}@{a.Price}"));

        /// <summary>
        /// The bid also serves as the last price.
        /// </summary>
        private static void Quote(string symbol, double bid, double ask)
            => QuoteManager.Instance.PutQuote(symbol, new QuoteInfo { LastPrice = bid, BidPrice1 = bid, AskPrice1 = ask });

        private static Task<TradeCaller> LogIn(string accountId)
            => HostArrange.LogIn(new BrokerAccount { AccountID = accountId, CompanyID = Company, CounterID = 1 }, "pw");

        private static void LogOut(TradeCaller caller) => HostArrange.LogOut(caller.BrokerAccount);

        /// <summary>Sets a setting for the test and puts the old value back afterwards.</summary>
        private static IDisposable Setting(string key, string value)
        {
            // The old value is read with a null default, and the restore writes back exactly what
            // was read.
            string old = SettingManager.Instance.GetValue(key, null);
            SettingManager.Instance.SetValue(key, value);
            return new Restore(() => SettingManager.Instance.SetValue(key, old));
        }

        private sealed class Restore : IDisposable
        {
            private readonly Action _undo;
            public Restore(Action undo) => _undo = undo;
            public void Dispose() => _undo();
        }

        // ---- Three-key / traditional board: the orders of each button ----

        [Theory]
        [InlineData(TradeButtonType.Buy, "Buy/Open/2@3500")]
        [InlineData(TradeButtonType.Sell, "Sell/Open/2@3500")]
        public void Open_buttons_build_one_limit_opening_order_on_their_side(TradeButtonType button, string expected)
        {
            // Two lots at 3500 on the Dalian contract; each button gives a single order.
            var args = TradeHelper.BuildSendOrderArgs(Code(Dce), 3500, 2, button);

            Assert.Equal(expected, Describe(args));
            // Every order is a limit order on the contract's symbol and the Dalian exchange.
            Assert.All(args, a => Assert.Equal((Code(Dce).InstrumentId, Exchange_F.DCE, OrderType.Limit), (a.Symbol, a.Exchange, a.OrderType)));
        }

        [Theory]
        // Outside Shanghai one close of the whole volume; a short is closed by buying.
        [InlineData(Dce, PosSide.Short, "Buy/Close/7@3500")]
        // 10 held, 2 frozen, 3 of today: 5 older lots are closed first, the rest as close-today.
        [InlineData(Shfe, PosSide.Long, "Sell/Close/5@3500 Sell/CloseToday/2@3500")]
        // A variety set to close today's lots first: today's 3, then 4 older.
        [InlineData(ShfeToday, PosSide.Long, "Sell/CloseToday/3@3500 Sell/Close/4@3500")]
        public void Close_button_closes_the_held_side_splitting_today_and_older_lots_in_Shanghai(string variety, PosSide side, string expected)
        {
            // Seven lots are asked from a 10-lot position with 2 frozen and 3 of today, so 8 are
            // free. In each case the order quantities sum to the 7 requested.
            var args = TradeHelper.BuildSendOrderArgs(Code(variety), 3500, 7, TradeButtonType.Close, Held(variety, side, 10, frozen: 2, today: 3));

            Assert.Equal(expected, Describe(args));
        }

        [Fact]
        public async Task Closing_more_than_the_unfrozen_lots_is_cut_down_to_them()
        {
            var caller = await LogIn("t6-close");
            try
            {
                // The setting is restored when the try block ends, before the logout in finally.
                using var noConfirm = Setting(ConfigureKeys.CloseAvailableConfirm, "false");
                string symbol = Code(Dce).InstrumentId;
                // With the quote at 4000/4001, the buy at 4001 meets the ask. The close at 4100
                // sits above the bid, so it rests.
                Quote(symbol, 4000, 4001);
                await caller.SendOrder(new SendOrderArg { Symbol = symbol, Exchange = Exchange_F.DCE, OrderSide = OrderSide.Buy, Offset = Offset.Open, Price = 4001, Quantity = 3 });
                // A resting close of one lot freezes it.
                await caller.SendOrder(new SendOrderArg { Symbol = symbol, Exchange = Exchange_F.DCE, OrderSide = OrderSide.Sell, Offset = Offset.Close, Price = 4100, Quantity = 1 });

                // Asks to close 5 lots of the long position at 4000.
                var args = TradeHelper.GetCloseOrderArgs(PosSide.Long, Code(Dce), caller.BrokerAccount, 5, 4000);

                // 3 held minus 1 frozen leaves 2, so the request for 5 is cut to 2 at the given
                // price of 4000.
                Assert.Equal("Sell/Close/2@4000", Describe(args));
            }
            finally
            {
                LogOut(caller);
            }
        }

        [Theory]
        [InlineData("对手价", OrderType.Cpt)]
        [InlineData(null, OrderType.Limit)]
        public void Price_type_names_give_their_order_type_and_unknown_ones_limit(string name, OrderType expected)
        {
            // A null name counts as unknown and maps to Limit.
            Assert.Equal(expected, TradeHelper.GetOrderType(name));
        }

        // ---- Order box (KJ_NEW_PRICE) ----

        [Theory]
        [InlineData(OrderSide.Buy, true, "Buy/Open/5@3500")]
        // A sell closes the long held; a buy would close a short, and none is held.
        [InlineData(OrderSide.Sell, false, "Sell/Close/5@3500")]
        [InlineData(OrderSide.Buy, false, "")]
        public void Order_box_opens_or_closes_the_position_its_side_closes(OrderSide side, bool open, string expected)
        {
            // One 6-lot long is held and no short.
            var positions = new List<PositionInfo> { Held(Dce, PosSide.Long, 6) };

            // The sell close of 5 fits within the 6 held. A closing buy finds no short, so no
            // order is built and the description is empty.
            Assert.Equal(expected, Describe(OrderBoxOrders.BuildOrderArgs(Code(Dce), side, open, 3500, 5, positions)));
        }

        // ---- Trade toolbar: the prices of its buttons at 超价 ----

        [Theory]
        // The buy button is priced against the short side: the ask and 3 ticks up; the sell
        // button against the long side: the bid and 4 ticks down.
        [InlineData(PosSide.Short, 3504)]
        [InlineData(PosSide.Long, 3496)]
        public void Toolbar_over_price_buys_the_set_ticks_above_the_ask_and_sells_them_below_the_bid(PosSide against, double expected)
        {
            // A 2412 contract, so its quote is separate from the 2409 quotes used by other tests.
            var code = new Code_F(Dce + "2412");
            string market = Exchange_F.DCE.GetEnumDescription();
            // An empty value reads as no override of the variety.
            string old = SettingManager.Instance.GetOverPriceByMarketName(market).GetValueOrDefault(Dce, "");
            // "3|4" sets 3 ticks for the buy button and 4 for the sell. With step 1, the ask 3501
            // + 3 gives 3504, and the bid 3500 - 4 gives 3496.
            SettingManager.Instance.UpdateOverPrice(market, Dce, "3|4");
            // The variety's earlier override is put back when the test ends.
            using var restore = new Restore(() => SettingManager.Instance.UpdateOverPrice(market, Dce, old));
            Quote(code.InstrumentId, 3500, 3501);

            Assert.Equal(expected, TradeHelper.GetOverPrice(code, against));
        }

        // ---- Back-hand ----

        [Theory]
        [InlineData(OrderType.Limit, 3510d, "Sell/Open/2@3510")]
        // Without a price the close takes the quote's price for its type: a sell queues at the ask.
        [InlineData(OrderType.Queue, double.NaN, "Sell/Open/2@3501")]
        public async Task Back_hand_reopens_the_other_side_at_the_close_price_when_the_close_fills(OrderType type, double price, string expected)
        {
            // The order type is part of the account ID, so each theory case logs in its own
            // account.
            var caller = await LogIn("t6-backhand-" + type);
            try
            {
                var account = caller.BrokerAccount;
                string symbol = Code(Dce).InstrumentId;
                // The host loads the account's trades and orders once it is logged in.
                DataCenterManger.TradeCenter.Get(account);
                DataCenterManger.OrderCenter.Get(account);
                Quote(symbol, 3500, 3501);
                // Opens 3 lots long at the ask, giving the position to back-hand.
                await caller.SendOrder(new SendOrderArg { Symbol = symbol, Exchange = Exchange_F.DCE, OrderSide = OrderSide.Buy, Offset = Offset.Open, Price = 3501, Quantity = 3 });
                var held = DataCenterManger.PositionCenter.Get(account).Single(p => p.Symbol == symbol);

                // Back-hands 2 of the 3 lots. The check after it shows that no opening sell exists
                // yet at this point.
                var result = await BackHandOperate.SendBackHandOrder(account, held, 2, type, price);
                Assert.False(result.IsError, result.ErrorMsg);
                Assert.DoesNotContain((await caller.GetOrderInfo()).Data, o => o.OrderSide == OrderSide.Sell && o.Offset == Offset.Open);

                // The new bid of 3512 is above both close prices (3510, and the 3501 ask taken for
                // the queue case). The test then waits for the reopened sell.
                Quote(symbol, 3512, 3513);

                // Poll rereads the orders until an opening sell appears.
                var reopened = await Poll(async () => (await caller.GetOrderInfo()).Data.Where(o => o.OrderSide == OrderSide.Sell && o.Offset == Offset.Open).ToList());
                Assert.Equal(expected, Describe(reopened.Select(o => new SendOrderArg { OrderSide = o.OrderSide, Offset = o.Offset, Quantity = o.Quantity, Price = o.Price })));
                var positions = (await caller.GetPositionInfo()).Data;
                // 3 long minus the 2 closed leaves 1, and the 2 reopened lots form the short.
                Assert.Equal(1, positions.Single(p => p.PosSide == PosSide.Long).Position);
                Assert.Equal(2, positions.Single(p => p.PosSide == PosSide.Short).Position);
            }
            finally
            {
                LogOut(caller);
            }
        }

        /// <summary>
        /// Rereads every 20 ms while the list is empty, at most 100 times (about 2 s). It returns
        /// the last read, which may still be empty.
        /// </summary>
        private static async Task<List<T>> Poll<T>(Func<Task<List<T>>> read)
        {
            var items = await read();
            for (int i = 0; i < 100 && items.Count == 0; i++)
            {
                await Task.Delay(20);
                items = await read();
            }
            return items;
        }

        [Theory]
        [InlineData("none", "未指定反手的持仓")]
        [InlineData("frozen", "持仓可用数量不足")]
        [InlineData("no quote", "行情获取失败")]
        public async Task Back_hand_refuses_without_a_position_free_lots_or_a_price(string situation, string message)
        {
            // The account is never logged in; each case is refused by the back-hand checks on
            // position, free lots or price.
            var account = new BrokerAccount { AccountID = "t6-backhand-refused", CompanyID = Company, CounterID = 1 };
            // 3 held with 2 frozen leaves 1 free lot. Asking for 2 is refused on lots, while the
            // no-quote case asks for 1 so it passes that check and fails on price.
            var held = situation == "none" ? null : Held(Dce, PosSide.Long, 3, frozen: 2);
            if (held != null)
                held.Symbol = Dce + "2499"; // a contract with no quote
            // A NaN price makes the back-hand look up a quote, which the 2499 contract lacks.
            double price = situation == "no quote" ? double.NaN : 3500;

            var result = await BackHandOperate.SendBackHandOrder(account, held, situation == "no quote" ? 1 : 2, OrderType.Cpt, price);

            Assert.True(result.IsError);
            Assert.Contains(message, result.ErrorMsg);
        }

        // ---- Automatic and attached stops (StopLossOpenOperate) ----

        /// <summary>An account whose counter offers stops, with 3 loss and 5 profit ticks set on the Shanghai variety.</summary>
        private static BrokerAccount StopAccount(string accountId, string points = "3|5", bool stopEntry = true)
        {
            // Adds or removes the account's limit stop entry in the shared CondiOrderEntryList, so
            // each call sets up this case's counter state afresh.
            var account = new BrokerAccount { AccountID = accountId, CompanyID = Company, CounterID = 1 };
            if (stopEntry)
                ConditionHelper.CondiOrderEntryList[account] = new List<ConditionEntry> { ConditionEntry.BaseLimitStopOrder };
            else
                ConditionHelper.CondiOrderEntryList.TryRemove(account, out _);
            // Points are "loss|profit" ticks for the Shanghai variety. For example, "3|5" at step
            // 2 gives price differences of 6 and 10.
            SettingManager.Instance.UpdateStopLossProfitPoint(Exchange_F.SHFE.GetEnumDescription(), Shfe, points);
            return account;
        }

        /// <summary>
        /// Renders stops as "Type/Side/TriggerType/Difference" joined by spaces.
        /// </summary>
        private static string Describe(IEnumerable<StopOrderInfo> stops)
            => string.Join(" ", stops.Select(s => $"{s.StopType}/{s.OrderSide}/{s.StopTriggerPriceType}/{s.PriceDifference}"));

        [Theory]
        // Ticks times the price step (2): the loss below a buy and above a sell, the profit opposite.
        [InlineData(OrderSide.Buy, "限价止损止盈", "StopLoss/Sell/PriceDifference/-6 StopProfit/Sell/PriceDifference/10")]
        [InlineData(OrderSide.Sell, "限价止损止盈", "StopLoss/Buy/PriceDifference/6 StopProfit/Buy/PriceDifference/-10")]
        // A trailing stop keeps only the loss ticks, as a distance.
        [InlineData(OrderSide.Sell, "动态追踪", "StopLoss/Buy/DynamicTrack/6")]
        public void Attached_stops_sit_the_set_ticks_from_the_open_on_the_losing_and_winning_side(OrderSide side, string strategy, string expected)
        {
            var account = StopAccount("t6-stop");
            using (Setting(ConfigureKeys.StopAutoWhenOpen, "true"))
            using (Setting(ConfigureKeys.AutoStopDefaultStrategy, strategy))
            {
                Assert.Equal(expected, Describe(StopLossOpenOperate.GetAttachStopOrders(account, Code(Shfe).InstrumentId, side)));
            }
        }

        [Fact]
        public void A_trailing_stop_is_sent_at_the_loss_price_type_not_the_profit_one()
        {
            var account = StopAccount("t6-stop-type");
            using (Setting(ConfigureKeys.StopAutoWhenOpen, "true"))
            using (Setting(ConfigureKeys.AutoStopDefaultStrategy, "动态追踪"))
            using (Setting(ConfigureKeys.StopOrderPriceType, "市价"))
            using (Setting(ConfigureKeys.StopProfitPriceType, "对手价"))
            {
                // Order types are compared through CondiOrderData.GetOrderType, so the test does
                // not depend on which enum value each name maps to.
                var stop = Assert.Single(StopLossOpenOperate.GetAttachStopOrders(account, Code(Shfe).InstrumentId, OrderSide.Buy));

                Assert.Equal(CondiOrderData.GetOrderType("市价"), stop.OrderType);
                Assert.NotEqual(CondiOrderData.GetOrderType("对手价"), stop.OrderType);
            }
        }

        [Theory]
        [InlineData("no stop entry at the counter")]
        [InlineData("switch off")]
        [InlineData("no ticks")]
        public void No_stop_is_attached_without_the_counters_stop_entry_the_switch_or_ticks(string missing)
        {
            // Each case removes one condition: the counter's stop entry, the StopAutoWhenOpen
            // switch, or the ticks (0|0). Any one missing leaves no stop attached.
            var account = StopAccount("t6-stop-off", missing == "no ticks" ? "0|0" : "3|5", missing != "no stop entry at the counter");
            using (Setting(ConfigureKeys.StopAutoWhenOpen, missing == "switch off" ? "false" : "true"))
            using (Setting(ConfigureKeys.AutoStopDefaultStrategy, "限价止损止盈"))
            {
                Assert.Empty(StopLossOpenOperate.GetAttachStopOrders(account, Code(Shfe).InstrumentId, OrderSide.Buy));
            }
        }

        [Theory]
        // Ticks times the price step (2); a trailing stop shows only the loss ticks, as a distance.
        [InlineData("限价止损止盈", "止损价差 6|止盈价差 10")]
        [InlineData("动态追踪", "动态追踪价差 6")]
        public void Automatic_stop_tip_before_an_open_shows_the_set_ticks_as_price_differences(string strategy, string expected)
        {
            var account = StopAccount("t14-autostop");
            using (Setting(ConfigureKeys.StopAutoWhenOpen, "true"))
            using (Setting(ConfigureKeys.AutoStopDefaultStrategy, strategy))
            {
                // The tip lines are joined with "|" for comparison.
                Assert.Equal(expected, string.Join("|", StopLossOpenOperate.GetAutoStopTip(account, Code(Shfe))));
            }
        }

        // ---- Stop-loss open window ----

        [Theory]
        [InlineData(true, true, "PriceStopOrder", 3490, 3520)]
        [InlineData(true, false, "PriceStopLoss", 3490, 0)]
        [InlineData(false, true, "PriceStopProfit", 0, 3520)]
        [InlineData(false, false, "None", 0, 0)]
        public void Stop_loss_open_takes_the_kind_and_triggers_of_the_ticked_stops(bool loss, bool profit, string kind, double lossPrice, double profitPrice)
        {
            // Both triggers (3490 loss, 3520 profit) are always passed. Only the ticked ones are
            // kept and the others read 0. The kind follows the ticks: both give PriceStopOrder,
            // and neither gives None.
            var arg = StopLossOpenArgs.BuildStopOpenArg(Code(Shfe), OrderSide.Buy, 3500, 2, loss, 3490, profit, 3520);

            Assert.Equal((kind, lossPrice, profitPrice), (arg.StopOrderType.ToString(), arg.LossTriggerPrice, arg.ProfitTriggerPrice));
            Assert.Equal((Code(Shfe).InstrumentId, OrderSide.Buy, 3500d, 2), (arg.Symbol, arg.OrderSide, arg.OpenPrice, arg.OpenVolume));
        }

        // ---- Conditional orders drawn on the chart (ConditionInteractHelper) ----

        private static CondiOrderInfo Condition(OrderSide side, Offset offset, bool reverse) => new CondiOrderInfo
        {
            ConditionID = "C96",
            Symbol = Code(Shfe).InstrumentId,
            Exchange = Exchange_F.SHFE,
            Condition = ">=3502",
            OrderSide = side,
            Offset = offset,
            Volume = 3,
            OrderType = OrderType.Cpt,
            OrderPrice = 0,
            IsReverse = reverse,
            BrokerAccount = new BrokerAccount { AccountID = "t6-line", CompanyID = Company, CounterID = 1 },
        };

        [Theory]
        [InlineData(OrderSide.Buy, Offset.Open, false, "1|1")]
        [InlineData(OrderSide.Sell, Offset.Close, true, "2|2")]
        public void Condition_line_sent_to_the_chart_comes_back_as_the_same_order(OrderSide side, Offset offset, bool reverse, string sideAndOffset)
        {
            // Fields 4 and 5 (counting from zero) carry side and offset as numbers: "1|1" for
            // Buy/Open and "2|2" for Sell/Close.
            string line = ConditionInteractHelper.ToHevoString(Condition(side, offset, reverse));
            // The chart answers with the operation, then the first ten fields it was sent.
            string answer = "2|" + string.Join("|", line.Split('|').Take(10));

            // The operation plus ten fields makes the eleven fields GetOperateType parses. The
            // leading 2 reads as Update, and the rest is parsed back into back.
            var operation = ConditionInteractHelper.GetOperateType(answer, out var back);

            Assert.Equal(sideAndOffset, string.Join("|", line.Split('|').Skip(4).Take(2)));
            Assert.Equal(OperateType.Update, operation);
            Assert.Equal(("C96", Code(Shfe).InstrumentId, Exchange_F.SHFE, ">=3502", side, offset, 3, OrderType.Cpt, reverse),
                (back.ConditionID, back.Symbol, back.Exchange, back.Condition, back.OrderSide, back.Offset, back.Volume, back.OrderType, back.IsReverse));
        }

        [Theory]
        // The drawn price is put on the tick (2): down for a buy, up for a sell; a contract of an
        // unknown variety keeps it.
        [InlineData("oes2409", ">=3503", OrderSide.Buy, ">=3502")]
        [InlineData("oes2409", "<=3503", OrderSide.Sell, "<=3504")]
        [InlineData("oes2409", "3503", OrderSide.Buy, "3502")]
        [InlineData("zzq2409", ">=3503.5", OrderSide.Buy, ">=3503.5")]
        public void Condition_drawn_on_the_chart_is_put_on_the_price_tick_by_side(string symbol, string condition, OrderSide side, string expected)
        {
            // Eleven fields: operation 1 (Add), ID, symbol, exchange, condition and side as a
            // number, then the remaining values. With step 2, 3503 goes down to 3502 for a buy and
            // up to 3504 for a sell. The zzq variety is unregistered, so its condition is left as
            // drawn.
            string answer = $"1|C97|{symbol}|SHFE|{condition}|{(int)side}|1|1|2|0|False";

            Assert.Equal(OperateType.Add, ConditionInteractHelper.GetOperateType(answer, out var order));
            Assert.Equal(expected, order.Condition);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("1|C98|oes2409|SHFE|>=3502|1|1|1|2|0")]
        public void Condition_line_messages_without_eleven_fields_are_ignored(string message)
        {
            // The second message stops at ten fields.
            Assert.Equal(OperateType.Defualt, ConditionInteractHelper.GetOperateType(message, out var order));
            Assert.Null(order);
        }

        [Theory]
        [InlineData(OrderSide.Buy, true, true, "|oes2409|SHFE||1|1|4|2|0|False|False|")]
        [InlineData(OrderSide.Sell, false, true, "|oes2409|SHFE||2|2|4|2|0|True|False|")]
        public void Line_to_draw_has_no_id_condition_or_price_and_reverses_only_a_close(OrderSide side, bool open, bool reverse, string message)
        {
            // Four lots of Cpt. Reverse is requested in both cases, but the opening buy prints
            // False and only the sell close prints True. The ID, condition and price fields come
            // out empty.
            var template = ConditionLineTemplate.BuildLineTemplate(Code(Shfe), side, open, reverse, 4, OrderType.Cpt, null);

            Assert.Equal(message, ConditionInteractHelper.ToHevoString(template));
        }

        // ---- Stop orders drawn on the chart (StopInteractHelper) ----

        [Theory]
        [InlineData(1, "oes2409", StopType.StopLoss, OrderSide.Buy, "3503", OperateType.Add, 3502)]
        [InlineData(2, "oes2409", StopType.StopProfit, OrderSide.Sell, "3503", OperateType.Update, 3504)]
        public void Stop_line_from_the_chart_gives_the_stop_with_its_price_on_the_tick_by_side(int operation, string symbol, StopType type, OrderSide side, string price, OperateType expected, double triggerPrice)
        {
            // Seven fields: operation, ID, symbol, stop type and side as numbers, price and
            // volume. At step 2, the price 3503 goes down to 3502 for the buy stop-loss and up to
            // 3504 for the sell stop-profit.
            string message = $"{operation}|S42|{symbol}|{(int)type}|{(int)side}|{price}|2";

            Assert.Equal(expected, StopInteractHelper.GetOperateType(message, out var stop));
            Assert.Equal(("S42", symbol, type, side, triggerPrice, 2), (stop.StopID, stop.Symbol, stop.StopType, stop.OrderSide, stop.TriggerPx, stop.Volume));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("1|S43|oes2409|0|1|3502")]
        public void Stop_line_messages_without_seven_fields_are_ignored(string message)
        {
            // The second message has six fields.
            Assert.Equal(OperateType.Defualt, StopInteractHelper.GetOperateType(message, out var stop));
            Assert.Null(stop);
        }

        // ---- Positions pushed to the host ----

        [Fact]
        public async Task Position_contracts_go_to_the_small_window_once_each()
        {
            var caller = await LogIn("t6-push");
            var main = TradeCallerManager.Main;
            try
            {
                // The push reads the main caller's positions, so this caller is made main and
                // restored in finally.
                TradeCallerManager.SetMain(caller);
                foreach (var (variety, side) in new[] { (Dce, OrderSide.Buy), (Dce, OrderSide.Sell), (Shfe, OrderSide.Buy) })
                {
                    Quote(Code(variety).InstrumentId, 3500, 3502);
                    // Buys take the ask (3502) and sells the bid (3500). This gives a long and a
                    // short on Dce and a long on Shfe.
                    await caller.SendOrder(new SendOrderArg { Symbol = Code(variety).InstrumentId, Exchange = QuerySupport.VarietyInfos[variety].Market, OrderSide = side, Offset = Offset.Open, Price = side == OrderSide.Buy ? 3502 : 3500, Quantity = 1 });
                }

                // Three positions on two contracts should produce one entry per contract.
                new HevoClientPosSender().SendPositionToSmallWindow();

                // Takes the last message of the position-push type from the API controller's sent
                // list. Entries are separated by "|" and each begins with the variety and a comma.
                var sent = Flight.API.ApiController.Instance.SentMessages.Last(m => m.Type == Flight.API.MsgType.Position_Send_To_SmallWindow);
                var entries = sent.Text.Split('|');
                Assert.Equal(2, entries.Length);
                Assert.StartsWith(Dce + ",", entries[0]);
                Assert.StartsWith(Shfe + ",", entries[1]);
            }
            finally
            {
                // Main is restored before the logout.
                TradeCallerManager.SetMain(main);
                LogOut(caller);
            }
        }
    }
}
