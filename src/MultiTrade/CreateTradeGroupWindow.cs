/*
 * Dialog that names and creates a new trade group. txtName_TextChanged keeps OK enabled only for
 * 1–10 characters that are not all whitespace. btnOK_Click asks TradeGroupManager.AddGroup to
 * create the group. On error the dialog shows the message and stays open. On success it stores the
 * group in TradeGroup and closes with DialogResult true. Cancel and the close icon leave
 * TradeGroup null.
 */
using Flight.Base;
using Flight.TradeCenter;
using Hevo.CompositeControl;
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// CreateTradeGroupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CreateTradeGroupWindow : TradeWindow
    {
        /// <summary>
        /// 交易组
        /// </summary>
        public TradeGroup TradeGroup;

        public CreateTradeGroupWindow(Window parentWindow) : base(false)
        {
            HideCaptionBar();
            InitializeComponent();
            SetTitleContent("创建交易组");
            Owner = parentWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            txtName.Focus();
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The 10-character limit is enforced only by this dialog's TextChanged check.
            var result = TradeGroupManager.AddGroup(txtName.Text);
            if (result.IsError)
            {
                tbWarn.Text = result.ErrorMsg;
                return;
            }

            TradeGroup = result.Data;
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Live counter. For example, "abc" shows (3/10).
            tbName.Text = string.Format("请输入交易组名称({0}/10)", txtName.Text.Length);

            // Length is checked first, so 11 spaces show the length warning, not the empty case.
            if (txtName.Text.Length > 10)
            {
                tbWarn.Text = "最多输入10个字符";
                btnOK.IsEnabled = false;
                return;
            }

            // tbWarn is not cleared here, so an earlier warning stays until valid text is entered.
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                btnOK.IsEnabled = false;
                return;
            }
            else
            {
                tbWarn.Text = "";
                btnOK.IsEnabled = true;
            }
        }

        private void iconClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
