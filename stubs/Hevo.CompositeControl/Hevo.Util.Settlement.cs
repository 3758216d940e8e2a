// Stand-in for the absent host platform: the host's account-analysis store (a local database in
// the real client). It keeps the parsed settlement accounts and section rows in memory, keyed by
// an account key made from the account, company and counter ids.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Hevo.Sdk
{
    /// <summary>Marks a settlement row field with its output code and the statement column it reads.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SettlementDescriptorAttribute : Attribute
    {
        public SettlementDescriptorAttribute(string capitalCode, string settleFieldName)
        {
            CapitalCode = capitalCode;
            SettleFieldName = settleFieldName;
        }

        public string CapitalCode { get; }

        public string SettleFieldName { get; }
    }
}

namespace Hevo.Util
{
    public enum SettlementType
    {
        [Description("asset")] Asset,
        [Description("bankSerial")] BankSerial,
        [Description("closePosition")] ClosePosition,
        [Description("positionDetail")] PositionDetail,
        [Description("trade")] Trade,
    }

    /// <summary>The header of one settlement statement.</summary>
    public class SettlementAccount
    {
        public string AccountKey { get; set; }
        public string AccountName { get; set; }
        public string Date { get; set; }
        public string Currency { get; set; }
        public string ZhuBi { get; set; }
    }

    /// <summary>One section of one day's statement, its rows as JSON.</summary>
    public class SettlementDBModel
    {
        public string AccountKey { get; set; }
        public string Date { get; set; }
        public string Content { get; set; }
    }

    public class AccountAnalyzeDbManager
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, SettlementAccount> _accounts = new Dictionary<string, SettlementAccount>();
        private readonly List<(SettlementType Type, SettlementDBModel Row)> _rows = new List<(SettlementType, SettlementDBModel)>();

        public static AccountAnalyzeDbManager Instance { get; } = new AccountAnalyzeDbManager();

        public string GetAccountKey(string accountId, string qsid, string wtid) => $"{accountId}_{qsid}_{wtid}";

        /// <summary>Stores the account header; a later header for the same key replaces it.</summary>
        public void InsertAccount(SettlementAccount account)
        {
            lock (_lock) _accounts[account.AccountKey] = account;
        }

        public SettlementAccount QueryAccount(string accountKey)
        {
            lock (_lock) return _accounts.TryGetValue(accountKey, out var a) ? a : null;
        }

        /// <summary>Stores a section; the same section of the same day replaces the earlier one.</summary>
        public void Insert(SettlementType type, SettlementDBModel model)
        {
            lock (_lock)
            {
                _rows.RemoveAll(r => r.Type == type && r.Row.AccountKey == model.AccountKey && r.Row.Date == model.Date);
                _rows.Add((type, model));
            }
        }

        /// <summary>The sections of one type whose day (yyyyMMdd) lies in the range, oldest first.</summary>
        public List<SettlementDBModel> Query(SettlementType type, string accountKey, string startDate, string endDate)
        {
            lock (_lock)
                return _rows.Where(r => r.Type == type && r.Row.AccountKey == accountKey
                        && string.CompareOrdinal(r.Row.Date ?? "", startDate ?? "") >= 0
                        && (string.IsNullOrEmpty(endDate) || string.CompareOrdinal(r.Row.Date ?? "", endDate) <= 0))
                    .Select(r => r.Row).OrderBy(r => r.Date, StringComparer.Ordinal).ToList();
        }

        /// <summary>Whether any section of that day is stored for the account.</summary>
        public bool ExistLocalCache(string accountId, string qsid, string wtid, string date)
        {
            string key = GetAccountKey(accountId, qsid, wtid);
            lock (_lock) return _rows.Any(r => r.Row.AccountKey == key && r.Row.Date == date);
        }

        public Task DeleteAllAsync(string accountKey)
        {
            lock (_lock)
            {
                _accounts.Remove(accountKey);
                _rows.RemoveAll(r => r.Row.AccountKey == accountKey);
            }
            return Task.CompletedTask;
        }
    }
}
