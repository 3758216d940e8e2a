// Stand-in for the absent host platform: the quote-field display helpers of the futures widgets
// (Flight.TradeCore.FutureValuation). How a field's value is written and coloured, the realtime
// reply as a table per security, the TAS security, the leverage table the host fills, and the
// small interfaces of the customisable widgets.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Hevo.Core;
using Hevo.Core.Protocols;

namespace Flight.TradeCore.FutureValuation
{
    public enum FieldValueFormat
    {
        /// <summary>Plain number; ten thousand and more written with 万 or 亿.</summary>
        NumberAuto,
        /// <summary>A price, with the contract's decimals.</summary>
        Price,
        /// <summary>A value already in percent, written with two decimals and "%".</summary>
        Percent,
    }

    public enum FieldValueColor
    {
        /// <summary>The one colour of data values.</summary>
        Foreground,
        /// <summary>Rise colour above zero, fall colour below.</summary>
        RiseFall,
        /// <summary>A price against the previous settlement (or previous close when there is none).</summary>
        PriceComapreWithPreValue,
    }

    public static class FieldConvertors
    {
        public static Dictionary<Field, FieldValueFormat> TextMap { get; } = new Dictionary<Field, FieldValueFormat>
        {
            { QuoteFields.latest, FieldValueFormat.Price },
            { QuoteFields.open, FieldValueFormat.Price },
            { QuoteFields.high, FieldValueFormat.Price },
            { QuoteFields.low, FieldValueFormat.Price },
            { QuoteFields.prev_close, FieldValueFormat.Price },
            { QuoteFields.pre_settlement, FieldValueFormat.Price },
            { QuoteFields.settlement_price, FieldValueFormat.Price },
            { QuoteFields.upperlim, FieldValueFormat.Price },
            { QuoteFields.lowerlim, FieldValueFormat.Price },
            { QuoteFields.average_price, FieldValueFormat.Price },
            { QuoteFields.index_futures_average, FieldValueFormat.Price },
            { QuoteFields.spot_price, FieldValueFormat.Price },
            { QuoteFields.futures_base_diff, FieldValueFormat.Price },
            { QuoteFields.rise_percentage, FieldValueFormat.Percent },
            { QuoteFields.amplitude, FieldValueFormat.Percent },
        };

        public static Dictionary<Field, FieldValueColor> ColorMap { get; } = new Dictionary<Field, FieldValueColor>
        {
            { QuoteFields.latest, FieldValueColor.PriceComapreWithPreValue },
            { QuoteFields.open, FieldValueColor.PriceComapreWithPreValue },
            { QuoteFields.high, FieldValueColor.PriceComapreWithPreValue },
            { QuoteFields.low, FieldValueColor.PriceComapreWithPreValue },
            { QuoteFields.settlement_price, FieldValueColor.PriceComapreWithPreValue },
            { QuoteFields.upperlim, FieldValueColor.PriceComapreWithPreValue },
            { QuoteFields.lowerlim, FieldValueColor.PriceComapreWithPreValue },
            { QuoteFields.average_price, FieldValueColor.PriceComapreWithPreValue },
            { QuoteFields.index_futures_average, FieldValueColor.PriceComapreWithPreValue },
            { QuoteFields.rise_percentage, FieldValueColor.RiseFall },
            { QuoteFields.position_increase, FieldValueColor.RiseFall },
            { QuoteFields.position_increase_daily, FieldValueColor.RiseFall },
            { QuoteFields.futures_base_diff, FieldValueColor.RiseFall },
        };
    }

    public static class FieldTextConverter
    {
        /// <summary>The text of a field's value in the table; "--" when it has none.</summary>
        public static string Convert(Security security, Field field, Dictionary<Field, object> datalist, FieldValueFormat format)
        {
            if (field == null || datalist == null || !datalist.TryGetValue(field, out var value) || value == null)
            {
                return "--";
            }
            switch (value)
            {
                case string text:
                    return text.Length == 0 ? "--" : text;
                case DateTime time:
                    return time.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            }
            double number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (double.IsNaN(number) || double.IsInfinity(number))
            {
                return "--";
            }
            switch (format)
            {
                case FieldValueFormat.Price:
                    return number.ToString("F" + collection_profile.GetCodeDecimal(security), CultureInfo.InvariantCulture);
                case FieldValueFormat.Percent:
                    return number.ToString("F2", CultureInfo.InvariantCulture) + "%";
                default:
                    double size = Math.Abs(number);
                    if (size >= 1e8)
                    {
                        return (number / 1e8).ToString("F2", CultureInfo.InvariantCulture) + "亿";
                    }
                    if (size >= 1e4)
                    {
                        return (number / 1e4).ToString("F2", CultureInfo.InvariantCulture) + "万";
                    }
                    return number == Math.Floor(number)
                        ? number.ToString("F0", CultureInfo.InvariantCulture)
                        : number.ToString("0.##", CultureInfo.InvariantCulture);
            }
        }
    }

    public static class FieldColorKeyCoverter
    {
        public static bool is_single_color(FieldValueColor color) => color == FieldValueColor.Foreground;

        public static string get_single_brush(FieldValueColor color) => BrushKeys.DataFieldValue;

