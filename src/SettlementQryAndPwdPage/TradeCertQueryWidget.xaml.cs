/*
 * Shows the certificates registered for one broker account and lets the user extend or revoke
 * them. Data loads each time the control becomes visible. Refresh asks the account's TradeCaller
 * for its certificates, turns each into a CertInfo row for listCertInfos and keeps that list in
 * _certInfos. The extend and revoke handlers call the caller, show the outcome and reload through
 * Refresh; a revoke also removes this account's stored SMCert setting. Every operation stops
 * quietly when the account has no TradeCaller.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.Sdk.BusinessControls;
using Flight.TradeCenter;
using Flight.TradeCore;
using Privotec.Sdk.ModuleModel;
using Privotec.UI.Controls;
using Privotec.Util;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.SettlementQryAndPwdPage
{
    /// <summary>
    /// TradeCertQueryWidget.xaml 的交互逻辑
    /// </summary>
    public partial class TradeCertQueryWidget : UserControl
    {
        public BrokerAccount BrokerAccount { get; set; }

        /// <summary>
        /// The list shown last; btnRevoke_Click checks it for the revoked certificate ID.
        /// </summary>
        private List<CertInfo> _certInfos = new List<CertInfo>();

        public TradeCertQueryWidget(BrokerAccount account)
        {
            BrokerAccount = account;
            InitializeComponent();
            IsVisibleChanged += TradeCertQueryWidget_IsVisibleChanged;
            PrivotecIcon privotecIcon = new PrivotecIcon("DrawingGroup.BlueAsk")
            {
                Width = 12,
                Margin = new Thickness(3, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            gridIcon.Children.Add(privotecIcon);
            // The tooltip opens with no delay and stays open for as long as the pointer remains.
            ToolTipService.SetShowDuration(privotecIcon, int.MaxValue);
            ToolTipService.SetInitialShowDelay(privotecIcon, 0);
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("说明：\n");
            stringBuilder.Append("1、SSL安全认证，是基于国产密码技术的符合中国\n国家安全标准的一种安全加密通讯方式。\n");
            stringBuilder.Append("2、同一设备，同一个账户只能申请一张证书。\n");
            stringBuilder.Append("3、如确定设备不用，请通过证书注销功能注销证书\n，否则后期将可能影响新设备的证书申请。");
            privotecIcon.ToolTip = stringBuilder.ToString();
        }

        private async void TradeCertQueryWidget_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // 将数据加载放在界面控件可见后进行，实现可见性提升
            if (!(bool)e.NewValue)
                return;
            // This reloads on every show, while hiding does nothing. Refresh's own awaits keep its
            // control updates on the UI thread.
            await Refresh().ConfigureAwait(false);
        }

        /// <summary>
        /// 界面刷新
        /// </summary>
        /// <returns></returns>
        private async Task Refresh()
        {
            TradeCaller caller = TradeCallerManager.Get(BrokerAccount);
            if (caller == null)
                return;
            ResultInfo<List<SMCertInfo>> resultInfo = await caller.CertQuery();
            // Error and success each set both the message and the panel, so a stale error never
            // shows beside a certificate list.
            if (resultInfo.IsError)
            {
                txtErrMsg.Text = resultInfo.ErrorMsg;
                panelCert.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtErrMsg.Text = string.Empty;
                panelCert.Visibility = Visibility.Visible;
                txtCertCount.Text = resultInfo.Data.Count.ToString();
                List<CertInfo> list = new List<CertInfo>();
                foreach (SMCertInfo certModel in resultInfo.Data)
                {
                    // A device "D1" that is the current one shows as D1(当前设备); any other device
                    // shows its ID alone.
                    string sCurrentFlag = certModel.IsCurrent ? "(当前设备)" : "";
                    CertInfo certInfo = new CertInfo()
                    {
                        Account = BrokerAccount.AccountID,
                        CertID = certModel.CertID,
                        DeviceFlag = certModel.DeviceID + sCurrentFlag,
                        StartDate = certModel.CertStartTime.ToShortDateString(),
                        ExpireDate = certModel.CertExpireTime.ToShortDateString(),
                        IsCurrent = certModel.IsCurrent,
                        CertStatus = certModel.CertExpireTime <= DateTimeService.ServerTime ? "已过期" : "",
                    };
                    list.Add(certInfo);
                }
                listCertInfos.ItemsSource = list;
                _certInfos = list;
            }
        }

        #region 数据类
        private class CertInfo
        {
            public string Account { get; set; }
            public string CertID { get; set; }
            public bool IsCurrent { get; set; }
            public string DeviceFlag { get; set; }
            public string StartDate { get; set; }
            public string ExpireDate { get; set; }
            public string CertStatus { get; set; }
        }

        #endregion

        #region 证书操作
        private async void btnDelay_Click(object sender, RoutedEventArgs e)
        {
            TradeCaller caller = TradeCallerManager.Get(BrokerAccount);
            if (caller == null)
                return;

            ResultInfo resultInfo = await caller.CertDelay();
            if (resultInfo.IsError)
                MessageShow.ShowTip(resultInfo.ErrorMsg, this.GetOwnerWindow());
            else
            {
                MessageShow.ShowTip("证书延期成功！", this.GetOwnerWindow());
                // Refresh is not awaited, so the handler goes on while the list reloads, and the
                // CbasCenter call below runs after either outcome.
                Refresh();
            }
            //CBAS（延期）
            CbasCenter.SendCbas(4389, FKeyInput.PageOpen, FMouseInput.NormalClick, "期货交易", "账单查询及密码证书管理", "证书管理", "延期");
        }

        private async void btnRevoke_Click(object sender, RoutedEventArgs e)
        {
            // This call comes before the confirmation, so it happens even when the user then
            // cancels; the two calls after it tell cancel and confirm apart.
            CbasCenter.SendCbas(4390, FKeyInput.PageOpen, FMouseInput.NormalClick, "期货交易", "账单查询及密码证书管理", "证书管理", "注销");
            if (!MessageShow.ShowWarn("注销证书后可能导致您的原有设备无法正常登录，请确认是否注销！", this.GetOwnerWindow(), null, MessageBoxButtonType.TipWidthImage))
            {
                CbasCenter.SendCbas(4391, FKeyInput.PageOpen, FMouseInput.NormalClick, "期货交易", "账单查询及密码证书管理", "证书管理", "取消注销");
                return;
            }

            CbasCenter.SendCbas(4392, FKeyInput.PageOpen, FMouseInput.NormalClick, "期货交易", "账单查询及密码证书管理", "证书管理", "确认注销");
            TradeCaller caller = TradeCallerManager.Get(BrokerAccount);
            if (caller == null)
                return;
            // Each revoke button carries its certificate ID in Tag, and a blank ID stops before
            // any server call.
            string certID = (sender as Button).Tag as string;
            if (string.IsNullOrWhiteSpace(certID))
            {
                MessageShow.ShowTip("证书编号为空，注销失败！");
                return;
            }
            ResultInfo resultInfo = await caller.CertRevoke(certID);
            if (resultInfo.IsError)
                MessageShow.ShowTip(resultInfo.ErrorMsg, this.GetOwnerWindow());
            else
            {
                MessageShow.ShowTip("证书已注销！", this.GetOwnerWindow());
                // Refresh is not awaited, and _certInfos is replaced only after its query returns,
                // so the check below normally sees the list shown before the revoke.
                Refresh();
                //删除本地对应数据
                bool isExist = _certInfos.Find(x => x.CertID == certID) != null;
                // The stored SMCert entry is keyed by the account's unique ID, not by certificate,
                // so revoking any listed certificate clears that account's whole entry.
                if (isExist)
                    SettingManager.Instance.RemoveValueByAttribute("SMCert", "uniqueAccount", BrokerAccount.GetUniqueAccountID());
            }
        }
        #endregion
    }
}
