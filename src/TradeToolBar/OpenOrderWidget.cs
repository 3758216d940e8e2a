/*
 * Shows the open orders of the current main contract in a read-only grid. The user can cancel an
 * order or resubmit it at another price from a bottom button bar, a right-click menu or a row
 * double-click. Orders come in through FillOpenOrder, or through RefreshOpenOrder, which fetches
 * them from the main trade caller. FillOpenOrder keeps them in ListOrderMsg and writes one table
 * row per order in the same sequence, so a grid row index and a list index name the same order;
 * GetSelectedOrder, the context-menu handler and UpdateOpenOrder depend on that match, while
 * double-click looks the order up by the hidden 编号 column. Clicks are confirmed where needed and
 * routed to OpenOrderBtnHandle or OpenOrderRightHandle, which call OrderOperation and show any
 * error text, while the expand toggle only raises IsExpandIconChanged for the host.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using ContentControlExtension = Hevo.UI.Controls.ContentControlExtension;
using DockPanelExtension = Hevo.UI.Controls.DockPanelExtension;
using UserControl = System.Windows.Controls.UserControl;

namespace Flight.FutureTrader.TradeToolBar
{
    /// <summary>
    /// A self-contained control: the constructor builds the whole visual tree and assigns it as
    /// Content, so it needs no markup.
    /// </summary>
    public class OpenOrderWidget : UserControl
    {
        /// <summary>
        /// Backing field for CurrentOrderInfo, reset from the grid selection on every
        /// SelectionChanged and again at the start of Button_Click.
        /// </summary>
        private OrderInfo _currentOrderInfo;
        private DockPanel dpanelButton;
        /// <summary>
        /// The dialog window and its price-entry content are created anew by each ModifyPriceOrder
        /// call; the content is read for SettedPrice after the dialog closes.
        /// </summary>
        private TradeWindow windowPriceSet;
        private TwoBtnPriceSetWidget windowClosePrice;
        /// <summary>
        /// Raised with true when the toggle returns to the 展开持仓 text and with false when it
        /// switches to 收起持仓.
        /// </summary>
        public event Action<bool> IsExpandIconChanged;

        /// <summary>
        /// Orders currently shown, in row order; null until the first FillOpenOrder and again after
        /// filling with null.
        /// </summary>
        private List<OrderInfo> ListOrderMsg { get; set; }

        public OrderInfo CurrentOrderInfo
        {
            get { return _currentOrderInfo; }
            set { _currentOrderInfo = value; }
        }

        /// <summary>
        /// Root content: the button bar is docked at the bottom and the grid, added last, fills the
        /// remaining space because LastChildFill is true.
        /// </summary>
        private DockPanel dpOpenOrder = new DockPanel()
        {
            LastChildFill = true,
            VerticalAlignment = VerticalAlignment.Stretch,
        };

        private readonly DataGrid gridDataOpenOrder = new DataGrid()
        {
            MinHeight = 110,
            Margin = new Thickness(0, 9, 0, 0)
        };

        /// <summary>
        /// Backing table for the grid; InitDataGridOpenOrder gives it one RowValue-typed column per
        /// column config, in config order.
        /// </summary>
        private readonly DataTable tableDataOpenOrder = new DataTable();

        /// <summary>
        /// The label's text also serves as the toggle state that StackExpand_MouseDown compares
        /// against.
        /// </summary>
        Label lblExpand = new Label() { Content = "展开持仓", VerticalContentAlignment = VerticalAlignment.Center };
        HevoIcon upArrow = new HevoIcon("DrawingGroup.UpDoubleArrow") { Width = 16 };
        HevoIcon downArrow = new HevoIcon("DrawingGroup.DownDoubleArrow") { Width = 16 };
        Label lblIcon = new Label() { HorizontalContentAlignment = HorizontalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };

        /// <summary>
        /// Drives three things that must agree: the table columns, the per-column lookup in
        /// AutoGeneratingColumn by Name, and the positional writes in BuildDataRow. Names must
        /// match the keys produced by BuildOpenOrder; 编号 is collapsed and only carries the OrderID
        /// for the double-click lookup.
        /// </summary>
        private static readonly ColumnConfig[] _columnConfigsOpenOrder = new[]
        {
            new ColumnConfig{ Name = "时间", Width = 65 , ColumnType = ColumnType.String ,Horizontal = HorizontalAlignment.Left},
            new ColumnConfig{ Name = "合约", Width = 65, ColumnType = ColumnType.String  ,Horizontal = HorizontalAlignment.Left},
            new ColumnConfig{ Name = "状态", Width = 60, ColumnType = ColumnType.String   ,Horizontal = HorizontalAlignment.Left},
            new ColumnConfig{ Name = "买卖", Width = 60, ColumnType = ColumnType.String  ,Horizontal = HorizontalAlignment.Left},
            new ColumnConfig{ Name = "开平", Width = 60, ColumnType = ColumnType.String   ,Horizontal = HorizontalAlignment.Left},
            new ColumnConfig{ Name = "委托价", Width = 60, ColumnType = ColumnType.Preceise , Horizontal = HorizontalAlignment.Right},
            new ColumnConfig{ Name = "委托量", Width = 60, ColumnType = ColumnType.Number , Horizontal = HorizontalAlignment.Right},
            new ColumnConfig{ Name = "编号", ColumnType = ColumnType.String, Visibility = Visibility.Collapsed},
        };


        /// <summary>
        /// Init must run first because it adds the grid to dpOpenOrder; InitDataGridOpenOrder then
        /// configures that grid and creates the table columns.
        /// </summary>
        public OpenOrderWidget()
        {
            Init();
            InitDataGridOpenOrder();
            Content = dpOpenOrder;
        }

        /// <summary>
        /// Builds the button bar: the expand toggle on the left, the operation buttons added to the
        /// right, then docks the bar under the grid.
        /// </summary>
        private void Init()
        {
            dpanelButton = new DockPanel()
            { HorizontalAlignment = HorizontalAlignment.Stretch, LastChildFill = false, Height = 30 };
            StackPanel stackExpand = new StackPanel()
            { Orientation = Orientation.Horizontal };
            lblIcon.Content = downArrow;
            stackExpand.Children.Add(lblExpand);
            stackExpand.Children.Add(lblIcon);
            stackExpand.MouseDown += StackExpand_MouseDown;
            DockPanelExtension.AddChildFLight(dpanelButton, stackExpand, Dock.Left);

            // 市价跟 starts hidden and 排队跟 visible; ChangeUIByProduct swaps the two on every
            // FillOpenOrder depending on the product class.
            AddOperateButton(dpanelButton, "市价跟", OpenOrderBtnType.MarketFollow, Visibility.Collapsed);
            AddOperateButton(dpanelButton, "排队跟", OpenOrderBtnType.LineFollow ,Visibility.Visible);
            AddOperateButton(dpanelButton, "对价跟", OpenOrderBtnType.CptFollow);
            AddOperateButton(dpanelButton, "全撤", OpenOrderBtnType.CancelAll);
            AddOperateButton(dpanelButton, "撤单", OpenOrderBtnType.CancelOrder);

            // The bar is added before the grid so that the grid is the last child and takes the
            // fill space.
            DockPanelExtension.AddChildFLight(dpOpenOrder, dpanelButton, Dock.Bottom);

            dpOpenOrder.Children.Add(gridDataOpenOrder);
        }

        /// <summary>
        /// Finds the two follow buttons by their int Tag. For ProductClass.GuZhi the market-follow
        /// button is shown and the line-follow button hidden; for any other class it is the
        /// reverse. Other buttons are left untouched.
        /// </summary>
        private void ChangeUIByProduct(ProductClass product)
        {
            foreach (UIElement child in dpanelButton.Children)
            {
                Button btn = child as Button;
                if (btn != null)
                {
                    if (Convert.ToInt32(btn.Tag) == (int)OpenOrderBtnType.LineFollow)
                    {
                        btn.Visibility = product == ProductClass.GuZhi ? Visibility.Collapsed : Visibility.Visible;
                    }

                    if (Convert.ToInt32(btn.Tag) == (int)OpenOrderBtnType.MarketFollow)
                    {
                        btn.Visibility = product == ProductClass.GuZhi ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }


        /// <summary>
        /// The enum is stored in Tag as an int, which Button_Click unboxes and ChangeUIByProduct
        /// compares. Focusable is false, so clicking does not take focus from the grid, whose
        /// LostFocus handler would otherwise clear the selected row before Button_Click reads it.
        /// </summary>
        private void AddOperateButton(DockPanel bar, string content, OpenOrderBtnType btnType, Visibility visibility = Visibility.Visible)
        {
            Button operBtn = new Button();
            operBtn.Content = content;
            operBtn.Focusable = false;
            operBtn.Tag = (int)btnType;
            operBtn.Margin = new Thickness(6, 0, 6, 0);
            operBtn.Padding = new Thickness(10, 0, 10, 0);
            operBtn.BorderThickness = new Thickness(1);
            operBtn.SetBorderBrushKey(BrushKeys.F3);
            operBtn.Height = 24;
            operBtn.VerticalAlignment = VerticalAlignment.Center;
            operBtn.Visibility = visibility;
            DockPanelExtension.AddChildFLight(bar, operBtn, Dock.Right);
            operBtn.Click += new RoutedEventHandler(Button_Click);
        }

        /// <summary>
        /// Flow: ignore clicks while no orders are listed, handle Tag 5 as cancel-all at once,
        /// otherwise require a selected order, build a confirmation text, ask the user and pass the
        /// order to OpenOrderBtnHandle.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn == null)
                {
                    return;
                }
                // Direct unboxing works because AddOperateButton always stores an int in Tag.
                int BtnTag = (int)btn.Tag;
                // With no orders listed, every button does nothing, the cancel-all path included.
                if (ListOrderMsg == null || !ListOrderMsg.Any())
                {
                    return;
                }
                CurrentOrderInfo = GetSelectedOrder();
                // Tag value 5 skips the selection check and the confirmation dialog.
                if (BtnTag == 5)
                {
                    // The orders to cancel are taken fresh from the order center for the main
                    // account and filtered to the main contract's InstrumentId, not from
                    // ListOrderMsg.
                    var results = await OrderOperation.CancelAll(DataCenterManger.OrderCenter.GetOpenOrderInfos(TradeCallerManager.Main?.BrokerAccount).Where(r => r.Symbol == UserManger.Current.MainCode.InstrumentId).ToList());
                    if (results.IsError)
                    {
                        MessageShow.ShowTip(results.ErrorMsg, null, btn, "确定");
                    }
                    return;
                }

                if (CurrentOrderInfo == null)
                {
                    MessageShow.ShowTip("请选择具体合约再继续操作！", null, btn, "确定");
                    return;
                }

                OrderInfo pClickOrder = CurrentOrderInfo;
                OpenOrderBtnType clickBtn = (OpenOrderBtnType)BtnTag;
                // Confirmation lines: symbol, a price label, the order price, the quantity and a
                // unit word, e.g. a 2-lot order at 3500 gives five items ending "3500", "2", "手".
                List<string> strMessage = new List<string>() { pClickOrder.Symbol, "初始价格", pClickOrder.Price.ToString(), pClickOrder.Quantity.ToString(), "手" };
                // Cancel actions confirm with the base lines only; every follow action also
                // appends the automatic stop-loss tip lines for the order's own account.
                switch (clickBtn)
                {
                    case OpenOrderBtnType.CancelOrder:
                        break;
                    case OpenOrderBtnType.CancelAll:
                        break;
                    default:
                        List<string> stopInfo = StopLossOpenOperate.GetAutoStopTip(pClickOrder.BrokerAccount, pClickOrder);
                        strMessage.AddRange(stopInfo);
                        break;
                }
               
                // The dialog title is the enum's description text; a false result abandons the
                // action.
                bool bConfirm = MessageShow.QuesionAction(clickBtn.GetEnumDescription(), strMessage, btn);
                if (!bConfirm)
                {
                    return;
                }
                // OpenOrderBtnHandle is async void, so this handler returns before the order
                // operation completes; errors are shown by that method.
                OpenOrderBtnHandle(pClickOrder, clickBtn);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Configures the grid, generates its columns from the table, keeps selection in step with
        /// CurrentOrderInfo and builds the right-click menu.
        /// </summary>
        private void InitDataGridOpenOrder()
        {
            gridDataOpenOrder.RowHeight = 26;
            gridDataOpenOrder.IsReadOnly = true;
            gridDataOpenOrder.ClipboardCopyMode = DataGridClipboardCopyMode.None;
            gridDataOpenOrder.AutoGenerateColumns = true;
            gridDataOpenOrder.SelectionMode = DataGridSelectionMode.Single;
            gridDataOpenOrder.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            gridDataOpenOrder.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            gridDataOpenOrder.CanUserSortColumns = false;

            gridDataOpenOrder.MouseDoubleClick += OnDoubleClickCloseOpenOrder;

            //设置DataGrid的列
            gridDataOpenOrder.AutoGeneratingColumn += (sender, e) =>
            {
                // PropertyName is the DataColumn name, which equals a config Name, so the first
                // matching config supplies width, alignment and visibility.
                var columnConfi = _columnConfigsOpenOrder.Where(item => item.Name == e.PropertyName).ToArray()[0];

                DataGridTextColumn dataGrdColumn = new DataGridTextColumn();

                // Each column gets its own style from Theme.MakeCellStyleCopy, and a Foreground
                // setter is added to it further down.
                Style cellStyle = Theme.MakeCellStyleCopy();

                Style elementStyle = new Style(typeof(TextBlock));
                elementStyle.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));

                Binding binding = new Binding(e.PropertyName);
                dataGrdColumn.Binding = binding;

                //设置列的数据绑定
                dataGrdColumn.Binding = binding;

                //生成列
                System.Windows.Controls.Primitives.DataGridColumnHeader columnHeader = new System.Windows.Controls.Primitives.DataGridColumnHeader();
                columnHeader.SetValue(HorizontalContentAlignmentProperty, columnConfi.Horizontal);
                columnHeader.SetValue(BorderThicknessProperty, new Thickness(1, 1, 1, 1));
                columnHeader.Content = e.PropertyName;
                dataGrdColumn.Header = columnHeader;
                // Only Left maps to left-aligned text; any other configured alignment ends up
                // right-aligned.
                if (columnConfi.Horizontal == HorizontalAlignment.Left)
                {
                    elementStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
                }
                else
                {
                    elementStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                }
                elementStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(6, 0, 6, 0)));


                Binding valueBinding = new Binding(e.PropertyName);
                // Foreground is bound to the same cell value as the text, passed through
                // TableValueConvert, so each RowValue also decides its own colour.
                valueBinding.Converter = new TableValueConvert() { long_id = 1 };
                cellStyle.Setters.Add(new Setter(ForegroundProperty, valueBinding));

                dataGrdColumn.Width = columnConfi.Width;
                dataGrdColumn.Visibility = columnConfi.Visibility;
                dataGrdColumn.CellStyle = cellStyle;
                dataGrdColumn.ElementStyle = elementStyle;

                e.Column = dataGrdColumn;
            };

            gridDataOpenOrder.ItemsSource = tableDataOpenOrder.DefaultView;
            gridDataOpenOrder.SelectionChanged += GridDataOpenOrder_SelectionChanged;
            // When the grid loses focus with a row selected, the selection is cleared, which
            // through SelectionChanged also sets CurrentOrderInfo to null.
            gridDataOpenOrder.LostFocus += (sender, e) => {
                if(gridDataOpenOrder.Items.Count > 0)
                {
                    if (gridDataOpenOrder.SelectedIndex >= 0)
                    {
                        gridDataOpenOrder.SelectedIndex = -1;
                    }                    
                }

            };
            // Column order here must match the order of _columnConfigsOpenOrder because
            // BuildDataRow writes cells by position.
            foreach (var item in _columnConfigsOpenOrder)
            {
                tableDataOpenOrder.Columns.Add(new DataColumn(item.Name, typeof(RowValue)));
            }

            // 右键
            gridDataOpenOrder.ContextMenu = new ContextMenu();

            AddRightButton("撤单", OpenOrderRightType.CancelOrder);
            AddRightButton("改价", OpenOrderRightType.ModifyPrice);
            AddRightButton("对价跟进", OpenOrderRightType.CptFollow);
            AddRightButton("排队跟进", OpenOrderRightType.LineFollow);
            AddRightButton("连续跟进", OpenOrderRightType.KeepFollow);
            AddRightButton("超价跟进", OpenOrderRightType.SuperFollow);
            AddRightButton("市价跟进", OpenOrderRightType.MarketFollow);
            AddRightButton("撤销所有挂单", OpenOrderRightType.CancelAllOrder);
            AddRightButton("刷新", OpenOrderRightType.Refresh);


            // Visibility is recomputed on each Loaded so it follows the current account and main
            // contract. Items are matched by header text: 连续跟进 is hidden for an IsMoNi account or
            // a GuZhi product, and 排队跟进 is hidden for a GuZhi product.
            gridDataOpenOrder.ContextMenu.Loaded += (sender, e) =>
            {
                foreach (var item in gridDataOpenOrder.ContextMenu.Items)
                {
                    var menu = item as MenuItem;
                    if (menu != null && menu.Header.ToString() == "连续跟进")
                    {
                        if (CompanyCollection.IsMoNi(TradeCallerManager.Main?.BrokerAccount) || UserManger.Current.MainCode.ProductClass == ProductClass.GuZhi)
                        {
                            menu.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            menu.Visibility = Visibility.Visible;
                        }

                    }
                    else if (menu != null && menu.Header.ToString() == "排队跟进")
                    {
                        if (UserManger.Current.MainCode.ProductClass == ProductClass.GuZhi)
                        {
                            menu.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            menu.Visibility = Visibility.Visible;
                        }

                    }
                }
            };
        }
        /// <summary>
        /// Toggles the label between 收起持仓 and 展开持仓 and the arrow icon, then tells the host which
        /// state was entered.
        /// </summary>
        private void StackExpand_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(lblExpand.Content.ToString() == "收起持仓")
            {
                lblExpand.Content = "展开持仓";
                lblIcon.Content = downArrow;
                IsExpandIconChanged?.Invoke(true);
            }
            else
            {
                lblExpand.Content = "收起持仓";
                lblIcon.Content = upArrow;
                IsExpandIconChanged?.Invoke(false);
            }
        }
        /// <summary>
        /// Tag holds the boxed enum value, which OpenOrderItem_Click casts back directly.
        /// </summary>
        private void AddRightButton(string text, OpenOrderRightType rightType)
        {
            MenuItem item = new MenuItem();
            item.Header = text;
            item.Tag = rightType;
            item.Click += new RoutedEventHandler(OpenOrderItem_Click);

            gridDataOpenOrder.ContextMenu.Items.Add(item);
        }

        /// <summary>
        /// Refresh and cancel-all work without a selection; every other item needs a selected row
        /// and then either goes to OpenOrderRightHandle or, for 改价, to the price dialog.
        /// </summary>
        private async void OpenOrderItem_Click(object sender, RoutedEventArgs e)
        {
            OpenOrderRightType rightType = (OpenOrderRightType)((MenuItem)sender).Tag;

            // Clears the grid and list at once; RefreshOpenOrder is async void, so the grid stays
            // empty until the fetch completes and FillOpenOrder runs.
            if (rightType == OpenOrderRightType.Refresh)
            {
                this.tableDataOpenOrder.Rows.Clear();
                ListOrderMsg?.Clear();
                this.RefreshOpenOrder();
                return;
            }

            // Same cancel-all as the button bar, but the error tip is shown without an anchor
            // element.
            if (rightType == OpenOrderRightType.CancelAllOrder)
            {
                var results = await OrderOperation.CancelAll(DataCenterManger.OrderCenter.GetOpenOrderInfos(TradeCallerManager.Main?.BrokerAccount).Where(r => r.Symbol == UserManger.Current.MainCode.InstrumentId).ToList());
                if (results.IsError)
                {
                    MessageShow.ShowTip(results.ErrorMsg, null, null, "确定");
                }
                return;
            }

            if (this.gridDataOpenOrder.SelectedIndex < 0)
            {
                return;
            }

            // Relies on the selected row index matching the index in ListOrderMsg.
            var order = this.ListOrderMsg[this.gridDataOpenOrder.SelectedIndex];
            switch (rightType)
            {
                case OpenOrderRightType.CancelOrder:
                case OpenOrderRightType.CptFollow:
                case OpenOrderRightType.LineFollow:
                case OpenOrderRightType.KeepFollow:
                case OpenOrderRightType.SuperFollow:
                case OpenOrderRightType.MarketFollow:
                    // The returned Task is not awaited; OpenOrderRightHandle shows its own error
                    // messages.
                    OpenOrderRightHandle(order, rightType);
                    break;
                case OpenOrderRightType.ModifyPrice:
                    ModifyPriceOrder(order);
                    break;
            }

        }

        /// <summary>
        /// Needs a quote for the contract to get the lower and upper price limits for the price
        /// dialog, shows that dialog modally and, on confirmation, resubmits the order as a limit
        /// order at the entered price.
        /// </summary>
        private void ModifyPriceOrder(OrderInfo order)
        {
            QuoteInfo quoteInfo = new QuoteInfo();
            if (!QuoteManager.Instance.GetQuoteInfo(order.Symbol, out quoteInfo))
            {
                MessageShow.ShowTip("获取行情失败：" + order.Symbol, null, null, "确定");
                return;
            }

            // One-line summary for the dialog, e.g. "<symbol> <side> <offset> 3手" for a 3-lot
            // order.
            var orderInfo = string.Format("{0} {1} {2} {3}手", order.Symbol, order.OrderSide.GetEnumDescription(), order.Offset.GetEnumDescription(), order.Quantity);
            // The stop-loss tip here is built with the main caller's account, whereas Button_Click
            // uses the order's own BrokerAccount.
            List<string> stopInReferPrice = StopLossOpenOperate.GetAutoStopTip(TradeCallerManager.Main.BrokerAccount, order);
            windowClosePrice = new TwoBtnPriceSetWidget(orderInfo, order.Price, quoteInfo.LowerLimitPx, quoteInfo.UpperLimitPx, order.Symbol, stopInReferPrice); ;
            windowPriceSet = new TradeWindow(false)
            {
                Width = 304,
                MinHeight = 194,
                Content = windowClosePrice,
                SizeToContent = SizeToContent.Height,
            };
            windowPriceSet.ResizeMode = ResizeMode.NoResize;
            // WindowLoaded sets the title and hides the maximize and minimize buttons once the
            // window has loaded.
            windowPriceSet.Loaded += new RoutedEventHandler(WindowLoaded);

            windowPriceSet.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // ShowDialog blocks until the window closes; a false or null result means no change is
            // sent.
            bool? dlgResule = windowPriceSet.ShowDialog();
            if (!(dlgResule == true))
            {
                return;
            }

            // curPrice reaches OrderOperation.OrderFollow as the limit price for the ModifyPrice
            // case.
            OpenOrderRightHandle(order, OpenOrderRightType.ModifyPrice, curPrice: windowClosePrice.SettedPrice);
        }

        /// <summary>
        /// Fetches all orders from the main trade caller. Only error 10005 is shown to the user;
        /// other errors return silently and leave the grid as it is. Null data counts as no orders,
        /// so the grid is cleared. The rest is filtered to open orders of the main contract, sorted
        /// with OrderByTime and passed to FillOpenOrder.
        /// </summary>
        private async void RefreshOpenOrder()
        {
            var order = await TradeCallerManager.Main.GetOrderInfo();
            if (order.IsError)
            {
                if (order.ErrorNo == 10005)
                {
                    MessageShow.ShowTip(order.ErrorMsg, null, null, "确定");
                }
                return;
            }
            var orders = order.Data;
            if (orders == null)
            {
                orders = new List<OrderInfo>();
            }

            var orderOrigin = new List<OrderInfo>();
            foreach (var orderinfo in orders)
            {
                if (orderinfo.IsOpen())
                {
                    orderOrigin.Add(orderinfo);
                }
            }

            var listOrderMsg = orderOrigin.Where(r => r.Symbol == UserManger.Current.MainCode.InstrumentId).ToList().OrderByTime();

            FillOpenOrder(listOrderMsg);

        }

        /// <summary>
        /// Hit-tests the double-click position, walks up to the enclosing DataGridRow and its
        /// DataRowView, and looks up the order by ID. Clicks outside a row, such as on a header or
        /// empty space, return early. The user then confirms a cancel.
        /// </summary>
        private void OnDoubleClickCloseOpenOrder(object sender, MouseButtonEventArgs e)
        {
            var point = e.GetPosition(this.gridDataOpenOrder);
            var element = this.gridDataOpenOrder.InputHitTest(point);
            if (element == null || !(element is DependencyObject))
            {
                return;
            }

            var parentRow = (element as FrameworkElement).get_nearest_parent_with_type<DataGridRow>();
            if (parentRow == null)
            {
                return;
            }

            DataRow row = (parentRow.Item as DataRowView).Row;
            if (row == null)
            {
                return;
            }

            // Finds the order by the hidden 编号 value rather than by row index.
            var closeOrder = ToOpenOrder(row);
            List<string> strMessage = new List<string>() { closeOrder.Symbol, "初始价格", closeOrder.Price.ToString(), closeOrder.Quantity.ToString(), "手" };

            // Unlike the button bar, this confirmation has no anchor element and never appends
            // stop-loss tips.
            bool bConfirm = MessageShow.QuesionAction("撤单", strMessage);
            if (!bConfirm)
            {
                return;
            }
            OpenOrderBtnHandle(closeOrder, OpenOrderBtnType.CancelOrder);

        }

        /// <summary>
        /// Returns the order in ListOrderMsg whose OrderID equals the row's 编号 cell, or null when
        /// the row is null, the list is null, no order matches or reading the row throws.
        /// </summary>
        private OrderInfo ToOpenOrder(DataRow row)
        {
            if (row == null)
            {
                return null;
            }

            OrderInfo order = new OrderInfo();
            try
            {
                string orderId = row["编号"].ToString();
                order = ListOrderMsg?.Where((r) =>
                {
                    return r.OrderID == orderId;

                })?.FirstOrDefault();

            }
            catch
            {
                order = null;
            }
            return order;
        }

        /// <summary>
        /// Public entry point for a new order list. The product-dependent buttons are updated
        /// first, then the list is replaced and the table cleared. For null input the grid stays
        /// empty and ListOrderMsg stays null. Rows are then written in list order so indices stay
        /// aligned, and the first row is selected so CurrentOrderInfo is set through
        /// SelectionChanged.
        /// </summary>
        public void FillOpenOrder(List<OrderInfo> listOrderMsg)
        {
            ChangeUIByProduct(UserManger.Current.MainCode.ProductClass);
            ListOrderMsg = listOrderMsg;
            tableDataOpenOrder.Clear();
            if (ListOrderMsg == null)
            {
                return;
            }

            List<Dictionary<string, object>> dicList = new List<Dictionary<string, object>>();
            foreach (var orderMsg in ListOrderMsg)
            {
                Dictionary<string, object> dic = BuildOpenOrder(orderMsg);
                dicList.Add(dic);
            }
            foreach (var dic in dicList)
            {
                DataRow newRow = tableDataOpenOrder.Rows.Add();
                BuildDataRow(newRow, dic, _columnConfigsOpenOrder);
            }

            gridDataOpenOrder.SelectedIndex = 0;
        }

        /// <summary>
        /// Finds the shown order with the same OrderID and rewrites only its table row at the same
        /// index with the new values. The entry in ListOrderMsg is not replaced. An order that is
        /// not listed is ignored, and new orders are not added.
        /// </summary>
        public void UpdateOpenOrder(OrderInfo order)
        {
            try
            {
                var orderDetail = ListOrderMsg?.Where((r) => r.OrderID == order.OrderID)?.FirstOrDefault();
                if (orderDetail != null)
                {
                    int indexOf = ListOrderMsg.IndexOf(orderDetail);
                    DataRow row = this.tableDataOpenOrder.Rows[indexOf];
                    Dictionary<string, object> dic = BuildOpenOrder(order);
                    BuildDataRow(row, dic, _columnConfigsOpenOrder);
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Runs the action chosen in the context menu and shows the error text when ErrorNo is
        /// nonzero. The follow variants differ only in the OrderType and label passed to
        /// OrderOperation.OrderFollow; ModifyPrice sends a limit order at curPrice.
        /// </summary>
        private async Task OpenOrderRightHandle(OrderInfo order, OpenOrderRightType btnType, double curPrice = double.NaN)
        {
            ResultInfo result = new ResultInfo();
            switch (btnType)
            {
                case OpenOrderRightType.CancelOrder:
                    result = await OrderOperation.CancelOrder(order);
                    break;
                case OpenOrderRightType.CptFollow:
                    result = await OrderOperation.OrderFollow(order, OrderType.Cpt, "对价跟");
                    break;
                case OpenOrderRightType.LineFollow:
                    result = await OrderOperation.OrderFollow(order, OrderType.Line, "排队跟");
                    break;
                case OpenOrderRightType.MarketFollow:
                    result = await OrderOperation.OrderFollow(order, OrderType.Market, "市价跟");
                    break;
                case OpenOrderRightType.ModifyPrice:
                    result = await OrderOperation.OrderFollow(order, OrderType.Limit, "限价", price: curPrice);
                    break;
                case OpenOrderRightType.KeepFollow:
                    // Continuous follow is refused for orders in the WaitOpen, Canceled or Excuted
                    // state, with a tip and no request sent.
                    if (order.Status == OrderStatus.WaitOpen || order.Status == OrderStatus.Canceled || order.Status == OrderStatus.Excuted)
                    {
                        MessageShow.ShowTip("当前委托状态不支持连续追", null, null, "确定");
                        return;
                    }

                    // If the FollowingPrice setting reads 市价, continuous follow becomes a single
                    // market follow. Any other value, including the "true" default for a missing
                    // key, runs OrderOperation.KeepFollow.
                    if (SettingManager.Instance.GetValue(ConfigureKeys.FollowingPrice, "true", true) == "市价")
                    {
                        result = await OrderOperation.OrderFollow(order, OrderType.Market, "市价跟");
                    }
                    else
                    {
                        result = await OrderOperation.KeepFollow(order);
                    }
                    break;
                case OpenOrderRightType.SuperFollow:
                    result = await OrderOperation.SuperFollowHandle(order);
                    break;
            }
            if (result.ErrorNo != 0)
            {
                MessageShow.ShowTip(result.ErrorMsg, null, null, "确定");
            }
            else if (result.ErrorNo == 100)
            {
                this.RefreshOpenOrder();
            }
        }

        /// <summary>
        /// Runs the action chosen in the button bar or by double-click. KeepFollow is called here
        /// without the status check that OpenOrderRightHandle applies.
        /// </summary>
        private async void OpenOrderBtnHandle(OrderInfo order, OpenOrderBtnType btnType)
        {
            ResultInfo result = new ResultInfo();

            switch (btnType)
            {
                case OpenOrderBtnType.CancelOrder:
                    result = await OrderOperation.CancelOrder(order);
                    break;
                case OpenOrderBtnType.CptFollow:
                    result = await OrderOperation.OrderFollow(order, OrderType.Cpt, "对价跟");
                    break;
                case OpenOrderBtnType.LineFollow:
                    result = await OrderOperation.OrderFollow(order, OrderType.Line, "排队跟");
                    break;
                case OpenOrderBtnType.KeepFollow:
                    result = await OrderOperation.KeepFollow(order);
                    break;
                case OpenOrderBtnType.MarketFollow:
                    result = await OrderOperation.OrderFollow(order, OrderType.Market, "市价跟");
                    break;
            }

            if (result.ErrorNo != 0)
            {
                MessageShow.ShowTip(result.ErrorMsg, null, null, "确定");
            }
        }

        /// <summary>
        /// Keeps CurrentOrderInfo in step with the grid, including clearing it when the selection
        /// is removed.
        /// </summary>
        private void GridDataOpenOrder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentOrderInfo = GetSelectedOrder();
        }

        /// <summary>
        /// Maps the selected row index to ListOrderMsg. With no list, no selection or an index past
        /// the end it returns null; e.g. with 3 orders, index 3 returns null.
        /// </summary>
        private OrderInfo GetSelectedOrder()
        {
            if (ListOrderMsg == null)
            {
                return null;
            }
            var index = gridDataOpenOrder.SelectedIndex;
            if (index < 0 || index > ListOrderMsg.Count - 1)
            {
                return null;
            }
            var orderInfo = ListOrderMsg[index];
            return orderInfo;


        }
        /// <summary>
        /// Keys match the column config names so BuildDataRow can find each value. The time is
        /// formatted as HH:mm:ss, enum fields use their description text, and price and quantity
        /// stay numeric for later formatting.
        /// </summary>
        private Dictionary<string, object> BuildOpenOrder(OrderInfo orderMsg)
        {
            if (orderMsg == null)
            {
                return null;
            }

            return new Dictionary<string, object>()
            {
                {"时间",  orderMsg.OrderTime.ToString("HH:mm:ss") },
                {"合约",  orderMsg.Symbol },
                {"状态",  orderMsg.Status.GetEnumDescription() },
                {"买卖",  orderMsg.OrderSide.GetEnumDescription() },
                {"开平",  orderMsg.Offset.GetEnumDescription() },
                {"委托价",  orderMsg.Price },
                {"委托量",  orderMsg.Quantity },
                {"编号",  orderMsg.OrderID },
            };
        }

        /// <summary>
        /// Writes cells by column position. The index advances for every config even when the
        /// dictionary lacks that key, so a missing value leaves its cell unset instead of shifting
        /// the later cells. String cells take a colour from GetBrushKeyForStr, Number cells use C1,
        /// and Preceise cells are rounded to three decimals (e.g. 3521.12345 becomes 3521.123),
        /// coloured by sign only when the config's ColorType is RiseByZero.
        /// </summary>
        private void BuildDataRow(DataRow row, Dictionary<string, object> dic, ColumnConfig[] _columnConfigs)
        {
            int index = 0;
            foreach (var item in _columnConfigs)
            {
                string colorKey = BrushKeys.C1;
                object value;
                if (dic.TryGetValue(item.Name, out value))
                {
                    if (item.ColumnType == ColumnType.String)
                    {
                        row[index] = new RowValue(value.ToString(), GetBrushKeyForStr(item.Name, value.ToString()));
                    }
                    else if (item.ColumnType == ColumnType.Number)
                    {
                        row[index] = new RowValue(value.ToString(), colorKey);
                    }
                    else if (item.ColumnType == ColumnType.Preceise)
                    {
                        double temValue = Convert.ToDouble(value);
                        if (item.ColorType == ColumnColorType.RiseByZero)
                        {
                            if (temValue > 0)
                            {
                                colorKey = BrushKeys.DataRise;
                            }
                            else if (temValue < 0)
                            {
                                colorKey = BrushKeys.DataFall;
                            }
                        }
                        row[index] = new RowValue(Math.Round(temValue, 3), colorKey);
                    }
                }
                index++;
            }
        }
        /// <summary>
        /// Chooses a brush key from the column name and text: 买 or 多 map to DataRise, 卖 or 空 map to
        /// DataFall, and every other case maps to C1.
        /// </summary>
        private string GetBrushKeyForStr(string key, string value)
        {
            string colorKey = BrushKeys.C1;
            if (key == "多空")
            {
                if (value == "多")
                {
                    colorKey = BrushKeys.DataRise;
                }
                else if (value == "空")
                {
                    colorKey = BrushKeys.DataFall;
                }
            }
            else if (key == "买卖")
            {
                if (value == "买")
                {
                    colorKey = BrushKeys.DataRise;
                }
                else if (value == "卖")
                {
                    colorKey = BrushKeys.DataFall;
                }
            }
            return colorKey;
        }
        /// <summary>
        /// One-shot Loaded handler. The title and hidden buttons are applied only when the window
        /// has content. It then unsubscribes itself; removing a new delegate works because
        /// delegates with the same target and method compare equal.
        /// </summary>
        private void WindowLoaded(object obj, EventArgs e)
        {
            TradeWindow customWin = obj as TradeWindow;
            if (customWin.Content != null)
            {
                customWin.SetTitleContent("操作确认");
                customWin.Title = "操作确认";
                customWin.MaximizeButton.Visibility = Visibility.Collapsed;
                customWin.MinimizeButton.Visibility = Visibility.Collapsed;
            }
            customWin.Loaded -= new RoutedEventHandler(this.WindowLoaded);
        }
    }
}
