using Flight.Base;
using Flight.FutureTrader.MultiTrade;
using Flight.FutureTrader.SettlementQryAndPwdPage;
using Flight.FutureTrader.Windows;
using Flight.TradeCenter;
using Hevo.CompositeControl;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 账单查询及密码证书管理：历史结算单、交易密码修改、证书管理
    /// </summary>
    public class SettleQryAndMfyPwdWindow : TradeWindow
    {
        /// <summary>
        /// 账号；可能为空（交易未登录），此时各页都查询不到数据
        /// </summary>
        private BrokerAccount Account { get; }

        private readonly DockPanel mainPanel = new DockPanel() { LastChildFill = true };
        private readonly DockPanel accountBar = new DockPanel() { LastChildFill = false, Margin = new Thickness(20, 10, 20, 0) };
        private readonly Label accountLabel = new Label() { VerticalContentAlignment = VerticalAlignment.Center };
        private readonly Button btnModifyPassword = new Button() { Content = "修改交易密码", Width = 100, Height = 26 };
        private readonly TabControl tabControl = new TabControl() { Margin = new Thickness(10) };
        private readonly HisSettlementWidget hisSettlementWidget;
        private readonly DockPanel certPanel = new DockPanel() { LastChildFill = true, Margin = new Thickness(20, 10, 20, 20) };
        private readonly Button btnCertEnroll = new Button() { Content = "申请证书PIN码", Width = 100, Height = 26, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 10) };
        private readonly TradeCertQueryWidget certQueryWidget;

        public SettleQryAndMfyPwdWindow(Window parentWindow, BrokerAccount account) : base(false)
        {
            Account = account;
            if (parentWindow != null)
                Owner = parentWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Width = 800;
            Height = 600;
            HideMaxBtn();
            SetTitleContent("账单查询及密码证书管理");
            this.SetBackgroundKey(BrushKeys.F1);

            // A null account shows only the label prefix.
            accountLabel.Content = "交易账号：" + account?.AccountID;
            btnModifyPassword.Click += BtnModifyPassword_Click;
            accountBar.AddChildFLight(accountLabel, Dock.Left);
            accountBar.AddChildFLight(btnModifyPassword, Dock.Right);

            hisSettlementWidget = new HisSettlementWidget(account);
            tabControl.Items.Add(new TabItem() { Header = "历史结算单", Content = hisSettlementWidget });

            certQueryWidget = new TradeCertQueryWidget(account);
            btnCertEnroll.Click += BtnCertEnroll_Click;
            certPanel.AddChildFLight(btnCertEnroll, Dock.Top);
            certPanel.AddChildFLight(certQueryWidget, Dock.Top);
            tabControl.Items.Add(new TabItem() { Header = "证书管理", Content = certPanel });

            mainPanel.AddChildFLight(accountBar, Dock.Top);
            mainPanel.AddChildFLight(tabControl, Dock.Top);
            Content = mainPanel;

            Closed += SettleQryAndMfyPwdWindow_Closed;
        }

        /// <summary>
        /// The new password is collected by ModifyPasswordWindow and changed at the counter; after
        /// a change the account's saved password follows, as the account menu's update does.
        /// </summary>
        private async void BtnModifyPassword_Click(object sender, RoutedEventArgs e)
        {
            ModifyPasswordWindow modifyPasswordWindow = new ModifyPasswordWindow(this);
            // Anything but true, whether cancel or closing the window, leaves the password
            // untouched.
            if (modifyPasswordWindow.ShowDialog() != true)
                return;

            TradeCaller caller = TradeCallerManager.Get(Account);
            // An account that is not logged in has no caller, so nothing is sent to the counter.
            if (caller == null)
            {
                MessageShow.ShowTip("交易未登录或已退出", this);
                return;
            }

            ResultInfo result = await caller.UpdateUserPassword(modifyPasswordWindow.Password);
            // On error the stored password stays as it was, still matching the one the counter
            // holds.
            if (result.IsError)
            {
                MessageShow.ShowTip(result.ErrorMsg, this);
                return;
            }

            // The in-memory account and the stored password change only after the counter accepts.
            // This order keeps them from holding a password the counter rejected.
            Account.Password = modifyPasswordWindow.Password;
            TradeAccountManager.SetAccounPassword(Account, modifyPasswordWindow.Password);
            MessageShow.ShowTip("交易密码修改成功！", this);
        }

        /// <summary>
        /// Applies for the certificate PIN of this account at its company and counter; the
        /// certificate list reads itself again each time it is shown.
        /// </summary>
        private void BtnCertEnroll_Click(object sender, RoutedEventArgs e)
        {
            // With no account, the id is empty and no company is looked up.
            CertEnrollWindow certEnrollWindow = new CertEnrollWindow(this, 0, Account?.AccountID ?? "")
            {
                Company = Account == null ? null : CompanyCollection.Companies?.Find(c => c.CompanyID == Account.CompanyID),
                Counter = CompanyCollection.GetCounter(Account)
            };
            certEnrollWindow.ShowDialog();
        }

        private void SettleQryAndMfyPwdWindow_Closed(object sender, EventArgs e)
        {
            // The window created this widget, so it disposes it when the window closes.
            hisSettlementWidget.Dispose();
        }
    }
}
