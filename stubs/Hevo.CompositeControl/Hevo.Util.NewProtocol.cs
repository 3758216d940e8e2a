// Stand-in for the absent host platform: the host's session (NewProtocol): the platform user
// signed in to the host program and the quote data center of that session. Nobody is signed in
// until the host stand-in program or a test calls SignIn; until then the token is a guest token
// with empty ids. The user's name and sign-in history are kept in memory.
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
        private static readonly object Sync = new object();
        private static readonly List<string> History = new List<string>();
        private static readonly UserToken Guest = new UserToken(new UserTokenInfo(string.Empty, string.Empty), true);
        private static UserToken _token = Guest;

        public static UserToken CurrentToken
        {
            get { lock (Sync) return _token; }
        }

        /// <summary>The name of the signed-in user; empty when nobody is signed in.</summary>
        public static string UserName => CurrentToken.Info.Account;

        /// <summary>The names users signed in with during this run, oldest first.</summary>
        public static IReadOnlyList<string> UserRecordHistory
        {
            get { lock (Sync) return History.ToArray(); }
        }

        /// <summary>The quote data center of the session.</summary>
        public static QuoteDataCenter DataCenter => QuoteDataCenter.Instance;

        /// <summary>Signs a platform user in; called by the host program or a test.</summary>
        public static void SignIn(string userId, string userName)
        {
            lock (Sync)
            {
                _token = new UserToken(new UserTokenInfo(userId, userName), false);
                if (!string.IsNullOrEmpty(userName)) History.Add(userName);
            }
        }

        public static void SignOut()
        {
            lock (Sync) _token = Guest;
        }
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
