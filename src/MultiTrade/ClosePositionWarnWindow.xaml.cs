/*
 * Shows a warning listing, for each broker account, the quantity to close beside the available
 * quantity, and lets the user go on or cancel. The constructor builds the grid from columnConfigs,
 * fills a DataTable from the passed tuples and grows the window to fit the rows. OK can also
 * switch off the CloseAvailableConfirm setting. The Closing handler disposes the DataTable, so the
 * table is not used after the window closes.
 */
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCenter;
using Privotec.UI;
using Privotec.UI.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Flight.FutureTrader.MultiTrade
{
    /// <summary>
    /// ClosePositionWarnWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ClosePositionWarnWindow : Privotec.CompositeControl.TradeWindow, IDisposable
    {
        /// <summary>
        /// Each entry names both a grid column and a DataTable column, and InitData fills rows by
        /// these same names, so renaming one here means renaming the matching indexer in InitData.
        /// </summary>
        private readonly ColumnConfig[] columnConfigs = new ColumnConfig[]
        {
            new ColumnConfig(){Name="账户备注",Width=178,ColumnType=ColumnType.String,Horizontal = HorizontalAlignment.Left },
            new ColumnConfig(){Name="平仓手数",Width=69,ColumnType=ColumnType.Number,Horizontal = HorizontalAlignment.Center },
            new ColumnConfig(){Name="可用手数",Width=69,ColumnType=ColumnType.Number,Horizontal = HorizontalAlignment.Center },
        };
        private DataTable dataTable = new DataTable();
        private readonly string brushkey = BrushKeys.C1;

        /// <summary>
        /// Each tuple holds the account, then the quantity to close (Item2), then the available
        /// quantity (Item3). Without parentWindow no Owner is set, so CenterOwner has no owner to
        /// center on.
        /// </summary>
        public ClosePositionWarnWindow(List<Tuple<BrokerAccount, int, int>> infos, Window parentWindow = null) : base(false)
        {
            InitializeComponent();
            if (parentWindow != null)
                Owner = parentWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            PrivotecIcon privotecIcon = new PrivotecIcon("DrawingGroup.About", BrushKeys.Gold7, BrushKeys.Gold7)
            {
                SizePattern = IconSizePattern._12,
            };
            gridIcon.Children.Add(privotecIcon);
            HideMaxAndMinBtn();
            SetTitleContent("平仓手数不足");
            InitData(infos);
            Closing += ClosePositionWarnWindow_Closing;
        }

        private void ClosePositionWarnWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Disposing here releases the DataTable however the window closes, by button or by the
            // title bar.
            Dispose();
        }

        private void InitData(List<Tuple<BrokerAccount, int, int>> infos)
        {
            QueryStyle.GenerateDataGrid("", columnConfigs, ref dataGrid, false, null, false);
            dataGrid.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            foreach (ColumnConfig config in columnConfigs)
                dataTable.Columns.Add(new DataColumn(config.Name, typeof(RowValue)));
            dataGrid.ItemsSource = dataTable.DefaultView;
            // Room is left for a header row plus up to five data rows: 3 accounts give 4 row
            // heights, while 8 accounts are capped at 6.
            dataGrid.Height = infos.Count > 5 ? 6 * dataGrid.RowHeight : (infos.Count + 1) * dataGrid.RowHeight;
            // The window grows by the grid height, so this must run after the grid height is set
            // above.
            Height += dataGrid.Height;
            foreach (var item in infos)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["账户备注"] = new RowValue(TradeAccountManager.GetAccountName(item.Item1), brushkey);
                dataRow["平仓手数"] = new RowValue(item.Item2.ToString(), brushkey);
                dataRow["可用手数"] = new RowValue(item.Item3.ToString(), brushkey);
                dataTable.Rows.Add(dataRow);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, DialogResult reports the choice to a ShowDialog caller, and setting it
            // throws if the window was not shown as a dialog.
            DialogResult = false;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // The setting is written only when the box is checked; unchecked or indeterminate
            // leaves it as it was.
            if (chkIgnore.IsChecked == true)
                SettingManager.Instance.SetValue(ConfigureKeys.CloseAvailableConfirm, "false");
            Close();
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the DataTable is released, and the disposing flag is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            dataTable.Dispose();
        }
    }
}
