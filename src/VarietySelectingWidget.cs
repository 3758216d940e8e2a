/*
 * Builds the body of a contract-picking dialog: a tree of markets and their varieties, a grid of
 * the chosen variety's contracts, an info strip for the chosen contract, and OK/Cancel buttons
 * that close the host TradeWindow. The constructor lays out the controls, but nothing is listed
 * until UpdateSourceData is called with a product class. That method groups variety info by market
 * for the tree and buckets display-ready contract items by variety name in kindContract. Picking a
 * variety leaf refills the grid from that bucket and selects its first row. Each grid selection
 * finds the item by row position in the same bucket, shows its details and stores it in
 * SelectedContract for the caller to read after the dialog closes.
 */
using Flight.Base;
using Flight.Sdk;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    //1.左侧；2.右侧；3.中间；4.底部
    public class VarietySelectingWidget : Controls.Widget
    {
        /// <summary>
        /// Groups one market's display description with the names of the varieties listed under it;
        /// UpdateSourceData builds one per market and turns each into a tree node with one child
        /// per name.
        /// </summary>
        private class MarketWithSubKindItem
        {
            private string _market;

            private List<string> _kind;

            public string Market
            {
                get
                {
                    return this._market;
                }
                set
                {
                    this._market = value;
                }
            }

            public List<string> Kind
            {
                get
                {
                    return this._kind;
                }
                set
                {
                    this._kind = value;
                }
            }
        }

        /// <summary>
        /// Display-ready view of one contract, with every value already converted to a string; Type
        /// holds the variety name, which is also the key in kindContract and the header of the
        /// variety's leaf in the tree.
        /// </summary>
        public class KindSelectionContractListItem
        {
            private string _symbol;

            private string _type;

            private string _defaultLots;

            private string _contractName;

            private string _exchange;

            /// <summary>
            /// Starts empty, so a contract whose expiry cannot be formatted keeps ExpireDate empty
            /// and the info text leaves the expiry out.
            /// </summary>
            private string _expierDate = string.Empty;

            private string _unitName;

            private string _isMainContract;

            private string _tradeUnit;

            private string _priceUnit;

            public string Symbol
            {
                get
                {
                    return this._symbol;
                }
                set
                {
                    this._symbol = value;
                }
            }

            public string Type
            {
                get
                {
                    return this._type;
                }
                set
                {
                    this._type = value;
                }
            }

            public string DefaultLots
            {
                get
                {
                    return this._defaultLots;
                }
                set
                {
                    this._defaultLots = value;
                }
            }

            public string ContractName
            {
                get
                {
                    return this._contractName;
                }
                set
                {
                    this._contractName = value;
                }
            }

            public string Exchange
            {
                get
                {
                    return this._exchange;
                }
                set
                {
                    this._exchange = value;
                }
            }

            public string UnitName
            {
                get
                {
                    return this._unitName;
                }
                set
                {
                    this._unitName = value;
                }
            }

            public string ExpireDate
            {
                get
                {
                    return this._expierDate;
                }
                set
                {
                    this._expierDate = value;
                }
            }

            public string IsMainContract
            {
                get
                {
                    return this._isMainContract;
                }
                set
                {
                    this._isMainContract = value;
                }
            }

            public string TradeUnit
            {
                get
                {
                    return this._tradeUnit;
                }
                set
                {
                    this._tradeUnit = value;
                }
            }

            public string PriceUnit
            {
                get
                {
                    return this._priceUnit;
                }
                set
                {
                    this._priceUnit = value;
                }
            }
        }
        /// <summary>
        /// Host window: this widget hides its buttons, sets its title, and closes it with or
        /// without a dialog result.
        /// </summary>
        private TradeWindow baseWindow;
        private Grid gridMain = new Grid()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(16)
        };

        /// <summary>
        /// The default widths of 134 here and 380 for the right panel add up to 514;
        /// UpdateControlSize keeps that total for options (194 + 320).
        /// </summary>
        private DockPanel panelLeft = new DockPanel()
        {
            Width = 134,
            Height = 270
        };
        private TextBlock txtMarket = new TextBlock()
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeights.Bold
        };
        private Border borderMarket = new Border()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 30,
            Margin = new Thickness(0, 0, 3, 0),
        };
        private TreeView treeMarket = new TreeView() { HorizontalAlignment = HorizontalAlignment.Stretch };
        private Border borderTreeMarket = new Border()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 0, 3, 0)
        };


        private DockPanel panelRight = new DockPanel()
        {
            Width = 380,
            Height = 270
        };
        private Border borderContract = new Border()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 30
        };
        private Border borderGridContract = new Border()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            BorderThickness = new Thickness(1)
        };
        private TextBlock txtContract = new TextBlock()
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeights.Bold
        };
        /// <summary>
        /// Shows the rows of tableContract rather than the contract objects; its columns are
        /// generated from _columnConfigs in InitDataTable.
        /// </summary>
        private DataGrid gridContract = new DataGrid() { Name = "gridContract" };
        /// <summary>
        /// Holds one row per contract of the selected variety, in the same order as that variety's
        /// list in kindContract, with each cell holding a RowValue.
        /// </summary>
        private DataTable tableContract = new DataTable();
        private DockPanel panleMiddle = new DockPanel()
        {
            Height = 96,
            Width = 520,
            Margin = new Thickness(0, 5, 0, 10)
        };
        private Border borderInfoTitle = new Border()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 30,
            BorderThickness = new Thickness(1.5, 1.5, 1.5, 0)
        };
        private TextBlock txtContractInfoTitle = new TextBlock()
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeights.Bold
        };
        private Border borderInfo = new Border() { HorizontalAlignment = HorizontalAlignment.Stretch };
        private TextBlock txtContractInfo = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
        private DockPanel panleBottom = new DockPanel();

        public Hevo.UI.Controls.OkButton buttonOk = new Hevo.UI.Controls.OkButton()
        {
            IsDefault = false,
            Height = 30,
            Width = 80,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(15, 0, 20, 0),
        };
        public Button buttonCancle = new Button() { Height = 30, Width = 80, HorizontalAlignment = HorizontalAlignment.Right };
        /// <summary>
        /// Header of the last selected tree node; it keeps its old value when the tree reports no
        /// selection, so both handlers fall back to the previous variety.
        /// </summary>
        private string kindName;
        private ObservableCollection<MarketWithSubKindItem> collectionMarket = new ObservableCollection<MarketWithSubKindItem>();
        private ObservableCollection<KindSelectionContractListItem> collectionContract = new ObservableCollection<KindSelectionContractListItem>();
        /// <summary>
        /// Contracts bucketed by variety name, rebuilt by UpdateSourceData and read by both
        /// selection handlers; each list is in symbol order because contracts are added after
        /// sorting.
        /// </summary>
        private Dictionary<string, ObservableCollection<KindSelectionContractListItem>> kindContract = new Dictionary<string, ObservableCollection<KindSelectionContractListItem>>();
        private List<KindSelectionContractListItem> listAllContract = new List<KindSelectionContractListItem>();
        private ObservableCollection<KindSelectionContractListItem> showlist = new ObservableCollection<KindSelectionContractListItem>();

        /// <summary>
        /// Each name serves as a DataTable column name and as the property name matched in
        /// AutoGeneratingColumn, so the header and the width lookup stay tied together; the default
        /// widths of 3 × 126 = 378 fit the 380-wide right panel.
        /// </summary>
        private ColumnConfig[] _columnConfigs = new ColumnConfig[3]
        {
            new ColumnConfig() { Name = "交易代码", Width = 126, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Stretch },
            new ColumnConfig() { Name = "默认下单手数", Width = 126, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Stretch},
            new ColumnConfig() { Name = "主力合约", Width = 126, ColumnType = ColumnType.String,Horizontal = HorizontalAlignment.Stretch},
        };
        /// <summary>
        /// Starts as a blank item rather than null and is replaced by ContractGridSelectionChanged
        /// with the chosen contract; callers read it after OK.
        /// </summary>
        public KindSelectionContractListItem SelectedContract = new KindSelectionContractListItem();

        public VarietySelectingWidget(TradeWindow baseWindow, ProductClass pClass)
        {
            // Runs before InitGridMain so that the option-specific widths are already in
            // _columnConfigs when the grid generates its columns from them.
            UpdateControlSize(pClass);
            InitGridMain();
            Content = gridMain;
            this.baseWindow = baseWindow;
            this.Loaded += VarietySelectingWidget_Loaded;
        }

        /// <summary>
        /// Runs on each load of the widget; it needs baseWindow, which the constructor assigns
        /// before the widget can load.
        /// </summary>
        private void VarietySelectingWidget_Loaded(object sender, RoutedEventArgs e)
        {
            baseWindow.MaximizeButton.Visibility = Visibility.Collapsed;
            baseWindow.MinimizeButton.Visibility = Visibility.Collapsed;
            baseWindow.SetTitleContent("选择合约");
        }

        private void InitGridMain()
        {
            // Registers the application's variety row style as the implicit DataGridRow style for
            // everything under gridMain, which includes gridContract.
            var menu = Application.Current.Resources["DataGridRowStyleForVariety"] as Style;
            gridMain.Resources.Add(typeof(DataGridRow), menu);
            this.SetResourceReference(Control.BackgroundProperty, BrushKeys.F1);
            InitDataTable();
            gridMain.AddColumns(new GridLength(1, GridUnitType.Auto), new GridLength(1, GridUnitType.Auto));
            // Two auto-sized columns and three auto-sized rows; the four panels are placed into
            // these cells at the end of this method.
            gridMain.AddRows(new GridLength(1, GridUnitType.Auto), new GridLength(1, GridUnitType.Auto), new GridLength(1, GridUnitType.Auto));

            txtMarket.Text = " 市场/品种";
            txtMarket.SetForegroundKey(BrushKeys.DataUnchanged);
            borderMarket.Child = txtMarket;
            panelLeft.AddChildFLight(borderMarket, Dock.Top);

            borderTreeMarket.Child = treeMarket;
            treeMarket.SetBorderBrushKey(BrushKeys.L1);
            treeMarket.SetBackgroundKey(BrushKeys.F1);
            treeMarket.SelectedItemChanged += MarketSelectionChangedHandler;

            panelLeft.AddChildFLight(borderTreeMarket, Dock.Top);
            txtContract.Text = " 合约";
            txtContract.SetForegroundKey(BrushKeys.DataUnchanged);
            borderContract.Child = txtContract;

            panelRight.AddChildFLight(borderContract, Dock.Top);
            borderGridContract.SetBorderBrushKey(BrushKeys.L1);
            borderGridContract.Child = gridContract;
            gridContract.SetBackgroundKey(BrushKeys.F1);
            gridContract.SelectionChanged += ContractGridSelectionChanged;

            panelRight.AddChildFLight(borderGridContract, Dock.Top);
            txtContractInfoTitle.Text = " 合约简介";
            txtContractInfoTitle.SetForegroundKey(BrushKeys.DataUnchanged);
            borderInfoTitle.Child = txtContractInfoTitle;
            txtContractInfo.SetForegroundKey(BrushKeys.DataUnchanged);
            borderInfo.Child = txtContractInfo;
            borderInfo.SetBorderBrushKey(BrushKeys.L1);
            borderInfo.SetBackgroundKey(BrushKeys.F1);

            panleMiddle.AddChildFLight(borderInfoTitle, Dock.Top);
            panleMiddle.AddChildFLight(borderInfo, Dock.Top);

            buttonOk.Content = "确定";
            buttonCancle.Content = "取消";
            // A DockPanel stacks right-docked children from the right edge inward, so Cancel,
            // added first, sits at the far right with OK to its left.
            panleBottom.AddChildFLight(buttonCancle, Dock.Right);
            panleBottom.AddChildFLight(buttonOk, Dock.Right);

            gridMain.AddChildFLight(panelLeft, 0, 0, 1, 1);
            gridMain.AddChildFLight(panelRight, 1, 0, 1, 1);
            gridMain.AddChildFLight(panleMiddle, 0, 1, 2, 1);
            gridMain.AddChildFLight(panleBottom, 0, 2, 2, 1);

            buttonOk.Click += ButtonOk_Click;
            buttonCancle.Click += ButtonCancle_Click;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // SelectedContract is never set to null in this class, so pressing OK yields true even
            // when no row was chosen; the blank item then has a null Symbol.
            baseWindow.DialogResult = SelectedContract != null;
            baseWindow.Close();
        }

        private void ButtonCancle_Click(object sender, RoutedEventArgs e)
        {
            // Closes without assigning DialogResult.
            baseWindow?.Close();
        }

        /// <summary>
        /// Rebuilds both the market tree and the per-variety contract buckets for one product
        /// class; the tree and grid show nothing until this has run.
        /// </summary>
        public void UpdateSourceData(ProductClass productClass)
        {
            ConcurrentDictionary<string, VarietyInfo> allVarietyInfos = QuerySupport.VarietyInfos;
            //市场品种选择
            collectionMarket.Clear();
            // With no variety info the method stops here after clearing only collectionMarket; the
            // existing tree nodes, contract buckets and grid rows stay as they were.
            if (allVarietyInfos == null || allVarietyInfos.Count == 0)
                return;
            var varietyInfos = allVarietyInfos.Values.Where(a => a.ProductClass == productClass);
            // Markets are taken as the distinct enum values of the matching varieties and then
            // turned into descriptions; the inner loop matches varieties by that description
            // string and lists them in the dictionary's enumeration order.
            foreach (var market in varietyInfos.Select(a => a.Market).Distinct().Select(a => a.GetEnumDescription()).ToList())
            {
                List<string> list = new List<string>();
                foreach (KeyValuePair<string, VarietyInfo> keyValuePair in allVarietyInfos)
                {
                    if (keyValuePair.Value.ProductClass == productClass)
                    {
                        bool flag = market == keyValuePair.Value.Market.GetEnumDescription();
                        if (flag)
                        {
                            string name = keyValuePair.Value.Name;
                            list.Add(name);
                        }
                    }
                }
                MarketWithSubKindItem item = new MarketWithSubKindItem();
                item.Market = market;
                item.Kind = list;
                collectionMarket.Add(item);
            }

            if (treeMarket.Items.Count != 0)
            {
                treeMarket.Items.Clear();
            }

            foreach (var item in collectionMarket)
            {
                TreeViewItem viewItem = new TreeViewItem();
                viewItem.Margin = new Thickness(0, 0, 0, 1);
                viewItem.Padding = new Thickness(10, 2, 0, 2);
                viewItem.Header = item.Market;
                // A market node never stays selected: selecting it clears the selection, toggles
                // expansion and marks the event handled, so only variety leaves remain selected in
                // the tree.
                viewItem.Selected += (sender, e) =>
                {
                    viewItem.IsSelected = false;
                    viewItem.IsExpanded = !viewItem.IsExpanded;
                    e.Handled = true;
                };
                foreach (var kind in item.Kind)
                {
                    TreeViewItem childItem = new TreeViewItem();
                    childItem.Padding = new Thickness(10, 0, 10, 0);
                    childItem.Header = kind;
                    viewItem.Items.Add(childItem);
                }
                treeMarket.Items.Add(viewItem);
            }
            // Contracts of the class are sorted by symbol, which sets the order of each bucket and
            // so of the grid rows.
            var tmpContracts = UserManger.Current.ContractInfos.FindAll(x => x.ProductClass == productClass).OrderBy(x => x.Symbol);
            if (tmpContracts == null) return;
            collectionContract.Clear();
            kindContract.Clear();

            foreach (var contract in tmpContracts)
            {
                Code_F code = new Code_F(contract.Symbol);
                VarietyInfo variety;
                // A contract whose variety code is missing from the variety info is skipped, so it
                // appears in neither the grid nor collectionContract.
                if (allVarietyInfos.TryGetValue(code.GetVarietyCode(), out variety))
                {
                    var type = variety.Type;
                    // For options the lots setting is keyed by exchange plus OPTION instead of by
                    // the variety's type, so all options on one exchange share one default.
                    if (code.ProductClass == ProductClass.OPTION)
                    {
                        type = code.Exchange + ProductClass.OPTION.ToString();
                    }
                    // A missing or non-numeric lots setting falls back to 1 lot.
                    if (!int.TryParse(SettingManager.Instance.GetLotsByVariety(type), out var volume))
                    {
                        volume = 1;
                    }
                    KindSelectionContractListItem contractItem = new KindSelectionContractListItem();
                    contractItem.Symbol = contract.Symbol;
                    contractItem.Type = variety.Name;
                    contractItem.DefaultLots = volume.ToString();
                    contractItem.IsMainContract = TradeHelper.IsMainContract(code) ? " 主力" : "";
                    contractItem.ContractName = contract.ContractName;
                    contractItem.Exchange = contract.Exchange.GetEnumDescription();
                    contractItem.UnitName = variety.UnitName;
                    contractItem.TradeUnit = variety.TradeUnit.ToString();
                    // Inserts dashes after the fourth and sixth characters: 12345678 becomes
                    // 1234-5678 and then 1234-56-78. A four- or five-character value gets only one
                    // dash, stays shorter than seven characters and leaves ExpireDate empty.
                    if (contract.ExpireDate.ToString().Length >= 4)
                    {
                        var str = contract.ExpireDate.ToString().Insert(4, "-");
                        if (str.Length >= 7)
                        {
                            contractItem.ExpireDate = str.Insert(7, "-");
                        }
                    }
                    contractItem.PriceUnit = variety.PriceUnit;
                    collectionContract.Add(contractItem);
                    // Buckets by variety name, the same text used as the tree leaf header, so
                    // selecting a leaf finds its contracts.
                    if (kindContract.ContainsKey(contractItem.Type))
                    {
                        kindContract[contractItem.Type].Add(contractItem);
                    }
                    else
                    {
                        kindContract.Add(contractItem.Type, new ObservableCollection<KindSelectionContractListItem>() { contractItem });
                    }
                }
            }
        }

        private void UpdateControlSize(ProductClass pClass)
        {
            // For options, widens the tree and narrows the grid by 60 each, keeping the 514 total,
            // and resizes the columns to 150 + 100 + 70 = 320 so they fill the narrower grid.
            if (pClass == ProductClass.OPTION)
            {
                panelLeft.Width = 194;
                panelRight.Width = 320;
                _columnConfigs.First(r => r.Name == "交易代码").Width = 150;
                _columnConfigs.First(r => r.Name == "默认下单手数").Width = 100;
                _columnConfigs.First(r => r.Name == "主力合约").Width = 70;
            }
        }

        private void InitDataTable()
        {
            gridContract.RowHeight = 26;
            gridContract.ColumnWidth = 126;
            gridContract.IsReadOnly = true;
            gridContract.ClipboardCopyMode = DataGridClipboardCopyMode.None;
            // Auto-generation stays on, but the handler below replaces each generated column with
            // a text column bound by name and sized from _columnConfigs.
            gridContract.AutoGenerateColumns = true;
            gridContract.SelectionMode = DataGridSelectionMode.Single;
            gridContract.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            gridContract.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            gridContract.CanUserSortColumns = true;
            gridContract.SelectionChanged += new SelectionChangedEventHandler(ContractGridSelectionChanged);
            gridContract.AutoGeneratingColumn += (object sender, DataGridAutoGeneratingColumnEventArgs e) =>
            {
                // The generated property name is the DataTable column name, which was taken from
                // the same config entry, so width and alignment come from _columnConfigs.
                var config = _columnConfigs.FirstOrDefault(item => item.Name == e.PropertyName);
                e.Column = new DataGridTextColumn
                {
                    Binding = new System.Windows.Data.Binding(e.PropertyName),
                    Header = new System.Windows.Controls.Primitives.DataGridColumnHeader { HorizontalContentAlignment = config.Horizontal, Height = 26, Content = e.PropertyName },
                    Width = config.Width,
                };
            };

            gridContract.ItemsSource = tableContract.DefaultView;
            // Columns follow the order of _columnConfigs, so cell indexes 0, 1 and 2 in
            // MarketSelectionChangedHandler mean symbol, default lots and main-contract flag.
            foreach (var item in _columnConfigs)
            {
                tableContract.Columns.Add(new DataColumn(item.Name, typeof(RowValue)));
            }
        }

        /// <summary>
        /// Refills the grid with the selected variety's contracts; a name with no bucket, such as a
        /// market header, leaves the grid empty.
        /// </summary>
        private void MarketSelectionChangedHandler(object ob, EventArgs e)
        {
            if (treeMarket.SelectedItem != null)
            {
                kindName = (treeMarket.SelectedItem as TreeViewItem)?.Header.ToString();
            }
            // Until something has been selected, kindName is null and the grid is left untouched.
            if (kindName == null) return;
            //===删除原来的===
            if (tableContract.Rows != null && tableContract.Rows.Count > 0)
            {
                tableContract.Rows.Clear();
            }
            //===增加新的===
            if (kindContract.ContainsKey(kindName))
            {
                foreach (var item in kindContract[kindName])
                {
                    var newRow = tableContract.Rows.Add();
                    // Every cell uses the same BrushKeys.C1 foreground key.
                    string forecground = BrushKeys.C1;
                    newRow[0] = new RowValue(item.Symbol.ToString(), forecground);
                    newRow[1] = new RowValue(item.DefaultLots.ToString(), forecground);
                    newRow[2] = new RowValue(item.IsMainContract.ToString(), forecground);
                }
            }
            //设置第一个数据行
            if (gridContract.Items.Count > 0)
            {
                // Selecting the first row raises SelectionChanged, which fills the info panel and
                // SelectedContract for that contract without a click.
                gridContract.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Maps the selected grid row back to its contract item by position in the current
        /// variety's bucket, then writes that contract's summary into the info panel and stores it
        /// as SelectedContract.
        /// </summary>
        private void ContractGridSelectionChanged(object ob, EventArgs e)
        {
            // With no row selected, or with a selection that is not a table row, index is -1 and
            // the method returns before changing the info panel or SelectedContract.
            var index = gridContract.SelectedItem is DataRowView rowView ? tableContract.Rows.IndexOf(rowView.Row) : -1;
            if (treeMarket.SelectedItem != null)
            {
                kindName = (treeMarket.SelectedItem as TreeViewItem)?.Header.ToString();
            }
            if (kindName == null) return;
            if (!kindContract.ContainsKey(kindName)) return;
            var list = kindContract[kindName];
            // The index is the selected row's position in the underlying table, which was filled in
            // list order, so it stays valid when a column is sorted (CanUserSortColumns is on).
            if (index < 0 || index > list.Count - 1) return;
            var item = list[index];
            if (item == null) return;
            string tradeUnitTips;
            // For contracts of the ZJ exchange, TradeUnit is shown as a point value in 元; for
            // others it is shown per lot with the variety's unit name.
            if (item.Exchange == Exchange_F.ZJ.GetEnumDescription())
            {
                tradeUnitTips = $"点值{item.TradeUnit}元";
            }
            else
            {
                tradeUnitTips = $"每手{item.TradeUnit}{item.UnitName}";
            }
            // A null price unit drops the whole price-unit label, while an empty one still prints
            // the label.
            var priceUnitTips = item.PriceUnit == null ? "" : "报价单位：" + item.PriceUnit + "      ";
            var showText = $"  {item.ContractName}      {tradeUnitTips}      {item.Exchange}\r\n  {priceUnitTips}";
            // The second line holds the price unit and, when the expiry could be formatted, the
            // expiry date.
            if (!string.IsNullOrEmpty(item.ExpireDate))
            {
                showText += $"到期日：{item.ExpireDate}";
            }
            txtContractInfo.Text = showText;
            // Replaced on each valid selection, so OK hands back the contract last shown in the
            // info panel.
            SelectedContract = item;
        }
    }
}
