/*
 * Shows the orders of one or more broker accounts in a WPF grid, with radio buttons to filter
 * them, a context menu and bottom buttons that act on the selected order. The constructor builds
 * the layout, loads stored column and sort settings, and subscribes to the order center's change
 * event. Order lists from DataCenterManger.OrderCenter go through UpdateItems, which stores them
 * in _orderInfos under objLock, and then through UpdateTable, which rebuilds the DataTable rows
 * and re-sorts them. A selected row is mapped back to an OrderInfo through its "编号" cell, and that
 * order is passed to QryOpenOrderOperate. LinkProductClass must be called to follow product-class
 * changes, and Dispose removes both event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Hevo.UI;
using Hevo.UI.Controls;
using Ths.Sdk;
using Flight.Sdk;

namespace Flight.FutureTrader
{
	/// <summary>
	/// 普通报单查询.
	/// </summary>
	internal class QryOrderControl : QryMultiAccountControl, IDisposable
	{
        /// <summary>
        /// Key for the stored column and sort settings of this instance; when it differs from the
        /// OrderWidget name, the control counts as a DIY widget.
        /// </summary>
        private readonly string widgetConfigKey;

		#region 控件区域

		/// <summary>
		/// Passed by ref to QueryStyle.GenerateDataGrid, so that call may replace this instance.
		/// </summary>
		private DataGrid dataGrid = new DataGrid
		{
			Name = "QryOrderControl"
		};

		private DockPanel bottomBtnPanel;
		/// <summary>
		/// Holds one column per ColumnConfig, named by its Name and typed RowValue; UpdateTable
		/// clears and refills the rows on every rebuild.
		/// </summary>
		private DataTable dataTable = new DataTable();
		private DockPanel mainPanel = new DockPanel
		{
			LastChildFill = true
		};


		
		#endregion

		#region 变量区域

        /// <summary>
        /// Set through ref by QueryStyle.SortDataTable, and reused by UpdateTable to re-sort rows
        /// after a rebuild.
        /// </summary>
        private DataGridColumn sortedColumn = null;
        /// <summary>
        /// The ColumnConfig.ID of the sort column as a string; it is loaded from the stored config
        /// in the constructor and saved again on each header click.
        /// </summary>
        private string sortedColumnID = null;
        private bool sortDirectionAscending = true;
        /// <summary>
        /// Stays false until the first time the control becomes visible, so the first show uses
        /// cached orders without sending a request.
        /// </summary>
        private bool _isLoaded;
		/// <summary>
		/// The Name values are the DataTable column names that BuildRow writes to. "编号" holds the
		/// order id that GetSelectedOrder reads back, and the ID values are what the sort settings
		/// store.
		/// </summary>
		private readonly ColumnConfig[] columnConfigs = new ColumnConfig[]
		{
			new ColumnConfig { ID = 0, Name = "编号", Width = 60, ColumnType = ColumnType.String,Visibility=Visibility.Collapsed,},
			new ColumnConfig { ID = 1, Name = "时间", Width = 65, ColumnType = ColumnType.String,Horizontal = System.Windows.HorizontalAlignment.Left},
			new ColumnConfig { ID = 2, Name = "合约", Width = 100, ColumnType = ColumnType.String, Horizontal = System.Windows.HorizontalAlignment.Left, ColumnStyle = ColumnStyleType.TextLink },
			new ColumnConfig { ID = 3, Name = "状态", Width = 70, ColumnType = ColumnType.String,Horizontal = System.Windows.HorizontalAlignment.Left },
			new ColumnConfig { ID = 4, Name = "买卖", Width = 40, ColumnType = ColumnType.String },
			new ColumnConfig { ID = 5, Name = "开平", Width = 40, ColumnType = ColumnType.String },
			new ColumnConfig { ID = 6, Name = "委托价", Width = 65, ColumnType = ColumnType.Preceise},
			new ColumnConfig { ID = 7, Name = "委托量", Width = 50, ColumnType = ColumnType.Number },
			new ColumnConfig { ID = 8, Name = "可撤", Width = 50, ColumnType = ColumnType.Number },
			new ColumnConfig { ID = 9, Name = "已成交", Width = 50, ColumnType = ColumnType.Number },
			new ColumnConfig { ID = 10, Name = "已撤单", Width = 50, ColumnType = ColumnType.Number },
			new ColumnConfig { ID = 11, Name = "主场号", Width = 100, ColumnType = ColumnType.Number},
			new ColumnConfig { ID = 12, Name = "账户" ,Width = 146,ColumnType = ColumnType.String,Horizontal = System.Windows.HorizontalAlignment.Left,SequenceNumber=0,
                Visibility=Visibility.Collapsed,ColumnStyle = ColumnStyleType.ShowTip},
			new ColumnConfig { ID = 13, Name = "期商账号", Width = 1, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed },
			new ColumnConfig { ID = 14, Name = "账户编号", Width = 1, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed },
			new ColumnConfig { ID = 15, Name = "投保", Width = 45, ColumnType = ColumnType.String, Horizontal = System.Windows.HorizontalAlignment.Left ,SequenceNumber=12}
		};
		/// <summary>
		/// Matches the "可撤" radio button, which the constructor creates already checked.
		/// </summary>
		private FilterType _filter = FilterType.IsOpen;
        /// <summary>
        /// DIY widgets skip the symbol link on click and use their own window as the dialog owner.
        /// </summary>
        private bool IsDiyWidget => widgetConfigKey != QueryConfigsManager.QueryWidgetName.OrderWidget.ToString();
		/// <summary>
		/// The order source behind the table; UpdateItems either replaces it or merges into it, and
		/// Refresh empties it.
		/// </summary>
		private List<OrderInfo> _orderInfos = new List<OrderInfo>();
		/// <summary>
		/// Guards _orderInfos and the DataTable rows during UpdateItems and UpdateItem.
		/// </summary>
		private readonly object objLock = new object();
		private QryOpenOrderOperate _orderOperate = new QryOpenOrderOperate();
		/// <summary>
		/// Rows of any other product class are left out of the table; LinkProductClass and
		/// Instance_ProductClassChanged change this value.
		/// </summary>
		private ProductClass _productClass = ProductClass.Financial;
		#endregion

		public QryOrderControl(string configKey, TradeGroup group = null, BrokerAccount account = null, MultiDataGroupType groupType = MultiDataGroupType.Collection, TableGroupControl groupControl = null)
			:base(group,account,groupType,groupControl)
		{
            widgetConfigKey = configKey;
            mainPanel.SetBackgroundKey(BrushKeys.F1);
            // Runs before InitDataGrid so that the grid and table are built from the stored column
            // configs, and the stored sort column and direction fill the ref fields.
            QueryConfigsManager.Instance.UpdateDataGridColumnConfigs(QueryConfigsManager.QueryWidgetName.OrderWidget, widgetConfigKey, columnConfigs, ref this.sortedColumnID, ref this.sortDirectionAscending);
			var filterPanel = new StackPanel
			{
				Orientation = System.Windows.Controls.Orientation.Horizontal
			};
			var border = new Border
			{
				BorderThickness = new Thickness(0, 1, 0, 0)
			};
			border.SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);

			// Each radio button carries its FilterType in Tag, and DoFilterChanged reads it back.
			filterPanel.Children.Add(CreateRadioButon("全部", FilterType.All));
			filterPanel.Children.Add(CreateRadioButon("可撤", FilterType.IsOpen, true));
			filterPanel.Children.Add(CreateRadioButon("已撤", FilterType.Canceled));
			filterPanel.Children.Add(CreateRadioButon("成交", FilterType.Filled));

			border.Child = filterPanel;
			mainPanel.AddChildFLight(border, Dock.Top);

			//操作栏
			bottomBtnPanel = new DockPanel
			{
				LastChildFill = false,
				Height = 38
			};

			// bottomBtnPanel has to exist at this point, because LoadOperateButton clears it and
			// adds buttons to it.
			LoadOperateButton();

			mainPanel.AddChildFLight(bottomBtnPanel, Dock.Bottom);

			// mainPanel has LastChildFill set, so the grid is added after the top and bottom bars
			// and takes the remaining space between them.
			InitDataGrid();

			mainPanel.Children.Add(dataGrid);

			Content = mainPanel;

			// Reloads cached orders each time the control becomes visible; see OnVisibleChanged.
			IsVisibleChanged += OnVisibleChanged;

			// Dispose removes this subscription.
			DataCenterManger.OrderCenter.OrderDataChanged += OrderDao_OrderDataChanged;

			SetDataGrid(this.dataGrid, this.columnConfigs);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Does the same work whatever the value of disposing: it disposes the table and detaches
		/// both event handlers. Removing a handler that was never attached, such as the
		/// product-class one when LinkProductClass was not called, has no effect.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			this.dataTable.Dispose();

			Ths.Sdk.NotifyCommands.Instance.ProductClassChanged -= Instance_ProductClassChanged;

			if (DataCenterManger.OrderCenter != null)
			{
				DataCenterManger.OrderCenter.OrderDataChanged -= OrderDao_OrderDataChanged;
			}
		}

		private RadioButton CreateRadioButon(string name, FilterType type, bool isChecked = false)
		{
			var radio = new RadioButton
			{
				Content = name,
				Tag = type,
				Margin = new Thickness(6, 4, 0, 4),
				IsChecked = isChecked,
				VerticalContentAlignment = VerticalAlignment.Center
			};
			// The handler is attached after IsChecked is set in the initializer, so the button
			// checked at construction does not raise a filter update.
			radio.Checked += DoFilterChanged;

			return radio;
		}

		/// <summary>
		/// 创建列表.
		/// </summary>
		public void InitDataGrid()
		{
			// Passed to QueryStyle.GenerateDataGrid together with the column configs.
			var dict = new Dictionary<string, string>();
			dict.Add("账户", "期商账号");
			QueryStyle.GenerateDataGrid(widgetConfigKey, this.columnConfigs, ref this.dataGrid, true, dict);
			foreach (var column in this.columnConfigs)
			{
				// Columns are added in the order of columnConfigs, and each is typed RowValue to
				// match what BuildRow stores.
				this.dataTable.Columns.Add(new DataColumn(column.Name, typeof(RowValue)));
			}

            // Binds the grid to the default view, so the grid shows whatever rows the table holds.
            dataGrid.ItemsSource = this.dataTable.DefaultView;
			dataGrid.PreviewMouseDown += DataGrid_PreviewMouseDown;
			dataGrid.Sorting += GridData_Sorting;
			dataGrid.SelectionChanged += DataGrid_SelectionChanged;
			dataGrid.MouseDoubleClick += DataGrid_MouseDoubleClick;
			dataGrid.AutoGeneratedColumns += DataGrid_AutoGeneratedColumns;

			// Builds the context menu for the default Financial class; a product-class change
			// builds it again.
			LoadRightButton();
		}

		/// <summary>
		/// Restores the stored sort once the grid has generated its columns. When sortedColumnID
		/// does not parse, for example when it is null, no sort is applied. Every column Header
		/// must be a DataGridColumnHeader with a ColumnConfig in its Tag, because the lookup casts
		/// both without checks. The columns are registered with the config manager in either case.
		/// </summary>
		private void DataGrid_AutoGeneratedColumns(object sender, EventArgs e)
		{
            int ID;
            if (int.TryParse(this.sortedColumnID, out ID))
            {
                var defaultColumn = this.dataGrid.Columns.FirstOrDefault(x => ((x.Header as DataGridColumnHeader).Tag as ColumnConfig).ID == ID);
                if (defaultColumn != null)
                {
                    if (this.sortDirectionAscending)
                    {
                        defaultColumn.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    }
                    else
                    {
                        defaultColumn.SortDirection = System.ComponentModel.ListSortDirection.Descending;
                    }
                    // Sets the header arrow first, then sorts the table; the call also stores the
                    // column in sortedColumn through ref.
                    QueryStyle.SortDataTable(this.dataTable, defaultColumn, ref this.sortedColumn, this.columnConfigs, false);
                }
            }

            QueryConfigsManager.Instance.AddDataGridInDictionary(widgetConfigKey, this.dataGrid.Columns);
        }

		/// <summary>
		/// Double-clicking cancels an order, but only when the "可撤" filter is active and a row is
		/// selected. The user confirms a dialog that shows the symbol, price and quantity before
		/// the cancel request is sent.
		/// </summary>
		private async void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
            if (this.dataGrid.SelectedIndex < 0 || this._filter != FilterType.IsOpen)
            {
                return;
            }

            var orderInfo = this.GetSelectedOrder();

            if (orderInfo == null)
            {
                return;
            }

            var datas = new List<string>() { orderInfo.Symbol, "初始价格", orderInfo.Price.ToString(), orderInfo.Quantity.ToString(), "手" };
            if (!MessageShow.QuesionAction("撤单", datas, null, TradeType.Cancel, GetParentWindow()))
            {
                return;
            }

            await this._orderOperate.OpenOrderHandle(orderInfo, OpenOrderRightType.CancelOrder, this._orderInfos).ConfigureAwait(false);
        }

        /// <summary>
        /// Marks the event handled, which stops the grid's own sort, and sorts the DataTable
        /// through QueryStyle instead. A column that is unsorted or ascending becomes descending,
        /// and a descending column becomes ascending, so the first click on a column sorts it
        /// descending. The direction and column ID are then saved to the widget config.
        /// </summary>
        private void GridData_Sorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            DataGridColumn column = e.Column;

            // 添加方向
            column.SortDirection = column.SortDirection != System.ComponentModel.ListSortDirection.Descending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending;
            if (column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
            {
                this.sortDirectionAscending = true;
            }
            else
            {
                this.sortDirectionAscending = false;
            }
            QueryStyle.SortDataTable(this.dataTable, column, ref this.sortedColumn, this.columnConfigs, false);

            var columnID = ((column.Header as DataGridColumnHeader).Tag as ColumnConfig).ID;
            this.sortedColumnID = columnID.ToString();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add(QueryDataGridConfigsXmlKeys.WidgetSortDirectionAscendingAttribute, this.sortDirectionAscending.ToString());
            dict.Add(QueryDataGridConfigsXmlKeys.WidgetSortColumnIDAttribute, this.sortedColumnID);
            QueryConfigsManager.Instance.SetValue(QueryConfigsManager.QueryWidgetName.OrderWidget, widgetConfigKey, QueryConfigsManager.ConfigNodeName.WidgetConfigNode, dict, columnID.ToString(), this.columnConfigs);
        }

        /// <summary>
        /// Before the grid handles a click, hit-tests the clicked point. If it lands on a TextBlock
        /// in any cell whose text equals the Symbol of a loaded order, that contract becomes the
        /// application's current code.
        /// </summary>
        private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			System.Windows.Point pt = e.GetPosition(this.dataGrid);
			var px = this.dataGrid.InputHitTest(pt);
			if (px != null && px is DependencyObject)
			{
				TextBlock text = px as TextBlock;
				if (text == null)
				{
					return;
				}
                if (IsDiyWidget)
                {
                    return;
                }
				var symbol = text.Text;
				if (!string.IsNullOrWhiteSpace(symbol))
				{
                    if (_orderInfos.Select(x => x.Symbol).Contains(symbol))
					{
						var args = new MainCodeArgs();
						var stock = new Code_F(symbol);
						args.newCode = stock;
						args.ForceSkip = true;
						UserManger.Current.SetApplicationCode(args);
					}
				}
			}
        }

        /// <summary>
        /// Declared with new, so this runs only when called through a QryOrderControl reference. It
        /// rebuilds from cached orders and sends a request only when the control is visible.
        /// </summary>
        public new void ChangeAccount(TradeGroup group, BrokerAccount account)
        {
            base.ChangeAccount(group, account);
            if (this.IsVisible)
            {
                UpdateItems(DataCenterManger.OrderCenter.Get(GetAccounts()));
                Request("ChangeAccount");
            }
        }

        public new void SetGroupType(MultiDataGroupType groupType, BrokerAccount account)
        {
            base.SetGroupType(groupType, account);
            // This is the WPF IsLoaded property, not the _isLoaded field.
            if (this.IsLoaded)
            {
                UpdateItems(DataCenterManger.OrderCenter.Get(GetAccounts()));
            }
        }

        /// <summary>
        /// The rebuild takes the variety filter from GroupControl.VarietyCode in
        /// GetDisplayOrderInfos.
        /// </summary>
        public override void SetVariety(string varietyCode)
        {
            if (this.IsLoaded)
            {
                UpdateItems(DataCenterManger.OrderCenter.Get(GetAccounts()));
            }
        }

        /// <summary>
        /// Empties the table and the order list, then asks the order center for data again; the
        /// table stays empty until a later UpdateItems call fills it.
        /// </summary>
        private void Refresh()
		{
			if (dataTable.Rows != null && dataTable.Rows.Count > 0)
			{
				dataTable.Rows.Clear();
			}
			_orderInfos = new List<OrderInfo>();
			Request("Refresh");
		}

		/// <summary>
		/// Sends one request per account and passes the source tag with each one.
		/// </summary>
		public override void Request(string source)
		{
            foreach (var account in GetAccounts())
            {
                DataCenterManger.OrderCenter.Request(account, source, false);
            }
        }
		private void DoFilterChanged(object obj, EventArgs e)
		{
			var radio = obj as RadioButton;
			_filter = (FilterType)radio.Tag;
			UpdateItems(DataCenterManger.OrderCenter.Get(GetAccounts()));
			// Bottom buttons act on open orders, so they are shown only for the All and "可撤"
			// filters.
			bottomBtnPanel.Visibility = _filter == FilterType.All || _filter == FilterType.IsOpen ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Does nothing when the app is embedded or when the control becomes hidden. The first show
		/// only rebuilds from cached orders, and every later show also sends a request. For
		/// example, the first show sets _isLoaded and returns, and the second show calls
		/// Request("OnVisible").
		/// </summary>
		private void OnVisibleChanged(object obj, DependencyPropertyChangedEventArgs e)
		{
			if (AppManager.GetInstance().IsEmbeding)	//如果嵌入的，不发起请求
			{
				return;
			}
			if ((bool)e.NewValue == false)
			{
				return;
			}
            UpdateItems(DataCenterManger.OrderCenter.Get(GetAccounts()));
			if (!_isLoaded)
			{
				_isLoaded = true;
				return;
			}
			Request("OnVisible");
		}

		/// <summary>
		/// Subscribes to product-class changes. The fields already default to Financial, so the
		/// change handler runs straight away only when the default class is something else.
		/// </summary>
		public void LinkProductClass()
		{
			Ths.Sdk.NotifyCommands.Instance.ProductClassChanged += Instance_ProductClassChanged;
			var productClass = TradeHelper.GetDefaultProductClass();
			if (productClass != ProductClass.Financial)
			{
				Instance_ProductClassChanged(productClass);
			}
		}

		/// <summary>
		/// Rebuilds the bottom buttons and the context menu, because the follow actions on offer
		/// depend on the product class.
		/// </summary>
		private void Instance_ProductClassChanged(ProductClass obj)
		{
			_productClass = obj;
            if (this.IsVisible)
            {
                UpdateItems(DataCenterManger.OrderCenter.Get(GetAccounts()));
            }
            LoadOperateButton(obj);
			LoadRightButton(obj);
		}
		private void OrderDao_OrderDataChanged(BrokerAccount account, OrderInfo orderInfo)
		{
            if (GetAccounts().Contains(account))
            {
				// The data-change event may be raised off the UI thread, so the visibility is read
				// and the DataTable bound to the grid is updated through the dispatcher.
				this.Dispatcher.InvokeAsync(() =>
				{
					if (!this.IsVisible)
					{
						return;
					}
				    // Passing the account lets UpdateItems replace only that account's orders when
				    // a group is selected.
				    UpdateItems(DataCenterManger.OrderCenter.Get(account), account);
				});
			}
		}

		#region 右键区域
		/// <summary>
		/// Enables the bottom buttons only when the selected order is open. Under the other filters
		/// the buttons are hidden, so this returns early.
		/// </summary>
		private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_filter != FilterType.All && _filter != FilterType.IsOpen)
			{
				return;
			}
			var order = GetSelectedOrder();

			var isEnable = order == null || !order.IsOpen() ? false : true;
			SetOpreateBtn(isEnable);
		}

		/// <summary>
		/// Finds the order by the row's "编号" value. A merged collection row shows the parent order
		/// ID instead of an OrderID, so the fallback gathers the open child orders of that parent.
		/// It merges them again for the selected group and returns the first result. For example,
		/// children C1 and C2 of parent P appear as one row with "编号" P, and this returns their
		/// merged order.
		/// </summary>
		private OrderInfo GetSelectedOrder()
		{
			var item = dataGrid.SelectedItem as DataRowView;
			if (item == null)
			{
				return null;
			}
			var orderNo = item["编号"].ToString();
			var findOrder = _orderInfos.Find(x => x.OrderID == orderNo);
			if (findOrder != null)
			{
				return findOrder;
			}

			var findOrders = _orderInfos.FindAll(x => x.ParentOrderID == orderNo && x.IsOpen());
			return GetCollectionOrderInfos(findOrders, SelectedGroup?.GroupID).FirstOrDefault();
		}

		/// <summary>
		/// 加载右键快捷方式
		/// </summary>
		private void LoadRightButton(ProductClass productClass = ProductClass.Financial)
		{
			// Replaces the whole menu, so repeated calls never stack duplicate items.
			dataGrid.ContextMenu = new ContextMenu();
			dataGrid.ContextMenu.Opened += ContextMenu_Opened;
			AddRightButton("撤单", OpenOrderRightType.CancelOrder);
			AddRightButton("改价", OpenOrderRightType.ModifyPrice);
			AddRightButton("对价跟进", OpenOrderRightType.CptFollow);
			// Financial and Commodity classes add "排队跟进". Financial with exactly one account that
			// CompanyCollection.IsMoNi rejects also adds "连续跟进".
			if (productClass == ProductClass.Financial || productClass == ProductClass.Commodity)
			{
				AddRightButton("排队跟进", OpenOrderRightType.LineFollow);

				if (productClass == ProductClass.Financial && GetAccounts().Count == 1 &&! CompanyCollection.IsMoNi(GetAccounts().First()))
				{
					AddRightButton("连续跟进", OpenOrderRightType.KeepFollow);
				}
			}
			AddRightButton("超价跟进", OpenOrderRightType.SuperFollow);
			AddRightButton("市价跟进", OpenOrderRightType.MarketFollow);
			AddRightButton("撤销所有挂单", OpenOrderRightType.CancelAllOrder);
			AddRightButton("刷新", OpenOrderRightType.Refresh);
		}

		/// <summary>
		/// Hides every item except Refresh unless the selected order is open.
		/// </summary>
		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			var order = GetSelectedOrder();

			var isEnable = order == null || !order.IsOpen() ? false : true;
			SetRightButton(isEnable);
		}

		/// <summary>
		/// 添加右键
		/// </summary>
		/// <param name="text"></param>
		/// <param name="rightType"></param>
		private void AddRightButton(string text, OpenOrderRightType rightType)
		{
			var item = new MenuItem();
			item.Header = text;
			item.Tag = rightType;
			item.Click += Item_Click;
			dataGrid.ContextMenu.Items.Add(item);
		}

		/// <summary>
		/// 设置右键菜单
		/// </summary>
		/// <param name="isOpenOrder"></param>
		private void SetRightButton(bool isOpenOrder)
		{
			// The cast holds because AddRightButton only ever adds MenuItems, each with an
			// OpenOrderRightType in Tag.
			foreach (MenuItem item in dataGrid.ContextMenu.Items)
			{
				if ((OpenOrderRightType)item.Tag == OpenOrderRightType.Refresh)
				{
					continue;
				}
				item.Visibility = isOpenOrder ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Refresh and cancel-all need no selection, and every other action needs a selected order.
		/// Cancel-all passes every open order in _orderInfos, which includes open orders filtered
		/// out of the table, such as those of another product class or variety.
		/// </summary>
		private async void Item_Click(object sender, RoutedEventArgs e)
		{
			var type = (OpenOrderRightType)(sender as MenuItem).Tag;

			if (type == OpenOrderRightType.Refresh)
			{
				Refresh();
				return;
			}

            if (type == OpenOrderRightType.CancelAllOrder)
            {
                await _orderOperate.CanceAlllHandle(_orderInfos.FindAll(x => x.IsOpen())).ConfigureAwait(false);
                return;
            }

            if (dataGrid.SelectedIndex < 0)
            {
                return;
            }

            var orderInfo = GetSelectedOrder();

            if (orderInfo == null)
            {
                return;
            }

            await _orderOperate.OpenOrderHandle(orderInfo, type, _orderInfos).ConfigureAwait(false);
        }
		#endregion

		#region 底部按钮操作
		/// <summary>
		/// 底部操作按钮
		/// </summary>
		/// <param name="productClass"></param>
		private void LoadOperateButton(ProductClass productClass = ProductClass.Financial)
		{
			if (bottomBtnPanel.Children.Count > 0)
			{
				bottomBtnPanel.Children.Clear();
			}

			AddOperateButton(bottomBtnPanel, "撤单", OpenOrderBtnType.CancelOrder);
			AddOperateButton(bottomBtnPanel, "对价跟", OpenOrderBtnType.CptFollow);

			if (productClass == ProductClass.Financial || productClass == ProductClass.Commodity)
			{
				AddOperateButton(bottomBtnPanel, "排队跟", OpenOrderBtnType.LineFollow);

				if (productClass == ProductClass.Financial  && GetAccounts().Count == 1 && !CompanyCollection.IsMoNi(GetAccounts().First()))
				{
					AddOperateButton(bottomBtnPanel, "连续追", OpenOrderBtnType.KeepFollow);
				}
			}

			if (productClass == ProductClass.OtherFtrIndex)
			{
				AddOperateButton(bottomBtnPanel, "市价跟", OpenOrderBtnType.MarketFollow);
			}
		}

		private void AddOperateButton(DockPanel bar, string content, OpenOrderBtnType btnType)
		{
			var btn = new OperateButton
			{
				Focusable = false,
				Content = content,
				Tag = (int)btnType,
				Margin = new Thickness(4, 0, 4, 0),
				VerticalAlignment = VerticalAlignment.Center
			};
			bar.AddChildFLight(btn, Dock.Right);
			btn.Click += Button_Click;
		}

		/// <summary>
		/// Children that are not Buttons are skipped.
		/// </summary>
		private void SetOpreateBtn(bool isEnable)
		{
			foreach (var item in bottomBtnPanel.Children)
			{
				var btn = item as Button;
				if (btn == null)
				{
					continue;
				}
				btn.IsEnabled = isEnable;
			}
		}

		/// <summary>
		/// Sends a Cbas event with the button text first, then warns when no row is selected.
		/// Otherwise it passes the selected order, the int action type and the owner window to
		/// QryOpenOrderOperate.
		/// </summary>
		private async void Button_Click(object sender, RoutedEventArgs e)
		{
			var clickBtn = sender as Button;

			if (clickBtn == null)
			{
				return;
			}

			CbasCenter.SendCbas(21, FKeyInput.Mouse, FMouseInput.Left, new string[] { clickBtn.Content.ToString(), "列表" });

			if (dataGrid.SelectedIndex == -1)
			{
                MessageShow.ShowTip("请选择具体合约再继续操作!", GetParentWindow());
                return;
			}

            var orderInfo = this.GetSelectedOrder();

            if (orderInfo == null)
            {
                return;
            }

            var type = (int)clickBtn.Tag;

            await this._orderOperate.OpenOrderHandle(orderInfo, type, GetParentWindow(), this._orderInfos).ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// With no account, as on a full reload, or with no group selected, the whole list is
        /// replaced. With both present, that account's orders are removed and its fresh list is
        /// appended. For example, a group of accounts A and B that gets an event for A keeps B's
        /// orders and swaps A's. The group's variety list is then refreshed, and the table is
        /// rebuilt.
        /// </summary>
        private void UpdateItems(List<OrderInfo> orderList, BrokerAccount account = null)
        {
            lock (objLock)
            {
                if (this.SelectedGroup == null || account == null)
                {
                    this._orderInfos = orderList;
                }
                else
                {
                    this._orderInfos.RemoveAll(x => x.BrokerAccount == account);
                    this._orderInfos.AddRange(orderList);
                }

                if (this.SelectedGroup != null)
                {
                    this.GroupControl?.UpdateVarietyList(this._orderInfos.Select(x => x.Symbol).ToList());
                }
                UpdateTable(this._orderInfos);
            }
        }
        /// <summary>
        /// Rebuilds every row from the list; BeginLoadData and EndLoadData suspend table
        /// notifications while the rows are replaced.
        /// </summary>
        private void UpdateTable(List<OrderInfo> orderList)
        {
            dataTable.BeginLoadData();

            if (dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                dataTable.Rows.Clear();
            }
            foreach (var item in GetDisplayOrderInfos(orderList))
            {
                //委托
                if (_filter == FilterType.IsOpen && !item.IsOpen() || _filter == FilterType.Canceled && item.Status != OrderStatus.Canceled
                    || _filter == FilterType.Filled && item.Status != OrderStatus.Filled)
                {
                    continue;
                }
                if (item.ProductClass != this._productClass)
                {
                    continue;
                }
                var row = dataTable.NewRow();
                BuildRow(row, item);
                dataTable.Rows.Add(row);
            }

            // Rows are added in display order, so the last sort is applied again.
            if (this.sortedColumn != null)
            {
                QueryStyle.SortDataTable(this.dataTable, this.sortedColumn, ref this.sortedColumn, this.columnConfigs, false);
            }

            dataTable.EndLoadData();
        }

        /// <summary>
        /// Starts from the list ordered by OrderByTimeDescThenID. Collection mode with a group
        /// merges child orders, and Specified mode with an account keeps only that account's
        /// orders. With a group selected and a variety code set, it also keeps only symbols of that
        /// variety.
        /// </summary>
        private List<OrderInfo> GetDisplayOrderInfos(List<OrderInfo> orderInfos)
        {
            var displayOrderInfos = orderInfos.OrderByTimeDescThenID();
            if (this.DataGroupType == MultiDataGroupType.Collection && this.SelectedGroup != null)
            {
                displayOrderInfos = GetCollectionOrderInfos(displayOrderInfos, this.SelectedGroup.GroupID);
            }
            else if (this.DataGroupType == MultiDataGroupType.Specified && this.SelectedAccount != null)
            {
                displayOrderInfos = displayOrderInfos.FindAll(x => x.BrokerAccount == this.SelectedAccount);
            }

            if (this.SelectedGroup != null)
            {
                if (!string.IsNullOrEmpty(this.GroupControl?.VarietyCode))
                {
                    displayOrderInfos = displayOrderInfos.FindAll(x => (new Code_F(x.Symbol).GetVarietyCode() == this.GroupControl?.VarietyCode));
                }
            }

            return displayOrderInfos;
        }

        /// <summary>
        /// Groups orders by parent and status. Orders with no parent in the group are copied one by
        /// one. The first child of a parent is deep-copied, and each later child with the same
        /// parent and status adds its Quantity and Filled to that copy. For example, children with
        /// quantity 3 filled 0 and quantity 2 filled 1 become quantity 5 filled 1; if the merged
        /// order is open, its status becomes PortionFilledInQueue. Children with different statuses
        /// stay on separate rows.
        /// </summary>
        private List<OrderInfo> GetCollectionOrderInfos(List<OrderInfo> orderInfos, string groupID)
        {
            var collectionOrderInfos = new List<OrderInfo>();

            foreach (var item in orderInfos)
            {
                var parentOrder = OrderParentManager.GetParentOrder(item.OrderID, groupID);
                if (parentOrder != null)
                {
                    // Writes the parent ID onto the source order itself, not onto a copy.
                    item.ParentOrderID = parentOrder.ParentOrderID;
                    var collectionItem = collectionOrderInfos.Find(x => x.ParentOrderID == item.ParentOrderID
                        && x.Status == item.Status);
                    if (collectionItem != null)
                    {
                        collectionItem.Quantity += item.Quantity;
                        collectionItem.Filled += item.Filled;
                        if (collectionItem.IsOpen()
                            && collectionItem.Filled > 0
                            && collectionItem.Quantity - collectionItem.Filled > 0)
                        {
                            collectionItem.Status = OrderStatus.PortionFilledInQueue;
                        }
                        // Clearing the IDs and account makes BuildRow show the parent ID in "编号".
                        // A parent with only one child keeps that child's OrderID.
                        collectionItem.OrderID = string.Empty;
                        collectionItem.ConfirmID = string.Empty;
                        collectionItem.ReportID = string.Empty;
                        collectionItem.BrokerAccount = new BrokerAccount();
                        continue;
                    }
                }
                collectionOrderInfos.Add(item.DeepCopy());
            }
            return collectionOrderInfos;
        }

        /// <summary>
        /// Updates one row in place, and only under the All filter. The product class is taken from
        /// the symbol through Code_F. PreBeforeSend orders and unknown OrderIDs are inserted at the
        /// top of both the list and the table. A known OrderID uses its list index as the row
        /// index, so the rows must line up with _orderInfos, and the Count check skips an index
        /// that has no row.
        /// </summary>
        private void UpdateItem(OrderInfo orderInfo)
		{
			if (_filter != FilterType.All)
			{
				return;
			}
			if (this._orderInfos == null || orderInfo == null)
			{
				return;
			}
			var code = new Code_F(orderInfo.Symbol);
			if (code.ProductClass != this._productClass)
			{
				return;
			}
			lock (objLock)
			{
				DataRow row = null;
				if (orderInfo.Status == OrderStatus.PreBeforeSend)//前置单更新
				{
					this._orderInfos.Insert(0, orderInfo);
					row = dataTable.NewRow();
					dataTable.Rows.InsertAt(row, 0);
				}
				else
				{
					//服务端返回，根据ordernum判断更新列表
					if (string.IsNullOrEmpty(orderInfo.OrderID))
					{
						return;
					}
					var index = _orderInfos.FindIndex(a => a.OrderID == orderInfo.OrderID);
					if (index < 0)
					{
						this._orderInfos.Insert(0, orderInfo);
						row = dataTable.NewRow();
						dataTable.Rows.InsertAt(row, 0);
					}
					else
					{
						if (dataTable.Rows.Count > index)
						{
							_orderInfos[index] = orderInfo;
							row = dataTable.Rows[index];
						}
					}
				}

				if (row != null)
				{
					BuildRow(row, orderInfo);
				}
			}
		}

		/// <summary>
		/// Wraps every cell in a RowValue with a brush key; the side column gets a brush chosen by
		/// QueryStyle for the order side.
		/// </summary>
		private void BuildRow(DataRow row, OrderInfo data)
		{
			var brush = BrushKeys.C1;
            row["账户编号"] = new RowValue(data.BrokerAccount.GetUniqueAccountID(), brush);
            row["期商账号"] = new RowValue(TradeAccountManager.GetBrokerAccountName(data.BrokerAccount), brush);
            row["账户"] = new RowValue(TradeAccountManager.GetAccountName(data.BrokerAccount), brush);
            var orderID = string.IsNullOrEmpty(data.OrderID) ? data.ParentOrderID : data.OrderID;
            row["编号"] = new RowValue(orderID, brush);
            row["时间"] = new RowValue($"{data.OrderTime.ToString("HH:mm:ss")}", brush);
            row["合约"] = new RowValue(data.Symbol, brush);
            row["状态"] = new RowValue($"{data.Status.GetEnumDescription()}", brush);
            row["买卖"] = new RowValue($"{data.OrderSide.GetEnumDescription()}", QueryStyle.GetBrushKey(data.OrderSide));
            row["开平"] = new RowValue($"{data.Offset.GetEnumDescription()}", brush);
            row["委托价"] = new RowValue($"{data.Price.ToString()}", brush);
            row["委托量"] = new RowValue($"{data.Quantity.ToString()}", brush);
            // Canceled and PreBeforeSend orders show 0 cancelable and the unfilled rest as
            // canceled; other orders show the reverse. For example, quantity 5 filled 2 shows 可撤 0
            // and 已撤单 3 when canceled, and 可撤 3 and 已撤单 0 otherwise.
            var canBack = data.Status == OrderStatus.Canceled || data.Status == OrderStatus.PreBeforeSend ? 0 : data.Quantity - data.Filled;
            row["可撤"] = new RowValue($"{canBack.ToString()}", brush);
			row["已成交"] = new RowValue($"{data.Filled.ToString()}", brush);
			var cancled = data.Status == OrderStatus.Canceled || data.Status == OrderStatus.PreBeforeSend ? data.Quantity - data.Filled : 0;
			row["已撤单"] = new RowValue($"{cancled.ToString()}", brush);
			row["主场号"] = new RowValue(data.ConfirmID, brush);
            row["投保"] = new RowValue($"{data.HedgeFlag.GetEnumDescription()}", brush);
		}

        /// <summary>
        /// DIY widgets use the window that contains them, and other widgets use the application's
        /// parent window as the dialog owner.
        /// </summary>
        private Window GetParentWindow()
        {
            if (IsDiyWidget)
            {
                return Window.GetWindow(this);
            }
            return AppManager.GetInstance().ParentWindow;
        }
    }
}
