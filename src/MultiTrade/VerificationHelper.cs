/*
 * Runs an action only for a non-guest session; a guest is instead shown a prompt that offers to
 * log in.
 */
using Flight.FutureTrader.Controls;
using System;

namespace Flight.FutureTrader.MultiTrade
{
    public class VerificationHelper
    {
        /// <summary>
        /// 校验游客模式
        /// </summary>
        /// <param name="action">非游客时执行的操作</param>
        public static void VerificationGuest(Action action)
        {
            // A guest never reaches the action. Choosing login only stores the IsShowMulitAccount
            // flag and sends the login request, and cancelling does nothing.
            if (Ths.Sdk.NewProtocol.CurrentToken.IsGuest)
            {
                var isYes = MessageShow.ShowWarn("创建交易组需要先登录同花顺账号", "登录",
                    "取消", "提示", System.Windows.Application.Current.MainWindow, null, MessageBoxButtonType.KeepGoWithNoTipImage);
                if (isYes)
                {
                    Hevo.Sdk.FuncGuideConfigManager.instance.SetValue("IsShowMulitAccount", "True");
                    API.ApiController.Instance.SendAsync(API.MsgType.TradeShowLogin);
                }
                return;
            }
            action?.Invoke();
        }
    }
}
