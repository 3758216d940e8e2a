// Stand-in for the absent host platform: the quote side of the host core (Hevo.Core). Securities
// and markets of the quote server, the quote fields and their values, the trade-history reply,
// the data-center calls the module makes (DataCenterExtension, acting on
// Hevo.Core.Protocols.QuoteDataCenter), the price precision of a contract, the raw Snappy
// decompressor and a few small helpers. Market kinds are whatever the host registers; the
// precision comes from the variety table (QuerySupport.VarietyInfos).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Flight.Base;
using Hevo.Core.Protocols;
using Ths.Sdk;

namespace Hevo.Core
{
    public enum MarketKind
    {
        Unknown,
        HomeFutures,
        HomeOption,
        Arbitrage,
    }

    /// <summary>
    /// A market of the quote server, by its code. What kind of market a code is comes from
    /// Register; an unregistered code is of kind Unknown.
    /// </summary>
    public sealed class Market : IEquatable<Market>
    {
        private static readonly ConcurrentDictionary<string, MarketKind> Kinds = new ConcurrentDictionary<string, MarketKind>();

        public Market(string code)
        {
            Code = code?.Trim() ?? string.Empty;
        }

        public string Code { get; }

        public MarketKind Kind => Kinds.TryGetValue(Code, out var kind) ? kind : MarketKind.Unknown;

        /// <summary>Records what kind of market a code is, as the host's reference data says.</summary>
        public static void Register(string code, MarketKind kind)
        {
            if (!string.IsNullOrWhiteSpace(code))
            {
                Kinds[code.Trim()] = kind;
            }
        }

        public static Market Parse(string code) => new Market(code);

        public bool IsHomeFutures() => Kind == MarketKind.HomeFutures;

        public bool IsProOrderOption() => Kind == MarketKind.HomeOption;

        public bool IsArbitrageMarket() => Kind == MarketKind.Arbitrage;

        public bool Equals(Market other) => other is object && other.Code == Code;

        public override bool Equals(object obj) => Equals(obj as Market);

        public override int GetHashCode() => Code.GetHashCode();

        public override string ToString() => Code;
    }

    /// <summary>A contract on the quote server: its market and code. Equal when both are equal.</summary>
    public class Security : IEquatable<Security>
    {
        public static readonly Security BadSecurity = new Security(string.Empty, string.Empty);

        public Security(string market, string code)
        {
            Market = new Market(market);
            Code = code?.Trim() ?? string.Empty;
        }

        public Market Market { get; }

        public string Code { get; }

        public bool IsBad => string.IsNullOrEmpty(Code);

        public static bool IsNullOrBad(Security security) => security is null || security.IsBad;

        /// <summary>
        /// True when futures orders cannot be placed on this security: it is bad, or its market is
        /// not a futures, option or spread market. futSecurity is the security to order, never null.
        /// </summary>
        public bool IsForbidFutOrder(out Security futSecurity)
        {
            futSecurity = IsBad ? BadSecurity : this;
            return IsBad || Market.Kind == MarketKind.Unknown;
        }

        public bool Equals(Security other) => other is object && other.Code == Code && other.Market.Equals(Market);

        public override bool Equals(object obj) => Equals(obj as Security);

        public override int GetHashCode() => (Market.Code + "|" + Code).GetHashCode();

        public static bool operator ==(Security a, Security b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));

        public static bool operator !=(Security a, Security b) => !(a == b);

