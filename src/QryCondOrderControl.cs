/*
 * Shows conditional orders for the current account, or for every account of a trade group, in a
 * grid split into three status tabs: not triggered, triggered and invalid. Request clears the
 * table and the cached order list, then QryCondiOrder queries each account for the current tab.
 * Each result is merged into _condOrders on the UI thread by UpdateCondOrderByUI, which rebuilds
 * the table through GetDisplayOrderInfos and BuildRow. Single-order updates pushed by
 * CondiOrderOp.CondiOrderChanged go through UpdateConditionOrder before the same rebuild. Bottom
 * buttons and context-menu items both end in Operate, which maps selected rows back to cached
 * orders by the 编号 cell. Dispose must be called to detach the two events the constructor
 * subscribes.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.Sdk.Condition;
using Hevo.Core;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// The grid shows only a filtered and sorted projection of _condOrders. Every rebuild clears
    /// the DataTable and refills it from that list, so rows are never the source of truth. The
    /// constructor attaches handlers to CondiRequest.Inited and CondiOrderOp.CondiOrderChanged, and
    /// only Dispose detaches them.
    /// </summary>
    class QryCondOrderControl : QryMultiAccountControl,IDisposable
    {
        /// <summary>
        /// This instance is passed by ref to QueryStyle.GenerateDataGrid in InitDataGrid, so the
        /// field may point to a different grid afterwards. Code that reads this field must run
        /// after InitDataGrid.
        /// </summary>
        DataGrid dataGrid = new DataGrid() { Name = "QryCondOrderWidget" };
        /// <summary>
        /// Holds the operation buttons. SetOpreateBtn finds each one by the integer CondOrderOpType
        /// stored in its Tag.
        /// </summary>
        StackPanel panelOperateBtns;
        /// <summary>
        /// Bottom bar that holds the create button and panelOperateBtns. VisibleBtnBar hides or
        /// shows it as a whole.
        /// </summary>
        Grid gridOperateBtns;//按钮表

        /// <summary>
        /// Has one column per columnConfigs entry, named by its Chinese Name and typed RowValue.
        /// BuildRow and the 编号/状态 lookups address cells by those names. Any cell BuildRow does not
        /// assign stays DBNull.
        /// </summary>
        DataTable dataTable = new DataTable();
        /// <summary>
        /// Brush key used for every cell except the execution-result cell, whose colour depends on
        /// OrderNo.
        /// </summary>
        readonly string _brushkey = BrushKeys.C1;


        /// <summary>
        /// UpdateRadioBtn replaces the Content of these three buttons with the label plus a row
        /// count.
        /// </summary>
        RadioButton rdoValid = new RadioButton() { Content = "未触发" };
        RadioButton rdoTrigger = new RadioButton() { Content = "已触发" };
        RadioButton rdoCancel = new RadioButton() { Content = "已失效" };

        /// <summary>
        /// The selected tab. It decides which status is queried, which columns, buttons and menu
        /// items are shown, the selection mode, and how pushed updates are applied. It starts as
        /// Valid to match rdoValid, which the constructor checks.
        /// </summary>
        ConditionStatus _currentStatus = ConditionStatus.Valid;

        /// <summary>
        /// Cached orders for the current tab across all queried accounts. Request replaces it with
        /// an empty list, UpdateCondOrderByUI replaces or merges into it, and UpdateConditionOrder
        /// edits it under _updateLock.
        /// </summary>
        List<CondiOrderInfo> _condOrders = new List<CondiOrderInfo>();

        /// <summary>
        /// Filled by reference in QueryStyle.SortDataTable with the column the table is sorted by.
        /// </summary>
        DataGridColumn sortedColumn;
        /// <summary>
        /// Written by reference in UpdateDataGridColumnConfigs and parsed as an integer column ID
        /// in DataGrid_AutoGeneratedColumns. If it is empty or not a number, no sort is restored.
        /// </summary>
        string sortedColumnID;

        /// <summary>
        /// Defaults to ascending and can be overwritten by reference when the saved column
        /// configuration is loaded.
        /// </summary>
        bool sortDirectionAscending = true;
        readonly string widgetConfigKey;

        /// <summary>
        /// Within this control it is read only by BtnCreate_Click, as the initial symbol for the
        /// new-order window.
        /// </summary>
        public string CurrentLinkSymbol
        {
            get;
            set;
        }

        /// <summary>
        /// True whenever the config key differs from the standard CondOrderWidget name. It selects
        /// the parent window for dialogs and stops symbol clicks from changing the application
        /// code. It is also passed on to the order windows.
        /// </summary>
        bool IsDiyWidget => widgetConfigKey != QueryConfigsManager.QueryWidgetName.CondOrderWidget.ToString();

        //列定义
        private readonly ColumnConfig[] columnConfigs = new ColumnConfig[] {
            new ColumnConfig { ID=0,Name="编号",Width=50,Visibility=Visibility.Collapsed },
            new ColumnConfig { ID=1,Name="设置时间",Width=135,ColumnType=ColumnType.String,Horizontal=HorizontalAlignment.Left},
            new ColumnConfig { ID=2,Name="状态",Width=60,ColumnType=ColumnType.String,Horizontal=HorizontalAlignment.Left},
            new ColumnConfig { ID=3,Name="合约",Width=60,ColumnType= ColumnType.String, Horizontal=HorizontalAlignment.Left ,ColumnStyle=ColumnStyleType.TextLink},
            new ColumnConfig { ID=4,Name="类型",Width=90,ColumnType=ColumnType.String,Horizontal=HorizontalAlignment.Left},
            new ColumnConfig { ID=5,Name="时间条件",Width=80,ColumnType= ColumnType.String ,Horizontal=HorizontalAlignment.Left},
            new ColumnConfig { ID=6,Name="价格条件",Width=80,ColumnType=ColumnType.String ,Horizontal=HorizontalAlignment.Left},
            new ColumnConfig { ID=7,Name="价格保护",Width=60,ColumnType= ColumnType.Number},
            new ColumnConfig { ID=8,Name="买卖",Width=40,ColumnType=ColumnType.String},
            new ColumnConfig { ID=9,Name="开平",Width=40,ColumnType= ColumnType.String},
            new ColumnConfig { ID=10,Name="手数",Width=40,ColumnType= ColumnType.Number},
            new ColumnConfig { ID=11,Name="下单方式",Width=60,ColumnType=ColumnType.String ,Horizontal=HorizontalAlignment.Left},
            new ColumnConfig { ID=12,Name="损盈",Width=180,ColumnType= ColumnType.String,Horizontal=HorizontalAlignment.Left },
            new ColumnConfig { ID=13,Name="到期日",Width=75,ColumnType= ColumnType.String,Horizontal=HorizontalAlignment.Left},
            new ColumnConfig { ID=14,Name="触发时间",Width=135,ColumnType= ColumnType.String,Horizontal=HorizontalAlignment.Left,Visibility=Visibility.Collapsed },
            new ColumnConfig { ID=15,Name="执行结果",Width=200,ColumnType= ColumnType.String,Horizontal=HorizontalAlignment.Left ,Visibility=Visibility.Collapsed},
            new ColumnConfig { ID=16,Name="账户", Width=146,ColumnType=ColumnType.String,Horizontal=HorizontalAlignment.Left,SequenceNumber=0,Visibility=Visibility.Collapsed,ColumnStyle=ColumnStyleType.ShowTip},
            new ColumnConfig { ID=17,Name="期商账号", Width=1,ColumnType=ColumnType.String,Visibility=Visibility.Collapsed},
            new ColumnConfig { ID=18,Name="账户编号", Width=1,ColumnType=ColumnType.String,Visibility=Visibility.Collapsed}
        };

        /// <summary>
        /// Builds the layout: the tab strip at the top, the operation bar docked at the bottom, and
        /// the grid filling the rest. It then subscribes to the update events. No data is loaded
        /// here; the first query happens when the control becomes visible or an account finishes
        /// initialising.
        /// </summary>
        public QryCondOrderControl(string configKey, TradeGroup group = null, BrokerAccount account = null, MultiDataGroupType groupType = MultiDataGroupType.Collection, TableGroupControl groupControl = null)
            : base(group, account, groupType, groupControl)
        {
            widgetConfigKey = configKey;
            // Runs first so that columnConfigs, sortedColumnID and sortDirectionAscending already
            // hold the stored settings when InitDataGrid builds the columns and the sort is
            // restored.
            QueryConfigsManager.Instance.UpdateDataGridColumnConfigs(QueryConfigsManager.QueryWidgetName.CondOrderWidget, widgetConfigKey, columnConfigs, ref sortedColumnID, ref sortDirectionAscending);

            Grid gridBackground = new Grid();
            GridExtension.SetBackgroundKey(gridBackground, BrushKeys.F1);

            DockPanel panelContent = new DockPanel() { LastChildFill = true };

            //按钮
            StackPanel panelButtons = new StackPanel() { Orientation = Orientation.Horizontal };
            PanelExtension.SetBackgroundKey(panelButtons, BrushKeys.F1);

            Border border0 = new Border() { BorderThickness = new Thickness(0, 1, 0, 0) };
            border0.SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);

            // CreateRadioButon sets IsChecked before it attaches the Checked handler. Checking the
            // Valid tab here therefore does not run RadioButton_Checked or trigger a query.
            panelButtons.Children.Add(CreateRadioButon(rdoValid, ConditionStatus.Valid, true));
            panelButtons.Children.Add(CreateRadioButon(rdoTrigger, ConditionStatus.Triggered));
            panelButtons.Children.Add(CreateRadioButon(rdoCancel, ConditionStatus.Cancelled));

            border0.Child = panelButtons;
            panelContent.AddChildFLight(border0);

            //操作按钮
            gridOperateBtns = new Grid() { Height = 38 };
            // With RightToLeft flow, the first button added sits rightmost. Of the buttons visible
            // on the Valid tab, 取消 is rightmost, followed leftwards by 修改, 启动 and 暂停.
            this.panelOperateBtns = new StackPanel() { Orientation = Orientation.Horizontal, FlowDirection = FlowDirection.RightToLeft, Margin = new Thickness(0, 0, 8, 0), HorizontalAlignment = HorizontalAlignment.Right };
            PanelExtension.SetBackgroundKey(panelOperateBtns, BrushKeys.F1);

            // 删除 and 重新激活 start collapsed because the initial tab is Valid. SetOpreateBtn swaps
            // visibility when the tab changes.
            panelOperateBtns.Children.Add(CreateOpButton("删除", CondOrderOpType.Delete, Visibility.Collapsed));
            panelOperateBtns.Children.Add(CreateOpButton("重新激活", CondOrderOpType.ReActive, Visibility.Collapsed));
            panelOperateBtns.Children.Add(CreateOpButton("取消", CondOrderOpType.Cancel, Visibility.Visible));
            panelOperateBtns.Children.Add(CreateOpButton("修改", CondOrderOpType.Modify, Visibility.Visible));
            panelOperateBtns.Children.Add(CreateOpButton("启动", CondOrderOpType.Start, Visibility.Visible));
            panelOperateBtns.Children.Add(CreateOpButton("暂停", CondOrderOpType.Pause, Visibility.Visible));

            // The create button sits outside panelOperateBtns, so SetOpreateBtn never hides or
            // disables it.
            OperateButton btnCreate = new OperateButton { Content = "新建条件单", Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
            btnCreate.Click += BtnCreate_Click;

            gridOperateBtns.Children.Add(btnCreate);
            gridOperateBtns.Children.Add(panelOperateBtns);

            panelContent.Children.Add(gridOperateBtns);
            // The bar is docked at the bottom. Because LastChildFill is true, the grid added after
            // it takes the remaining space.
            DockPanel.SetDock(gridOperateBtns, Dock.Bottom);

            // Must run before the grid is added to the panel, because it may replace this.dataGrid
            // through a ref parameter.
            InitDataGrid();
            panelContent.Children.Add(this.dataGrid);

            gridBackground.Children.Add(panelContent);
            this.Content = gridBackground;

            //绑定加载、变化函数
            this.IsVisibleChanged += OnModuleVisibleChanged;

            // Account initialisation and single-order pushes both refresh this control. Dispose
            // removes both handlers.
            CondiRequest.Inited += CondiRequest_Inited;
            CondiOrderOp.CondiOrderChanged += CondiOrderOp_CondiOrderChanged;

            //设置表格样式
            SetDataGrid(this.dataGrid, columnConfigs);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the table and detaches both event handlers whatever the value of disposing.
        /// Without this, the handlers keep running against this control after it is discarded.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            dataTable.Dispose();
            CondiRequest.Inited -= CondiRequest_Inited;
            CondiOrderOp.CondiOrderChanged -= CondiOrderOp_CondiOrderChanged;
        }

        /// <summary>
        /// Only a change to visible reloads, and only when the application is not embedding. Hiding
        /// the control does nothing.
        /// </summary>
        void OnModuleVisibleChanged(object obj, DependencyPropertyChangedEventArgs e)
        {
            if (!AppManager.GetInstance().IsEmbeding && ((bool)(e.NewValue)))
            {
                Request("OnVisible");
            }
        }

        /// <summary>
        /// Re-queries only the account that just finished initialising, and only for the current
        /// tab. The returned task is not awaited, so this handler returns before the query
        /// completes.
        /// </summary>
        void CondiRequest_Inited(BrokerAccount account, bool success)
        {
            if (success && this.IsVisible && GetAccounts().Contains(account))
            {
                QryCondiOrder(_currentStatus, account).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The push may arrive on another thread. Dispatcher.Invoke runs the update synchronously
        /// on the UI thread. UpdateConditionOrder first edits _condOrders, then the table is
        /// rebuilt from that list. Passing no account makes UpdateCondOrderByUI keep the same list
        /// reference.
        /// </summary>
        void CondiOrderOp_CondiOrderChanged(BrokerAccount account, CondiOrderInfo info)
        {

            if (GetAccounts().Contains(account))
            {
                this.Dispatcher.Invoke(() =>
                {
                    UpdateConditionOrder(info);
                    UpdateCondOrderByUI(_condOrders);

                });
            }
        }

        /// <summary>
        /// After the base switches account or group, the orders are re-queried, but only while the
        /// control is visible.
        /// </summary>
        public void ChangeAccount(TradeGroup group, BrokerAccount account)
        {
            base.ChangeAccount(group, account);
            if (this.IsVisible)
            {
                Request("ChangeAccount");
            }
        }

        /// <summary>
        /// Re-filters the cached orders without querying, because only grouping or filtering has
        /// changed.
        /// </summary>
        public void SetGroupType(MultiDataGroupType groupType, BrokerAccount account)
        {
            base.SetGroupType(groupType, account);
            if (this.IsLoaded)
            {
                UpdateCondOrderByUI(_condOrders);
            }
        }

        /// <summary>
        /// The argument is not read here. GetDisplayOrderInfos takes the variety filter from
        /// GroupControl.VarietyCode when the table is rebuilt from the cached orders.
        /// </summary>
        public override void SetVariety(string varietyCode)
        {
            if (this.IsLoaded)
            {
                UpdateCondOrderByUI(_condOrders);
            }
        }
        /// <summary>
        /// 新建云条件单
        /// </summary>
        void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            // Opens the create window with the linked symbol and the current account or group.
            ConditionInteractHelper.ShowConditionWindow(CurrentLinkSymbol, SelectedAccount, SelectedGroup, IsDiyWidget);
        }


        /// <summary>
        /// The Tag stores the operation as a boxed int. OpButton_Click unboxes it back to
        /// CondOrderOpType, and SetOpreateBtn parses it as an int.
        /// </summary>
        Button CreateOpButton(string name, CondOrderOpType opType, Visibility visibility = Visibility.Visible)
        {
            OperateButton btn = new OperateButton { Content = name, Margin = new Thickness(4, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center, Tag = (int)opType, Visibility = visibility };
            btn.Click += OpButton_Click;
            return btn;
        }

        /// <summary>
        /// The Tag keeps the ConditionStatus that RadioButton_Checked reads back when this tab is
        /// chosen.
        /// </summary>
        RadioButton CreateRadioButon(RadioButton radioButton, ConditionStatus status, bool isChecked = false)
        {
            radioButton.Tag = status;
            radioButton.Margin = new Thickness(6, 4, 0, 4);
            radioButton.VerticalContentAlignment = VerticalAlignment.Center;
            radioButton.IsChecked = isChecked;
            radioButton.Checked += RadioButton_Checked;
            return radioButton;
        }
        /// <summary>
        /// 条件状态下拉菜单变化事件【按钮状态】
        /// </summary>
        void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rdo = sender as RadioButton;
            // _currentStatus must be set first, because the column, button and menu updates below
            // all read it.
            _currentStatus = (ConditionStatus)rdo.Tag;
            SetDataGridCol();
            SetOpreateBtn();
            SetMenu();
            // Multi-select is allowed only on the Valid tab, where pause, start and cancel can act
            // on several rows at once. The other tabs select a single row.
            this.dataGrid.SelectionMode = (_currentStatus == ConditionStatus.Valid) ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
            // Switching tabs discards the cached orders and queries the new status for every
            // account.
            Refresh();
        }

        /// <summary>
        /// 初始化表格
        /// </summary>
        void InitDataGrid()
        {
            // Passed to GenerateDataGrid, linking the 账户 column to the 期商账号 column.
            Dictionary<string, string> relatedColNames = new Dictionary<string, string>();
            relatedColNames.Add("账户", "期商账号");
            QueryStyle.GenerateDataGrid(widgetConfigKey, columnConfigs, ref this.dataGrid, relatedColumnNames: relatedColNames, enableDataGridShowTip: false);

            foreach (ColumnConfig column in columnConfigs)
            {
                // Every cell is a RowValue, so BuildRow must wrap each value it writes.
                dataTable.Columns.Add(new System.Data.DataColumn(column.Name, typeof(RowValue)));
            }
            this.dataGrid.PreviewMouseDown += _dataGrid_PreviewMouseDown;
            // The grid is bound to the table's default view, so rebuilding the rows updates the
            // grid without rebinding.
            dataGrid.ItemsSource = dataTable.DefaultView;

            // The menu must exist before SetMenu walks its items.
            CreateMenu();
            SetMenu();

            dataGrid.SelectionChanged += DataGrid_SelectionChanged;
            // The saved sort is restored only after the grid has generated its columns.
            dataGrid.AutoGeneratedColumns += DataGrid_AutoGeneratedColumns;
        }

        /// <summary>
        /// UI显示初始化
        /// </summary>
        private void DataGrid_AutoGeneratedColumns(object sender, EventArgs e)
        {
            // For example, a stored ID of "3" restores sorting on the 合约 column in the stored
            // direction.
            if (int.TryParse(sortedColumnID, out int ID))
            {

                // Relies on every column Header being a DataGridColumnHeader whose Tag is its
                // ColumnConfig.
                var sortCol = dataGrid.Columns.FirstOrDefault(x => ((x.Header as DataGridColumnHeader).Tag as ColumnConfig).ID == ID);
                if (sortCol != null)
                {
                    //设置排序状态箭头
                    if (sortDirectionAscending)
                    {
                        sortCol.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    }
                    else
                    {
                        sortCol.SortDirection = System.ComponentModel.ListSortDirection.Descending;
                    }

                    // Sorts the table by the restored column and records that column in
                    // sortedColumn by reference.
                    QueryStyle.SortDataTable(dataTable, sortCol, ref sortedColumn, columnConfigs);
                }
            }
            // Registers the generated columns under this widget's key, whether or not a sort was
            // restored.
            QueryConfigsManager.Instance.AddDataGridInDictionary(widgetConfigKey, dataGrid.Columns);
        }

        //查看该条件单会转成的委托
        private void _dataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests the element under the mouse on button-down, before the grid handles the
            // click.
            Point p = e.GetPosition(dataGrid);
            IInputElement i = dataGrid.InputHitTest(p);
            if (i != null && i is DependencyObject)
            {
                // Returns unless the hit element is a TextBlock. Any TextBlock is tried, not only
                // one in the 合约 column. DIY widgets never change the application code this way.
                if (!((i as TextBlock) is TextBlock) || IsDiyWidget)
                {
                    return;
                }
                string str = ((TextBlock)i).Text;
                {
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        // The cell text is parsed as a contract code and applied only when Code_F
                        // does not mark it IsBad.
                        Code_F code = new Code_F(str);
                        if (!code.IsBad)
                        {
                            MainCodeArgs args = new MainCodeArgs() { newCode = code, ForceSkip = true };
                            UserManger.Current.SetApplicationCode(args);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 改变按钮操作状态
        /// </summary>
        void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enables 暂停 and 启动 to match the selected order's state. This applies only on the
            // Valid tab, where those buttons are shown.
            try
            {
                if (this._currentStatus != ConditionStatus.Valid)
                {
                    return;
                }
                // With nothing selected, both buttons are enabled. The calls use the default
                // Visible argument, so they also show both buttons.
                if (this.dataGrid.SelectedIndex < 0)
                {
                    SetOpreateBtn(true, (int)CondOrderOpType.Pause);
                    SetOpreateBtn(true, (int)CondOrderOpType.Start);
                }
                else
                {
                    // SelectedItem is the first selected row. With multi-select, only that row's
                    // status decides the buttons.
                    DataRow selectedRow = (this.dataGrid.SelectedItem as DataRowView).Row;
                    // Compares the displayed status text with the enum description, because the
                    // row holds only that text. A running order (Init) disables 启动, and a paused
                    // one disables 暂停. Any other status leaves the buttons as they were.
                    if (selectedRow["状态"].ToString() == ConditionStatus.Init.GetEnumDescription())
                    {
                        SetOpreateBtn(true, (int)CondOrderOpType.Pause);
                        SetOpreateBtn(false, (int)CondOrderOpType.Start);
                    }
                    else if (selectedRow["状态"].ToString() == ConditionStatus.Paused.GetEnumDescription())
                    {
                        SetOpreateBtn(false, (int)CondOrderOpType.Pause);
                        SetOpreateBtn(true, (int)CondOrderOpType.Start);
                    }
                }
            }
            catch (Exception ex)
            {
                //警告：操作过快时可能会崩溃，catch处理
                LogHelper.Trade.LogError(ex.ToString());
                // After logging, the whole tab is reloaded so the rows and selection are rebuilt.
                Request("Exception");
            }

        }

        ///<summary>
        /// 设置DataGrid某列显示或隐藏
        /// </summary>
        private void SetDataGridCol()
        {
            // Trigger time and execution result only make sense for triggered orders. They are
            // hidden on the other two tabs.
            if (_currentStatus == ConditionStatus.Valid || _currentStatus == ConditionStatus.Cancelled)
            {
                QueryStyle.ChangeColumnVisiable(dataGrid, columnConfigs, Visibility.Collapsed, new string[] { "触发时间", "执行结果" });
            }
            else if (_currentStatus == ConditionStatus.Triggered)
            {
                QueryStyle.ChangeColumnVisiable(dataGrid, columnConfigs, Visibility.Visible, new string[] { "触发时间", "执行结果" });
            }
        }
        /// <summary>
        /// 绘制行
        /// </summary>
        DataRow BuildRow(CondiOrderInfo data, DataRow row = null)
        {
            if (row == null)
            {
                row = dataTable.NewRow();
            }

            // 账户编号 and 期商账号 are hidden by default, and 账户 is collapsed by default too. All three
            // are always filled, so account columns can be shown later.
            row["账户编号"] = new RowValue(data.BrokerAccount.GetUniqueAccountID(), _brushkey);
            row["期商账号"] = new RowValue(TradeCenter.TradeAccountManager.GetBrokerAccountName(data.BrokerAccount), _brushkey);
            row["账户"] = new RowValue(TradeCenter.TradeAccountManager.GetAccountName(data.BrokerAccount), _brushkey);

            // Orders merged by GetCollectionOrderInfos have an empty ConditionID, so their 编号 cell
            // holds the parent order ID. Operate depends on this to find every child order.
            string condOrderID = String.IsNullOrEmpty(data.ConditionID) ? data.ParentOrderID : data.ConditionID;
            row["编号"] = new RowValue(condOrderID, _brushkey);
            row["设置时间"] = new RowValue(data.ModifyTime.ToString(), _brushkey);
            row["状态"] = new RowValue(data.CondiOrderStatus.GetEnumDescription(), _brushkey);
            row["合约"] = new RowValue(data.Symbol, _brushkey);
            row["类型"] = new RowValue(data.ConditionType.GetEnumDescription(), _brushkey);

            //新增价格条件和时间条件 
            if (data.ConditionType == ConditionType.DelayType)  //时间类型
            {
                row["价格条件"] = new RowValue("", _brushkey);
                row["时间条件"] = new RowValue(data.Condition, _brushkey);
            }
            else if (data.ConditionType == ConditionType.TriggerType)//价格为最新价/买一/卖一
            {
                row["价格条件"] = new RowValue(data.Condition, _brushkey);
                row["时间条件"] = new RowValue("", _brushkey);
                if (!string.IsNullOrWhiteSpace(data.ConditionAdded))
                {
                    row["价格条件"] = new RowValue(data.Condition + "且" + data.ConditionAdded, _brushkey);
                }
            }
            else if (data.ConditionType == ConditionType.OptionType)       //时间价类型
            {
                row["价格条件"] = new RowValue(data.ConditionAdded, _brushkey);
                row["时间条件"] = new RowValue(data.Condition, _brushkey);
            }
            row["价格保护"] = new RowValue(data.PriceLimitUnit, _brushkey);
            row["买卖"] = new RowValue(data.OrderSide.GetEnumDescription(), _brushkey);
            // A reverse order shows 反手 instead of its open or close flag.
            string offSetValue = data.IsReverse ? "反手" : CondiOrderData.GetOffset(data.Offset);
            row["开平"] = new RowValue(offSetValue, _brushkey);
            row["手数"] = new RowValue(data.Volume, _brushkey);
            // Only limit-price orders show their price, for example OrderPrice 3500 gives
            // "指定价：3500". Other order types show the helper's name for the type.
            string orderType = data.OrderType == OrderType.Limitprice ? string.Format("指定价：{0}", data.OrderPrice) : CondiOrderData.GetOrderType(data.OrderType);
            row["下单方式"] = new RowValue(orderType, _brushkey);

            // An expiry date of "0" is shown as 永久有效.
            row["到期日"] = new RowValue(data.ExpireDate == "0" ? "永久有效" : data.ExpireDate, _brushkey);





            // Only executed orders get a trigger time and a result. OrderNo 0 is shown as success
            // with the DataRise brush, and any other value as failure with ErrorMsg and the
            // DataFall brush.
            if (data.CondiOrderStatus == ConditionStatus.Executed)
            {
                row["触发时间"] = new RowValue(data.TriggerTime, _brushkey);
                string OrderResult = data.OrderNo == 0 ? "委托成功" : "委托失败：" + data.ErrorMsg;
                row["执行结果"] = new RowValue(OrderResult, data.OrderNo == 0 ? BrushKeys.DataRise : BrushKeys.DataFall);
            }

            // If the order has stop orders that are not loaded yet, the row is returned without a
            // 损盈 cell.
            if (data.HasStopOrder && data.StopOrders == null)
            {
                return row;
            }

            StringBuilder sb = new StringBuilder();
            // Replaces a null StopOrders with an empty list on the order object itself, not only
            // on the row.
            data.StopOrders = data.StopOrders == null ? new List<StopOrderInfo>() : data.StopOrders;

            if (data.StopOrders.Any())
            {
                // Point offsets need the variety's price step. If the variety is unknown, the row
                // is returned without a 损盈 cell.
                Code_F code = new Code_F(data.Symbol);
                if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out VarietyInfo info))
                {
                    return row;
                }
                foreach (StopOrderInfo stopOrder in data.StopOrders)
                {
                    if (stopOrder.StopTriggerPriceType == TriggerPriceType.PointType)
                    {
                        // The jump count is |PriceDifference| divided by the price step. For
                        // example, a difference of -10 with a step of 2 gives "5".
                        string jumpPoint = (System.Math.Abs(stopOrder.PriceDifference) / info.PriceStep).ToString();
                        sb.Append(stopOrder.StopType.GetEnumDescription() + "跳点:" + jumpPoint + "  ");
                    }
                    else if (stopOrder.StopTriggerPriceType == TriggerPriceType.ConditionType)
                    {
                        // A fixed trigger price is shown as the stop type's name followed by 价:
                        // and the price.
                        string triggerPx = string.Format("{0}价:{1}", stopOrder.StopType.GetEnumDescription(), stopOrder.TriggerPx);
                        sb.Append(triggerPx + "  ");
                    }
                    else
                    {
                        // Any other trigger type is shown as a trailing spread of
                        // |PriceDifference|.
                        sb.Append(string.Format("追踪价差{0}  ", System.Math.Abs(stopOrder.PriceDifference)));
                    }
                }
            }

            // Each entry ends with two spaces. An order without stop orders gets an empty string.
            row["损盈"] = new RowValue(sb.ToString(), _brushkey);
            return row;
        }

        /// <summary>
        /// 设置操作按钮属性
        /// </summary>
        void SetOpreateBtn()
        {
            // The All call sets every button first, then the Delete and ReActive calls override
            // those two. Reversing the order would undo the overrides.
            if (this._currentStatus == ConditionStatus.Valid)
            {
                SetOpreateBtn(true, (int)CondOrderOpType.All, Visibility.Visible);
                SetOpreateBtn(false, (int)CondOrderOpType.Delete, Visibility.Collapsed);
                SetOpreateBtn(false, (int)CondOrderOpType.ReActive, Visibility.Collapsed);
            }
            else
            {
                // Triggered and invalid orders can only be deleted or reactivated, so every other
                // button is hidden.
                SetOpreateBtn(false, (int)CondOrderOpType.All, Visibility.Collapsed);
                SetOpreateBtn(true, (int)CondOrderOpType.Delete, Visibility.Visible);
                SetOpreateBtn(true, (int)CondOrderOpType.ReActive, Visibility.Visible);
            }
        }

        /// <summary>
        /// Applies the enable state and visibility to every button when orderOpType is All.
        /// Otherwise it applies them to the button whose integer Tag equals it, or to any button
        /// whose Tag does not parse as an int. For example, passing (int)Pause touches only the 暂停
        /// button.
        /// </summary>
        void SetOpreateBtn(bool isEnable, int orderOpType = (int)CondOrderOpType.All, Visibility visibility = Visibility.Visible)
        {

            foreach (var item in this.panelOperateBtns.Children)
            {
                Button btn = (item as Button);
                if ((item as Button) != null)
                {
                    if (orderOpType == (int)CondOrderOpType.All || !int.TryParse(btn.Tag.ToString(), out int tag) || tag == orderOpType)
                    {
                        btn.IsEnabled = isEnable;
                        btn.Visibility = visibility;
                    }
                }
            }
        }

        /// <summary>
        /// 创建右键菜单
        /// </summary>
        void CreateMenu()
        {
            //创建右键列表
            List<CondOrderOpType> menuItems = new List<CondOrderOpType>();
            // Adds every operation except All, in the order Enum.GetValues returns them.
            foreach (CondOrderOpType part in Enum.GetValues(typeof(CondOrderOpType)))
            {
                if (part == CondOrderOpType.All) continue;
                menuItems.Add(part);
            }

            this.dataGrid.ContextMenu = new ContextMenu();
            foreach (CondOrderOpType item in menuItems)
            {
                MenuItem menuItem = new MenuItem();
                // The header is the enum description. The Tag is the value as an int, which
                // Item_Click and SetMenu cast back to CondOrderOpType.
                menuItem.Header = item.GetEnumDescription();
                menuItem.Tag = (int)item;
                menuItem.Click += Item_Click;

                // A separator is inserted before each value whose remainder mod 5 is 1, for
                // example 1, 6 and 11, to group the items.
                if (((int)item) % 5 == 1)
                {
                    dataGrid.ContextMenu.Items.Add(new Separator());
                }

                dataGrid.ContextMenu.Items.Add(menuItem);
            }
            // Enabled states are computed each time the menu opens, so they match the selection at
            // that moment.
            this.dataGrid.ContextMenu.Opened += ContextMenu_Opened;
        }
        /// <summary>
        /// 查看菜单是否可见
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            SetMenuStatus();
        }

        /// <summary>
        /// 菜单可见设置
        /// </summary>
        void SetMenu()
        {
            // Sets item visibility for the current tab and shows or hides the separator placed
            // just before certain items. index tracks the position of each item in Items, so
            // Items[index - 1] is the entry right before the current item.
            var index = -1;
            foreach (var item in this.dataGrid.ContextMenu.Items)
            {
                index++;
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    CondOrderOpType menuTag = (CondOrderOpType)menuItem.Tag;
                    // On the Valid tab, 删除, 删除全部 and 重新激活 are hidden. The separators before 删除,
                    // 重新激活 and 暂停 are hidden, and those before the other visible items are shown.
                    if (this._currentStatus == ConditionStatus.Valid)
                    {
                        if (menuTag == CondOrderOpType.Delete || menuTag == CondOrderOpType.ReActive || menuTag == CondOrderOpType.Pause)
                        {
                            if ((dataGrid.ContextMenu.Items[index - 1] is Separator))
                            {
                                (dataGrid.ContextMenu.Items[index - 1] as Separator).Visibility = Visibility.Collapsed;
                            }
                        }
                        if ((menuTag == CondOrderOpType.Delete || menuTag == CondOrderOpType.DeleteAll || menuTag == CondOrderOpType.ReActive))
                        {
                            menuItem.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            if (menuTag != CondOrderOpType.Pause)
                            {
                                if ((dataGrid.ContextMenu.Items[index - 1] is Separator))
                                {
                                    (dataGrid.ContextMenu.Items[index - 1] as Separator).Visibility = Visibility.Visible;
                                }
                            }
                            menuItem.Visibility = Visibility.Visible;
                        }

                    }
                    else if (this._currentStatus == ConditionStatus.Triggered || this._currentStatus == ConditionStatus.Cancelled)
                    {
                        if (menuTag == CondOrderOpType.Delete)
                        {
                            if ((dataGrid.ContextMenu.Items[index - 1] is Separator))
                            {
                                (dataGrid.ContextMenu.Items[index - 1] as Separator).Visibility = Visibility.Visible;
                            }
                        }
                        if ((menuTag == CondOrderOpType.Refresh || menuTag == CondOrderOpType.Delete || menuTag == CondOrderOpType.DeleteAll || menuTag == CondOrderOpType.ReActive))
                        {
                            menuItem.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            if ((dataGrid.ContextMenu.Items[index - 1] is Separator))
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
        ///菜单时修改展示状态
        /// </summary>
        void SetMenuStatus()
        {
            // With no rows, only 刷新 remains enabled.
            if (dataTable.Rows.Count == 0)
            {
                InitMenuItem(false);
                EnableMenuItem(FindMenuItem(CondOrderOpType.Refresh), true);
                return;
            }
            else
            {
                // With no selection, only the bulk operations and 刷新 are enabled.
                if (this.dataGrid.SelectedIndex < 0)
                {
                    InitMenuItem(false);
                    EnableMenuItem(FindMenuItem(CondOrderOpType.PauseAll), true);
                    EnableMenuItem(FindMenuItem(CondOrderOpType.StartAll), true);
                    EnableMenuItem(FindMenuItem(CondOrderOpType.CancelAll), true);
                    EnableMenuItem(FindMenuItem(CondOrderOpType.DeleteAll), true);
                    EnableMenuItem(FindMenuItem(CondOrderOpType.Refresh), true);
                }
                else
                {
                    // With a selection, every item is enabled except 启动 for a running (Init)
                    // first-selected order and 暂停 for a paused one. Visibility is left to SetMenu.
                    InitMenuItem(true);
                    DataRow selectedRow = (this.dataGrid.SelectedItem as DataRowView).Row;
                    if (selectedRow["状态"].ToString() == ConditionStatus.Init.GetEnumDescription())
                    {
                        EnableMenuItem(FindMenuItem(CondOrderOpType.Start), false);
                    }
                    else if (selectedRow["状态"].ToString() == ConditionStatus.Paused.GetEnumDescription())
                    {
                        EnableMenuItem(FindMenuItem(CondOrderOpType.Pause), false);
                    }
                }
            }
        }
        /// <summary>
        /// 初始化菜单值
        /// </summary>
        void InitMenuItem(bool isEnable)
        {
            // Sets IsEnabled on every menu item and skips separators.
            foreach (var item in this.dataGrid.ContextMenu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    menuItem.IsEnabled = isEnable;
                }
            }
        }

        /// <summary>
        /// 在菜单中寻找指定的item
        /// </summary>
        MenuItem FindMenuItem(CondOrderOpType opType)
        {
            // Returns the first menu item whose Tag matches, or null if the operation is not in
            // the menu.
            foreach (var item in this.dataGrid.ContextMenu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    if ((CondOrderOpType)menuItem.Tag == opType)
                    {
                        return menuItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Ignores a null item, so FindMenuItem results can be passed without a check.
        /// </summary>
        void EnableMenuItem(MenuItem menuItem, bool isEnable)
        {
            if (menuItem == null)
            {
                return;
            }
            menuItem.IsEnabled = isEnable;
        }

        public void VisibleBtnBar(bool visible = true)
        {
            this.gridOperateBtns.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Static, so one lock is shared by every instance of this control. It guards changes to
        /// _condOrders in UpdateCondOrderByUI and UpdateConditionOrder.
        /// </summary>
        static readonly Object _updateLock = new Object();

        /// <summary>
        /// Merges a query result or a push into the cache, then rebuilds the table and the tab
        /// count.
        /// </summary>
        void UpdateCondOrderByUI(List<CondiOrderInfo> orders, BrokerAccount account = default)
        {
            lock (_updateLock)
            {
                // Without a group, or without an account, the given list becomes the cache by
                // reference, and later edits to _condOrders change that list. With a group and an
                // account, that account's old orders are swapped for the new ones. For example,
                // results for accounts A and B arriving one after the other leave both accounts'
                // orders in the cache.
                if (SelectedGroup == null || account == default)
                {
                    _condOrders = orders;
                }
                else
                {
                    _condOrders.RemoveAll(x => x.BrokerAccount == account);
                    _condOrders.AddRange(orders);
                }
                if (SelectedGroup != null)
                {
                    // Passes the symbols of all cached orders to the group control's variety list,
                    // before any filtering.
                    GroupControl?.UpdateVarietyList(_condOrders.Select(x => x.Symbol).ToList());
                }

                UpdateTable(_condOrders);
                // The count shown on the tab is the number of rows after filtering, not the size
                // of the cache.
                UpdateRadioBtn(_currentStatus);
            }
        }

        /// <summary>
        /// Clears and refills the table between BeginLoadData and EndLoadData, so the bulk load is
        /// handled as a single load.
        /// </summary>
        void UpdateTable(List<CondiOrderInfo> orderList)
        {
            this.dataTable.BeginLoadData();
            if (dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                dataTable.Rows.Clear();
            }


            List<CondiOrderInfo> displayOrderInfos = GetDisplayOrderInfos(orderList);


            foreach (CondiOrderInfo item in displayOrderInfos)
            {
                DataRow dr = BuildRow(item, null);
                dataTable.Rows.Add(dr);
            }

            this.dataTable.EndLoadData();
        }

        /// <summary>
        /// Sorts by trigger time (newest first) on the Triggered tab and by modify time on the
        /// others. It then filters by group or account and finally by variety. The group and
        /// account branches below build their lists from orderInfos.
        /// </summary>
        List<CondiOrderInfo> GetDisplayOrderInfos(List<CondiOrderInfo> orderInfos)
        {
            var orders = _currentStatus == ConditionStatus.Triggered
              ? orderInfos.OrderByDescending(x => x.TriggerTime).ToList() : orderInfos.OrderByDescending(x => x.ModifyTime).ToList();

            // In collection mode with a group, child orders of the same multi-account parent are
            // merged into one row.
            if (DataGroupType == MultiDataGroupType.Collection && (SelectedGroup != null))
            {
                orders = GetCollectionOrderInfos(orderInfos, SelectedGroup.GroupID);
            }
            else if (DataGroupType == MultiDataGroupType.Specified && SelectedAccount != default)
            {
                orders = orderInfos.FindAll(x => x.BrokerAccount == SelectedAccount);
            }

            if (SelectedGroup != null)
            {
                // A variety filter applies only when a group is selected and the group control has
                // a variety code. Orders are kept when the variety of their symbol equals that
                // code.
                if (!string.IsNullOrEmpty(GroupControl?.VarietyCode))
                {
                    orders = orders.FindAll(x => new Code_F(x.Symbol).GetVarietyCode() == GroupControl?.VarietyCode);
                }
            }
            return orders;
        }

        /// <summary>
        /// Merges orders that belong to the same parent in the group and copies every other order.
        /// For example, children on accounts A (2 lots) and B (3 lots) of parent P become one entry
        /// with Volume 5, ParentOrderID P, an empty ConditionID and a blank account. A parent with
        /// a single child keeps its ConditionID.
        /// </summary>
        List<CondiOrderInfo> GetCollectionOrderInfos(List<CondiOrderInfo> orderInfos, string groupID)
        {
            List<CondiOrderInfo> orders = new List<CondiOrderInfo>();
            //多账户条件单合并为一单
            foreach (CondiOrderInfo item in orderInfos)
            {
                CondiParentOrder parentOrder = MultiCondiOrderManager.GetParentOrder(item.ConditionID, groupID);
                if (parentOrder != null)
                {
                    // Writes the parent ID onto the cached order itself. Operate later finds a
                    // merged row's children by matching this ParentOrderID.
                    item.ParentOrderID = parentOrder.ParentOrderID;
                    CondiOrderInfo exsit = orders.Find(x => x.ParentOrderID == item.ParentOrderID);
                    if (exsit != null)
                    {
                        // A second or later child adds its volume to the merged copy. The blanked
                        // ConditionID and account mark that copy as a merged row.
                        exsit.Volume += item.Volume;
                        exsit.ConditionID = string.Empty;
                        exsit.BrokerAccount = new BrokerAccount();
                        continue;
                    }
                }
                // Deep copies keep the merging from changing the cached orders.
                CondiOrderInfo copy = item.DeepCopy();
                orders.Add(copy);
            }
            return orders;
        }
        /// <summary>
        /// 操作按钮事件
        /// </summary>
        void OpButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }
            // The button Tag is a boxed int, which unboxes to CondOrderOpType.
            CondOrderOpType opType = (CondOrderOpType)btn.Tag;
            Operate(opType);
        }
        /// <summary>
        /// 菜单项点击事件
        /// </summary>
        void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }
            CondOrderOpType opType = (CondOrderOpType)menuItem.Tag;
            Operate(opType);
        }

        /// <summary>
        /// Sends every operation from buttons and menu items to the right action. Bulk operations
        /// act on a snapshot of the whole cache, which can include orders hidden by the group,
        /// account or variety filters. The other operations act on the selected rows. The async
        /// actions are started but not awaited, so each CbasCenter report is sent right after the
        /// action starts.
        /// </summary>
        void Operate(CondOrderOpType opType)
        {
            List<CondiOrderInfo> orders = new List<CondiOrderInfo>();
            // This list is a shallow copy, so the bulk actions keep their own set of orders even
            // if pushes change _condOrders while they run.
            orders.AddRange(_condOrders);
            switch (opType)
            {
                case CondOrderOpType.Refresh:
                    Refresh();
                    CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "刷新" });
                    break;
                case CondOrderOpType.PauseAll:
                    Pause(orders);
                    CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "暂停全部" });
                    break;
                case CondOrderOpType.StartAll:
                    Start(orders);
                    CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "启动全部" });
                    break;
                // Uses flag 0, so the confirmation asks to cancel all orders when there are
                // several.
                case CondOrderOpType.CancelAll:
                    Cancel(orders);
                    CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "取消全部" });
                    break;
                case CondOrderOpType.DeleteAll:
                    Delete(orders);
                    CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "删除全部" });
                    break;
                case CondOrderOpType.ReActive:
                case CondOrderOpType.Delete:
                case CondOrderOpType.Pause:
                case CondOrderOpType.Start:
                case CondOrderOpType.Modify:
                case CondOrderOpType.Cancel:

                case CondOrderOpType.PauseContract:
                case CondOrderOpType.StartContract:
                case CondOrderOpType.CancelContract:
                default:
                    if (this.dataGrid.SelectedIndex < 0)
                    {
                        MessageShow.ShowTip("请选择指定的云条件单", GetParentWindow());
                        return;
                    }

                    // Maps each selected row back to orders. A 编号 equal to a ConditionID gives
                    // that single order. Otherwise 编号 is taken as a parent ID and gives all its
                    // children, and parentOrderID records that ID, the last one winning when
                    // several merged rows are selected.
                    var selectedOrders = new List<CondiOrderInfo>();
                    string parentOrderID = string.Empty;
                    foreach (var item in this.dataGrid.SelectedItems)
                    {
                        DataRow row = (item as DataRowView).Row;
                        string id = row["编号"].ToString();
                        if (!string.IsNullOrEmpty(id))
                        {
                            CondiOrderInfo order = _condOrders.Find(x => x.ConditionID == id);
                            if (order != null)
                            {
                                selectedOrders.Add(order);
                            }
                            else
                            {
                                var orderList = _condOrders.FindAll(x => x.ParentOrderID == id);
                                if (orderList.Count > 0)
                                {
                                    parentOrderID = id;
                                    selectedOrders.AddRange(orderList);
                                }
                            }
                        }
                    }
                    // The rows may be stale if a push removed the order after the table was built.
                    if (selectedOrders.Count == 0)
                    {
                        MessageShow.ShowTip("该条件单已不存在", GetParentWindow());
                        return;
                    }

                    // Contract-wide operations act on every cached order with the same symbol as
                    // the first selected order.
                    List<CondiOrderInfo> curOrders = orders.FindAll(x => x.Symbol == selectedOrders.First().Symbol);
                    switch (opType)
                    {
                        case CondOrderOpType.Pause:
                            Pause(selectedOrders);
                            CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "暂停" });
                            break;
                        case CondOrderOpType.Start:
                            Start(selectedOrders);
                            CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "启动" });
                            break;
                        case CondOrderOpType.Modify:
                            Modify(selectedOrders, parentOrderID);
                            break;
                        case CondOrderOpType.Cancel:
                            // Flag 0 makes the confirmation read 此 for one order or 所有 for
                            // several.
                            Cancel(selectedOrders, 0, true);
                            CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "取消" });
                            break;
                        case CondOrderOpType.Delete:
                            Delete(selectedOrders);
                            CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "删除" });
                            break;
                        case CondOrderOpType.PauseContract:
                            Pause(curOrders);
                            CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "暂停该合约" });
                            break;
                        case CondOrderOpType.StartContract:
                            Start(curOrders);
                            CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "启动该合约" });
                            break;
                        case CondOrderOpType.CancelContract:
                            // Any non-zero flag makes the confirmation name the contract.
                            Cancel(curOrders, 2, true);
                            CbasCenter.SendCbas(FModule.M_FEEDBACK, FKeyInput.CondOrder, FMouseInput.None, new string[] { "条件单", "取消该合约" });
                            break;
                        case CondOrderOpType.ReActive:
                            ReActive(selectedOrders);
                            break;
                    }
                    break;
            }
        }

        void Refresh()
        {
            Request("Refresh");
        }

        /// <summary>
        /// Clears the rows and shows a zero count on the tab at once. It then empties the cache and
        /// queries every account, and each result is merged in as it arrives.
        /// </summary>
        public override void Request(string source)
        {
            if (dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                dataTable.Rows.Clear();
            }
            UpdateRadioBtn(this._currentStatus);

            _condOrders = new List<CondiOrderInfo>();
            foreach (BrokerAccount account in GetAccounts())
            {
                QryCondiOrder(_currentStatus, account).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// 查询条件单
        /// </summary>
        public async Task QryCondiOrder(ConditionStatus status, BrokerAccount account)
        {
            // Flag 0 for running, paused or not-yet-triggered queries and 30 for the others,
            // passed unchanged to CondiOrderOp.Get.
            int flag = 30;
            if (status == ConditionStatus.Init || status == ConditionStatus.Paused || status == ConditionStatus.Valid)
            {
                flag = 0;
            }
            // Accounts that have not finished initialising are skipped with a warning.
            // CondiRequest_Inited queries them once they are ready.
            if (!CondiRequest.InitedAccounts.Contains(account))
            {
                LogHelper.Trade.LogWarn($"QryCondiOrder InitedAccounts is false {account}");
                return;
            }
            ResultInfo<List<CondiOrderInfo>> result = await CondiOrderOp.Get(account, status, flag);
            if (result.IsError)
            {
                LogHelper.Trade.LogError($"QryCondOrder:{ result.ErrorMsg}");
            }
            else
            {
                // A null payload is treated as no orders, so the cache is still updated for that
                // account.
                result.Data ??= new List<CondiOrderInfo>();
                // A result is applied only if its status is still the current tab, so a reply that
                // arrives after a tab switch is dropped. InvokeAsync queues the merge on the UI
                // thread.
                if (status == _currentStatus)
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        UpdateCondOrderByUI(result.Data, account);
                    });
                }

                // Every successful Valid query also publishes the account's valid orders,
                // whichever tab is showing.
                if (status == ConditionStatus.Valid)
                {
                    ConditionInteractHelper.ConditionOrderChanged(CondiOrderOp.GetValidOrder(account));
                }
            }
        }

        /// <summary>
        /// 更新状态按钮显示的条目数目
        /// </summary>
        void UpdateRadioBtn(ConditionStatus status)
        {
            // Only the button for the given status is updated, so the other tabs keep their last
            // count. For example, 3 rows on the Triggered tab give "已触发(3)".
            int rows = dataTable.Rows.Count;
            if (status == ConditionStatus.Valid)
            {
                rdoValid.Content = $"未触发({rows})";
            }
            else if (status == ConditionStatus.Triggered)
            {
                rdoTrigger.Content = $"已触发({rows})";
            }
            else if (status == ConditionStatus.Cancelled)
            {
                rdoCancel.Content = $"已失效({rows})";
            }
        }

        /// <summary>
        /// Opens the edit window for the first selected order. For a merged row it uses the child
        /// that belongs to the group's main account instead.
        /// </summary>
        void Modify(List<CondiOrderInfo> condOrders, string parentOrderID)
        {
            if (condOrders == null || condOrders.Count == 0)
            {
                return;
            }
            CondiOrderInfo orderInfo = condOrders.First();
            if (!string.IsNullOrEmpty(parentOrderID))
            {
                // If the group has no main account, the first selected order is used. If the main
                // account has no child in this row, the user is sent to the per-account view.
                TradeAccount mainAccount = TradeCenter.TradeAccountManager.GetAccounts(SelectedGroup.GroupID, null, true).FirstOrDefault();
                if (mainAccount != null)
                {
                    orderInfo = condOrders.Find(x => x.BrokerAccount == mainAccount.BrokerAccount);
                }
                if (orderInfo == null)
                {
                    MessageShow.ShowTip("该交易组账户已变更，请切换到\"账户明细\"再进行修改", GetParentWindow());
                    return;
                }
            }
            // The window edits a deep copy, so the cached order changes only when an update
            // arrives. A merged copy carries the parent ID and a blank account.
            CondiOrderInfo copy = orderInfo.DeepCopy();
            if (!string.IsNullOrEmpty(parentOrderID))
            {
                copy.ParentOrderID = parentOrderID;
                copy.BrokerAccount = new BrokerAccount();
            }
            // Only one order window is allowed. If one is already open, it is closed and no new
            // window opens.
            SetCondOrderWindow win = AppManager.GetInstance().GetOpenedWin<SetCondOrderWindow>();
            if (win == null)
            {
                win = new SetCondOrderWindow(AppManager.GetInstance().ParentWindow, copy, SetCondOrderType.Modify, IsDiyWidget);
                win.Show();
            }
            else
            {
                win.Close();
            }
        }
        /// <summary>
        /// Starts the orders one at a time and stops at the first error that
        /// CondiRequest.CanSkipError does not accept. When the list spans more than one distinct
        /// account, each order's parent order is looked up and passed with it. For orders from a
        /// single account, null is passed.
        /// </summary>
        async Task Start(List<CondiOrderInfo> condOrders)
        {
            if (condOrders == null || condOrders.Count == 0)
            {
                return;
            }
            foreach (var order in condOrders)
            {
                int accountCnt = condOrders.Select(x => x.BrokerAccount).Distinct().Count();

                //多账户条件单
                CondiParentOrder parentOrder = accountCnt > 1
                    ? MultiCondiOrderManager.GetParentOrderByID(order.ParentOrderID)
                    : null;
                ResultInfo result = await CondiOrderOp.Start(order.BrokerAccount, order.ConditionID, parentOrder);
                if (result.IsError && !CondiRequest.CanSkipError(result.ErrorNo))
                {
                    MessageShow.ShowTip(result.ErrorMsg, GetParentWindow());
                    return;
                }
            }
        }

        /// <summary>
        /// Pauses the orders one at a time and follows the same parent-order and error rules as
        /// Start.
        /// </summary>
        async Task Pause(List<CondiOrderInfo> condOrders)
        {
            if (condOrders == null || condOrders.Count == 0)
            {
                return;
            }
            foreach (var order in condOrders)
            {
                int accountCnt = condOrders.Select(x => x.BrokerAccount).Distinct().Count();

                //多账户条件单
                CondiParentOrder parentOrder = accountCnt > 1
                    ? MultiCondiOrderManager.GetParentOrderByID(order.ParentOrderID) : null;
                ResultInfo result = await CondiOrderOp.Pause(order.BrokerAccount, order.ConditionID, parentOrder);
                if (result.IsError && !CondiRequest.CanSkipError(result.ErrorNo))
                {
                    MessageShow.ShowTip(result.ErrorMsg, GetParentWindow());
                    return;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before sending anything. Errors are always logged. The loop stops
        /// at the first error CanSkipError does not accept, and a tip is shown only when showTip is
        /// true.
        /// </summary>
        async Task Cancel(List<CondiOrderInfo> condOrders, int flag = 0, bool showTip = true)
        {
            if (condOrders == null || condOrders.Count == 0)
            {
                return;
            }

            // For example, flag 2 with symbol X gives "取消X合约的云条件单？". Flag 0 gives "取消此云条件单？" for
            // one order and "取消所有云条件单？" for more.
            string tip = "取消{0}云条件单？";
            if (flag != 0)
            {
                tip = string.Format(tip, condOrders.First().Symbol + "合约的");
            }
            else if (condOrders.Count == 1)
            {
                tip = string.Format(tip, "此");
            }
            else
            {
                tip = string.Format(tip, "所有");
            }

            if (!MessageShow.ShowWarn(tip, GetParentWindow()))
            {
                return;
            }

            foreach (var order in condOrders)
            {
                int accountCnt = condOrders.Select(x => x.BrokerAccount).Distinct().Count();

                //多账户条件单
                CondiParentOrder parentOrder = accountCnt > 1
                   ? MultiCondiOrderManager.GetParentOrderByID(order.ParentOrderID)
                   : null;
                ResultInfo result = await CondiOrderOp.Cancel(order.BrokerAccount, order.ConditionID, parentOrder);
                if (result.IsError)
                {
                    LogHelper.Trade.LogError(string.Format("CondOrder Cancel Error:{0} {1}", result.ErrorNo, result.ErrorMsg));
                    if (!CondiRequest.CanSkipError(result.ErrorNo))
                    {
                        if (showTip)
                        {
                            MessageShow.ShowTip(result.ErrorMsg, GetParentWindow());
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the orders without asking for confirmation. It follows the same sequential
        /// order, parent-order rule and first-error stop as Start.
        /// </summary>
        async Task Delete(List<CondiOrderInfo> condOrders)
        {
            if (condOrders == null || condOrders.Count == 0)
            {
                return;
            }

            foreach (var order in condOrders)
            {
                int accountCnt = condOrders.Select(x => x.BrokerAccount).Distinct().Count();

                //多账户条件单
                CondiParentOrder parentOrder = accountCnt > 1
                    ? MultiCondiOrderManager.GetParentOrderByID(order.ParentOrderID)
                    : null;
                ResultInfo result = await CondiOrderOp.Remove(order.BrokerAccount, order.ConditionID, parentOrder);

                if (result.IsError && !CondiRequest.CanSkipError(result.ErrorNo))
                {
                    MessageShow.ShowTip(result.ErrorMsg, GetParentWindow());
                    return;
                }
            }
        }
        /// <summary>
        /// 重新激活
        /// </summary>
        void ReActive(List<CondiOrderInfo> condOrders)
        {
            if (condOrders == null || condOrders.Count == 0)
            {
                return;
            }

            if (condOrders.Count > 1)
            {
                MessageShow.ShowTip("多选时不能激活条件单", GetParentWindow());
                return;
            }

            // As in Modify, an already open order window is closed instead of a second one being
            // opened.
            SetCondOrderWindow win = AppManager.GetInstance().GetOpenedWin<SetCondOrderWindow>();
            if (win == null)
            {
                CondiOrderInfo order = condOrders.First();
                win = new SetCondOrderWindow(AppManager.GetInstance().ParentWindow, order, SetCondOrderType.ReActive, IsDiyWidget);
                win.Show();
            }
            else
            {
                win.Close();
            }
        }
        /// <summary>
        /// 获取父级窗口
        /// </summary>
        private Window GetParentWindow()
        {
            // A DIY widget uses the window that hosts it, and any other instance uses the
            // application's main parent window.
            return IsDiyWidget ? Window.GetWindow(this) : AppManager.GetInstance().ParentWindow;
        }

        /// <summary>
        /// Applies one pushed order to the cache according to its status and the current tab. It
        /// returns the net change in list size, counting +1 for an add or replace and -1 for a
        /// removal. For example, an executed order seen on the Valid tab returns -1 if it was
        /// cached. Statuses not listed here change nothing.
        /// </summary>
        int UpdateConditionOrder(CondiOrderInfo orderInfo)
        {
            if (orderInfo == null)
            {
                return 0;
            }

            int count = 0;

            lock (_updateLock)
            {
                // A running or paused order belongs only on the Valid tab.
                if (orderInfo.CondiOrderStatus == ConditionStatus.Init || orderInfo.CondiOrderStatus == ConditionStatus.Paused)
                {
                    if (_currentStatus == ConditionStatus.Valid)
                    {
                        AddOrUpdateOrder(orderInfo);
                        count++;
                    }
                }
                else if (orderInfo.CondiOrderStatus == ConditionStatus.Executed || orderInfo.CondiOrderStatus == ConditionStatus.LocalModified)
                {
                    if (_currentStatus == ConditionStatus.Valid)
                    {
                        count -= RemoveOrder(orderInfo);
                    }
                    if (_currentStatus == ConditionStatus.Triggered)
                    {
                        AddOrUpdateOrder(orderInfo);
                        count++;
                    }
                }
                else if (orderInfo.CondiOrderStatus == ConditionStatus.Canceled || orderInfo.CondiOrderStatus == ConditionStatus.Canceling || orderInfo.CondiOrderStatus == ConditionStatus.LocalCanceling)
                {
                    if (_currentStatus == ConditionStatus.Valid)
                    {
                        count -= RemoveOrder(orderInfo);
                    }
                    if (_currentStatus == ConditionStatus.Triggered)
                    {
                        count -= RemoveOrder(orderInfo);
                    }
                    if (_currentStatus == ConditionStatus.Cancelled)
                    {
                        AddOrUpdateOrder(orderInfo);
                        count++;
                    }
                }
                else if (orderInfo.CondiOrderStatus == ConditionStatus.Deleted)
                {
                    count -= RemoveOrder(orderInfo);
                }
            }
            return count;
        }

        /// <summary>
        /// Matches by ConditionID. A new order goes to the front and an existing one is replaced in
        /// place.
        /// </summary>
        void AddOrUpdateOrder(CondiOrderInfo orderInfo)
        {
            var index = _condOrders.FindIndex(x => x.ConditionID == orderInfo.ConditionID);
            if (index < 0)
            {
                _condOrders.Insert(0, orderInfo);
            }
            else
            {
                _condOrders[index] = orderInfo;
            }
        }

        /// <summary>
        /// Removes only the first order with the same ConditionID and reports 1, or 0 when none
        /// matches.
        /// </summary>
        int RemoveOrder(CondiOrderInfo orderInfo)
        {
            var index = _condOrders.FindIndex(x => x.ConditionID == orderInfo.ConditionID);
            if (index >= 0)
            {
                _condOrders.RemoveAt(index);
                return 1;
            }
            return 0;
        }

        //废除
        void AddOrUpdateRow(CondiOrderInfo orderInfo)
        {
            var index = _condOrders.FindIndex(x => x.ConditionID == orderInfo.ConditionID);
            if (index < 0)
            {
                var dr = BuildRow(orderInfo);
                dataTable.Rows.InsertAt(dr, 0);
                _condOrders.Insert(0, orderInfo);
            }
            else
            {
                int rowIndex = FindRow(orderInfo, out DataRow row);
                if (rowIndex >= 0)
                {
                    if (_condOrders[index].ModifyTime == orderInfo.ModifyTime)
                    {
                        BuildRow(orderInfo, row);
                        DataGrid_SelectionChanged(null, null);
                    }
                    else
                    {
                        dataTable.Rows.RemoveAt(rowIndex);
                        dataTable.Rows.InsertAt(BuildRow(orderInfo), 0);
                    }
                }
                _condOrders[index] = orderInfo;
            }
        }

        /// <summary>
        /// Returns the index of the first row whose 编号 equals the order's ConditionID, with that
        /// row in dataRow. When nothing matches, dataRow stays null and the index returned is
        /// Rows.Count - 1, for example 2 for a three-row table.
        /// </summary>
        int FindRow(CondiOrderInfo orderInfo, out DataRow dataRow)
        {
            var index = -1;
            dataRow = null;
            foreach (DataRow dr in dataTable.Rows)
            {
                index++;
                if (dr["编号"].ToString() == orderInfo.ConditionID)
                {
                    dataRow = dr;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Removes the order from the cache and its row from the table, and returns 1, or 0 when
        /// the order is not cached.
        /// </summary>
        int RemoveRow(CondiOrderInfo orderInfo)
        {
            var index = _condOrders.FindIndex(x => x.ConditionID == orderInfo.ConditionID);
            if (index >= 0)
            {
                var tableIndex = FindRow(orderInfo, out DataRow dataRow);
                if (tableIndex >= 0)
                {
                    dataTable.Rows.RemoveAt(tableIndex);
                }
                _condOrders.RemoveAt(index);
                return 1;
            }
            return 0;
        }
    }
}
