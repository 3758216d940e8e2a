/*
 * Turns raw settlement statement text into a SettlementAccount for CTP, UFX, FTDC and FIX
 * counters. ParseSettlement first drops unsupported counters, dates already cached in the local
 * database, and accounts whose server switch is off. It then loads the Lua script once per
 * instance and runs its parseWithText function with the text, a per-counter integer and the
 * counter ID. It checks that the script's first return value is a non-empty JSON array and passes
 * that string to the SettlementParse subclass for the counter. Disposing releases the Lua wrapper.
 */
using Flight.Base;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.Interface.DataModel;
using Hevo.Sdk;
using Hevo.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// AccountSettlementHandler.HandleSettlement creates one instance per run and disposes it in
    /// its finally block, so the script is loaded at most once per run.
    /// </summary>
    public class AccountAnalyzeLuaParse : IDisposable
    {
        /// <summary>
        /// 结算单日期格式
        /// </summary>
        internal const string SETTLEMENTDATEFORMAT = "yyyyMMdd";

        /// <summary>
        /// 解析lua工具
        /// </summary>
        private LuaWrap _luaWrap;

        /// <summary>
        /// Every skip or failure returns null: unsupported counter, cached date, switch off,
        /// rejected script output, or any exception (which is only logged). Callers cannot tell
        /// these cases apart.
        /// </summary>
        public async Task<SettlementAccount> ParseSettlement(BrokerAccount account, string settlementInfo, DateTime reqDate)
        {
            try
            {
                var accountId = account.AccountID;
                var counter = CompanyCollection.GetCounter(account);

                var supportTypes = new List<CounterType>() { CounterType.CTP, CounterType.UFX, CounterType.FTDC, CounterType.FIX };
                // 只解析支持的柜台类型的结算单
                if (!supportTypes.Contains(counter.CounterType))
                {
                    return null;
                }

                var qsid = counter.OutCompanyID;
                var wtid = counter.OutCounterID;

                // 数据库中有本地缓存的结算单，直接跳过
                if (AccountAnalyzeDbManager.Instance.ExistLocalCache(accountId, qsid, wtid, reqDate.ToString(SETTLEMENTDATEFORMAT)))
                {
                    return null;
                }
                // 服务器控制开关判断
                if (!await AccountAnalyzeWebHelper.HandleAccountAnalyzeSwitch(account))
                {
                    return null;
                }

                // 下载服务端解析脚本
                if (_luaWrap == null)
                {
                    // The script path is fetched only while no wrapper exists, so later calls on
                    // the same instance reuse the loaded script.
                    var localFile = await AccountAnalyzeWebHelper.GetLuaScriptPath();
                    _luaWrap = new LuaWrap(localFile);
                }

                // Script execution and parsing run on a thread-pool thread. An exception thrown
                // there surfaces at this await and is caught below; one example is text that is
                // not JSON reaching DeserializeObject in CheckParseStringResult.
                return await Task.Run(() =>
                {
                    SettlementAccount result = null;
                    var typeInt = GetCounterLuaId(counter.CounterType);
                    // The script receives three arguments: the statement text, the integer from
                    // GetCounterLuaId (for example 2 for UFX) and the counter ID. Only its first
                    // return value is read.
                    var response = _luaWrap.CallFunction("parseWithText", settlementInfo, typeInt, wtid);
                    if (CheckParseStringResult(response))
                    {
                        var responseStr = response[0].ToString();
                        var serializeResult = GetSettlementParse(counter.CounterType, accountId, qsid, wtid).Parse(responseStr);
                        result = serializeResult;
                    }

                    return result;
                });
            }
            catch (Exception e)
            {
                // The exception is logged at info level and turned into null, which
                // DoHandleSettlementOnce handles the same way as a skipped date.
                LogHelper.Trade.LogInfo(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// 检查解析完成的结果是否正确
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private static bool CheckParseStringResult(object[] result)
        {
            // Rejects, in this order: no return values, a null first value, an empty string, the
            // literal [] and JSON that is not an array, such as an object. Text that is not JSON
            // at all makes DeserializeObject throw instead of returning false.
            if (result == null || !result.Any() || result[0] == null)
            {
                return false;
            }

            var resultStr = result[0].ToString();
            if (string.IsNullOrEmpty(resultStr) || resultStr == "[]")
            {
                return false;
            }

            if (!(JsonConvert.DeserializeObject(resultStr) is JArray jArray))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 交易柜台类型转结算单解析对应的type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static int GetCounterLuaId(CounterType type)
        {
            // CTP and any type without its own case map to 1, UFX to 2, FTDC to 3 and FIX to 4.
            // Only those four types reach here because ParseSettlement filters the rest out first.
            int result = 1;
            switch (type)
            {
                case CounterType.FTDC:
                    result = 3;
                    break;
                case CounterType.UFX:
                    result = 2;
                    break;
                case CounterType.FIX:
                    result = 4;
                    break;
                case CounterType.CTP:
                default:
                    result = 1;
                    break;
            }

            return result;
        }

        /// <summary>
        /// 获取不同的结算单解析
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static SettlementParse GetSettlementParse(CounterType type, string accountId, string qsid, string wtid)
        {
            // FTDC is handled by KsftParse. The default branch would give CtpParse to any other
            // type, but the support check in ParseSettlement lets only the four listed types
            // through.
            SettlementParse result;
            switch (type)
            {
                case CounterType.UFX:
                    result = new UfxParse(accountId, qsid, wtid);
                    break;
                case CounterType.FTDC:
                    result = new KsftParse(accountId, qsid, wtid);
                    break;
                case CounterType.FIX:
                    result = new FixParse(accountId, qsid, wtid);
                    break;
                case CounterType.CTP:
                default:
                    result = new CtpParse(accountId, qsid, wtid);
                    break;
            }

            return result;
        }

        #region IDisposable

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Nulling the field after disposal means a later ParseSettlement call loads a
                    // new wrapper instead of using the disposed one.
                    _luaWrap?.Dispose();
                    _luaWrap = null;
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
