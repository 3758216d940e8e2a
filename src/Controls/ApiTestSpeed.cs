/*
 * Measures how quickly each trade address configured on a counter accepts a connection. Start
 * tries the addresses one after another on the calling thread, each through a new TradeCaller.
 * After each attempt it blocks on objLock until Adapter_OnConnected pulses it or 5000 ms pass,
 * then raises ConnectResult. StartAsync instead connects up to ten addresses at once and blocks
 * while polling until the first one reports its address through Adapter_OnConnected1, then returns
 * the matching entry. Both build the adapter's extended settings through GetTradeAdapterCfgEx when
 * the counter has an extension.
 */
using Flight.Base;
using Flight.TradeCenter;
using Flight.TradeCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Flight.FutureTrader.Controls
{
    public class ApiTestSpeed
    {
        /// <summary>
        /// Supplies the address list, counter type, auth file and optional extension used by every
        /// test connection.
        /// </summary>
        private Counter _counter;
        public ApiTestSpeed(Counter counter)
        {
            _counter = counter;
        }

        /// <summary>
        /// Raised by Start once for each address it reaches, with the ApiID, the connect time in
        /// milliseconds or -1 on timeout, and whether that address is the last in the list.
        /// </summary>
        public event Action<int, int, bool> ConnectResult;

        /// <summary>
        /// Set by Stop and checked only before each address, so an attempt already waiting still
        /// finishes its wait of up to 5000 ms.
        /// </summary>
        bool isStop;
        readonly object objLock = new object();
        /// <summary>
        /// Written under objLock by the callback. It lets Start skip the wait when the connection
        /// was reported before Start entered the lock, because a Pulse sent at that point reaches
        /// no waiter.
        /// </summary>
        bool isConnected;

        public void Start()
        {
            isStop = false;
            foreach (var api in _counter.ApiInfos)
            {
                if (isStop)
                {
                    return;
                }
                // FindIndex returns the first entry with this ApiID, so with duplicate IDs the
                // flag is true only if that first match is the final list entry.
                bool isLast = _counter.ApiInfos.FindIndex(o => o.ApiID == api.ApiID) == _counter.ApiInfos.Count - 1;
                using (TradeCaller adapter = new TradeCaller(UseTraderMember.TestApi))
                {
                    adapter.Load(_counter.CounterType);
                    adapter.OnConnected += Adapter_OnConnected;
                    adapter.AdapterCfg = new TradeAdapterCfg()
                    {
                        Address = api.TradeIP,
                        AuthFile = _counter.AuthFile
                    };
                    if (_counter.Extension != null)
                    {
                        adapter.AdapterCfg.TradeAdapterCfgEx = GetTradeAdapterCfgEx(_counter.Extension);
                    }

                    long start = DateTime.Now.Ticks;
                    isConnected = false;
                    // Connect is called outside the lock, so the OnConnected callback can fire
                    // before Start begins waiting; isConnected covers that case.
                    adapter.Connect();
                    lock (objLock)
                    {
                        // Wait returns false only when 5000 ms pass without a pulse, and the
                        // address is then reported as -1.
                        if (isConnected == false && Monitor.Wait(objLock, 5000) == false)
                        {
                            ConnectResult?.Invoke(api.ApiID, -1, isLast);
                            continue;
                        }
                        else
                        {
                            // A tick is 100 ns, so dividing by 10000 gives milliseconds; for
                            // example 1,250,000 elapsed ticks become 125.
                            int diff = (int)(DateTime.Now.Ticks - start) / 10000;
                            ConnectResult?.Invoke(api.ApiID, diff, isLast);
                        }
                    }
                    adapter.OnConnected -= Adapter_OnConnected;
                }
            }
        }



        private void Adapter_OnConnected(BrokerAccount account, string ip)
        {
            lock (objLock)
            {
                isConnected = true;
                Monitor.Pulse(objLock);
            }
        }

        /// <summary>
        /// Adapters opened by the latest StartAsync call, all disposed before it returns.
        /// </summary>
        List<TradeCaller> tradeCallers = new List<TradeCaller>();
        /// <summary>
        /// First address reported by any adapter during StartAsync; empty means none has connected
        /// yet.
        /// </summary>
        string ip = string.Empty;

        public ApiInfo StartAsync()
        {
            tradeCallers = new List<TradeCaller>();
            ip = string.Empty;
            // Only the first ten addresses take part in the race.
            foreach (var api in _counter.ApiInfos.Take(10))
            {
                TradeCaller adapter = new TradeCaller(UseTraderMember.TestApi);
                tradeCallers.Add(adapter);
                adapter.Load(_counter.CounterType);
                adapter.OnConnected += Adapter_OnConnected1;
                adapter.AdapterCfg = new TradeAdapterCfg()
                {
                    Address = api.TradeIP,
                    AuthFile = _counter.AuthFile,
                };
                if (_counter.Extension != null)
                {
                    adapter.AdapterCfg.TradeAdapterCfgEx = GetTradeAdapterCfgEx(_counter.Extension);
                }

                adapter.Connect();
            }

            // Polls every 20 ms for at most 240 rounds, about 4.8 seconds, before giving up.
            int wait = 0;
            while (string.IsNullOrEmpty(ip) == true)
            {
                if (wait >= 20 * 12)
                {
                    break;
                }
                wait++;
                Thread.Sleep(20);
            }
            foreach (var item in tradeCallers)
            {
                item.Dispose();
            }

            // Falls back to the first address when nothing connected in time or the reported
            // address matches no entry, so the list needs at least one entry.
            if (string.IsNullOrEmpty(ip) == true || _counter.ApiInfos.Find(o => o.TradeIP.Equals(ip)) == null)
            {
                return _counter.ApiInfos[0];
            }
            return _counter.ApiInfos.Find(o => o.TradeIP.Equals(ip));
        }

        /// <summary>
        /// Copies the counter's extension settings field by field into a new adapter extension
        /// block. It is called once for each adapter.
        /// </summary>
        private TradeAdapterCfgEx GetTradeAdapterCfgEx(CounterEx counterEx)
        {
            return new TradeAdapterCfgEx()
            {
                SafeMode = counterEx.SafeMode,
                CommunicatePwd = counterEx.Password,
                ConnectUser = counterEx.ConnectUser,
                ConnectPassword = counterEx.ConnectPassword,
                PszAppName = counterEx.PszAppName,
                PszVersion = counterEx.PszVersion,
                PszUser = counterEx.PszUser,
                PszWTFS = counterEx.PszWTFS,
                SourceFBDM = counterEx.SourceFBDM,
                DestFBDM = counterEx.DestFBDM
            };
        }

        /// <summary>
        /// Keeps only the first reported address, so later connections from the other racing
        /// adapters do not change the result.
        /// </summary>
        private void Adapter_OnConnected1(BrokerAccount account, string obj)
        {
            if (string.IsNullOrEmpty(ip))
            {
                ip = obj;
            }
        }

        public void Stop()
        {
            isStop = true;
        }
    }
}
