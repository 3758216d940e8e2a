/*
 * Logs a broker account into its futures counter and finishes session setup once contracts are
 * ready. BeginLogin either reuses a caller already held by TradeCallerManager or builds a
 * TradeCaller from the company, counter and API address settings, loads certificate and auth files
 * and calls Init. On success it replaces the shared quote adapter. Completion runs through
 * Adapter_HasInited, which confirms settlement, registers a condition or stop-order server, adds
 * the caller to TradeCallerManager and raises LoginSucceed. A static set of in-progress accounts,
 * shared by all instances, rejects a second login for an account until the first ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flight.API;
using Flight.Base;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.Cbas;
using Hevo.Common;
using Ths.Sdk;
using Ths.Sdk.NewProtocol;
using Flight.FutureTrader.MultiTrade;
using Hevo.CompositeControl;
using Hevo.UI.Controls;
using Hevo.Util;

namespace Flight.FutureTrader.TradeLogic
{
    internal class LoginTrader
    {
        /// <summary>
        /// Used as a concurrent set: keys are accounts with a login in progress and the string
        /// value is never read. Being static, it blocks duplicate logins across every LoginTrader
        /// instance.
        /// </summary>
        private static ConcurrentDictionary<BrokerAccount, string> _loggingBrokerAccounts = new ConcurrentDictionary<BrokerAccount, string>();

        /// <summary>
        /// 判断账户是否正在登录
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static bool IsAccoutLogging(BrokerAccount account)
        {
            // True from the moment BeginLogin marks the account until a failure path or
            // Adapter_HasInited releases it.
            if (_loggingBrokerAccounts.ContainsKey(account))
                return true;
            return false;
        }

        /// <summary>
        /// Called on every path that ends a login attempt after the in-progress check marks the
        /// account, so the account can be logged in again later.
        /// </summary>
        private void RemoveBrokerAccount(BrokerAccount account)
        {
            // Removing an account that is not marked does nothing.
            if (_loggingBrokerAccounts.ContainsKey(account))
            {
                string value;
                _loggingBrokerAccounts.TryRemove(account, out value);
            }
        }

        private void AddLoggingAccount(BrokerAccount account)
        {
            // Adding an account that is already marked does nothing, so the set holds each account
            // at most once.
            if (!_loggingBrokerAccounts.ContainsKey(account))
            {
                _loggingBrokerAccounts.TryAdd(account, "");
            }
        }




        /// <summary>
        /// Inited reports the contract-initialization outcome, success or failure; LoginSucceed
        /// fires once the caller is usable, including when an existing caller is reused.
        /// </summary>
        public event Action<ResultInfo<TradeCaller>> Inited;
        public event Action<TradeCaller> LoginSucceed;

        /// <summary>
        /// Per-login state set by BeginLogin and read later by Adapter_HasInited,
        /// InitVarietyAndContract and RegisterConditionServer, so a second BeginLogin on the same
        /// instance replaces what those methods see.
        /// </summary>
        public TradeCaller _adapter;
        private ICompany _company;
        private Counter _counter;


        /// <summary>
        /// 用于登录
        /// </summary>
        public async Task<ResultInfo<TradeCaller>> BeginLogin(BrokerAccount account,int apiInfoID, UseTraderMember userMember, bool checkAccess = true)
        {
            APMTradeLogin.MarkLoginStep(TradeLoginStep.OpenTradeLoginAndStart);
            var trade = TradeCallerManager.Get(account);
            // An existing caller for the account is shared: the same member twice is rejected, a
            // new member is added and success is reported at once, with no marking and no network
            // step.
            if (trade != null)
            {
                if (trade.UseMembers.Contains(userMember))
                {
                    ResultInfo<TradeCaller> result = new ResultInfo<TradeCaller>(-1, "该账号已登录");
                    return result;
                }
                trade.UseMembers.Add(userMember);
                LoginSucceed?.Invoke(trade);
                return new ResultInfo<TradeCaller>(0, "OK", trade);
            }
            // TryAdd is the atomic in-progress check; it fails while another login for the same
            // account holds the mark. From here on, each early return releases the mark.
            if (!_loggingBrokerAccounts.TryAdd(account, ""))
            {
                ResultInfo<TradeCaller> result = new ResultInfo<TradeCaller>(-1, "该账户正在登录,请勿重复登录");
                return result;
            }
            // A counter is found only through its company, so a non-null counter below implies a
            // non-null company.
            var company = CompanyCollection.Companies.Find(x => x.CompanyID == account.CompanyID);
            var counter = company?.CounterList.Find(x => x.CounterID == account.CounterID);
            if (counter == null)
            {
                RemoveBrokerAccount(account);
                ResultInfo<TradeCaller> result = new ResultInfo<TradeCaller>(-1, "获取柜台信息失败");
                return result;
            }
            if (counter.ApiInfos == null || counter.ApiInfos.Count == 0)
            {
                RemoveBrokerAccount(account);
                ResultInfo<TradeCaller> result = new ResultInfo<TradeCaller>(-1, "获取柜台地址信息失败");
                return result;
            }
            // Cross-account use needs condition-order support, checked from the cached flag first
            // and then by asking the server, and is refused for CTP counters whatever that result.
            if (checkAccess && userMember == UseTraderMember.CrossAccount)
            {
                if (!TradeHelper.SupportCondiOrder(account))
                {
                    var supportCondi = await TradeHelper.SupportCondition(company, counter, account).ConfigureAwait(false);
                    if (supportCondi.IsError)
                    {
                        RemoveBrokerAccount(account);
                        ResultInfo<TradeCaller> result = new ResultInfo<TradeCaller>(-1, "该账号期商暂不支持条件单，无法添加多账户");
                        return result;
                    }
                }
                if (counter.CounterType == CounterType.CTP)
                {
                    RemoveBrokerAccount(account);
                    ResultInfo<TradeCaller> result = new ResultInfo<TradeCaller>(-1, "该账号期商暂不支持多账户");
                    return result;
                }
            }

            _company = company;
            _counter = counter;

            // Uses the requested API entry and falls back to the counter's first entry when the ID
            // is not found; ApiInfos is known to be non-empty here.
            var apiInfo = counter.ApiInfos.Find(x => x.ApiID == apiInfoID);
            apiInfo = apiInfo ?? counter.ApiInfos.FirstOrDefault();
            //TradeAdapterCfg结构体的变量设置
            TradeAdapterCfg adapterCfg = new TradeAdapterCfg()
            {
                CompanyID = company.CompanyID,
                Address = apiInfo.TradeIP,
                BrokerAccount = account.AccountID?.Trim(),
                Password = account.Password?.Trim(),
                BrokerID = counter.BrokerID,
                BrokerName = counter.CounterName,
                IP = FlightHelpers.GetLocalIP(),
                Mac = Utility.GetMacAddress(),
                AppID = string.IsNullOrEmpty(company.AppID) ? "YOUR_APP_ID" : company.AppID,
                AuthCode = counter.AuthCode,
                AuthFile = counter.AuthFile,
                EntrustWay = counter.EntrustWay,
                PIN = account.PIN?.Trim(),
            };

            // Every other API entry becomes a failover address: with entries 1, 2 and 3 and entry
            // 2 chosen, OtherAddresses holds the trade IPs of entries 1 and 3.
            var backupAddress = counter.ApiInfos.FindAll(x => x.ApiID != apiInfo.ApiID);
            if (backupAddress != null && backupAddress.Count > 0)
                adapterCfg.OtherAddresses = backupAddress.Select(x => x.TradeIP).ToList();

            #region AdapterCFG

            // HasInited is subscribed before Init runs, so the adapter's init notification can
            // reach Adapter_HasInited.
            _adapter = new TradeCaller(userMember);
            _adapter.Load(counter.CounterType, account);
            _adapter.HasInited += Adapter_HasInited;
            _adapter.AdapterCfg = adapterCfg;
            _adapter.AdapterCfg.IsInnerUser = InnerUser.IsInner();
            // TradeAdapterCfgEx is created even when the counter has no extension, so
            // RegisterConditionServer finds it non-null for callers built here.
            _adapter.AdapterCfg.TradeAdapterCfgEx = new TradeAdapterCfgEx() { };

            if (counter.Extension != null)
            {
                _adapter.AdapterCfg.TradeAdapterCfgEx.SafeMode = counter.Extension.SafeMode;
                _adapter.AdapterCfg.TradeAdapterCfgEx.CommunicatePwd = counter.Extension.Password;
                _adapter.AdapterCfg.TradeAdapterCfgEx.ConnectUser = _counter.Extension.ConnectUser;
                _adapter.AdapterCfg.TradeAdapterCfgEx.ConnectPassword = _counter.Extension.ConnectPassword;
                _adapter.AdapterCfg.TradeAdapterCfgEx.PszAppName = _counter.Extension.PszAppName;
                _adapter.AdapterCfg.TradeAdapterCfgEx.PszVersion = _counter.Extension.PszVersion;
                _adapter.AdapterCfg.TradeAdapterCfgEx.PszUser = _counter.Extension.PszUser;
                _adapter.AdapterCfg.TradeAdapterCfgEx.PszWTFS = _counter.Extension.PszWTFS;
                _adapter.AdapterCfg.TradeAdapterCfgEx.SourceFBDM = _counter.Extension.SourceFBDM;
                _adapter.AdapterCfg.TradeAdapterCfgEx.DestFBDM = _counter.Extension.DestFBDM;
            }
            // IsFens is taken from the chosen API entry and is only switched on here.
            if (apiInfo.IsFens)
                _adapter.AdapterCfg.TradeAdapterCfgEx.IsFens = true;

            #endregion

            if (!string.IsNullOrWhiteSpace(counter.CertFile))
            {
                //加载国密根证书
                bool loadCertRet = await QuerySupport.LoadCertFile(counter.CertFile, company.CompanyID, apiInfo.TradeIP);
                // A certificate load failure releases the account before returning error -1.
                if (!loadCertRet)
                {
                    RemoveBrokerAccount(account);
                    ResultInfo<TradeCaller> result = new ResultInfo<TradeCaller>(-1, "加载国密根证书失败");
                    return result;
                }
            }

            // Already marked at the in-progress check above. Each failure path must call
            // RemoveBrokerAccount or the account stays blocked.
            AddLoggingAccount(account);

            // 登陆
            ResultInfo loginState = await ReqLogin(_adapter, adapterCfg).ConfigureAwait(false);
            // Error 0 means Init succeeded, not that login is finished: the account stays marked
            // until Adapter_HasInited runs. The returned result carries _adapter in both cases.
            if (loginState.ErrorNo == 0)
            {
                InitQuotor(_adapter, counter, apiInfo);//login tradinit 时直接init Quotor
                APMTradeLogin.TradeLoginSuccess(CurrentToken.Info.UserID, company.CompanyName, counter.CounterName);
            }
            else
            {
                RemoveBrokerAccount(account);
                APMTradeLogin.TradeLoginFailed(CurrentToken.Info.UserID, "ReqLogin", loginState.ErrorNo.ToString(), loginState.ErrorMsg, company, counter, adapterCfg.Address);
            }
            return new ResultInfo<TradeCaller>(loginState.ErrorNo, loginState.ErrorMsg, _adapter);
        }




        private async Task<ResultInfo> ReqLogin(TradeCaller trade, TradeAdapterCfg cfg)
        {
            // The auth file is loaded before Init; if it fails, error -1 is returned and Init is
            // not called.
            bool ret = await QuerySupport.LoadAuthFile(cfg.AuthFile);
            if (!ret)
                return new ResultInfo(-1, "认证文件加载失败！");
            var initRet = await trade.Init().ConfigureAwait(false);
            if (initRet.ErrorNo == 0)
            {
                APMTradeLogin.MarkLoginStep(TradeLoginStep.TradeInitOk);
                // The returned task is not awaited, so ReqLogin returns right after Init while
                // variety and contract loading goes on.
                InitVarietyAndContract(trade).ConfigureAwait(false);
            }
            return initRet;
        }

        /// <summary>
        /// TradeInit 之后调用,用于加载 行情品种
        /// </summary>
        /// <returns></returns>
        public async Task InitVarietyAndContract(TradeCaller trade,List<CounterType> counterTypes=null)
        {
            // Both capabilities default to true. They are narrowed from counterTypes when no trade
            // is given, or from the current login's counter; with a trade but no stored counter
            // they stay true.
            bool supportOption = true;
            bool supportArbitrage = true;
            if (trade == null)
            {
                supportArbitrage = TradeHelper.SupportArbitrage(counterTypes);
                supportOption = TradeHelper.SupportOption(counterTypes);
            }
            else if (_counter != null)
            {
                List<CounterType> counters = new List<CounterType>() { _counter.CounterType };
                supportArbitrage = TradeHelper.SupportArbitrage(counters);
                supportOption = TradeHelper.SupportOption(counters);
            }

            // Variety loading starts at once. It is awaited, and contracts built from quotes, only
            // when there is no trade or the trade takes contracts from Hevo. A non-null trade is
            // then completed through Adapter_HasInited with the load result; otherwise this method
            // does not complete the login.
            var initTask = QuerySupport.InitVariety(supportOption, supportArbitrage);
            if (trade == null || trade.IsGetContractInfosFromHevo())
            {
                await initTask;
                var suc = await QuerySupport.InitTradeContractInfosByQuotesAsync(supportOption, supportArbitrage).ConfigureAwait(false);
                if (trade!=null)
                {
                    APMTradeLogin.MarkLoginStep(TradeLoginStep.CacheContractsInitFinished);
                    Adapter_HasInited(trade.BrokerAccount,suc);
                }
            }
        }

        /// <summary>
        /// login中init quotor
        /// </summary>
        /// <param name="counter"></param>
        /// <param name="tradeCaller"></param>
        private void InitQuotor(TradeCaller tradeCaller, Counter counter, ApiInfo apiInfo)
        {
            // SDK products skip quote setup entirely.
            if (ApiController.Instance.productType == ProductType.Sdk)
                return;

            var tradeAdapterCfg = tradeCaller.AdapterCfg;
            // Quote settings reuse the trade account, password and auth file, with the quote IP of
            // the same API entry.
            QuoteAdapterCfg quoteAdapterCfg = new QuoteAdapterCfg()
            {
                Address = apiInfo.QuoteIP,
                BrokerAccount = tradeAdapterCfg.BrokerAccount,
                Auth = tradeAdapterCfg.AuthFile,
                Password = tradeAdapterCfg.Password,
                IsFens = apiInfo.IsFens,
            };
            // 如果使能了安全模式，则需要设置安全模式和安全密钥
            if (counter.Extension != null && counter.Extension.IsQuoteNeedSafeMode)
            {
                quoteAdapterCfg.SafeMode = counter.Extension.SafeMode;
                quoteAdapterCfg.CommuPassword = counter.Extension.Password;
            }
            // QuoteManager holds a single quote adapter, so each successful login disposes the
            // previous one and replaces it.
            if (QuoteManager.Instance.QuoterAdapter != null)
            {
                QuoteManager.Instance.QuoterAdapter.Dispose();
                QuoteManager.Instance.QuoterAdapter = null;
            }

            // A load failure is only logged and does not change the trade login result.
            if (!QuoteManager.Instance.Load(counter.CounterType, quoteAdapterCfg))
            {
                LogHelper.Trade.LogError("InitQuotor Failed!");
            }
        }

        /// <summary>
        /// Being async void, its exceptions reach no caller. It works on _adapter, _company and
        /// _counter; the account argument is used only for release and messages.
        /// </summary>
        private async void Adapter_HasInited(BrokerAccount account, bool initSuccess)
        {
            // On failure the adapter is disposed before Inited reports it, and the account is
            // released so the user can retry.
            if (!initSuccess)
            {
                _adapter?.Dispose();
                Inited?.Invoke(new ResultInfo<TradeCaller>(-1, "初始化合约失败!请检查网络后重试", _adapter));
                RemoveBrokerAccount(account);
                return;
            }

            // Callers that take contracts from Hevo receive the contract list that
            // InitVarietyAndContract built from quotes.
            if (_adapter.IsGetContractInfosFromHevo())
            {
                _adapter.InitAdapterContractInfos(QuerySupport.ContractInfosFromQuotes);
            }

            Inited?.Invoke(new ResultInfo<TradeCaller>(0, "合约初始化完成", _adapter));
            // The account is released only after condition registration and after the caller is
            // registered in TradeCallerManager.
            // Cross-account callers always confirm settlement. Others confirm only when the
            // setting is "true", its default; any other value just queries the confirmation state.
            if (_adapter.UseMembers.First() == UseTraderMember.CrossAccount)
            {
                _adapter.SettlementInfoConfirm();
            }
            else if (SettingManager.Instance.GetValue("Security-AutoComfirmSettlement", "true") == "true")
            {
                _adapter.SettlementInfoConfirm();
            }
            else
            {
                _adapter.GetSettlementInfoConfirm();
            }

            // Condition support is resolved before the caller is registered and announced.
            await InitCondition(_company, _counter, account);

            // The caller is registered in TradeCallerManager before the mark is released, so a
            // retry for the same account finds the existing caller instead of starting a new
            // login.
            TradeCallerManager.AddTradeCaller(_adapter);
            RemoveBrokerAccount(account);

            LoginSucceed?.Invoke(_adapter);
            MessageTip.SetSuccees("登录成功", TradeAccountManager.GetBrokerAccountName(account), null);

            // SetCbas sets CbasCenter.CbasTradeType before these statistics are sent.
            SetCbas(_company, _counter);
            CbasCenter.SendCbas(0, FKeyInput.Null, FMouseInput.Null, "登录成功", _counter?.CounterName);
            CbasCenter.SendCbas(0, FKeyInput.Null, FMouseInput.Null, "登录成功");
            var tradeAccounts = TradeAccountManager.GetAccounts();
            // The extra statistic is sent only when TradeAccountManager lists at least one
            // account, and which one depends on whether any trade group exists.
            if (tradeAccounts.Count > 0)
            {
                if (TradeGroupManager.Groups.Count > 0)
                {
                    CbasCenter.SendCbas(4374, FKeyInput.Null, FMouseInput.Null, "期货交易", "多账户交易", "交易组");
                }
                else
                {
                    CbasCenter.SendCbas(4373, FKeyInput.Null, FMouseInput.Null, "期货交易", "多账户交易");
                }
            }
        }

        private async Task InitCondition(ICompany company, Counter counter, BrokerAccount account)
        {
            LogHelper.Trade.LogInfo(string.Format("Begin Get SupportCondiOrder,companyId:{0},counterId:{1}", company?.CompanyID, counter?.CounterID));
            // The condition-order server is preferred; the stop-order server is queried only when
            // it is unavailable, and with neither available no server is registered.
            var conditionResult = await TradeHelper.SupportCondition(company, counter, account).ConfigureAwait(false);
            ResultInfo<ConditionServerInfo> stopOrderResult = null;
            if (conditionResult.IsError)
            {
                stopOrderResult = await TradeHelper.SupportStopOrder(company, counter, account).ConfigureAwait(false);
            }
            if (conditionResult == null || conditionResult.IsError)
            {
                if (stopOrderResult == null || stopOrderResult.IsError)
                {
                    return;
                }
            }
            // isSDK is true for condition-order addresses and false for stop-order addresses.
            // RegisterConditionServer is called here without await.
            if (!conditionResult.IsError)
            {
                RegisterConditionServer(conditionResult.Data.AddressList, counter, true, account);
            }
            else
            {
                RegisterConditionServer(stopOrderResult?.Data?.AddressList, counter, false, account);
            }
        }

        private async Task RegisterConditionServer(List<string> addressList, Counter counter, bool isSDK, BrokerAccount account)
        {
            // Nothing is registered for an invalid adapter.
            if (!_adapter.IsValid)
            {
                return;
            }

            var cfg = _adapter.AdapterCfg;
            // Without extended settings there is no hardware info to report, so the user is told
            // and registration stops.
            if (cfg.TradeAdapterCfgEx == null)
            {
                NotifyCommands.Instance.InvokePrintLogMessage("采集监管信息失败，无法使用损盈单！", account);
                return;
            }
            var exCfg = cfg.TradeAdapterCfgEx;

            CondiLoginReq loginInfo = new CondiLoginReq()
            {
                client_id = cfg.BrokerAccount,
                trade_password = cfg.Password,
                qsid = counter.OutCompanyID,
                wtid = counter.OutCounterID,
                hardware_info = exCfg.SystemInfo, 
                client_public_ip = _adapter.AdapterCfg.IP,
                client_info = "mac=" + _adapter.AdapterCfg.Mac,
                counter_type = counter.CounterType,
                Account = account,
            };
            // CTP account IDs are left-padded with zeros to 12 characters, e.g. "12345" becomes
            // "000000012345"; longer IDs are unchanged.
            if (counter.CounterType == CounterType.CTP)
                loginInfo.client_id = cfg.BrokerAccount.PadLeft(12, '0');
            if (_adapter.CounterType == CounterType.FEMAS || _adapter.CounterType == CounterType.CTP)
            {
                // FEMAS and CTP send the system info, its integrity value and its result joined by
                // '^', e.g. "info^integrity^result".
                loginInfo.hardware_info = string.Format("{0}^{1}^{2}", exCfg.SystemInfo, exCfg.SysInfoIntegrity, exCfg.SysInfoResult);
            }
            // TORA counters skip the server init step and go on even without addresses; any other
            // counter needs at least one address.
            if (counter.CounterType == CounterType.TORA)
                loginInfo.is_need_init = false;
            else if (addressList == null || addressList.Count == 0)
            {
                LogHelper.Trade.LogError("Condition address is Null");
                return;
            }
            LogHelper.Trade.LogInfo("Begin CondiRequest.Init");
            var error = await CondiRequest.Init(loginInfo, addressList, isSDK, account).ConfigureAwait(false);
            LogHelper.Trade.LogInfo("End CondiRequest.Init " + error);
            // A non-empty error string means CondiRequest.Init failed; it is logged for monitoring
            // and the login itself is not rolled back.
            if (!string.IsNullOrEmpty(error))
            {
                APMBussinessLog.ConditionOrderFailed("RegisterConditionServer", "", error, loginInfo.qsid, counter, loginInfo.client_id, string.Join(",", addressList));
            }
        }

        private void SetCbas(ICompany company, Counter counter)
        {
            // The count already includes the caller added in Adapter_HasInited, so this branch
            // applies from the second login on.
            if (TradeCallerManager.GetTradeCallersCount() > 1)
            {
                CbasCenter.CbasTradeType = string.Empty;
                return;  // 保持之前的多账户统计方式
            }

            // Simulation companies get MoNiSDK, replaced by MoNiContest for that company ID; other
            // companies get SNqh only for that counter name and an empty type otherwise.
            if (CompanyCollection.IsMoNi(company.CompanyID))
            {
                CbasCenter.CbasTradeType = "MoNiSDK";
                if (company.CompanyID == "MoNiContest")
                {
                    CbasCenter.CbasTradeType = "MoNiContest";
                    return;
                }
            }
            else
            {
                if (counter.CounterName == "SNqh")
                {
                    CbasCenter.CbasTradeType = "SNqh";
                    return;
                }
                CbasCenter.CbasTradeType = string.Empty;
            }
        }
    }
}
