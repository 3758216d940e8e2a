// Stand-in for the absent host platform: the non-UI helpers of the later host generation
// (Privotec.*) under their own spellings. They are the Hevo/Ths helpers: tip bubbles and the tip
// box, exception telemetry, INI reading, the MAC address, the account-analysis settings and the
// usage-event ids of the keyboard-order settings. The official-site cookie belongs to the signed-in
// user's web session, which the stand-in does not have.
using System;

namespace Privotec.Sdk
{
    public class PopUpTipslHelper : Hevo.Sdk.PopUpTipslHelper
    {
        private PopUpTipslHelper() { }
    }

    public class TippBox : Hevo.Sdk.TippBox
    {
        private TippBox() { }
    }

    public static class CookieManager
    {
        /// <summary>The cookie of the user's session on the maker's official site; empty, as no web session exists.</summary>
        public static string GetOfficialSiteCookie() => string.Empty;
    }
}

namespace Privotec.Util
{
    public static class APMLogger
    {
        public static void AddTradeExceptionAndLocal(Exception exception, string source, string message)
            => Hevo.Util.APMLogger.AddTradeExceptionAndLocal(exception, source, message);
    }

    public class IniHelpers : Hevo.Util.IniHelpers
    {
        private IniHelpers() { }
    }
}

namespace Privotec.Common
{
    public static class Utility
    {
        public static string GetMacAddress() => Ths.Sdk.NewProtocol.Utility.GetMacAddress();
    }

    public static class TextBlockExtension
    {
        public static void SetForegroundKey(this System.Windows.Controls.TextBlock text, string key) => Flight.UIElementExtensions.SetForegroundKey(text, key);
    }
}

namespace Privotec.Cbas
{
    public class AccountAnalyzeConfig : Hevo.Sdk.AccountAnalyzeConfig
    {
        private AccountAnalyzeConfig() { }
    }
}

namespace Privotec.Api.Handlers
{
    /// <summary>Usage-event ids of the keyboard-order settings.</summary>
    public enum CbasEnum
    {
        ModelTradingLimit,
        ModelTradingLimitCancel,
    }
}