        /// <summary>The brush key of a field's value: rise, fall or unchanged, or the data colour when there is nothing to compare.</summary>
        public static string Convert(Security security, Field field, Dictionary<Field, object> datalist, FieldValueColor color)
        {
            double value = Number(datalist, field);
            if (is_single_color(color) || double.IsNaN(value))
            {
                return BrushKeys.DataFieldValue;
            }
            double reference = 0;
            if (color == FieldValueColor.PriceComapreWithPreValue)
            {
                reference = Number(datalist, QuoteFields.pre_settlement);
                if (double.IsNaN(reference))
                {
                    reference = Number(datalist, QuoteFields.prev_close);
                }
                if (double.IsNaN(reference))
                {
                    return BrushKeys.DataFieldValue;
                }
            }
            return value > reference ? BrushKeys.DataRise : value < reference ? BrushKeys.DataFall : BrushKeys.DataUnchanged;
        }

        private static double Number(Dictionary<Field, object> datalist, Field field)
        {
            if (field == null || datalist == null || !datalist.TryGetValue(field, out var value))
            {
                return double.NaN;
            }
            switch (value)
            {
                case double d: return d;
                case long l: return l;
                case int i: return i;
                case string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed): return parsed;
                default: return double.NaN;
            }
        }
    }

    /// <summary>A realtime reply as a table: the values of the asked fields per security.</summary>
    public class RealtimeReplyData
    {
        public RealtimeReplyData(DataResponseV2 reply, IEnumerable<Field> fields)
        {
            var asked = new HashSet<Field>(fields ?? Enumerable.Empty<Field>());
            data = new Dictionary<Security, Dictionary<Field, object>>();
            foreach (var record in reply?.Records ?? new List<DataRecord>())
            {
                if (!data.TryGetValue(record.Security, out var values))
                {
                    values = new Dictionary<Field, object>();
                    data.Add(record.Security, values);
                }
                foreach (var pair in record.Values.Where(p => asked.Contains(p.Key) && !p.Value.IsBad))
                {
                    values[pair.Key] = pair.Value.Value;
                }
            }
        }

        public Dictionary<Security, Dictionary<Field, object>> data { get; }
    }

    public static class DataResponseV2Extension
    {
        /// <summary>Empties a reply once its rows have been read.</summary>
        public static void Reset(DataResponseV2 response) => response?.Records.Clear();
    }

    public static class SecurityHelper
    {
        public static bool IsForbidFutOrder(Security security, out Security futSecurity)
        {
            if (security is null)
            {
                futSecurity = Security.BadSecurity;
                return true;
            }
            return security.IsForbidFutOrder(out futSecurity);
        }
    }

    /// <summary>Trade figures of futures products that the host's trading side supplies.</summary>
    public static class TradeDataAssist
    {
        private static readonly ConcurrentDictionary<string, double> Leverages = new ConcurrentDictionary<string, double>();

        /// <summary>Records the leverage of a product (order code), as the trading side reports it.</summary>
        public static void SetLeverage(string productCode, double leverage)
        {
            if (!string.IsNullOrEmpty(productCode))
            {
                Leverages[productCode] = leverage;
            }
        }

        /// <summary>The recorded leverage of a product; -1 when none is known.</summary>
        public static Task<double> GetLeverage(string productCode)
        {
            double leverage = !string.IsNullOrEmpty(productCode) && Leverages.TryGetValue(productCode, out var value) ? value : -1;
            return Task.FromResult(leverage);
        }
    }

    /// <summary>Sets a text element's foreground from a theme brush key given by binding.</summary>
    public static class TextBlockForegroundHelper
    {
        public static readonly DependencyProperty SourceResourceKeyProperty = DependencyProperty.RegisterAttached(
            "SourceResourceKey", typeof(string), typeof(TextBlockForegroundHelper), new PropertyMetadata(null, OnSourceResourceKeyChanged));

        public static string GetSourceResourceKey(DependencyObject element) => (string)element.GetValue(SourceResourceKeyProperty);

        public static void SetSourceResourceKey(DependencyObject element, string value) => element.SetValue(SourceResourceKeyProperty, value);

        private static void OnSourceResourceKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var key = e.NewValue as string;
            if (d is TextBlock textBlock)
            {
                if (string.IsNullOrEmpty(key)) textBlock.ClearValue(TextBlock.ForegroundProperty);
                else textBlock.SetResourceReference(TextBlock.ForegroundProperty, key);
            }
            else if (d is Control control)
            {
                if (string.IsNullOrEmpty(key)) control.ClearValue(Control.ForegroundProperty);
                else control.SetResourceReference(Control.ForegroundProperty, key);
            }
        }
    }

    /// <summary>A TAS (trade at settlement) contract.</summary>
    public class SecurityTAS : Security
    {
        public SecurityTAS(string market, string code) : base(market, code)
        {
        }
    }

    /// <summary>A widget whose shown fields the host can set by a saved key.</summary>
    public interface ISetFields
    {
        void SetFields(string Key);
    }

    /// <summary>A widget that can sit in the user's own layout.</summary>
    public interface IDiyWidget
    {
        bool IsDiyWidget { get; set; }
    }
}
