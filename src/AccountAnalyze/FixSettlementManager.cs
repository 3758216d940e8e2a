using Hevo;
using Hevo.Sdk;

namespace Flight.FutureTrader.AccountAnalyze
{
    #region 流动性模型
    /// <summary>
    /// Cash-flow row for FIX. FixAmount has no code because it is only a raw input:
    /// ProcessParseModel turns it into FixInCount (1203) and FixOutCount (1204).
    /// </summary>
    class FixBankSerial
    {
        /// <summary>
        ///     发生日期
        /// </summary>
        [SettlementDescriptor("1201", "日期")]
        public string FixDate;

        /// <summary>
        ///     发生金额
        /// </summary>
        [SettlementDescriptor("", "发生金额")]
        public string FixAmount;

        /// <summary>
        ///     入金
        /// </summary>
        [SettlementDescriptor("1203", "入金")]
        public string FixInCount;

        /// <summary>
        ///     出金
        /// </summary>
        [SettlementDescriptor("1204", "出金")]
        public string FixOutCount;

        /// <summary>
        ///     币种
        /// </summary>
        [SettlementDescriptor("1206", "币种")]
        public string FixCurrency;
    }

    /// <summary>
    /// Closed-position row for FIX, keyed by the 13xx codes. FixOrderSide has "入" and "出" removed
    /// after parsing.
    /// </summary>
    class FixClosePosition
    {
        /// <summary>
        ///     统计日期
        /// </summary>
        [SettlementDescriptor("1301", "统计日期")]
        public string FixStatisticalDate;

        /// <summary>
        ///     合约
        /// </summary>
        [SettlementDescriptor("1302", "合约")]
        public string FixSymbol;

        /// <summary>
        ///     买卖方向
        /// </summary>
        [SettlementDescriptor("1305", "买卖")]
        public string FixOrderSide;

        /// <summary>
        ///     开仓日期
        /// </summary>
        [SettlementDescriptor("1307", "开仓日期")]
        public string FixOpenDate;


        /// <summary>
        ///     平仓日期
        /// </summary>
        [SettlementDescriptor("1308", "平仓日期")]
        public string FixCloseDate;

        /// <summary>
        ///     手数
        /// </summary>
        [SettlementDescriptor("1309", "手数")]
        public string FixQuantity;

        /// <summary>
        ///     开仓价
        /// </summary>
        [SettlementDescriptor("1310", "开仓价")]
        public string FixOpenPrice;

        /// <summary>
        ///     前结算价
        /// </summary>
        [SettlementDescriptor("1311", "前结算价")]
        public string FixPreSettlementPrice;

        /// <summary>
        ///     平仓价
        /// </summary>
        [SettlementDescriptor("1312", "平仓价")]
        public string FixTradePrice;

        /// <summary>
        ///     平仓逐笔盈亏
        /// </summary>
        [SettlementDescriptor("1313", "平仓逐笔盈亏")]
        public string FixDropIncomeFloat;

        /// <summary>
        ///     平仓盯市盈亏
        /// </summary>
        [SettlementDescriptor("1314", "平仓盯市盈亏")]
        public string FixDropIncome;
    }
    #endregion

    /// <summary>
    /// Daily account summary for FIX, keyed by the 10xx codes shared with the other asset models.
    /// Codes 1003 and 1014 both point at the header "本日权益", so FixEnd and FixProperty read the same
    /// column.
    /// </summary>
    class FixAsset
    {
        /// <summary>
        ///     统计日期
        /// </summary>
        [SettlementDescriptor("1001", "统计日期")]
        public string FixStatisticalDate;

        /// <summary>
        ///     上日权益
        /// </summary>
        [SettlementDescriptor("1002", "上日权益")]
        public string FixBegin;

        /// <summary>
        ///     本日权益
        /// </summary>
        [SettlementDescriptor("1003", "本日权益")]
        public string FixEnd;

        /// <summary>
        ///     出入金
        /// </summary>
        [SettlementDescriptor("1006", "资金存取")]
        public string FixInOut;

        /// <summary>
        ///     平仓盯市盈亏
        /// </summary>
        [SettlementDescriptor("1007", "平仓盯市盈亏")]
        public string FixCloseProfitFloat;

        /// <summary>
        ///     持仓盯市盈亏
        /// </summary>
        [SettlementDescriptor("1008", "持仓盯市盈亏")]
        public string FixPositionProfit;

        /// <summary>
        ///     平仓逐笔盈亏
        /// </summary>
        [SettlementDescriptor("1009", "逐笔平仓盈亏")]
        public string FixCloseProfit;

        /// <summary>
        ///     手续费
        /// </summary>
        [SettlementDescriptor("1011", "手续费")]
        public string FixFee;


        /// <summary>
        ///     客户权益
        /// </summary>
        [SettlementDescriptor("1014", "本日权益")]
        public string FixProperty;

