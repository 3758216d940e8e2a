using Flight.Base;
using Hevo;
using Hevo.Sdk;
using Hevo.UI;


namespace Flight.FutureTrader.AccountAnalyze
{
    #region 流动性模型
    /// <summary>
    /// Cash-flow row for KSGOLD. KsftDirection and KsftAmount have no code because they are raw
    /// inputs. ProcessParseModel copies the amount into 1203 or 1204 depending on the direction.
    /// </summary>
    class KsftBankSerial
    {
        /// <summary>
        /// 发生日期
        /// </summary>
        [SettlementDescriptor("1201", "发生日期")]
        public string KsftDate;

        /// <summary>
        /// 方向
        /// </summary>
        [SettlementDescriptor("", "方向")]
        public string KsftDirection;

        /// <summary>
        /// 发生金额
        /// </summary>
        [SettlementDescriptor("", "金额")]
        public string KsftAmount;

        /// <summary>
        /// 入金
        /// </summary>
        [SettlementDescriptor("1203", "入金")]
        public string KsftInCount;

        /// <summary>
        /// 出金
        /// </summary>
        [SettlementDescriptor("1204", "出金")]
        public string KsftOutCount;

        /// <summary>
        /// 币种
        /// </summary>
        [SettlementDescriptor("1206", "币种")]
        public string KsftCurrency;
    }

    /// <summary>
    /// Closed-position row for KSGOLD. Here code 1308 (close date) reads the "成交日期" column, and
    /// code 1312 (close price) reads the "成交价" column.
    /// </summary>
    class KsftClosePosition
    {
        /// <summary>
        /// 统计日期
        /// </summary>
        [SettlementDescriptor("1301", "统计日期")]
        public string KsftStatisticalDate;

        /// <summary>
        /// 合约
        /// </summary>
        [SettlementDescriptor("1302", "合约")]
        public string KsftSymbol;

        /// <summary>
        /// Variety, code 1303. Unlike the other fields it has no Ksft prefix.
        /// </summary>
        [SettlementDescriptor("1303", "品种")]
        public string Variety;

        /// <summary>
        /// Exchange, code 1304. These two columns appear only in this back-end's closed-position
        /// model.
        /// </summary>
        [SettlementDescriptor("1304", "交易所")]
        public string KsftExchange;

        /// <summary>
        /// 买卖方向
        /// </summary>
        [SettlementDescriptor("1305", "买卖")]
        public string KsftOrderSide;

        /// <summary>
        /// 开仓日期
        /// </summary>
        [SettlementDescriptor("1307", "开仓日期")]
        public string KsftOpenDate;


        /// <summary>
        /// 平仓日期
        /// </summary>
        [SettlementDescriptor("1308", "成交日期")]
        public string KsftCloseDate;

        /// <summary>
        /// 手数
        /// </summary>
        [SettlementDescriptor("1309", "手数")]
        public string KsftQuantity;

        /// <summary>
        /// 开仓价
        /// </summary>
        [SettlementDescriptor("1310", "开仓价")]
        public string KsftOpenPrice;

        /// <summary>
        /// 前结算价
        /// </summary>
        [SettlementDescriptor("1311", "昨结算")]
        public string KsftPreSettlementPrice;

        /// <summary>
        /// 平仓价
        /// </summary>
        [SettlementDescriptor("1312", "成交价")]
        public string KsftTradePrice;

        /// <summary>
        /// 浮动盈亏
        /// </summary>
        [SettlementDescriptor("1313", "浮动盈亏")]
        public string KsftDropIncomeFloat;

        /// <summary>
        /// 平仓盈亏
        /// </summary>
        [SettlementDescriptor("1314", "平仓盈亏")]
        public string KsftDropIncome;
    }
    #endregion

    /// <summary>
    /// Daily account summary for KSGOLD. It adds code 1036 (total profit), which the other shown
    /// asset models lack. Code 1015 reads the "总保证金占用" column.
    /// </summary>
    class KsftAsset
    {
        /// <summary>
        /// 统计日期
        /// </summary>
        [SettlementDescriptor("1001", "统计日期")]
        public string KsftStatisticalDate;

