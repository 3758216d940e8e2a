// Stand-in for the absent host platform: keyboard ordering. The key model (Privotec.Interface:
// the bound actions and the entries the setting page edits), the key-text table
// (Hevo.Common.Extension.HotKeyDictionaries) and KeyBoradTradeManager, which keeps the entries in
// memory, saves them to a plain file under the user's application data, and passes each key
// press that names an entry to the keyboard-order panel that registered itself.
// Both host generations use these types under their own names; the module's project maps the
// simple names onto the ones here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Flight.Quote;
using Hevo.Common.Extension;
using Newtonsoft.Json;
using Privotec.Interface;

namespace Privotec.Interface
{
    /// <summary>
    /// Kinds of keyboard-order entries and the actions of the "other" keys. Names the two host
    /// generations give to the same kind are aliases; a description is the text the module shows
    /// for the kind.
    /// </summary>
    public enum KeyBoardOrder
    {
        [Description("限价买入")] PurchaseLimit = 0,
        [Description("限价买入")] PurchaseLimits = PurchaseLimit,
        [Description("限价卖出")] SellLimit = 1,
        [Description("增减手数")] HandPlus = 2,
        [Description("增减手数")] Plus = HandPlus,
        [Description("指定手数")] SpecifiedQuantity = 3,
        [Description("指定手数")] Specified = SpecifiedQuantity,
        [Description("增减倍数")] PlusOrReduceMultiple = 4,
        [Description("增减倍数")] 加减倍数 = PlusOrReduceMultiple,
        方向买卖 = 5,

        // The ten "other" keys: the setting page lists them under the later names, the order code
        // switches on the earlier ones.
        [Description("一键平仓")] 一键平仓 = 6,
        [Description("一键平仓")] OtherMaket = 一键平仓,
        [Description("一键反手")] 一键反手 = 7,
        [Description("一键反手")] OtherPriceAndVolume = 一键反手,
        [Description("一键平仓与撤单")] 一键平仓并撤单 = 8,
        [Description("一键平仓与撤单")] OtherReduceMarket = 一键平仓并撤单,
        [Description("一键锁仓")] 一键锁仓 = 9,
        [Description("一键锁仓")] OtherPrice = 一键锁仓,
        [Description("平净持仓")] 平净持仓 = 10,
        [Description("平净持仓")] OtherReducePrice = 平净持仓,
        [Description("全部撤单")] 全部撤单 = 11,
        [Description("全部撤单")] OtherCancelAll = 全部撤单,
        [Description("撤买入")] 撤买入 = 12,
        [Description("撤买入")] OtherCancelBuy = 撤买入,
        [Description("撤卖出")] 撤卖出 = 13,
        [Description("撤卖出")] OtherCancelSell = 撤卖出,
        [Description("撤最近一笔")] 撤最近一笔 = 14,
        [Description("撤最近一笔")] CancelPreAction = 撤最近一笔,
        [Description("撤最早一笔")] 撤最早一笔 = 15,
        [Description("撤最早一笔")] OtherVolume = 撤最早一笔,
    }

    /// <summary>Which price a limit key orders at.</summary>
    public enum KeyBoardOrderType
    {
        对手价,
        最新价,
        挂单价,
        市价,
        超价,
    }

    /// <summary>Whether a limit key opens, closes, or lets the counter decide.</summary>
    public enum OpenOrClose
    {
        自动开平,
        开仓,
        Open = 开仓,
        平仓,
    }

    public enum HandPlusOrReduceType
    {
        HandPlus,
        HandReduce,
    }

    /// <summary>One key binding; Key is the key text from HotKeyDictionaries, empty when unbound.</summary>
    public abstract class KeyboardConfig
    {
        public string Key { get; set; } = string.Empty;
    }

    /// <summary>A key that buys at a limit price.</summary>
    public class Purchaselimit : KeyboardConfig
    {
        public OpenOrClose OpenOrCloseEnum { get; set; }

        public KeyBoardOrderType OrderTypeEnum { get; set; }
    }

    /// <summary>A key that sells at a limit price.</summary>
    public class SellLimit : KeyboardConfig
    {
        public OpenOrClose OpenOrCloseEnum { get; set; }

        public KeyBoardOrderType OrderTypeEnum { get; set; }
    }

    /// <summary>A key that adds Hands lots to, or takes them from, the order quantity.</summary>
    public class HandPlusOrReduce : KeyboardConfig
    {
        public HandPlusOrReduceType HandPlusOrReduceEnum { get; set; }

        public int Hands { get; set; }
    }

    /// <summary>A key that sets the order quantity to Hands lots.</summary>
    public class SpecifiedQuantity : KeyboardConfig
    {
        public int Hands { get; set; }
    }

    /// <summary>A key that multiplies the order quantity by Multiple.</summary>
    public class PlusOrReduceMultiple : KeyboardConfig
    {
        public double Multiple { get; set; }
    }

