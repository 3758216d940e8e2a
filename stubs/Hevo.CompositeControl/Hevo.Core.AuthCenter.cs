// Stand-in for the absent host platform: the host's sign-in check (Hevo.Core.AuthCenter), which
// asks the maker's passport service whether a user name and password hash are valid. The service is
// absent, so every check is refused (null). The password is hashed as the check expects: MD5, as
// lower-case hex.
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Hevo.Util;

namespace Hevo.Core.AuthCenter
{
    /// <summary>One part of a sign-in answer.</summary>
    public class AuthItem
    {
        public bool IsBad { get; set; } = true;
    }

    /// <summary>The passport service's answer to a sign-in check.</summary>
    public class AuthReply
    {
        public AuthItem AuthPublicKey { get; set; } = new AuthItem();
        public AuthItem Info { get; set; } = new AuthItem();
        public AuthItem AuthPassport { get; set; } = new AuthItem();
    }

    public static class AuthAsync
    {
        /// <summary>Checks the user's password hash with the passport service; null, since there is no service.</summary>
        public static Task<AuthReply> Invoke(string userName, string passwordHash)
        {
            LogHelper.Trade.LogWarn("AuthAsync: no passport service; the check is refused");
            return Task.FromResult<AuthReply>(null);
        }
    }

    public static class AuthPasswordExtensions
    {
        /// <summary>
        /// The typed password as the passport check takes it: its MD5 hash in lower-case hex. The
        /// account and the user's sign-in history are the host's signature; the stand-in hashes the
        /// password alone.
        /// </summary>
        public static string ConvertInPutPasswordToMd5Encry(this string password, string account, IReadOnlyList<string> userRecordHistory)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty));
            var text = new StringBuilder(hash.Length * 2);
            foreach (var b in hash) text.Append(b.ToString("x2"));
            return text.ToString();
        }
    }
}
