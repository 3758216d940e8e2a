using Hevo.Sdk;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 资金状况
    /// </summary>
    class UfxAsset
    {
        /// <summary>
        /// 统计日期
        /// </summary>
        [SettlementDescriptor("1001", "统计日期")]
        public string UfxStatisticalDate;

        /// <summary>
        /// 期初余额
        /// </summary>
        [SettlementDescriptor("1002", "期初余额")]
        public string UfxBegin;

        /// <summary>
        /// 当前余额
        /// </summary>
        [SettlementDescriptor("1003", "当前余额")]
        public string UfxEnd;

        /// <summary>
        /// 当日入金
        /// </summary>
        [SettlementDescriptor("1004", "入金")]
        public string UfxIn;

        /// <summary>
        /// 当日出金
        /// </summary>
        [SettlementDescriptor("1005", "出金")]
        public string UfxOut;

        /// <summary>
        /// 平仓盈亏
        /// </summary>
        [SettlementDescriptor("1007", "平仓盈亏")]
        public string UfxCloseProfitFloat;

        /// <summary>
        /// 持仓盈亏
        /// </summary>
        [SettlementDescriptor("1008", "持仓盈亏")]
        public string UfxPositionProfit;

        /// <summary>
        /// 当日手续费
        /// </summary>
        [SettlementDescriptor("1011", "手续费")]
        public string UfxFee;

        /// <summary>
        /// 行权手续费
        /// </summary>
        [SettlementDescriptor("1012", "行权手续费")]
        public string UfxDoOptionFee;

        /// <summary>
        /// 期间交割手续费
        /// </summary>
        [SettlementDescriptor("1013", "期间交割手续费")]
        public string UfxDeliveryFee;

        /// <summary>
        /// 客户权益
        /// </summary>
        [SettlementDescriptor("1014", "客户权益")]
        public string UfxProperty;

        /// <summary>
        /// 持仓保证金
        /// </summary>
        [SettlementDescriptor("1015", "持仓保证金")]
        public string UfxMargin;

        /// <summary>
        /// 可用资金
        /// </summary>
        [SettlementDescriptor("1016", "可用资金")]
        public string UfxAvaliable;

        /// <summary>
        /// 权利金
        /// </summary>
        [SettlementDescriptor("1019", "权利金")]
        public string UfxOptionQLJ;

        /// <summary>
        /// 客户市值
        /// </summary>
        [SettlementDescriptor("1031", "客户市值")]
        public string UfxMarketValue;

        /// <summary>
        /// 客户风险率
        /// </summary>
        [SettlementDescriptor("1032", "风险率")]
        public string UfxRisk;

        /// <summary>
        /// 追加保证金
        /// </summary>
        [SettlementDescriptor("1033", "追加保证金")]
        public string UfxAsked;

        /// <summary>
        /// 浮动持仓盈亏
        /// </summary>
        [SettlementDescriptor("1034", "浮动持仓盈亏")]
        public string UfxProfitFloat;

        /// <summary>
        /// 盯市盈亏
        /// </summary>
        [SettlementDescriptor("1036", "盯市盈亏")]
        public string UfxSettlePriceProfit;

        /// <summary>
        /// 期权市值
        /// </summary>
        [SettlementDescriptor("1037", "期权市值")]
        public string UfxOptionMarketValue;
    }
}
