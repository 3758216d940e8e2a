/*
 * Locks trading after a period without user input, but only while more than one trade caller is
 * logged in and the lock setting is on. A single instance drives the checks, and
 * FirstLoginVerification creates it after the first successful pass through the lock window. The
 * instance follows DateTimeService ticks and TraderChanged events, adding and removing its
 * DateTimeChange handler. The lock state is static: callers read IsLock and
 * IsFirstLoginMulitAccout, LockTrade and UnlockTrade announce changes, and the lock is cleared
 * only through OpenLockWindow.
 */
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCenter;
using Hevo.Sdk;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Flight.FutureTrader.MultiTrade
{
    public class TradeLockManager : IDisposable
    {

        private static readonly object _lockhelper = new object();
        /// <summary>
        /// While this is true, DateTimeChange does nothing. Only a successful OpenLockWindow clears
        /// it.
        /// </summary>
        private static bool _isFirstLoginMulitAccout = true;
        /// <summary>
        /// DateTimeChange sets this when the idle limit is passed, and OpenLockWindow clears it.
        /// While it is true, no further lock checks run.
        /// </summary>
        private static bool _isLock = false;
        private static TradeLockManager _tradeLockHelper;

        /// <summary>
        /// 解锁事件
        /// </summary>
        public static event Action UnlockTrade;
        /// <summary>
        /// 锁屏事件
        /// </summary>
        public static event Action LockTrade;
        /// <summary>
        /// 交易锁定状态
        /// </summary>
        public static bool IsLock { get { return _isLock; } }
        /// <summary>
        /// 是否第一次登录多账户码
        /// </summary>
        public static bool IsFirstLoginMulitAccout { get { return _isFirstLoginMulitAccout; } }

        /// <summary>
        /// 交易锁
        /// </summary>
        private TradeLockManager()
        {
            // The tick handler is attached here only when the lock setting reads "true". Unlike
            // the later updates, this step does not check the trade caller count.
            if (personal_center.instance.GetValue("basic_set/trade_safe/lock_trade") == "true")
            {
                DateTimeService.DataTimeChange += DateTimeChange;
            }
            TradeCallerManager.TraderChanged += Trader_TradeCallerChanged;
        }
        /// <summary>
        /// 创建对象
        /// </summary>
        private static TradeLockManager CreateInstance()
        {
            // This is double-checked locking. The outer test skips the lock once an instance
            // exists, and the inner test stops two threads that both saw null from each creating
            // one.
            if (_tradeLockHelper == null)
            {
                lock (_lockhelper)
                {
                    if (_tradeLockHelper == null)
                    {
                        _tradeLockHelper = new TradeLockManager();
                    }
                }
            }
            return _tradeLockHelper;
        }


        /// <summary>
        /// 修改交易锁定时间
        /// </summary>
        private void UpdateTradeLockStatus(bool isOpen)
        {
            if (isOpen)//开启
            {
                // Removing before adding keeps at most one subscription, so repeated calls do not
                // make DateTimeChange run several times per tick.
                DateTimeService.DataTimeChange -= DateTimeChange;
                if (TradeCallerManager.GetTradeCallersCount() > 1)
                {
                    DateTimeService.DataTimeChange += DateTimeChange;
                }
            }
            else
            {
                DateTimeService.DataTimeChange -= DateTimeChange;
            }

        }
        /// <summary>
        /// 当交易账户发生变化的时候  也会重置锁定时间
        /// </summary>
        private void Trader_TradeCallerChanged(BrokerAccount brokerAccount, bool loginStatus)
        {


            // The same rule is applied again on every login change. For example, with the setting
            // on, a second logged-in caller keeps the checks running and a drop back to one stops
            // them.
            if (personal_center.instance.GetValue("basic_set/trade_safe/lock_trade") == "true" && TradeCallerManager.GetTradeCallersCount() > 1)
            {
                DateTimeService.DataTimeChange -= DateTimeChange;
                DateTimeService.DataTimeChange += DateTimeChange;
            }
            else
            {
                DateTimeService.DataTimeChange -= DateTimeChange;
            }
        }



        /// <summary>
        /// 倒计时修改
        /// </summary>
        private void DateTimeChange(DateTime dateTime)
        {
            // Ticks are ignored before the first lock-window pass and while trading is already
            // locked.
            if (_isFirstLoginMulitAccout || _isLock)
            {
                return;
            }
            // The idle check runs on the application dispatcher at Background priority.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // The setting is multiplied by 60 * 1000, so 5 becomes 300000, and the lock fires
                // once OS.GetLastInputTime returns more than that. A null setting converts to 0,
                // so any positive return locks.
                int lockTradeTime = Convert.ToInt32(personal_center.instance.GetValue("basic_set/trade_safe/lock_trade_time"));
                if (OS.GetLastInputTime() > lockTradeTime * 60 * 1000)
                {
                    _isLock = true;
                    LockTrade?.Invoke();
                }
            }));

        }
        /// <summary>
        /// 第一次登录多账户码的时候交易锁
        /// </summary>
        public static bool FirstLoginVerification()
        {
            // On the first call the lock window must succeed before the instance is created. Later
            // calls return true without showing anything.
            if (TradeLockManager.IsFirstLoginMulitAccout)
            {
                if (TradeLockManager.OpenLockWindow())
                {
                    var _tradeLockHelper = TradeLockManager.CreateInstance();
                    return true;
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// 设置窗口
        /// </summary>
        /// <returns>设置成功返回true</returns>
        public static bool OpenLockWindow()
        {
            TradeLockWindow tradeLockView = new TradeLockWindow();
            tradeLockView.Topmost = true;
            // Only an explicit true result unlocks. A false or null result leaves both flags as
            // they were.
            bool? result = tradeLockView.ShowDialogWithLayer();
            if (result == true)
            {
                _isFirstLoginMulitAccout = false;
                _isLock = false;
                UnlockTrade?.Invoke();
                return true;
            }
            return false;
        }


        /// <summary>
        /// 交易锁设置开启关闭
        /// </summary>
        public static void TradeLockStatusChange(bool isOpen)
        {
            // Before FirstLoginVerification has created the instance, a toggle does nothing, not
            // even the report.
            if (_tradeLockHelper != null)
            {
                _tradeLockHelper.UpdateTradeLockStatus(isOpen);
                CbasCenter.SendCbas(4370, FKeyInput.MOUSE, FMouseInput.UNKNOWN, "交易安全", "软件锁定", "交易锁" + (isOpen ? "开启" : "关闭"));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes both handlers the instance may hold. Removing a handler that was never added has
        /// no effect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DateTimeService.DataTimeChange -= DateTimeChange;
            TradeCallerManager.TraderChanged -= Trader_TradeCallerChanged;

        }
    }
}