        /// <summary>
        /// 上日结存
        /// </summary>
        [SettlementDescriptor("1002", "上日结存")]
        public string KsftBegin;

        /// <summary>
        /// 当日结存
        /// </summary>
        [SettlementDescriptor("1003", "当日结存")]
        public string KsftEnd;

        /// <summary>
        /// 出入金
        /// </summary>
        [SettlementDescriptor("1006", "出入金")]
        public string KsftInOut;

        /// <summary>
        /// 平仓盈亏
        /// </summary>
        [SettlementDescriptor("1007", "平仓盈亏")]
        public string KsftCloseProfitFloat;

        /// <summary>
        /// 持仓盯市盈亏
        /// </summary>
        [SettlementDescriptor("1008", "持仓盯市盈亏")]
        public string KsftPositionProfit;

        /// <summary>
        /// 平仓逐笔盈亏
        /// </summary>
        [SettlementDescriptor("1009", "平仓逐笔盈亏")]
        public string KsftCloseProfit;

        /// <summary>
        /// 手续费
        /// </summary>
        [SettlementDescriptor("1011", "手续费")]
        public string KsftFee;

        /// <summary>
        /// 行权手续费
        /// </summary>
        [SettlementDescriptor("1012", "行权手续费")]
        public string KsftDoOptionFee;

        /// <summary>
        /// 交割手续费
        /// </summary>
        [SettlementDescriptor("1013", "交割手续费")]
        public string KsftDeliveryFee;

        /// <summary>
        /// 客户权益
        /// </summary>
        [SettlementDescriptor("1014", "客户权益")]
        public string KsftProperty;

        /// <summary>
        /// 保证金占用
        /// </summary>
        [SettlementDescriptor("1015", "总保证金占用")]
        public string KsftMargin;

        /// <summary>
        /// 可用资金
        /// </summary>
        [SettlementDescriptor("1016", "可用资金")]
        public string KsftAvaliable;


        /// <summary>
        /// 权利金收支
        /// </summary>
        [SettlementDescriptor("1019", "权利金收支")]
        public string KsftOptionQLJ;

        /// <summary>
        /// 基础保证金
        /// </summary>
        [SettlementDescriptor("1024", "基础保证金")]
        public string KsftBaseMargin;

        /// <summary>
        /// 交割保证金
        /// </summary>
        [SettlementDescriptor("1028", "交割保证金")]
        public string KsftDeliveryMargin;

        /// <summary>
        /// 市值权益
        /// </summary>
        [SettlementDescriptor("1031", "客户市值权益")]
        public string KsftMarketValue;

        /// <summary>
        /// 风险度
        /// </summary>
        [SettlementDescriptor("1032", "风险度")]
        public string KsftRisk;

        /// <summary>
        /// 应追加资金
        /// </summary>
        [SettlementDescriptor("1033", "追加保证金")]
        public string KsftAsked;

        /// <summary>
        /// 期权执行盈亏
        /// </summary>
        [SettlementDescriptor("1035", "执行盈亏")]
        public string KsftOptionDoPrifit;

        /// <summary>
        /// 总盈亏
        /// </summary>
        [SettlementDescriptor("1036", "总盈亏")]
        public string KsftTotalPrifit;

        /// <summary>
        /// 期权市值
        /// </summary>
        [SettlementDescriptor("1037", "当日期权市值")]
        public string KsftOptionMarketValue;

    }

    /// <summary>
    /// Trade row for KSGOLD. It uses the same 11xx codes as the CTP model, but has no trade number
    /// (1117). Its side and offset text is used as parsed, without trimming.
    /// </summary>
    class KsftTrade
    {
        /// <summary>
        /// 成交日期
        /// </summary>
        [SettlementDescriptor("1101", "成交日期")]
        public string KsftBegin;

        /// <summary>
        /// 合约
        /// </summary>
        [SettlementDescriptor("1102", "合约")]
        public string KsftSymbol;


        /// <summary>
        /// 品种
        /// </summary>
        [SettlementDescriptor("1103", "品种")]
        public string KsftVariety;

