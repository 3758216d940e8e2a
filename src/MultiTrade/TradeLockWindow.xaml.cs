/*
 * A modal password prompt that unlocks multi-account trading, or asks for the account password on
 * the first multi-account login. The constructor builds a read-only account box filled from the
 * current user name, a password box and an error popup anchored under it. Typing a password
 * enables OK and clears the error state. OK hashes the password and calls the auth service, then
 * either sets DialogResult to true or re-enables OK and shows a red border and the popup. The
 * forgotten-password link opens an embedded browser in its own modal window.
 */
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.Sdk.Business;
using Hevo.CompositeControl;
using Hevo.CompositeControl.Trade;
using Hevo.Core;
using Hevo.Core.AuthCenter;
using Hevo.Core.Extension;
using Hevo.Core.Helper;
using Hevo.Sdk;
using Hevo.Sdk.WebIntegration;
using Hevo.UI;
using Hevo.UI.Controls;
using Ths.Sdk;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// TradeLockWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TradeLockWindow : TradeWindow
    {
        /// <summary>
        /// Public and read-only to the user; its text is passed into the password hashing.
        /// </summary>
        public TextBox waterMarkTextBoxAccout;
        private Border _border;
        private WaterMarkPassword _waterMarkPassword;
        private Popup _loggingPop;

        public TradeLockWindow() : base(false)
        {
            HideMaxAndMinBtn();
            InitializeComponent();
            // Only the tip text differs between a first multi-account login and an unlock.
            if (TradeLockManager.IsFirstLoginMulitAccout)
            {
                txtTip.Text = "请输入同花顺账号密码";
            }
            else
            {
                txtTip.Text = "交易已锁定，请输入密码解锁";
            }
            // The dialog is owned by the application's main window and centered over it.
            Owner = System.Windows.Application.Current.MainWindow;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            SetTitleContent("交易安全");
            textForgetPassword.SetForegroundKey(BrushKeys.Blue6);
            textForgetPassword.Style = System.Windows.Application.Current.Resources["LinkTextBlock"] as Style;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            waterMarkTextBoxAccout = new TextBox()
            {
                Width = 133,
                Height = 24,
                Margin = new Thickness(8, 0, 0, 0),
                IsReadOnly = true
            };
            _waterMarkPassword = new WaterMarkPassword("请输入密码")
            {
                Width = 133,
                Height = 25,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                Password = "",
                MaxLength = 50
            };
            
            // Each edit resets the error state and toggles OK, so an error stays visible until the
            // password changes.
            _waterMarkPassword.tb_main.PasswordChanged += Tb_main_PasswordChanged;
            _border = new Border()
            {
                BorderThickness = new Thickness(1),
                Margin = new Thickness(8, 0, 0, 0)
            };
            waterMarkTextBoxAccout.SetBorderBrushKey(BrushKeys.L2);
            _waterMarkPassword.tb_main.SetBorderBrushKey(BrushKeys.L2);


            this.panelAccount.Children.Add(waterMarkTextBoxAccout);
            _border.Child = _waterMarkPassword;
            panelPassword.Children.Add(_border);

            // With StaysOpen false, the error popup closes when the user clicks elsewhere.
            _loggingPop = new Popup()
            {
                AllowsTransparency = true,
                PopupAnimation = PopupAnimation.Slide,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                HorizontalOffset = 0
            };

            var TipElement = new TextBlock { Text = "密码错误" };
            var tipPopupChild = PopUpTipslHelper.GetTipPopupChildTop(TipElement, 144, 20);
            _loggingPop.Child = tipPopupChild;
            _loggingPop.PlacementTarget = _waterMarkPassword;

            // A blank user name leaves the account box empty.
            if (!string.IsNullOrWhiteSpace(Hevo.Util.NewProtocol.UserName))
            {
                waterMarkTextBoxAccout.Text = Hevo.Util.NewProtocol.UserName;
            }
            _waterMarkPassword.tb_main.Focus();
        }


        private async Task<bool> VeruficationAccountAsync()
        {
            // The typed password is hashed with the account box text and the user record history,
            // and only the hash is sent to AuthAsync.
            string tradePwd = _waterMarkPassword.Password.ConvertInPutPasswordToMd5Encry(waterMarkTextBoxAccout.Text,
                Hevo.Util.NewProtocol.UserRecordHistory);
            // Authenticates as NewProtocol.UserName, the same value the account box was filled
            // from.
            var r = await AuthAsync.Invoke(Hevo.Util.NewProtocol.UserName, tradePwd);
            // Success needs a non-null result whose public key, info and passport are all valid;
            // any bad part is treated as a wrong password.
            if (r == null || r.AuthPublicKey.IsBad || r.Info.IsBad || r.AuthPassport.IsBad)
            {
                return false;
            }          
            return true;
        }

        private void ShowErrorMessage()
        {
            this._border.SetBorderBrushKey(BrushKeys.Red6);
            // The inner box's border is zeroed so only the outer red border shows.
            _waterMarkPassword.tb_main.BorderThickness = new Thickness(0, 0, 0, 0);
            _loggingPop.IsOpen = true;
        }

        private void Tb_main_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _waterMarkPassword.tb_main.BorderThickness = new Thickness(1, 1, 1, 1);
            if (string.IsNullOrEmpty(_waterMarkPassword.Password))
            {
                this.btnOK.IsEnabled = false;
            }
            else
            {
                this.btnOK.IsEnabled = true;
            }
            this._border.SetBorderBrushKey(BrushKeys.Transparent);
            _loggingPop.IsOpen = false;
        }

        private async void ButtonEnsure_Click(object sender, RoutedEventArgs e)
        {
            // OK is disabled during the request to block a second submit. It is re-enabled only on
            // failure, since setting DialogResult on success closes the dialog.
            btnOK.IsEnabled = false;
            if (await VeruficationAccountAsync())
            {
                // Reports the unlock through CbasCenter before the dialog closes.
                CbasCenter.SendCbas(4372, FKeyInput.AddAccount, FMouseInput.left, "期货交易", "多账户交易", "解锁");
                this.DialogResult = true;
            }
            else
            {
                btnOK.IsEnabled = true;
                ShowErrorMessage();
            }

        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string url = "http://passport.example/lostpass/index/";
            openWebWindow(url, "忘记密码", 800, 700);
        }

        /// <summary>
        /// 打开web浏览器唤起窗口
        /// </summary>
        public void openWebWindow(string url, string title, int width, int height)
        {
            // The browser window is modal, so Close runs only after the user has closed it.
            HevoWindow window = new HevoWindow(false, false);
            // The window is owned by the window hosting this dialog but is centered on the screen.
            window.Owner = Window.GetWindow(this);
            window.Width = width;
            window.Height = height;
            window.SetTitleContent(title);
            window.Title = title;
            CefWinformBrowser ucwishWeb = new CefWinformBrowser();
            ucwishWeb.Url = url;
            window.Content = ucwishWeb;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowDialog();
            window.Close();
        }
    }
}
