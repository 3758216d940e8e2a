using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;
using Hevo.Core;
using Hevo.Core.Protocols;
using Ths.Sdk;
using Xunit;
using KeyBoardOrderKeys = Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys;

namespace Flight.FutureTrader.Tests
{
    /// <summary>
    /// Keyboard order and mouse (ladder) order: the orders the keys and clicks send, reached below
    /// the panels (the two-key open/close split, the one-key closes) and the ladder's
    /// data feeds, all through the stand-in counter and quote server.
    /// </summary>
    [Collection("HostState")]
    public class KeyboardMouseOrderTests
    {
        // Varieties of this file only: kmx trades on SHFE (close today and close yesterday
        // differ), kmd on DCE, kmv is the ladder feeds' contract with a price step of 0.2.
        static KeyboardMouseOrderTests()
        {
            QuerySupport.VarietyInfos["kmx"] = new VarietyInfo { Type = "kmx", Market = Exchange_F.SHFE, PriceStep = 1, TradeUnit = 10 };
            QuerySupport.VarietyInfos["kmd"] = new VarietyInfo { Type = "kmd", Market = Exchange_F.DCE, PriceStep = 1, TradeUnit = 10 };
            QuerySupport.VarietyInfos["kmv"] = new VarietyInfo { Type = "kmv", Market = Exchange_F.DCE, PriceStep = 0.2, TradeUnit = 10 };
        }

        /// <summary>A logged-in account of the stand-in counter, logged out on dispose.</summary>
        private sealed class Session : IDisposable
        {
            /// <summary>
            /// The constructor is private, so a Session comes only from Login and always holds a
            /// caller that passed HostArrange's init check.
            /// </summary>
            private Session(TradeCaller caller) { Caller = caller; }

            public TradeCaller Caller { get; }

            public BrokerAccount Account => Caller.BrokerAccount;

            public static async Task<Session> Login(string id)
            {
                return new Session(await HostArrange.LogIn(new BrokerAccount { AccountID = id, CompanyID = "kmo", CounterID = 1 }, "pw"));
            }

            /// <summary>Sends an order; with the quote of Quote() a price at or through it fills at once.</summary>
            public async Task<string> Send(string symbol, OrderSide side, Offset offset, int lots, double price)
            {
                var result = await Caller.SendOrder(new SendOrderArg
                {
                    Symbol = symbol, Exchange = new Code_F(symbol).Exchange, OrderSide = side, Offset = offset,
                    OrderType = OrderType.Limit, Quantity = lots, Price = price,
                });
                // ErrorMsg shows the counter's refusal if the test fails. Data is the order id,
                // which later lets a test find a working order.
                Assert.False(result.IsError, result.ErrorMsg);
                return result.Data;
            }

            /// <summary>
            /// Both lists are read anew on each access, so they show the state after the call under
            /// test.
            /// </summary>
            public List<OrderInfo> Orders => DataCenterManger.OrderCenter.Get(Account);

            public List<PositionInfo> Positions => DataCenterManger.PositionCenter.Get(Account);

            public void Dispose() => HostArrange.LogOut(Account);
        }

        /// <summary>
        /// LastPrice is set to the bid.
        /// </summary>
        private static void Quote(string symbol, double bid, double ask)
            => QuoteManager.Instance.PutQuote(symbol, new QuoteInfo { BidPrice1 = bid, AskPrice1 = ask, LastPrice = bid });

        /// <summary>
        /// Both overloads give the same form, for example "Buy Close 3@101". That lets a planned
        /// SendOrderArg and a placed OrderInfo be compared as strings.
        /// </summary>
        private static string Text(SendOrderArg a) => $"{a.OrderSide} {a.Offset} {a.Quantity}@{a.Price}";

        private static string Text(OrderInfo o) => $"{o.OrderSide} {o.Offset} {o.Quantity}@{o.Price}";

        // ---- keyboard "auto open/close" key and the ladder's 自动开平 click: TwoKeyTradeManager ----

