/*
 * Routes messages raised by ApiController's OnApiControllerReceiveMsg event to handlers chosen by
 * MsgType. Window show, toggle and close requests go to WindowsMessageProcess by window type. A
 * start message reopens the login or multi-account window with new program arguments. A link-code
 * message refreshes the condition-line window and feeds the trade filter, and a lock message sets
 * the trade lock status. The constructor subscribes to the event and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using Flight.API;
using Flight.FutureTrader.MultiTrade;
using Flight.Sdk;
using Flight.TradeCenter;
using Hevo.Util;
using Ths.Sdk;

namespace Flight.FutureTrader.TradeLogic
{
    class HevoMessageProcess : IDisposable
    {
        /// <summary>
        /// Holds one handler per message type; Dictionary.Add throws on a duplicate key, so each
        /// MsgType can be registered only once.
        /// </summary>
        Dictionary<MsgType, Action<string>> FuncList = new Dictionary<MsgType, Action<string>>();
        WindowsMessageProcess windowsProcess = new WindowsMessageProcess();
        TradeFilter tradeFilter = new TradeFilter();

        public HevoMessageProcess()
        {
            FuncList.Add(MsgType.Msg_CloseWindows, CloseWindow);
            FuncList.Add(MsgType.Msg_ShowHideWindows, ShowOrHiddenWindow);
            FuncList.Add(MsgType.Msg_ShowWindow, ShowWindow);
            FuncList.Add(MsgType.Msg_StartTradeMain, StartTradeMain);
            FuncList.Add(MsgType.Msg_Member_LinkCode, HandleLinkCode);
            FuncList.Add(MsgType.Msg_TradLockerStaus, ChangeTradeLockStaus);
            ApiController.Instance.OnApiControllerReceiveMsg += OnReceiveHevoMsg;
            
        }

        ~HevoMessageProcess()
        {
            ApiController.Instance.OnApiControllerReceiveMsg -= OnReceiveHevoMsg;
        }
        /// <summary>
        /// Message types with no registered handler are silently ignored; the handler receives the
        /// raw message text unchanged.
        /// </summary>
        public void OnReceiveHevoMsg(MsgType msgType,string msg)
        {
            Action<string> action;
            if (FuncList.TryGetValue(msgType, out action))
            {
                action(msg);
            }
        }

        private void ShowWindow(string msg)
        {
            // The message text is the numeric WindowType value, and Convert.ToInt32 throws
            // FormatException on non-numeric text; types missing from ActionList are ignored, and
            // true asks the handler to show.
            WindowType windowType = (WindowType)Convert.ToInt32(msg);
            Action<bool?> windowAction;
            if (windowsProcess.ActionList.TryGetValue(windowType, out windowAction))
            {
                windowAction(true);
            }
        }
        private void ShowOrHiddenWindow(string msg)
        {
            // Passing null asks the window handler to toggle between shown and hidden.
            WindowType windowType = (WindowType)Convert.ToInt32(msg);
            Action<bool?> windowAction;
            if (windowsProcess.ActionList.TryGetValue(windowType, out windowAction))
            {
                windowAction(null);
            }
        }
        private void CloseWindow(string msg)
        {
            // Passing false asks the window handler to close the window.
            WindowType windowType = (WindowType)Convert.ToInt32(msg);
            Action<bool?> windowAction;
            if (windowsProcess.ActionList.TryGetValue(windowType, out windowAction))
            {
                windowAction(false);
            }
        }

        private void StartTradeMain(string msg)
        {
            // Runs asynchronously on the UI dispatcher because it closes and creates windows.
            System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                if (AppManager.GetInstance().GetOpenedWin<LoginWindow>() != null
                    || AppManager.GetInstance().TradeMainWindow != null)
                {
                    // When a login or main trade window is already open, ManualClose decides; a
                    // false result aborts, so the new arguments are dropped and no window changes.
                    if (!AppManager.GetInstance().ManualClose())
                        return;
                }
                // Arguments arrive as one '|'-separated string, e.g. "a|b" becomes ["a", "b"].
                var value = msg.Split('|');
                UserManger.Current.ProgramArgs = value;
                if (UserManger.Current.CurrentStartType == StartType.Adv_MultiAccount)
                {
                    windowsProcess.MultiAccountWindow(true);
                }
                else
                {
                    LoginWindow loginWindow = new LoginWindow();
                    loginWindow.Show();
                }
                
            }));
        }

        /// <summary>
        /// 处理联动消息 行情联动过来
        /// </summary>
        /// <param name="msg"></param>
        private void HandleLinkCode(string msg)
        {
            Code_F code = new Code_F(msg);
            // An unparseable code is logged and discarded before any UI or filter change.
            if (code.IsBad)
            {
                LogHelper.Quote.LogError("trade linkcode error,symbol:" + msg);
                return;
            }
            System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                ChangeConditionLineSetCode(code);
            }));
            // The condition-line refresh is queued whatever the setting, but the code reaches the
            // trade filter only when linking is enabled in SettingCache.
            if (!SettingCache.Instance.IsLinkCode) return;
                tradeFilter.AddApplicationCode(code);
        }

        private void ChangeConditionLineSetCode(Code_F code)
        {
            var account = TradeCallerManager.Main?.BrokerAccount;
            // Only accounts that support condition orders get the refresh; with no main caller the
            // account is null.
            if (TradeHelper.SupportCondiOrder(account))
            {
                var winodw = AppManager.GetInstance().GetOpenedWin<ConditionLineSetWindow>();
                winodw?.ConditionCodeChange();
            }
        }

        private void ChangeTradeLockStaus(string msg)
        {
            var window = AppManager.GetInstance().GetOpenedWin<MultiAccountWindow>();
            // Convert.ToBoolean accepts "True" or "False" in any case and throws FormatException
            // otherwise; the status goes to the open multi-account window, if any, and to
            // TradeLockManager.
            bool status = Convert.ToBoolean(msg);
            window?.SetTradeLockStatus(Convert.ToBoolean(msg));
            TradeLockManager.TradeLockStatusChange(status);
        }

        /// <summary>
        /// Unsubscribing stops ApiController from invoking this instance's handlers; the finalizer
        /// does the same.
        /// </summary>
        public void Dispose()
        {
            ApiController.Instance.OnApiControllerReceiveMsg -= OnReceiveHevoMsg;
        }
    }
}
