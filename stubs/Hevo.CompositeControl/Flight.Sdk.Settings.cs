// Stand-in for the absent host platform: the host's settings (Flight.Sdk). ConfigureKeys names the
// setting keys; SettingManager is the settings store of the signed-in user, kept in memory;
// PersonConfigManage keeps per-account personal values; SettingHelpers builds setting check boxes
// and combo boxes bound to keys and reads order types and tick counts out of the settings.
//
// SettingManager stores entries the way the host's settings file holds elements: an entry has a
// name, attributes and a value. A key is either a plain name ("Basic-SoundNotify") or a name with
// attribute conditions ("Stop-LossProfitPointSet[@market='上期所'][@kind='rb']"); the per-variety
// overrides (over-price ticks, stop ticks, default lots) are entries of one name told apart by
// their market and kind attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Flight.API;
using Flight.Base;
using Ths.Sdk;

namespace Flight.Sdk
{
    /// <summary>
    /// Setting key names. Keys that the settings pages keep per product carry a "-Future-" or
    /// "-Option-" segment, chosen by the product set with SetBasicSettingssProduct (Future until
    /// then; options use the "-Option-" keys, every other product the "-Future-" keys).
    /// </summary>
    public class ConfigureKeys
    {
        private static ProductClass _product = ProductClass.Future;

        protected ConfigureKeys()
        {
        }

        /// <summary>Chooses which product's keys the per-product key names give from now on.</summary>
        public static void SetBasicSettingssProduct(ProductClass product)
        {
            _product = product;
        }

        /// <summary>The default-order-price key of the given product.</summary>
        public static string GetDefaultOrderPrice(ProductClass product) => ForProduct("Order", nameof(DefaultOrderPrice), product);

        public static string DefaultOrderPrice => Current("Order", nameof(DefaultOrderPrice));
        public static string DefaultCloseOrderPrice => Current("Order", nameof(DefaultCloseOrderPrice));
        public static string PointPositionListNum => Current("Order", nameof(PointPositionListNum));
        public static string BackhandOrderType => Current("Order", nameof(BackhandOrderType));
        public static string RatioPingCang => Current("Order", nameof(RatioPingCang));
        public static string LockOrderType => Current("Order", nameof(LockOrderType));
        public static string AccountClearOrderType => Current("Order", nameof(AccountClearOrderType));
        public static string FirstTypeList => Current("Order", nameof(FirstTypeList));
        public static string OrderConfirm => Current("Order", nameof(OrderConfirm));
        public static string ThreeKeyDoubleClickFastClose => Current("Order", nameof(ThreeKeyDoubleClickFastClose));
        public static string BackHandConfirm => Current("Order", nameof(BackHandConfirm));
        public static string CloseAvailableConfirm => Current("Order", nameof(CloseAvailableConfirm));

        public static string MoneyPercent => Current("DefaultLots", nameof(MoneyPercent));
        public static string LotsMultiple => Current("DefaultLots", nameof(LotsMultiple));
        public static string LotsPercent => Current("DefaultLots", nameof(LotsPercent));
        public static string DefaultLotsGlobalPoint => Current("DefaultLots", nameof(DefaultLotsGlobalPoint));

        public static string BasicPrice => Current("OverPrice", nameof(BasicPrice));
        public static string OverPriceGlobalPoint => Current("OverPrice", nameof(OverPriceGlobalPoint));

        public static string FollowPriceTriggeringConditions => Current("FollowPrice", nameof(FollowPriceTriggeringConditions));
        public static string FollowingPrice => Current("FollowPrice", nameof(FollowingPrice));
        public static string StopFollowPriceStep => Current("FollowPrice", nameof(StopFollowPriceStep));

        public static string CondiDefaultOrderType => Current("Condi", nameof(CondiDefaultOrderType));
        public static string CondiExpire => Current("Condi", nameof(CondiExpire));
        public static string CondiPriceLimit => Current("Condi", nameof(CondiPriceLimit));

