/*
 * 文件名：ModifyPasswordWindow.cs
 * 用  途：交易密码修改窗口
 */
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.Sdk;
using Hevo.CompositeControl;
using Hevo.CompositeControl.Trade;
using Hevo.Core.DataModel.FlightData;
using Hevo.Interface;
using Hevo.Interface.Data;
using Hevo.Util;
using Hevo.UI;
using Hevo.UI.Controls;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// Password dialog built entirely in code. It collects a new password twice and only returns it
    /// through Password. It sends nothing itself.
    /// </summary>
    class ModifyPasswordWindow : TradeWindow
    {
        /// <summary>
        /// Set only after all checks in BtnOk_Click pass. Otherwise it stays null, so read it only
        /// when ShowDialog returns true.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Controls are created as fields so that InitView can place them and BtnOk_Click can read
        /// them.
        /// </summary>
        System.Windows.Controls.Label lblNewPwd = new System.Windows.Controls.Label { VerticalAlignment = VerticalAlignment.Center };
        PasswordBoxCanShow txtNewPwd = new PasswordBoxCanShow();
        System.Windows.Controls.Label lblConfirmPwd = new System.Windows.Controls.Label { VerticalAlignment = VerticalAlignment.Center };
        PasswordBoxCanShow txtConfirmPwd = new PasswordBoxCanShow();
        /// <summary>
        /// Message line for validation errors. It is stretched and centred so that any message
        /// fills its grid cell centred.
        /// </summary>
        System.Windows.Controls.Label lblMsg = new System.Windows.Controls.Label { HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Center };

        public ModifyPasswordWindow(Window parentWindow = null) : base(false)
        {
            this.Width = 350;
            this.Height = 180;

            if (parentWindow != null)
                this.Owner = parentWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            this.Title = "更新交易密码";
            SetTitleContent("更新交易密码");
            this.SetBackgroundKey(BrushKeys.F1);

            InitView();

            //屏蔽窗口最大化最小化
            HideMaxAndMinBtn();
        }

        private void InitView()
        {
            Grid grid = new Grid { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
            grid.Margin = new Thickness(0, 20, 0, 10);

            // Four equal star rows and four equal star columns. Child sizes scale with the 350×180
            // window.
            grid.AddRows(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            grid.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));

            DockPanel panelNewPwd = new DockPanel { LastChildFill = false, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
            panelNewPwd.Margin = new Thickness(30, 0, 30, 0);
            DockPanel panelConfirmPwd = new DockPanel { LastChildFill = false, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
            panelConfirmPwd.Margin = new Thickness(30, 0, 30, 0);
            grid.AddChildFLight(panelNewPwd, 0, 0, 4, 1);
            grid.AddChildFLight(panelConfirmPwd, 0, 1, 4, 1);

            lblNewPwd.Content = "新密码";
            txtNewPwd.Width = 220;
            // In a DockPanel, children dock in insertion order. The 220-wide box is added first at
            // the right edge, and the label takes the left. With LastChildFill false, the label is
            // not stretched.
            panelNewPwd.AddChildFLight(txtNewPwd, Dock.Right);
            panelNewPwd.AddChildFLight(lblNewPwd, Dock.Left);

            lblConfirmPwd.Content = "确认密码";
            txtConfirmPwd.Width = 220;
            panelConfirmPwd.AddChildFLight(txtConfirmPwd, Dock.Right);
            panelConfirmPwd.AddChildFLight(lblConfirmPwd, Dock.Left);

            lblMsg.SetForegroundKey(BrushKeys.C1);
            grid.AddChildFLight(lblMsg, 0, 2, 4, 1);

            // IsDefault false means Enter does not trigger confirmation.
            OkButton btnOK = new OkButton { IsDefault = false, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            btnOK.Content = "确认";
            btnOK.Width = 80;
            btnOK.Height = 28;
            btnOK.Click += BtnOk_Click;

            Button btnCancel = new Button { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            btnCancel.Content = "取消";
            btnCancel.Width = 80;
            btnCancel.Height = 28;
            btnCancel.Width = 80;
            btnCancel.Click += BtnCancel_Click;

            grid.AddChildFLight(btnOK, 1, 3, 2, 1);
            grid.AddChildFLight(btnCancel, 2, 3, 2, 1);

            Content = grid;

            txtNewPwd.Focus();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The message is cleared on each click. The checks return at the first failure, so
            // only one error shows at a time.
            lblMsg.Content = "";
            // Whitespace-only input is rejected, but the match at 464 is exact. "abc " and "abc"
            // therefore count as different.
            if (string.IsNullOrWhiteSpace(txtNewPwd.InputString))
            {
                lblMsg.Content = "新密码输入框为空！";
                return;
            }

            if (string.IsNullOrWhiteSpace(txtConfirmPwd.InputString))
            {
                lblMsg.Content = "确认密码输入框为空！";
                return;
            }

            if (txtNewPwd.InputString != txtConfirmPwd.InputString)
            {
                lblMsg.Content = "确认密码与新密码不一致！";
                return;
            }

            // The raw input is stored unchanged, including any leading or trailing spaces.
            this.Password = txtNewPwd.InputString;
            DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult false tells the caller that Password was not set.
            DialogResult = false;
            this.Close();
        }
    }
}
