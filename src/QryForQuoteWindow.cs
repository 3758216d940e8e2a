/*
 * Shows the option quote-request records in a small borderless dialog. The constructor applies the
 * saved column settings for its config key, positions the window, builds the layout and then the
 * grid. The grid is bound to a DataTable whose columns come from the shared column configs. Each
 * refresh, from the button or when the window becomes visible, fetches all records, sorts them
 * newest first and rebuilds the table rows.
 */
using Flight.Base;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    public class QryForQuoteWindow : TradeWindow
    {
        /// <summary>
        /// Static, so every instance shares this array. Each Name is also the DataTable column name
        /// that BuildRow writes to. Column 0 is hidden and BuildRow never fills it, so its cells
        /// stay null.
        /// </summary>
        private static readonly ColumnConfig[] columnConfigs = new ColumnConfig[]
        {
           new ColumnConfig(){ID=0,Name="编号" ,ColumnType=ColumnType.String,Visibility= Visibility.Collapsed },
            new ColumnConfig(){ID=1,Name="询价时间" ,Width=65,ColumnType=ColumnType.String,Horizontal= System.Windows.HorizontalAlignment.Left},
            new ColumnConfig(){ID=2,Name="合约代码" ,Width=100,ColumnType=ColumnType.String,Horizontal= System.Windows.HorizontalAlignment.Left},
            new ColumnConfig(){ID=3,Name="交易所" ,Width=60,ColumnType=ColumnType.String,Horizontal= System.Windows.HorizontalAlignment.Left},
            new ColumnConfig(){ID=4,Name="状态" ,Width=258,ColumnType=ColumnType.String,Horizontal= System.Windows.HorizontalAlignment.Left}
        };

        /// <summary>
        /// 标记排序的列
        /// </summary>
        private string sortedColumnID;

        /// <summary>
        /// 标记表格列配置的键
        /// </summary>
        private readonly string widgetConfigKey;

        /// <summary>
        /// 关闭按钮
        /// </summary>
        public FlightSystemButton closeButton = new FlightSystemButton() { ButtonType = FlightSystemButtonType.Close };

        /// <summary>
        /// 缓存原始数据集
        /// </summary>
        private System.Data.DataTable _dataTable = new System.Data.DataTable();

        /// <summary>
        /// 表格
        /// </summary>
        private DataGrid dataGrid = new DataGrid() { Name = "QryForQuoteWidget" };     

        /// <summary>
        /// 排序方式
        /// </summary>
        private bool sortDirectionAscending = true;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="parentWin">父窗口</param>
        public QryForQuoteWindow(Window parentWin, string configKey) :
            base(false)
        {
            // Must be set before the two calls that read it: the settings update below and
            // GenerateDataGrid in InitGrid.
            widgetConfigKey = configKey;
            // The sort column and direction are passed by ref, so this call may replace their
            // defaults (no column, ascending).
            QueryConfigsManager.Instance.UpdateDataGridColumnConfigs(QueryConfigsManager.QueryWidgetName.ForQuoteWindow, widgetConfigKey, columnConfigs, ref sortedColumnID, ref sortDirectionAscending);

            Width = 520;
            Height = 380;
            HideCaptionBar();

            Owner = parentWin; SetShowInTaskbar(false);
            Title = "询价记录";
            // An empty parent size means no reference area is known, so the window falls back to
            // centering on the screen.
            if (UserManger.Current.ParentSize == Size.Empty)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // Width and Height are set above because centering depends on them. For example, a
                // 1920x1080 parent gives Left = 700 and Top = 350. A parent smaller than the
                // window gives 0 through Math.Max.
                Left = Math.Max((UserManger.Current.ParentSize.Width - Width) / 2, 0);
                Top = Math.Max((UserManger.Current.ParentSize.Height - Height) / 2, 0);
                Left = Left < 0 ? 0 : Left;
                Top = Top < 0 ? 10 : Top;
            }
            
            EnableDragging();
            this.InitView();
            this.InitGrid();
            // After loading, Owner is replaced by the application's main window, so parentWin is
            // the owner only until then.
            this.Loaded += QryForQuoteWindow_Loaded;
            this.IsVisibleChanged += QryForQuoteWindow_IsVisibleChanged;
        }

        private void QryForQuoteWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// 可见发生变化
        /// </summary>
        private async void QryForQuoteWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While embedding, visibility changes trigger no query.
            if (AppManager.GetInstance().IsEmbeding)
            {
                return;
            }

            // Only becoming visible queries, so every show reloads the list. Hiding does nothing.
            if ((bool)e.NewValue)
            {
                // ReRefresh's own awaits resume on the captured UI context, so its table update
                // runs there. ConfigureAwait(false) only affects the empty rest of this handler.
                await ReRefresh().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 初始化表格
        /// </summary>
        private void InitGrid()
        {
            // The grid is passed by ref, so this call may hand back a different DataGrid instance.
            QueryStyle.GenerateDataGrid(widgetConfigKey, columnConfigs, ref dataGrid);

            foreach (ColumnConfig item in columnConfigs)
            {
                // Every column holds a RowValue, which pairs display text with a foreground brush
                // key.
                this._dataTable.Columns.Add(new DataColumn(item.Name, typeof(RowValue)));
            }

            this.dataGrid.ItemsSource = this._dataTable.DefaultView;
            this.dataGrid.AutoGeneratedColumns += DataGrid_AutoGeneratedColumns;
        }


        /// <summary>
        /// 表格自动生成列完成后辅助操作
        /// </summary>
        private void DataGrid_AutoGeneratedColumns(object sender, EventArgs e)
        {
            // Registers the generated columns under this window's config key.
            QueryConfigsManager.Instance.AddDataGridInDictionary(this.widgetConfigKey, this.dataGrid.Columns);
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitView()
        {
            // Root layout: title bar docked top, refresh bar docked bottom. The grid panel is
            // added last without a dock, so it fills the remaining space.
            DockPanel border = new DockPanel();
            border.SetBackgroundKey(BrushKeys.F1);

            Grid pnl = new Grid();
            pnl.AddRows(new GridLength(30, GridUnitType.Pixel), new GridLength(1.0, GridUnitType.Star));
            pnl.SetBackgroundKey(BrushKeys.F1);
            pnl.SetResourceReference(Control.ForegroundProperty, BrushKeys.C1);

            // 标题栏
            DockPanel top = new DockPanel() { Height=30, LastChildFill = false };
            // LastChildFill is false on this bar, so the close button sits at the right edge and
            // is not stretched.
            top.SetBackgroundKey(BrushKeys.F1);

            Image titleIcon = new Image() { Source = FlightWindowCaptionBar.CreateIconImageSource(), Width = 24, Height = 24, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(4, 3, 5, 3) };
            Label title = new Label() { Content = "期权询价记录", FontWeight = System.Windows.FontWeights.ExtraBold, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            top.AddChildFLight(titleIcon, Dock.Left);
            top.AddChildFLight(title, Dock.Left);
            top.AddChildFLight(closeButton, Dock.Right);
            closeButton.Click += CloseButton_Click;
            border.AddChildFLight(top, Dock.Top);

            StackPanel topBtn = new StackPanel() { Height = 40, Margin = new Thickness(10, 5, 5, 5) };
            Button btnRefresh = new Button() { Width = 80, Height = 28, Content = "刷新",HorizontalAlignment= HorizontalAlignment.Left };
            btnRefresh.Click += BtnRefresh_Click;
            topBtn.Children.Add(btnRefresh);
            // Docked before the grid panel is added, so the button row keeps its 40 pixels at the
            // bottom.
            border.AddChildFLight(topBtn, Dock.Bottom);

            // 数据表格
            Grid gridDataPanel = new Grid();
            Border borderGrid = new Border()
            {
                BorderThickness = new System.Windows.Thickness(1),
                Margin=new Thickness(10,5, 10, 5)
            };
            borderGrid.SetBorderBrushKey(BrushKeys.L1);
            borderGrid.Child = this.dataGrid;
            this.dataGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            gridDataPanel.Children.Add(borderGrid);
            // As the root DockPanel's last child, this panel takes all space left between the two
            // bars.
            border.Children.Add(gridDataPanel);
            Content = border;
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await ReRefresh().ConfigureAwait(false);
        }

        /// <summary>
        /// 点击关闭按钮
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 重新查询
        /// </summary>
        private async Task ReRefresh()
        {
            ResultInfo<List<ForQuoteInfo>> result = await TradeCallerManager.Main.GetForQuote();
            // On failure the error is logged and shown. The table keeps its previous rows.
            if (result.IsError)
            {
                LogHelper.Trade.LogError(result.ErrorMsg);
                MessageTip.SetError("查询询价记录失败", result.ErrorMsg);
                return;
            }

            // An empty result also leaves the old rows in place rather than clearing them.
            if (result.Data == null || result.Data.Count == 0)
            {
                return;
            }

            // Sorts by the full InsertTime, date included, even though the grid shows only the
            // time of day.
            result.Data = result.Data.OrderByDescending(x=>x.InsertTime).ToList();
            UpdateDataTable(result.Data);
        }

        /// <summary>
        /// 更新表格数据
        /// </summary>
        /// <param name="infos">期权询价列表</param>
        private void UpdateDataTable(List<ForQuoteInfo> infos)
        {
            if (infos == null || infos.Count == 0)
            {
                return;
            }

            // Suspends notifications, index maintenance and constraints during the bulk replace.
            // EndLoadData below resumes them.
            this._dataTable.BeginLoadData();

            // 清除数据
            if (this._dataTable.Rows != null && this._dataTable.Rows.Count > 0)
            {
                // Each refresh replaces the whole row set, so no rows from earlier queries remain.
                this._dataTable.Rows.Clear();
            }

            // 更新数据
            foreach (ForQuoteInfo item in infos)
            {
                DataRow dataRow = this.BuildRow(item);
                this._dataTable.Rows.Add(dataRow);
            }           

            this._dataTable.EndLoadData();
        }


        /// <summary>
        /// 构造一行新的数据
        /// </summary>
        /// <returns>新一行数据</returns>
        private DataRow BuildRow(Flight.TradeCore.ForQuoteInfo info)
        {
            // The new row has the table's schema but is not yet part of it. UpdateDataTable adds
            // it.
            DataRow dataRow = this._dataTable.NewRow();

            // All cells use the same foreground key. No status-based coloring is applied.
            string wordForeground = BrushKeys.C1;

            // Only HH:mm:ss is shown, so records from different days look alike. The newest-first
            // order still follows the full timestamp.
            dataRow["询价时间"] = new RowValue(info.InsertTime.ToString("HH:mm:ss"), wordForeground);
            dataRow["合约代码"] = new RowValue(info.Symbol, wordForeground);
            // The exchange is shown by its enum description text rather than its raw value.
            dataRow["交易所"] = new RowValue(info.Exchange.GetEnumDescription(), wordForeground); 
            dataRow["状态"] = new RowValue(info.StatusMsg, wordForeground);

            return dataRow;
        }
    }
}
