/*
 * Checks the position merge done by QryPositionHelper.GetPositionCollection. Rows with the same
 * contract and side collapse into one row, where lots, TAS lots and margin add up, the open
 * average is weighted by non-TAS lots and the account is cleared. The objects passed in stay
 * untouched. The Position builder fixes symbol, company and counter, so rows differ only by
 * account, side and amounts.
 */
using System.Collections.Generic;
using System.Linq;
using Flight.Base;
using Flight.FutureTrader.Query;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>Rules the query panels rest on: merging positions.</summary>
    public class QueryRulesTests
    {
        /// <summary>
        /// Hold average is set equal to open average, and the floating profit goes into
        /// DropIncomeFloat, which feeds the merged ProfitRatio.
        /// </summary>
        private static PositionInfo Position(string account, PosSide side, int lots, int tasLots, double openAvg, double margin, double floating)
            => new PositionInfo
            {
                BrokerAccount = new BrokerAccount { AccountID = account, CompanyID = "c", CounterID = 1 },
                Symbol = "rb2405",
                PosSide = side,
                Position = lots,
                TasPosition = tasLots,
                OpenAvgPrice = openAvg,
                HoldAvgPrice = openAvg,
                Margin = margin,
                DropIncomeFloat = floating,
            };

        [Fact]
        public void Positions_of_one_contract_and_side_merge_into_one_row_weighted_by_their_non_TAS_lots()
        {
            var merged = QryPositionHelper.GetPositionCollection(new List<PositionInfo>
            {
                Position("a1", PosSide.Long, 2, 0, 100, 1000, 50),
                Position("a2", PosSide.Long, 4, 1, 110, 3000, 150),
                Position("a2", PosSide.Short, 1, 0, 120, 500, -10),
            });

            Assert.Equal(2, merged.Count);
            var longRow = merged.Single(p => p.PosSide == PosSide.Long);
            Assert.Equal(6, longRow.Position);
            Assert.Equal(1, longRow.TasPosition);
            // Weights are Position minus TasPosition: a1 counts 2 lots at 100 and a2 counts 4 - 1
            // = 3 at 110, so the average is 530 / 5 = 106.
            Assert.Equal((2 * 100 + 3 * 110) / 5d, longRow.OpenAvgPrice, 6);
            Assert.Equal(4000, longRow.Margin);
            // ProfitRatio is summed floating profit over summed margin: (50 + 150) / (1000 + 3000)
            // = 0.05.
            Assert.Equal(200d / 4000d, longRow.PositionInfoEx.ProfitRatio, 6);
            // The merged long row spans accounts a1 and a2, so its account is null, while the lone
            // short row keeps a2.
            Assert.Null(longRow.BrokerAccount.AccountID);
            Assert.Equal("a2", merged.Single(p => p.PosSide == PosSide.Short).BrokerAccount.AccountID);
        }

        [Fact]
        public void Merging_leaves_the_caller_positions_unchanged()
        {
            var first = Position("a1", PosSide.Long, 2, 0, 100, 1000, 50);
            QryPositionHelper.GetPositionCollection(new List<PositionInfo> { first, Position("a2", PosSide.Long, 1, 0, 90, 1, 1) });

            // The merge must work on copies: after merging with a second long row, the first input
            // still has 2 lots and account a1.
            Assert.Equal(2, first.Position);
            Assert.Equal("a1", first.BrokerAccount.AccountID);
        }
    }
}