    /// <summary>A key bound to one of the "other" actions (close all, cancel all ...).</summary>
    public class OtherTradeBoardKey : KeyboardConfig
    {
        public KeyBoardOrder KeyBoardOrderEnum { get; set; }
    }
}

namespace Flight.Quote
{
    /// <summary>A keyboard-order panel: runs the entry whose key was pressed.</summary>
    public interface IKeyBoardOrder
    {
        void ExecuteKeyBoardOrder(KeyboardConfig config, KeyEventArgs e);
    }
}

namespace Hevo.Common.Extension
{
    public static class HotKeyDictionaries
    {
        /// <summary>
        /// The keys a keyboard-order entry can be bound to, with the text the entry stores. Keys
        /// that edit text or move focus (Back, Tab, Enter, Escape) and modifiers are not in it.
        /// </summary>
        public static Dictionary<Key, string> KeyBoardTradeDic { get; } = CreateKeyBoardTradeDic();

        private static Dictionary<Key, string> CreateKeyBoardTradeDic()
        {
            var dic = new Dictionary<Key, string>();
            for (Key k = Key.A; k <= Key.Z; k++)
            {
                dic.Add(k, k.ToString());
            }
            for (int i = 0; i <= 9; i++)
            {
                dic.Add(Key.D0 + i, i.ToString());
                dic.Add(Key.NumPad0 + i, "Num" + i);
            }
            for (int i = 1; i <= 12; i++)
            {
                dic.Add(Key.F1 + i - 1, "F" + i);
            }
            dic.Add(Key.Multiply, "Num*");
            dic.Add(Key.Add, "Num+");
            dic.Add(Key.Subtract, "Num-");
            dic.Add(Key.Divide, "Num/");
            dic.Add(Key.Decimal, "Num.");
            dic.Add(Key.Space, "Space");
            dic.Add(Key.Up, "Up");
            dic.Add(Key.Down, "Down");
            dic.Add(Key.Left, "Left");
            dic.Add(Key.Right, "Right");
            dic.Add(Key.Insert, "Insert");
            dic.Add(Key.Delete, "Delete");
            dic.Add(Key.Home, "Home");
            dic.Add(Key.End, "End");
            dic.Add(Key.PageUp, "PageUp");
            dic.Add(Key.PageDown, "PageDown");
            dic.Add(Key.OemTilde, "`");
            dic.Add(Key.OemMinus, "-");
            dic.Add(Key.OemPlus, "=");
            dic.Add(Key.OemOpenBrackets, "[");
            dic.Add(Key.OemCloseBrackets, "]");
            dic.Add(Key.OemPipe, "\\");
            dic.Add(Key.OemSemicolon, ";");
            dic.Add(Key.OemQuotes, "'");
            dic.Add(Key.OemComma, ",");
            dic.Add(Key.OemPeriod, ".");
            dic.Add(Key.OemQuestion, "/");
            return dic;
        }
    }
}

namespace Privotec.Sdk
{
    public static class KeyBoradTradeManager
    {
        /// <summary>
        /// The saved keyboard-order configuration. It is read from the settings file on first use;
        /// the setting page adds, edits and removes entries in these lists and then calls
        /// SaveKeyBoardOrderKeysConfig.
        /// </summary>
        public static class KeyBoardOrderKeys
        {
            static KeyBoardOrderKeys()
            {
                Load();
            }

            public static List<Purchaselimit> Purchaselimits { get; } = new List<Purchaselimit>();
            public static List<SellLimit> SellLimits { get; } = new List<SellLimit>();
            public static List<HandPlusOrReduce> HandPlusOrReduces { get; } = new List<HandPlusOrReduce>();
            public static List<SpecifiedQuantity> SpecifiedQuantitys { get; } = new List<SpecifiedQuantity>();
            public static List<PlusOrReduceMultiple> PlusOrReduceMultiples { get; } = new List<PlusOrReduceMultiple>();
            public static List<OtherTradeBoardKey> OtherTradeBoardKeys { get; } = new List<OtherTradeBoardKey>();

            /// <summary>Cancel resting orders of the same side before a limit order.</summary>
            public static bool IsAutoCancel { get; set; }

            /// <summary>Keep the last price in the middle of the price ladder.</summary>
            public static bool IsSetNewPriceCenter { get; set; }

            public static bool IsShowKeyboardTips { get; set; }

            /// <summary>All entries, in the order a key is looked up.</summary>
            internal static IEnumerable<KeyboardConfig> All =>
                Purchaselimits.Cast<KeyboardConfig>().Concat(SellLimits).Concat(HandPlusOrReduces)
                    .Concat(SpecifiedQuantitys).Concat(PlusOrReduceMultiples).Concat(OtherTradeBoardKeys);

            internal static void Clear()
            {
                Purchaselimits.Clear();
                SellLimits.Clear();
                HandPlusOrReduces.Clear();
                SpecifiedQuantitys.Clear();
                PlusOrReduceMultiples.Clear();
                OtherTradeBoardKeys.Clear();
                IsAutoCancel = false;
                IsSetNewPriceCenter = false;
                IsShowKeyboardTips = false;
            }

