// Stand-in for the absent host platform: the host's usage statistics ("Cbas", Flight.Sdk). The
// module reports clicks and setting changes with CbasCenter.SendCbas: an event id, how the input
// was made (key side and mouse side) and a few words of content. The real client uploads these;
// the stand-in records them in memory (Records, CbasSent) and sends nothing anywhere.
using System;
using System.Collections.Generic;

namespace Flight.Sdk
{
    /// <summary>The keyboard side of a reported input, by the names the module reports.</summary>
    public enum FKeyInput
    {
        Null, Key_None, NoneKey,
        Mouse, MOUSE, K_鼠标, leftButton, LeftClick, MouseLeftBtnClick, FE_CLICK, Button, TextBlockButton,
        KeyInputPageMouse, MoveLeave, AddAccount,
        Keyboard, LeftKeyboard, KeyClick, KeyDown, Key_Space, FKey_Question, InputCustom,
        ControlKey, Shortcut, TAB, KeyboardControlCombinationHotKey, HOT_OPEN_ORDER_RESTING, KeyBoardTrade, M_OPEN_ORDER_RST_PL,
        Select, MenuPanelClick, MultiLoginMenu, PageOpen, Setting, Current, Total, StartupWay,
        CondOrder, StopOrderOp, Resting,
    }

    /// <summary>The mouse side of a reported input, by the names the module reports.</summary>
    public enum FMouseInput
    {
        None, Null, NULL, NONE, InputNil, UNKNOWN, MOUSE_BTN_INVALID, Default, FMouseInput_Default, Normal, noScroll,
        Left, left, MouseLeft, LeftButtonDown, Mouse_LeftButton, Mouse_LeftButtonDown, LeftMouseClick,
        MouseLeftBtnShortClick, NormalClick, EM_MOUSE_CLICK, M_鼠标左键, Clearance_Click,
        MouseRight, Menu, PopDialogBox,
    }

    /// <summary>The input device of a reported input (the older spelling of FKeyInput).</summary>
    public enum FInputDevice
    {
        FInputNull,
        MOUSE_BUTTON,
    }

    /// <summary>The user action of a reported input (the older spelling of FMouseInput).</summary>
    public enum FUserInput
    {
        FUserInputNull,
        DOUBLE_CLK,
    }

    /// <summary>One reported usage event.</summary>
    public sealed class CbasRecord
    {
        public CbasRecord(int eventId, string keyInput, string mouseInput, string tradeType, string[] content)
        {
            EventId = eventId;
            KeyInput = keyInput;
            MouseInput = mouseInput;
            TradeType = tradeType;
            Content = content ?? new string[0];
            Time = DateTime.Now;
        }

        public int EventId { get; }

        public string KeyInput { get; }

        public string MouseInput { get; }

        /// <summary>CbasCenter.CbasTradeType when the event was reported.</summary>
        public string TradeType { get; }

        public string[] Content { get; }

        public DateTime Time { get; }

        public override string ToString() => $"{EventId} {KeyInput}/{MouseInput} [{TradeType}] {string.Join("|", Content)}";
    }

    public static class CbasCenter
    {
        /// <summary>How many recent events Records keeps.</summary>
        public const int MaxRecords = 1000;

        private static readonly object Sync = new object();
        private static readonly Queue<CbasRecord> Recent = new Queue<CbasRecord>();

        /// <summary>The kind of trading account in use, added to every report.</summary>
        public static string CbasTradeType { get; set; } = string.Empty;

        /// <summary>Raised for every reported event.</summary>
        public static event Action<CbasRecord> CbasSent;

        /// <summary>The most recent reported events, oldest first.</summary>
        public static IReadOnlyList<CbasRecord> Records
        {
            get
            {
                lock (Sync)
                {
                    return Recent.ToArray();
                }
            }
        }

        public static void SendCbas(int eventId, FKeyInput keyInput, FMouseInput mouseInput, params string[] content)
        {
            Record(new CbasRecord(eventId, keyInput.ToString(), mouseInput.ToString(), CbasTradeType, content));
        }

        public static void SendCbas(int eventId, FInputDevice inputDevice, FUserInput userInput, params string[] content)
        {
            Record(new CbasRecord(eventId, inputDevice.ToString(), userInput.ToString(), CbasTradeType, content));
        }

        private static void Record(CbasRecord record)
        {
            lock (Sync)
            {
                Recent.Enqueue(record);
                while (Recent.Count > MaxRecords)
                {
                    Recent.Dequeue();
                }
            }
            CbasSent?.Invoke(record);
        }
    }
}

namespace Flight.Sdk.Base
{
    /// <summary>Usage-statistics event ids of the quote board.</summary>
    public enum CbasEvent
    {
        ChangeQuoteToFiveGridForHomePage,
        ChangeQuoteToNormalGridForHomePage,
    }
}