        public static string StopAutoWhenOpen => Current("Stop", nameof(StopAutoWhenOpen));
        public static string StopAutoAttachOnCondition => Current("Stop", nameof(StopAutoAttachOnCondition));
        public static string AutoStopDefaultStrategy => Current("Stop", nameof(AutoStopDefaultStrategy));
        public static string StopBasePrice => Current("Stop", nameof(StopBasePrice));
        public static string StopValidCount => Current("Stop", nameof(StopValidCount));
        public static string StopOrderPriceType => Current("Stop", nameof(StopOrderPriceType));
        public static string StopProfitPriceType => Current("Stop", nameof(StopProfitPriceType));
        public static string StopGlobalPoint => Current("Stop", nameof(StopGlobalPoint));

        public static string DoubleCllickOp => "Basic-" + nameof(DoubleCllickOp);
        public static string PositionDissection => "Basic-" + nameof(PositionDissection);
        public static string AutoOpenClose => "Basic-" + nameof(AutoOpenClose);
        public static string PlaceAnOrder => "Basic-" + nameof(PlaceAnOrder);
        public static string SwitchTradeWarn => "Basic-" + nameof(SwitchTradeWarn);
        public static string ClickMaxNum => "Basic-" + nameof(ClickMaxNum);
        public static string SuccessWindowTip => "Basic-" + nameof(SuccessWindowTip);
        public static string LinkCode => "Basic-" + nameof(LinkCode);
        public static string OrderWinPosition => "Basic-" + nameof(OrderWinPosition);
        public static string ShowMotifyStopWin => "Stop-" + nameof(ShowMotifyStopWin);
        public static string ShowCreateStopWin => "Stop-" + nameof(ShowCreateStopWin);
        public static string CondiOrderSigned => "Condi-" + nameof(CondiOrderSigned);

        private static string Current(string group, string name) => ForProduct(group, name, _product);

        private static string ForProduct(string group, string name, ProductClass product)
        {
            return group + (product == ProductClass.Option ? "-Option-" : "-Future-") + name;
        }

        /// <summary>The same per-product key for another product.</summary>
        internal static string ToProduct(string key, ProductClass product)
        {
            return product == ProductClass.Option ? key.Replace("-Future-", "-Option-") : key.Replace("-Option-", "-Future-");
        }
    }

    /// <summary>The settings store of the signed-in user.</summary>
    public sealed class SettingManager
    {
        /// <summary>Entry names of the per-variety overrides.</summary>
        internal const string OverPriceSet = "OverPrice-OverPriceSet";
        internal const string LossProfitPointSet = "Stop-LossProfitPointSet";
        internal const string TypeLots = "DefaultLots-TypeLots";

        private const string MarketAttribute = "market";
        private const string KindAttribute = "kind";

        private static readonly Regex KeyPattern = new Regex(@"^(?<name>[^\[]+)(\[@(?<attr>[^=\]]+)='(?<value>[^']*)'\])*$");

        private readonly object _sync = new object();
        private readonly List<Entry> _entries = new List<Entry>();

        public static SettingManager Instance { get; } = new SettingManager();

        private SettingManager()
        {
        }

        /// <summary>
        /// The stored value of the key, or defaultValue when it has none. The stand-in keeps one
        /// store for the signed-in user, so settings of the user's account and general settings
        /// are read from the same place.
        /// </summary>
        public string GetValue(string key, string defaultValue = "", bool isMyAccountSettin = false)
        {
            lock (_sync)
            {
                var entry = Find(key);
                return entry?.Value ?? defaultValue;
            }
        }

        public void SetValue(string key, string value)
        {
            lock (_sync)
            {
                FindOrAdd(key).Value = value;
            }
        }

        /// <summary>An attribute of the key's entry, or an empty string.</summary>
        public string GetValueByAttributeName(string key, string attributeName)
        {
            lock (_sync)
            {
                var entry = Find(key);
                return entry != null && entry.Attributes.TryGetValue(attributeName, out var value) ? value : string.Empty;
            }
        }