            private static void Load()
            {
                var saved = Hevo.Util.JsonFile.Read<SavedKeys>(ConfigFile);
                if (saved == null)
                {
                    return;
                }
                Purchaselimits.AddRange(saved.Purchaselimits ?? new List<Purchaselimit>());
                SellLimits.AddRange(saved.SellLimits ?? new List<SellLimit>());
                HandPlusOrReduces.AddRange(saved.HandPlusOrReduces ?? new List<HandPlusOrReduce>());
                SpecifiedQuantitys.AddRange(saved.SpecifiedQuantitys ?? new List<SpecifiedQuantity>());
                PlusOrReduceMultiples.AddRange(saved.PlusOrReduceMultiples ?? new List<PlusOrReduceMultiple>());
                OtherTradeBoardKeys.AddRange(saved.OtherTradeBoardKeys ?? new List<OtherTradeBoardKey>());
                IsAutoCancel = saved.IsAutoCancel;
                IsSetNewPriceCenter = saved.IsSetNewPriceCenter;
                IsShowKeyboardTips = saved.IsShowKeyboardTips;
            }

            internal static void Save()
            {
                Hevo.Util.JsonFile.Write(ConfigFile, new SavedKeys
                {
                    Purchaselimits = Purchaselimits,
                    SellLimits = SellLimits,
                    HandPlusOrReduces = HandPlusOrReduces,
                    SpecifiedQuantitys = SpecifiedQuantitys,
                    PlusOrReduceMultiples = PlusOrReduceMultiples,
                    OtherTradeBoardKeys = OtherTradeBoardKeys,
                    IsAutoCancel = IsAutoCancel,
                    IsSetNewPriceCenter = IsSetNewPriceCenter,
                    IsShowKeyboardTips = IsShowKeyboardTips,
                });
            }

            private sealed class SavedKeys
            {
                public List<Purchaselimit> Purchaselimits { get; set; }
                public List<SellLimit> SellLimits { get; set; }
                public List<HandPlusOrReduce> HandPlusOrReduces { get; set; }
                public List<SpecifiedQuantity> SpecifiedQuantitys { get; set; }
                public List<PlusOrReduceMultiple> PlusOrReduceMultiples { get; set; }
                public List<OtherTradeBoardKey> OtherTradeBoardKeys { get; set; }
                public bool IsAutoCancel { get; set; }
                public bool IsSetNewPriceCenter { get; set; }
                public bool IsShowKeyboardTips { get; set; }
            }
        }

        private static readonly string ConfigFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Flight", "KeyBoardOrderKeys.json");

        private static bool _keyHandlerRegistered;

        /// <summary>
        /// The keyboard-order switch. It starts on: closing the keyboard-order window switches it
        /// back on for the next time.
        /// </summary>
        public static bool IsOpenKeyBoradOrder { get; set; } = true;

        /// <summary>The order quantity carried from the keyboard-order window to the embedded panel.</summary>
        public static int Volumn { get; set; } = 1;

        /// <summary>The panel that receives the bound key presses, or null.</summary>
        public static IKeyBoardOrder KeyBoardOrderUserControl { get; private set; }

        public static void SetKeyBoardOrderUserControl(IKeyBoardOrder keyBoardOrder)
        {
            KeyBoardOrderUserControl = keyBoardOrder;
            if (!_keyHandlerRegistered)
            {
                EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown));
                _keyHandlerRegistered = true;
            }
        }

        public static void RemoveKeyBoardOrderUserControl()
        {
            KeyBoardOrderUserControl = null;
        }

        public static void SaveKeyBoardOrderKeysConfig()
        {
            KeyBoardOrderKeys.Save();
        }

        /// <summary>Empties every list, clears the switches and saves the empty configuration.</summary>
        public static void ResetConfig()
        {
            KeyBoardOrderKeys.Clear();
            KeyBoardOrderKeys.Save();
        }

        /// <summary>The first entry bound to the key text, or null.</summary>
        internal static KeyboardConfig FindConfig(string keyText)
        {
            return KeyBoardOrderKeys.All.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c.Key) && c.Key == keyText);
        }

        /// <summary>
        /// Every key pressed in any window of the application: while keyboard ordering is on and a
        /// panel is registered, a plain key (no Ctrl, Alt or Windows key) bound to an entry goes to
        /// the panel, which decides whether to act and whether the key is handled.
        /// </summary>
        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            IKeyBoardOrder target = KeyBoardOrderUserControl;
            if (target == null || !IsOpenKeyBoradOrder || e.Handled)
            {
                return;
            }
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Windows)) != 0)
            {
                return;
            }
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (!HotKeyDictionaries.KeyBoardTradeDic.TryGetValue(key, out string keyText))
            {
                return;
            }
            KeyboardConfig config = FindConfig(keyText);
            if (config != null)
            {
                target.ExecuteKeyBoardOrder(config, e);
            }
        }
    }
}
