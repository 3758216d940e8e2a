using Hevo.Sdk;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 持仓明细
    /// </summary>
    class UfxPositionDetail
    {
        /// <summary>
        /// 统计日期
        /// </summary>
        [SettlementDescriptor("1401", "统计日期")]
        public string UfxStatisticalDate;

        /// <summary>
        /// 合约代码
        /// </summary>
        [SettlementDescriptor("1402", "合约代码")]
        public string UfxSymbol;

        /// <summary>
        /// 套投
        /// </summary>
        [SettlementDescriptor("1406", "套投")]
        public string UfxHedge;

        /// <summary>
        /// 交易日期
        /// </summary>
        [SettlementDescriptor("1408", "交易日期")]
        public string UfxOpenDate;

        /// <summary>
        /// 昨结算价
        /// </summary>
        [SettlementDescriptor("1410", "昨结算价")]
        public string UfxPreSettlementPrice;

        /// <summary>
        /// 结算价
        /// </summary>
        [SettlementDescriptor("1411", "结算价")]
        public string UfxSettlementPrice;

        /// <summary>
        /// 持仓浮动盈亏
        /// </summary>
        [SettlementDescriptor("1412", "持仓浮动盈亏")]
        public string UfxDropIncomeFloat;

        /// <summary>
        /// 盯市盈亏
        /// </summary>
        [SettlementDescriptor("1413", "盯市盈亏")]
        public string UfxDropIncome;

        /// <summary>
        /// 持仓保证金
        /// </summary>
        [SettlementDescriptor("1414", "持仓保证金")]
        public string UfxMargin;

        /// <summary>
        /// 成交编号
        /// </summary>
        [SettlementDescriptor("1416", "成交编号")]
        public string UfxTradeNo;

        /// <summary>
        /// 买手
        /// </summary>
        [SettlementDescriptor("1420", "买手")]
        public string UfxBuyQuantity;

        /// <summary>
        /// 买价
        /// </summary>
        [SettlementDescriptor("1421", "买价")]
        public string UfxBuyPrice;

        /// <summary>
        /// 卖手
        /// </summary>
        [SettlementDescriptor("1422", "卖手")]
        public string UfxSellQuantity;

        /// <summary>
        /// 卖价
        /// </summary>
        [SettlementDescriptor("1423", "卖价")]
        public string UfxSellPrice;
    }
}
