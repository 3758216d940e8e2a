// Stand-in for the absent host platform: the request and reply types of the host's trading
// counter interface (Flight.TradeCore). They carry what the module sends to the counter and what
// the counter reports back; the counter itself is in Flight.TradeCenter.Counter.cs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Flight.Base;
using Flight.TradeCenter;
using Flight.UI;

namespace Flight.TradeCore
{
    public class SendOrderArg
    {
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
        public OrderSide OrderSide { get; set; }
        public Offset Offset { get; set; }
        public OrderType OrderType { get; set; }
        public HedgeFlag HedgeFlag { get; set; }
        public OrderCommand OrderCommand { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }
    }

    public class CancelOrderArg
    {
        public string OrderID { get; set; }
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
    }

    /// <summary>Margin needed for the given lots, long and short.</summary>
    public struct MarginRate
    {
        public double MarginLong { get; set; }
        public double MarginShort { get; set; }
    }

    /// <summary>A bank account signed to the futures account for transfers.</summary>
    public class ContractBank
    {
        public string BankID { get; set; }
        public string BankName { get; set; }
        public string BankAccount { get; set; }
    }

    public class BankBrokerTransferArg
    {
        public string BankID { get; set; }
        public string BankAccount { get; set; }
        public string BankPassword { get; set; }
        public string FundPassword { get; set; }
        public double TradeAmount { get; set; }
    }

    public class GetBankBalanceArg
    {
        public string BankID { get; set; }
        public string BankAccount { get; set; }
        public string BankPassword { get; set; }
        public string FundPassword { get; set; }
    }

    public enum TransferType
    {
        [Description("银行转期货")] BankToFuture = 1,
        [Description("期货转银行")] FutureToBank = 2,
    }

    public class GetTransferSerialArg
    {
        public string BankID { get; set; }
    }

    /// <summary>One bank-futures transfer as the counter records it.</summary>
    public class TransferSerial
    {
        public int PlateSerialID { get; set; }
        public DateTime TradeTime { get; set; }
        public TransferType TransferType { get; set; }
        public string BankID { get; set; }
        public string BankName { get; set; }
        public string BankAccount { get; set; }
        public double TradeAmount { get; set; }
        public int ErrorNo { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class GetSettlementInfoArg
    {
        /// <summary>The trading day as yyyyMMdd.</summary>
        public int TradingDay { get; set; }
        public int SettlementType { get; set; }
    }

    /// <summary>What the counter reports at login: the current trading day (yyyyMMdd).</summary>
    public class TradeLoginInfo
    {
        public string TradingDay { get; set; }
    }

    public class InvestorInfo
    {
        public DateTime OpenDate { get; set; }
    }

    /// <summary>A request for quote sent for an option or futures contract.</summary>
    public class ForQuoteInfo
    {
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
        public DateTime InsertTime { get; set; }
        public string StatusMsg { get; set; }
    }

    /// <summary>An option exercise (or abandon) order.</summary>
    public class ExecOrderInfo
    {
        public BrokerAccount BrokerAccount { get; set; }
        public string OrderID { get; set; }
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
        public int Quantity { get; set; }
        public ActionType ActionType { get; set; }
        public DateTime OrderTime { get; set; }
        public string StatusMsg { get; set; }
    }

    public enum ActionType
    {
        /// <summary>Exercise.</summary>
        Local,
        Abandon,
    }

    public enum CalculateStatus
    {
        Unknown, Calculating, Finished, Failed,
    }

    /// <summary>Counter connection settings of one login.</summary>
    public class TradeAdapterCfg
    {
        public string CompanyID { get; set; }
        public string Address { get; set; }
        public List<string> OtherAddresses { get; set; } = new List<string>();
        public string BrokerAccount { get; set; }
        public string Password { get; set; }
        public string PIN { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string IP { get; set; }
        public string Mac { get; set; }
        public string AppID { get; set; }
        public string AuthCode { get; set; }
        public string AuthFile { get; set; }
        public string EntrustWay { get; set; }
        public bool IsInnerUser { get; set; }
        public TradeAdapterCfgEx TradeAdapterCfgEx { get; set; }
    }

    /// <summary>Counter-specific extra connection settings and the terminal information reported to it.</summary>
    public class TradeAdapterCfgEx
    {
        public string SafeMode { get; set; }
        public string CommunicatePwd { get; set; }
        public string ConnectUser { get; set; }
        public string ConnectPassword { get; set; }
        public string PszAppName { get; set; }
        public string PszVersion { get; set; }
        public string PszUser { get; set; }
        public string PszWTFS { get; set; }
        public string SourceFBDM { get; set; }
        public string DestFBDM { get; set; }
        public bool IsFens { get; set; }
        public string SystemInfo { get; set; } = string.Empty;
        public string SysInfoIntegrity { get; set; } = string.Empty;
        public string SysInfoResult { get; set; } = string.Empty;
    }

    /// <summary>A counter's extra settings as the company list stores them.</summary>
    public class CounterEx
    {
        public string SafeMode { get; set; }
        public string Password { get; set; }
        public string ConnectUser { get; set; }
        public string ConnectPassword { get; set; }
        public string PszAppName { get; set; }
        public string PszVersion { get; set; }
        public string PszUser { get; set; }
        public string PszWTFS { get; set; }
        public string SourceFBDM { get; set; }
        public string DestFBDM { get; set; }
        public bool IsQuoteNeedSafeMode { get; set; }
    }
}
