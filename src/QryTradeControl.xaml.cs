/*
 * Shows trade records for the selected accounts in a WPF DataGrid backed by a DataTable whose
 * cells are all RowValue objects. Data comes from DataCenterManger.TradeCenter in two ways: a full
 * snapshot on visibility, account, group-type, variety or product-class changes, or a single
 * account's list through TransactionDataChanged. Both paths go through UpdateDataTable, which
 * maintains _tradeInfos, and then UpdateTable rebuilds every row, filters by group type, variety
 * and _productClass, appends a totals row and reapplies the current sort. Sort column and
 * direction are loaded from and saved to QueryConfigsManager under widgetConfigKey, and Request
 * asks the trade center to re-query each shown account.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Flight.Base;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Hevo.Cbas.ModelComon;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 交易成交
    /// </summary>
    internal class QryTradeControl : QryMultiAccountControl, IDisposable
    {
        /// <summary>
        /// The column the table is currently sorted by, assigned through the ref argument of
        /// QueryStyle.SortDataTable; it stays null until a sort is applied, and UpdateTable reuses
        /// it to sort again after every rebuild.
        /// </summary>
        private System.Windows.Controls.DataGridColumn sortedColumn = null;
        /// <summary>
        /// Saved sort column ID as text, filled in Init from the stored config, parsed in
        /// DataGrid_AutoGeneratedColumns and rewritten on every header click.
        /// </summary>
        private string sortedColumnID = null;
        /// <summary>
        /// Key under which this instance's column layout and sort state are stored; it also decides
        /// IsDiyWidget.
        /// </summary>
        private readonly string widgetConfigKey;
        /// <summary>
        /// True whenever the key differs from the TradeWidget name; such instances do not switch
        /// the main contract when a cell is clicked.
        /// </summary>
        private bool IsDiyWidget
        {
            get { return widgetConfigKey != QueryConfigsManager.QueryWidgetName.TradeWidget.ToString(); }
        }
        private readonly string brushkey = Hevo.UI.BrushKeys.C1;
        //数据表
        private System.Windows.Controls.DataGrid dataGrid = new System.Windows.Controls.DataGrid() { Name = "QryTradeControl" };
        /// <summary>
        /// Holds one column per ColumnConfig, named by its Name and typed RowValue; BuildRow and
        /// CreateTotalRow address cells by these names, so a renamed config must be renamed there
        /// too.
        /// </summary>
        private DataTable dataTable = new DataTable();
        private System.Windows.Controls.DockPanel main_panel = new System.Windows.Controls.DockPanel() { LastChildFill = true };
        private bool sortDirectionAscending = true;
        /// <summary>
        /// Stays false until the control first becomes visible, so that first show displays cached
        /// data without sending a request.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// The ID is what gets persisted as the sort column and matched against header tags, while
        /// Name is also the DataTable column name; Init may overwrite entries with saved settings.
        /// </summary>
        private readonly ColumnConfig[] columnConfigs = new ColumnConfig[]
        {
            new ColumnConfig() { ID = 0, Name = "成交编号", Width = 95, ColumnType = ColumnType.Number, Visibility = System.Windows.Visibility.Collapsed },
            new ColumnConfig() { ID = 1, Name = "时间", Width = 65, ColumnType = ColumnType.String, Horizontal = System.Windows.HorizontalAlignment.Left },
            new ColumnConfig() { ID = 2, Name = "合约", Width = 100, ColumnType = ColumnType.String, Horizontal = System.Windows.HorizontalAlignment.Left, ColumnStyle = ColumnStyleType.TextLink },
            new ColumnConfig() { ID = 3, Name = "买卖", Width = 40, ColumnType = ColumnType.String },
            new ColumnConfig() { ID = 4, Name = "开平", Width = 40, ColumnType = ColumnType.String },
            new ColumnConfig() { ID = 5, Name = "成交价", Width = 65, ColumnType = ColumnType.Preceise },
            new ColumnConfig() { ID = 6, Name = "平仓盈亏(逐笔)", Width = 80, ColumnType = ColumnType.Preceise },
            new ColumnConfig() { ID = 7, Name = "手续费", Width = 60, ColumnType = ColumnType.Preceise },
            new ColumnConfig() { ID = 8, Name = "成交量", Width = 50, ColumnType = ColumnType.Number },
            new ColumnConfig() { ID = 9, Name = "主场号", Width = 95, ColumnType = ColumnType.Number },
            new ColumnConfig() { ID = 10, Name = "账户", Width = 146, ColumnType = ColumnType.String, Horizontal = System.Windows.HorizontalAlignment.Left, SequenceNumber = 0, Visibility = System.Windows.Visibility.Collapsed, ColumnStyle = ColumnStyleType.ShowTip },
            new ColumnConfig() { ID = 11, Name = "期商账号", Width = 1, ColumnType = ColumnType.String, Visibility = System.Windows.Visibility.Collapsed },
            new ColumnConfig() { ID = 12, Name = "账户编号", Width = 1, ColumnType = ColumnType.String, Visibility = System.Windows.Visibility.Collapsed },
            new ColumnConfig() { ID = 13, Name = "投保", Width = 45, ColumnType = ColumnType.String, Horizontal = System.Windows.HorizontalAlignment.Left, SequenceNumber = 10 },
        };

        /// <summary>
        /// Merged trade list across all shown accounts, either replaced or patched per account in
        /// UpdateDataTable; the click handler also checks clicked text against its symbols.
        /// </summary>
        private List<TransactionInfo> _tradeInfos = new List<TransactionInfo>();

        public QryTradeControl(string configKey, TradeGroup group = null, BrokerAccount account = null, MultiDataGroupType groupType = MultiDataGroupType.Detail, TableGroupControl groupControl = null)
            : base(group, account, groupType, groupControl)
        {
            // Must be assigned before Init, which reads it to load saved settings and build the
            // grid.
            widgetConfigKey = configKey;
            Init();
            SetDataGrid(dataGrid, columnConfigs);
        }

        private void Init()
        {
            // Saved widths, visibility and sort state are written into columnConfigs before
            // InitDataGrid builds columns from them, so this call has to come first.
            QueryConfigsManager.Instance.UpdateDataGridColumnConfigs(QueryConfigsManager.QueryWidgetName.TradeWidget, widgetConfigKey, columnConfigs, ref sortedColumnID, ref sortDirectionAscending);

            InitDataGrid();
            this.main_panel.Children.Add(this.dataGrid);
            System.Windows.Controls.DockPanel.SetDock(this.dataGrid, System.Windows.Controls.Dock.Top);
            this.Content = this.main_panel;

            this.IsVisibleChanged += OnVisibleChanged;
            // Per-account updates arrive here; Dispose removes this handler again.
            DataCenterManger.TradeCenter.TransactionDataChanged += TradeDao_TradeDataChanged;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases the table and detaches both data-center events whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            dataTable.Dispose();
            // Removing a handler that LinkOptions never added has no effect, so this is fine for
            // instances that did not link options.
            NotifyCommands.Instance.ProductClassChanged -= Instance_ProductClassChanged;

            if (DataCenterManger.TradeCenter != null)
            {
                DataCenterManger.TradeCenter.TransactionDataChanged -= TradeDao_TradeDataChanged;
            }
        }

        private void OnVisibleChanged(object obj, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Reacts only when the control becomes visible and the app is not embedding: cached
            // data is shown at once, and from the second show on a fresh request follows.
            if (!AppManager.GetInstance().IsEmbeding && (bool)e.NewValue)
            {
                UpdateDataTable(DataCenterManger.TradeCenter.Get(GetAccounts()));

                if (!_isLoaded)
                {
                    _isLoaded = true;
                    return;
                }
                Request("OnVisible");
            }
        }

        /// <summary>
        /// Only trades of this product class become rows; it starts as 期货 and is changed only
        /// through Instance_ProductClassChanged.
        /// </summary>
        Flight.Base.ProductClass _productClass = Flight.Base.ProductClass.期货;
        /// <summary>
        /// Subscribes to product class changes and applies the default class right away only if it
        /// differs from 期货, which is already the initial value.
        /// </summary>
        public void LinkOptions()
        {
            NotifyCommands.Instance.ProductClassChanged += Instance_ProductClassChanged;
            Flight.Base.ProductClass prodClass = TradeHelper.GetDefaultProductClass();
            if (prodClass != Flight.Base.ProductClass.期货)
            {
                Instance_ProductClassChanged(prodClass);
            }
        }

        private void Instance_ProductClassChanged(Flight.Base.ProductClass obj)
        {
            // 期转现 is shown under 期货, so those trades appear in the futures view.
            if (obj == Flight.Base.ProductClass.期转现)
            {
                obj = Base.ProductClass.期货;
            }
            _productClass = obj;
            if (this.IsVisible)
            {
                UpdateDataTable(DataCenterManger.TradeCenter.Get(GetAccounts()));
            }
        }
        void TradeDao_TradeDataChanged(BrokerAccount account, TransactionInfo tradeInfo)
        {
            // Ignores accounts this control does not show; the account is passed on so only its
            // entries in _tradeInfos are replaced.
            if (GetAccounts().Contains(account))
            {
                // The event may be raised off the UI thread, so the visibility is read and the
                // table is updated through the dispatcher.
                this.Dispatcher.InvokeAsync(() =>
                {
                    // Updates skipped while hidden are not lost, because OnVisibleChanged reloads
                    // the full snapshot when the control is shown again.
                    if (!this.IsVisible)
                    {
                        return;
                    }
                    UpdateDataTable(DataCenterManger.TradeCenter.Get(account), account);
                });
            }
        }
        #region DataGrid
        public void InitDataGrid()
        {
            var dicHeaderRelationship = new Dictionary<string, string>
            {
                { "账户", "期商账号" },
            };
            QueryStyle.GenerateDataGrid(widgetConfigKey, columnConfigs, ref dataGrid, true, dicHeaderRelationship, false);
            foreach (ColumnConfig column in columnConfigs)
            {
                // Columns are added in columnConfigs order and all typed RowValue, so every cell
                // written must be a RowValue.
                dataTable.Columns.Add(new DataColumn(column.Name, typeof(RowValue)));
            }
            dataGrid.PreviewMouseDown += GridData_PreviewMouseDown;
            dataGrid.ItemsSource = dataTable.DefaultView;
            dataGrid.ContextMenu = new System.Windows.Controls.ContextMenu();
            System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
            item.Header = "刷新";
            item.Click += Item_Click;
            dataGrid.ContextMenu.Items.Add(item);
            this.dataGrid.Sorting += GridData_Sorting;
            this.dataGrid.AutoGeneratedColumns += DataGrid_AutoGeneratedColumns;
        }

        /// <summary>
        /// Restores the saved sort: if sortedColumnID parses, it finds the column whose header Tag
        /// holds a ColumnConfig with that ID, sets its arrow and sorts the table, which also sets
        /// sortedColumn. The lookup expects every header to be a DataGridColumnHeader tagged with a
        /// ColumnConfig. The columns are registered with QueryConfigsManager whether or not a sort
        /// was found.
        /// </summary>
        private void DataGrid_AutoGeneratedColumns(object sender, EventArgs e)
        {
            if (int.TryParse(sortedColumnID, out int ID))
            {
                var column = this.dataGrid.Columns.FirstOrDefault(x => ((x.Header as System.Windows.Controls.Primitives.DataGridColumnHeader).Tag as ColumnConfig).ID == ID);
                if (column != null)
                {
                    if (sortDirectionAscending)
                    {
                        column.SortDirection = ListSortDirection.Ascending;
                    }
                    else
                    {
                        column.SortDirection = ListSortDirection.Descending;
                    }
                    QueryStyle.SortDataTable(dataTable, column, ref sortedColumn, columnConfigs, false);
                }
            }
            QueryConfigsManager.Instance.AddDataGridInDictionary(widgetConfigKey, this.dataGrid.Columns);
        }

        private void GridData_Sorting(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the grid's own sorting, so rows are ordered by
            // QueryStyle.SortDataTable on the DataTable itself.
            e.Handled = true;
            System.Windows.Controls.DataGridColumn dataGridColumn = e.Column;
            // Anything that is not Descending, including null on an unsorted column, becomes
            // Descending, so clicks cycle null, Descending, Ascending, Descending.
            dataGridColumn.SortDirection = (dataGridColumn.SortDirection != ListSortDirection.Descending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            if (dataGridColumn.SortDirection == ListSortDirection.Ascending)
            {
                sortDirectionAscending = true;
            }
            else
            {
                sortDirectionAscending = false;
            }
            QueryStyle.SortDataTable(dataTable, e.Column, ref sortedColumn, columnConfigs, true);

            // The column's ConfigColumn ID, not its position, is stored so the saved sort survives
            // reordering or hiding columns.
            int columnID = ((dataGridColumn.Header as System.Windows.Controls.Primitives.DataGridColumnHeader).Tag as ColumnConfig).ID;
            sortedColumnID = columnID.ToString();
            var transValues = new Dictionary<string, string>();
            transValues.Add(QueryDataGridConfigsXmlKeys.WidgetSortDirectionAscendingAttribute, sortDirectionAscending.ToString());
            transValues.Add(QueryDataGridConfigsXmlKeys.WidgetSortColumnIDAttribute, sortedColumnID);
            QueryConfigsManager.Instance.SetValue(QueryConfigsManager.QueryWidgetName.TradeWidget, widgetConfigKey
              , QueryConfigsManager.ConfigNodeName.WidgetConfigNode, transValues, columnID.ToString(), columnConfigs);
        }

        /// <summary>
        /// Clicking a TextBlock whose text is the symbol of a listed trade switches the
        /// application's main contract to it; clicks on other text, such as a time, fail the
        /// Contains check and do nothing.
        /// </summary>
        private void GridData_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var point = e.GetPosition(this.dataGrid);
            var rowColumnInfo = this.dataGrid.InputHitTest(point);
            if (rowColumnInfo != null && rowColumnInfo is System.Windows.DependencyObject)
            {
                var txt = rowColumnInfo as System.Windows.Controls.TextBlock;
                if (txt == null)
                {
                    return;
                }
                if (IsDiyWidget)
                {
                    return;
                }
                var symbol = txt.Text;
                //跳转行情界面
                if (!string.IsNullOrWhiteSpace(symbol))
                {
                    if (_tradeInfos.Select(x => x.Symbol).Contains(symbol))
                    {
                        Ths.Sdk.MainCodeArgs code = new Ths.Sdk.MainCodeArgs()
                        {
                            newCode = new Code_F(symbol),
                            ForceSkip = true
                        };
                        UserManger.Current.SetApplicationCode(code);
                    }
                }
            }
        }


        #endregion
        private void Item_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Rows are cleared at once so the grid stays empty until the refreshed data comes back
            // through TransactionDataChanged.
            if (this.dataTable.Rows != null && this.dataTable.Rows.Count > 0)
                this.dataTable.Rows.Clear();
            Request("Refresh");
        }

        #region 更新界面

        /// <summary>
        /// When hidden, neither the redraw nor the request happens here; OnVisibleChanged covers
        /// both once the control is shown.
        /// </summary>
        public void ChangeAccount(TradeGroup group, BrokerAccount account)
        {
            base.ChangeAccount(group, account);
            if (this.IsVisible)
            {
                UpdateDataTable(DataCenterManger.TradeCenter.Get(GetAccounts()));
                Request("ChangeAccount");
            }
        }

        /// <summary>
        /// Checks IsLoaded rather than IsVisible and sends no request, so only cached data is
        /// regrouped.
        /// </summary>
        public void SetGroupType(MultiDataGroupType groupType, BrokerAccount account)
        {
            base.SetGroupType(groupType, account);
            if (this.IsLoaded)
            {
                UpdateDataTable(DataCenterManger.TradeCenter.Get(GetAccounts()));
            }
        }

        /// <summary>
        /// The variety filter is read from GroupControl.VarietyCode in GetDisplayTradeInfos, so
        /// this only rebuilds the table from cached data.
        /// </summary>
        public override void SetVariety(string varietyCode)
        {
            if (this.IsLoaded)
            {
                UpdateDataTable(DataCenterManger.TradeCenter.Get(GetAccounts()));
            }
        }

        public override void Request(string source)
        {
            // One request per account returned by GetAccounts, tagged with the caller's source
            // text.
            foreach (var account in GetAccounts())
            {
                DataCenterManger.TradeCenter.Request(account, source, false);
            }
        }
        /// <summary>
        /// 更新datatable
        /// </summary>
        /// <param name="tradeInfos"></param>
        /// <param name="account"></param>
        private void UpdateDataTable(List<TransactionInfo> tradeInfos, BrokerAccount account = null)
        {
            // Without a selected group or a specific account, the given list replaces _tradeInfos;
            // otherwise only that account's entries are swapped. Example: 3 trades for A1 and 2
            // for A2, then an A2 update with 4 trades removes 2 and adds 4, leaving 7.
            if (SelectedGroup == null || account == null)
            {
                _tradeInfos = tradeInfos;
            }
            else
            {
                _tradeInfos.RemoveAll(x => x.BrokerAccount == account);
                _tradeInfos.AddRange(tradeInfos);
            }

            // In group mode the variety list is built from every symbol before any filtering, so
            // all varieties stay selectable.
            if (SelectedGroup != null)
                GroupControl?.UpdateVarietyList(_tradeInfos.Select(x => x.Symbol).ToList());
            UpdateTable(_tradeInfos);
        }
        private void UpdateTable(List<TransactionInfo> tradeInfos)
        {
            // BeginLoadData and EndLoadData suspend notifications and index upkeep while all rows
            // are rebuilt.
            dataTable.BeginLoadData();
            if (this.dataTable.Rows != null && this.dataTable.Rows.Count > 0)
                this.dataTable.Rows.Clear();

            var displayTradeInfos = GetDisplayTradeInfos(tradeInfos);
            foreach (var data in displayTradeInfos)
            {
                // The product class filter is applied here rather than in GetDisplayTradeInfos, so
                // collection merging runs on trades of every class.
                if (data.ProductClass == _productClass)
                {
                    var dataRow = BuildRow(data);
                    dataTable.Rows.Add(dataRow);
                }
            }
            // The totals row is added only when at least one trade row passed the filters, so an
            // empty view stays fully empty.
            if (dataTable.Rows.Count > 0)
            {
                CreateTotalRow();
            }
            if (sortedColumn != null)
            {
                QueryStyle.SortDataTable(dataTable, sortedColumn, ref sortedColumn, columnConfigs, true);
            }

            dataTable.EndLoadData();
        }

        private List<TransactionInfo> GetDisplayTradeInfos(List<TransactionInfo> tradeInfos)
        {
            var display = tradeInfos.OrderByTimeDesc();

            // Collection mode folds fills by parent order and Specified mode keeps only the
            // selected account; other group types keep every trade.
            if (DataGroupType == MultiDataGroupType.Collection && SelectedGroup != null)
            {
                display = GetCollectionTradeInfos(display, SelectedGroup.GroupID);
            }

            else if (DataGroupType == MultiDataGroupType.Specified && SelectedAccount != null)
            {
                display = display.FindAll(x => x.BrokerAccount == SelectedAccount);
            }
            if (SelectedGroup != null)
            {
                if (!string.IsNullOrEmpty(GroupControl?.VarietyCode))
                {
                    // In group mode a non-empty variety code keeps only trades whose symbol yields
                    // that variety code.
                    display = display.FindAll(x => new Ths.Sdk.Code_F(x.Symbol).GetVarietyCode() == GroupControl?.VarietyCode);
                }
            }
            return display;
        }
        /// <summary>
        /// Folds fills that share a parent order within the group into the first one kept. Example:
        /// fills of 2 lots with fee 1.5 and 3 lots with fee 2.0 under one parent become a single
        /// row of 5 lots with fee 3.5. The kept row loses its order, execution and confirm IDs and
        /// gets an empty BrokerAccount because it spans several fills, while price and time stay
        /// those of the first fill.
        /// </summary>
        private List<TransactionInfo> GetCollectionTradeInfos(List<TransactionInfo> tradeInfos, string groupID)
        {
            var displayTradeInfos = new List<TransactionInfo>();

            foreach (var item in tradeInfos)
            {
                var parentOrder = OrderParentManager.GetParentOrder(item.OrderID, groupID);

                if (parentOrder != null)
                {
                    // The parent ID is written onto the source trade so later fills can be matched
                    // against the kept copy.
                    item.ParentOrderID = parentOrder.ParentOrderID;
                    var existItem = displayTradeInfos.Find(x => x.ParentOrderID == item.ParentOrderID);
                    if (existItem != null)
                    {
                        existItem.Volume += item.Volume;
                        existItem.Fee += item.Fee;
                        existItem.CloseProfit += item.CloseProfit;

                        existItem.OrderID = string.Empty;
                        existItem.ExecutionID = string.Empty;
                        existItem.ConfirmID = string.Empty;
                        existItem.BrokerAccount = new BrokerAccount();
                        continue;
                    }
                }
                // Only copies are added, so the summing above changes the copies and not the trade
                // center's records.
                displayTradeInfos.Add(item.DeepCopy());
            }

            return displayTradeInfos;
        }

        /// <summary>
        /// 添加汇总行
        /// </summary>
        private void CreateTotalRow()
        {
            // Sums close profit, fee and volume over the rows until a "汇总" row is met; UpdateTable
            // clears the table first, so normally none exists and a new one is appended at the
            // end. Example: fees 1.5 and 2.25 give a total of 3.75.
            double closeProfit = 0;
            double fee = 0;
            int volume = 0;

            if (dataTable.Rows.Count <= 0)
                return;

            DataRow total = null;
            foreach (DataRow item in dataTable.Rows)
            {
                if (item["合约"].ToString() == "汇总")
                {
                    total = item;
                    break;
                }
                else
                {
                    var pf = (RowValue)item["平仓盈亏(逐笔)"];
                    var fe = (RowValue)item["手续费"];
                    var vo = (RowValue)item["成交量"];

                    closeProfit += pf.Value.ToDouble(0);
                    fee += fe.Value.ToDouble(0);
                    volume += vo.Value.ToInt(0);
                }
            }
            if (total == null)
            {
                total = dataTable.NewRow();
                dataTable.Rows.Add(total);
                // Only the 合约 and the three summed columns of the totals row are filled; all other
                // cells stay empty.
                total["合约"] = new RowValue("汇总", brushkey);
            }

            // The profit colour follows the sign of the summed value, like single rows.
            total["平仓盈亏(逐笔)"] = new RowValue(Math.Round(closeProfit, 2), Flight.FutureTrader.QueryStyle.GetBrushKeyForProfit(closeProfit));
            total["手续费"] = new RowValue(Math.Round(fee, 2), brushkey);
            total["成交量"] = new RowValue(volume, brushkey);
        }

        /// <summary>
        /// 从成交构造一行
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private DataRow BuildRow(TransactionInfo data)
        {
            // Price is rounded to 3 decimals, fee and close profit to 2, e.g. a price of 3521.4567
            // is shown as 3521.457. Time keeps only HH:mm:ss, so the date is not shown.
            DataRow dataRow = dataTable.NewRow();
            dataRow["账户编号"] = new RowValue(data.BrokerAccount.GetUniqueAccountID(), brushkey);
            dataRow["期商账号"] = new RowValue(TradeAccountManager.GetBrokerAccountName(data.BrokerAccount), brushkey);
            dataRow["账户"] = new RowValue(TradeAccountManager.GetAccountName(data.BrokerAccount), brushkey);
            dataRow["成交编号"] = new RowValue(data.ExecutionID, brushkey);
            dataRow["时间"] = new RowValue(data.ExecutionTime.ToString("HH:mm:ss"), brushkey);
            dataRow["合约"] = new RowValue(data.Symbol, brushkey);
            dataRow["买卖"] = new RowValue(data.OrderSide.GetEnumDescription(), QueryStyle.GetBrushKey(data.OrderSide));
            dataRow["开平"] = new RowValue(data.Offset.GetEnumDescription(), brushkey);
            dataRow["成交价"] = new RowValue(Math.Round(data.Price, 3).ToString(), brushkey);
            // Opening trades show no close profit, and closing option trades on an account for
            // which IsMoNi is true show "--"; the colour is still taken from the raw CloseProfit
            // value.
            String closeProfitString = data.Offset == Flight.Base.Offset.开仓 ? "" : Math.Round(data.CloseProfit, 2).ToString();
            if (data.ProductClass == Base.ProductClass.期权 && data.Offset != Flight.Base.Offset.开仓 && SelectedAccount != null && Base.CompanyCollection.IsMoNi(SelectedAccount))
            {
                closeProfitString = "--";
            }
            dataRow["平仓盈亏(逐笔)"] = new RowValue(closeProfitString, QueryStyle.GetBrushKeyForProfit(data.CloseProfit));
            dataRow["手续费"] = new RowValue(Math.Round(data.Fee, 2).ToString(), brushkey);
            dataRow["成交量"] = new RowValue(data.Volume.ToString(), brushkey);
            dataRow["投保"] = new RowValue(data.HedgeFlag.GetEnumDescription(), brushkey);
            dataRow["主场号"] = new RowValue(data.ConfirmID, brushkey);
            return dataRow;
        }

        #endregion
    }

   
}