        [Theory]
        [InlineData("kmo-2k-buy", TradeButtonType.Buy, 5, "Buy Close 3@101|Buy Open 2@101")]
        [InlineData("kmo-2k-sell", TradeButtonType.Sell, 2, "Sell Close 2@101")]
        public async Task Auto_open_close_closes_the_opposite_position_first_and_opens_only_the_rest(string id, TradeButtonType button, int lots, string expected)
        {
            using var s = await Session.Login(id);
            Quote("kmd2501", 100, 101);
            // A buy closes the short position, a sell the long one.
            var opposite = button == TradeButtonType.Buy ? OrderSide.Sell : OrderSide.Buy;
            // The opposite position of 3 lots opens at a price that fills: a buy at the ask of 101
            // or a sell at the bid of 100.
            await s.Send("kmd2501", opposite, Offset.Open, 3, opposite == OrderSide.Buy ? 101 : 100);

            // Buying 5 against a short of 3 gives a close of 3 plus an open of the remaining 2,
            // both at 101. Selling 2 against a long of 3 closes 2 and opens nothing.
            var orders = await TwoKeyTradeManager.GetTwoKeySendOrderAgrs(s.Account, "kmd2501", lots, 101, button);

            Assert.Equal(expected, string.Join("|", orders.Select(Text)));
        }

        [Theory]
        [InlineData("kmo-2k-yfirst", false)]
        [InlineData("kmo-2k-tfirst", true)]
        public async Task Auto_open_close_cancels_a_working_close_of_the_same_side_and_closes_the_clicked_lots_at_the_new_price(string id, bool closeTodayFirst)
        {
            using var s = await Session.Login(id);
            Quote("kmx2501", 100, 101);
            await s.Send("kmx2501", OrderSide.Sell, Offset.Open, 4, 100);
            // A buy at 95 is below the ask of 101, so this close stays working and holds all 4
            // short lots.
            string working = await s.Send("kmx2501", OrderSide.Buy, Offset.CloseToday, 4, 95);
            // Both cases expect CloseToday because all the lots were opened today; finally clears
            // the setting again.
            SettingManager.Instance.SetValue(ConfigureKeys.FirstTypeList, closeTodayFirst ? "kmx" : "");
            try
            {
                var orders = await TwoKeyTradeManager.GetTwoKeySendOrderAgrs(s.Account, "kmx2501", 2, 99, TradeButtonType.Buy);

                // The working close holds every lot, so it is cancelled and its lots closed at the
                // clicked price, today's lots with CloseToday on SHFE.
                Assert.Equal(OrderStatus.Canceled, s.Orders.Single(o => o.OrderID == working).Status);
                Assert.Equal("Buy CloseToday 2@99", Text(Assert.Single(orders)));
            }
            finally
            {
                SettingManager.Instance.SetValue(ConfigureKeys.FirstTypeList, "");
            }
        }

        // ---- keyboard "other" keys: KeyBoardOrderExecute ----

