/*
 * Shows the positions of the current main instrument in a read-only DataGrid and sends close and
 * reverse orders for them. The grid is bound to a DataTable whose columns and cell formats come
 * from a static column-config array, and each cell holds a RowValue with a display value and a
 * brush key. FillPosition either updates rows in place or rebuilds the table, and it keeps
 * ListPositionInfo in the same order as the table rows. The context menu and the double-click
 * handler depend on that order to find the PositionInfo behind a row. Context-menu items carry a
 * PositionRightType tag: PositionItem_Click routes it, through optional dialogs, to
 * PositionRightHandle, which picks an order type and calls PositionOperation or BackHandOperate. A
 * settings notification rebinds the grid so its columns are generated again with the current
 * alignment setting.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Privotec.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Privotec.Util;
using Privotec.Sdk;
using Jalsavan.Sdk;
using Privotec.CompositeControl;
using Privotec.UI.Controls;
namespace Flight.FutureTrader.TradeToolBar
{
    public class PositionWidget : UserControl
    {
        /// <summary>
        /// Host window for the set-price dialog; ModifyPriceClosePosition creates a new one on each
        /// call, and this field keeps the latest one.
        /// </summary>
        TradeWindow? windowPriceSet;
        /// <summary>
        /// 待平价设置窗口
        /// </summary>
        TwoBtnPriceSetWidget? windowClosePrice;
        /// <summary>
        /// Kept in the same order as tableDataPosition rows, so row i shows entry i. FillPosition
        /// stores the caller's list reference, not a copy, so the Clear during a refresh empties
        /// that same list. It is null until the first fill.
        /// </summary>
        private List<PositionInfo>? ListPositionInfo { get; set; }

        /// <summary>
        /// When true, the side column's text alignment comes from the cell value through
        /// TextAlignmentConvert instead of the fixed alignment. It is read in InitDataGridPosition
        /// and again in OnSetPositionDissection.
        /// </summary>
        private bool isUpdatePositionDissection = true;

        /// <summary>
        /// Removing the handler before adding it keeps at most one subscription of this handler for
        /// this instance on the NotifyCommands singleton.
        /// </summary>
        public PositionWidget()
        {
            // Starts collapsed; OnVisibleChanged gives the parent grid row space only once the
            // widget is shown.
            this.Visibility = Visibility.Collapsed;
            this.InitDataGridPosition();
            this.Content = gridDataPosition;

            this.IsVisibleChanged += OnVisibleChanged;

            NotifyCommands.Instance.OnSetPositionDissection -= OnSetPositionDissection;
            NotifyCommands.Instance.OnSetPositionDissection += OnSetPositionDissection;
        }

        /// <summary>
        /// Resizes the third row (index 2) of the nearest parent Grid: star height while visible,
        /// so the row takes the remaining space, and auto height while hidden, so it collapses to
        /// zero. The parent grid must have at least three row definitions.
        /// </summary>
        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var grid = this.get_nearest_parent_with_type<Grid>();
            if (grid != null)
            {
                if (Visibility == Visibility.Visible)
                {
                    grid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    grid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Auto);
                }
            }
        }

        /// <summary>
        /// The order of this array sets the DataTable column order, and BuildDataRow writes cells
        /// by that same index. Each Name is used three ways: as the DataTable column name, as the
        /// key in the BuildPosition dictionary, and as the lookup key in AutoGeneratingColumn.
        /// Columns of type Preceise are converted to double and rounded. The RiseByZero column is
        /// coloured by its sign.
        /// </summary>
        private static readonly ColumnConfig[] _columnConfigsPosition = new ColumnConfig[]
        {
           new ColumnConfig(){ Name = "合约号", Width = 80, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left},
           new ColumnConfig(){ Name = "多空", Width = 50, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Center},
           new ColumnConfig(){ Name = "手数", Width = 60, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Right},
           new ColumnConfig(){ Name = "可用", Width = 70, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Right},
           new ColumnConfig(){ Name = "开仓均价", Width = 80, ColumnType = ColumnType.Preceise, Horizontal = HorizontalAlignment.Right},
           new ColumnConfig(){ Name = "逐笔浮盈", Width = 90, ColumnType = ColumnType.Preceise,ColorType= ColumnColorType.RiseByZero, Horizontal = HorizontalAlignment.Right},
        };
        DataGrid gridDataPosition = new DataGrid() { MinHeight = 110, Margin = new Thickness(0, 0, 0, 0) };
        DataTable tableDataPosition = new DataTable();
        /// <summary>
        /// The setting must be read and the AutoGeneratingColumn handler attached before columns
        /// are generated, because the handler reads isUpdatePositionDissection for every column.
        /// </summary>
        void InitDataGridPosition()
        {
            gridDataPosition.RowHeight = 26;
            gridDataPosition.IsReadOnly = true;
            gridDataPosition.ClipboardCopyMode = DataGridClipboardCopyMode.None;

            gridDataPosition.AutoGenerateColumns = true;
            gridDataPosition.SelectionMode = DataGridSelectionMode.Single;

            gridDataPosition.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            gridDataPosition.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            gridDataPosition.CanUserSortColumns = false;

            gridDataPosition.MouseDoubleClick += OnDoubleClickClosePosition;

            this.isUpdatePositionDissection = SettingManager.Instance.GetValue(ConfigureKeys.PositionDissection, "true", true) == "true";
            // Replaces each column the grid would generate with a DataGridTextColumn built from
            // the ColumnConfig whose Name equals the property name.
            gridDataPosition.AutoGeneratingColumn += (sender, e) =>
            {
                // The property name is the DataTable column name, and every table column is
                // created from this same array.
                var columnConfig = _columnConfigsPosition.Where(item => item.Name == e.PropertyName).ToArray()[0];

                DataGridTextColumn dataGridColumn = new DataGridTextColumn();

                // This column's foreground setter is added to the style returned by
                // Theme.MakeCellStyleCopy.
                var cellStyle = Theme.MakeCellStyleCopy();

                var elementStyle = new Style(typeof(TextBlock));
                elementStyle.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));

                // Binds to the cell's RowValue by column name.
                var textAlignmentBinding = new Binding(e.PropertyName);

                dataGridColumn.Binding = textAlignmentBinding;

                DataGridColumnHeader dgHeader = new DataGridColumnHeader();
                dgHeader.SetValue(DataGridColumnHeader.HorizontalContentAlignmentProperty, columnConfig.Horizontal);
                dgHeader.Content = e.PropertyName;
                dataGridColumn.Header = dgHeader;
                dgHeader.SetValue(DataGridColumnHeader.BorderThicknessProperty, new Thickness(1));
                // Only the side column, and only while the setting is on, gets its alignment from
                // the bound value. Every other column falls back to its config: Left gives left
                // text and left header padding, and any other value gives right alignment. For
                // example, the side column is configured as Center, so with the setting off it is
                // right-aligned with 6 units of right header padding.
                if (isUpdatePositionDissection && e.PropertyName.ToString().Equals("多空"))
                {
                    var textAlignmentBinding2 = new Binding(e.PropertyName);
                    var textAlignmentConvert = new TextAlignmentConvert();
                    textAlignmentBinding2.Converter = textAlignmentConvert;
                    elementStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, textAlignmentBinding2));

                }
                else
                {
                    if (columnConfig.Horizontal == HorizontalAlignment.Left)
                    {
                        elementStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
                        dgHeader.SetValue(DataGridColumnHeader.PaddingProperty, new Thickness(6, 0, 0, 0));
                    }
                    else
                    {
                        elementStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                        dgHeader.SetValue(DataGridColumnHeader.PaddingProperty, new Thickness(0, 0, 6, 0));
                    }
                }
                // Every column gets 6 units of padding on both sides, in addition to the header
                // padding chosen above.
                elementStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(6, 0, 6, 0)));
                // Foreground is bound through TableValueConvert. The converter receives the cell's
                // RowValue, which carries the brush key chosen in BuildDataRow.
                var multiTrigger = new Binding(e.PropertyName);
                multiTrigger.Converter = new TableValueConvert() { long_id = 1 };
                cellStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, multiTrigger));

                dataGridColumn.Width = columnConfig.Width;
                dataGridColumn.Visibility = columnConfig.Visibility;
                dataGridColumn.CellStyle = cellStyle;
                dataGridColumn.ElementStyle = elementStyle;

                e.Column = dataGridColumn;
            };

            // The grid is bound to the DataTable's default view; FillPosition and UpdatePosition
            // change only the table, and the view shows those changes.
            gridDataPosition.ItemsSource = tableDataPosition.DefaultView;
            gridDataPosition.SelectionChanged += GridDataPosition_SelectionChanged;
            // Clears the selection when the grid loses focus. After that, the row-based menu
            // actions see SelectedIndex -1 and do nothing until a row is selected again.
            gridDataPosition.LostFocus += (sender, e) =>
            {
                if (gridDataPosition.Items.Count > 0 && gridDataPosition.SelectedIndex >= 0)
                {
                    gridDataPosition.SelectedIndex = -1;
                }
            };

            // One column per config, in config order, each typed RowValue to match what
            // BuildDataRow stores.
            foreach (var config in _columnConfigsPosition)
            {
                tableDataPosition.Columns.Add(new DataColumn(config.Name, typeof(RowValue)));
            }

            // Each menu item's Tag holds its PositionRightType, and PositionItem_Click reads it
            // back. A separator divides the close actions from the reverse and account actions.
            gridDataPosition.ContextMenu = new ContextMenu();
            AddRightButton("对价平仓", PositionRightType.CptClose);
            AddRightButton("超价平仓", PositionRightType.OverClose);
            AddRightButton("市价平仓", PositionRightType.MktClose);
            AddRightButton("指定价平仓", PositionRightType.ModifyPrice);
            AddRightButton("平上海老仓", PositionRightType.OldShangHaiClose);
            gridDataPosition.ContextMenu.Items.Add(new Separator());
            AddRightButton("反手", PositionRightType.BackHand);
            AddRightButton("超价反手", PositionRightType.OverBackHand);
            AddRightButton("市价反手", PositionRightType.MktBackHand);
            AddRightButton("撤平仓单+账户清仓", PositionRightType.CloseAll);
            AddRightButton("刷新", PositionRightType.Refresh);

        }

        void AddRightButton(string text, PositionRightType rightType)
        {
            var positionMenu = new MenuItem();
            positionMenu.Header = text;
            positionMenu.Tag = rightType;
            positionMenu.Click += PositionItem_Click;
            gridDataPosition.ContextMenu.Items.Add(positionMenu);
        }
        /// <summary>
        /// Refresh and CloseAll do not need a selected row. Every other action turns SelectedIndex
        /// into a PositionInfo by list index, which relies on ListPositionInfo matching the row
        /// order.
        /// </summary>
        async void PositionItem_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            PositionRightType rightType = (PositionRightType)(item.Tag);

            if (rightType == PositionRightType.Refresh)
            {
                // Empties both the table and the list before reloading, so RefreshPosition's
                // FillPosition call starts from nothing.
                tableDataPosition.Rows.Clear();
                ListPositionInfo?.Clear();
                RefreshPosition();
                return;
            }
            if (rightType == PositionRightType.CloseAll)
            {
                // Only this branch awaits PositionRightHandle. The other branches start it without
                // awaiting, so this handler returns before those orders complete.
                await PositionRightHandle(rightType);
                return;
            }
            int index = gridDataPosition.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            PositionInfo? info = ListPositionInfo[index];

            switch (rightType)
            {
                case PositionRightType.ModifyPrice:
                    {
                        ModifyPriceClosePosition(info);
                        break;
                    }
                case PositionRightType.CptClose:
                case PositionRightType.OverClose:
                case PositionRightType.MktClose:
                case PositionRightType.OldShangHaiClose:
                    {
                        PositionRightHandle(rightType, info);
                        break;
                    }
                case PositionRightType.BackHand:
                case PositionRightType.OverBackHand:
                case PositionRightType.MktBackHand:
                    {
                        if (info == null)
                        {
                            MessageShow.ShowTip("未选中持仓");
                            return;
                        }
                        // Reverse volume defaults to the available quantity. For example, 5 held
                        // with 2 frozen gives 3.
                        int backVolumn = info.Position - info.Frozen;

                        // With confirmation on, BackHandWindow shows the main code and the default
                        // volume and returns the volume the user entered. With it off, the
                        // available quantity is sent directly.
                        if (SettingManager.Instance.GetValue(ConfigureKeys.BackHandConfirm, "true", true) == "true")
                        {
                            var back = new BackHandWindow(TradeCallerManager.Main?.BrokerAccount, UserManger.Current.MainCode.DisplayCode, backVolumn, info.PosSide);
                            back.Owner = Application.Current.MainWindow;
                            var show = back.ShowDialog();
                            // ShowDialog returns a nullable bool; only an explicit false cancels,
                            // and a null result carries on.
                            if (show == false)
                            {
                                return;
                            }
                            backVolumn = back.Volume;
                            if (backVolumn <= 0)
                            {
                                MessageShow.ShowTip("反手数量必须大于0!");
                                return;
                            }
                        }
                        // A NaN price is passed; PositionRightHandle works out an over price
                        // itself for the order types that need one.
                        PositionRightHandle(rightType, info, Double.NaN, backVolumn);
                        break;
                    }

                default:
                    break;
            }
        }
        /// <summary>
        /// Gets the symbol's quote, then opens a price dialog seeded with the last price and the
        /// lower and upper limit prices. On OK it sends a limit close at the price the user set.
        /// The title shows the available quantity, Position minus Frozen.
        /// </summary>
        void ModifyPriceClosePosition(PositionInfo position)
        {
            try
            {
                // Without a quote there is no seed price or limit range for the dialog, so it
                // stops with a tip.
                if (!QuoteManager.Instance.GetQuoteInfo(position.Symbol, out QuoteInfo? quote))
                {
                    MessageShow.ShowTip("获取行情失败：" + position.Symbol);
                    return;
                }
                int closeVolumn = position.Position - position.Frozen;
                string? title = string.Format("对{0}的{1}头持仓，平掉{2}手", position.Symbol, position.PosSide == PosSide.Long ? "多" : "空", closeVolumn);
                windowClosePrice = new TwoBtnPriceSetWidget(title, quote.LastPrice, quote.LowerLimitPx, quote.UpperLimitPx, position.Symbol);
                windowPriceSet = new TradeWindow(false) { Width = 304, Height = 194 ,Content = windowClosePrice};
                // WindowLoaded sets the confirmation title and hides the window buttons once the
                // window is loaded.
                windowPriceSet.Loaded += WindowLoaded;
                windowPriceSet.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                windowPriceSet.ResizeMode = ResizeMode.NoResize;
                var ret = windowPriceSet.ShowDialog();
                // Both false and null count as cancel here.
                if (ret != true)
                {
                    return;
                }
               PositionRightHandle(PositionRightType.ModifyPrice, position, windowClosePrice.SettedPrice);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Runs once per window because it detaches itself. It sets the confirmation title and
        /// hides the maximize and minimize buttons only when the window has content.
        /// </summary>
        private void WindowLoaded(object obj, EventArgs e)
        {
            var tradeWindow = obj as TradeWindow;
            if (tradeWindow.Content != null)
            {
                tradeWindow.SetTitleContent("操作确认");
                tradeWindow.Title = "操作确认";
                tradeWindow.MaximizeButton.Visibility = Visibility.Collapsed;
                tradeWindow.MinimizeButton.Visibility = Visibility.Collapsed;
            }
            tradeWindow.Loaded -= WindowLoaded;
        }
        /// <summary>
        /// Double-click fast close, enabled by a setting. It hit-tests the click point up to its
        /// DataGridRow and finds the PositionInfo by symbol and side instead of by index. It can
        /// ask for confirmation, then closes with the default close order type.
        /// </summary>
        async void OnDoubleClickClosePosition(object sender, MouseButtonEventArgs e)
        {
            if (SettingManager.Instance.GetValue(ConfigureKeys.ThreeKeyDoubleClickFastClose, "true", true) != "true")
            {
                return;
            }
            var point = e.GetPosition(gridDataPosition);
            // A double-click on a header or on empty space finds no DataGridRow and returns
            // without action.
            if (gridDataPosition.InputHitTest(point) is IInputElement input && input is DependencyObject dependency)
            {
                var row = (dependency as FrameworkElement).get_nearest_parent_with_type<DataGridRow>();
                if (row == null)
                {
                    return;
                }
                var view = row.Item as DataRowView;
                var rowRaw = view.Row;
                if (rowRaw == null)
                {
                    return;
                }
                // A null result means no list entry matched the row's symbol and side.
                var position = ToPositionInfo(rowRaw);
                if (position == null)
                {
                    MessageShow.ShowTip("未选中持仓");
                    return;
                }
                //是否开启提示全部平仓
                if (SettingManager.Instance.GetValue(ConfigureKeys.DoubleCllickOp, "true", true) == "true")
                {
                    // The prompt uses the first character of the side's enum description.
                    if (!MessageShow.ShowWarn($"要对{position.Symbol}的{position.PosSide.GetEnumDescription().First()}持仓进行全部平仓操作吗？"))
                    {
                        return;
                    }
                }

                // The order type comes from the DefaultCloseOrderPrice setting, not from the menu
                // choices.
                var orderType = SettingHelpers.GetPriceOrderType(ConfigureKeys.DefaultCloseOrderPrice);
                var ret = await PositionOperation.ClosePositionAsync(position, 1, orderType);
                if (ret.IsError)
                {
                    MessageShow.ShowTip(ret.ErrorMsg);
                }
            }
        }
        /// <summary>
        /// Maps the action type to an order type and an order call. A null position is accepted
        /// only for CloseAll. Any failed ResultInfo is shown as a tip. modifyPrice and backVolumn
        /// matter only for the price-based and reverse actions.
        /// </summary>
        async Task PositionRightHandle(PositionRightType rightType, PositionInfo?position = null, double modifyPrice=Double.NaN,int backVolumn=0)
        {
            if (position == null && rightType != PositionRightType.CloseAll)
            {
                MessageShow.ShowTip("未选中持仓");
                return;
            }

            OrderType type = OrderType.Limit;
            ResultInfo result = new ResultInfo();
            // The code is built only when there is a position; the over-price lookups for the
            // reverse actions use it.
            Code_F? code=null;
            if (position != null)
            {
                code = new Code_F(position.Symbol);
            }
            switch (rightType)
            {
                case PositionRightType.CptClose:
                    {
                        type = OrderType.Cpt;
                        result = await PositionOperation.ClosePositionAsync(position, 1, type);
                        break;
                    }
                case PositionRightType.MktClose:
                    {
                        type = OrderType.Market;
                        result = await PositionOperation.ClosePositionAsync(position, 1, type);
                        break;
                    }
                case PositionRightType.OverClose:
                    {
                        type = OrderType.LimitOver;
                        // When called from the menu, modifyPrice is still NaN here.
                        result = await PositionOperation.ClosePositionAsync(position, 1, type, modifyPrice);
                        break;
                    }
                case PositionRightType.OldShangHaiClose:
                    {
                        type = OrderType.Cpt;
                        // The old-Shanghai close uses its own call with an opponent-price order
                        // type.
                        result = await PositionOperation.CloseSHFEPositionAsync(position, type);
                        break;
                    }
                case PositionRightType.ModifyPrice:
                    {
                        type = OrderType.Limit;
                        result = await PositionOperation.ClosePositionAsync(position, 1, type, modifyPrice);
                        break;
                    }
                case PositionRightType.BackHand:
                    {
                        // The order type comes from a setting. Only LimitOver computes an over
                        // price; any other type keeps the modifyPrice passed in, which is NaN from
                        // the menu.
                        type =SettingHelpers.GetPriceOrderType(ConfigureKeys.BackhandOrderType);
                        if (type== OrderType.LimitOver)
                        {
                            modifyPrice = TradeHelper.GetOverPrice(code, position.PosSide);
                        }
                        result = await BackHandOperate.SendBackHandOrder(TradeCallerManager.Main?.BrokerAccount, position, backVolumn, type, modifyPrice);
                        break;
                    }
                case PositionRightType.OverBackHand:
                    {
                        // Always computes the over price for the position's side and sends it as a
                        // plain limit order at that price.
                        modifyPrice = TradeHelper.GetOverPrice(code, position.PosSide);
                        result = await BackHandOperate.SendBackHandOrder(TradeCallerManager.Main?.BrokerAccount, position, backVolumn, OrderType.Limit, modifyPrice);
                        break;
                    }
                case PositionRightType.MktBackHand:
                    {
                        type = OrderType.Market;
                        // A market reverse order is sent without a price argument.
                        result = await BackHandOperate.SendBackHandOrder(TradeCallerManager.Main?.BrokerAccount, position, backVolumn, type);
                        break;
                    }
                case PositionRightType.CloseAll:
                    {
                        // Closes by the main code's InstrumentId with the main account, whatever
                        // row is selected.
                        result = await PositionOperation.CloseBySymbolAsync(UserManger.Current.MainCode.InstrumentId, TradeCallerManager.Main?.BrokerAccount);
                        break;
                    }
                default:
                    break;
            }
            // The default branch leaves the new ResultInfo unchanged.
            if (result.IsError)
            {
                MessageShow.ShowTip(result.ErrorMsg);
                return;
            }
        }
        /// <summary>
        /// Rebuilds a row's key from the symbol cell and the side cell, then returns the first list
        /// entry with that symbol and side. It returns null when the list is null or nothing
        /// matches.
        /// </summary>
        private PositionInfo? ToPositionInfo(DataRow row)
        {
            if (row == null)
            {
                return null;
            }

            PositionInfo? ret = new PositionInfo();
            try
            {
                string symbol = row["合约号"].ToString();
                // Only text equal to the first character of Short's description maps to Short; any
                // other text, including empty, maps to Long.
                PosSide posSide = row["多空"].ToString() == PosSide.Short.GetEnumDescription().First().ToString() ? PosSide.Short : PosSide.Long;
                ret = ListPositionInfo?.Where(r => r.Symbol == symbol && r.PosSide == posSide).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        public void FillPosition(List<PositionInfo>? listPosition, bool isUpdate = false)
        {
            // The in-place update path needs three things: isUpdate is set, the incoming list is
            // no longer than the current one, and at least one symbol is shared. For example, with
            // 3 current rows and 2 incoming that share a symbol, the 2 matching rows are updated
            // and the third row stays. If the list grows, no symbol is shared, or an incoming
            // position has no current match by symbol and side, the whole table is rebuilt.
            if (listPosition?.Count <= ListPositionInfo?.Count && isUpdate)
            {
                // Reaching this point means both lists were non-null, because a lifted <= with a
                // null operand is false. So a first fill, or a null list on either side, always
                // takes the rebuild path.
                var listIncome = listPosition.Select(r => r.Symbol);
                var intersection = ListPositionInfo.Select(r => r.Symbol).Intersect(listIncome);
                // Intersect never returns null, so Any decides the shared-symbol check. Null
                // entries pass the All check, and UpdatePosition skips them.
                if (intersection != null && intersection.Any()
                    && listPosition.All(p => p == null || ListPositionInfo.Any(r => r.Symbol == p.Symbol && r.PosSide == p.PosSide)))
                {
                    foreach (var position in listPosition)
                    {
                        this.UpdatePosition(position);
                    }
                    return;
                }
            }

            // Rebuild path: clear the rows, store the new list, add one row per position in list
            // order, which keeps rows and list aligned, then select the first row.
            tableDataPosition.Clear();
            this.ListPositionInfo = listPosition;
            if (ListPositionInfo == null)
            {
                return;
            }
            List<Dictionary<string, object>> positionDatas = new List<Dictionary<string, object>>();
            foreach (var position in ListPositionInfo)
            {
                Dictionary<string, object> positionData = BuildPosition(position);
                positionDatas.Add(positionData);
            }

            foreach (var dic in positionDatas)
            {
                DataRow row = tableDataPosition.Rows.Add();
                BuildDataRow(row, dic, _columnConfigsPosition);
            }
            gridDataPosition.SelectedIndex = 0;
        }
        /// <summary>
        /// Finds the stored entry with the same symbol and side and uses its list index as the row
        /// index. It rewrites that row's cells, then replaces the list entry so later lookups see
        /// the new values. If nothing matches, nothing changes.
        /// </summary>
        private void UpdatePosition(PositionInfo position)
        {
            try
            {
                if (position == null)
                {
                    return;
                }
                var origPosition = ListPositionInfo?.Where(r => r.Symbol == position.Symbol && r.PosSide == position.PosSide).FirstOrDefault();
                if (origPosition != null)
                {
                    int index = ListPositionInfo.IndexOf(origPosition);
                    var row = tableDataPosition.Rows[index];

                    Dictionary<string, object>? positionData = BuildPosition(position);
                    BuildDataRow(row, positionData, _columnConfigsPosition);

                    ListPositionInfo[index] = position;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Re-reads the alignment setting, then clears and restores ItemsSource. With
        /// AutoGenerateColumns on, resetting ItemsSource generates the columns again through the
        /// handler, now using the new flag.
        /// </summary>
        void OnSetPositionDissection()
        {
            this.isUpdatePositionDissection = SettingManager.Instance.GetValue(ConfigureKeys.PositionDissection, "true", true) == "true";
            gridDataPosition.ItemsSource = null;
            gridDataPosition.ItemsSource = tableDataPosition.DefaultView;
        }
        private void GridDataPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = gridDataPosition.SelectedIndex;
            if (index < 0 || index > this.ListPositionInfo.Count - 1)
            {
                return;
            }
            var position = ListPositionInfo;
            if (position == null)
            {
                return;
            }
        }

        /// <summary>
        /// Builds one value per column, keyed by the same names as the column configs. Available is
        /// Position minus Frozen. A null position gives an empty dictionary, so BuildDataRow writes
        /// no cells for it.
        /// </summary>
        private Dictionary<string, object> BuildPosition(PositionInfo position)
        {
            if (position == null)
            {
                return new Dictionary<string, object>();
            }
            var posiontDic = new Dictionary<string, object>()
            {
               { "合约号", position.Symbol },
                { "多空", position.PosSide.GetEnumDescription().First() },
                { "手数", position.Position },
                { "可用", position.Position - position.Frozen },
                { "开仓均价", position.OpenAvgPrice },
                { "逐笔浮盈", position.DropIncomeFloat },
            };

            return posiontDic;
        }
        /// <summary>
        /// Fills the row by column index in config order. A config name missing from the dictionary
        /// leaves that cell untouched. String cells get a colour from GetBrushKeyForStr. Number
        /// cells use the default key. Preceise cells are rounded to 3 decimals and, for RiseByZero,
        /// coloured by sign.
        /// </summary>
        private void BuildDataRow(DataRow row, Dictionary<string, object>? dic, ColumnConfig[] _columnConfigs)
        {
            int index = 0;
            foreach (var columnConfig in _columnConfigs)
            {
                string key = BrushKeys.C1;
                if (dic.TryGetValue(columnConfig.Name, out object? obj))
                {
                    if (columnConfig.ColumnType == ColumnType.String)
                    {
                        row[index] = new RowValue(obj.ToString(), GetBrushKeyForStr(columnConfig.Name, obj.ToString()));
                    }
                    else if (columnConfig.ColumnType == ColumnType.Number)
                    {
                        row[index] = new RowValue(obj.ToString(), key);
                    }
                    else if (columnConfig.ColumnType == ColumnType.Preceise)
                    {
                        double val = Convert.ToDouble(obj);
                        if (columnConfig.ColorType == ColumnColorType.RiseByZero)
                        {
                            // Zero keeps the default key. For example, 12.34567 is stored as
                            // 12.346 with DataRise, and -0.5 gets DataFall.
                            if (val > 0)
                            {
                                key = BrushKeys.DataRise;
                            }
                            else if (val < 0)
                            {
                                key = BrushKeys.DataFall;
                            }
                        }
                        row[index] = new RowValue(Math.Round(val, 3), key);
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Returns a brush key for a text cell: for the side column, "多" gets the rise key and "空"
        /// gets the fall key. Any other name or value gets C1.
        /// </summary>
        private string GetBrushKeyForStr(string key, string value)
        {
            string brushKey = BrushKeys.C1;
            if (key == "多空")
            {
                if (value == "多")
                {
                    brushKey = BrushKeys.DataRise;
                }
                else if (value == "空")
                {
                    brushKey = BrushKeys.DataFall;
                }
            }
            else if (key == "买卖")
            {
                if (value == "买")
                {
                    brushKey = BrushKeys.DataRise;
                }
                else if (value == "卖")
                {
                    brushKey = BrushKeys.DataFall;
                }
            }
            return brushKey;
        }
        /// <summary>
        /// Requests positions from the main trade caller. On error it shows a tip only for error
        /// number 10005, and silently otherwise. A null Data becomes an empty list. The positions
        /// are then filtered to the main code's instrument and passed to FillPosition without
        /// isUpdate, so the table is always rebuilt.
        /// </summary>
        async void RefreshPosition()
        {
            var resultPosition = await TradeCallerManager.Main.GetPositionInfo(true);
            if (resultPosition.IsError)
            {
                if (resultPosition.ErrorNo == 10005)
                {
                    MessageShow.ShowTip(resultPosition.ErrorMsg);
                }
                return;
            }
            var positions = resultPosition.Data ?? new List<PositionInfo>();

            var curInfo = positions.Where(r => r.Symbol == UserManger.Current.MainCode.InstrumentId).ToList();
            this.FillPosition(curInfo);
        }
    }
}
