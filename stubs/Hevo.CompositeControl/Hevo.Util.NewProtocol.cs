// Stand-in for the absent host platform: the host's session (NewProtocol): the platform user
// signed in to the host program and the quote data center of that session. The platform's
// sign-in service is absent, so the session is always a guest's, with empty ids and no sign-in
// history; what the module keeps for signed-in users stays closed.
using System.Collections.Generic;
using Hevo.Core.Protocols;

namespace Hevo.Util
{
    /// <summary>The platform user of the session.</summary>
    public class UserTokenInfo
    {
        public UserTokenInfo(string userId, string account)
        {
            UserID = userId ?? string.Empty;
            Account = account ?? string.Empty;
        }

        public string UserID { get; }

        /// <summary>The account name the user signed in with.</summary>
        public string Account { get; }
    }

    public class UserToken
    {
        public UserToken(UserTokenInfo info, bool isGuest)
        {
            Info = info;
            IsGuest = isGuest;
        }

        public UserTokenInfo Info { get; }

        public bool IsGuest { get; }
    }

    /// <summary>
    /// The host session. A class of this name cannot live in Hevo.Sdk or Ths.Sdk: the module's files
    /// import Hevo.Sdk, Hevo.Util and Ths.Sdk together, and Ths.Sdk.NewProtocol is a namespace.
    /// </summary>
    public static class NewProtocol
    {
        private static readonly UserToken Guest = new UserToken(new UserTokenInfo(string.Empty, string.Empty), true);

        public static UserToken CurrentToken => Guest;

        /// <summary>The name of the signed-in user; empty when nobody is signed in.</summary>
        public static string UserName => CurrentToken.Info.Account;

        /// <summary>The names users signed in with during this run: none, without the sign-in service.</summary>
        public static IReadOnlyList<string> UserRecordHistory => new string[0];

        /// <summary>The quote data center of the session.</summary>
        public static QuoteDataCenter DataCenter => QuoteDataCenter.Instance;
    }
}

namespace Hevo.Sdk.NewProtocol
{
    /// <summary>The session token under its Hevo.Sdk spelling (Hevo.Sdk.NewProtocol.CurrentToken).</summary>
    public static class CurrentToken
    {
        public static Hevo.Util.UserTokenInfo Info => Hevo.Util.NewProtocol.CurrentToken.Info;

        public static bool IsGuest => Hevo.Util.NewProtocol.CurrentToken.IsGuest;
    }
}
