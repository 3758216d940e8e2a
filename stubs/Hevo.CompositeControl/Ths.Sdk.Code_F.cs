// Stand-in for the absent host platform: the host's contract code. One contract symbol such as
// "rb2405", an option "m2405-C-3000" or "SR405C6000", a TAS contract "scTAS2405" or a spread
// "SP m2405&m2409", with what the module reads from it. Exchange, product and names come from
// the variety table that the host's reference data fills (QuerySupport.VarietyInfos).
using System;
using System.Text.RegularExpressions;
using Flight.Base;
using Jalsavan.Sdk.FuturePro;

namespace Ths.Sdk
{
    public class Code_F : IEquatable<Code_F>
    {
        private static readonly Regex OptionPattern = new Regex(@"^([A-Za-z]+\d{3,4})-?([CP])-?(\d+(?:\.\d+)?)$");
        private static readonly Regex VarietyPattern = new Regex(@"^([A-Za-z]+)");

        public static readonly Code_F _badValue = new Code_F(string.Empty);

        public Code_F(string symbol)
        {
            InstrumentId = symbol?.Trim() ?? string.Empty;
        }

        /// <summary>The contract symbol as the counter writes it.</summary>
        public string InstrumentId { get; }

        public bool IsBad => string.IsNullOrEmpty(InstrumentId);

        public string DisplayCode => InstrumentId;

        public bool IsTAS() => InstrumentId.Contains("TAS");

        /// <summary>The futures contract a TAS contract settles into.</summary>
        public string GetTASFutureSymbol() => InstrumentId.Replace("TAS", string.Empty);

        public bool IsArbitrage => InstrumentId.Contains("&") || InstrumentId.StartsWith("SP", StringComparison.Ordinal) && InstrumentId.Contains(" ");

        public string GetVarietyCode()
        {
            string symbol = IsArbitrage ? InstrumentId.Substring(InstrumentId.IndexOf(' ') + 1) : GetTASFutureSymbol();
            var m = VarietyPattern.Match(symbol);
            return m.Success ? m.Groups[1].Value : string.Empty;
        }

        private VarietyInfo Variety => QuerySupport.VarietyInfos.TryGetValue(GetVarietyCode(), out var v) ? v : null;

        public Exchange_F Exchange => Variety?.Market ?? Exchange_F.SHFE;

        public ProductClass ProductClass
        {
            get
            {
                if (IsBad) return ProductClass.NONE;
                if (IsArbitrage) return ProductClass.Arbitrage;
                if (IsTAS()) return ProductClass.TAS;
                return OptionPattern.IsMatch(InstrumentId) ? ProductClass.Option : ProductClass.Future;
            }
        }

        /// <summary>For an option, its underlying futures contract; otherwise itself.</summary>
        public Code_F TargetContract
        {
            get
            {
                var m = OptionPattern.Match(InstrumentId);
                return m.Success ? new Code_F(m.Groups[1].Value) : this;
            }
        }

        /// <summary>For an option, its strike price; otherwise 0.</summary>
        public double ExecutePrice
        {
            get
            {
                var m = OptionPattern.Match(InstrumentId);
                return m.Success ? double.Parse(m.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture) : 0d;
            }
        }

        public OptionSide OptionSide
        {
            get
            {
                var m = OptionPattern.Match(InstrumentId);
                return m.Success && m.Groups[2].Value == "P" ? OptionSide.Put : OptionSide.Call;
            }
        }

        public string GetVarietyChineseName() => Variety?.Name ?? GetVarietyCode();

        /// <summary>The variety name followed by the contract month, e.g. "螺纹钢2405".</summary>
        public string GetChineseName() => GetVarietyChineseName() + InstrumentId.Substring(Math.Min(InstrumentId.Length, GetVarietyCode().Length));

        public bool Equals(Code_F other) => other is object && other.InstrumentId == InstrumentId;

        public override bool Equals(object obj) => Equals(obj as Code_F);

        public override int GetHashCode() => InstrumentId.GetHashCode();

        /// <summary>A symbol stands for its contract code wherever a code is expected.</summary>
        public static implicit operator Code_F(string symbol) => new Code_F(symbol);

        public static bool operator ==(Code_F a, Code_F b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));

        public static bool operator !=(Code_F a, Code_F b) => !(a == b);

        public override string ToString() => InstrumentId;
    }
}
