using Flight.Base;
using Hevo;
using Hevo.Sdk;
using Hevo.UI;


namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// CTP结算模型
    /// </summary>
    class CtpAsset
    {

        /// <summary>
        /// 统计日期
        /// </summary>
        [SettlementDescriptor("1001", "统计日期")]
        public string StatisticalDate;

        /// <summary>
        /// 期初结存
        /// </summary>
        [SettlementDescriptor("1002", "期初结存")]
        public string Begin;

        /// <summary>
        /// 期末结存
        /// </summary>
        [SettlementDescriptor("1003", "期末结存")]
        public string End;

        /// <summary>
        /// 出入金
        /// </summary>
        [SettlementDescriptor("1006", "出入金")]
        public string InOut;

        /// <summary>
        /// 平仓盯市盈亏
        /// </summary>
        [SettlementDescriptor("1007", "平仓盈亏")]
        public string CloseProfitFloat;

        /// <summary>
        /// 持仓盯市盈亏
        /// </summary>
        [SettlementDescriptor("1008", "持仓盯市盈亏")]
        public string PositionProfit;

        /// <summary>
        /// 平仓逐笔盈亏
        /// </summary>
        [SettlementDescriptor("1009", "平仓盈亏")]
        public string CloseProfit;

        /// <summary>
        /// 手续费
        /// </summary>
        [SettlementDescriptor("1011", "手续费")]
        public string Fee;

        /// <summary>
        /// 行权手续费
        /// </summary>
        [SettlementDescriptor("1012", "行权手续费")]
        public string DoOptionFee;

        /// <summary>
        /// 交割手续费
        /// </summary>
        [SettlementDescriptor("1013", "交割手续费")]
        public string DeliveryFee;

        /// <summary>
        /// 客户权益
        /// </summary>
        [SettlementDescriptor("1014", "客户权益")]
        public string Property;

        /// <summary>
        /// 保证金占用
        /// </summary>
        [SettlementDescriptor("1015", "保证金占用")]
        public string Margin;

        /// <summary>
        /// 可用资金
        /// </summary>
        [SettlementDescriptor("1016", "可用资金")]
        public string Avaliable;

        /// <summary>
        /// 权利金收入
        /// </summary>
        [SettlementDescriptor("1017", "权利金收入")]
        public string OptionQLJIn;

        /// <summary>
        /// 权利金支出
        /// </summary>
        [SettlementDescriptor("1018", "权利金支出")]
        public string OptionQLJOut;

        /// <summary>
        /// 权利金收支
        /// </summary>
        [SettlementDescriptor("1019", "权利金收支")]
        public string OptionQLJ;

        /// <summary>
        /// 货币质入
        /// </summary>
        [SettlementDescriptor("1020", "货币质入")]
        public string MonetaryIn;

        /// <summary>
        /// 货币质出
        /// </summary>
        [SettlementDescriptor("1021", "货币质出")]
        public string MonetaryOut;

        /// <summary>
        /// 货币质押变化金额
        /// </summary>
        [SettlementDescriptor("1022", "货币质押变化金额")]
        public string MonetaryChanged;

        /// <summary>
        /// 质押变化金额
        /// </summary>
        [SettlementDescriptor("1023", "质押变化金额")]
        public string MassChanged;

        /// <summary>
        /// 基础保证金
        /// </summary>
        [SettlementDescriptor("1024", "基础保证金")]
        public string BaseMargin;

        /// <summary>
        /// 质押金
        /// </summary>
        [SettlementDescriptor("1025", "质押金")]
        public string Mass;

        /// <summary>
        /// 货币质押保证金占用
        /// </summary>
        [SettlementDescriptor("1026", "货币质押保证金占用")]
        public string MassMargin;

        /// <summary>
        /// 交割保证金
        /// </summary>
        [SettlementDescriptor("1028", "交割保证金")]
        public string DeliveryMargin;

        /// <summary>
        /// 多头期权市值
        /// </summary>
        [SettlementDescriptor("1029", "多头期权市值")]
        public string LongOptionMarketValue;

        /// <summary>
        /// 空头期权市值
        /// </summary>
        [SettlementDescriptor("1030", "空投期权市值")]
        public string ShortOptionMarketValue;

        /// <summary>
        /// 市值权益
        /// </summary>
        [SettlementDescriptor("1031", "市值权益")]
        public string MarketValue;

        /// <summary>
        /// 风险度
        /// </summary>
        [SettlementDescriptor("1032", "风险度")]
        public string Risk;

        /// <summary>
        /// 应追加资金
        /// </summary>
        [SettlementDescriptor("1033", "应追加资金")]
        public string Asked;

        /// <summary>
        /// 浮动盈亏
        /// </summary>
        [SettlementDescriptor("1034", "浮动盈亏")]
        public string ProfitFloat;

        /// <summary>
        /// 期权执行盈亏
        /// </summary>
        [SettlementDescriptor("1035", "期权执行盈亏")]
        public string OptionDoPrifit;


    }



    /// <summary>
    /// Trade model for CTP statements. The code in each SettlementDescriptor (1101–1117) is the
    /// shared column key, and the Fix and Ksft trade models reuse it for the same meaning. The
    /// second argument is the header text for this back-end. Codes 1114 and 1115 carry the same
    /// header text, so only the code tells those two columns apart. Code 1110 and code 1113 are not
    /// used here.
    /// </summary>
    class CtpTrade
    {
        /// <summary>
        /// 成交日期
        /// </summary>
        [SettlementDescriptor("1101", "成交日期")]
        public string Begin;

        /// <summary>
        /// 合约
        /// </summary>
        [SettlementDescriptor("1102", "合约")]
        public string Symbol;


        /// <summary>
        /// 品种
        /// </summary>
        [SettlementDescriptor("1103", "品种")]
        public string Variety;

        /// <summary>
        /// 交易所
        /// </summary>
        [SettlementDescriptor("1104", "交易所")]
        public string Exchange;

        /// <summary>
        /// 买卖
        /// </summary>
        [SettlementDescriptor("1105", "买/卖")]
        public string OrderSide;

        /// <summary>
        /// 投保
        /// </summary>
        [SettlementDescriptor("1106", "投/保")]
        public string Hedge;

        /// <summary>
        /// 成交价
        /// </summary>
        [SettlementDescriptor("1107", "成交价")]
        public string TradePrice;

        /// <summary>
        /// 手数
        /// </summary>
        [SettlementDescriptor("1108", "手数")]
        public string Quantity;

        /// <summary>
        /// 成交额
        /// </summary>
        [SettlementDescriptor("1109", "成交额")]
        public string TradeAmount;

        /// <summary>
        /// 开平
        /// </summary>
        [SettlementDescriptor("1111", "开平")]
        public string Offset;

        /// <summary>
        /// 手续费
        /// </summary>
        [SettlementDescriptor("1112", "手续费")]
        public string Fee;

        /// <summary>
        /// 平仓盈亏
        /// </summary>
        [SettlementDescriptor("1114", "平仓盈亏")]
        public string CloseProfit;

        /// <summary>
        /// 逐笔平仓盈亏
        /// </summary>
        [SettlementDescriptor("1115", "平仓盈亏")]
        public string CloseProfitFloat;

        /// <summary>
        /// 权利金收支
        /// </summary>
        [SettlementDescriptor("1116", "权利金收支")]
        public string Royalty;

        /// <summary>
        /// 成交序号
        /// </summary>
        [SettlementDescriptor("1117", "成交序号")]
        public string TradeNo;


    }
}