        /// <summary>Sets the given attributes of the key's entry; other attributes stay.</summary>
        public void SetValuePairs(string key, Dictionary<string, string> pairs)
        {
            lock (_sync)
            {
                var entry = FindOrAdd(key);
                foreach (var pair in pairs)
                {
                    entry.Attributes[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>Removes the entries of the key whose attribute has the given value.</summary>
        public void RemoveValueByAttribute(string key, string attributeName, string attributeValue)
        {
            lock (_sync)
            {
                var selector = Parse(key);
                _entries.RemoveAll(e => selector.Matches(e) && e.Attributes.TryGetValue(attributeName, out var v) && v == attributeValue);
            }
        }

        /// <summary>
        /// True when the contract's variety does not close today's positions first, so closing
        /// takes yesterday's positions before today's.
        /// </summary>
        public static bool SetNotFirstCloseToday(Code_F code)
        {
            if (code == null || code.IsBad)
                return true;
            return !SettingHelpers.GetIsFirstToday(code.GetVarietyCode(), code.Exchange);
        }

        /// <summary>Drops the overrides of the group (an override entry name) for one product's varieties.</summary>
        public void ResetModify(ProductClass product, string group)
        {
            lock (_sync)
            {
                _entries.RemoveAll(e => e.Name == group && e.Attributes.TryGetValue(KindAttribute, out var kind) && ProductOf(kind) == product);
            }
        }

        /// <summary>The over-price ticks "buy|sell" of one variety.</summary>
        public void UpdateOverPrice(string market, string kind, string value) => SetOverride(OverPriceSet, market, kind, value);

        /// <summary>Over-price overrides of one market by variety.</summary>
        public Dictionary<string, string> GetOverPriceByMarketName(string market) => GetOverrides(OverPriceSet, market);

        /// <summary>The stop ticks "loss|profit" of one variety.</summary>
        public void UpdateStopLossProfitPoint(string market, string kind, string value) => SetOverride(LossProfitPointSet, market, kind, value);

        /// <summary>Stop tick overrides of one market by variety.</summary>
        public Dictionary<string, string> GetStopLossProfitPoint(string market) => GetOverrides(LossProfitPointSet, market);

        /// <summary>The default lots of one variety (or of an exchange's arbitrage or options).</summary>
        public void UpdateDefaultLots(string kind, string value) => SetOverride(TypeLots, null, kind, value);

        public void ResetLots(ProductClass product) => ResetModify(product, TypeLots);

        /// <summary>All default-lots overrides by variety.</summary>
        public Dictionary<string, string> GetAllLots() => GetOverrides(TypeLots, null);

        /// <summary>The default lots of a variety: its override, or else the shared default lots.</summary>
        public string GetLotsByVariety(string kind)
        {
            lock (_sync)
            {
                var entry = _entries.FirstOrDefault(e => e.Name == TypeLots && e.Attributes.TryGetValue(KindAttribute, out var k) && k == kind);
                if (entry != null)
                    return entry.Value;
            }
            return GetValue(ConfigureKeys.ToProduct(ConfigureKeys.DefaultLotsGlobalPoint, ProductOf(kind)), string.Empty);
        }

        /// <summary>
        /// The product class of a variety key: the variety table's class for a variety code or
        /// type, the named class for exchange-wide keys such as "SHFEArbitrage" or "DCEOPTION",
        /// and futures otherwise.
        /// </summary>
        internal static ProductClass ProductOf(string kind)
        {
            if (string.IsNullOrEmpty(kind))
                return ProductClass.Future;
            if (QuerySupport.VarietyInfos.TryGetValue(kind, out var variety))
                return variety.ProductClass;
            variety = QuerySupport.VarietyInfos.Values.FirstOrDefault(v => v.Type == kind);
            if (variety != null)
                return variety.ProductClass;
            foreach (Exchange_F exchange in Enum.GetValues(typeof(Exchange_F)))
            {
                string name = exchange.ToString();
                if (kind.Length > name.Length && kind.StartsWith(name, StringComparison.Ordinal)
                    && Enum.TryParse(kind.Substring(name.Length), out ProductClass product) && Enum.IsDefined(typeof(ProductClass), product))
                    return product;
            }
            return ProductClass.Future;
        }

        private void SetOverride(string name, string market, string kind, string value)
        {
            lock (_sync)
            {
                var entry = _entries.FirstOrDefault(e => e.Name == name && Attribute(e, MarketAttribute) == market && Attribute(e, KindAttribute) == kind);
                if (entry == null)
                {
                    entry = new Entry(name);
                    if (market != null)
                        entry.Attributes[MarketAttribute] = market;
                    entry.Attributes[KindAttribute] = kind;
                    _entries.Add(entry);
                }
                entry.Value = value;
            }
        }

        private Dictionary<string, string> GetOverrides(string name, string market)
        {
            lock (_sync)
            {
                var result = new Dictionary<string, string>();
                foreach (var entry in _entries.Where(e => e.Name == name && (market == null || Attribute(e, MarketAttribute) == market)))
                {
                    string kind = Attribute(entry, KindAttribute);
                    if (kind != null)
                        result[kind] = entry.Value;
                }
                return result;
            }
        }

        private static string Attribute(Entry entry, string name) => entry.Attributes.TryGetValue(name, out var value) ? value : null;

        private Entry Find(string key)
        {
            var selector = Parse(key);
            return _entries.FirstOrDefault(selector.Matches);
        }

        private Entry FindOrAdd(string key)
        {
            var selector = Parse(key);
            var entry = _entries.FirstOrDefault(selector.Matches);
            if (entry == null)
            {
                entry = new Entry(selector.Name);
                foreach (var condition in selector.Conditions)
                {
                    entry.Attributes[condition.Key] = condition.Value;
                }
                _entries.Add(entry);
            }
            return entry;
        }

        private static Selector Parse(string key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            var match = KeyPattern.Match(key);
            if (!match.Success)
                return new Selector(key, new KeyValuePair<string, string>[0]);
            var attrs = match.Groups["attr"].Captures;
            var values = match.Groups["value"].Captures;
            var conditions = new KeyValuePair<string, string>[attrs.Count];
            for (int i = 0; i < attrs.Count; i++)
            {
                conditions[i] = new KeyValuePair<string, string>(attrs[i].Value, values[i].Value);
            }
            return new Selector(match.Groups["name"].Value, conditions);
        }

        private sealed class Entry
        {
            public Entry(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

            public string Value { get; set; }
        }

        private sealed class Selector
        {
            public Selector(string name, KeyValuePair<string, string>[] conditions)
            {
                Name = name;
                Conditions = conditions;
            }

            public string Name { get; }

            public KeyValuePair<string, string>[] Conditions { get; }

            public bool Matches(Entry entry)
            {
                return entry.Name == Name && Conditions.All(c => entry.Attributes.TryGetValue(c.Key, out var v) && v == c.Value);
            }
        }
    }

    /// <summary>Personal values per account; account "0" holds the user's own values.</summary>
    public sealed class PersonConfigManage
    {
        private const string UserAccount = "0";

        private readonly object _sync = new object();
        private readonly Dictionary<string, Dictionary<string, string>> _values = new Dictionary<string, Dictionary<string, string>>();

        public static PersonConfigManage Instance { get; } = new PersonConfigManage();

        private PersonConfigManage()
        {
        }

        /// <summary>The stored value, or defaultValue (an empty string unless given).</summary>
        public string GetValue(string account, string key, string defaultValue = "")
        {
            lock (_sync)
            {
                return _values.TryGetValue(account ?? UserAccount, out var values) && values.TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public string GetValue(BrokerAccount account, string key, string defaultValue = "") => GetValue(AccountId(account), key, defaultValue);

        public void SetValue(string account, string key, string value)
        {
            lock (_sync)
            {
                account = account ?? UserAccount;
                if (!_values.TryGetValue(account, out var values))
                {
                    values = new Dictionary<string, string>();
                    _values[account] = values;
                }
                values[key] = value;
            }
        }

        public void SetValue(BrokerAccount account, string key, string value) => SetValue(AccountId(account), key, value);

        private static string AccountId(BrokerAccount account) => account?.GetUniqueAccountID() ?? UserAccount;
    }

    /// <summary>Setting controls bound to keys, and reads of order settings.</summary>
    public static class SettingHelpers
    {
        /// <summary>Usage-statistics event id of a changed setting.</summary>
        private const int SettingChangedCbasId = 23;

        /// <summary>The close price types of the strategy settings, by stored index.</summary>
        private static readonly OrderType[] StrategyOrderTypes = { OrderType.Cpt, OrderType.Last, OrderType.Market };

        /// <summary>
        /// A check box showing the key's "true"/"false" value (checked while unset) that stores
        /// every change; settingCacheProperty names a SettingCache property that follows it.
        /// </summary>
        public static CheckBox CreateSettingCheckBox(string content, Thickness margin, string key, string settingCacheProperty = null)
        {
            var checkBox = new CheckBox { Content = content, Margin = margin, HorizontalAlignment = HorizontalAlignment.Left };
            Bind(checkBox, key, true, settingCacheProperty);
            return checkBox;
        }

        /// <summary>Binds an existing check box to the key; content, when given, replaces its content.</summary>
        public static CheckBox CreateSettingCheckBox(CheckBox checkBox, string key, string content, bool defaultChecked, bool isMyAccountSetting, string settingCacheProperty)
        {
            if (content != null)
                checkBox.Content = content;
            Bind(checkBox, key, defaultChecked, settingCacheProperty);
            return checkBox;
        }

        /// <summary>
        /// Fills the combo box (a new one when null) with the items and selects the stored choice,
        /// or defaultIndex while nothing is stored. A choice is stored as the item text when
        /// saveText is true, otherwise as its index. Changes are stored, announced through
        /// NotifyCommands.TradeSettingsChanged and reported under cbasName ("group_name").
        /// </summary>
        public static ComboBox CreateSettingComboBox(ComboBox comboBox, IEnumerable<string> items, string key, string cbasName, int defaultIndex, bool saveText)
        {
            comboBox = comboBox ?? new ComboBox();
            comboBox.Items.Clear();
            foreach (var item in items)
            {
                comboBox.Items.Add(item);
            }

            string stored = SettingManager.Instance.GetValue(key, null);
            int index = -1;
            if (stored != null)
                index = saveText ? comboBox.Items.IndexOf(stored) : (int.TryParse(stored, out int i) && i >= 0 && i < comboBox.Items.Count ? i : -1);
            if (index < 0 && defaultIndex < comboBox.Items.Count)
                index = defaultIndex;
            comboBox.SelectedIndex = index;

            comboBox.SelectionChanged += (sender, e) =>
            {
                if (comboBox.SelectedIndex < 0)
                    return;
                string text = comboBox.SelectedItem.ToString();
                Store(key, saveText ? text : comboBox.SelectedIndex.ToString());
                if (!string.IsNullOrEmpty(cbasName))
                    CbasCenter.SendCbas(SettingChangedCbasId, FKeyInput.Setting, FMouseInput.PopDialogBox, cbasName.Split('_').Concat(new[] { text }).ToArray());
            };
            return comboBox;
        }

        /// <summary>The order type a price-type setting names ("对手价", "最新价" …); 对手价 while unset.</summary>
        public static OrderType GetPriceOrderType(string key)
        {
            return TryParseOrderType(SettingManager.Instance.GetValue(key, null), out var orderType) ? orderType : OrderType.Cpt;
        }

        /// <summary>The close order type of a strategy setting stored as an index of 对手价, 最新价, 市价.</summary>
        public static OrderType GetStrategyOrderType(string value)
        {
            if (int.TryParse(value, out int index) && index >= 0 && index < StrategyOrderTypes.Length)
                return StrategyOrderTypes[index];
            return TryParseOrderType(value, out var orderType) ? orderType : OrderType.Cpt;
        }

        /// <summary>
        /// Whether the variety closes today's positions first: the varieties listed, separated by
        /// commas, in the FirstTypeList setting of the variety's product.
        /// </summary>
        public static bool GetIsFirstToday(string varietyCode, Exchange_F exchange)
        {
            if (string.IsNullOrEmpty(varietyCode))
                return false;
            var product = SettingManager.ProductOf(varietyCode);
            string list = SettingManager.Instance.GetValue(ConfigureKeys.ToProduct(ConfigureKeys.FirstTypeList, product), string.Empty);
            return list.Split(new[] { ',', '|', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(v => string.Equals(v.Trim(), varietyCode, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The over-price settings for an order: the base price type (the BasicPrice setting) and
        /// the ticks added beyond it, from the variety's override ("buy|sell") or else the common
        /// values (OPTION_Call for buys, OPTION_Put for sells). Ticks never set count as 1, as the
        /// over-price page shows them.
        /// </summary>
        public static void GetOverPricePoint(string instrumentId, Exchange_F exchange, OrderSide orderSide, out OrderType priceType, out int tickCount)
        {
            var code = new Code_F(instrumentId);
            var product = code.ProductClass;
            priceType = GetPriceOrderType(ConfigureKeys.ToProduct(ConfigureKeys.BasicPrice, product));

            bool buy = orderSide == OrderSide.Buy;
            string varietyCode = code.GetVarietyCode();
            string kind = QuerySupport.VarietyInfos.TryGetValue(varietyCode, out var variety) && !string.IsNullOrEmpty(variety.Type) ? variety.Type : varietyCode;
            var overrides = SettingManager.Instance.GetOverPriceByMarketName(exchange.GetEnumDescription());
            if (overrides.TryGetValue(kind, out var pair))
            {
                var parts = pair.Split('|');
                if (parts.Length == 2 && int.TryParse(parts[buy ? 0 : 1], out tickCount))
                    return;
            }

            string globalKey = ConfigureKeys.ToProduct(ConfigureKeys.OverPriceGlobalPoint, product);
            string common = SettingManager.Instance.GetValueByAttributeName(globalKey, (buy ? Hevo.Util.GlobalPointSettingType.OPTION_Call : Hevo.Util.GlobalPointSettingType.OPTION_Put).ToString());
            if (!int.TryParse(common, out tickCount))
                tickCount = 1;
        }

        private static void Bind(CheckBox checkBox, string key, bool defaultChecked, string settingCacheProperty)
        {
            checkBox.IsChecked = SettingManager.Instance.GetValue(key, defaultChecked ? "true" : "false") == "true";
            RoutedEventHandler changed = (sender, e) =>
            {
                bool isChecked = checkBox.IsChecked == true;
                if (!string.IsNullOrEmpty(settingCacheProperty))
                {
                    var property = typeof(SettingCache).GetProperty(settingCacheProperty);
                    if (property != null && property.PropertyType == typeof(bool) && property.CanWrite)
                        property.SetValue(SettingCache.Instance, isChecked);
                }
                Store(key, isChecked ? "true" : "false");
            };
            checkBox.Checked += changed;
            checkBox.Unchecked += changed;
        }

        private static void Store(string key, string value)
        {
            if (SettingManager.Instance.GetValue(key, null) == value)
                return;
            SettingManager.Instance.SetValue(key, value);
            NotifyCommands.Instance.InvokeTradeSettingsChanged(key);
        }

        private static bool TryParseOrderType(string text, out OrderType orderType)
        {
            orderType = OrderType.Cpt;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            text = text.Trim();
            if (text == "对价")
                return true;
            foreach (OrderType value in Enum.GetValues(typeof(OrderType)))
            {
                if (value.GetEnumDescription() == text)
                {
                    orderType = value;
                    return true;
                }
            }
            if (Enum.GetNames(typeof(OrderType)).Contains(text))
            {
                orderType = (OrderType)Enum.Parse(typeof(OrderType), text);
                return true;
            }
            return false;
        }
    }
}
