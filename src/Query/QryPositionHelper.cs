/*
 * Merges a position list so that each symbol and side pair appears once. The first position of a
 * pair is added through DeepCopy, and later ones are folded into that entry. Quantity and money
 * fields are summed, while price fields are averaged by weighting with quantity net of
 * TasPosition. A merged entry ends with a new empty BrokerAccount.
 */
using Flight.Base;
using Privotec.CompositeControl;
using Privotec.Sdk;
using Privotec.Sdk.ModuleModel;
using Privotec.Sdk.WidgetMgmt.Infrastructure;
using System.Collections.Generic;

namespace Flight.FutureTrader.Query
{
    static class QryPositionHelper
    {
        /// <summary>
        /// 获取池化后的持仓集合
        /// </summary>
        /// <param name="positions">池化前结果集</param>
        /// <returns>池化后结果集</returns>
        public static List<PositionInfo> GetPositionCollection(this List<PositionInfo> positions)
        {
            List<PositionInfo> list = new List<PositionInfo>();
            foreach (PositionInfo position in positions)
            {
                // A pair is matched on both Symbol and PosSide, so long and short in one symbol
                // stay separate.
                PositionInfo positionInfo1 = list.Find(a => a.Symbol == position.Symbol && a.PosSide == position.PosSide);
                if (positionInfo1 != null)
                {
                    positionInfo1.DropIncome += position.DropIncome;
                    positionInfo1.DropIncomeFloat += position.DropIncomeFloat;
                    positionInfo1.Frozen += position.Frozen;
                    positionInfo1.Margin += position.Margin;
                    positionInfo1.MarketValue += position.MarketValue;
                    positionInfo1.TodayEnablePosition += position.TodayEnablePosition;
                    positionInfo1.TodayPositon += position.TodayPositon;

                    // Weights are quantities without the TAS part and are taken before Position
                    // and TasPosition are summed below, so this block must stay ahead of those
                    // additions. For example, 2 lots at 100 plus 3 lots at 110 average to
                    // (200+330)/5 = 106.
                    int prePosition = positionInfo1.Position - positionInfo1.TasPosition;
                    int position1Position = position.Position - position.TasPosition;
                    positionInfo1.OpenAvgPrice = (positionInfo1.OpenAvgPrice * prePosition + position.OpenAvgPrice * position1Position).Divide((prePosition + position1Position));
                    positionInfo1.HoldAvgPrice = (positionInfo1.HoldAvgPrice * prePosition + position.HoldAvgPrice * position1Position).Divide((prePosition + position1Position));
                    positionInfo1.Position += position.Position;
                    positionInfo1.TasPosition += position.TasPosition;
                    positionInfo1.TasPositionCost += position.TasPositionCost;

                    positionInfo1.PositionInfoEx.ProfitUnit = (positionInfo1.PositionInfoEx.ProfitUnit * prePosition + position.PositionInfoEx.ProfitUnit * position1Position).Divide((prePosition + position1Position));
                    // ProfitRatio is recomputed from the already summed DropIncomeFloat and Margin
                    // rather than averaged.
                    positionInfo1.PositionInfoEx.ProfitRatio = positionInfo1.DropIncomeFloat.Divide(positionInfo1.Margin);
                    positionInfo1.PositionInfoEx.FundRatio += position.PositionInfoEx.FundRatio;

                    // Only merged entries lose their account; a position with no match keeps the
                    // one it came with.
                    positionInfo1.BrokerAccount = new BrokerAccount();
                }
                else
                {
                    list.Add(position.DeepCopy());
                }
            }
            return list;
        }
    }
}
