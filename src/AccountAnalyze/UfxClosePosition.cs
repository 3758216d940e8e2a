using Hevo.Sdk;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 平仓明细
    /// </summary>
    class UfxClosePosition
    {
        /// <summary>
        /// 统计日期
        /// </summary>
        [SettlementDescriptor("1301", "统计日期")]
        public string UfxStatisticalDate;

        /// <summary>
        /// 合约代码
        /// </summary>
        [SettlementDescriptor("1302", "合约代码")]
        public string UfxSymbol;

        /// <summary>
        /// 市场
        /// </summary>
        [SettlementDescriptor("1304", "交易所")]
        public string UfxExchange;

        /// <summary>
        /// 买卖
        /// </summary>
        [SettlementDescriptor("1305", "买卖")]
        public string UfxOrderSide;

        /// <summary>
        /// 套投
        /// </summary>
        [SettlementDescriptor("1306", "套投")]
        public string UfxHedge;

        /// <summary>
        /// 开仓日期
        /// </summary>
        [SettlementDescriptor("1307", "开仓日期")]
        public string UfxOpenDate;

        /// <summary>
        /// 平仓日期
        /// </summary>
        [SettlementDescriptor("1308", "平仓日期")]
        public string UfxCloseDate;

        /// <summary>
        /// 手数
        /// </summary>
        [SettlementDescriptor("1309", "手数")]
        public string UfxQuantity;

        /// <summary>
        /// 成交价格
        /// </summary>
        [SettlementDescriptor("1310", "成交价格")]
        public string UfxOpenPrice;

        /// <summary>
        /// 结算价
        /// </summary>
        [SettlementDescriptor("1311", "结算价")]
        public string UfxPreSettlementPrice;

        /// <summary>
        /// 开平仓价格
        /// </summary>
        [SettlementDescriptor("1312", "开平仓价格")]
        public string UfxTradePrice;

        /// <summary>
        /// 平仓浮动盈亏
        /// </summary>
        [SettlementDescriptor("1313", "平仓浮动盈亏")]
        public string UfxDropIncomeFloat;
        /// <summary>
        /// 平仓盈亏
        /// </summary>
        [SettlementDescriptor("1314", "平仓盈亏")]
        public string UfxDropIncome;

        /// <summary>
        /// 权利金
        /// </summary>
        [SettlementDescriptor("1315", "权利金")]
        public string UfxRoyalty;

        /// <summary>
        /// 成交编号
        /// </summary>
        [SettlementDescriptor("1317", "成交编号")]
        public string UfxTradeNo;

        /// <summary>
        /// 平仓编号
        /// </summary>
        [SettlementDescriptor("1318", "平仓编号")]
        public string UfxCloseNo;
    }
}
