/*
 * Logs a batch of broker accounts in concurrently and reports progress through events, ending with
 * a single LoginComplete that carries the failed accounts and their messages. LoginAccounts drops
 * accounts that already have a suitable caller and records the rest in _waitingAccounts. It loads
 * company data and, for several accounts, variety and contract data, then starts one LoginTrader
 * per account. Accounts leave the waiting list through the failure branch in LoginAccounts or
 * through the Inited and LoginSucceed handlers. Whichever path empties the list first raises
 * LoginComplete, and IsComplete stops a second raise.
 */
using Flight.Api.CtpApi;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.TradeLogic;
using Flight.Sdk;
using Flight.Sdk.Business;
using Flight.TradeCenter;
using Flight.TradeCenter.Strategy;
using Privotec.Sdk.WidgetMgmt.Command;
using Jalsavan.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// 交易账户登录管理
    /// </summary>
    public class TradeLoginManager
    {
        /// <summary>
        /// Set once LoginComplete has been raised for the current batch, and reset in LoginAccounts
        /// before the logins start.
        /// </summary>
        private bool IsComplete;
        public event Action<Dictionary<BrokerAccount, string>> LoginComplete;
        public event Action<BrokerAccount> LoggingIn;
        public event Action<BrokerAccount> LoginSuccess;
        public event Action<BrokerAccount, string> AccountLoginFailed;

        private List<BrokerAccount> _waitingAccounts = new List<BrokerAccount>();
        /// <summary>
        /// Maps each failed account to its error message and is passed as is to LoginComplete.
        /// </summary>
        private Dictionary<BrokerAccount, string> _failedLoginAccounts = new Dictionary<BrokerAccount, string>();
        /// <summary>
        /// Static, so every TradeLoginManager instance shares this one lock.
        /// </summary>
        private static object _objLock = new object();
        /// <summary>
        /// Returns false when verification fails or no account needs a login. Otherwise it returns
        /// true once the per-account logins are started, and results arrive later through the
        /// events.
        /// </summary>
        public async Task<bool> LoginAccounts(List<BrokerAccount> accounts, bool addAccount = false)
        {
            if (!TradeLockManager.FirstLoginVerification())
                return false;

            // Both collections are reset per call, so a new call discards whatever an earlier
            // batch left.
            _waitingAccounts.Clear();
            _failedLoginAccounts.Clear();

            var loginTradeAccounts = accounts.FindAll(o =>
            {
                var caller = TradeCallerManager.Get(o);
                // Skips an account that already has a caller unless it is the main account and its
                // caller lacks StatusCheck. A non-main account with any caller is skipped, while
                // the main account whose caller lacks StatusCheck is logged in again.
                if (caller != null && (o != TradeCallerManager.Main?.BrokerAccount || caller.UseMembers.Contains(UseTraderMember.StatusCheck)))
                    return false;
                return true;
            });
            if (loginTradeAccounts == null || loginTradeAccounts.Count == 0)
                return false;

            _waitingAccounts.AddRange(loginTradeAccounts);
            
            if (CompanyCollection.Companies == null)
            {
                await QuerySupport.InitCompany();
            }

            // With several accounts, variety and contract data are loaded once for the distinct
            // counter types before the logins start. Accounts with no counter found add no type.
            if (loginTradeAccounts.Count > 1)
            {
                List < CounterType > couterTypes = new List<CounterType> ();
                loginTradeAccounts.ForEach(r =>
                {
                    var counter = CompanyCollection.GetCounter(r);
                    if(counter != null && !couterTypes.Contains(counter.CounterType))
                    {
                        couterTypes.Add(counter.CounterType);
                    }
                });
                var loginTrader = new LoginTrader();
                await loginTrader.InitVarietyAndContract(null, couterTypes);
            }

            int count = 0;
            IsComplete = false;
            Parallel.ForEach(loginTradeAccounts, new ParallelOptions() { MaxDegreeOfParallelism = 3 }, async account =>
            {
                // Each account gets its own LoginTrader, whose Inited and LoginSucceed events feed
                // the handlers below.
                var loginTrader = new Flight.FutureTrader.TradeLogic.LoginTrader();

                loginTrader.Inited += Login_Inited;
                loginTrader.LoginSucceed += Login_LoginSucceed;
                LoggingIn?.Invoke(account);

                var result = await loginTrader.BeginLogin(account, account.ApiID, UseTraderMember.StatusCheck, addAccount);
                // Counts finished BeginLogin calls, and the completion check below runs only once
                // the count equals the number of accounts started.
                count++;
                if (result.IsError)
                {
                    if (account != null)
                    {
                        lock (_objLock)
                        {
                            // A failed account moves from the waiting list into the failure map
                            // under the shared lock.
                            _waitingAccounts?.Remove(account);
                            _failedLoginAccounts?.Add(account, result.ErrorMsg);
                            AccountLoginFailed?.Invoke(account, result.ErrorMsg);
                        }
                    }
                    result.Data?.Dispose();
                }
                if (count == loginTradeAccounts.Count)
                {
                    // This path raises LoginComplete when the last outstanding account ends in
                    // failure.
                    if (_waitingAccounts != null && _waitingAccounts.Count == 0 && !IsComplete)
                    {
                        IsComplete = true;
                        LoginComplete?.Invoke(_failedLoginAccounts);
                    }
                }
            });
            return true;
        }

        /// <summary>
        /// Runs when a LoginTrader succeeds. LoginSuccess is raised outside the lock and after any
        /// LoginComplete, so LoginComplete subscribers hear of the batch end before the last
        /// account's LoginSuccess.
        /// </summary>
        private void Login_LoginSucceed(TradeCaller obj)
        {
            lock (_objLock)
            {
                if (_waitingAccounts.Contains(obj.BrokerAccount))
                {
                    _waitingAccounts.Remove(obj.BrokerAccount);
                }
                if (_waitingAccounts.Count == 0 && !IsComplete)
                {
                    IsComplete = true;
                    LoginComplete?.Invoke(_failedLoginAccounts);
                }
            }
            LoginSuccess?.Invoke(obj.BrokerAccount);
        }

        /// <summary>
        /// Runs when a LoginTrader finishes initialising. On error the failure is recorded only
        /// while the account is still waiting. The account is then removed either way, and
        /// LoginComplete is raised if the list is now empty.
        /// </summary>
        private void Login_Inited(ResultInfo<TradeCaller> obj)
        {
            lock (_objLock)
            {
                if (obj.IsError)
                {
                    if (_waitingAccounts.Contains(obj.Data.BrokerAccount))
                    {
                        _failedLoginAccounts.Add(obj.Data.BrokerAccount, obj.ErrorMsg);
                        AccountLoginFailed?.Invoke(obj.Data.BrokerAccount, obj.ErrorMsg);
                    }
                }
                if (_waitingAccounts.Contains(obj.Data.BrokerAccount))
                {
                    _waitingAccounts.Remove(obj.Data.BrokerAccount);
                }
                if (_waitingAccounts.Count == 0 && !IsComplete)
                {
                    IsComplete = true;
                    LoginComplete?.Invoke(_failedLoginAccounts);
                }
            }
        }
    }
}
