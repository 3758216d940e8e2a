// Stand-in for the absent host platform: the message channel between the module and the host
// program (Flight.API). The module sends messages with Send/SendAsync and receives the host's
// messages through OnApiControllerReceiveMsg. The stand-in keeps what was sent (SentMessages,
// MessageSent) and lets the host program deliver a message to the module (Receive). Also the
// message, start, window and product kinds, the client state, the chart display settings the
// charts and trade windows share, and the settings the host caches for quick reads.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Flight.Sdk;
using Flight.TradeCenter;

namespace Flight.API
{
    /// <summary>Kinds of message exchanged with the host program.</summary>
    public enum MsgType
    {
        _AOmsSetClientState,
        CANCEL_CONDITION_LINE_STATUS,
        CAPITAL_TRANSFORMONITOR,
        CLOSE_FUNCFORM,
        CLOSING_HEVO_BY_TRADE,
        CONDITION_ORDERLINE,
        ConditionOrder_Send,
        FlightState,
        Hevo_LoginType,
        KEYBOARD_MSG,
        KJ_MULTI_OPEN,
        KJ_NEW_PRICE,
        KeyBoard,
        MOTIFY_STOP_ORDER,
        MOUSEDOWN_MSG,
        Msg_CloseWindows,
        Msg_Member_LinkCode,
        Msg_ShowHideWindows,
        Msg_ShowWindow,
        Msg_StartTradeMain,
        Msg_TradLockerStaus,
        NOTIFY_CONDITION_LINE_CODE,
        OPEN_SELECTED_CONDITION_WINDOW,
        OPERATE_CONDITION_ORDER,
        PopToFuntionForm,
        Position_Send_ToHevo,
        Position_Send_To_SmallWindow,
        PrivotecToHqCmd,
        QRY_FOR_QUOTE,
        REQUEST_NEW_CODE,
        REQUEST_NEW_CONDITION_LIST,
        REQUEST_NEW_POSITION_LIST,
        REQUEST_NEW_STOP_LIST,
        REQUEST_TREND_BS_MARK,
        RESTORE,
        RestingOrder_Send,
        SEND_FOR_QUOTE,
        START_ACCOUNT_ANALYZE,
        /// <summary>The host's state change; the module reads it by its number, 300.</summary>
        STATE_CHANGE = 300,
        STOP_ORDER,
        StartTrader,
        StartVerticalKeyBoardOrder,
        TO_MIN_PO,
        TRADE_SHORTCUT,
        TradeShowLogin,
    }

    /// <summary>How the trading panel was started; the host sends it as a number.</summary>
    public enum StartType
    {
        Default,
        KHLogin,
        AccountSync,
        Adv_MultiAccount,
        FromAccountAnalysisInvest,
        FromAccountAnalyze,
        FromCFMMC,
        FromCapitalTransfer,
        FromCapitalTransferMonitor,
        FromConditionWindow,
        FromDiscreetOrderLogin,
        FromHevo,
        FromKeyBoard,
        FromMouseOrder,
        FromOpenPriceBox,
        FromQryForQuote,
        FromSettleQry,
        FromStartStrategy,
        FromTrendBSMark,
        SysSetOrderAccount,
    }

    /// <summary>Windows the host asks the module to show, toggle or close; sent as a number.</summary>
    public enum WindowType
    {
        MainForm,
        login,
        MultiAccount,
        AccountAnalyze,
        CFMMPage,
        CapitalTransfer,
        OrderBoxPwd,
        SettleQry,
    }

    /// <summary>The host product the module runs in; Unknown until the host says.</summary>
    public enum ProductType
    {
        Unknown,
        AddIn,
        Commerce,
        FObiz,
        FutureTrader,
        Futures,
        HEVO,
        HOME_FUTURES,
        Sdk,
        Stock,
        Trader,
    }

    /// <summary>The trading client's state as reported to the host.</summary>
    public enum FlightState
    {
        Unknown,
        TRADE_READY_State,
    }

    /// <summary>One message that went through the channel.</summary>
    public sealed class ApiMessage
    {
        public ApiMessage(MsgType type, string text)
        {
            Type = type;
            Text = text;
            Time = DateTime.Now;
        }

        public MsgType Type { get; }

        public string Text { get; }

        public DateTime Time { get; }
    }

    public sealed class ApiController
    {
        private readonly object _sync = new object();
        private readonly List<ApiMessage> _sent = new List<ApiMessage>();

        public static ApiController Instance { get; } = new ApiController();

        private ApiController()
        {
        }

        /// <summary>Which host product runs; set by the host program.</summary>
        public ProductType productType { get; set; }

        /// <summary>Messages from the host to the module.</summary>
        public event Action<MsgType, string> OnApiControllerReceiveMsg;

        /// <summary>Raised for every message the module sends to the host.</summary>
        public event Action<MsgType, string> MessageSent;

        /// <summary>The messages the module has sent, oldest first.</summary>
        public IReadOnlyList<ApiMessage> SentMessages
        {
            get
            {
                lock (_sync)
                {
                    return _sent.ToArray();
                }
            }
        }

        public void Send(MsgType msgType, string msg)
        {
            lock (_sync)
            {
                _sent.Add(new ApiMessage(msgType, msg));
            }
            MessageSent?.Invoke(msgType, msg);
        }

        public Task SendAsync(MsgType msgType, string msg = null)
        {
            Send(msgType, msg);
            return Task.CompletedTask;
        }

        /// <summary>Delivers a message from the host to the module.</summary>
        public void Receive(MsgType msgType, string msg)
        {
            OnApiControllerReceiveMsg?.Invoke(msgType, msg);
        }
    }

    /// <summary>The trader the client works with: the main trade caller.</summary>
    public static class Trader
    {
        public static TradeCaller Current => TradeCallerManager.Main;
    }

    /// <summary>Chart display settings shared by the charts and the trade windows.</summary>
    public class ChartShowConfig
    {
        /// <summary>Whether the trend buy/sell marks are drawn.</summary>
        public bool IsTrendBSMarkEnabled { get; set; }

        /// <summary>Which previous price rise and fall are measured against.</summary>
        public Flight.Quote.RiseAndFallMode RiseAndFallMode { get; set; }

        /// <summary>Per account id, whether the candle buy/sell marks are shown.</summary>
        public Dictionary<string, bool> CandleBSMarkSwitchs { get; } = new Dictionary<string, bool>();
    }

    /// <summary>
    /// Settings the host keeps as properties for quick reads. They start from the stored settings
    /// and follow the setting check boxes that name them (SettingHelpers.CreateSettingCheckBox).
    /// </summary>
    public sealed class SettingCache
    {
        private static readonly Lazy<SettingCache> LazyInstance = new Lazy<SettingCache>(() => new SettingCache());

        public static SettingCache Instance => LazyInstance.Value;

        private SettingCache()
        {
            IsLinkCode = SettingManager.Instance.GetValue(ConfigureKeys.LinkCode, "true") == "true";
            SuccessWindowTip = SettingManager.Instance.GetValue(ConfigureKeys.SuccessWindowTip, "true") == "true";
        }

        /// <summary>Whether the trade panels follow the contract chosen in the quote windows.</summary>
        public bool IsLinkCode { get; set; }

        /// <summary>Whether a tip pops up in the screen corner after a trade succeeds.</summary>
        public bool SuccessWindowTip { get; set; }
    }
}
