/*
 * Keeps at most one trade settings window at a time. GetInstance creates it on the first call, or
 * after the previous one has closed, because the Closed handler clears the static field. The
 * window wraps a SettingPageWidget built for the account passed on that creating call, and later
 * calls ignore their account argument. GotoPage shows the window over an owner and opens a section
 * other than Basic when one is asked for.
 */
namespace Flight.FutureTrader
{
    using Flight.Base;
    using Hevo;
    using Hevo.Sdk;
    using System;
    using System.Windows;

    /// <summary>
    /// 交易设置窗口
    /// </summary>
    public class SettingPageWindow : Hevo.CompositeControl.TradeWindow
    {
        static SettingPageWindow _instance;
        SettingPageWidget _settingPage;

        public static SettingPageWindow GetInstance(BrokerAccount account)
        {
            if (_instance == null)
            {
                _instance = new SettingPageWindow(account);
            }

            return _instance;
        }

        private SettingPageWindow(BrokerAccount account) : base(false)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Height = 560;
            Width = 600;

            SetTitleContent("交易设置");
            Title = "交易设置";

            _settingPage = new SettingPageWidget(account);
            Content = _settingPage;


            this.EnableEscapeQuit();

            HideMaxAndMinBtn();

            this.Closed += OnWindowClosed;
        }

        void OnWindowClosed(object sender, EventArgs e)
        {
            // Without this reset, GetInstance would keep returning a window that has already
            // closed, and WPF cannot show a closed window again.
            _instance = null;
        }

        public void GotoPage(Window ownerWindow = null, SettingType settingType = SettingType.Basic)
        {
            // 无交易单元直接返回
            if (TradeCenter.TradeCallerManager.GetTradeCallersCount() == 0)
                return;

            Owner = ownerWindow ?? Application.Current.MainWindow;
            Show();

            if (settingType != SettingType.Basic)
                _settingPage.OpenSet(settingType);
        }
    }
}
