/*
 * A dialog that collects a trading account, trading password and PIN, validates them, and either
 * enrolls a new certificate PIN or resets an existing one through a TradeCaller. The constructor's
 * certType picks the mode: 0 enrolls and any other value resets. Change handlers keep the OK
 * button enabled only while the account, password and PIN are filled in, and the "same password"
 * checkbox mirrors the password into both PIN fields. On OK, btnOK_Click runs its checks and hands
 * off to TradeCertEnroll, which loads the counter's certificate file, configures the caller and
 * runs enrollment or reset. On success it saves the account to the "SMCert" settings section and
 * closes with DialogResult true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCore;
using Privotec.CompositeControl;
using Jalsavan.Sdk;

namespace Flight.FutureTrader.Windows
{
    /// <summary>
    ///     CertEnrollWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CertEnrollWindow : TradeWindow
    {
        /// <summary>
        /// Mode flag: 0 enrolls and any other value resets. TradeCertEnroll can switch it to 1 at
        /// runtime when the server reports a locked PIN.
        /// </summary>
        private int _certType;

        /// <summary>
        /// Must be assigned by the opener before OK is clicked; if it or Counter is null,
        /// btnOK_Click shows an error and stops.
        /// </summary>
        public ICompany Company { get; set; }

        public Counter Counter { get; set; }

        public CertEnrollWindow(Window parentWindow = null, int certType = 0, string account = "")
            : base(false)
        {
            InitializeComponent();

            if (parentWindow != null)
                Owner = parentWindow;

            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            HideMaxAndMinBtn();

            _certType = certType;
            string title = certType == 0
                ? "申请证书PIN码"
                : "重置证书PIN码";

            Title = title;
            SetTitleContent(title);

            // When an account is supplied, focus goes straight to the password box.
            txtAccount.Text = account;
            if (string.IsNullOrEmpty(account))
                txtAccount.Focus();
            else
                txtPassword.Focus();

            // Handlers are attached after the initial Text is set, so pre-filling the account does
            // not run RefreshButton.
            txtAccount.TextChanged += TxtAccount_TextChanged;
            txtPassword.PasswordChanged += TxtPassword_PasswordChanged;
            txtPIN.PasswordChanged += TxtPIN_PasswordChanged;
        }

        /// <summary>
        /// Copies the trading password into both PIN fields. While the box stays checked,
        /// TxtPassword_PasswordChanged keeps them in sync.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            txtPIN.InputString = txtPassword.InputString;
            txtPINConfirm.InputString = txtPassword.InputString;
        }

        /// <summary>
        /// Clears both PIN fields rather than restoring whatever was typed before checking.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            txtPIN.InputString = string.Empty;
            txtPINConfirm.InputString = string.Empty;
        }

        private void TxtAccount_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshButton();
        }

        private void TxtPassword_PasswordChanged(string obj)
        {
            if (ckbSamePwd.IsChecked == true)
            {
                txtPIN.InputString = txtPassword.InputString;
                txtPINConfirm.InputString = txtPassword.InputString;
            }

            RefreshButton();
        }

        private void TxtPIN_PasswordChanged(string obj)
        {
            // The watermark is visible only while the PIN field is empty.
            lblWaterMark.Visibility = string.IsNullOrEmpty(obj) ? Visibility.Visible : Visibility.Collapsed;
            RefreshButton();
        }

        /// <summary>
        /// Checks only that the three fields are non-empty. PIN length and the confirm field are
        /// checked later in btnOK_Click.
        /// </summary>
        private void RefreshButton()
        {
            if (string.IsNullOrEmpty(txtAccount.Text) || string.IsNullOrEmpty(txtPassword.InputString) ||
                string.IsNullOrEmpty(txtPIN.InputString))
                btnOK.IsEnabled = false;
            else
                btnOK.IsEnabled = true;
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order, and the first failure writes its message to txtMsg and returns
            // without sending anything.
            if (Company == null || Counter == null)
            {
                txtMsg.Text = "请重新选择期商柜台！";
                return;
            }

            if (string.IsNullOrWhiteSpace(txtAccount.Text))
            {
                txtMsg.Text = "请输入交易账号！";
                return;
            }

            if (string.IsNullOrWhiteSpace(txtPassword.InputString))
            {
                txtMsg.Text = "请输入交易密码！";
                return;
            }

            if (string.IsNullOrWhiteSpace(txtPIN.InputString))
            {
                txtMsg.Text = "请输入PIN码！";
                return;
            }

            // For example, a 5-character PIN such as "12345" is rejected here.
            if (txtPIN.InputString.Length < 6)
            {
                txtMsg.Text = "PIN码长度不能小于6位！";
                return;
            }


            if (string.IsNullOrWhiteSpace(txtPINConfirm.InputString))
            {
                txtMsg.Text = "请输入确认PIN码！";
                return;
            }

            // Plain string comparison, so the two PINs must match exactly, including case.
            if (txtPIN.InputString != txtPINConfirm.InputString)
            {
                txtMsg.Text = "PIN码不一致，请确认！";
                return;
            }

            CbasCenter.SendCbas(4386, FKeyInput.Total, FMouseInput.None, "期货交易", "申请证书密码", "确认");

            BrokerAccount account = new BrokerAccount()
            {
                AccountID = txtAccount.Text.Trim(),
                CompanyID = Company.CompanyID,
                CounterID = Counter.CounterID,
                Password = txtPassword.InputString,
                PIN = txtPIN.InputString
            };

            // Rebuilt from the "uniqueAccount" value last saved by SaveCertEnrollRecord.
            var localEnroll = new BrokerAccount(SettingManager.Instance.GetValueByAttributeName("SMCert", "uniqueAccount"));

            // The overwrite warning applies only in enroll mode, and declining it returns without
            // calling the server.
            if (_certType == 0 && localEnroll == account)
            {
                if (!MessageShow.ShowWarn("您已申请过证书PIN码，是否重新申请并覆盖原有证书PIN码？", this))
                    return;
            }

            await TradeCertEnroll(account);
        }

        private async Task TradeCertEnroll(BrokerAccount account)
        {
            // Only the first entry of ApiInfos is used as the trade address.
            var localtraderAddr = Counter.ApiInfos.FirstOrDefault();
            if (localtraderAddr == null)
            {
                txtMsg.Text = "网关交易地址为空";
                return;
            }

            //1.证书认证
            btnOK.IsEnabled = false;
            // The OK button stays disabled during the async work, and each return path after this
            // point re-enables it.
            txtMsg.Text = "正在执行...";
            if (!await QuerySupport.LoadCertFile(Counter.CertFile, Company.CompanyID,localtraderAddr.TradeIP ))
            {
                btnOK.IsEnabled = true;
                txtMsg.Text = "加载国密根证书失败";
                return;
            }

            //2.交易申请
            //2.1 填充交易所需参数
            var cfg = new TradeAdapterCfg
            {
                CompanyID = Company.CompanyID,
                BrokerID = Counter.BrokerID,
                Address = localtraderAddr.TradeIP,
                BrokerAccount = account.AccountID,
                Password = account.Password,
                PIN = account.PIN
            };
            //2.2 调用TradeCaller
            var caller = new TradeCaller();
            // Load receives the counter type and account before AdapterCfg is assigned.
            caller.Load(Counter.CounterType,account);
            caller.AdapterCfg = cfg;
            ResultInfo result;
            // Reads _certType at call time, so a mode switch from an earlier lock error sends this
            // call to ResetPin.
            if (_certType == 0)
            {
                result = await caller.CertEnroll();
            }
            else
            {
                result = await caller.ResetPin(account.PIN);
            }

            btnOK.IsEnabled = true;
            if (result.IsError)
            {
                txtMsg.Text = result.ErrorMsg;
                // A "PIN locked" error switches the dialog into reset mode, so the next OK click
                // calls ResetPin with the newly entered PIN.
                if (result.ErrorMsg.Contains("PIN码已锁定"))
                {
                    btnOK.Content = "重置PIN";
                    _certType = 1;
                }

                return;
            }
            MessageShow.ShowTip("证书PIN码申请成功!",this);

            // The saved record makes a later enrollment of the same account trigger the overwrite
            // warning in btnOK_Click.
            SaveCertEnrollRecord(account);
            this.DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CbasCenter.SendCbas(4387, FKeyInput.Total, FMouseInput.None, "期货交易", "申请证书密码", "取消");
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// Public and static so it can be called without an open window. It writes the single
        /// "uniqueAccount" pair under the "SMCert" section.
        /// </summary>
        public static void SaveCertEnrollRecord(BrokerAccount account)
        {
            var dic = new Dictionary<string, string>
            {
                {"uniqueAccount", account.GetUniqueAccountID()}
            };

            SettingManager.Instance.SetValuePairs("SMCert", dic);
        }
    }
}