        /// <summary>
        /// 交易所
        /// </summary>
        [SettlementDescriptor("1104", "交易所")]
        public string KsftExchange;

        /// <summary>
        /// 买卖
        /// </summary>
        [SettlementDescriptor("1105", "买卖")]
        public string KsftOrderSide;

        /// <summary>
        /// 投保
        /// </summary>
        [SettlementDescriptor("1106", "投保")]
        public string KsftHedge;

        /// <summary>
        /// 成交价
        /// </summary>
        [SettlementDescriptor("1107", "成交价")]
        public string KsftTradePrice;

        /// <summary>
        /// 手数
        /// </summary>
        [SettlementDescriptor("1108", "手数")]
        public string KsftQuantity;

        /// <summary>
        /// 成交额
        /// </summary>
        [SettlementDescriptor("1109", "成交额")]
        public string KsftTradeAmount;

        /// <summary>
        /// 开平
        /// </summary>
        [SettlementDescriptor("1111", "开平")]
        public string KsftOffset;

        /// <summary>
        /// 手续费
        /// </summary>
        [SettlementDescriptor("1112", "手续费")]
        public string KsftFee;

        /// <summary>
        /// 平仓盈亏
        /// </summary>
        [SettlementDescriptor("1114", "平仓盈亏")]
        public string KsftCloseProfit;

        /// <summary>
        /// 平仓逐笔盈亏
        /// </summary>
        [SettlementDescriptor("1115", "平仓逐笔盈亏")]
        public string KsftCloseProfitFloat;

        /// <summary>
        /// 权利金收支
        /// </summary>
        [SettlementDescriptor("1116", "权利金收支")]
        public string KsftRoyalty;

    }

    /// <summary>
    /// Open-position row for KSGOLD. Code 1409 (open price) reads the "成交价" column. Code 1408 adds
    /// the open date, which the FIX position model lacks.
    /// </summary>
    class KsftPositionDetail
    {
        /// <summary>
        /// 统计日期
        /// </summary>
        [SettlementDescriptor("1401", "统计日期")]
        public string KsftStatisticalDate;

        /// <summary>
        /// 合约
        /// </summary>
        [SettlementDescriptor("1402", "合约")]
        public string KsftSymbol;

        /// <summary>
        /// 品种
        /// </summary>
        [SettlementDescriptor("1403", "品种")]
        public string KsftVariety;

        /// <summary>
        /// 交易所
        /// </summary>
        [SettlementDescriptor("1404", "交易所")]
        public string KsftExchange;

        /// <summary>
        /// 买卖
        /// </summary>
        [SettlementDescriptor("1405", "买卖")]
        public string KsftOrderSide;

        /// <summary>
        /// 投保
        /// </summary>
        [SettlementDescriptor("1406", "投保")]
        public string KsftHedge;

        /// <summary>
        /// 持仓量
        /// </summary>
        [SettlementDescriptor("1407", "持仓量")]
        public string KsftQuantity;

        /// <summary>
        /// 开仓日期
        /// </summary>
        [SettlementDescriptor("1408", "开仓日期")]
        public string KsftOpenDate;

        /// <summary>
        /// 开仓价
        /// </summary>
        [SettlementDescriptor("1409", "成交价")]
        public string KsftOpenPrice;

        /// <summary>
        /// 昨结算
        /// </summary>
        [SettlementDescriptor("1410", "昨结算")]
        public string KsftPreSettlementPrice;

        /// <summary>
        /// 今结算
        /// </summary>
        [SettlementDescriptor("1411", "今结算")]
        public string KsftSettlementPrice;

        /// <summary>
        /// 浮动盈亏
        /// </summary>
        [SettlementDescriptor("1412", "浮动盈亏")]
        public string KsftDropIncomeFloat;

        /// <summary>
        /// 持仓盯市盈亏
        /// </summary>
        [SettlementDescriptor("1413", "持仓盯市盈亏")]
        public string KsftDropIncome;

        /// <summary>
        /// 保证金
        /// </summary>
        [SettlementDescriptor("1414", "保证金")]
        public string KsftMargin;

    }
}
