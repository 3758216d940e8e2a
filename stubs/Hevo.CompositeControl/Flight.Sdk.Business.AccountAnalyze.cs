// Stand-in for the absent host platform: the account-analysis SDK of the host
// (Flight.Sdk.Business.AccountAnalyze): the user's analysis authorisation, the SDK calls to the
// maker's analysis service (absent: they return nothing), the per-account "buy/sell mark guide
// shown" flags (kept in memory), archive extraction for settlement packages (gzip and tar, done
// with .NET), and the command the module sends to the host's futures helper.
using System;
using System.Collections.Concurrent;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Hevo.Util;

namespace Flight.Sdk.Business.AccountAnalyze
{
    /// <summary>The user's authorisation for the account analysis.</summary>
    public class AccountAuth
    {
        /// <summary>The first day the analysis covers, yyyyMMdd.</summary>
        public string starttime { get; set; }
    }

    /// <summary>SDK calls to the maker's account-analysis service. The service is absent, so they return nothing.</summary>
    public static class AccountSdkHelper
    {
        /// <summary>The user's first upload dates (Item2 is the first upload date); null without the service.</summary>
        public static Task<Tuple<string, string>> RequestFirstUploadDate(string userId, string accountId, string companyId, string counterId)
        {
            LogHelper.Trade.LogWarn("AccountSdkHelper.RequestFirstUploadDate: no account-analysis service");
            return Task.FromResult<Tuple<string, string>>(null);
        }

        /// <summary>The parameter encrypted with the service's key; null, since the key lives with the absent service.</summary>
        public static Task<string> EncryptParameter(string parameter)
        {
            LogHelper.Trade.LogWarn("AccountSdkHelper.EncryptParameter: no account-analysis service");
            return Task.FromResult<string>(null);
        }
    }

    /// <summary>Which accounts have been shown the buy/sell mark guide, kept in memory.</summary>
    public class BuySellMarkConfig
    {
        private readonly ConcurrentDictionary<string, bool> _guideShowed = new ConcurrentDictionary<string, bool>();

        public static BuySellMarkConfig Instance { get; } = new BuySellMarkConfig();

        public bool GetGuideShowed(string accountId) => accountId != null && _guideShowed.TryGetValue(accountId, out var showed) && showed;

        public void SetGuideShowed(string accountId, bool showed)
        {
            if (accountId != null) _guideShowed[accountId] = showed;
        }
    }

    public static class ZipHelper
    {
        /// <summary>Decompresses a .gz file into the folder; returns the path of the decompressed file, or null on failure.</summary>
        public static string ExtractGZip(string gzipPath, string outputDirectory)
        {
            try
            {
                Directory.CreateDirectory(outputDirectory);
                var name = Path.GetFileName(gzipPath);
                if (name.EndsWith(".tgz", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - 4) + ".tar";
                else if (name.EndsWith(".gz", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - 3);
                else name += ".out";
                var outputPath = Path.Combine(outputDirectory, name);
                using (var input = File.OpenRead(gzipPath))
                using (var gzip = new GZipStream(input, CompressionMode.Decompress))
                using (var output = File.Create(outputPath))
                {
                    gzip.CopyTo(output);
                }
                return outputPath;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                LogHelper.Trade.LogError($"ExtractGZip {gzipPath}: {ex.Message}");
                return null;
            }
        }

        /// <summary>Unpacks a .tar file into the folder, overwriting files; false on failure.</summary>
        public static bool ExtractTar(string tarPath, string outputDirectory)
        {
            try
            {
                Directory.CreateDirectory(outputDirectory);
                TarFile.ExtractToDirectory(tarPath, outputDirectory, true);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                LogHelper.Trade.LogError($"ExtractTar {tarPath}: {ex.Message}");
                return false;
            }
        }
    }

    public enum FutureCommandType
    {
        OpenWindow,
    }

    public enum CommandMessageType
    {
        AcquireAgreement,
    }

    /// <summary>A command for the host's futures helper.</summary>
    public class FutureHelperCommandArg
    {
        public FutureCommandType CommandType { get; set; }

        public CommandMessageType MessageType { get; set; }
    }
}
