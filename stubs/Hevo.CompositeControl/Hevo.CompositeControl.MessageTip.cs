// Stand-in for the absent host platform: the host's pop-up notices for trade results
// (MessageTip). Each notice is written to the trade log and raised to whoever shows notices.
using System;
using Flight.Base;

namespace Hevo.CompositeControl
{
    public static class MessageTip
    {
        /// <summary>Raised for each notice: title, text, account (may be null), and whether it reports an error.</summary>
        public static event Action<string, string, BrokerAccount, bool> Shown;

        public static void SetError(string title, string message, BrokerAccount account = null)
        {
            Hevo.Util.LogHelper.Trade.LogError($"{title}: {message} ({account})");
            Shown?.Invoke(title, message, account, true);
        }

        public static void SetSuccees(string title, string message, BrokerAccount account = null)
        {
            Hevo.Util.LogHelper.Trade.LogInfo($"{title}: {message} ({account})");
            Shown?.Invoke(title, message, account, false);
        }
    }
}

namespace Privotec.CompositeControl
{
    public static class MessageTip
    {
        public static void SetError(string title, string message, BrokerAccount account = null) => Hevo.CompositeControl.MessageTip.SetError(title, message, account);

        public static void SetSuccees(string title, string message, BrokerAccount account = null) => Hevo.CompositeControl.MessageTip.SetSuccees(title, message, account);
    }

    /// <summary>An option exercise request.</summary>
    public class SendExecOrderArg
    {
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
        public PosSide PosSide { get; set; }
        public Offset Offset { get; set; }
        public Flight.TradeCenter.HedgeFlag HedgeFlag { get; set; }
        public Flight.TradeCore.ActionType ActionType { get; set; }
        public int Quantity { get; set; }
        /// <summary>Whether the position left after exercise is closed automatically.</summary>
        public bool AutoClose { get; set; }
    }
}
