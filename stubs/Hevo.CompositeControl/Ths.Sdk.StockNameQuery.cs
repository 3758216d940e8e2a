// Stand-in for the absent host platform: the contract search of the host (Ths.Sdk.StockNameQuery).
// The name cache and the spread-code table answer from the rows the host's reference data puts in;
// the search box passes host hot keys on with the key press.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Hevo.Interface;
using Hevo.Sdk;

namespace Ths.Sdk.StockNameQuery
{
    /// <summary>The contract search text box: raises PreviewKeyDownAction with the host hot key a key press is bound to.</summary>
    public class TextBoxHotKeyControl : TextBox
    {
        public event Action<HotkeyEnum, object, KeyEventArgs> PreviewKeyDownAction;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            PreviewKeyDownAction?.Invoke(HotKeyManager.Find(e), this, e);
        }
    }

    /// <summary>The names of the quote server's contracts, as the host's reference data adds them.</summary>
    public class StockNameCache
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, (string Market, string Name)> _rows = new Dictionary<string, (string Market, string Name)>();

        public static StockNameCache Instance { get; } = new StockNameCache();

        public void Add(string code, string market, string name)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return;
            }
            lock (_lock)
            {
                _rows[code.Trim()] = (market ?? string.Empty, name ?? string.Empty);
            }
        }

        /// <summary>
        /// The contracts whose code starts with the key or whose name contains it, ignoring case,
        /// as a table with the columns CODE, MARKET and NAME.
        /// </summary>
        public Task<DataTable> AsyncQueryByKey(string key)
        {
            var table = new DataTable("StockName");
            table.Columns.Add("CODE", typeof(string));
            table.Columns.Add("MARKET", typeof(string));
            table.Columns.Add("NAME", typeof(string));
            if (!string.IsNullOrWhiteSpace(key))
            {
                key = key.Trim();
                lock (_lock)
                {
                    foreach (var row in _rows.Where(r => r.Key.StartsWith(key, StringComparison.OrdinalIgnoreCase)
                                                      || r.Value.Name.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        table.Rows.Add(row.Key, row.Value.Market, row.Value.Name);
                    }
                }
            }
            return Task.FromResult(table);
        }
    }

    /// <summary>The exchange codes of spread contracts, by their quote-server code, as the host adds them.</summary>
    public class ArbitrageContractManager
    {
        private readonly Dictionary<string, string> _exchangeCodes = new Dictionary<string, string>();

        public static ArbitrageContractManager Instance { get; } = new ArbitrageContractManager();

        public void Add(string code, string exchangeCode)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return;
            }
            lock (_exchangeCodes)
            {
                _exchangeCodes[code.Trim()] = exchangeCode ?? string.Empty;
            }
        }

        /// <summary>False, with an empty code, when the spread is not known.</summary>
        public bool TryGetExchangeCode(string code, out string exchangeCode)
        {
            lock (_exchangeCodes)
            {
                if (code != null && _exchangeCodes.TryGetValue(code.Trim(), out exchangeCode))
                {
                    return true;
                }
            }
            exchangeCode = string.Empty;
            return false;
        }
    }
}