        /// <summary>
        ///     保证金占用
        /// </summary>
        [SettlementDescriptor("1015", "保证金占用")]
        public string FixMargin;

        /// <summary>
        ///     可用资金
        /// </summary>
        [SettlementDescriptor("1016", "可用资金")]
        public string FixAvaliable;


        /// <summary>
        ///     权利金收支
        /// </summary>
        [SettlementDescriptor("1019", "权利金收付")]
        public string FixOptionQLJ;



        /// <summary>
        ///     风险度
        /// </summary>
        [SettlementDescriptor("1032", "风险率")]
        public string FixRisk;

        /// <summary>
        ///     应追加资金
        /// </summary>
        [SettlementDescriptor("1033", "追加保证金")]
        public string FixAsked;

        /// <summary>
        ///     逐笔持仓盈亏
        /// </summary>
        [SettlementDescriptor("1034", "逐笔持仓盈亏")]
        public string FixPtPositionProfit;


        /// <summary>
        ///     期权市值
        /// </summary>
        [SettlementDescriptor("1037", "期权市值")]
        public string FixOptionMarketValue;

    }

    /// <summary>
    /// Trade row for FIX. After parsing, FixOrderSide has "入" and "出" removed, and FixOffset has
    /// "仓" removed. FIX supplies no variety, hedge or close-profit columns, so codes 1103, 1106,
    /// 1114 and 1115 are absent.
    /// </summary>
    class FixTrade
    {
        /// <summary>
        ///     成交日期
        /// </summary>
        [SettlementDescriptor("1101", "成交日期")]
        public string FixBegin;

        /// <summary>
        ///     合约
        /// </summary>
        [SettlementDescriptor("1102", "合约")]
        public string FixSymbol;


        /// <summary>
        ///     交易所
        /// </summary>
        [SettlementDescriptor("1104", "市场")]
        public string FixExchange;

        /// <summary>
        ///     买卖
        /// </summary>
        [SettlementDescriptor("1105", "买卖")]
        public string FixOrderSide;

        /// <summary>
        ///     成交价
        /// </summary>
        [SettlementDescriptor("1107", "价格")]
        public string FixTradePrice;

        /// <summary>
        ///     手数
        /// </summary>
        [SettlementDescriptor("1108", "手数")]
        public string FixQuantity;

        /// <summary>
        ///     成交额
        /// </summary>
        [SettlementDescriptor("1109", "成交金额")]
        public string FixTradeAmount;

        /// <summary>
        ///     开平
        /// </summary>
        [SettlementDescriptor("1111", "开平")]
        public string FixOffset;

        /// <summary>
        ///     手续费
        /// </summary>
        [SettlementDescriptor("1112", "交易费用")]
        public string FixFee;


        /// <summary>
        ///     权利金收支
        /// </summary>
        [SettlementDescriptor("1116", "权利金")]
        public string FixRoyalty;

    }

    /// <summary>
    /// Open-position row for FIX, keyed by the 14xx codes. FixOrderSide has "入" and "出" removed
    /// after parsing.
    /// </summary>
    class FixPositionDetail
    {
        /// <summary>
        ///     统计日期
        /// </summary>
        [SettlementDescriptor("1401", "统计日期")]
        public string FixStatisticalDate;

        /// <summary>
        ///     合约
        /// </summary>
        [SettlementDescriptor("1402", "合约")]
        public string FixSymbol;

        /// <summary>
        ///     买卖
        /// </summary>
        [SettlementDescriptor("1405", "买卖")]
        public string FixOrderSide;

        /// <summary>
        ///     手数
        /// </summary>
        [SettlementDescriptor("1407", "手数")]
        public string FixQuantity;

        /// <summary>
        ///     开仓价
        /// </summary>
        [SettlementDescriptor("1409", "开仓价")]
        public string FixOpenPrice;

        /// <summary>
        ///     前结价
        /// </summary>
        [SettlementDescriptor("1410", "前结价")]
        public string FixPreSettlementPrice;

        /// <summary>
        ///     结算价
        /// </summary>
        [SettlementDescriptor("1411", "结算价")]
        public string FixSettlementPrice;

        /// <summary>
        ///     浮动盈亏
        /// </summary>
        [SettlementDescriptor("1412", "浮动盈亏")]
        public string FixDropIncomeFloat;

        /// <summary>
        ///     盯市盈亏
        /// </summary>
        [SettlementDescriptor("1413", "盯市盈亏")]
        public string FixDropIncome;

        /// <summary>
        ///     持仓保证金
        /// </summary>
        [SettlementDescriptor("1414", "持仓保证金")]
        public string FixMargin;


        /// <summary>
        ///     期权市值
        /// </summary>
        [SettlementDescriptor("1415", "期权市值")]
        public string FixOptionMarketValue;

    }
}
