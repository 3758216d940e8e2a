/*
 * Looks up a user's simulated-trading accounts over HTTP and wraps each outcome in a
 * ResultInfo<string> whose code is 0 on success, -1 on failure and -2 when the user has not
 * entered the simulation match. GetMatchAccount reads the match list from the futures official
 * site. GetAccount queries the simulation account and calls RegisterAccount when the lookup
 * reports a non-zero errorcode. The two static setting helpers share the "SimulateMath-New" flag,
 * which tracks whether the new-match marker has been dismissed.
 */
using Flight.Base;
using Privotec.UI;
using Privotec.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalsavan.Sdk;

namespace Flight.FutureTrader
{
    public class SimulateTrade
    {
        /// <summary>
        /// Shape of the JSON replies from the account lookup and registration calls; a non-zero
        /// errorcode marks a failed request, and the entries are read from result.
        /// </summary>
        class VerifyResult<T>
        {
            public int errorcode { get; set; }
            public string errormsg { get; set; }
            public string islaunched { get; set; }

            public List<T> result { get; set; }
            public List<T> list { get; set; }
        }

        class Account
        {
            public string usrid { get; set; }
        }
        class RetMsg
        {
            public string o_ret_msg { get; set; }
        }

        /// <summary>
        /// 根据用户ID查找参赛帐户
        /// </summary>
        public async static Task<ResultInfo<string>> GetMatchAccount(string jalsavanUserID, string matchID="")
        {
            try
            {
                if (String.IsNullOrWhiteSpace(jalsavanUserID))
                {
                    return new ResultInfo<string>(-1, "用户ID为空", null);
                }

                // The replaced address is the first argument of the request; a null from
                // GetReplaceUrl is turned into an empty string before the call.
                var cookie= HttpManager.GetReplaceUrl(UrlType.M_FuturesOfficialSite);
                if (cookie == null)
                {
                    cookie = "";
                }
                var siteCookie = Privotec.Sdk.CookieManager.GetOfficialSiteCookie();

                var result= await HttpHelper.HttpGetStringAsync(cookie, "application/x-www-form-urlencoded", 4000, null, null, siteCookie);
                if (result == null)
                {
                    return new ResultInfo<string>(-1, "连接失败,请检查代理", null);
                }

                var verify = JsonHelper.DeserializeObjectByString<SimulateTradeMatch>(result);
                if (verify == null)
                {
                    return new ResultInfo<string>(-1, "模拟大赛接口异常", null);
                }
                // Code -652 or a missing data list both mean the user has no match entry, which
                // callers can tell apart from other errors by the -2 code.
                if (verify.code == -652 || verify.data==null|| verify.data == null)
                {
                    return new ResultInfo<string>(-2, "用户未报名参加模拟大赛", null);
                }
                if (verify.code != 0)
                {
                    return new ResultInfo<string>(-1, verify.msg, null);
                }


                Match match=null;
                if (!string.IsNullOrEmpty(matchID))
                {
                    // Find returns the first entry whose match_code equals matchID; when none
                    // matches, the call still succeeds with an empty string as the account.
                    match = verify.data.Find(x => x.match_code == matchID);
                    return new ResultInfo<string>(0, "OK", match==null?"":match.account);
                }


                // With no matchID the last entry wins, so for data [A, B] the result is B.account;
                // an empty list makes Last throw, which the catch below turns into -1.
                match = verify.data.Last();
                return new ResultInfo<string>(0, "OK", match == null ? "" : match.account);
            }
            catch (Exception ex)
            {
                // Any exception, including a failed parse or request, becomes a -1 result carrying
                // only the exception message.
                return new ResultInfo<string>(-1, ex.Message, null);
            }

        }

        /// <summary>
        /// 根据用户ID查找模拟帐户,不存在时注册
        /// </summary>
        public async static Task<ResultInfo<string>> GetAccount(string jalsavanUserID)
        {

            try
            {
                var result = await HttpHelper.FlightHttpGetStringAsync(string.Format(HttpManager.GetReplaceUrl(UrlType.M_GetFuturesAccountByThsid), jalsavanUserID), "application/x-www-form-urlencoded", 4000);
                if (result == null)
                {
                    return new ResultInfo<string>(-1, "连接失败,请检查代理", null);
                }

                var verify = JsonHelper.DeserializeObjectByString<VerifyResult<Account>>(result);
                // Any non-zero errorcode is treated as no account yet, so registration is
                // attempted and its result is passed on.
                if (verify.errorcode  != 0)
                {
                    var register = await RegisterAccount(jalsavanUserID);
                    if (register.IsError)
                    {
                        return register;
                    }

                    return new ResultInfo<string>(0, "OK", register.Data);
                }

                // First throws on an empty result list and a null reply throws on errorcode; both
                // land in the catch, which logs and returns -1.
                var account = verify.result.First();
                return new ResultInfo<string>(0, "OK", account.usrid);
            }
            catch (Exception ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "SimulateTrade.GetAccount", ex.ToString());
                return new ResultInfo<string>(-1, ex.Message, null);
            }
        }

        /// <summary>
        /// Has no try block, so request or parse exceptions reach the caller, where GetAccount's
        /// catch handles them.
        /// </summary>
        public async static Task<ResultInfo<string>> RegisterAccount(string jalsavanUserID)
        {
            var register = await HttpHelper.FlightHttpGetStringAsync(string.Format("http://trade.example:8088/verify/mnqh.php?reqtype=add_user&p_userid={0}&yybid=1&datatype=json", jalsavanUserID), "application/x-www-form-urlencoded", 4000);
            var verifyRegister = JsonHelper.DeserializeObjectByString<VerifyResult<RetMsg>>(register);
            if (verifyRegister.errorcode != 0)
            {
                // The service's own errorcode and errormsg are passed through unchanged rather
                // than mapped to -1.
                return new ResultInfo<string>(verifyRegister.errorcode, verifyRegister.errormsg, null);
            }

            var accountResult = verifyRegister.result.First();
            // The o_ret_msg of the first returned entry is taken as the new account id.
            return new ResultInfo<string>(0, "OK", accountResult.o_ret_msg);
        }

        public static bool IsNewSimulateMatch()
        {
            // Returns true while the flag is still "0", which is also the default when the setting
            // has never been stored.
            return Flight.Sdk.SettingManager.Instance.GetValue("SimulateMath-New", "0")=="0";
        }
        public static void SimulateMatchClicked()
        {
            // Writes "1" only once; after that IsNewSimulateMatch returns false for good.
            if (Flight.Sdk.SettingManager.Instance.GetValue("SimulateMath-New", "0") == "0")
            {
                Flight.Sdk.SettingManager.Instance.SetValue("SimulateMath-New", "1");
            }
        }

        class SimulateTradeMatch
        {
            public int code { get; set; }
            public string msg { get; set; }
            public List<Match> data { get; set; }

        }

        /// <summary>
        /// Public because GetMatchAccount's lookups produce it; only match_code and account are
        /// read here.
        /// </summary>
        public class Match
        {
            public string match_code { get; set; }
            public string account { get; set; }
            public string title { get; set; }
            public string subtitle { get; set; }
            public string icon { get; set; }
            public string time { get; set; }
            public string count_id { get; set; }
            public string number { get; set; }
        }

    }
}
