// Stand-in for the absent host platform: the mouse-order (price ladder) settings. The ladder
// options the setting page edits (MouseOrderConfig, saved to a plain file under the user's
// application data), the column and key-data lists the page writes to its ini file through
// MouseOrderTradeManager.WritePrivateProfileString and the ladder reads back, the change event
// the ladder and the dash board listen to, and the enums of the ladder, its buttons and its
// order instructions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Flight.TradeCore.Business;
using Newtonsoft.Json;

namespace Flight.Sdk
{
    /// <summary>What part of the mouse-order settings changed.</summary>
    public enum MouseOrderConfigType
    {
        None,
        /// <summary>The step between adjacent ladder prices.</summary>
        UpOrDownPoints,
        /// <summary>The ladder's columns or their order.</summary>
        ColumnType,
        /// <summary>The order quantity choices.</summary>
        TradeNumber,
        /// <summary>The key quote data shown beside the ladder.</summary>
        FuturePositionKeyIndex,
    }

    /// <summary>
    /// Open/close choice of a ladder order. None (the automatic choice, the default) is the same
    /// as OpenPosition, which splits the order into open and close; OpenOrClose, the choice a
    /// group falls back to, is the same as OpenLongPosition, a plain open.
    /// </summary>
    public enum MouseOrderDirectionType
    {
        None = 0,
        OpenPosition = None,
        OpenOrClose = 1,
        OpenLongPosition = OpenOrClose,
        ClosePosition = 2,
    }

    /// <summary>The ladder options of the mouse-order setting page.</summary>
    public class MouseOrderConfig
    {
        private int _mouseOrderSkip = 1;

        /// <summary>Ticks between adjacent prices of the ladder; changing it raises UpOrDownPoints.</summary>
        public int MouseOrderSkip
        {
            get => _mouseOrderSkip;
            set
            {
                if (_mouseOrderSkip == value)
                {
                    return;
                }
                _mouseOrderSkip = value;
                Changed?.Invoke(MouseOrderConfigType.UpOrDownPoints);
            }
        }

        /// <summary>Show a tip for each mouse order.</summary>
        public bool MouseOrderIsShowTips { get; set; } = true;

        /// <summary>Show quantities in the buy and sell columns.</summary>
        public bool MouseOrderIsShowNumber { get; set; }

        internal event Action<MouseOrderConfigType> Changed;
    }

    public static class MouseOrderTradeManager
    {
        private const string ColumnSection = "MouseOrderSettingItems";
        private const string KeyDataSection = "KeyValueSettingItems";
        private const string ItemsKey = "PositionItemsID";

        private static readonly string ConfigFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Flight", "MouseOrderConfig.json");

        /// <summary>The ini file the setting page last wrote its column and key-data lists to.</summary>
        private static string _itemsSettingFile;

        static MouseOrderTradeManager()
        {
            MouseOrderConfig = new MouseOrderConfig();
            Load();
            MouseOrderConfig.Changed += ExecMouseOrderConfigChangeEvent;
        }

        public static MouseOrderConfig MouseOrderConfig { get; }

        /// <summary>Raised with the part that changed and the current settings.</summary>
        public static event Action<MouseOrderConfigType, MouseOrderConfig> MouseOrderConfigChange;

        public static void ExecMouseOrderConfigChangeEvent(MouseOrderConfigType mouseOrderConfigType)
        {
            MouseOrderConfigChange?.Invoke(mouseOrderConfigType, MouseOrderConfig);
        }

        /// <summary>Saves MouseOrderConfig to the settings file.</summary>
        public static void SaveChartConfigFile()
        {
            Save();
        }

        /// <summary>
        /// The ladder's columns in display order, as the setting page last saved them (ids 0 to 6
        /// of MouseOrderColumnType); with nothing saved, the page's default of its first four
        /// columns.
        /// </summary>
        public static List<MouseOrderColumnType> GetMouseOrderSettingItems()
        {
            var columns = new List<MouseOrderColumnType>();
            foreach (string item in (ReadItems(ColumnSection) ?? string.Empty).Split(','))
            {
                if (int.TryParse(item, out int id) && Enum.IsDefined(typeof(MouseOrderColumnType), id)
                    && !columns.Contains((MouseOrderColumnType)id))
                {
                    columns.Add((MouseOrderColumnType)id);
                }
            }
            if (columns.Count == 0)
            {
                columns.AddRange(new[] { MouseOrderColumnType.Hang, MouseOrderColumnType.Buy, MouseOrderColumnType.Sell, MouseOrderColumnType.Price });
            }
            return columns;
        }

        /// <summary>The comma list of quote field ids the setting page saved as key data, or empty.</summary>
        public static string GetKeyDataString()
        {
            return ReadItems(KeyDataSection) ?? string.Empty;
        }

