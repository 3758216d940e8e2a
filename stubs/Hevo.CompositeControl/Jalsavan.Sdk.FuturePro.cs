// Stand-in for the absent host platform: the futures reference data of the later SDK generation
// (Jalsavan.Sdk.FuturePro). The web configuration items telling which companies and counters
// support stop and condition orders, the helper that downloads them, the option side, and the
// list of main contracts. Downloads go over HTTP for real unless the host put that configuration
// in; the main-contract list holds what the host put in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Flight.Base;
using Newtonsoft.Json;

namespace Jalsavan.Sdk.FuturePro
{
    public enum OptionSide
    {
        Call,
        Put,
    }

    /// <summary>A company and counter that support stop orders, from the futures configuration.</summary>
    public class FutureTradeItem
    {
        public string CompID { get; set; }

        public string CompName { get; set; }

        /// <summary>The counter type's name.</summary>
        public string Counter { get; set; }

        /// <summary>1: supported for everyone; 2: supported for inner users only.</summary>
        public int CanStop { get; set; }

        /// <summary>The counter id the item is meant for, when several items match.</summary>
        public string ItemMark { get; set; }

        public string qsid { get; set; }

        public string wtid { get; set; }

        /// <summary>Comma-separated host:port addresses of the condition server.</summary>
        public string Value5 { get; set; }
    }

    /// <summary>A company and counter that support condition orders, from the futures configuration.</summary>
    public class ConditionItem
    {
        public string CompanyID { get; set; }

        public int CounterId { get; set; }

        /// <summary>1: supported for everyone; 2: supported for inner users only.</summary>
        public int CanStop { get; set; }

        /// <summary>Like CanStop, for condition orders.</summary>
        public int CanCondition { get; set; }

        public string qsid { get; set; }

        public string wtid { get; set; }

        /// <summary>Comma-separated host:port addresses of the condition gateway.</summary>
        public string GatewayAddress { get; set; }

        /// <summary>Comma-separated codes of the supported condition kinds.</summary>
        public string ConditionType { get; set; }
    }

    public static class FuturesWebDataHelper
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static readonly ConcurrentDictionary<FuturesDataType, string> LastGood = new ConcurrentDictionary<FuturesDataType, string>();

        private static readonly ConcurrentDictionary<FuturesDataType, string> Given = new ConcurrentDictionary<FuturesDataType, string>();

        /// <summary>The JSON configuration of a kind that the host already holds: it is read instead of a download.</summary>
        public static void PutFuturesData(FuturesDataType dataType, string json) => Given[dataType] = json;

        /// <summary>
        /// The configuration server the downloads go to (scheme, host and port, e.g.
        /// "http://127.0.0.1:5000"), from the setting FLIGHT_FUTURES_CONFIG_SERVER; the path of the
        /// module's URL is kept. Without it nothing is downloaded: the address the module names is
        /// never called.
        /// </summary>
        private static readonly string ServerAddress = Environment.GetEnvironmentVariable("FLIGHT_FUTURES_CONFIG_SERVER");

        /// <summary>
        /// Reads the configuration the host put in for the kind, else downloads the JSON
        /// configuration at the URL's path from ServerAddress, and reads it as T. When there is no
        /// server, or the download or the reading fails, useBackup gives the last good download of
        /// the same kind, otherwise (or without one) the result is default(T).
        /// </summary>
        public static async Task<T> GetFuturesDataAsync<T>(string url, FuturesDataType dataType, bool useBackup)
        {
            try
            {
                if (Given.TryGetValue(dataType, out var given))
                    return JsonConvert.DeserializeObject<T>(given);
                if (string.IsNullOrEmpty(ServerAddress))
                    throw new InvalidOperationException("No futures configuration server is set.");
                string json = await Client.GetStringAsync(new Uri(new Uri(ServerAddress), new Uri(url).PathAndQuery)).ConfigureAwait(false);
                var result = JsonConvert.DeserializeObject<T>(json);
                LastGood[dataType] = json;
                return result;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is JsonException || ex is InvalidOperationException || ex is UriFormatException)
            {
                if (useBackup && LastGood.TryGetValue(dataType, out var json))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<T>(json);
                    }
                    catch (JsonException)
                    {
                    }
                }
                return default(T);
            }
        }
    }

    /// <summary>The main contracts of the varieties, as the host's reference data lists them.</summary>
    public sealed class MainContractClass
    {
        private static readonly MainContractClass Instance = new MainContractClass();

        private readonly object _sync = new object();
        private readonly HashSet<Hevo.Core.Security> _mainContracts = new HashSet<Hevo.Core.Security>();

        private MainContractClass()
        {
        }

        public static MainContractClass Getinstance() => Instance;

        /// <summary>Replaces the list of main contracts.</summary>
        public void SetMainContracts(IEnumerable<Hevo.Core.Security> securities)
        {
            lock (_sync)
            {
                _mainContracts.Clear();
                foreach (var security in securities.Where(s => s != null))
                {
                    _mainContracts.Add(security);
                }
            }
        }

        public bool IsMainContract(Hevo.Core.Security security)
        {
            if (security == null)
                return false;
            lock (_sync)
            {
                return _mainContracts.Contains(security);
            }
        }
    }
}
