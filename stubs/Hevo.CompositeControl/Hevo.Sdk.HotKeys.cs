// Stand-in for the absent host platform: the host's global hot-key tables, one per host
// generation (Hevo.Sdk and Privotec.Sdk, each with its own HotkeyEnum). Each entry binds a
// HotkeyEnum to a key text such as "Ctrl+K"; Find maps a key press to the enabled entry that
// names it (for the windows of the earlier generation), and SendAction passes a hot-key action
// on to whoever listens for it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Hevo.Interface;

namespace Hevo.Sdk
{
    public class HotKeyGlobalValue
    {
        public HotkeyEnum GlobalHotkeyEnum { get; set; }
        public string GlobalHotKeyValue { get; set; } = "无";
        public bool GlobalEnable { get; set; } = true;
    }

    public static class HotKeyManager
    {
        public static List<HotKeyGlobalValue> HotKeyGlobalValueList { get; } = new List<HotKeyGlobalValue>();

        /// <summary>Raised for each hot-key action the module sends to the host.</summary>
        public static event Action<HotkeyEnum> ActionSent;

        public static void SendAction(HotkeyEnum hotkey) => ActionSent?.Invoke(hotkey);

        /// <summary>The text of a key press, modifiers first, as the table writes it.</summary>
        public static string KeyText(ModifierKeys modifiers, Key key)
        {
            var parts = new List<string>();
            if (modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
            if (modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
            if (modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
            parts.Add(key.ToString());
            return string.Join("+", parts);
        }

        public static HotkeyEnum Find(KeyEventArgs e)
        {
            string text = KeyText(Keyboard.Modifiers, e.Key == Key.System ? e.SystemKey : e.Key);
            return HotKeyGlobalValueList.FirstOrDefault(h => h.GlobalEnable && h.GlobalHotKeyValue == text)?.GlobalHotkeyEnum ?? HotkeyEnum.None;
        }
    }
}

namespace Privotec.Sdk
{
    public class HotKeyGlobalValue
    {
        public Privotec.Interface.HotkeyEnum GlobalHotkeyEnum { get; set; }
        public string GlobalHotKeyValue { get; set; } = "无";
        public bool GlobalEnable { get; set; } = true;
    }

    public static class HotKeyManager
    {
        public static List<HotKeyGlobalValue> HotKeyGlobalValueList { get; } = new List<HotKeyGlobalValue>();

        /// <summary>Raised for each hot-key action the module sends to the host.</summary>
        public static event Action<Privotec.Interface.HotkeyEnum> ActionSent;

        public static void SendAction(Privotec.Interface.HotkeyEnum hotkey) => ActionSent?.Invoke(hotkey);
    }
}

namespace Privotec.Interface
{
    /// <summary>Global hot-key actions of the later host generation; None is a key press bound to no action.</summary>
    public enum HotkeyEnum
    {
        None,
        BankTransfer, CloseQuote, ConditionOrder, DrawLineOrder, EmbedIntoQuote, OpenQimingWindow, OpenSetting,
        OpenTrade, QuoteBoardLayout, RefreshData, ShowTradingLayout, StopLossOrder, TurnOnOrOffMouseOrderWindow,
    }
}
