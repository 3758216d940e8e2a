/*
 * Lets the user fetch one account's daily or monthly settlement statement, show it as text, and
 * append it to a .txt file. Two toggle buttons act as a mutually exclusive day/month switch, and
 * the date picker selects the period. BtnQry_Click requests the text through the account's
 * TradeCaller and keeps it in _settlementInfo for both display and export. Daily statements are
 * also handed to a lazily created AccountAnalyzeLuaParse, which Dispose releases. A query runs at
 * construction right after InitView, so the controls it reads already exist.
 */
using Flight.Base;
using Flight.FutureTrader.AccountAnalyze;
using Flight.Sdk.Business.AccountAnalyze;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.Base;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using Microsoft.Win32;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 历史结算单
    /// </summary>
    public class HisSettlementWidget : Controls.Widget, IDisposable
    {
        public BrokerAccount Account { get; set; }

        /// <summary>
        /// Created on the first non-empty daily query and reused after that; Dispose releases it.
        /// </summary>
        private AccountAnalyzeLuaParse _luaParse = null;
        #region 实例变量
        private Grid mainGrid = new Grid();
        private DockPanel topPanel = new DockPanel() { LastChildFill = false, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        private System.Windows.Controls.Primitives.ToggleButton ToggleButton1 = new System.Windows.Controls.Primitives.ToggleButton();
        private System.Windows.Controls.Primitives.ToggleButton ToggleButton2 = new System.Windows.Controls.Primitives.ToggleButton();
        private DatePicker datePicker = new DatePicker();
        private OkButton btnQry = new OkButton() { IsDefault = false };
        private Button btnExport = new Button();
        private ScrollViewer scroll = new ScrollViewer() { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private Border border = new Border();
        private Label label1 = new Label();

        /// <summary>
        /// Holds the last fetched statement text, or the placeholder message when none came back;
        /// BtnExport_Click writes whatever it holds.
        /// </summary>
        private string _settlementInfo = string.Empty;
        #endregion 实例变量

        #region 构造函数

        public HisSettlementWidget(BrokerAccount account)
        {
            this.Resources = Application.Current.Resources;
            Content = mainGrid;
            this.SetBackgroundKey(BrushKeys.F1);
            Account = account;
            InitView();
            // Starts a query for the current date in day mode as soon as the widget is built.
            // Since the handler is async void, the constructor returns before the result arrives.
            BtnQry_Click(null, null);
        }
        #endregion 构造函数

        #region 私有函数
        private void InitView()
        {
            // Row 0 sizes itself to the toolbar, and row 1 takes the remaining height for the
            // scrollable statement.
            mainGrid.AddRows(GridLength.Auto, new GridLength(1, GridUnitType.Star));
            mainGrid.Margin = new Thickness(20, 0, 20, 20);

            topPanel.Margin = new Thickness(0, 10, 0, 10);
            mainGrid.AddChildFLight(topPanel, 0, 0, 1, 1);

            ToggleButton1.Content = "按日";
            ToggleButton1.Width = 40;
            ToggleButton1.IsChecked = true;
            ToggleButton1.Checked += ToggleButton1_Checked;
            // The Click and Checked handlers together keep exactly one of the two toggles checked.
            ToggleButton1.Click += ToggleButton1_Click;

            ToggleButton2.Content = "按月";
            ToggleButton2.Width = 40;
            ToggleButton2.IsChecked = false;
            ToggleButton2.Checked += ToggleButton2_Checked;
            ToggleButton2.Click += ToggleButton2_Click;
            topPanel.AddChildFLight(ToggleButton1, Dock.Left);
            topPanel.AddChildFLight(ToggleButton2, Dock.Left);

            datePicker.SelectedDateFormat = DatePickerFormat.Short;
            datePicker.SelectedDate = DateTime.Now;
            datePicker.Margin = new Thickness(10, 0, 0, 0);
            datePicker.VerticalContentAlignment = VerticalAlignment.Center;
            topPanel.AddChildFLight(datePicker, Dock.Left);


            btnQry.Content = "查询";
            btnQry.VerticalContentAlignment = VerticalAlignment.Center;
            btnQry.Width = 80;
            btnQry.Click += BtnQry_Click;
            btnQry.Margin = new Thickness(40, 0, 0, 0);
            topPanel.AddChildFLight(btnQry, Dock.Left);

            btnExport.Content = "导出";
            btnExport.Width = 80;
            btnExport.Click += BtnExport_Click;
            // Because LastChildFill is false, the export button keeps its 80-unit width, docked at
            // the right edge.
            topPanel.AddChildFLight(btnExport, Dock.Right);

            label1.FontFamily = new FontFamily("SimSun");
            border.BorderThickness = new Thickness(1);
            border.CornerRadius = new CornerRadius(2);
            border.SetBorderBrushKey(BrushKeys.L1);
            border.Child = label1;
            scroll.Content = border;
            mainGrid.AddChildFLight(scroll, 0, 1, 1, 1);
        }
        /// <summary>
        /// Clicking a toggle that is already checked unchecks it; this puts the check back so the
        /// user cannot leave both toggles off.
        /// </summary>
        private void ToggleButton1_Click(object sender, RoutedEventArgs e)
        {
            if (ToggleButton1.IsChecked == false)
            {
                ToggleButton1.IsChecked = true;
            }
        }
        private void ToggleButton2_Click(object sender, RoutedEventArgs e)
        {
            if (ToggleButton2.IsChecked == false)
            {
                ToggleButton2.IsChecked = true;
            }
        }
        /// <summary>
        /// Runs when this toggle becomes checked and clears the other one, which gives radio-button
        /// behaviour.
        /// </summary>
        private void ToggleButton1_Checked(object sender, RoutedEventArgs e)
        {
            if (ToggleButton1.IsChecked == true)
            {
                ToggleButton2.IsChecked = false;
            }
        }
        private void ToggleButton2_Checked(object sender, RoutedEventArgs e)
        {
            if (ToggleButton2.IsChecked == true)
            {
                ToggleButton1.IsChecked = false;
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        private async void BtnQry_Click(object sender, RoutedEventArgs e)
        {
            // Clears the previous result first, so a skipped or failed query never leaves an old
            // statement on screen.
            _settlementInfo = string.Empty;
            label1.Content = "";
            if (!datePicker.SelectedDate.HasValue) return;
            DateTime selectDate = datePicker.SelectedDate.Value;
            // Day mode sends 0 and month mode sends 1, chosen by whether the first toggle is
            // checked.
            int settlementType = ToggleButton1.IsChecked == true ? 0 : 1;
            // Day queries send the date as an eight-digit yyyyMMdd integer; month queries send a
            // six-digit yyyyMM integer.
            int tradingDay = settlementType == 0 ? int.Parse(selectDate.ToString("yyyyMMdd")) : int.Parse(selectDate.ToString("yyyyMM"));
            TradeCaller tc = TradeCallerManager.Get(Account);
            // When no TradeCaller exists for the account, the label stays empty and btnExport
            // keeps its previous state.
            if (tc == null) return;
            var arg = new GetSettlementInfoArg()
            {
                TradingDay = tradingDay,
                SettlementType = settlementType
            };
            var result = await tc.GetSettlementInfo(arg);
            if (!result.IsError)
            {
                _settlementInfo = result.Data;
            }
            // The enabled state is decided before the placeholder is stored below, so export is
            // offered only when real text came back.
            btnExport.IsEnabled = !string.IsNullOrWhiteSpace(_settlementInfo);
            if (string.IsNullOrWhiteSpace(_settlementInfo))
            {
                _settlementInfo = "无账单信息！";
            }
            else if (settlementType == 0)
            {
                // Only daily statements are parsed; the parser is created once and reused for
                // later queries.
                if (_luaParse == null)
                {
                    _luaParse = new AccountAnalyzeLuaParse();
                }
                _luaParse.ParseSettlement(Account, _settlementInfo, selectDate);
            }
            label1.Content = _settlementInfo;
        }
        /// <summary>
        /// 导出
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            string fileName = string.Empty;
            // The dialog only chooses a path. With CheckFileExists false, the user can type the
            // name of a file that does not exist yet.
            OpenFileDialog fileDialog = new OpenFileDialog() { Filter = "Excel Files (*.txt)|*.txt" };
            fileDialog.CheckFileExists = false;
            fileDialog.AddExtension = true;
            if (fileDialog.ShowDialog() == true)
            {
                fileName = fileDialog.FileName;
            }
            if (string.IsNullOrWhiteSpace(fileName)) return;
            // The comparison is ordinal and case-sensitive, so a name ending in .TXT is refused.
            if (!Path.GetExtension(fileDialog.SafeFileName).Equals(".txt"))
            {
                ShowTip("导出文件只能是txt文件！");
                return;
            }
            try
            {
                // A missing file is created empty first. The stream below opens in Append mode, so
                // each export adds to the end of an existing file rather than replacing it.
                if (!File.Exists(fileDialog.FileName))
                {
                    var created = File.Create(fileDialog.FileName);
                    created.Dispose();
                }
                FileStream fs = new FileStream(fileDialog.FileName, FileMode.Append);
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                // Writes the statement followed by CRLF, using Encoding.Default.
                sw.Write(_settlementInfo + "\r\n");
                sw.Flush();
                sw.Close();
                fs.Close();
                ShowTip("导出成功！");
            }
            catch (Exception ex)
            {
                // Any I/O error is shown through the tip window instead of propagating out of the
                // click handler.
                ShowTip(ex.Message);
            }
        }
        /// <summary>
        /// Shows the message in a modal 280 by 200 TradeWindow with a single 确定 button, owned by
        /// the opened SettleQryAndMfyPwdWindow. It blocks until the window closes and returns true
        /// only when ShowDialog returns true.
        /// </summary>
        private bool ShowTip(string message)
        {
            MessageBoxControl control = new MessageBoxControl(message, MessageBoxButtonType.Yes);
            TradeWindow window = new TradeWindow(true)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Width = 280,
                Height = 200,
                Content = control
            };
            control.accept_button.Content = "确定";
            control.accept_button.Padding = new Thickness(6, 0, 6, 0);
            control.accept_button.Width = 80;
            window.Owner = AppManager.GetInstance().GetOpenedWin<SettleQryAndMfyPwdWindow>();
            window.Loaded += WindowTipLoaded;
            window.Closed += WindowTipClosed;
            return window.ShowDialog() == true;
            // Sets the title and collapses the maximise and minimise buttons when a caption bar
            // exists, then unsubscribes itself so it runs once.
            void WindowTipLoaded(object obj, EventArgs e)
            {
                var win = obj as TradeWindow;
                if (win.CaptionBar != null)
                {
                    win.SetTitleContent("提示");
                    win.Title = "提示";
                    win.MaximizeButton.Visibility = System.Windows.Visibility.Collapsed;
                    win.MinimizeButton.Visibility = System.Windows.Visibility.Collapsed;
                }
                win.Loaded -= WindowTipLoaded;
            }
            void WindowTipClosed(object obj, EventArgs e)
            {
                var win = obj as TradeWindow;
                if (win.CaptionBar != null)
                {
                    win.Content = null;
                }
                win.Loaded -= WindowTipClosed;
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Guards Dispose so that repeated calls release _luaParse only once.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _luaParse?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the resources have already been released.
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion 私有函数

        #region 公共方法

        #endregion 公共方法
    }
}
