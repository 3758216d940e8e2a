/*
 * Runs settlement analysis for one account. StartAnalyzeAsync calls GetSettleBeginTime and
 * GetSettlementTimeSpan to pick trading days newest-first, then HandleSettlement. HandleSettlement
 * runs RequestSettlement, which calls DoHandleSettlementOnce and ReqSettlementWithRetry for each
 * day to fetch the statement from the trade caller and parse it through AccountAnalyzeLuaParse. It
 * then runs UploadSettlement, which sends the stored records for the range as one JSON document
 * and polls the server through ReqCalculateStatusWithRetry. Progress is kept in
 * _currentProgressValue and reported from 0 to 99, and outcomes go out through the success and
 * error events. A static flag shared by all instances carries recalculation mode across accounts.
 */
using Flight.Base;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.Sdk;
using Hevo.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 结算单Handler
    /// </summary>
    public partial class AccountSettlementHandler : IAccountAnalyze
    {

        #region 字段
        /// <summary>
        /// 解析工具
        /// </summary>
        private AccountAnalyzeLuaParse _luaParse = null;

        /// <summary>
        /// 账户结算信息分析是否正在重新计算
        /// </summary>
        private static bool _isReCalculating = false;

        /// <summary>
        /// 单次请求结算单的最大个数
        /// </summary>
        private const int MAXREQUESTCOUNT = 300;

        /// <summary>
        /// 结算单日期格式
        /// </summary>
        internal const string SETTLEMENTDATEFORMAT = "yyyyMMdd";
        /// <summary>
        /// 展示用的日期格式
        /// </summary>
        internal const string SHOWDATEFORMAT = "yyyy年MM月dd日";

        /// <summary>
        /// 服务端时间返回格式
        /// </summary>
        internal const string DATEFORMATSPLIT = "yyyy-MM-dd";

        /// <summary>
        /// 查询计算状态的重试次数
        /// </summary>
        private const int CALCULATERETRYCOUNT = 10;

        /// <summary>
        /// 结算计算状态重试的等待时间
        /// </summary>
        private const int CALCULATEWAITDELAY = 8000;

        /// <summary>
        /// This is the only account the handler serves. Every request, cache lookup and upload uses
        /// its counter's OutCompanyID and OutCounterID as qsid and wtid.
        /// </summary>
        private readonly BrokerAccount _currentAccount;
        /// <summary>
        /// Last reported progress. UploadSettlement and ReqCalculateStatusWithRetry each add 1 to
        /// it, so they continue from the value RequestSettlement left, which is at most 95.
        /// </summary>
        private double _currentProgressValue = 0;

        #endregion

        #region 属性
        /// <summary>
        /// 调试辅助参数
        /// </summary>
        public DebugArg MockArg { get; set; }

        /// <summary>
        /// 后台获取默认起始时间
        /// </summary>
        public string DefaultStartTime { get; set; }

        /// <summary>
        /// 是否后台分析（后台分析时交易面板不显示账户分析骨架屏）
        /// </summary>
        public bool IsBackgroundAnalyze { get; set; }

        #endregion

        #region 接口回调事件
        /// <summary>
        /// Raised only when HandleSettlement returns without error. A date range containing no
        /// trading days raises neither this event nor the error event.
        /// </summary>
        public event Action RequestSettlementSuccess;

        /// <summary>
        /// true - 新用户
        /// false - 老用户
        /// </summary>
        public event Action<bool> RequestSettlementError;

        /// <summary>
        /// Receives values from 0 to 99. UpdateProgress caps the value at 99, so this class never
        /// sends 100.
        /// </summary>
        public event Action<double> RequestSettlementProgressing;
        #endregion

        #region 私有变量
        /// <summary>
        /// Each StartAnalyzeAsync call creates a new source. RequestSettlement checks it before
        /// each date, so a cancellation takes effect between dates, not during a broker request.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;
        #endregion

        #region 公共方法

        public AccountSettlementHandler(BrokerAccount account)
        {
            _currentAccount = account;
        }

        /// <summary>
        /// noLimit lifts the request cap in GetSettlementTimeSpan and makes GetSettleBeginTime
        /// start from the server's first upload date. Because _isReCalculating is static, once any
        /// handler starts in this mode, every handler started before a successful run clears the
        /// flag is put into the same mode.
        /// </summary>
        public async Task StartAnalyzeAsync(bool noLimit = false)
        {
            // If a recalculation is already pending, this call is switched to noLimit true.
            // Otherwise the shared flag takes this call's value, so a call with false leaves it
            // false.
            if (_isReCalculating)
            {
                // 第一次启动计算期间的新登录账户变为重新计算账户类型
                noLimit = _isReCalculating;
            }
            else
            {
                _isReCalculating = noLimit;
            }

            _cancelTokenSource = new CancellationTokenSource();
            // StartNew with an async lambda returns a Task<Task>; it is unwrapped so the await
            // waits until the whole settlement run ends.
            await Task.Factory.StartNew(async () =>
            {
                // date string格式 yyyyMMdd
                var beginInfo = await GetSettleBeginTime(_currentAccount, DefaultStartTime, noLimit);
                var dtBegin = beginInfo.Item1;
                var isNewUser = beginInfo.Item2;
                var dtEnd = Hevo.Util.DateTimeService.ServerTime.Date.AddDays(-1);

                var tradeCaller = TradeCallerManager.Get(_currentAccount);
                if (tradeCaller != null)
                {
                    var tradCancelInfo = await tradeCaller.GetTradeLoginInfo();
                    if (tradCancelInfo != null && !tradCancelInfo.IsError)
                    {
                        if (!string.IsNullOrEmpty(tradCancelInfo.Data?.TradingDay))
                        {
                            if (DateTime.TryParseExact(tradCancelInfo.Data.TradingDay, SETTLEMENTDATEFORMAT, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var serverTradingDay))
                            {
                                // The end date becomes the day before the broker's current trading
                                // day, replacing the server-date default. If the login info is
                                // missing, reports an error or does not parse as yyyyMMdd, the end
                                // stays at yesterday by server time.
                                dtEnd = serverTradingDay.AddDays(-1);
                            }
                        }
                    }
                }

                // Mock mode overrides both dates and removes the request cap, so the whole debug
                // range is used.
                if (MockArg != null)
                {
                    dtBegin = MockArg.BeginDate;
                    dtEnd = MockArg.EndDate;
                    noLimit = true;
                }

                // An empty list, from a begin date after the end date or no trading days in range,
                // ends the run with no event raised.
                var tradeDayList = GetSettlementTimeSpan(dtBegin, dtEnd, noLimit);

                if (tradeDayList.Any())
                {
                    // The list is newest-first, so Last() is the earliest date and First() is the
                    // latest.
                    LogHelper.Trade.LogInfo($"HandleSettlement startdate:{tradeDayList.Last().ToString(SETTLEMENTDATEFORMAT)} enddate:{tradeDayList.First().ToString(SETTLEMENTDATEFORMAT)}");

                    var resultInfo = await HandleSettlement(tradeDayList, isNewUser);

                    if (!resultInfo.IsError)
                    {
                        RequestSettlementSuccess?.Invoke();
                        // The shared recalculation flag is cleared only after a fully successful
                        // run. Any failure leaves it set for the next start.
                        _isReCalculating = false;
                    }
                }
            }, _cancelTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
        }

        #endregion
        //获取查询结算单的起始日期：2021年1月1号或开户日期，或后台默认起始时间
        internal static async Task<Tuple<DateTime, bool>> GetSettleBeginTime(BrokerAccount account, string defaultStartTime, bool isReCalculate = false)
        {
            // An empty first upload date from the server marks a new user. The returned bool is
            // that flag, which is later passed to RequestSettlementError.
            var resInfo = await AccountAnalyzeWebHelper.GetFirstUploadDate(NewProtocol.CurrentToken.Info.UserID, account.AccountID, CompanyCollection.GetCounter(account)?.OutCompanyID, CompanyCollection.GetCounter(account)?.OutCounterID);
            var isNewUser = string.IsNullOrEmpty(resInfo?.Item1);

            // 如果是重算用户,取upload date
            if (isReCalculate)
            {
                // In recalculation mode the start is the server's first upload date in yyyy-MM-dd
                // form. If that date is missing or does not parse, the normal rules below apply.
                if (DateTime.TryParseExact(resInfo?.Item1, DATEFORMATSPLIT, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var dateTime))
                {
                    return new Tuple<DateTime, bool>(dateTime, isNewUser);
                }
            }

            // date string格式 yyyyMMdd
            DateTime dtBegin;

            // 如果是新用户取2021年1月1号与开户日期中较晚的一个，如果是老用户取后台默认起始时间
            if (isNewUser || !DateTime.TryParseExact(defaultStartTime, SETTLEMENTDATEFORMAT, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out dtBegin))
            {
                // This branch covers new users, and old users whose defaultStartTime is not a
                // valid yyyyMMdd string. They start at the later of this fixed floor date and the
                // investor's open date. Everyone else keeps the parsed defaultStartTime as
                // dtBegin.
                var dtOpenDate = DateTime.ParseExact("20210101", SETTLEMENTDATEFORMAT, System.Globalization.CultureInfo.CurrentCulture);
                var tradeCaller = TradeCallerManager.Get(account);
                if (tradeCaller != null)
                {
                    var investorInfo = await tradeCaller.GetInvestorInfo();
                    if (investorInfo != null && !investorInfo.IsError && investorInfo.Data != null)
                    {
                        // An open date earlier than the floor is ignored, so in this branch the
                        // range never begins before the floor.
                        dtOpenDate = investorInfo.Data.OpenDate > dtOpenDate ? investorInfo.Data.OpenDate : dtOpenDate;
                    }
                }

                dtBegin = dtOpenDate;
            }

            return new Tuple<DateTime, bool>(dtBegin, isNewUser);
        }

        //转换两时间之间的交易日数组，从结束日期倒序排列
        private List<DateTime> GetSettlementTimeSpan(DateTime dtBegin, DateTime dtEnd, bool noLimit)
        {
            // Walks dtEnd back to dtBegin one calendar day at a time, keeping the days
            // TradeDate.IsTradeDay accepts. Example: if only weekdays are accepted, a range from
            // one Monday to the next Monday gives six dates, newest first: the second Monday, then
            // Friday back to the first Monday.
            var ret = new List<DateTime>();

            // Read once per call; the value can come from configuration.
            var maxRequestCount = GetMaxRequestCount();
            while (DateTime.Compare(dtBegin.Date, dtEnd.Date) <= 0)
            {
                if (TradeDate.IsTradeDay(dtEnd))
                {
                    ret.Add(dtEnd);
                }

                // 账户分析对请求的数量限制为了防止请求次数过多，又不能太小，不然再回调NewsAccountAnalyze时反复请求，所以设置较大的范围
                if (ret.Count >= maxRequestCount && !noLimit)
                {
                    // The cap is checked after each add, so a capped list holds exactly
                    // maxRequestCount dates, the most recent ones. With noLimit the walk continues
                    // all the way to dtBegin.
                    break;
                }

                dtEnd = dtEnd.AddDays(-1);
            }

            return ret;
        }

        /// <summary>
        /// 根据选中的天数，开始处理结算单
        /// </summary>
        /// <param name="tradeDayList"></param>
        /// <param name="isNewUser">是否是新用户</param>
        /// <returns></returns>
        private async Task<ResultInfo> HandleSettlement(List<DateTime> tradeDayList, bool isNewUser)
        {
            try
            {
                // The processing flag is set before any work and cleared in finally, so it is
                // reset even when a step throws.
                AccountAnalyzeManager.Instance.SetIsProcessing(true, IsBackgroundAnalyze);
                // A new parser is created for each run. The finally block disposes it, along with
                // the Lua wrapper it loaded.
                _luaParse = new AccountAnalyzeLuaParse();
                var requestResultInfo = await RequestSettlement(tradeDayList);
                if (requestResultInfo.IsError)
                {
                    LogHelper.Trade.LogError(requestResultInfo.ErrorMsg);
                    RequestSettlementError?.Invoke(isNewUser);
                    return new ResultInfo(-1, requestResultInfo.ErrorMsg);
                }

                BrokerAccount tradeAccount = _currentAccount;
                var counter = CompanyCollection.GetCounter(tradeAccount);
                string qsid = counter.OutCompanyID;
                string wtid = counter.OutCounterID;

                // The upload covers the whole requested range, oldest (Last) to newest (First),
                // including dates that were skipped because they were already cached.
                var jsonInfo = new CapitalUploadInfo
                {
                    AccountID = _currentAccount.AccountID,
                    UserId = NewProtocol.CurrentToken.Info.UserID,
                    StartDate = tradeDayList.Last().ToString(SETTLEMENTDATEFORMAT),
                    EndDate = tradeDayList.First().ToString(SETTLEMENTDATEFORMAT),
                    Qsid = qsid,
                    Wtid = wtid
                };

                var uploadResult = await UploadSettlement(jsonInfo);

                if (uploadResult.IsError)
                {
                    LogHelper.Trade.LogError(uploadResult.ErrorMsg);
                    RequestSettlementError?.Invoke(isNewUser);
                    return new ResultInfo(-1, uploadResult.ErrorMsg);
                }

                return new ResultInfo(0, "ok");
            }
            catch (Exception ex)
            {
                // An exception here returns an error without raising RequestSettlementError,
                // unlike the two failure paths above.
                LogHelper.Trade.LogError(ex.ToString() ?? "");
                return new ResultInfo(-1, "RequestSettlement has exception");
            }
            finally
            {
                _luaParse?.Dispose();
                AccountAnalyzeManager.Instance.SetIsProcessing(false, IsBackgroundAnalyze);
            }
        }

        /// <summary>
        /// 请求结算信息
        /// </summary>
        private async Task<ResultInfo> RequestSettlement(List<DateTime> tradeDayList)
        {
            var accountId = _currentAccount.AccountID;
            var counter = CompanyCollection.GetCounter(_currentAccount);
            string qsid = counter.OutCompanyID;
            string wtid = counter.OutCounterID;

            int loopCount = 0;
            try
            {
                // 95 points of progress are spread over the dates. For 10 dates step is 9.5, so
                // progress goes 10, 19, 29 and so on up to 95 after rounding up 9.5, 19, 28.5. The
                // list is non-empty because StartAnalyzeAsync checks Any() first.
                double step = 95.0 / tradeDayList.Count;
                // Holds the real trading day of the last statement that came back dated before its
                // request date. MaxValue lets the first date through.
                var realTradeDay = DateTime.MaxValue;
                // 顺序请求结算单
                foreach (var requestDate in tradeDayList)
                {
                    if (_cancelTokenSource.Token.IsCancellationRequested)
                    {
                        return new ResultInfo(-1, "HandleSettlement has been canceled");
                    }

                    // Progress advances for every date, including skipped ones, so it tracks
                    // position in the list rather than the number of requests made.
                    UpdateProgress(Math.Ceiling(++loopCount * step));

                    // 非交易日请求会复用上一个交易日的结算单，这里是为了兼容节假日请求返回相同数据的情况
                    // 下面两种情况都表示同一个日期的结算单已经请求并解析处理过了，不用重复请求解析
                    // （1）requestDate不小于realTradeDay（realTradeDay按请求顺序，首次必定是正常值），直接跳过
                    // （2）数据库中有本地缓存的结算单，直接跳过
                    if (DateTime.Compare(requestDate.Date, realTradeDay.Date) >= 0 ||
                        AccountAnalyzeDbManager.Instance.ExistLocalCache(accountId, qsid, wtid, requestDate.ToString(SETTLEMENTDATEFORMAT)))
                    {
                        // Example: requesting day 10 returns a statement dated day 7, so
                        // realTradeDay becomes day 7. Days 9, 8 and 7 later in the list are then
                        // skipped because they are not earlier than day 7, and the next request is
                        // for day 6.
                        continue;
                    }
                    var resultInfo = await DoHandleSettlementOnce(requestDate);

                    if (resultInfo.IsError)
                    {
                        // One failed date stops the loop, so the older dates after it in the list
                        // are not requested in this run.
                        return new ResultInfo(-1, resultInfo.ErrorMsg);
                    }

                    // MinValue means the statement was empty, unparsed or dated on the request day
                    // itself, so realTradeDay is left unchanged.
                    if (resultInfo.Data != DateTime.MinValue)
                    {
                        realTradeDay = resultInfo.Data;
                    }
                }

                return new ResultInfo(0, "ok");
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError(ex.ToString() ?? "");
                return new ResultInfo(-1, "HandleSettlement has exception");
            }
        }

        /// <summary>
        /// 处理结算单信息
        /// 取结算单信息中的日期（结算单格式中互相转换的一个日期）
        /// 如果该日期早于请求日期，说明请求回的是该日期对应的交易日的结算单，返回该日期，否则返回最小日期
        /// </summary>
        /// <param name="reqDate"></param>
        /// <returns></returns>
        private async Task<ResultInfo<DateTime>> DoHandleSettlementOnce(DateTime reqDate)
        {
            try
            {
                // Allows up to three broker attempts for this date.
                var reqSettlemet = await ReqSettlementWithRetry(_currentAccount, reqDate, 3);
                if (reqSettlemet.IsError)
                {
                    return new ResultInfo<DateTime>(-1, "req settlement error", default(DateTime));
                }

                if (string.IsNullOrEmpty(reqSettlemet.Data))
                {
                    // An empty statement, including the error -5 skip from ReqSettlementWithRetry,
                    // is not treated as an error. It returns MinValue, so the loop moves on
                    // without updating realTradeDay.
                    return new ResultInfo<DateTime>(0, "settlement is empty", DateTime.MinValue);
                }

                // The parser returns null when the date is already cached, the server switch is
                // off or the script output is rejected. Each of these ends in MinValue below.
                var parseInfo = await _luaParse.ParseSettlement(_currentAccount, reqSettlemet.Data, reqDate);

                // Only a parsed date strictly earlier than the request date is reported, meaning
                // the broker answered with an earlier day's statement.
                if (parseInfo != null && DateTime.TryParseExact(parseInfo.Date, SETTLEMENTDATEFORMAT, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var realTradeDay) && realTradeDay.Date < reqDate.Date)
                {
                    return new ResultInfo<DateTime>(0, "ok", realTradeDay);
                }
                else
                {
                    return new ResultInfo<DateTime>(0, "ok", DateTime.MinValue);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError(ex.ToString() ?? "");
                return new ResultInfo<DateTime>(-1, "DoHandleSettlementOnce has exception", default(DateTime));
            }
        }

        /// <summary>
        /// 上传结算信息到服务端存储
        /// </summary>
        private async Task<ResultInfo> UploadSettlement(CapitalUploadInfo capitalUploadInfo)
        {
            try
            {
                // The JSON contains the range header fields, the account name, the currency and
                // the ZhuBi value under mtm. It then holds one array per settlement type, keyed by
                // the type's description.
                var json = new JObject();
                json["account"] = capitalUploadInfo.AccountID;
                json["usrid"] = capitalUploadInfo.UserId;
                json["startdate"] = capitalUploadInfo.StartDate;
                json["enddate"] = capitalUploadInfo.EndDate;
                json["qsid"] = capitalUploadInfo.Qsid;
                json["wtid"] = capitalUploadInfo.Wtid;

                var accountKey = AccountAnalyzeDbManager.Instance.GetAccountKey(capitalUploadInfo.AccountID, capitalUploadInfo.Qsid, capitalUploadInfo.Wtid);
                var settleAccount = AccountAnalyzeDbManager.Instance.QueryAccount(accountKey);

                if (settleAccount == null)
                {
                    LogHelper.Trade.LogError("settleAccount not exist");
                    // A missing account row returns code 0 without uploading anything, so
                    // HandleSettlement reports the run as successful.
                    return new ResultInfo(0, "settleAccount not exist");
                }

                json["name"] = settleAccount.AccountName;
                json["currency"] = settleAccount.Currency;
                json["mtm"] = settleAccount.ZhuBi;

                var types = new List<SettlementType>(5)
                {
                    SettlementType.Asset,
                    SettlementType.BankSerial,
                    SettlementType.ClosePosition,
                    SettlementType.PositionDetail,
                    SettlementType.Trade
                };
                foreach (var type in types)
                {
                    // Each stored row's Content is parsed as a JSON array and its elements are
                    // appended. The uploaded array for a type is therefore the concatenation of
                    // every row in the date range. A Content that is not an array leaves jArray
                    // null, and the exception that follows is caught below.
                    var accountList = AccountAnalyzeDbManager.Instance.Query(type, accountKey, capitalUploadInfo.StartDate, capitalUploadInfo.EndDate);
                    json[type.GetDescription()] = new JArray();
                    foreach (var account in accountList)
                    {
                        var jArray = Newtonsoft.Json.JsonConvert.DeserializeObject(account.Content) as JArray;
                        var array = json[type.GetDescription()] as JArray;
                        foreach (var item in jArray.Children())
                        {
                            array.Add(item);
                        }
                    }
                }
                // Moves progress one step past the value RequestSettlement left, for example from
                // 95 to 96.
                _currentProgressValue += 1;
                UpdateProgress(_currentProgressValue);
                var response = await AccountAnalyzeWebHelper.UploadToCapital(capitalUploadInfo.UserId, capitalUploadInfo.AccountID, capitalUploadInfo.Qsid, capitalUploadInfo.Wtid, json);
                // 上传后需要请求计算状态是否正常
                if (response)
                {
                    // A true upload response is not enough on its own. The run succeeds only if
                    // polling reports a status other than Failed within CALCULATERETRYCOUNT
                    // attempts.
                    if (!await ReqCalculateStatusWithRetry(_currentAccount, CALCULATERETRYCOUNT))
                    {
                        return new ResultInfo(-1, "get calculate status error");
                    }
                    else
                    {
                        return new ResultInfo(0, "ok");
                    }
                }
                else
                {
                    return new ResultInfo(-1, "upload to capital error");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError(ex.ToString() ?? "");
                return new ResultInfo(-1, "UploadSettlement has exception");
            }
        }

        /// <summary>
        /// 请求计算状态，重试一定次数
        /// </summary>
        /// <param name="account"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        internal async Task<bool> ReqCalculateStatusWithRetry(BrokerAccount account, int count)
        {
            try
            {
                // count is the number of polls left, and each recursive call lowers it by one.
                // With 10, there are at most 10 status requests, each after the 8 second wait, so
                // roughly 80 seconds in total.
                if (count <= 0)
                {
                    return false;
                }

                _currentProgressValue += 1;
                // Each poll adds one progress point. Starting from 96, the polls reach 97 and 98,
                // then stay at 99 because UpdateProgress caps the value.
                UpdateProgress(_currentProgressValue);
                // 先等一会再开始获取计算结果，服务器计算过程需要一定时间
                await Task.Delay(CALCULATEWAITDELAY);

                var userId = NewProtocol.CurrentToken.Info.UserID;
                var accountId = account.AccountID;
                var counter = CompanyCollection.GetCounter(account);
                var calculateStatus = await AccountAnalyzeWebHelper.GetCalculateStatus(userId, accountId, counter.OutCompanyID, counter.OutCounterID);
                if (calculateStatus == CalculateStatus.Failed)
                {
                    LogHelper.Trade.LogWarn("GetCalculateStatus Failed");
                    return false;
                }
                else if (calculateStatus == CalculateStatus.Calculating)
                {
                    LogHelper.Trade.LogWarn("GetCalculateStatus Calculating");
                    return await ReqCalculateStatusWithRetry(account, --count);
                }

                // Any status other than Failed or Calculating counts as finished.
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogWarn("ReqCalculateStatusWithRetry exception:" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 请求结算信息，带重试
        /// </summary>
        /// <param name="account"></param>
        /// <param name="tradeDate"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        internal async Task<ResultInfo<string>> ReqSettlementWithRetry(BrokerAccount account, DateTime tradeDate, int count)
        {
            // Mock mode bypasses the broker and the retry count entirely. It returns the next
            // debug file, or null when none are left.
            if (MockArg != null)
            {
                var mockSettlement = GetDebugSettlement();
                return new ResultInfo<string>(0, "ok", mockSettlement);
            }

            if (count <= 0)
            {
                return new ResultInfo<string>(-1, "all ReqSettlement retries are error", null);
            }

            var tradeCaller = TradeCallerManager.Get(account);
            if (tradeCaller == null)
            {
                return new ResultInfo<string>(-1, $"account:{account} can not get tradeCaller", null);
            }

            // TradingDay is the yyyyMMdd string parsed as an integer.
            var arg = new GetSettlementInfoArg
            {
                TradingDay = int.Parse(tradeDate.ToString(SETTLEMENTDATEFORMAT))
            };

            var resultInfo = await tradeCaller.GetSettlementInfo(arg);

            if (resultInfo.IsError)
            {
                LogHelper.Trade.LogWarn($"GetSettlementInfo date：{tradeDate.ToString(SETTLEMENTDATEFORMAT)} error {resultInfo.ErrorNo} {resultInfo.ErrorMsg} ");
                // Error -5 returns success with null data, so the caller treats the date as having
                // no statement instead of failing the run.
                if (resultInfo.ErrorNo == -5)
                {
                    // 比如8月1日请求7月31日时会回复无效
                    return new ResultInfo<string>(0, "request date settlementInfo error, just skip", null);
                }
                else if (resultInfo.ErrorNo == -2 || resultInfo.ErrorNo == -3)
                {
                    // 如果是流量控制后，那么就等等吧后面再请求
                    LogHelper.Trade.LogWarn("GetSettlementInfo trigger flow control,wait some time.account:" + account.AccountID + " tradeDate:" + tradeDate.ToString(SETTLEMENTDATEFORMAT));
                    // Errors -2 and -3 wait 2 seconds before retrying, while other errors retry at
                    // once. With count 3, a date fails after three failed attempts.
                    await Task.Delay(2000);
                }

                return await ReqSettlementWithRetry(account, tradeDate, --count);
            }

            return new ResultInfo<string>(0, "ok", resultInfo.Data);
        }

        private int GetMaxRequestCount()
        {
            // The config key is the constant's name, MAXREQUESTCOUNT, and a parseable value
            // replaces 300. A value of 0 or less makes GetSettlementTimeSpan stop after the first
            // day it examines, keeping that day only if it is a trading day.
            if (int.TryParse(AccountAnalyzeConfig.Instance.GetValue(nameof(MAXREQUESTCOUNT)), out var maxRequestCount))
            {
                return maxRequestCount;
            }

            return MAXREQUESTCOUNT;
        }

        private string GetDebugSettlement()
        {
            if (string.IsNullOrEmpty(MockArg.SettlementDir) || !Directory.Exists(MockArg.SettlementDir))
            {
                return null;
            }

            // FileIndex advances after each read, so successive calls return successive files in
            // the order GetFiles lists them. Past the last file, null is returned and the date
            // counts as empty.
            var files = Directory.GetFiles(MockArg.SettlementDir);
            if (MockArg.FileIndex < 0 || MockArg.FileIndex >= files.Length)
            {
                return null;
            }

            var file = files[MockArg.FileIndex++];
            if (File.Exists(file))
            {
                return File.ReadAllText(file);
            }

            return null;
        }


        private void UpdateProgress(double value)
        {
            // Values of 99 or more become 99, and the stored value follows the capped number, so
            // later +1 steps start from 99.
            if (value >= 99d)
            {
                value = 99;
            }
            _currentProgressValue = value;
            RequestSettlementProgressing?.Invoke(value);
        }
    }





}
