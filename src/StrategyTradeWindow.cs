/*
 * Pop-up window that lists the fills of one strategy for a symbol. The constructor sizes a
 * fixed-width window, builds the grid through InitDataGrid and docks it as the content. Callers
 * then pass fills to LoadData, which rebuilds a DataTable of RowValue cells through BuildRow. When
 * there is more than one fill, it appends a summary row from CreateTotalRow. Column names in
 * columnConfigs double as DataTable column keys, so BuildRow and CreateTotalRow rely on those
 * exact names.
 */
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.Strategy;
using Privotec.CompositeControl;
using Privotec.UI;
using Privotec.UI.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 策略的成交明细弹窗
    /// </summary>
    class StrategyTradeWindow : TradeWindow
    {
        //列表展示
        private DataGrid dataGrid = new DataGrid() { Name = "StrategyTradeControl" };
        //表格数据结构
        private DataTable dataTable = new DataTable();
        /// <summary>
        /// Default text brush for cells that are not coloured by value.
        /// </summary>
        private readonly string brushkey = BrushKeys.C1;
        //列配置
        readonly ColumnConfig[] columnConfigs = new ColumnConfig[]
        {
            new ColumnConfig() { ID = 1, Name = "时间",Width=80,ColumnType=ColumnType.String,Horizontal=HorizontalAlignment.Left },
            new ColumnConfig() { ID = 2, Name = "方向",Width=80,ColumnType=ColumnType.String },
            new ColumnConfig() { ID = 3, Name = "成交价",Width=80,ColumnType=ColumnType.Preceise},
            new ColumnConfig() { ID = 4, Name = "成交量",Width=80,ColumnType=ColumnType.Number },
            new ColumnConfig() { ID = 5, Name = "平仓盈亏",Width=80,ColumnType=ColumnType.Preceise },
            new ColumnConfig() { ID = 6, Name = "手续费" ,Width=80,ColumnType=ColumnType.Preceise}
        };

        public StrategyTradeWindow(StrategyType strategy, string symbol) : base(false)
        {
            Height = 400;
            Width = 496;
            // MinWidth and MaxWidth equal Width, so the window cannot be resized horizontally.
            MinWidth = 496;
            MaxWidth = 496;
            HideMaxAndMinBtn();
            Title = strategy.GetEnumDescription() + "成交明细（" + symbol + "）";
            SetTitleContent(Title);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitDataGrid();
            this.dataGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            DockPanel dock = new DockPanel() { LastChildFill = true };
            dock.Children.Add(dataGrid);
            DockPanel.SetDock(dataGrid, Dock.Top);
            Content = dock;
        }

        /// <summary>
        /// 初始化datagrid
        /// </summary>
        public void InitDataGrid()
        {
            QueryStyle.GenerateDataGrid("", columnConfigs, ref dataGrid, false, null, false);
            foreach (var item in columnConfigs)
            {
                // Every column holds RowValue objects, and the config Name is the key that
                // BuildRow and CreateTotalRow index by.
                dataTable.Columns.Add(new DataColumn(item.Name, typeof(RowValue)));
            }
            dataGrid.ItemsSource = dataTable.DefaultView;
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="tradeInfos"></param>
        public void LoadData(List<TradeDeatilInfo> tradeInfos)
        {
            UpdateDataTable(tradeInfos);
        }

        /// <summary>
        /// 构建数据源
        /// </summary>
        /// <param name="tradeInfos"></param>
        private void UpdateDataTable(List<TradeDeatilInfo> tradeInfos)
        {
            // A null or empty list returns early and leaves any earlier rows on screen.
            if (tradeInfos == null || tradeInfos.Count == 0)
            {
                return;
            }
            if (null != dataTable.Rows && dataTable.Rows.Count > 0)
            {
                dataTable.Rows.Clear();
            }
            // BeginLoadData and EndLoadData suspend notifications, index maintenance and
            // constraints while the rows are added in bulk.
            dataTable.BeginLoadData();
            foreach (var item in tradeInfos)
            {
                var row = BuildRow(item);
                dataTable.Rows.Add(row);
            }
            // A single fill needs no total, so the summary row appears only from two fills on.
            if (dataTable.Rows.Count > 1)
            {
                CreateTotalRow();
            }
            dataTable.EndLoadData();
        }

        private void CreateTotalRow()
        {
            double closeProfit = 0;
            double fee = 0;
            int volume = 0;
            if (dataTable.Rows.Count <= 0)
            {
                return;
            }
            foreach (DataRow row in dataTable.Rows)
            {
                var profit = (RowValue)row["平仓盈亏"];
                var fe = (RowValue)row["手续费"];
                var vol = (RowValue)row["成交量"];
                // Totals read the Value inside each RowValue, passing 0 as the default argument.
                // For example, profits 10.5 and -3.2, fees 1.2 and 1.2 and volumes 1 and 2 give
                // 7.3, 2.4 and 3.
                closeProfit += profit.Value.ToDouble(0);
                fee += fe.Value.ToDouble(0);
                volume += vol.Value.ToInt(0);
            }
            DataRow r = dataTable.NewRow();
            // The total row is added before its cells are set; its time, direction and price cells
            // stay empty.
            dataTable.Rows.Add(r);
            // Only the profit total takes its brush from the profit helper; the fee and volume
            // totals use the default brush.
            r["平仓盈亏"] = new RowValue(Math.Round(closeProfit, 2), QueryStyle.GetBrushKeyForProfit(closeProfit));
            r["手续费"] = new RowValue(Math.Round(fee, 2), brushkey);
            r["成交量"] = new RowValue(volume, brushkey);
        }

        private DataRow BuildRow(TradeDeatilInfo data)
        {
            DataRow row = dataTable.NewRow();
            row["时间"] = new RowValue(data.ExecutionTime.ToString("HH:mm:ss"), brushkey);

            // The direction text is the side description followed by the first character of the
            // offset description.
            string strSide = data.OrderSide.GetEnumDescription() + data.Offset.GetEnumDescription().First().ToString();
            row["方向"] = new RowValue(strSide, QueryStyle.GetBrushKey("买卖", data.OrderSide.GetEnumDescription()));
            row["成交价"] = new RowValue(Math.Round(data.Price, 3).ToString(), brushkey);
            row["成交量"] = new RowValue(data.Volume.ToString(), brushkey);
            // Opening fills have no close profit, so that cell is blank. Price is rounded to 3
            // decimals, while profit and fee are rounded to 2.
            row["平仓盈亏"] = new RowValue(data.Offset == Offset.Open ? "" : Math.Round(data.CloseProfit, 2).ToString(), QueryStyle.GetBrushKeyForProfit(data.CloseProfit)); ;
            row["手续费"] = new RowValue(Math.Round(data.Fee, 2).ToString(), brushkey);
            return row;
        }
    }
}
