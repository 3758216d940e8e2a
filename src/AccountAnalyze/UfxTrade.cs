using Hevo.Sdk;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 成交明细
    /// </summary>
    class UfxTrade
    {
        /// <summary>
        /// 成交日期
        /// </summary>
        [SettlementDescriptor("1101", "成交日期")]
        public string UfxBegin;

        /// <summary>
        /// 合约代码
        /// </summary>
        [SettlementDescriptor("1102", "合约代码")]
        public string UfxSymbol;

        /// <summary>
        /// 市场
        /// </summary>
        [SettlementDescriptor("1104", "交易所")]
        public string UfxExchange;

        /// <summary>
        /// 买卖
        /// </summary>
        [SettlementDescriptor("1105", "买卖")]
        public string UfxOrderSide;

        /// <summary>
        /// 套投
        /// </summary>
        [SettlementDescriptor("1106", "套投")]
        public string UfxHedge;

        /// <summary>
        /// 成交价格
        /// </summary>
        [SettlementDescriptor("1107", "成交价格")]
        public string UfxTradePrice;

        /// <summary>
        /// 手数
        /// </summary>
        [SettlementDescriptor("1108", "手数")]
        public string UfxQuantity;

        /// <summary>
        /// 成交金额
        /// </summary>
        [SettlementDescriptor("1109", "成交金额")]
        public string UfxTradeAmount;

        /// <summary>
        /// 开平仓标志
        /// </summary>
        [SettlementDescriptor("1111", "开平")]
        public string UfxOffset;

        /// <summary>
        /// 手续费
        /// </summary>
        [SettlementDescriptor("1112", "手续费")]
        public string UfxFee;

        /// <summary>
        /// 平仓盯市盈亏
        /// </summary>
        [SettlementDescriptor("1114", "平仓盯市盈亏")]
        public string UfxCloseProfit;

        /// <summary>
        /// 平仓浮动盈亏
        /// </summary>
        [SettlementDescriptor("1115", "平仓浮动盈亏")]
        public string UfxCloseProfitFloat;

        /// <summary>
        /// 权利金
        /// </summary>
        [SettlementDescriptor("1116", "权利金")]
        public string UfxRoyalty;

        /// <summary>
        /// 成交编号
        /// </summary>
        [SettlementDescriptor("1117", "成交编号")]
        public string UfxTradeNo;
    }
}
