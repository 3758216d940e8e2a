/*
 * Provides the CTP settlement parser used by AccountAnalyzeLuaParse. CtpParse overrides the five
 * Type properties of SettlementParse with CTP record classes for asset, bank serial, closed
 * position, trade and position detail, and passes CounterType.CTP to the base constructor.
 * ProcessParseModel is overridden with an empty body, so CTP adds no step there. The record
 * classes below hold every value as a string and tag each field with a SettlementDescriptor
 * carrying a code and a Chinese label.
 */
using Flight.Base;
using Hevo.Interface.DataModel;
using Hevo.Interface.EnumType;
using Hevo.Sdk;
using Hevo.Util;
using Newtonsoft.Json.Linq;
using System;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// AccountAnalyzeLuaParse.GetSettlementParse selects this class for CTP counters and for any
    /// type without its own case.
    /// </summary>
    internal class CtpParse : SettlementParse
    {
        protected override Type AssetType { get; set; } = typeof(CtpAsset);

        protected override Type BankSerialType { get; set; } = typeof(CtpBankSerial);

        protected override Type ClosePositionType { get; set; } = typeof(CtpClosePosition);

        protected override Type TradeType { get; set; } = typeof(CtpTrade);

        protected override Type PositionDetailType { get; set; } = typeof(CtpPositionDetail);

        /// <summary>
        /// Receives the account ID, qsid and wtid that GetSettlementParse takes from the account's
        /// counter.
        /// </summary>
        internal CtpParse(string accountID, string qsid, string wtid) : base(accountID, qsid, wtid, CounterType.CTP)
        {
        }

        /// <summary>
        /// 不处理
        /// </summary>
        /// <param name="instance"></param>
        protected override void ProcessParseModel(ref object instance)
        { }
    }

    /// <summary>
    /// 银期转账，如果只有转账请求，没有转账流水，表示转账金额为零，请求状态都是失败的样子
    /// </summary>
    internal class CtpBankSerial
    {
        /// <summary>
        /// Amounts such as InCount and OutCount stay as strings here; no numeric conversion happens
        /// in this class.
        /// </summary>
        [SettlementDescriptor("1201", "发生日期")]
        public string Date;

        [SettlementDescriptor("1203", "入金")]
        public string InCount;

        [SettlementDescriptor("1204", "出金")]
        public string OutCount;

        [SettlementDescriptor("1206", "币种")]
        public string Currency;
    }

    /// <summary>
    /// Shares field names such as Symbol, OrderSide, OpenPrice and DropIncome with
    /// CtpPositionDetail, but each class uses its own descriptor codes.
    /// </summary>
    internal class CtpClosePosition
    {
        [SettlementDescriptor("1301", "统计日期")]
        public string StatisticalDate;

        [SettlementDescriptor("1302", "合约")]
        public string Symbol;

        [SettlementDescriptor("1303", "品种")]
        public string Variety;

        [SettlementDescriptor("1304", "交易所")]
        public string Exchange;

        [SettlementDescriptor("1305", "买/卖")]
        public string OrderSide;

        [SettlementDescriptor("1307", "开仓日期")]
        public string OpenDate;

        [SettlementDescriptor("1308", "平仓日期")]
        public string CloseDate;

        [SettlementDescriptor("1309", "手数")]
        public string Quantity;

        [SettlementDescriptor("1310", "开仓价")]
        public string OpenPrice;

        [SettlementDescriptor("1311", "昨结算")]
        public string PreSettlementPrice;

        [SettlementDescriptor("1312", "成交价")]
        public string TradePrice;

        [SettlementDescriptor("1313", "浮动盈亏")]
        public string DropIncomeFloat;

        [SettlementDescriptor("1314", "平仓盈亏")]
        public string DropIncome;

        [SettlementDescriptor("1315", "权利金收支")]
        public string Royalty;
    }

    /// <summary>
    /// Unlike CtpClosePosition, this class adds hedge flag, settlement price, margin and option
    /// market value, and has no close date or trade price.
    /// </summary>
    internal class CtpPositionDetail
    {

        [SettlementDescriptor("1401", "统计日期")]
        public string StatisticalDate;

        [SettlementDescriptor("1402", "合约")]
        public string Symbol;

        [SettlementDescriptor("1403", "品种")]
        public string Variety;

        [SettlementDescriptor("1404", "交易所")]
        public string Exchange;

        [SettlementDescriptor("1405", "买/卖")]
        public string OrderSide;
        [SettlementDescriptor("1406", "投/保")]
        public string Hedge;
        [SettlementDescriptor("1407", "持仓量")]
        public string Quantity;
        [SettlementDescriptor("1408", "开仓日期")]
        public string OpenDate;
        [SettlementDescriptor("1409", "开仓价")]
        public string OpenPrice;
        [SettlementDescriptor("1410", "昨结算")]
        public string PreSettlementPrice;
        [SettlementDescriptor("1411", "结算价")]
        public string SettlementPrice;
        [SettlementDescriptor("1412", "浮动盈亏")]
        public string DropIncomeFloat;

        /// <summary>
        /// Here DropIncome is labelled mark-to-market profit, while the field of the same name in
        /// CtpClosePosition is labelled close profit. The two carry different values despite the
        /// shared name.
        /// </summary>
        [SettlementDescriptor("1413", "盯市盈亏")]
        public string DropIncome;
        [SettlementDescriptor("1414", "保证金")]
        public string Margin;

        [SettlementDescriptor("1415", "期权市值")]
        public string OptionMarketValue;

    }
}
