/*
 * Makes sure the current trading user has signed the risk agreement before conditional orders are
 * used. Process checks, in order, a static cache, a persisted settings flag and the server status.
 * Only when none of them shows a signature does Sign open a browser dialog that collects the
 * questionnaire answers. Sign then posts those answers, and a bind request when needed, through
 * StopOrderSignApi, which sends each HTTP GET and turns any failure into an error result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCenter;
using Privotec.Util;

namespace Flight.FutureTrader;

public static class StopOrderSign
{
    /// <summary>
    /// Every call in the process shares this cache. It starts with all fields null, so the first
    /// Process call never returns from the cache check.
    /// </summary>
    private static StopSignResult _signInfo = new StopSignResult();
    /// <summary>
    /// conditionType 1 tests the sign flag and 2 tests signCondition. Any other value matches
    /// neither check, so the call is decided by the settings flag or ends in the signing dialog.
    /// </summary>
    public static async Task<ResultInfo> Process(int conditionType = Funds.StopOrderLocation.StopOrder) {

        if (conditionType == 1 && _signInfo.sign == "true") {
            return new ResultInfo();
        } else if (conditionType == 2 && _signInfo.signCondition == "true") {
            return new ResultInfo();
        }

        // A persisted "true" skips the server whatever conditionType asks for. The flag is written
        // only after Sign succeeds.
        if (SettingManager.Instance.GetValue(ConfigureKeys.CondiOrderSigned, "false", true) == "true") {
            return new ResultInfo();
        }

        // Without a valid main trade connection there is no broker account to send, so the same
        // default result as success is returned.
        if (TradeCallerManager.Main == null || !TradeCallerManager.Main.IsValid) {
            return new ResultInfo();
        }

        // 初始化用户信息
        RiskUserInfo userInfo = new RiskUserInfo
        {
            CompanyID = UserManger.Current.Counter.OutCompanyID,
            CounterID = UserManger.Current.Counter.OutCounterID,
            UserID = UserManger.UserInfo.UserID,
            UserAccount = UserManger.UserInfo.UserName,
            TradeAccount = TradeCallerManager.Main.AdapterCfg.BrokerAccount
        };

        if (string.IsNullOrEmpty(userInfo.CompanyID) || string.IsNullOrEmpty(userInfo.CounterID)) {
            return new ResultInfo();
        }

        // 查询用户签约信息
        StopOrderSignApi signApi = new StopOrderSignApi(userInfo);
        // This await has no ConfigureAwait(false), so Process resumes on the caller's context.
        // Sign shows a modal window before its first await, so it has to start on the UI thread.
        var userRet = await signApi.GetUserInfo();
        if (userRet.IsError || userRet.Data == null) {
            return new ResultInfo<StopSignResult>(userRet.ErrorNo, userRet.ErrorMsg,null);
        }
        // The server answer replaces the cache before the re-check, so a later call can return
        // without another request.
        _signInfo = userRet.Data;
        if (conditionType == 1 && _signInfo.sign == "true") {
            return new ResultInfo();
        } else if (conditionType == 2 && _signInfo.signCondition == "true") {
            return new ResultInfo();
        }


        // 签约
        var result = await Sign(userInfo).ConfigureAwait(false);
        if (result.IsError) {
            return result;
        }
        SettingManager.Instance.SetValue(ConfigureKeys.CondiOrderSigned, "true");
        return new ResultInfo();
    }

    public static async Task<ResultInfo> Sign(RiskUserInfo userInfo)
    {
        StopOrderSignWindow window = new StopOrderSignWindow(AppManager.GetInstance().ParentWindow);
        var ret = window.Init("https://riskeval.example/futures/riskagreement/index.html#showButton=true&type=pc&version=" + ApplicationHelper.GetExeVersion());
        if (ret.IsError) return ret;
        
        var dialogRet = window.ShowDialog();
        // Only StopOrderH5.SendQuestion sets DialogResult to true, so closing the window any other
        // way ends here.
        if (dialogRet != true) {
            return new ResultInfo(-1, "风险测评通过才能使用条件单功能");
        }
        // SendQuestion closes the dialog even when the page's JSON fails to parse, and in that
        // case H5Info stays null.
        if (StopOrderSignWindow.H5Info == null) {
            return new ResultInfo(-1, "问卷测评异常，请联系客服！");
        }

        StopOrderSignApi signApi = new StopOrderSignApi(userInfo);
        // 调用签约接口
        var ret2 = await signApi.RiskSign(StopOrderSignWindow.H5Info.answer, StopOrderSignWindow.H5Info.intervaltime).ConfigureAwait(false);
        if(ret2.IsError) return ret2;

        // Both flags are set locally once the sign request succeeds, so later Process calls in
        // this session return from the cache.
        _signInfo.sign = "true";
        _signInfo.signCondition = "true";

        // 调用绑定接口
        if(_signInfo.bind == "false" || _signInfo.userid != userInfo.UserID) {
            var ret3 = await signApi.RiskBind().ConfigureAwait(false);
            if(ret3.IsError) return ret3;
        }
        return new ResultInfo();
    }
}

public class StopOrderSignApi {
    RiskUserInfo _user;
    string urlQryUser = "https://riskeval.example/ljapi/futures/riskevaluat/status/";
    string urlSign = "https://riskeval.example/ljapi/futures/riskevaluat/sign/";
    string urlBind = "https://riskeval.example/ljapi/futures/riskevaluat/bind/";
    string _deviceid = "";
    public StopOrderSignApi(RiskUserInfo userInfo) {
        _user = userInfo;
        _deviceid = Privotec.Common.Utility.GetMacAddress();
    }

    public async Task<ResultInfo<StopSignResult>> GetUserInfo() {

        string url = urlQryUser + "?userid=" + _user.UserID + "&tradeaccount=" + _user.TradeAccount + "&qsid=" + _user.CompanyID + "&wtid=" + _user.CounterID;
        var ret = await HttpRequest(url);
        if (ret == null) {
            return new ResultInfo<StopSignResult>(-1, "请求用户签约信息查询接口失败",null);
        }
        return new ResultInfo<StopSignResult>(ret.errorcode, ret.errormsg, ret.result);
    }

    public async Task<ResultInfo> RiskSign(string answer, int time) {
        // signCondition=1 is always sent, and intervaltime is the value the questionnaire page
        // reported.
        string url =string.Format("{0}?userid={1}&tradeaccount={2}&qsid={3}&wtid={4}&answer={5}&deviceid={6}&intervaltime={7}&signCondition=1",
            urlSign, _user.UserID, _user.TradeAccount,  _user.CompanyID, _user.CounterID, answer, _deviceid,time);
        var ret = await HttpRequest(url);
        if (ret == null) {
            return new ResultInfo(-1, "请求用户签约接口失败");
        }
        return new ResultInfo(ret.errorcode, ret.errormsg);
    }

    public async Task<ResultInfo> RiskBind() {
        string url = urlBind + "?userid=" + _user.UserID + "&useraccount=" + _user.UserAccount + "&tradeaccount=" + _user.TradeAccount + "&qsid=" + _user.CompanyID + "&wtid=" + _user.CounterID + "&deviceid=" + _deviceid;
        var ret = await HttpRequest(url);
        if (ret == null) {
            return new ResultInfo(-1, "请求用户绑定接口失败");
        }
        return new ResultInfo(ret.errorcode, ret.errormsg);
    }


    /// <summary>
    /// Sends a GET with a 4000 timeout argument and parses the body into the response envelope. Any
    /// exception, whether from the request or from parsing, is logged and becomes null, which every
    /// caller maps to code -1.
    /// </summary>
    public async Task<StopSignRsp> HttpRequest(string url) {
        string returnValue = string.Empty;
        try {
            returnValue = await HttpHelper.FlightHttpGetStringAsync(url, "application/x-www-form-urlencoded", 4000, null);
            return JsonHelper.DeserializeObjectByString<StopSignRsp>(returnValue, false);

        } catch (Exception e) {
            APMLogger.AddTradeExceptionAndLocal(e, "StopOrderSignApi.HttpRequest",e + string.Empty);
            return null;
        }
    }
}

public class RiskUserInfo
{
    public string CompanyID { get; set; }
    public string CounterID { get; set; }
    public string UserID { get; set; }
    public string UserAccount { get; set; }
    public string TradeAccount { get; set; }
}
public class StopSignRsp
{
    public int errorcode { get; set; }
    public string errormsg { get; set; }
    public StopSignResult result { get; set; }
}

public class StopSignResult
{
    /// <summary>
    /// These flags arrive as strings and are compared with "true" or "false" rather than parsed as
    /// booleans.
    /// </summary>
    public string sign { get; set; }
    public string bind { get; set; }
    public string userid { get; set; }
    public string useraccount { get; set; }
    public string signCondition { get; set; }
}
