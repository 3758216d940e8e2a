namespace Flight.FutureTrader
{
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
    }
}