        public override string ToString() => Code;
    }

    public class QuoteField : Field
    {
        public QuoteField(uint fieldId, string name, FieldDataType dataType) : base(fieldId, name, dataType)
        {
        }
    }

    /// <summary>
    /// The quote fields the module asks for. The ids are this stand-in's own numbering; the names
    /// are the labels shown for them.
    /// </summary>
    public class QuoteFields
    {
        protected QuoteFields()
        {
        }

        public static readonly QuoteField date_time = new QuoteField(1, "时间", FieldDataType.DateTime);
        public static readonly QuoteField latest = new QuoteField(2, "最新", FieldDataType.Double);
        public static readonly QuoteField open = new QuoteField(3, "今开", FieldDataType.Double);
        public static readonly QuoteField high = new QuoteField(4, "最高", FieldDataType.Double);
        public static readonly QuoteField low = new QuoteField(5, "最低", FieldDataType.Double);
        public static readonly QuoteField prev_close = new QuoteField(6, "昨收", FieldDataType.Double);
        public static readonly QuoteField pre_settlement = new QuoteField(7, "昨结", FieldDataType.Double);
        public static readonly QuoteField settlement_price = new QuoteField(8, "结算价", FieldDataType.Double);
        public static readonly QuoteField upperlim = new QuoteField(9, "涨停", FieldDataType.Double);
        public static readonly QuoteField lowerlim = new QuoteField(10, "跌停", FieldDataType.Double);
        public static readonly QuoteField average_price = new QuoteField(11, "均价", FieldDataType.Double);
        public static readonly QuoteField index_futures_average = new QuoteField(12, "均价", FieldDataType.Double);
        public static readonly QuoteField rise_percentage = new QuoteField(13, "涨幅", FieldDataType.Double);
        public static readonly QuoteField futures_rise_one_minutes = new QuoteField(14, "涨速", FieldDataType.Double);
        public static readonly QuoteField amplitude = new QuoteField(15, "振幅", FieldDataType.Double);
        public static readonly QuoteField volume_ratio = new QuoteField(16, "量比", FieldDataType.Double);
        public static readonly QuoteField transaction_volume = new QuoteField(17, "成交量", FieldDataType.Int64);
        public static readonly QuoteField TransactionVolume = new QuoteField(18, "总手", FieldDataType.Int64);
        public static readonly QuoteField transaction_amount = new QuoteField(19, "成交额", FieldDataType.Double);
        public static readonly QuoteField transaction_count = new QuoteField(20, "成交笔数", FieldDataType.Int64);
        public static readonly QuoteField latest_transaction_volume = new QuoteField(21, "现手", FieldDataType.Int64);
        public static readonly QuoteField latest_transaction_volume_shou = new QuoteField(22, "现量", FieldDataType.Int64);
        public static readonly QuoteField volclass = new QuoteField(23, "成交性质", FieldDataType.Int32);
        public static readonly QuoteField out_volume = new QuoteField(24, "外盘", FieldDataType.Int64);
        public static readonly QuoteField in_volume = new QuoteField(25, "内盘", FieldDataType.Int64);
        public static readonly QuoteField unusual_type = new QuoteField(26, "异动类型", FieldDataType.Int64);
        public static readonly QuoteField position = new QuoteField(27, "持仓量", FieldDataType.Int64);
        public static readonly QuoteField pre_posistion = new QuoteField(28, "昨持仓", FieldDataType.Int64);
        public static readonly QuoteField position_increase = new QuoteField(29, "增仓", FieldDataType.Int64);
        public static readonly QuoteField position_increase_daily = new QuoteField(30, "日增仓", FieldDataType.Int64);
        public static readonly QuoteField trade_lever = new QuoteField(31, "杠杆", FieldDataType.Double);
        public static readonly QuoteField spot_price = new QuoteField(32, "现货价", FieldDataType.Double);
        public static readonly QuoteField futures_base_diff = new QuoteField(33, "基差", FieldDataType.Double);
        public static readonly QuoteField TASBuyCount = new QuoteField(34, "TAS买", FieldDataType.Int64);
        public static readonly QuoteField TASSellCount = new QuoteField(35, "TAS卖", FieldDataType.Int64);
        public static readonly QuoteField TASVolume = new QuoteField(36, "TAS成交量", FieldDataType.Int64);
        public static readonly QuoteField QZXCCBHL = new QuoteField(37, "QZXCCBHL", FieldDataType.Double);
        public static readonly QuoteField QZXCJL = new QuoteField(38, "QZXCJL", FieldDataType.Double);
    }

    public static class FieldEx
    {
        public static string GetFieldDisplayName(this Field field) => field?.Name ?? string.Empty;
    }

    /// <summary>
    /// The value of one field: a number, text or time. bad_value stands for a missing value; as a
    /// double it is NaN, and it has no Int32 value.
    /// </summary>
    public sealed class FieldValue
    {
        public static readonly FieldValue bad_value = new FieldValue();

        private FieldValue()
        {
        }

        public FieldValue(double value)
        {
            Value = value;
        }

        public FieldValue(long value)
        {
            Value = value;
        }

        public FieldValue(string value)
        {
            Value = value;
        }

        public FieldValue(DateTime value)
        {
            Value = value;
        }

        /// <summary>The double, long, string or DateTime held; null for bad_value.</summary>
        public object Value { get; }

        public bool IsBad => Value == null;

        public double ValueAsDouble()
        {
            switch (Value)
            {
                case double d: return d;
                case long l: return l;
                case string s when double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var parsed): return parsed;
                default: return double.NaN;
            }
        }

        public int ValueAsInt32()
        {
            switch (Value)
            {
                case null: throw new InvalidOperationException("The field value is missing.");
                case double d: return Convert.ToInt32(d);
                case long l: return Convert.ToInt32(l);
                case string s: return int.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                default: throw new InvalidCastException("The field value is not a number.");
            }
        }

        public override string ToString() => Value?.ToString() ?? string.Empty;
    }

    /// <summary>One trade of a trade-history reply or push.</summary>
    public class TradeHistroyDataItem
    {
        public TradeHistroyDataItem(DateTime dateTime, Dictionary<Field, FieldValue> values)
        {
            date_time = dateTime;
            this.values = values ?? new Dictionary<Field, FieldValue>();
        }

        public DateTime date_time { get; }

        public Dictionary<Field, FieldValue> values { get; }
    }

    /// <summary>The trades of one security in a reply or push, oldest first. Code is bad when there are none.</summary>
    public class TradeHistoryReplyData
    {
        public TradeHistoryReplyData(DataResponseV2 response)
        {
            var records = response?.Records ?? new List<DataRecord>();
            Code = records.Count == 0 ? Security.BadSecurity : records[0].Security;
            data = records.Where(r => r.Security == Code).Select(r => new TradeHistroyDataItem(r.Time, new Dictionary<Field, FieldValue>(r.Values))).ToList();
        }

        public Security Code { get; }

        public List<TradeHistroyDataItem> data { get; }
    }

    /// <summary>The subscriptions and requests the module makes on the quote server.</summary>
    public static class DataCenterExtension
    {
        /// <summary>Pushes each trade put in for the security from now on; null for a bad security.</summary>
        public static DataPushJob SubscribeTradeHistoryV2(this QuoteDataCenter center, Security security, IEnumerable<Field> fields)
        {
            if (center == null || Security.IsNullOrBad(security))
            {
                return null;
            }
            return center.Subscribe(true, new[] { security }, fields);
        }

        /// <summary>One job per good security, pushing the realtime values put in for it.</summary>
        public static List<DataPushJob> SubscribeRealtimeV2(this QuoteDataCenter center, IEnumerable<Security> securities, IEnumerable<Field> fields)
        {
            if (center == null || securities == null)
            {
                return new List<DataPushJob>();
            }
            var fieldList = (fields ?? Enumerable.Empty<Field>()).ToList();
            return securities.Where(s => !Security.IsNullOrBad(s)).Distinct()
                .Select(s => center.Subscribe(false, new[] { s }, fieldList))
                .ToList();
        }

        /// <summary>The distribution held for the security; its rows carry all their columns whatever fields are asked for.</summary>
        public static Task<DataResponseV2> RequestPriceVolumeDistributionV2(this QuoteDataCenter center, Security security, IEnumerable<Field> fields)
        {
            if (center == null)
            {
                return Task.FromResult(new DataResponseV2(null));
            }
            return center.RequestPriceVolumeDistribution(security);
        }
    }

    /// <summary>Display settings of contracts on the quote side.</summary>
    public static class collection_profile
    {
        /// <summary>
        /// The decimals of the contract's prices, from the price step of its variety; 2 when the
        /// variety is not in the variety table.
        /// </summary>
        public static int GetCodeDecimal(Security security)
        {
            if (Security.IsNullOrBad(security))
            {
                return 2;
            }
            var variety = new Code_F(security.Code).GetVarietyCode();
            if (QuerySupport.VarietyInfos.TryGetValue(variety, out var info) && info.PriceStep > 0)
            {
                return Flight.ValueExtensions.GetDecimalNumber(info.PriceStep);
            }
            return 2;
        }
    }

    /// <summary>Decompressor of the raw Snappy block format (no framing), by the Snappier package.</summary>
    public sealed class SnappyDecompressor
    {
        public byte[] Decompress(byte[] input, int offset, int length) => Snappier.Snappy.DecompressToArray(new ReadOnlySpan<byte>(input, offset, length));
    }

    public static class Globals
    {
        public static SnappyDecompressor PublicSnappyDecompressor { get; } = new SnappyDecompressor();
    }

    /// <summary>Module ids of the host's usage statistics (CbasCenter.SendCbas).</summary>
    public static class FModule
    {
        public const int M_FEEDBACK = 1;
    }

    public static class PanelExtension
    {
        public static void SetBackgroundKey(Panel panel, string key) => Flight.UIElementExtensions.SetBackgroundKey(panel, key);
    }
}