        /// <summary>
        /// Writes key=value into [section] of an ini file, creating the file, the section or the
        /// key as needed; returns 0 when the file cannot be written. When the setting page writes
        /// the ladder's column list or key-data list, the manager remembers the file and raises
        /// ColumnType or FuturePositionKeyIndex.
        /// </summary>
        public static long WritePrivateProfileString(string section, string key, string value, string filePath)
        {
            try
            {
                WriteIniValue(section, key, value, filePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                Trace.WriteLine($"MouseOrderTradeManager: {filePath} not written: {ex.Message}");
                return 0;
            }
            if (key == ItemsKey && (section == ColumnSection || section == KeyDataSection))
            {
                if (_itemsSettingFile != filePath)
                {
                    _itemsSettingFile = filePath;
                    Save();
                }
                ExecMouseOrderConfigChangeEvent(section == ColumnSection ? MouseOrderConfigType.ColumnType : MouseOrderConfigType.FuturePositionKeyIndex);
            }
            return 1;
        }

        private static string ReadItems(string section)
        {
            if (string.IsNullOrEmpty(_itemsSettingFile) || !File.Exists(_itemsSettingFile))
            {
                return null;
            }
            try
            {
                return ReadIniValue(section, ItemsKey, _itemsSettingFile);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Trace.WriteLine($"MouseOrderTradeManager: {_itemsSettingFile} not read: {ex.Message}");
                return null;
            }
        }

        private static string ReadIniValue(string section, string key, string filePath)
        {
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(filePath, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (inSection && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return null;
        }

        private static void WriteIniValue(string section, string key, string value, string filePath)
        {
            var lines = File.Exists(filePath) ? File.ReadAllLines(filePath, Encoding.UTF8).ToList() : new List<string>();
            int sectionLine = -1;
            int insertAt = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (sectionLine >= 0)
                    {
                        break;
                    }
                    if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    {
                        sectionLine = i;
                        insertAt = i + 1;
                    }
                    continue;
                }
                if (sectionLine < 0)
                {
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(filePath, lines, new UTF8Encoding(false));
                    return;
                }
                if (line.Length > 0)
                {
                    insertAt = i + 1;
                }
            }
            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, key + "=" + value);
            File.WriteAllLines(filePath, lines, new UTF8Encoding(false));
        }

        private static void Load()
        {
            var saved = Hevo.Util.JsonFile.Read<SavedConfig>(ConfigFile);
            if (saved == null)
            {
                return;
            }
            MouseOrderConfig.MouseOrderSkip = saved.MouseOrderSkip;
            MouseOrderConfig.MouseOrderIsShowTips = saved.MouseOrderIsShowTips;
            MouseOrderConfig.MouseOrderIsShowNumber = saved.MouseOrderIsShowNumber;
            _itemsSettingFile = saved.ItemsSettingFile;
        }

        private static void Save()
        {
            Hevo.Util.JsonFile.Write(ConfigFile, new SavedConfig
            {
                MouseOrderSkip = MouseOrderConfig.MouseOrderSkip,
                MouseOrderIsShowTips = MouseOrderConfig.MouseOrderIsShowTips,
                MouseOrderIsShowNumber = MouseOrderConfig.MouseOrderIsShowNumber,
                ItemsSettingFile = _itemsSettingFile,
            });
        }

        private sealed class SavedConfig
        {
            public int MouseOrderSkip { get; set; } = 1;
            public bool MouseOrderIsShowTips { get; set; } = true;
            public bool MouseOrderIsShowNumber { get; set; }
            public string ItemsSettingFile { get; set; }
        }
    }
}

namespace Flight.Quote
{
    /// <summary>Time condition of a ladder order. FAK and IOC are the same instruction.</summary>
    public enum MouseOrderInstruction
    {
        None = 0,
        FOK = 1,
        FAK = 2,
        IOC = FAK,
    }

    public enum MouseOrderHedgeFlag
    {
        None = 0,
        Speculation = 1,
        Hedge = 2,
    }
}

namespace Flight.TradeCore.Business
{
    /// <summary>The ladder's columns; the values are the ids the setting page saves.</summary>
    public enum MouseOrderColumnType
    {
        Hang = 0,
        Buy = 1,
        Sell = 2,
        Price = 3,
        Volumn = 4,
        VolumnPrice = 5,
        LastDeal = 6,
    }
}

namespace Flight.TradeCenter.DataCenter
{
    /// <summary>
    /// The actions of the price ladder and its buttons. The ladder raises one name and the order
    /// code switches on another for the same action; such names are aliases.
    /// </summary>
    public enum MouseOrderType
    {
        [Description("买入")] Buy,
        [Description("卖出")] Sell,
        [Description("撤单")] Cancel,
        [Description("撤单")] Cancle = Cancel,
        [Description("改价")] Revise,
        [Description("改价")] Alter = Revise,
        [Description("全撤")] BatchCancel,
        [Description("全撤")] CancelAll = BatchCancel,
        [Description("全撤")] CancelAllOrders = BatchCancel,
        [Description("平买仓")] BatchSellAllBuyPosition,
        [Description("平买仓")] CloseLong = BatchSellAllBuyPosition,
        [Description("平卖仓")] BatchBuyAllSellPosition,
        [Description("平卖仓")] CloseShort = BatchBuyAllSellPosition,
        [Description("全平")] CloseAllPosition,
        [Description("全平")] CloseAll = CloseAllPosition,
        [Description("平净持仓")] ClosePosition,
        [Description("反手")] Backhand,
        [Description("反手")] Reverse = Backhand,
        [Description("锁仓")] LockPosition,
    }
}

namespace Privotec.Sdk
{
    /// <summary>
    /// Row sizes of the price ladder, smallest first. SingleRow and Max are the smallest and the
    /// largest size; DEF is the default size.
    /// </summary>
    public enum MouseOrderGridType
    {
        Small,
        Mid,
        Big,
        SuperBig,
        SingleRow = Small,
        Max = SuperBig,
        DEF = Big,
    }

    public enum MouseOrderGridPlusOrReduce
    {
        Plus,
        Reduce,
    }
}
