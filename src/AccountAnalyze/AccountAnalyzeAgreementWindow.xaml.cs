/*
 * Shows the account-analysis service agreement as a modal dialog and records the user's choice
 * both remotely and in the local AccountAnalyzeConfig "Agreement" value. In agree mode the user
 * can agree, which signs remotely, or refuse. In withdraw mode only the withdraw button shows; it
 * opens a confirmation prompt whose cancel button performs the remote unsign. The static entry
 * point gives AccountAnalyzeAgreement a callback that opens the dialog in agree mode and reports
 * whether it closed with a true result. Every button also sends a usage event under one shared id,
 * with labels naming the step.
 */
using FlightFT;
using Flight.Sdk.Business.AccountAnalyze;
using Hevo.UI.Controls;
using Hevo.Sdk.ModuleModel;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Flight.FutureTrader.Controls;

namespace Flight.FutureTrader.AccountAnalyze
{
    public partial class AccountAnalyzeAgreementWindow : Hevo.CompositeControl.TradeWindow
    {
        /// <summary>
        /// Event id passed to every SendCbas call in this window.
        /// </summary>
        private const int AccountAnalyzeAgreementCbasId = 119;

        public AccountAnalyzeAgreementWindow(bool isAgree, Window owner)
            : base(true)
        {
            this.InitializeComponent();
            // Agree mode leaves Agree and Refuse visible, and withdraw mode leaves only the
            // withdraw button.
            if (isAgree)
            {
                btnUnAgree.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnAgree.Visibility = Visibility.Collapsed;
                btnRefuse.Visibility = Visibility.Collapsed;
            }
            this.HideMaxAndMinBtn();
            this.Owner = owner;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.SetTitleContent("服务协议");
        }

        /// <summary>
        /// 账户分析授权：需要签署协议时先弹出协议由用户同意，再取后台授权；拒绝或无授权时返回null
        /// </summary>
        public static Task<AccountAuth> TryGetAccountAnalyzeAuth(Flight.Base.BrokerAccount account, Window owner)
        {
            // The callback returns true only when DialogResult is true, which happens after
            // btnAgree_Click. Closing by Refuse gives false and closing by the frame gives null,
            // and both compare unequal to true.
            return AccountAnalyzeAgreement.TryGetAccountAnalyzeAuth(account, () => new AccountAnalyzeAgreementWindow(true, owner).ShowDialog() == true);
        }

        private async void btnAgree_Click(object sender, RoutedEventArgs e)
        {
            var counter = Flight.Base.CompanyCollection.GetCounter(Flight.TradeCenter.TradeCallerManager.Main.BrokerAccount);
            // In this async void handler the dialog stays open until the sign request completes,
            // and if the request throws, the setting, result and event below are skipped. A null
            // counter sends null company and counter IDs.
            await AccountAnalyzeWebHelper.AccountAnalyzeSign(Hevo.Sdk.NewProtocol.CurrentToken.Info.UserID, Flight.TradeCenter.TradeCallerManager.Main.BrokerAccount.AccountID, counter == null ? null : counter.OutCompanyID, counter == null ? null : counter.OutCounterID);
            Hevo.Sdk.AccountAnalyzeConfig.Instance.SetValue("Agreement", "true");
            this.DialogResult = true;
            Sdk.CbasCenter.SendCbas(AccountAnalyzeAgreementCbasId, Sdk.FKeyInput.MoveLeave, Sdk.FMouseInput.Normal,"账户分析", "协议同意");
        }

        private void btnRefuse_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Sdk.CbasCenter.SendCbas(AccountAnalyzeAgreementCbasId, Sdk.FKeyInput.MoveLeave, Sdk.FMouseInput.Normal,"账户分析", "协议拒绝");
        }

        private void btnUnAgree_Click(object sender, RoutedEventArgs e)
        {
            Sdk.CbasCenter.SendCbas(AccountAnalyzeAgreementCbasId, Sdk.FKeyInput.MoveLeave, Sdk.FMouseInput.Normal, "账户分析","撤回同意");

            // OK is labelled to keep using the service and Cancel to confirm the withdrawal, so
            // the unsign work is done in the Cancel handler.
            MessagePromptControl message = new MessagePromptControl("撤回同意后将无法提供账户分析服务", "继续使用", "确定撤回");
            message.OkClick += OnMessageOkClick;
            message.CancelClick += OnMessageCancelClick;
            MessageShow.ShowPrompt(message, "撤回同意", (Window)WidgetExtension.GetOwnerWindow(this));
        }

        private void OnMessageOkClick()
        {
            Sdk.CbasCenter.SendCbas(AccountAnalyzeAgreementCbasId, Sdk.FKeyInput.MoveLeave, Sdk.FMouseInput.Normal, "账户分析","撤回同意","继续使用");
        }

        private async void OnMessageCancelClick()
        {
            var counter = Flight.Base.CompanyCollection.GetCounter(Flight.TradeCenter.TradeCallerManager.Main.BrokerAccount);
            // The unsign call does not reset the local "Agreement" setting, so it is reset here.
            await AccountAnalyzeWebHelper.AccountAnalyzeUnSign(Hevo.Sdk.NewProtocol.CurrentToken.Info.UserID, Flight.TradeCenter.TradeCallerManager.Main.BrokerAccount.AccountID, counter == null ? null : counter.OutCompanyID, counter == null ? null : counter.OutCounterID);
            Hevo.Sdk.AccountAnalyzeConfig.Instance.SetValue("Agreement", "false");
            // Closes this dialog with true after a withdrawal, so in this mode a true result means
            // the unsign request completed.
            this.DialogResult = true;
            Sdk.CbasCenter.SendCbas(AccountAnalyzeAgreementCbasId, Sdk.FKeyInput.MoveLeave, Sdk.FMouseInput.Normal, "账户分析","撤回同意","确定撤回");
        }
    }
}
