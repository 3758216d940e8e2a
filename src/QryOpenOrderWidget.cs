/*
 * Shows the current account's open resting orders in a grid and lets the user cancel them or chase
 * them with follow-up orders, from buttons, a right-click menu or a double-click. The constructor
 * builds the layout and subscribes to order-data, product-class, stop-condition and parent-query
 * events. Each of those events ends in UpdateDataTable, which rebuilds every row on the dispatcher
 * and replaces _currentOrders. The selection handlers map a grid row back to an OrderInfo in
 * _currentOrders through the hidden "编号" column, then hand it to QryOpenOrderOperate.
 * ManualDispose removes the external subscriptions the constructor added and must be called for
 * the widget to stop receiving them.
 */
using Ths.Sdk;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Flight.FutureTrader;
using Flight.FutureTrader.Controls;
using Flight.TradeCenter;
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCenter.DataCenter;
using Hevo.UI.Controls;
using Hevo.UI;

namespace Flight.FutureTrader
{
    class QryOpenOrderWidget : Widget, IManualDispose
    {
        /// <summary>
        /// The grid's columns are generated by QueryStyle from columnConfigs, and its rows are
        /// bound to dataTable's default view.
        /// </summary>
        private DataGrid dataGrid = new DataGrid { Name = "QryOpenOrderWidget" };
        private DataTable dataTable = new DataTable();
        private DockPanel dockPanel = new DockPanel { LastChildFill = true, VerticalAlignment = VerticalAlignment.Stretch };
        private DockPanel operateBtnPanel;
        private HevoClientOrderSender _hevoClient;
        private string sortedColumnID;
        private bool sortDirectionAscending = true;
        private object _objLock = new object();
        /// <summary>
        /// The orders currently shown, kept in the same filtered and sorted order as the rows;
        /// clicks, selection lookups and cancel-all read from this list.
        /// </summary>
        private List<OrderInfo> _currentOrders = new List<OrderInfo>();

        private readonly string widgetConfigKey;
        private QryOpenOrderOperate _orderOperate = new QryOpenOrderOperate();
        /// <summary>
        /// Set on the first time the widget becomes visible; after that, every later show issues a
        /// fresh request instead of reading from the cache.
        /// </summary>
        private bool _isLoaded;

        public QryOpenOrderWidget(string configKey)
        {
            widgetConfigKey = configKey;
            dockPanel.SetBackgroundKey(BrushKeys.F1);

            // Runs before the grid is generated so that saved column settings and the saved sort
            // column and direction are applied to columnConfigs first.
            QueryConfigsManager.Instance.UpdateDataGridColumnConfigs(QueryConfigsManager.QueryWidgetName.OpenOrderWidget, widgetConfigKey, columnConfigs, ref sortedColumnID, ref sortDirectionAscending);

            var titleBar = new DockPanel { LastChildFill = false, Height = 22, HorizontalAlignment = HorizontalAlignment.Stretch };
            var label = new Label { Content = "挂单委托", Margin = new Thickness(5, 0, 0, 3), VerticalContentAlignment = VerticalAlignment.Center };
            label.SetFontSizeKey(FontKeys.Small);
            titleBar.AddChildFLight(label, Dock.Left);
            dockPanel.AddChildFLight(titleBar, Dock.Top);
            // The button bar is docked at the bottom before the grid is added, so the grid, as the
            // last child of a LastChildFill panel, takes the remaining space.
            operateBtnPanel = new DockPanel { LastChildFill = false, Height = 38 };
            DockPanel.SetDock(operateBtnPanel, Dock.Bottom);
            LoadOperateButton();
            dockPanel.Children.Add(operateBtnPanel);

            dockPanel.Children.Add(dataGrid);
            DockPanel.SetDock(dataGrid, Dock.Top);

            InitDataGrid();
            this.Content = dockPanel;

            _hevoClient = new HevoClientOrderSender();

            IsVisibleChanged += QryOpenOrderWidget_IsVisibleChanged;
            NotifyCommands.Instance.ProductClassChanged += Instance_ProductClassChanged;
            DataCenterManger.OrderCenter.OrderDataChanged += OrderDataCenter_OrderDataChanged;
            ProductClass productClass = TradeHelper.GetDefaultProductClass(null);
            if (productClass != ProductClass.ProDllarFixed)
            {
                Instance_ProductClassChanged(productClass);
            }

            // The parent's query notification is routed straight to the order sender so it can
            // republish all resting orders.
            NotifyCommands.Instance.QryOpenInfoToParent += _hevoClient.AllRestingOrderChanged;

            StopLossOpenOperate.OrderRelativeConditionsChanged += OnOrderRelativeConditionsChanged;
        }