        [Fact]
        public async Task One_key_close_closes_the_short_then_the_long_position_at_the_opponent_price()
        {
            using var s = await Session.Login("kmo-close");
            Quote("kmd2502", 100, 101);
            await s.Send("kmd2502", OrderSide.Buy, Offset.Open, 2, 101);
            await s.Send("kmd2502", OrderSide.Sell, Offset.Open, 1, 100);

            // The expected order closes the short 1 lot first with a buy at the ask of 101, then
            // the long 2 lots with a sell at the bid of 100. Skip(2) passes over the two opening
            // orders.
            await new KeyBoardOrderExecute().ExecuteOneKeyClosePosition("kmd2502", s.Account);

            Assert.Equal(new[] { "Buy Close 1@101", "Sell Close 2@100" }, s.Orders.Skip(2).Select(Text));
            Assert.Empty(s.Positions);
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public async Task One_key_close_without_a_position_says_so_only_when_keyboard_tips_are_on(bool tipsOn, int tips)
        {
            using var s = await Session.Login("kmo-close-none-" + tipsOn);
            var shown = new List<string>();
            // MessageTip.Shown is static, so the handler keeps only tips for this session's
            // account.
            Action<string, string, BrokerAccount, bool> onTip = (title, text, account, error) =>
            {
                if (account == s.Account) shown.Add(title + ":" + text);
            };
            // The flag is global, so its old value is saved here and put back in finally.
            bool before = KeyBoardOrderKeys.IsShowKeyboardTips;
            KeyBoardOrderKeys.IsShowKeyboardTips = tipsOn;
            Hevo.CompositeControl.MessageTip.Shown += onTip;
            try
            {
                // Nothing in this session was opened in kmd2503, so there is no position to close.
                await new KeyBoardOrderExecute().ExecuteOneKeyClosePosition("kmd2503", s.Account);
            }
            finally
            {
                Hevo.CompositeControl.MessageTip.Shown -= onTip;
                KeyBoardOrderKeys.IsShowKeyboardTips = before;
            }

            Assert.Equal(tips, shown.Count(t => t == "一键平仓无效:当前合约没有持仓"));
            Assert.Empty(s.Orders);
        }

        [Fact]
        public async Task One_key_close_and_cancel_cancels_working_orders_and_closes_todays_SHFE_lots_with_close_today()
        {
            using var s = await Session.Login("kmo-close-cancel");
            Quote("kmx2502", 100, 101);
            await s.Send("kmx2502", OrderSide.Buy, Offset.Open, 3, 101);
            // A buy at 90 is below the ask of 101, so this open stays working until the call
            // cancels it.
            string working = await s.Send("kmx2502", OrderSide.Buy, Offset.Open, 1, 90);

            await new KeyBoardOrderExecute().ExecuteOneKeyCloseAndCancel("kmx2502", s.Account);

            Assert.Equal(OrderStatus.Canceled, s.Orders.Single(o => o.OrderID == working).Status);
            // The 3 long lots opened today on SHFE are expected to be closed with CloseToday at
            // the bid of 100.
            Assert.Equal("Sell CloseToday 3@100", Text(s.Orders.Last()));
            Assert.Empty(s.Positions);
        }

        [Fact]
        public void Key_presses_closer_together_than_the_limit_are_throttled_and_each_press_restarts_the_limit()
        {
            var execute = new KeyBoardOrderExecute();

            // With a limit of 100, the press at 1000 passes (false means not throttled). The press
            // at 1060 is 60 after it and is throttled. The press at 1120 is 60 after the throttled
            // press, which restarted the limit, so it is throttled too. The press at 1300 is 180
            // after that and passes.
            Assert.False(execute.LimitClick(1000, 100));
            Assert.True(execute.LimitClick(1060, 100));
            Assert.True(execute.LimitClick(1120, 100));
            Assert.False(execute.LimitClick(1300, 100));
        }

        [Theory]
        [InlineData(3, 0, "多仓=3,")]
        [InlineData(0, 2, "空仓=2,")]
        [InlineData(0, 0, "持仓=0,")]
        [InlineData(5, 2, "净多仓=3,")]
        [InlineData(2, 5, "净空仓=3,")]
        [InlineData(4, 4, "净仓=0,")]
        public void Keyboard_panel_shows_the_net_position_of_the_contract(int longLots, int shortLots, string expected)
        {
            // A zero lot count becomes null, which is how an absent side is passed to GetShowText.
            PositionInfo Side(int lots, PosSide side) => lots == 0 ? null : new PositionInfo { PosSide = side, Position = lots };

            Assert.Equal(expected, KeyBoardControlPublicMethod.GetShowText(Side(longLots, PosSide.Long), Side(shortLots, PosSide.Short)));
        }

        [Theory]
        [InlineData(5, 2, "3")]
        [InlineData(5, 5, "1")]
        public async Task Lots_box_takes_the_free_lots_of_the_chosen_position_when_so_set(int lots, int frozen, string expected)
        {
            // This setting value makes the box take the contract's free lots; finally resets it to
            // an empty string.
            SettingManager.Instance.SetValue(ConfigureKeys.PointPositionListNum, "该合约全部可用持仓");
            try
            {
                var position = new PositionInfo { Symbol = "kmd2505", PosSide = PosSide.Long, Position = lots, Frozen = frozen };
                // Free lots are Position minus Frozen, so 5 - 2 = 3. With all 5 lots frozen, the
                // box is expected to show 1 rather than 0.
                Assert.Equal(expected, await KeyBoardControlPublicMethod.GetVolumeBoxByPosition("kmd2505", null, position));
            }
            finally
            {
                SettingManager.Instance.SetValue(ConfigureKeys.PointPositionListNum, "");
            }
        }

        [Fact]
        public async Task Lots_box_without_a_chosen_position_takes_the_free_lots_of_the_given_account_and_contract()
        {
            using var main = await Session.Login("km-lots-main");
            using var other = await Session.Login("km-lots");
            Quote("kmd2506", 100, 101);
            await other.Send("kmd2506", OrderSide.Buy, Offset.Open, 5, 101);
            SettingManager.Instance.SetValue(ConfigureKeys.PointPositionListNum, "该合约全部可用持仓");
            try
            {
                // Only other holds the position and main holds nothing, so the expected "5" shows
                // that the box reads the account it is given.
                Assert.Equal("5", await KeyBoardControlPublicMethod.GetVolumeBoxByPosition("kmd2506", other.Account));
            }
            finally
            {
                SettingManager.Instance.SetValue(ConfigureKeys.PointPositionListNum, "");
            }
        }

        // ---- the ladder's feeds ----

        [Fact]
        public void Last_deal_feed_passes_on_the_newest_trade_of_its_current_contract_only()
        {
            Security first = QuerySupport.ConvertSymbolToSecurity("kmv2501"), second = QuerySupport.ConvertSymbolToSecurity("kmv2502");
            var feed = new LastDealDataFeed { security = first };
            var rows = new List<TradeHistoryRowData>();
            feed.TradeHistoryRowDataChange += rows.Add;
            // The subscription is stopped in finally, so the feed's handler does not stay attached
            // to the shared data centre.
            feed.StartSubLastDealData();
            try
            {
                var trade = new Dictionary<Field, FieldValue>
                {
                    [QuoteFields.latest] = new FieldValue(3500.2),
                    [QuoteFields.latest_transaction_volume] = new FieldValue(7L),
                    [QuoteFields.position_increase] = new FieldValue(-2L),
                };
                Hevo.Util.NewProtocol.DataCenter.PutTrade(first, DateTime.Now, trade);
                // Switched to another contract without subscribing again: the old one's trades stop.
                feed.security = second;
                Hevo.Util.NewProtocol.DataCenter.PutTrade(first, DateTime.Now, trade);
            }
            finally
            {
                feed.StopSubLastDealData();
            }

            var row = Assert.Single(rows);
            Assert.Equal(3500.2, row.Latest);
            Assert.Equal(7, row.LatestTransactionVolume);
            Assert.Equal(-2, row.PositionIncrease);
            // The trade carries no field for Volclass, and the row is expected to hold NaN there.
            Assert.True(double.IsNaN(row.Volclass));
        }

        [Fact]
        public async Task Price_volume_feed_keys_each_price_at_the_contract_decimals_and_splits_the_volume_by_side()
        {
            Security security = QuerySupport.ConvertSymbolToSecurity("kmv2503");
            Dictionary<Field, FieldValue> Row(double price, long volume, long outer, FieldValue count) => new Dictionary<Field, FieldValue>
            {
                [QuoteFields.latest] = new FieldValue(price),
                [QuoteFields.transaction_volume] = new FieldValue(volume),
                [QuoteFields.out_volume] = new FieldValue(outer),
                [QuoteFields.transaction_count] = count,
                [QuoteFields.unusual_type] = new FieldValue(3L),
            };
            // The second row has bad_value as its count, and only the 3500.2 row is expected back,
            // so a row with an unreadable count is left out.
            Hevo.Util.NewProtocol.DataCenter.PutPriceVolumeDistribution(security, new[]
            {
                Row(3500.2, 50, 20, new FieldValue(9L)),
                Row(3500.4, 10, 4, FieldValue.bad_value),
            });

            var byPrice = await new VolumnPriceDataFeed { security = security }.UpdatePriceVolumeStatus();

            // The key is the price as text at the contract's decimals: a step of 0.2 gives one
            // decimal place, so "3500.2".
            var detail = Assert.Single(byPrice, p => p.Key == "3500.2").Value;
            Assert.Single(byPrice);
            // Of the volume of 50, the out_volume of 20 is the more side and the remaining 50 - 20
            // = 30 is the less side. The count of 9 is split 3 and 6, which adds back up to 9.
            Assert.Equal(20, detail.MoreSideTransactionVolumeCount);
            Assert.Equal(30, detail.LessSideTransactionVolumeCount);
            Assert.Equal(3, detail.MoreSideTransationTimes);
            Assert.Equal(6, detail.LessSideTransactionTimes);
        }
    }
}
