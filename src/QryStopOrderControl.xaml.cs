/*
 * Shows stop-loss/take-profit conditional orders ("损盈单") for the selected account or trading group
 * in a grid, split into three status tabs. Request clears the table and starts one async
 * QryStopOrder per account. Each result is marshalled to the dispatcher and merged into the shared
 * _stopOrders cache by UpdateStopOrderByUI, which rebuilds rows through GetDisplayOrderInfos and
 * BuildRow. Pushed order changes, trigger-price changes and quote ticks update the cache and rows
 * incrementally under _updateLock. Toolbar buttons and context-menu items both route to Operate,
 * which maps selected rows back to cached orders, sends the request and re-queries after a delay.
 */
using Flight.Base;
using Flight.Sdk;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Hevo.Util;
using Ths.Sdk;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.Query;
using Flight.Quote;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Button = System.Windows.Controls.Button;
using DataGrid = System.Windows.Controls.DataGrid;
using Point = System.Windows.Point;
using TextBlock = System.Windows.Controls.TextBlock;
using MessageBox = System.Windows.MessageBox;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Grid of conditional orders for one status at a time; the base class supplies the
    /// account/group selection (GetAccounts, SelectedGroup, SelectedAccount, DataGroupType,
    /// GroupControl).
    /// </summary>
    internal class QryStopOrderControl : QryMultiAccountControl, IDisposable
    {
        /// <summary>
        /// True when the control was built with a config key other than the standard stop-order
        /// widget name. Such instances ignore contract-link clicks in the grid and use their own
        /// window, not the application's parent window, as the owner for message boxes.
        /// </summary>
        private bool IsDiyWidget
        {
            get
            {
                return widgetConfigKey != QueryConfigsManager.QueryWidgetName.StopOrderWidget.ToString();
            }
        }
        /// <summary>
        /// Bottom bar of operation buttons. Each button's Tag holds its StopOrderOpType as an int,
        /// which is how SetOpreateBtn finds a button and how OpButton_Click turns a click into an
        /// operation.
        /// </summary>
        private StackPanel panelOperateBtns;
        /// <summary>
        /// Column currently sorted; passed by ref to QueryStyle.SortDataTable, which keeps it
        /// current.
        /// </summary>
        private DataGridColumn sortedColumn;
        /// <summary>
        /// Saved sort column as a string holding a ColumnConfig.ID; filled in the constructor and
        /// parsed in DataGrid_AutoGeneratedColumns.
        /// </summary>
        private string sortedColumnID;

        /// <summary>
        /// Key under which column layout and sort are stored; it also decides IsDiyWidget.
        /// </summary>
        private readonly string widgetConfigKey;
        /// <summary>
        /// Passed by ref to QueryStyle.GenerateDataGrid, so the instance placed in the layout is
        /// the one left in this field after InitDataGrid returns.
        /// </summary>
        private DataGrid dataGrid = new DataGrid() { Name = "QryStopOrderWidget" };
        /// <summary>
        /// Backing table: one column per ColumnConfig, named by ColumnConfig.Name and typed
        /// RowValue. Rows are read and written by those names, for example "编号" for the order ID
        /// and "状态" for the status text.
        /// </summary>
        private System.Data.DataTable dataTable = new System.Data.DataTable();
        /// <summary>
        /// Brush key given to every plain cell; the result column in BuildRow is the one cell that
        /// uses other brushes.
        /// </summary>
        private readonly string _brushkey = BrushKeys.C1;
        /// <summary>
        /// The three status tabs. CreateRadioButon stores the status each one queries in its Tag,
        /// and UpdateRadioBtn and UpdateRadioBtnCount rewrite their Content to append a row count.
        /// </summary>
        private RadioButton rdoValid = new RadioButton() { Content = "未触发" };
        private RadioButton rdoTrigger = new RadioButton() { Content = "已触发" };
        private RadioButton rdoCancel = new RadioButton() { Content = "已失效" };
        /// <summary>
        /// Status of the checked tab. It picks what QryStopOrder fetches, which columns, buttons
        /// and menu items show, whether pushed changes add or remove cache entries, and whether
        /// quote ticks recalculate rows. It starts as WAIT_PROCESS to match rdoValid, which the
        /// constructor checks.
        /// </summary>
        private Sdk.Condition.ConditionStatus _currentStatus = Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS;
        /// <summary>
        /// Held by UpdateStopOrderByUI, UpdateRow, UpdateDataTable and UpdateTriggerPrice, so that
        /// cache merges, row rebuilds and quote-driven cell updates do not interleave.
        /// </summary>
        private readonly object _updateLock = new object();//解决请求覆盖被仓位变化订阅下来的数据
        /// <summary>
        /// Cached raw orders for the current tab across all queried accounts. UpdateStopOrderByUI
        /// either replaces it or swaps in one account's entries. Request resets it to empty before
        /// re-querying.
        /// </summary>
        private List<StopOrderInfo> _stopOrders = new List<StopOrderInfo>();

        /// <summary>
        /// Saved sort direction, restored together with sortedColumnID.
        /// </summary>
        private bool sortDirectionAscending = true;
        /// <summary>
        /// Column definitions. IDs let a saved sort be found again, and Names become the DataTable
        /// column names. Columns 12 and 13 (trigger time, result) start collapsed and
        /// SetDataGridCol shows them for the triggered tab. Columns 15 and 16 are hidden account
        /// columns with width 1.
        /// </summary>
        private readonly ColumnConfig[] columnConfigs = new[]
        {
            new ColumnConfig { ID = 0, Name = "编号", Width = 50, Visibility = Visibility.Collapsed},
            new ColumnConfig { ID = 1, Name = "设置时间", Width = 135, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left},
            new ColumnConfig { ID = 2, Name = "状态", Width = 60, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left},
            new ColumnConfig { ID = 3, Name = "合约", Width = 60, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left, ColumnStyle =  ColumnStyleType.TextLink},
            new ColumnConfig { ID = 4, Name = "类型", Width = 40, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left},
            new ColumnConfig { ID = 5, Name = "触发价", Width = 135, ColumnType = ColumnType.String},
            new ColumnConfig { ID = 6, Name = "手数", Width = 40, ColumnType = ColumnType.Number}, 
            new ColumnConfig { ID = 7, Name = "下单方式", Width = 60, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left},
            new ColumnConfig { ID = 8, Name = "保本价差", Width = 65, ColumnType = ColumnType.Preceise},
            new ColumnConfig { ID = 9, Name = "预计权益增幅", Width = 80, ColumnType = ColumnType.Preceise},
            new ColumnConfig { ID = 10, Name = "说明", Width = 50, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left},
            new ColumnConfig { ID = 11, Name = "到期日", Width = 75, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left},
            new ColumnConfig { ID = 12, Name = "触发时间", Width = 135, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left, Visibility = Visibility.Collapsed},
            new ColumnConfig { ID = 13, Name = "执行结果", Width = 200, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left, Visibility = Visibility.Collapsed},
            new ColumnConfig { ID = 14, Name = "账户", Width = 146, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left, SequenceNumber = 0, Visibility = Visibility.Collapsed, ColumnStyle =  ColumnStyleType.ShowTip},
            new ColumnConfig { ID = 15, Name = "期商账号", Width = 1, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed},
            new ColumnConfig { ID = 16, Name = "账户编号", Width = 1, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed},
        };

        /// <summary>
        /// Builds the layout top-down: status tabs in a bordered strip docked at the top, the
        /// operation bar docked at the bottom, and the grid filling the rest.
        /// </summary>
        public QryStopOrderControl(string configKey, TradeGroup group = null, BrokerAccount account = null, MultiDataGroupType groupType = MultiDataGroupType.Collection, TableGroupControl groupControl=null)
            : base(group, account, groupType, groupControl)
        {
            widgetConfigKey = configKey;
            // Saved layout and sort are merged into columnConfigs before the grid is generated
            // from them, so restored widths and visibility take effect in the first build.
            QueryConfigsManager.Instance.UpdateDataGridColumnConfigs(QueryConfigsManager.QueryWidgetName.StopOrderWidget, widgetConfigKey,
                columnConfigs, ref sortedColumnID, ref sortDirectionAscending);

            var grd = new Grid();
            grd.SetBackgroundKey(BrushKeys.F1);
            DockPanel root = new DockPanel { LastChildFill = true };


            StackPanel panelTop = new StackPanel { Orientation = Orientation.Horizontal };

            Border borderLine = new Border { BorderThickness = new Thickness(0, 1, 0, 0) };
            borderLine.SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);
            panelTop.SetBackgroundKey(BrushKeys.F1);

            // Only the first tab starts checked. CreateRadioButon sets IsChecked before attaching
            // the Checked handler, so this initial check does not trigger a refresh; the first
            // load comes from OnModuleVisibleChanged.
            panelTop.Children.Add(CreateRadioButon(rdoValid, Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS, true));
            panelTop.Children.Add(CreateRadioButon(rdoTrigger, Sdk.Condition.ConditionStatus.CONDITION_NOTIFY_SUCCESS, false));
            panelTop.Children.Add(CreateRadioButon(rdoCancel, Sdk.Condition.ConditionStatus.CONDITION_CANCEL, false));
            borderLine.Child = panelTop;

            root.AddChildFLight(borderLine, Dock.Top);


            // With RightToLeft flow the first child added sits at the right edge, so "删除" is
            // rightmost and "暂停" leftmost.
            panelOperateBtns = new StackPanel { Height = 38, Orientation = Orientation.Horizontal, FlowDirection = FlowDirection.RightToLeft, Margin = new Thickness(0, 0, 8, 0) };
            panelOperateBtns.SetBackgroundKey(BrushKeys.F1);
            // Delete starts hidden because the initial tab is the not-triggered one, matching what
            // SetOpreateBtn applies for that status.
            panelOperateBtns.Children.Add(CreateOpButton("删除", StopOrderOpType.Delete, visibility:Visibility.Collapsed));
            panelOperateBtns.Children.Add(CreateOpButton("取消", StopOrderOpType.Cancel));
            panelOperateBtns.Children.Add(CreateOpButton("修改", StopOrderOpType.Modify));
            panelOperateBtns.Children.Add(CreateOpButton("启动", StopOrderOpType.Start));
            panelOperateBtns.Children.Add(CreateOpButton("暂停", StopOrderOpType.Pause));
            root.Children.Add(panelOperateBtns);
            DockPanel.SetDock(panelOperateBtns, Dock.Bottom);


            // Must run before the grid is added to root, because GenerateDataGrid receives the
            // dataGrid field by ref.
            InitDataGrid();

            root.Children.Add(dataGrid);


            grd.Children.Add(root);

            Content = grd;

            // Becoming visible triggers a fresh Request, so a hidden control does not keep
            // querying.
            IsVisibleChanged += OnModuleVisibleChanged;
            QuoteManager.Instance.ReadyDataed += QuoteManger_ReadyDataed;

            // These handlers attach to static events and QuoteManager.Instance; Dispose removes
            // them. A control that is never disposed stays referenced by these publishers and
            // keeps reacting.
            CondiRequest.Inited += CondiRequest_Inited;
            StopOrderOp.StopOrderChanged += StopOrderOp_StopOrderChanged;
            StopOrderOp.TriggerPriceChanged += StopOrderOp_TriggerPriceChanged;


            // Base-class grid setup, run last so it sees the generated columns and bound items.
            SetDataGrid(dataGrid, columnConfigs);
        }

        /// <summary>
        /// Standard dispose pattern: the work is in Dispose(bool), and finalization is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the table and detaches the four external event handlers. The disposing flag is
        /// not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            dataTable.Dispose();
            QuoteManager.Instance.ReadyDataed -= QuoteManger_ReadyDataed;
            StopOrderOp.StopOrderChanged -= StopOrderOp_StopOrderChanged;
            StopOrderOp.TriggerPriceChanged -= StopOrderOp_TriggerPriceChanged;
            CondiRequest.Inited -= CondiRequest_Inited;
        }

        /// <summary>
        /// Re-queries when the control becomes visible, unless the application is embedding; in
        /// that case visibility changes are ignored.
        /// </summary>
        private void OnModuleVisibleChanged(object obj, DependencyPropertyChangedEventArgs e)
        {
            if (AppManager.GetInstance().IsEmbeding)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                Request("OnVisible");
            }
        }

        /// <summary>
        /// Once the condition-order channel for an account is initialised, re-queries that single
        /// account if the query succeeded, the control is visible and the account is among
        /// GetAccounts(). The result is merged per account by UpdateStopOrderByUI.
        /// </summary>
        private void CondiRequest_Inited(BrokerAccount account, bool success)
        {
            if (success && IsVisible
                && GetAccounts().Contains(account))
            {
                // Not awaited: the query continues on its own and posts its result to the
                // dispatcher.
                QryStopOrder(account, _currentStatus).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Pushed order change. Orders of accounts not shown here are ignored. The rest are applied
        /// on the UI thread: UpdateDataTable edits the cache according to the order's new status
        /// and the current tab, then UpdateStopOrderByUI, passed the cache itself with no account,
        /// redraws the whole table and the tab count.
        /// </summary>
        private void StopOrderOp_StopOrderChanged(BrokerAccount account, StopOrderInfo obj)
        {
            if (!GetAccounts().Contains(account))
            {
                return;
            }
            Dispatcher.InvokeAsync(() =>
            {
                UpdateDataTable(obj);

                UpdateStopOrderByUI(_stopOrders);
            });
        }

        /// <summary>
        /// Pushed trigger-price change: arg1 is matched as a stop ID and arg2 is the new price.
        /// Accounts not shown here are ignored, and the update runs on the UI thread.
        /// </summary>
        private void StopOrderOp_TriggerPriceChanged(BrokerAccount account, string arg1, double arg2)
        {
            if (!GetAccounts().Contains(account))
            {
                return;
            }

            Dispatcher.InvokeAsync(() =>
            {
                UpdateTriggerPrice(arg1, arg2);
            });
           
        }

        /// <summary>
        /// Switches account or group through the base class. The re-query happens now only if
        /// visible; otherwise OnModuleVisibleChanged issues it when the control is shown.
        /// </summary>
        public void ChangeAccount(TradeGroup group, BrokerAccount account)
        {
            base.ChangeAccount(group, account);

            if (IsVisible)
            {
                Request("ChangeAccount");
            }
        }

        /// <summary>
        /// Grouping changes (collection versus specified account) are applied by redrawing from the
        /// cache, with no new query. Nothing is drawn before the control is loaded.
        /// </summary>
        public void SetGroupType(MultiDataGroupType groupType,BrokerAccount account)
        {
            base.SetGroupType(groupType, account);
            if (IsLoaded)
            {
                UpdateStopOrderByUI(_stopOrders);
            }
        }
        /// <summary>
        /// The variety filter is read from GroupControl.VarietyCode inside GetDisplayOrderInfos, so
        /// this only redraws from the cache; the varietyCode argument itself is not read.
        /// </summary>
        public override void SetVariety(string varietyCode)
        {
            if (IsLoaded)
            {
                UpdateStopOrderByUI(_stopOrders);
            }
        }

        /// <summary>
        /// The op type is stored in Tag as a boxed int; OpButton_Click unboxes it straight to
        /// StopOrderOpType.
        /// </summary>
        private Button CreateOpButton(string name, StopOrderOpType opType, Visibility visibility = Visibility.Visible)
        {
            var btn = new OperateButton
            {
                Content = name,
                Margin = new Thickness(4, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Tag = (int)opType,
                Visibility = visibility
            };
            btn.Click += OpButton_Click;
            return btn;
        }


        /// <summary>
        /// Quote callback, used both for QuoteManager.ReadyDataed and as the SubQuote callback.
        /// Only in the not-triggered tab, and only for symbols present in the cache, it recomputes
        /// the estimated equity change cells of matching rows from the new last price.
        /// </summary>
        private void QuoteManger_ReadyDataed(string arg1, QuoteInfo arg2)
        {
            if (_stopOrders.Find(x => x.Symbol == arg1) != null && _currentStatus == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
            {
                UpdateRow(arg1, arg2.LastPrice); 
            }
        }


   
        /// <summary>
        /// Sets Tag to the status this tab queries. IsChecked is assigned before the Checked
        /// handler is attached, so the initial value never runs RadioButton_Checked.
        /// </summary>
        private RadioButton CreateRadioButon(RadioButton radioButton, Sdk.Condition.ConditionStatus status, bool isChecked = false)
        {
            radioButton.Tag = status;
            radioButton.Margin = new Thickness(6, 4, 0, 4);
            radioButton.VerticalContentAlignment = VerticalAlignment.Center;
            radioButton.IsChecked = isChecked;
            radioButton.Checked += RadioButton_Checked;
            return radioButton;
        }

        /// <summary>
        /// Switching tabs. The status is stored first because SetDataGridCol, SetOpreateBtn and
        /// SetMenu all read it, and Refresh then clears and re-queries for it.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radio = sender as RadioButton;
            _currentStatus = (Sdk.Condition.ConditionStatus)radio.Tag;
            SetDataGridCol();
            SetOpreateBtn();
            SetMenu();
            // The not-triggered tab uses single selection, so SelectionChanged and SetMenuStatus
            // can judge one row's status. The other tabs allow multi-select for deleting several
            // orders at once.
            dataGrid.SelectionMode = _currentStatus == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
            Refresh();
        }


        /// <summary>
        /// Generates the grid columns from columnConfigs, builds matching RowValue columns in the
        /// table, binds the table's default view, then builds the context menu.
        /// </summary>
        private void InitDataGrid()
        {
            // Passed to GenerateDataGrid as the pairing of the "账户" column with the "期商账号" column.
            var specialList = new Dictionary<string, string> { { "账户", "期商账号" } };
            QueryStyle.GenerateDataGrid(widgetConfigKey, columnConfigs, ref dataGrid, autoColumn: false, specialList: specialList);

            foreach (var config in columnConfigs)
            {
                dataTable.Columns.Add(new DataColumn(config.Name, typeof(RowValue)));
            }
            dataGrid.PreviewMouseDown += _dataGrid_PreviewMouseDown;
            dataGrid.ItemsSource = dataTable.DefaultView;

            // CreateMenu must come before SetMenu, which walks the ContextMenu items and casts
            // their Tags.
            CreateMenu();
            SetMenu();

            dataGrid.SelectionChanged += DataGrid_SelectionChanged;
            dataGrid.AutoGeneratedColumns += DataGrid_AutoGeneratedColumns;
        }

        /// <summary>
        /// Restores the saved sort once columns exist. Each header is expected to be a
        /// DataGridColumnHeader whose Tag is its ColumnConfig. After that the columns are
        /// registered with the config manager under widgetConfigKey, whether or not a sort was
        /// restored.
        /// </summary>
        private void DataGrid_AutoGeneratedColumns(object sender, EventArgs e)
        {
            int ID;
            if (int.TryParse(sortedColumnID, out ID))
            {
                // A saved column ID that is no longer among the columns is skipped.
                var column = dataGrid.Columns.FirstOrDefault(x => ((x.Header as DataGridColumnHeader).Tag as ColumnConfig).ID == ID);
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
                    // Sorts the DataTable itself, not only the view, and records the sorted column
                    // through the ref argument.
                    QueryStyle.SortDataTable(dataTable, column, ref sortedColumn, columnConfigs, isDic: false);
                }
            }
            QueryConfigsManager.Instance.AddDataGridInDictionary(widgetConfigKey, dataGrid.Columns);
        }
        /// <summary>
        /// Clicking any text cell tries to read its text as a contract code. If Code_F does not
        /// flag it as bad, the application's current code switches to it, with ForceSkip set.
        /// Clicks that do not land on a TextBlock, and clicks in DIY widgets, are ignored.
        /// </summary>
        private void _dataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(dataGrid);
            var hitTestResult = dataGrid.InputHitTest(pt);
            if (hitTestResult != null && hitTestResult is DependencyObject)
            {
                TextBlock txt = hitTestResult as TextBlock;
                if (txt == null)
                {
                    return;
                }
                if (IsDiyWidget)
                {
                    return;
                }

                string Code = txt.Text;

                if (!string.IsNullOrWhiteSpace(Code))
                {
                    var code = new Code_F(Code);
                    if (!code.IsBad)
                    {
                        MainCodeArgs args = new MainCodeArgs()
                        {
                            newCode = code,
                            ForceSkip = true
                        };
                        UserManger.Current.SetApplicationCode(args);
                    }
                }
            }
        }
        /// <summary>
        /// Enables Pause and Start according to the selected row, only in the not-triggered tab. No
        /// selection enables both. A row whose status text equals CONDITION_INIT's description
        /// enables Pause and disables Start; CONDITION_CANCELING does the reverse. Other statuses
        /// leave the buttons unchanged.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_currentStatus != Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
            {
                return;
            }

            try
            {
                if (dataGrid.SelectedIndex < 0)
                {
                    SetOpreateBtn(true, (int)StopOrderOpType.Pause);
                    SetOpreateBtn(true, (int)StopOrderOpType.Start);
                    return;
                }

                // Reads the first selected row; in this tab selection is single, so that is the
                // selected order.
                var row = (dataGrid.SelectedItem as DataRowView).Row;
                if (row["状态"].ToString() == Sdk.Condition.ConditionStatus.CONDITION_INIT.GetEnumDescription())
                {
                    SetOpreateBtn(true, (int)StopOrderOpType.Pause);
                    SetOpreateBtn(false, (int)StopOrderOpType.Start);
                    return;
                }
                else if (row["状态"].ToString() == Sdk.Condition.ConditionStatus.CONDITION_CANCELING.GetEnumDescription())
                {
                    SetOpreateBtn(false, (int)StopOrderOpType.Pause);
                    SetOpreateBtn(true, (int)StopOrderOpType.Start);
                    return;
                }
            } catch(Exception ex)
            {
                // A failure while reading the row is logged and answered with a full re-query
                // instead of being rethrown.
                APMLogger.AddTradeExceptionAndLocal(ex, "QryStopOrderControl._dataGrid_SelectionChanged", $"{ex}");
                Request("Exception");
            }
        }
        /// <summary>
        /// Column visibility per tab: the estimated equity change is shown only for not-triggered
        /// orders, trigger time and execution result only for triggered orders, and the expired tab
        /// hides all three.
        /// </summary>
        private void SetDataGridCol()
        {
            if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
            {
                QueryStyle.ChangeColumnVisiable(dataGrid, columnConfigs, "预计权益增幅", Visibility.Visible);
                QueryStyle.ChangeColumnVisiable(dataGrid, columnConfigs, Visibility.Collapsed, "触发时间", "执行结果");
            }
            else if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_NOTIFY_SUCCESS)
            {
                QueryStyle.ChangeColumnVisiable(dataGrid, columnConfigs, "预计权益增幅", Visibility.Collapsed);
                QueryStyle.ChangeColumnVisiable(dataGrid, columnConfigs, Visibility.Visible, "触发时间", "执行结果");
            }
            else if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_CANCEL)
            {
                QueryStyle.ChangeColumnVisiable(dataGrid, columnConfigs, "预计权益增幅", Visibility.Collapsed);
                QueryStyle.ChangeColumnVisiable(dataGrid, columnConfigs, Visibility.Collapsed, "触发时间", "执行结果");
            }
        }
        /// <summary>
        /// In the not-triggered tab all buttons are enabled and visible except Delete. In the other
        /// tabs every button is hidden and disabled, and then Delete alone is shown and enabled.
        /// </summary>
        private void SetOpreateBtn()
        {
            if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
            {
                SetOpreateBtn(true);
                SetOpreateBtn(false, (int)StopOrderOpType.Delete, Visibility.Collapsed);
            }
            else
            {
                SetOpreateBtn(false, visibility: Visibility.Collapsed);
                SetOpreateBtn(true, (int)StopOrderOpType.Delete, Visibility.Visible);
            }
        }

        /// <summary>
        /// With stopOrderOpType 0 every button is changed. With a non-zero value, buttons whose Tag
        /// parses to a different int are skipped. Visibility is reset together with IsEnabled,
        /// defaulting to Visible.
        /// </summary>
        private void SetOpreateBtn(bool isEnable, int stopOrderOpType = 0, Visibility visibility = Visibility.Visible)
        {
            foreach (var button in panelOperateBtns.Children)
            {
                var btn = button as Button;
                if (btn != null)
                {
                    int tag;
                    if (stopOrderOpType != 0 && int.TryParse(btn.Tag.ToString(), out tag) && tag != stopOrderOpType)
                    {
                        continue;
                    }
                    btn.IsEnabled = isEnable;
                    btn.Visibility = visibility;
                }
            }
        }
        /// <summary>
        /// One menu item per StopOrderOpType value, in Enum.GetValues order, each tagged with its
        /// int value and wired to Item_Click. A Separator is inserted before each item whose value
        /// modulo 5 is 1 (values 1, 6, 11, and so on), which groups the items in runs of five
        /// values.
        /// </summary>
        private void CreateMenu()
        {
            var menuList = new List<StopOrderOpType>();
            foreach (var type in Enum.GetValues(typeof(StopOrderOpType)))
            {
                menuList.Add((StopOrderOpType)type);
            }

            dataGrid.ContextMenu = new ContextMenu();
            foreach (var item in menuList)
            {
                var prentMenu = new System.Windows.Controls.MenuItem();
                prentMenu.Header = item.GetEnumDescription();
                prentMenu.Tag = (int)item;
                prentMenu.Click += Item_Click;
                if ((int)item % 5 == 1)
                {
                    dataGrid.ContextMenu.Items.Add(new Separator());
                }
                dataGrid.ContextMenu.Items.Add(prentMenu);
            }
            dataGrid.ContextMenu.Opened += ContextMenu_Opened;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            SetMenuStatus();
        }

        /// <summary>
        /// Shows or hides menu items for the current tab. index tracks position in Items,
        /// separators included, so Items[index - 1] is the entry just before the current item,
        /// which is where CreateMenu puts a group's separator.
        /// </summary>
        private void SetMenu()
        {
            int index = -1;
            foreach (var item in dataGrid.ContextMenu.Items)
            {
                index++;
                var menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    var type = (StopOrderOpType)menuItem.Tag;

                    // Not-triggered tab: Delete and DeleteAll are hidden and everything else is
                    // shown. Separators in front of Delete or Pause are collapsed, and separators
                    // in front of other shown items are made visible again after an earlier tab
                    // may have collapsed them.
                    if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
                    {
                        if (type == StopOrderOpType.Delete || type== StopOrderOpType.Pause)
                        {
                            if (dataGrid.ContextMenu.Items[index - 1] is Separator)
                            {
                                (dataGrid.ContextMenu.Items[index - 1] as Separator).Visibility = Visibility.Collapsed;
                            }
                        }

                        if (type == StopOrderOpType.Delete || type == StopOrderOpType.DeleteAll)
                        {
                            menuItem.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            if (type != StopOrderOpType.Pause)
                            {
                                if (dataGrid.ContextMenu.Items[index - 1] is Separator)
                                {
                                    (dataGrid.ContextMenu.Items[index - 1] as Separator).Visibility = Visibility.Visible;
                                }
                            }
                            menuItem.Visibility = Visibility.Visible;
                        }
                    }
                    else if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_NOTIFY_SUCCESS|| _currentStatus == Sdk.Condition.ConditionStatus.CONDITION_CANCEL)
                    {
                        if (type == StopOrderOpType.Refresh || type == StopOrderOpType.Delete || type == StopOrderOpType.DeleteAll)
                        {
                            menuItem.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            if (dataGrid.ContextMenu.Items[index - 1] is Separator)
                            {
                                (dataGrid.ContextMenu.Items[index - 1] as Separator).Visibility = Visibility.Collapsed;
                            }
                            menuItem.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs each time the menu opens, using the current rows and selection. Empty table: only
        /// Refresh is enabled. No selection: only the bulk actions and Refresh. A selection:
        /// everything is enabled, then Start is disabled for a CONDITION_INIT row or Pause for a
        /// CONDITION_CANCELING row.
        /// </summary>
        private void SetMenuStatus()
        {
            //没有数据
            if (dataTable.Rows.Count==0)
            {
                InitMenuItem(false);
                EnableMenuItem(FindMenuItem(StopOrderOpType.Refresh), true);
                return;
            }
            if (dataGrid.SelectedIndex<0)
            {
                InitMenuItem(false);             
                EnableMenuItem(FindMenuItem(StopOrderOpType.PauseAll), true);
                EnableMenuItem(FindMenuItem(StopOrderOpType.StartAll), true);
                EnableMenuItem(FindMenuItem(StopOrderOpType.CancelAll), true);
                EnableMenuItem(FindMenuItem(StopOrderOpType.DeleteAll), true);
                EnableMenuItem(FindMenuItem(StopOrderOpType.Refresh), true);
                return;
            }
            //单选
            InitMenuItem(true);
            // Judges only SelectedItem, the first selected row, even when several rows are
            // selected in the multi-select tabs.
            var row = (dataGrid.SelectedItem as DataRowView).Row;
            if (row["状态"].ToString() == Sdk.Condition.ConditionStatus.CONDITION_INIT.GetEnumDescription())
            {
                EnableMenuItem(FindMenuItem(StopOrderOpType.Start), false);
            }
            else if (row["状态"].ToString() == Sdk.Condition.ConditionStatus.CONDITION_CANCELING.GetEnumDescription())
            {
                EnableMenuItem(FindMenuItem(StopOrderOpType.Pause), false);
            }
        }

        /// <summary>
        /// Sets IsEnabled on every MenuItem and skips the separators.
        /// </summary>
        private void InitMenuItem(bool isEnable)
        {
            foreach (var menu in dataGrid.ContextMenu.Items)
            {
                var subMenu = menu as MenuItem;
                if (subMenu != null)
                {
                    subMenu.IsEnabled = isEnable;
                }
            }
        }
        /// <summary>
        /// Finds a menu item by the StopOrderOpType in its Tag; returns null when there is none,
        /// which EnableMenuItem tolerates.
        /// </summary>
        private MenuItem FindMenuItem(StopOrderOpType opType)
        {
            foreach (var menu in dataGrid.ContextMenu.Items)
            {
                var subMenu = menu as MenuItem;
                if (subMenu != null)
                {
                    if ((StopOrderOpType)subMenu.Tag == opType)
                    {
                        return subMenu;
                    }
                }
            }
            return null;
        }
        private void EnableMenuItem(MenuItem menuItem, bool isEnable)
        {
            if (menuItem == null)
            {
                return;
            }
            menuItem.IsEnabled = isEnable;
        }
        /// <summary>
        /// Lets a host hide the bottom operation bar; the context menu stays available.
        /// </summary>
        public void VisibleBtnBar(bool visable = true)
        {
            panelOperateBtns.Visibility = visable ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Merges query results into the cache and redraws. With no group selected, or with no
        /// account given, the list replaces the cache. Otherwise only that account's entries are
        /// swapped. Example: a group of accounts A and B after Request starts empty; A's result
        /// removes nothing and adds A's orders, then B's result adds B's, leaving both.
        /// </summary>
        private void UpdateStopOrderByUI(List<StopOrderInfo> stopOrders, BrokerAccount account = null)
        {
            lock (_updateLock)
            {
                if (SelectedGroup == null || account == null)
                {
                    _stopOrders = stopOrders;
                }
                else
                {
                    _stopOrders.RemoveAll(x => x.BrokerAccount == account);
                    _stopOrders.AddRange(stopOrders);
                }

                if (SelectedGroup != null)
                {
                    // For groups, passes the cached symbols to the group control so its variety
                    // list matches the orders.
                    GroupControl?.UpdateVarietyList(_stopOrders.Select(x => x.Symbol).ToList());
                }

                UpdateTable(_stopOrders);
                // Tab count is taken from the table after the rebuild, so it counts displayed rows
                // (after filtering and merging), not cached orders.
                UpdateRadioBtn(_currentStatus);
            }
        }

        /// <summary>
        /// Full rebuild: clears the rows and adds one row per displayable order, with load
        /// notifications suspended between BeginLoadData and EndLoadData. A symbol with no quote
        /// gets last price 0, so its estimated equity cell stays blank.
        /// </summary>
        private void UpdateTable(List<StopOrderInfo> orderList)
        {
            dataTable.BeginLoadData();


            if (dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                dataTable.Rows.Clear();
            }


            foreach (var item in GetDisplayOrderInfos(orderList))
            {
                QuoteInfo qt;
                QuoteManager.Instance.GetQuoteInfo(item.Symbol, out qt);
                double price = qt == null ? 0 : qt.LastPrice;

                var row = BuildRow(item, null, price);

                dataTable.Rows.Add(row);
            }


            dataTable.EndLoadData();
        }

        /// <summary>
        /// Orders the cache newest-first by TriggerTime in the triggered tab and by ModifyTime
        /// otherwise. Then a collection view of a group merges child orders, a specified-account
        /// view keeps that account's orders, and with a group selected the list is further narrowed
        /// to GroupControl's variety code if one is set.
        /// </summary>
        private List<StopOrderInfo> GetDisplayOrderInfos(List<StopOrderInfo> orderInfos)
        {
            var infos = (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_NOTIFY_SUCCESS
                ? orderInfos.OrderByDescending(x=>x.TriggerTime) 
                : orderInfos.OrderByDescending(x => x.ModifyTime)).ToList();
            if (DataGroupType == MultiDataGroupType.Collection && SelectedGroup != null)
            {
                infos = GetCollectionOrderInfos(orderInfos, SelectedGroup.GroupID);
            }
            else if (DataGroupType == MultiDataGroupType.Specified && SelectedAccount != null)
            {
                infos = orderInfos.FindAll(x => x.BrokerAccount == SelectedAccount);
            }
            if (SelectedGroup!=null)
            {
                if (!string.IsNullOrEmpty(GroupControl?.VarietyCode))
                {
                    infos = infos.FindAll(x => new Code_F(x.Symbol).GetVarietyCode() == GroupControl?.VarietyCode);
                }
            }

            return infos;
        }

        /// <summary>
        /// Folds child orders of one group parent order into a single row. The first child is
        /// deep-copied. Each later child adds its Volume to that copy, clears its StopID and gives
        /// it an empty BrokerAccount, so BuildRow shows the parent ID. Example: parent P with
        /// children of 2 and 3 lots becomes one row, ID P, 5 lots. A parent with one child keeps
        /// that child's StopID.
        /// </summary>
        private List<StopOrderInfo> GetCollectionOrderInfos(List<StopOrderInfo> orderInfos, string groupID)
        {
            var orderList = new List<StopOrderInfo>();
            foreach (var item in orderInfos)
            {
                var parentOrder = MultiCondiOrderManager.GetParentOrder(item.StopID, groupID);
                if (parentOrder != null)
                {
                    //组查询
                    item.ParentOrderID = parentOrder.ParentOrderID;

                    var info = orderList.Find(x => x.ParentOrderID == item.ParentOrderID);

                    if (info != null)
                    {
                        info.Volume += item.Volume;
                        info.StopID = string.Empty;
                        info.BrokerAccount = new BrokerAccount();//合并账户为空
                        continue;
                    }
                }

                // A deep copy, so summing volumes never changes the cached orders.
                var newInfo = item.DeepCopy();
                orderList.Add(newInfo);
            }
            return orderList;
        }

        /// <summary>
        /// Recomputes the estimated equity change for rows of one symbol. "多头" in the "说明" column
        /// means Buy and anything else means Sell. Rows whose "触发价" text does not parse as a
        /// decimal, such as trailing-stop text, are left unchanged.
        /// </summary>
        private void UpdateRow(string symbol, double lastPrice)
        {
            lock (_updateLock)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    if (row["合约"].ToString() == symbol)
                    {
                        var orderSide = row["说明"].ToString() == "多头" ? OrderSide.Buy : OrderSide.Sell;
                        decimal triggerPx;
                        if (decimal.TryParse(row["触发价"].ToString(), out triggerPx))
                        {
                            var LoseOrGain = CalBalanceUpDow(symbol, orderSide, triggerPx, lastPrice.ToDecimal(), Convert.ToInt32(row["手数"].ToString()));
                            row["预计权益增幅"] = new RowValue(LoseOrGain, _brushkey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Estimated equity change if the order triggers: (trigger - last) × volume × TradeUnit ×
        /// BidUnit, with the sign flipped for Sell. Example: Buy, trigger 3500, last 3450, 2 lots,
        /// TradeUnit 10, BidUnit 1 gives 50 × 2 × 10 × 1 = 1000; the same as Sell gives -1000.
        /// Returns zero if either price is zero or the variety is not in QuerySupport.VarietyInfos.
        /// </summary>
        private decimal CalBalanceUpDow(string symbol, OrderSide orderSide, decimal triggerPx, decimal lastPx, int vol)
        {
            if (triggerPx == decimal.Zero || lastPx == decimal.Zero)
            {
                return decimal.Zero;
            }

            var code = new Code_F(symbol);
            VarietyInfo varietyInfo;
            if (QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out varietyInfo))
            {
                var balance = (triggerPx - lastPx) * vol * (decimal)varietyInfo.TradeUnit * (decimal)varietyInfo.BidUnit;

                if (orderSide == OrderSide.Buy)
                {
                    return balance;
                }
                else
                {
                    return decimal.MinusOne * balance;
                }
            }

            return decimal.Zero;
        }
        /// <summary>
        /// Fills a new row, or overwrites the row passed in, from one order. lastPx feeds only the
        /// estimated equity cell, and 0 leaves that cell blank.
        /// </summary>
        private DataRow BuildRow(StopOrderInfo data, DataRow row = null, double lastPx = 0)
        {
            if (row == null)
            {
                row = dataTable.NewRow();
            }
            // Merged group rows carry an empty BrokerAccount, so their three account columns are
            // derived from that empty account.
            row["账户编号"] = new RowValue(data.BrokerAccount.GetUniqueAccountID(), _brushkey);
            row["期商账号"] = new RowValue(TradeAccountManager.GetBrokerAccountName(data.BrokerAccount), _brushkey);
            row["账户"] = new RowValue(TradeAccountManager.GetAccountName(data.BrokerAccount), _brushkey);
            // Merged rows have an empty StopID and show the parent order ID instead; Operate and
            // FindRow both match on either ID.
            var id = string.IsNullOrEmpty(data.StopID) ? data.ParentOrderID : data.StopID;
            row["编号"] = new RowValue(id, _brushkey);
            row["设置时间"] = new RowValue(data.ModifyTime.ToString(), _brushkey);
            row["状态"] = new RowValue(data.StopOrderStatus.GetEnumDescription(), _brushkey);

            row["合约"] = new RowValue(data.Symbol, _brushkey);
            row["类型"] = new RowValue(data.StopType.GetEnumDescription(), _brushkey);

            var tgrprice = data.TriggerPx.ToString();
            //追踪损盈，要处理上下行追踪
            if (data.StopType == StopType.Track && data.DynamicTrackUnit != 0)
            {
                tgrprice = $"追踪价差{Math.Abs(data.DynamicTrackUnit)}";
                if (data.TriggerPx > 0)
                {
                    tgrprice += $"({data.TriggerPx})";
                }
            }
            row["触发价"] = new RowValue(tgrprice, _brushkey);

            row["手数"] = new RowValue(data.Volume, _brushkey);
            row["下单方式"] = new RowValue(CondiOrderData.GetOrderType(data.OrderType), _brushkey);
            // "保本价差" holds DynamicTrackUnit only for DynamicBalance orders and is blank otherwise.
            var freezePx = data.StopType == StopType.DynamicBalance ? data.DynamicTrackUnit.ToString() : "";
            row["保本价差"] = new RowValue(freezePx, _brushkey);
            var balance = CalBalanceUpDow(data.Symbol, data.OrderSide, data.TriggerPx.ToDecimal(), lastPx.ToDecimal(), data.Volume);
            row["预计权益增幅"] = new RowValue(lastPx == 0 ? "" : balance.ToString(), _brushkey);

            var position = data.OrderSide == OrderSide.Buy ? "多头" : "空头";
            row["说明"] = new RowValue(position, _brushkey);

            // An ExpireDate of "0" is shown as "永久有效".
            row["到期日"] = new RowValue(data.ExpireDate == "0" ? "永久有效" : data.ExpireDate, _brushkey);

            // Trigger time and result are written only for CONDITION_TRIGGERED. OrderNo 0 is shown
            // as "委托成功" with the rise brush; otherwise "委托失败：" plus ErrorMsg with the fall brush.
            if (data.StopOrderStatus == Sdk.Condition.ConditionStatus.CONDITION_TRIGGERED)
            {
                row["触发时间"] = new RowValue(data.TriggerTime, _brushkey);
                var result = data.OrderNo == 0 ? "委托成功" : $"委托失败：{data.ErrorMsg}";
                row["执行结果"] = new RowValue(result, data.OrderNo == 0 ? BrushKeys.DataRise : BrushKeys.DataFall);
            }
            return row;
        }

        /// <summary>
        /// Toolbar click; the button's Tag is unboxed to the operation.
        /// </summary>
        private void OpButton_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as Button;
            if (item == null)
            {
                return;
            }

            var opType = (StopOrderOpType)item.Tag;

            Operate(opType);
        }

        /// <summary>
        /// Context-menu click, routed through the same Operate as the toolbar.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item == null)
            {
                return;
            }

            var opType = (StopOrderOpType)item.Tag;

            Operate(opType);
        }

        /// <summary>
        /// Runs one operation. The cache is copied first, so the bulk actions and the per-contract
        /// lookup work on a snapshot while async query results may replace _stopOrders. The bulk
        /// actions apply to all cached orders of the current tab, not only the rows shown after
        /// filtering.
        /// </summary>
        private void Operate(StopOrderOpType opType)
        {
            var all = new List<StopOrderInfo>();
            all.AddRange(_stopOrders);

            switch (opType)
            {
                // Each action is reported through CbasCenter.SendCbas with the action name.
                case StopOrderOpType.Refresh:
                    Refresh();
                    CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "刷新");
                    break;
                case StopOrderOpType.PauseAll:
                    CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "暂停全部");
                    Pause(all);
                    break;
                case StopOrderOpType.StartAll:
                    CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "启动全部");
                    Start(all);
                    break;
                case StopOrderOpType.CancelAll:
                    CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "取消全部");
                    Cancel(all);
                    break;
                case StopOrderOpType.DeleteAll:
                    CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "删除全部");
                    Delete(all);
                    break;
                case StopOrderOpType.Pause:
                case StopOrderOpType.Start:
                case StopOrderOpType.Modify:
                case StopOrderOpType.Cancel:
                case StopOrderOpType.Delete:
                case StopOrderOpType.PauseContract:
                case StopOrderOpType.StartContract:
                case StopOrderOpType.CancelContract:
                // The named single-row cases fall through to default, so any op type not handled
                // above also requires a selection.
                default:
                    #region 单条损盈单操作
                    if (dataGrid.SelectedIndex < 0)
                    {
                        MessageShow.ShowTip("请选择指定的云损盈单", GetParentWindow(), null, "确定");
                        return;
                    }

                    // Resolves each selected row's "编号" to orders. A StopID match yields one
                    // order. Otherwise every cached order whose ParentOrderID equals the ID is
                    // taken, and that ID is remembered as parentOrderID. With several merged rows
                    // selected, the last one's ID is kept.
                    List<StopOrderInfo> selectedStops = new List<StopOrderInfo>();
                    string parentOrderID = string.Empty;
                    foreach (var item in dataGrid.SelectedItems)
                    {
                        var row = (item as DataRowView).Row;
                        var id = row["编号"].ToString();
                        if (!string.IsNullOrEmpty(id))
                        {
                            var stopOrder = _stopOrders.Find(x => x.StopID == id);
                            if (stopOrder != null)
                            {
                                selectedStops.Add(stopOrder);
                            }
                            else
                            {
                                var stops = _stopOrders.FindAll(x => x.ParentOrderID == id);
                                if (stops.Count > 0)
                                {
                                    parentOrderID = id;
                                    selectedStops.AddRange(stops);
                                }
                            }
                        }
                    }//取得选中的那个损盈单
                    // The rows exist but none maps to a cached order, for example after a refresh
                    // changed the cache.
                    if (selectedStops.Count == 0)
                    {
                        MessageShow.ShowTip("该损盈单已不存在", GetParentWindow(), null, "确定");
                        return;
                    }

                    // The per-contract actions use the symbol of the first resolved order and act
                    // on every cached order with that symbol.
                    var stopsBySymbol = all.FindAll(x => x.Symbol == selectedStops.First().Symbol);
                    switch (opType)
                    {
                        case StopOrderOpType.Pause:
                            Pause(selectedStops);
                            CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "暂停");
                            break;
                        case StopOrderOpType.Start:
                            Start(selectedStops);
                            CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "启动");
                            break;
                        case StopOrderOpType.Modify:
                            // Modify receives parentOrderID, empty for ordinary rows, so it can
                            // tell a merged group row from a single order.
                            Modify(selectedStops, parentOrderID); 
                            break;
                        case StopOrderOpType.Cancel:
                            Cancel(selectedStops);
                            CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "取消");
                            break;
                        case StopOrderOpType.Delete:
                            Delete(selectedStops);
                            CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "删除");
                            break;
                        case StopOrderOpType.PauseContract:
                            Pause(stopsBySymbol);
                            CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "暂停该合约");
                            break;
                        case StopOrderOpType.StartContract:
                            Start(stopsBySymbol);
                            CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "启动该合约");
                            break;
                        case StopOrderOpType.CancelContract:
                            Cancel(stopsBySymbol);
                            CbasCenter.SendCbas(4096, Sdk.FKeyInput.StopOrderOp, Sdk.FMouseInput.None, "损盈单", "取消该合约");
                            break;
                    }

                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Shared by the tab switch and the Refresh menu item.
        /// </summary>
        private void Refresh()
        {
            Request("Refresh");
        }


        /// <summary>
        /// Clears the rows, sets the current tab's count from the now-empty table, resets the cache
        /// and starts one unawaited query per account. Results arrive later and merge per account.
        /// The source string is not read here.
        /// </summary>
        public override void Request(string source)
        {
            if (dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                dataTable.Rows.Clear();
            }
            UpdateRadioBtn(_currentStatus);

            _stopOrders = new List<StopOrderInfo>();
            foreach (var account in GetAccounts())
            {
                QryStopOrder(account, _currentStatus).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Fetches one account's orders for a status. Pending statuses (INIT, CANCELING,
        /// WAIT_PROCESS) pass 365 as the span to StopOrderOp.Get and the others pass 30. Accounts
        /// whose condition channel is not yet initialised are skipped with a warning, and
        /// CondiRequest_Inited queries them later.
        /// </summary>
        public async Task QryStopOrder(BrokerAccount account, Sdk.Condition.ConditionStatus status)
        {
            var minute = 30;
            if (status == Sdk.Condition.ConditionStatus.CONDITION_INIT || status == Sdk.Condition.ConditionStatus.CONDITION_CANCELING || status == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
            {
                minute = 365;
            }
            if (!CondiRequest.InitedAccounts.Contains(account))
            {
                LogHelper.Trade.LogWarn($"QryStopOrder InitedAccounts is false {account}");
                return;
            }
            var result = await StopOrderOp.Get(account, status, minute, "");
            if (result.IsError)
            {
                LogHelper.Trade.LogError("QryStopOrder:" + result.ErrorMsg);
                return;
            }
            //该账户无损盈
            result.Data = result.Data ?? new List<StopOrderInfo>();
            // The user may have switched tabs during the await. A result for a status other than
            // the current tab is not shown.
            if (status == _currentStatus)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    UpdateStopOrderByUI(result.Data, account);
                });
            }

            // For pending orders, subscribes to quotes for their symbols so ticks reach
            // QuoteManger_ReadyDataed, and passes the account's valid orders to
            // QryStopOrderWidget.AllStopOrderChanged, even when the tab has changed since the
            // request.
            if (status == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
            {
                SubQuote(result.Data.Select(x => x.Symbol));
                //有损盈单更新缓存
                QryStopOrderWidget.AllStopOrderChanged(StopOrderOp.GetValidOrder(account));
            }
        }

        /// <summary>
        /// Writes the table's current row count into the label of the tab matching status; other
        /// statuses change nothing.
        /// </summary>
        private void UpdateRadioBtn(Sdk.Condition.ConditionStatus status)
        {
            var rowNumber = dataTable.Rows.Count;
            if (status == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
            {
                rdoValid.Content = $"未触发({rowNumber})";
            }
            else if (status == Sdk.Condition.ConditionStatus.CONDITION_NOTIFY_SUCCESS)
            {
                rdoTrigger.Content = $"已触发({rowNumber})";
            }
            else if (status == Sdk.Condition.ConditionStatus.CONDITION_CANCEL)
            {
                rdoCancel.Content = $"已失效({rowNumber})";
            }
        }
        /// <summary>
        /// Adjusts a tab's count by addCount. It strips every non-digit from the label and re-adds
        /// the delta. Example: "未触发(7)" becomes "7", and with +1 the label is "未触发(8)". A label
        /// without digits fails the parse and is left as it is.
        /// </summary>
        private void UpdateRadioBtnCount(Sdk.Condition.ConditionStatus status, int addCount)
        {
            if (status == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
            {
                int num;
                if (int.TryParse(Regex.Replace(rdoValid.Content.ToString(), @"[^0-9]+", ""), out num))
                {
                    rdoValid.Content = $"未触发({num + addCount})";
                }
            }
            else if (status == Sdk.Condition.ConditionStatus.CONDITION_NOTIFY_SUCCESS)
            {
                int n;
                if (int.TryParse(Regex.Replace(rdoTrigger.Content.ToString(), @"[^0-9]+", ""), out n))
                {
                    rdoTrigger.Content = $"已触发({n + addCount})";
                }
            }
            else if (status == Sdk.Condition.ConditionStatus.CONDITION_CANCEL)
            {
                int m;
                if (int.TryParse(Regex.Replace(rdoCancel.Content.ToString(), @"[^0-9]+", ""), out m))
                {
                    rdoCancel.Content = $"已失效({m + addCount})";
                }
            }
        }

        /// <summary>
        /// Builds Code_F codes from the symbols and subscribes them under the quote manager's own
        /// instance ID, with QuoteManger_ReadyDataed as the callback. An empty or null sequence is
        /// skipped.
        /// </summary>
        private void SubQuote(IEnumerable<string> symbols)
        {
            if (symbols == null || symbols.Count() == 0)
            {
                return;
            }
            var codes = new List<Code_F>();
            foreach (var symbol in symbols)
            {
                codes.Add(new Code_F(symbol));
            }
            QuoteManager.Instance.QuoteRequestSub(QuoteManager.Instance.InstanceID, codes, QuoteManger_ReadyDataed);
        }

        /// <summary>合并账户修改的时候，才用到parentOrderID，此时stopOrder为父损盈单的StopOrderInfo</summary>
        /// <param name="stopOrders"></param>
        /// <param name="parentOrderID">此处特指父单号，即父损盈单单号。用于从合并账户发起的修改</param>
        private void Modify(List<StopOrderInfo> stopOrders, string parentOrderID)
        {
            if (stopOrders == null || stopOrders.Count == 0)
            {
                return;
            }
            // Ordinary rows edit the first resolved order.
            var stopOrder = stopOrders.First();

            // For a merged group row, the order of the group's main account is edited: the first
            // account returned by TradeAccountManager.GetAccounts for the group with its third
            // argument true. If that account has no order among the children, the user is asked to
            // switch to the per-account view.
            if (!string.IsNullOrEmpty(parentOrderID))
            {
                var mainAccount = TradeAccountManager.GetAccounts(SelectedGroup.GroupID, null, true).FirstOrDefault();
                if (mainAccount != null)
                {
                    stopOrder = stopOrders.Find(x => x.BrokerAccount == mainAccount.BrokerAccount);
                }
                if (stopOrder == null)
                {
                    MessageShow.ShowTip("该交易组账户已变更，请切换到\"账户明细\"再进行修改", GetParentWindow(), null, "确定");
                    return;
                }
            }//取主账户的

            // The dialog works on a deep copy, so cancelling it leaves the cache unchanged. A
            // group edit carries the parent ID and an empty account, which GetPosition uses to
            // collect the child accounts' positions.
            var stopInfo = stopOrder.DeepCopy();
            if (!string.IsNullOrEmpty(parentOrderID))
            {
                stopInfo.ParentOrderID = parentOrderID;
                stopInfo.BrokerAccount = new BrokerAccount();
            }

            // Without a matching position the user may remove the order instead. Each order is
            // cancelled separately with error tips suppressed.
            var position = GetPosition(stopInfo);
            if (position == null)
            {
                if (MessageShow.ShowWarn("未查询到该账户的持仓，是否移除该条损盈单？", GetParentWindow(), null, MessageBoxButtonType.TipWidthImage))
                {
                    stopOrders.ForEach(x => Cancel(new List<StopOrderInfo> { x }, false));
                }
                return;
            }

            var dialog = new MotifyStopOrderWin(AppManager.GetInstance().ParentWindow, stopInfo,SelectedAccount,SelectedGroup, position).ShowDialog();
            // ShowDialog returns bool?; only an explicit false stops here, and any other result
            // goes on to the re-query.
            if (dialog == false)
            {
                return;
            }

            // Except on the OESSocket channel, the list is re-queried after 500 ms on the
            // dispatcher for the original order's account.
            if (CondiRequest.CondiRequestType != CondiRequestType.OESSocket)
            {
                Task.Run(() =>
                {
                    Thread.Sleep(500);
                    Dispatcher.InvokeAsync(() =>
                    {
                        QryStopOrder(stopOrder.BrokerAccount,_currentStatus).ConfigureAwait(false);
                    });
                });
            }
        }

        /// <summary>
        /// Finds the position that matches the order: long for Buy, short for Sell, same symbol,
        /// across the accounts in view. It narrows to the order's account, or for a group order
        /// with no account to the accounts holding the parent's child orders. The remaining
        /// positions are combined by QryPositionHelper.GetPositionCollection and the first is
        /// returned.
        /// </summary>
        private PositionInfo GetPosition(StopOrderInfo stopOrder)
        {
            var posSide = stopOrder.OrderSide == OrderSide.Buy ? PosSide.Long : PosSide.Short;
            var positions = DataCenterManger.PositionCenter.Get(GetAccounts()).FindAll(x => x.Symbol == stopOrder.Symbol && x.PosSide == posSide);
            if (positions == null || positions.Count == 0)
            {
                // A missing position shows this warning here, and Modify then asks separately
                // whether to remove the order.
                MessageShow.ShowWarn("该合约持仓已不存在", GetParentWindow(), null, MessageBoxButtonType.TipWidthImage);
                return null;
            }

            if (!string.IsNullOrEmpty(stopOrder.BrokerAccount.AccountID))
            {
                positions = positions.FindAll(x => x.BrokerAccount.AccountID == stopOrder.BrokerAccount.AccountID);
            }
            else if (!string.IsNullOrEmpty(stopOrder.ParentOrderID))
            {
                var pOrder = MultiCondiOrderManager.GetParentOrderByID(stopOrder.ParentOrderID);
                // The parent's ChildOrderIDs keys are compared with each position's AccountID.
                var accounts = pOrder?.ChildOrderIDs.Keys;
                if (accounts != null && accounts.Count > 0)
                {
                    positions = positions.FindAll(x => accounts.Contains(x.BrokerAccount.AccountID));
                }
            }

            return QryPositionHelper.GetPositionCollection(positions).FirstOrDefault();
        }
        /// <summary>
        /// Sends a start request for each order in turn. The parent order is passed only when the
        /// list spans more than one distinct BrokerAccount, that is, a merged group selection or a
        /// bulk action. The loop stops at the first error that CondiRequest.CanSkipError does not
        /// accept.
        /// </summary>
        private async Task Start(List<StopOrderInfo> stopOrders)
        {
            if (stopOrders == null || stopOrders.Count == 0)
            {
                return;
            }
            foreach (var stopOrder in stopOrders)
            {
                var pOrder = stopOrders.Select(x => x.BrokerAccount).Distinct().Count() > 1 ? MultiCondiOrderManager.GetParentOrderByID(stopOrder.ParentOrderID) : null;
                var op = await StopOrderOp.Start(stopOrder.BrokerAccount, stopOrder.StopID, pOrder);
                if (op.IsError && !CondiRequest.CanSkipError(op.ErrorNo))
                {
                    MessageShow.ShowTip(op.ErrorMsg, GetParentWindow(), null, "确定");
                    break;
                }
            }

            // Re-queries only the first order's account after 500 ms, unless the channel is
            // OESSocket.
            if (CondiRequest.CondiRequestType != CondiRequestType.OESSocket)
            {
                await Task.Delay(500);
                QryStopOrder(stopOrders.First().BrokerAccount,_currentStatus).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Same flow as Start, with a pause request per order.
        /// </summary>
        private async Task Pause(List<StopOrderInfo> stopOrders)
        {
            if (stopOrders == null || stopOrders.Count == 0)
            {
                return;
            }
            foreach (var stopOrder in stopOrders)
            {
                var pOrder = stopOrders.Select(x => x.BrokerAccount).Distinct().Count() > 1 ? MultiCondiOrderManager.GetParentOrderByID(stopOrder.ParentOrderID) : null;
                var op = await StopOrderOp.Pause(stopOrder.BrokerAccount, stopOrder.StopID, pOrder);
                if (op.IsError && !CondiRequest.CanSkipError(op.ErrorNo))
                {
                    MessageShow.ShowTip(op.ErrorMsg, GetParentWindow(), null, "确定");
                    break;
                }
            }
            if (CondiRequest.CondiRequestType != CondiRequestType.OESSocket)
            {
                await Task.Delay(500);
                QryStopOrder(stopOrders.First().BrokerAccount, _currentStatus).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Same flow as Start with cancel requests, except that each error is logged. With showTip
        /// false, a blocking error ends the loop silently. The follow-up query runs only while the
        /// control is visible.
        /// </summary>
        private async Task Cancel(List<StopOrderInfo> stopOrders, bool showTip = true)
        {
            if (stopOrders == null || stopOrders.Count == 0)
            {
                return;
            }
            foreach (var stopOrder in stopOrders)
            {
                var pOrder = stopOrders.Select(x => x.BrokerAccount).Distinct().Count() > 1 ? MultiCondiOrderManager.GetParentOrderByID(stopOrder.ParentOrderID) : null;
                var op = await StopOrderOp.Cancel(stopOrder.BrokerAccount, stopOrder.StopID, pOrder);
                if (op.IsError)
                {
                    LogHelper.Trade.LogError($"StopOrder Cancel Error:{op.ErrorNo} {op.ErrorMsg}");
                    if(!CondiRequest.CanSkipError(op.ErrorNo))
                    { 
                        if (!showTip)
                        {
                            break;
                        }
                        MessageShow.ShowTip(op.ErrorMsg, GetParentWindow(), null, "确定");
                        break;
                    }
                }
            }

            if (IsVisible && CondiRequest.CondiRequestType != CondiRequestType.OESSocket)
            {
                await Task.Delay(500);
                QryStopOrder(stopOrders.First().BrokerAccount, _currentStatus).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Same flow as Start with remove requests, and the follow-up query waits 1000 ms instead
        /// of 500.
        /// </summary>
        private async Task Delete(List<StopOrderInfo> stopOrders)
        {
            if (stopOrders == null || stopOrders.Count == 0)
            {
                return;
            }
            foreach (var stopOrder in stopOrders)
            {
                var pOrder = stopOrders.Select(x => x.BrokerAccount).Distinct().Count() > 1 ? MultiCondiOrderManager.GetParentOrderByID(stopOrder.ParentOrderID) : null;
                var op = await StopOrderOp.Remove(stopOrder.BrokerAccount, stopOrder.StopID, pOrder);
                if (op.IsError && !CondiRequest.CanSkipError(op.ErrorNo))
                {
                    MessageShow.ShowTip(op.ErrorMsg, GetParentWindow(), null, "确定");
                    break;
                }
            }
            if (CondiRequest.CondiRequestType != CondiRequestType.OESSocket)
            {
                await Task.Delay(1000);
                QryStopOrder(stopOrders.First().BrokerAccount, _currentStatus).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// DIY widgets use the window that hosts them; the standard widget uses the application's
        /// parent window.
        /// </summary>
        private Window GetParentWindow()
        {
            if (IsDiyWidget)
            {
                return Window.GetWindow(this);
            }
            return AppManager.GetInstance().ParentWindow;
        }

        /// <summary>
        /// Applies a pushed status change to the cache and returns the net change in entries. INIT
        /// or CANCELING adds or updates in the not-triggered tab. TRIGGERED or NOTIFY_FAIL removes
        /// from the not-triggered tab and adds to the triggered tab. EXPIRED, FIND_CASH_FAILED or
        /// CANCELED removes from the first two tabs and adds to the expired tab. DEL removes in any
        /// tab, and other statuses change nothing.
        /// </summary>
        private int UpdateDataTable(StopOrderInfo orderInfo)
        {
            if (orderInfo == null)
            {
                return 0;
            }

            var hasOrder = 0;
            lock (_updateLock)
            {
                if (orderInfo.StopOrderStatus == Sdk.Condition.ConditionStatus.CONDITION_INIT || orderInfo.StopOrderStatus == Sdk.Condition.ConditionStatus.CONDITION_CANCELING)
                {
                    if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
                    {
                        AddOrUpdateOrder(orderInfo);
                        hasOrder++;
                    }
                }
                else if (orderInfo.StopOrderStatus == Sdk.Condition.ConditionStatus.CONDITION_TRIGGERED || orderInfo.StopOrderStatus == Sdk.Condition.ConditionStatus.CONDITION_NOTIFY_FAIL)
                {
                    if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
                    {
                        hasOrder -= RemoveOrder(orderInfo);
                    }

                    if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_NOTIFY_SUCCESS)
                    {
                        
                        AddOrUpdateOrder(orderInfo);
                       hasOrder++;
                    }
                }
                else if (orderInfo.StopOrderStatus == Sdk.Condition.ConditionStatus.CONDITION_EXPIRED || orderInfo.StopOrderStatus == Sdk.Condition.ConditionStatus.CONDITION_FIND_CASH_FAILED || orderInfo.StopOrderStatus == Sdk.Condition.ConditionStatus.CONDITION_CANCELED)
                {
                    if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_WAIT_PROCESS)
                    {
                        hasOrder -= RemoveOrder(orderInfo);
                    }

                    if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_NOTIFY_SUCCESS)
                    {
                        hasOrder -= RemoveOrder(orderInfo);
                    }

                    if (_currentStatus == Sdk.Condition.ConditionStatus.CONDITION_CANCEL)
                    {
                        AddOrUpdateOrder(orderInfo);
                        hasOrder++;
                    }
                }
                else if (orderInfo.StopOrderStatus == Sdk.Condition.ConditionStatus.CONDITION_DEL)
                {
                    hasOrder -= RemoveOrder(orderInfo);
                }
            }
            return hasOrder;
        }

        /// <summary>
        /// Matches by StopID. A new order goes to the front of the cache; a known one is replaced
        /// in place.
        /// </summary>
        private void AddOrUpdateOrder(StopOrderInfo orderInfo)
        {
            var rowIndex = _stopOrders.FindIndex(x => x.StopID == orderInfo.StopID);
            if (rowIndex < 0)
            {
                _stopOrders.Insert(0, orderInfo);
            }
            else
            {
                _stopOrders[rowIndex] = orderInfo;
            }
        }
        /// <summary>
        /// Removes the cache entry with the same StopID and returns 1, or 0 when there is none.
        /// </summary>
        private int RemoveOrder(StopOrderInfo orderInfo)
        {
            var rowIndex = _stopOrders.FindIndex(x => x.StopID == orderInfo.StopID);
            if (rowIndex >= 0)
            {
                _stopOrders.RemoveAt(rowIndex);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Updates both cache and table without a full rebuild. A new order inserts its row and
        /// cache entry at the top and raises the tab count by one. A known order with unchanged
        /// ModifyTime is rebuilt in place and the buttons re-evaluated. A changed ModifyTime moves
        /// its row to the top. A NaN last price counts as 0.
        /// </summary>
        private void AddOrUpdateRow(StopOrderInfo orderInfo)
        {
            QuoteInfo qt;
            QuoteManager.Instance.GetQuoteInfo(orderInfo.Symbol, out qt);
            var lastPrice = qt == null || double.IsNaN(qt.LastPrice) ? 0 : qt.LastPrice;

            var rowIndex = _stopOrders.FindIndex(x => x.StopID == orderInfo.StopID);
            if (rowIndex < 0)
            {
                //新增一条
                var newRow = BuildRow(orderInfo, null, lastPrice);
                dataTable.Rows.InsertAt(newRow, 0);
                _stopOrders.Insert(0, orderInfo);
                UpdateRadioBtnCount(_currentStatus, 1);
                return;
            }
            else
            {
                //根据损盈单ID找到datatable中对应的行
                DataRow row;
                int tblRowIndex = FindRow(orderInfo, out row);

                if (tblRowIndex >= 0)
                {
                    if (_stopOrders[rowIndex].ModifyTime == orderInfo.ModifyTime)
                    {
                        BuildRow(orderInfo, row, lastPrice);
                        DataGrid_SelectionChanged(null, null);
                    }
                    else
                    {
                        //更新：先移除再添加到顶部
                        dataTable.Rows.RemoveAt(tblRowIndex);                                   
                        dataTable.Rows.InsertAt(BuildRow(orderInfo, null, lastPrice), 0);
                       
                    }
                }
            }
            _stopOrders[rowIndex] = orderInfo;
        }

        /// <summary>
        /// Scans the rows for an "编号" equal to the order's StopID or its ParentOrderID, so merged
        /// group rows match too. The index counts every row visited; when nothing matches, dataRow
        /// stays null and the index ends at the last row's position.
        /// </summary>
        private int FindRow(StopOrderInfo orderInfo, out DataRow dataRow)
        {
            int tblRowIndex = -1;
            dataRow = null;

            foreach (DataRow dr in dataTable.Rows)
            {
                tblRowIndex++;
                var idx = dr["编号"].ToString();
                //损盈单可能有父ID
                if (idx == orderInfo.StopID || idx==orderInfo.ParentOrderID)
                {
                    dataRow = dr;
                    break;
                }
            }
            return tblRowIndex;
        }
            /// <summary>
            /// Removes the order's row and cache entry and lowers the tab count by one. An order
            /// not in the cache changes nothing.
            /// </summary>
            private void RemoveRow(StopOrderInfo orderInfo)
        {
            var rowIndex = _stopOrders.FindIndex(x => x.StopID == orderInfo.StopID);
            if (rowIndex >= 0)
            {
                DataRow row;
                int tblRowIndex = FindRow(orderInfo, out row); 
                if (tblRowIndex >= 0)
                {
                    dataTable.Rows.RemoveAt(tblRowIndex);
                }

                _stopOrders.RemoveAt(rowIndex);
                UpdateRadioBtnCount(_currentStatus, -1);
            }
        }

        /// <summary>
        /// Writes the new trigger price onto the cached order object, so later redraws show it, and
        /// then refreshes the visible row.
        /// </summary>
        private void UpdateTriggerPrice(string stopID, double price)
        {
            lock (_updateLock)
            {
                var order = _stopOrders.Find(x => x.StopID == stopID);
                if (order == null)
                {
                    return;
                }

                order.TriggerPx = price;
                DataRow row;
                if (FindRow(order, out row) >= 0 && row != null)
                {
                    // A merged group row shows the parent ID and sums its children, so it is
                    // rebuilt from the cache; a single order's row is updated in place.
                    if (row["编号"].ToString() != order.StopID)
                    {
                        UpdateTable(_stopOrders);
                    }
                    else
                    {
                        QuoteInfo qt;
                        QuoteManager.Instance.GetQuoteInfo(order.Symbol, out qt);
                        BuildRow(order, row, qt == null || double.IsNaN(qt.LastPrice) ? 0 : qt.LastPrice);
                    }
                }
            }
        }
    }
}