        private void QryOpenOrderWidget_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // In embedded mode, showing the widget loads nothing.
            if (AppManager.GetInstance().IsEmbeding)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                // On the first show, if the order center already holds data for the main account,
                // rows are built from that cache; otherwise, and on every later show, the orders
                // are requested again.
                if (!_isLoaded && TradeCallerManager.Main != null && DataCenterManger.OrderCenter.InitedAccounts.ContainsKey(TradeCallerManager.Main.BrokerAccount))
                {
                    UpdateOrders();
                    _hevoClient.AllRestingOrderChanged();
                }
                else
                {
                    DataCenterManger.OrderCenter.Request(TradeCallerManager.Main?.BrokerAccount, "QryOpenOrderWidget OnVisible");
                }
                _isLoaded = true;
            }
        }

        /// <summary>
        /// Order changes for accounts other than the main one are ignored.
        /// </summary>
        private void OrderDataCenter_OrderDataChanged(BrokerAccount account, OrderInfo orderInfo)
        {
            if (TradeCallerManager.Main == null)
                return;
            if (account != TradeCallerManager.Main.BrokerAccount)
            {
                return;
            }

            UpdateOrders();

            // A null orderInfo is treated as a whole-list change, so the sender republishes all
            // resting orders; otherwise it publishes only the one changed order.
            if (orderInfo == null)
            {
                _hevoClient.AllRestingOrderChanged();
            }
            else
            {
                _hevoClient.SingleRestingOrderChanged(orderInfo);
            }
        }

        /// <summary>
        /// A product-class switch rebuilds both the button bar and the context menu, then reloads
        /// the rows, because UpdateDataTable filters orders by the current product class.
        /// </summary>
        private void Instance_ProductClassChanged(ProductClass obj)
        {
            LoadOperateButton(obj);
            LoadRightButton(obj);
            UpdateOrders();
        }

        /// <summary>
        /// The defaults match ProDllarFixed. Buttons are docked right, so the first one added
        /// ("撤单") ends up rightmost. "排队跟" appears for ProDllarFixed and HeavyMetal, "连续追" only for
        /// ProDllarFixed when IsMoNi is false, and "市价跟" only for CdPrcious.
        /// </summary>
        private void LoadOperateButton(ProductClass productClass = ProductClass.ProDllarFixed)
        {
            if (operateBtnPanel.Children.Count > 0)
            {
                operateBtnPanel.Children.Clear();
            }
            AddOperateButton(operateBtnPanel, "撤单", OpenOrderBtnType.CancelOrder);
            AddOperateButton(operateBtnPanel, "对价跟", OpenOrderBtnType.CptFollow);
            if (productClass == ProductClass.ProDllarFixed || productClass == ProductClass.HeavyMetal)
            {
                AddOperateButton(operateBtnPanel, "排队跟", OpenOrderBtnType.LineFollow);
                if (productClass == ProductClass.ProDllarFixed)
                {
                    if (!CompanyCollection.IsMoNi(TradeCallerManager.Main?.BrokerAccount))
                    {
                        AddOperateButton(operateBtnPanel, "连续追", OpenOrderBtnType.KeepFollow);
                    }
                }
            }
            if (productClass == ProductClass.CdPrcious)
            {
                AddOperateButton(operateBtnPanel, "市价跟", OpenOrderBtnType.MarketFollow);
            }
        }

        private void AddOperateButton(DockPanel bar, string content, OpenOrderBtnType btnType)
        {
            var btn = new OperateButton();
            // The button is not focusable, so clicking it does not take focus from the grid, whose
            // LostFocus handler would otherwise clear the selection that Button_Click needs.
            btn.Focusable = false;
            btn.Content = content;
            // The button type is stored as a boxed int, which Button_Click unboxes with
            // (int)button.Tag.
            btn.Tag = (int)btnType;
            btn.Margin = new Thickness(4, 0, 4, 0);
            btn.VerticalAlignment = VerticalAlignment.Center;
            bar.AddChildFLight(btn, Dock.Right);
            btn.Click += Button_Click;
        }

        /// <summary>
        /// Each Name is also the DataTable column name, so BuildRow's indexers must use these exact
        /// strings. Column 0 holds the order ID; it is collapsed but still read by
        /// GetSelectedOrder.
        /// </summary>
        static readonly ColumnConfig[] columnConfigs = new ColumnConfig[] {
            new ColumnConfig{ ID = 0, Name = "编号", Width = 60, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed},
            new ColumnConfig{ ID = 1, Name = "时间", Width = 60,  ColumnType = ColumnType.String,Horizontal = HorizontalAlignment.Left},
            new ColumnConfig{ ID = 2, Name = "合约", Width = 100, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left, ColumnStyle = ColumnStyleType.TextLink},
            new ColumnConfig{ ID = 3, Name = "状态", Width = 50,  ColumnType = ColumnType.String},
            new ColumnConfig{ ID = 4, Name = "买卖", Width = 40,  ColumnType = ColumnType.String},
            new ColumnConfig{ ID = 5, Name = "开平", Width = 45,  ColumnType = ColumnType.String},
            new ColumnConfig{ ID = 6, Name = "委托价",Width = 65, ColumnType = ColumnType.Preceise},
            new ColumnConfig{ ID = 7, Name = "委托量",Width = 50, ColumnType = ColumnType.Number},
            new ColumnConfig{ ID = 8, Name = "可撤", Width = 40,  ColumnType = ColumnType.Number},
            new ColumnConfig{ ID = 9, Name = "已成交",Width = 50, ColumnType = ColumnType.Number},
            new ColumnConfig{ ID = 10, Name = "投保", Width = 45, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left},
            new ColumnConfig{ ID = 11, Name = "损盈", Width = 180, ColumnType = ColumnType.String}
        };

        public void InitDataGrid()
        {
            QueryStyle.GenerateDataGrid(widgetConfigKey, columnConfigs, ref dataGrid);
            // Leaving the grid clears its selection, so the selection-based actions stop working
            // until a row is picked again.
            dataGrid.LostFocus += (sender, e) =>
            {
                if (dataGrid.Items.Count > 0 && dataGrid.SelectedIndex >= 0)
                {
                    dataGrid.SelectedIndex = -1;
                }
            };

            dataGrid.MouseDoubleClick += DataGrid_MouseDoubleClick;
            dataGrid.PreviewMouseDown += DataGrid_PreviewMouseDown;

            foreach (var column in columnConfigs)
            {
                // Every column holds a RowValue, which pairs the text with a brush key.
                dataTable.Columns.Add(new DataColumn(column.Name, typeof(RowValue)));
            }

            dataGrid.ItemsSource = dataTable.DefaultView;

            dataGrid.AutoGeneratedColumns += DataGrid_AutoGeneratedColumns;


            LoadRightButton();
        }

        private void DataGrid_AutoGeneratedColumns(object sender, EventArgs e)
        {
            // Registers the generated columns under this widget's config key once the grid has
            // created them.
            QueryConfigsManager.Instance.AddDataGridInDictionary(widgetConfigKey, this.dataGrid.Columns);
        }

        /// <summary>
        /// Any cell whose text equals the symbol of a listed order switches the application's
        /// current code to that symbol, so clicking the contract column works as a link. Clicks
        /// that hit no TextBlock, or blank text, do nothing.
        /// </summary>
        private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(dataGrid);
            var ele = dataGrid.InputHitTest(p);
            if (ele != null && ele is DependencyObject)
            {
                TextBlock tb = ele as TextBlock;
                if (tb == null)
                    return;
                var code = tb.Text;
                if (!string.IsNullOrWhiteSpace(code))
                {
                    var contained = _currentOrders.Select(x => x.Symbol).Contains(code);
                    if (contained)
                    {
                        MainCodeArgs args = new MainCodeArgs()
                        {
                            newCode = new Code_F(code),
                            ForceSkip = true,
                        };
                        UserManger.Current.SetApplicationCode(args);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is selected, when the ID cell is empty, or when no order in
        /// _currentOrders has that ID, for example after a rebuild has removed it.
        /// </summary>
        private OrderInfo GetSelectedOrder()
        {
            DataRowView model = dataGrid.SelectedItem as DataRowView;
            if (model == null)
                return null;

            string orderID = model["编号"].ToString();
            if (string.IsNullOrEmpty(orderID))
                return null;

            return _currentOrders.Find(x => x.OrderID == orderID);
        }


        /// <summary>
        /// Rebuilt from scratch on each call, with the same product-class rules as the button bar.
        /// The follow entries for super price and market price, cancel-all and refresh are always
        /// present.
        /// </summary>
        private void LoadRightButton(ProductClass productClass = ProductClass.ProDllarFixed)
        {
            dataGrid.ContextMenu = new ContextMenu();

            AddRightButton("撤单", OpenOrderRightType.CancelOrder);
            AddRightButton("改价", OpenOrderRightType.ModifyPrice);
            AddRightButton("对价跟进", OpenOrderRightType.CptFollow);
            if (productClass == ProductClass.ProDllarFixed || productClass == ProductClass.HeavyMetal)
            {
                AddRightButton("排队跟进", OpenOrderRightType.LineFollow);
                if (productClass == ProductClass.ProDllarFixed)
                {
                    if (!CompanyCollection.IsMoNi(TradeCallerManager.Main?.BrokerAccount))
                    {
                        AddRightButton("连续跟进", OpenOrderRightType.KeepFollow);
                    }
                }
            }
            AddRightButton("超价跟进", OpenOrderRightType.SuperFollow);
            AddRightButton("市价跟进", OpenOrderRightType.MarketFollow);
            AddRightButton("撤销所有挂单", OpenOrderRightType.CancelAllOrder);
            AddRightButton("刷新", OpenOrderRightType.Refresh);
        }

        private void AddRightButton(string text, OpenOrderRightType rightType)
        {
            var it = new MenuItem();
            it.Header = text;
            it.Tag = rightType;
            it.Click += Item_Click;
            dataGrid.ContextMenu.Items.Add(it);
        }

        /// <summary>
        /// A tracking record is sent first. Only for ModifyPrice with a selected order does the
        /// record include the auto-stop content, with the action and the menu label in swapped
        /// positions.
        /// </summary>
        private async void Item_Click(object sender, RoutedEventArgs e)
        {
            OpenOrderRightType rightType = (OpenOrderRightType)(sender as MenuItem).Tag;
            var order = GetSelectedOrder();
            if (rightType == OpenOrderRightType.ModifyPrice && order != null)
            {
                Code_F code = new Code_F(order.Symbol);

                CbasCenter.SendCbas(17, FKeyInput.HOT_OPEN_ORDER_RESTING, FMouseInput.FMouseInput_Default, new string[]
                {
                    UserManger.Current.ProductClass.GetEnumDescription(),
                    rightType.GetEnumDescription(),
                    "右键菜单",
                    StopLossOpenOperate.GetAutoStopCbasContent(TradeCallerManager.Main.BrokerAccount,code),
                    "挂单委托"
                });
            }
            else
            {
                CbasCenter.SendCbas(17, FKeyInput.HOT_OPEN_ORDER_RESTING, FMouseInput.FMouseInput_Default, new string[]
                {
                    UserManger.Current.ProductClass.GetEnumDescription(),
                    "右键菜单",
                    rightType.GetEnumDescription(),
                    "挂单委托"
                });
            }
            if (rightType == OpenOrderRightType.Refresh)
            {
                // Refresh empties the grid at once and asks the order center to reload the main
                // account.
                if (dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                    dataTable.Rows.Clear();
                }
                DataCenterManger.OrderCenter.Request(TradeCallerManager.Main?.BrokerAccount, "QryOpenOrderWidget Refresh");
            }
            else
            {
                if (rightType == OpenOrderRightType.CancelAllOrder)
                {
                    // Cancel-all needs no selection; it acts on every order currently listed.
                    await _orderOperate.CanceAlllHandle(_currentOrders).ConfigureAwait(false);
                    return;
                }

                // ModifyPrice with no order selected falls through to here and stops, after its
                // tracking record has already been sent.
                if (dataGrid.SelectedIndex < 0)
                {
                    return;
                }

                if (order == null)
                    return;
                await _orderOperate.OpenOrderHandle(order, rightType).ConfigureAwait(false);
            }
        }

        private async void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0)
            {
                return;
            }
            var order = GetSelectedOrder();
            if (order == null)
            {
                return;
            }
            // The confirmation shows the symbol, initial price and quantity; the order is
            // cancelled only if the user confirms.
            var contentList = new List<string>() { order.Symbol, "初始价格", order.Price.ToString(), order.Quantity.ToString(), "手" };
            if (!MessageShow.QuesionAction("撤单", contentList))
            {
                return;
            }
            await _orderOperate.CancelHandle(order).ConfigureAwait(false);
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }
            // The tracking record is sent even if the click then fails for lack of a selection.
            CbasCenter.SendCbas(21, FKeyInput.M_OPEN_ORDER_RST_PL, FMouseInput.FMouseInput_Default, new string[] { button.Content.ToString(), "列表" });

            // A tip is shown only when no row is selected; if a row is selected but no longer
            // matches an order, the click returns silently.
            if (dataGrid.SelectedIndex == -1)
            {
                MessageShow.ShowTip("请选择具体合约再继续操作!");
                return;
            }
            var order = GetSelectedOrder();
            if (order == null)
            {
                return;
            }
            int btnType = (int)button.Tag;
            await _orderOperate.OpenOrderHandle(order, btnType).ConfigureAwait(false);
        }

        private void UpdateOrders()
        {
            var orders = DataCenterManger.OrderCenter.Get(TradeCallerManager.Main.BrokerAccount);
            UpdateDataTable(orders);
        }

        private void UpdateDataTable(List<OrderInfo> orders)
        {
            // A null list is treated as empty, so when the last resting order goes away the grid
            // is cleared.
            if (orders == null)
                orders = new List<OrderInfo>();
            // The rebuild runs through the dispatcher because DataTable and grid updates must
            // happen on the UI thread. _currentOrders is replaced in the same callback, so it
            // always matches the rows on screen.
            Dispatcher.InvokeAsync(() =>
            {
                dataTable.BeginLoadData();
                if (dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                    dataTable.Rows.Clear();
                }
                // Only orders for which IsOpen is true and whose product class matches the user's
                // current one are kept.
                var newOrders = orders.FindAll(x => x.IsOpen() && x.ProductClass == UserManger.Current.ProductClass);
                newOrders = newOrders.OrderByTime();
                foreach (var item in newOrders)
                {
                    DataRow row = dataTable.NewRow();
                    BuildRow(row, item);
                    dataTable.Rows.Add(row);
                }
                dataTable.EndLoadData();
                // Reassigning ItemsSource makes the grid take up the rebuilt view.
                dataGrid.ItemsSource = dataTable.DefaultView;
                _currentOrders = newOrders;
            });
        }

        private void BuildRow(DataRow row, OrderInfo item)
        {
            string lableBrushKey = BrushKeys.C1;
            row["编号"] = new RowValue(item.OrderID, lableBrushKey);
            row["时间"] = new RowValue(item.OrderTime.ToString("HH:mm:ss"), lableBrushKey);
            row["合约"] = new RowValue(item.Symbol, lableBrushKey);
            row["状态"] = new RowValue(item.Status.GetEnumDescription(), lableBrushKey);
            // Only the buy/sell cell gets a side-specific brush; all other cells use C1.
            row["买卖"] = new RowValue(item.OrderSide.GetEnumDescription(), QueryStyle.GetBrushKey(item.OrderSide));
            row["开平"] = new RowValue(item.Offset.GetEnumDescription(), lableBrushKey);
            // The price is rounded to three decimals, so 1234.56789 shows as 1234.568.
            row["委托价"] = new RowValue(Math.Round(item.Price, 3).ToString(), lableBrushKey);
            row["委托量"] = new RowValue(item.Quantity.ToString(), lableBrushKey);
            // The cancellable quantity is ordered minus filled; 10 ordered with 3 filled shows 7.
            row["可撤"] = new RowValue((item.Quantity - item.Filled).ToString(), lableBrushKey);
            row["已成交"] = new RowValue(item.Filled.ToString(), lableBrushKey);
            row["投保"] = new RowValue(item.HedgeFlag.GetEnumDescription(), lableBrushKey);

            row["损盈"] = new RowValue(GetStopRowValue(item), lableBrushKey);
        }

        /// <summary>
        /// Each stop entry is followed by two spaces, so ["a","b"] becomes "a  b  "; an empty list
        /// gives an empty cell.
        /// </summary>
        private string GetStopRowValue(OrderInfo order)
        {
            var lst = StopLossOpenOperate.GetOpenOrderStopInfo(TradeCallerManager.Main.BrokerAccount, order);
            StringBuilder sb = new StringBuilder();
            foreach (string item in lst)
            {
                sb.Append(item);
                sb.Append("  ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// When stop or profit conditions change for the main account, every row is rebuilt so that
        /// the "损盈" column shows the new values.
        /// </summary>
        private void OnOrderRelativeConditionsChanged(BrokerAccount obj)
        {
            if (TradeCallerManager.Main.BrokerAccount != obj)
                return;
            var orders = DataCenterManger.OrderCenter.Get(TradeCallerManager.Main.BrokerAccount);
            UpdateDataTable(orders);
        }

        /// <summary>
        /// Unsubscribing from the long-lived sources lets the widget stop reacting once it is
        /// discarded. The sender unsubscription works because it names the same _hevoClient
        /// instance and method that was subscribed.
        /// </summary>
        public void ManualDispose()
        {
            dataTable.Dispose();
            DataCenterManger.OrderCenter.OrderDataChanged -= OrderDataCenter_OrderDataChanged;
            NotifyCommands.Instance.ProductClassChanged -= Instance_ProductClassChanged;
            NotifyCommands.Instance.QryOpenInfoToParent -= _hevoClient.AllRestingOrderChanged;

            StopLossOpenOperate.OrderRelativeConditionsChanged -= OnOrderRelativeConditionsChanged;
        }
    }

}
