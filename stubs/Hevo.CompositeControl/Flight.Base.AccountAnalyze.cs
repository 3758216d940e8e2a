// Stand-in for the absent host platform: the account-analysis side of Flight.Base and the host's
// URL table. AccountAnalyzeManager is the bridge between the analysis web page and the module: it
// holds the page's callbacks and the "analysis running" flag. AccountAnalyzeWebHelper talks to the
// maker's account-analysis web service, which is absent: the switch is off, nothing is signed or
// uploaded, and the queries answer with nothing. HttpManager maps a URL type to the URL the host
// (or a test) configured for it; there is no built-in URL. FlightFT.AccountAnalyzeWebHelper is the
// same helper under the spelling of the files that import FlightFT.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Flight.Sdk.Business.AccountAnalyze;
using Flight.TradeCore;
using Hevo.Util;
using Newtonsoft.Json.Linq;

namespace Flight.Base
{
    public class AccountAnalyzeManager
    {
        private bool _isProcessing;

        public static AccountAnalyzeManager Instance { get; } = new AccountAnalyzeManager();

        /// <summary>Raised with (isProcessing, isBackgroundAnalyze) when the flag changes.</summary>
        public event Action<bool, bool> IsProcessingChanged;

        /// <summary>Set while an analysis runs; setting it reports a foreground analysis.</summary>
        public bool IsProcessing
        {
            get => _isProcessing;
            set => SetIsProcessing(value, false);
        }

        public void SetIsProcessing(bool isProcessing, bool isBackgroundAnalyze)
        {
            _isProcessing = isProcessing;
            IsProcessingChanged?.Invoke(isProcessing, isBackgroundAnalyze);
        }

        /// <summary>Called when the page asks for the authorisation window.</summary>
        public Action ShowAuthWindow { get; set; }

        /// <summary>Called when the page asks to calculate again.</summary>
        public Action ReStartCalculate { get; set; }

        /// <summary>Called when the page asks for the user information (a JSON text).</summary>
        public Func<Task<string>> GetUserInfo { get; set; }

        /// <summary>Called when the page asks to show the trade details at a URL.</summary>
        public Action<string> ShowTradeDetailWindow { get; set; }

        /// <summary>Called when the page, or the module's exit button, leaves the analysis.</summary>
        public Action ExitAccountAnalyze { get; set; }
    }

    /// <summary>
    /// The maker's account-analysis web service. It is absent, so the service is reported off,
    /// signing and uploading are refused and the queries return nothing.
    /// </summary>
    public class AccountAnalyzeWebHelper
    {
        protected AccountAnalyzeWebHelper() { }

        private static void Refused(string call) => LogHelper.Trade.LogWarn($"AccountAnalyzeWebHelper.{call}: no account-analysis service");

        /// <summary>Whether the service enables the analysis for the account: never, without the service.</summary>
        public static Task<bool> HandleAccountAnalyzeSwitch(BrokerAccount account)
        {
            Refused(nameof(HandleAccountAnalyzeSwitch));
            return Task.FromResult(false);
        }

        /// <summary>Whether the user still has to sign the agreement: yes, since no signature is on record.</summary>
        public static Task<bool> GetIsNeedSign(BrokerAccount account, string companyId, string counterId)
        {
            Refused(nameof(GetIsNeedSign));
            return Task.FromResult(true);
        }

        public static Task<bool> AccountAnalyzeSign(string userId, string accountId, string companyId, string counterId)
        {
            Refused(nameof(AccountAnalyzeSign));
            return Task.FromResult(false);
        }

        public static Task<bool> AccountAnalyzeUnSign(string userId, string accountId, string companyId, string counterId)
        {
            Refused(nameof(AccountAnalyzeUnSign));
            return Task.FromResult(false);
        }

        /// <summary>The user's authorisation; null without the service.</summary>
        public static Task<AccountAuth> GetUserAuth(string userId, string accountId, string companyId, string counterId)
        {
            Refused(nameof(GetUserAuth));
            return Task.FromResult<AccountAuth>(null);
        }

        /// <summary>The first upload date (Item1, yyyy-MM-dd); null without the service.</summary>
        public static Task<Tuple<string, string>> GetFirstUploadDate(string userId, string accountId, string companyId, string counterId)
        {
            Refused(nameof(GetFirstUploadDate));
            return Task.FromResult<Tuple<string, string>>(null);
        }

        public static Task<bool> UploadToCapital(string userId, string accountId, string companyId, string counterId, JObject content)
        {
            Refused(nameof(UploadToCapital));
            return Task.FromResult(false);
        }

        public static Task<CalculateStatus> GetCalculateStatus(string userId, string accountId, string companyId, string counterId)
        {
            Refused(nameof(GetCalculateStatus));
            return Task.FromResult(CalculateStatus.Failed);
        }

        /// <summary>The local path of the downloaded settlement-parsing script; null without the service.</summary>
        public static Task<string> GetLuaScriptPath()
        {
            Refused(nameof(GetLuaScriptPath));
            return Task.FromResult<string>(null);
        }
    }

    /// <summary>The host's table of web addresses by URL type, filled by the host program or a test.</summary>
    public static class HttpManager
    {
        private static readonly ConcurrentDictionary<string, string> Urls = new ConcurrentDictionary<string, string>();

        /// <summary>The URL configured for the type, or an empty string.</summary>
        public static string GetReplaceUrl(Enum urlType)
        {
            return urlType != null && Urls.TryGetValue(Key(urlType), out var url) ? url : string.Empty;
        }

        public static void SetReplaceUrl(Enum urlType, string url) => Urls[Key(urlType)] = url ?? string.Empty;

        private static string Key(Enum urlType) => urlType.ToString();
    }
}

namespace FlightFT
{
    public class AccountAnalyzeWebHelper : Flight.Base.AccountAnalyzeWebHelper
    {
        private AccountAnalyzeWebHelper() { }
    }
}
