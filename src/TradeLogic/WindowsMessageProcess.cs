/*
 * Maps window types to handlers that open, close or toggle trading windows on the WPF UI thread.
 * HevoMessageProcess reads ActionList and passes true, null or false for show, toggle and close.
 * The login handler honours close and otherwise toggles visibility, while the multi-account
 * handler toggles whatever value it gets.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Flight.API;
using Flight.FutureTrader.MultiTrade;
using Flight.Sdk;

namespace Flight.FutureTrader.TradeLogic
{
    class WindowsMessageProcess:UIElement
    {
        /// <summary>
        /// Only MultiAccount and login are registered; a lookup for any other window type finds
        /// nothing and the request is ignored.
        /// </summary>
        public Dictionary<WindowType, Action<bool?>> ActionList = new Dictionary<WindowType, Action<bool?>>();

        public WindowsMessageProcess()
        {
            ActionList.Add(WindowType.MultiAccount, MultiAccountWindow);
            ActionList.Add(WindowType.login, LoginWindow);
        }

        /// <summary>
        /// 多账户主界面
        /// </summary>
        internal void MultiAccountWindow(bool? showOrClose)
        {
            // Dispatcher.BeginInvoke does not block the caller; ShowDialog does not return until
            // the window closes.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Guest verification gates the action. showOrClose is not read, so a show request
                // closes an already open multi-account window.
                VerificationHelper.VerificationGuest(() =>
                {
                    var window = AppManager.GetInstance().GetOpenedWin<MultiAccountWindow>();
                    if (window == null)
                    {
                        // The statistic is sent only when a new window is opened.
                        CbasCenter.SendCbas(4354, FKeyInput.Null, FMouseInput.Null, "交易", "期货交易", "交易组管理");
                        window = new MultiAccountWindow();
                        window.ShowDialog();

                    }
                    else
                    {
                        //关闭窗口
                        window.Close();
                    }
                });
                 
            }));
        }

        /// <summary>
        /// 终端模式登录窗口
        /// </summary>
        /// <param name="showOrClose">false强制关闭窗口,其他值切换显示或隐藏</param>
        private void LoginWindow(bool? showOrClose)
        {
            // Invoke runs synchronously on the UI thread, so the caller waits until the change is
            // made, unlike MultiAccountWindow.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var window = AppManager.GetInstance().GetOpenedWin<LoginWindow>();
                // With no login window open nothing happens; this handler never creates one.
                if (window == null) { return; }
                if (showOrClose == false)
                    window.Close();
                else
                {
                    if (window.Visibility == Visibility.Hidden || window.Visibility == Visibility.Collapsed)
                    {
                        // A hidden window that has not finished loading is left hidden.
                        if (!window.IsLoaded) return;
                        window.Visibility = Visibility.Visible;
                    }

                    else
                    {
                        window.Visibility = Visibility.Hidden;
                    }

                }

            }));
        }

        private void CFMMCWindow(bool? showOrClose)
        {
            // Toggles: opens a window for the main caller's account when none is open and closes
            // the open one otherwise; showOrClose is not read.
            var window = AppManager.GetInstance().GetOpenedWin<CFMMCWindow>();
            if(window==null)
            {
                window = new CFMMCWindow(TradeCenter.TradeCallerManager.Main.BrokerAccount);
                window.Show();
            }
            else
            {
                window.Close();
            }
        }

        private void TradeMainWindow(bool? showOrClose)
        {
            var tradeWindow = AppManager.GetInstance().TradeMainWindow;
            
        }

        private void SettlementAndPasswordWindow(bool? showOrClose)
        {
            // Same toggle for the settlement and password window, owned by ParentWindow; with no
            // main caller it gets a null account.
            var window = AppManager.GetInstance().GetOpenedWin<SettleQryAndMfyPwdWindow>();
            if (window == null)
            {
                window = new SettleQryAndMfyPwdWindow(AppManager.GetInstance().ParentWindow, TradeCenter.TradeCallerManager.Main?.BrokerAccount);
                window.Show();
            }
            else
            {
                window.Close();
            }
        }

        /// <summary>
        /// 银期转账
        /// </summary>
        /// <param name="showOrClose"></param>
        private void BankBrokerWindow(bool? showOrClose)
        {
            // Same toggle, owned by ParentWindow and given the main caller's account or null.
            var win = AppManager.GetInstance().GetOpenedWin<TranferAccountWindow>();
            if (win == null)
            {
                win = new TranferAccountWindow(AppManager.GetInstance().ParentWindow, TradeCenter.TradeCallerManager.Main?.BrokerAccount);
                win.Show();
            }
            else
            {
                win.Close();
            }
        }

        private void OrderBox(bool? showOrClose)
        {

        }


    }
}
