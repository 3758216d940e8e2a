// Stand-in for the absent host platform: the Ths.Sdk.NewProtocol namespace of the host, the
// trade-login side of the host session: the session token and quote data center under this
// spelling (both are those of Hevo.Util.NewProtocol), the login request of the condition-order
// server, the quote adapter settings, the machine's MAC address, and the login telemetry, which the
// stand-in writes to the trade log.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Flight.Base;
using Hevo.Core;
using Hevo.Core.Protocols;
using Hevo.Util;

namespace Ths.Sdk.NewProtocol
{
    public static class CurrentToken
    {
        public static UserTokenInfo Info => Hevo.Util.NewProtocol.CurrentToken.Info;

        public static bool IsGuest => Hevo.Util.NewProtocol.CurrentToken.IsGuest;
    }

    /// <summary>The session's quote data center, reached by static calls under this spelling.</summary>
    public static class DataCenter
    {
        public static Task<DataResponseV2> RequestTradeHistoryV2(Security security, int start, int count, IEnumerable<Field> fields)
            => Hevo.Util.NewProtocol.DataCenter.RequestTradeHistoryV2(security, start, count, fields);

        public static Task<DataResponseV2> RequestRealtimeV2(Security security, IEnumerable<Field> fields)
            => Hevo.Util.NewProtocol.DataCenter.RequestRealtimeV2(security, fields);
    }

    /// <summary>The login request sent to the condition-order server.</summary>
    public class CondiLoginReq
    {
        public string client_id { get; set; }
        public string trade_password { get; set; }
        public string qsid { get; set; }
        public string wtid { get; set; }
        public string hardware_info { get; set; }
        public string client_public_ip { get; set; }
        public string client_info { get; set; }
        public CounterType counter_type { get; set; }
        public bool is_need_init { get; set; } = true;
        public BrokerAccount Account { get; set; }
    }

    /// <summary>What the quote adapter of a counter connects with.</summary>
    public class QuoteAdapterCfg
    {
        public string Address { get; set; }
        public string BrokerAccount { get; set; }
        public string Auth { get; set; }
        public string Password { get; set; }
        public bool IsFens { get; set; }
        public string SafeMode { get; set; }
        public string CommuPassword { get; set; }
    }

    public enum TradeLoginStep
    {
        OpenTradeLoginAndStart,
        TradeInitOk,
        CacheContractsInitFinished,
    }

    /// <summary>Trade-login telemetry, written to the trade log.</summary>
    public static class APMTradeLogin
    {
        public static void MarkLoginStep(TradeLoginStep step) => LogHelper.Trade.LogInfo($"[APM] login step {step}");

        public static void TradeLoginSuccess(string userId, string companyName, string counterName)
            => LogHelper.Trade.LogInfo($"[APM] trade login ok: user {userId}, {companyName}/{counterName}");

        public static void TradeLoginFailed(string userId, string step, string errorNo, string errorMsg, Flight.Base.ICompany company, Counter counter, string address)
            => LogHelper.Trade.LogWarn($"[APM] trade login failed at {step}: user {userId}, {company?.CompanyName}/{counter?.CounterName} {address}: {errorNo} {errorMsg}");
    }

    /// <summary>Business telemetry, written to the trade log.</summary>
    public static class APMBussinessLog
    {
        public static void ConditionOrderFailed(string action, string code, string error, string companyId, Counter counter, string clientId, string addresses)
            => LogHelper.Trade.LogWarn($"[APM] {action} failed {code}: {error} (company {companyId}, counter {counter?.CounterName}, client {clientId}, {addresses})");
    }

    public static class Utility
    {
        /// <summary>The MAC address of the first operational, non-loopback network interface, as 12 hex digits; empty when there is none.</summary>
        public static string GetMacAddress()
        {
            try
            {
                var nic = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.GetPhysicalAddress())
                    .FirstOrDefault(a => a != null && a.GetAddressBytes().Length > 0);
                return nic?.ToString() ?? string.Empty;
            }
            catch (NetworkInformationException)
            {
                return string.Empty;
            }
        }
    }
}
