/*
 * Shows a one-time guide popup for each broker account that offers to turn on buy/sell trade marks
 * on charts. ShowWindow keeps at most one instance in the static _guideWindow. It records the
 * account as shown before displaying the popup, and places it near the bottom-right corner of the
 * main window's working area. The Closed handler clears the static so a later call can open a new
 * popup. The OK button closes the popup and enables trend marks. If candle marks are not yet on
 * for the account, it may show an agreement dialog, then requests the agreement window through
 * ConsoleEvents.
 */
using Flight.Base;
using Flight.FutureTrader.AccountAnalyze;
using Flight.Sdk;
using Flight.Sdk.Business.AccountAnalyze;
using Flight.TradeCenter;
using Hevo.CompositeControl;
using Hevo.Sdk;
using Hevo.Util;
using Ths.Sdk;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Flight.FutureTrader
{
    /// <summary>
    /// BSMarkGuideWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BSMarkGuideWindow : TradeWindow
    {
        /// <summary>
        /// Holds the single live instance; while it is non-null, ShowWindow does nothing.
        /// </summary>
        private static BSMarkGuideWindow _guideWindow = null;
        public BSMarkGuideWindow() : base(false)
        {
            this.InitializeComponent();
            this._guideIcon.Source = new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "res/BSMark/GuideIcon.png")));

            this.SetShowInTaskbar(false);
            this.HideCaptionBar();
        }

        public static void ShowWindow()
        {
            if (TradeCallerManager.Main?.BrokerAccount == null)
                return;

            if (_guideWindow != null)
                return;

            bool showed = BuySellMarkConfig.Instance.GetGuideShowed(TradeCallerManager.Main.BrokerAccount.AccountID);
            if (showed)
                return;

            // The flag is saved before the window is shown, so closing it by any path still counts
            // as seen and it will not reappear for this account.
            BuySellMarkConfig.Instance.SetGuideShowed(TradeCallerManager.Main.BrokerAccount.AccountID, true);

            _guideWindow = new BSMarkGuideWindow();
            _guideWindow.Owner = Application.Current.MainWindow;
            var rect = ScreenHelper.GetDpiAdaptiveWorkingAreaFromWindow(Application.Current.MainWindow);
            // Anchors the window 40 units from the right and bottom of the DPI-adjusted working
            // area, e.g. an area at X 0 with width 1920 and a window width of 300 gives Left 1580.
            _guideWindow.Left = rect.X + rect.Width - _guideWindow.Width - 40;
            _guideWindow.Top = rect.Y + rect.Height - _guideWindow.Height - 40;
            _guideWindow.Show();
        }

        private void FlightTransparentButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            CbasCenter.SendCbas(
                119, 
                FKeyInput.TextBlockButton, 
                FMouseInput.LeftButtonDown, 
                "成交点标注", "一键开启");
            if (TradeCallerManager.Main?.BrokerAccount == null)
                return;   

            // The popup closes before the await below, so it is already gone while the sign check
            // and agreement dialog run.
            this.CloseWindow();
            if (!ChartConfigManager.ChartShowConfig.IsTrendBSMarkEnabled)
            {
                // The config value is set before the event fires so listeners read the new state;
                // nothing fires if trend marks were already on.
                ChartConfigManager.ChartShowConfig.IsTrendBSMarkEnabled = true;
                ChartConfigManager.ExecuteEvent(ChartConfigEunm.TrendMarkEnableChanged);
            }

            var accountID = TradeCallerManager.Main.BrokerAccount.AccountID;
            var counter = CompanyCollection.GetCounter(TradeCallerManager.Main.BrokerAccount);
            bool value;
            // A missing entry for the account is handled the same as a switch set to false.
            if (!ChartConfigManager.ChartShowConfig.CandleBSMarkSwitchs.TryGetValue(accountID, out value) || !value)
            {
                var sign = await AccountAnalyzeWebHelper.GetIsNeedSign(TradeCallerManager.Main.BrokerAccount, counter?.OutCompanyID, counter?.OutCounterID);
                if (sign)
                {
                    var open = new AccountAnalyzeAgreementWindow(true, Application.Current.MainWindow).ShowDialog();
                    // ShowDialog returns bool?; only an explicit false stops here, and a null
                    // result still goes on to send the command.
                    if (open == false)
                        return;
                }

                ConsoleEvents.InvokeFutureHelper(new FutureHelperCommandArg
                {
                    CommandType = FutureCommandType.OpenWindow,
                    MessageType = CommandMessageType.AcquireAgreement
                });
            }
        }

        private void CloseWindow()
        {
            this.Close();
        }

        private void TradeWindow_Closed(object sender, EventArgs e)
        {
            _guideWindow = null;
        }
    }
}
