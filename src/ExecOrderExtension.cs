namespace Flight.FutureTrader
{
    using Flight.Base;
    using Flight.TradeCenter;
    using Flight.TradeCore;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 报单扩展方法类
    /// </summary>
    internal static class ExecOrderExtension
    {
        /// <summary>
        /// 交易日时间排序(夜盘交易按 20：00 分开排序)
        /// </summary>
        /// <param name="infos">报单信息列表</param>
        /// <returns>交易日时间排序后的结果</returns>
        internal static List<ExecOrderInfo> OrderByTimeDesc(this List<ExecOrderInfo> infos)
        {
            // Orders after 20:00 belong to the night session that opens the trading day, so they
            // are sorted separately. An order at exactly 20:00:00 matches neither filter and is
            // dropped.
            List<ExecOrderInfo> dataOrderby1 = infos.FindAll(x => x.OrderTime.TimeOfDay > TimeSpan.Parse("20:00:00")).OrderByDescending(x => x.OrderTime.TimeOfDay).ToList();
            List<ExecOrderInfo> dataOrderby2 = infos.FindAll(x => x.OrderTime.TimeOfDay < TimeSpan.Parse("20:00:00")).OrderByDescending(x => x.OrderTime.TimeOfDay).ToList();
            // Day-session orders come first, latest first, then night orders, e.g. 14:30, 09:05,
            // 22:10, 21:00.
            dataOrderby2.AddRange(dataOrderby1);
            return dataOrderby2;
        }

        /// <summary>
        /// 交易日时间排序(夜盘交易按 20：00 分开排序)
        /// </summary>
        /// <param name="infos">报单信息列表</param>
        /// <returns>交易日时间排序后的结果</returns>
        internal static List<ExecOrderInfo> OrderByTime(this List<ExecOrderInfo> infos)
        {
            // The ascending variant puts night orders first, e.g. 21:00, 22:10, 09:05, 14:30,
            // because they open the trading day.
            List<ExecOrderInfo> dataOrderby1 = infos.FindAll(x => x.OrderTime.TimeOfDay > TimeSpan.Parse("20:00:00")).OrderBy(x => x.OrderTime.TimeOfDay).ToList();
            List<ExecOrderInfo> dataOrderby2 = infos.FindAll(x => x.OrderTime.TimeOfDay < TimeSpan.Parse("20:00:00")).OrderBy(x => x.OrderTime.TimeOfDay).ToList();
            dataOrderby1.AddRange(dataOrderby2);
            return dataOrderby1;
        }

        /// <summary>
        /// 委托按交易日时间正序(夜盘在前)
        /// </summary>
        /// <param name="infos">委托列表</param>
        /// <returns>交易日时间排序后的结果</returns>
        internal static List<OrderInfo> OrderByTime(this List<OrderInfo> infos)
        {
            return infos.OrderBy(x => TradingTimeOfDay(x.OrderTime)).ToList();
        }

        /// <summary>
        /// 委托按交易日时间倒序，同一时间的按委托编号倒序(新的在前)
        /// </summary>
        /// <param name="infos">委托列表</param>
        /// <returns>交易日时间排序后的结果</returns>
        internal static List<OrderInfo> OrderByTimeDescThenID(this List<OrderInfo> infos)
        {
            return infos.OrderByDescending(x => TradingTimeOfDay(x.OrderTime)).ThenByDescending(x => x.OrderID, OrderIDComparer).ToList();
        }

        /// <summary>
        /// 成交按交易日时间倒序(日盘在前)
        /// </summary>
        /// <param name="infos">成交列表</param>
        /// <returns>交易日时间排序后的结果</returns>
        internal static List<TransactionInfo> OrderByTimeDesc(this List<TransactionInfo> infos)
        {
            return infos.OrderByDescending(x => TradingTimeOfDay(x.ExecutionTime)).ToList();
        }

        /// <summary>
        /// The place of a time within its trading day. Times from 20:00 on belong to the night
        /// session that opens the next trading day, so they are put a day earlier: 21:00 becomes
        /// -03:00 and sorts before 09:05. Ascending this gives e.g. 21:00, 22:10, 09:05, 14:30;
        /// descending 14:30, 09:05, 22:10, 21:00. Only the time of day counts, not the date.
        /// </summary>
        private static TimeSpan TradingTimeOfDay(DateTime time)
        {
            TimeSpan timeOfDay = time.TimeOfDay;
            return timeOfDay >= TimeSpan.Parse("20:00:00") ? timeOfDay - TimeSpan.FromDays(1) : timeOfDay;
        }

        /// <summary>
        /// Order IDs that are numbers (counters pad them with spaces) compare by value, so "10"
        /// comes after "9"; any other IDs compare as text.
        /// </summary>
        private static readonly IComparer<string> OrderIDComparer = Comparer<string>.Create((x, y) =>
        {
            if (long.TryParse(x?.Trim(), out long a) && long.TryParse(y?.Trim(), out long b))
            {
                return a.CompareTo(b);
            }
            return string.CompareOrdinal(x, y);
        });
    }
}
