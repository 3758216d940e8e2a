// Stand-in for the absent host platform: the futures company list of the host (Ths.Sdk.FuturePro)
// as the company editor writes it, and the host's backup of the user's futures data. The backup
// keeps the latest value of each key in memory, where the company list server stand-in
// (QuerySupport.GetCompanies) reads the uploaded company list; the real client uploads it to the
// maker's service, which is absent here.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Flight.Base;

namespace Ths.Sdk.FuturePro
{
    public class ServerCompany
    {
        public string CompanyId { get; set; }
        public string Name { get; set; }
        public string AppId { get; set; }
        public int CompanyTypes { get; set; }
        public int IsAvailable { get; set; }
        public List<ServerCounter> Counters { get; set; }
    }

    public class ServerCounter
    {
        public string CompanyId { get; set; }
        public int CounterId { get; set; }
        public string CounterName { get; set; }
        public CounterType CounterTypes { get; set; }
        public string BrokerId { get; set; }
        public string AuthCode { get; set; }
        public string EntrustWay { get; set; }
        public string FileNameWithExtensions { get; set; }
        public string Extension { get; set; }
        public int IsAvailable { get; set; }
        public List<ServerApiInfo> ApiInfoList { get; set; }
    }

    public class ServerApiInfo
    {
        public string CompanyId { get; set; }
        public int CounterId { get; set; }
        public int ApiId { get; set; }
        public string ApiName { get; set; }
        public string TradeIp { get; set; }
        public bool IsFens { get; set; }
        public int IsAvailable { get; set; }
    }

    /// <summary>The user's futures data by key, as last written.</summary>
    public class FuturesDataBackupManager
    {
        private readonly ConcurrentDictionary<string, string> _data = new ConcurrentDictionary<string, string>();

        public static FuturesDataBackupManager Instance { get; } = new FuturesDataBackupManager();

        public Task UpdateDataAsync(string key, string value)
        {
            _data[key] = value;
            return Task.CompletedTask;
        }

        /// <summary>The value last written under the key, or null.</summary>
        public string GetData(string key) => _data.TryGetValue(key, out var value) ? value : null;
    }
}
