/*
 * Builds a settings panel for over-price tick counts. It has a market list on the left, a grid of
 * varieties for the selected market with editable buy and sale tick counts, a variety description
 * below, and a global fill bar on top. UpdateListSource must run first: it loads varieties of one
 * product class from QuerySupport, fills the market list, loads saved values and selects the first
 * market, which makes MarketSelectionChanged build the rows. Edits stay in memory as a global
 * buy/sale pair plus per-market, per-variety "buy|sale" strings that UpdatePoint pushes into the
 * rows. Only the save button writes them to SettingManager and closes the host dialog with true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.SettingPage;
using Flight.Sdk;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using Ths.Sdk;
using TextBox = System.Windows.Controls.TextBox;
using OkButton = Flight.FutureTrader.Controls.OkButton;

namespace Flight.FutureTrader
{
    /// <summary>
    /// The whole UI is built in code by the constructor; the lists stay empty until
    /// UpdateListSource is called.
    /// </summary>
    internal class OverPriceParamSetWidget : Controls.Widget
    {
        /// <summary>
        /// 方案参数设置部分
        /// </summary>

        #region 超价参数设置界面private

        private TextBlock _tbOverPrice;
        /// <summary>
        /// Shows the price difference under the focused tick box; it and _tbOverPrice are created
        /// lazily by InitPriceTip on first focus, so both stay null until then and every user
        /// checks for null.
        /// </summary>
        private Popup _popupOverPrice;
        /// <summary>
        /// Root layout: two columns split 1:3 and four rows, as set in InitMainGrid, holding the
        /// global bar, the lists, the description and the buttons.
        /// </summary>
        private Grid _gridMainOver            = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Margin = new Thickness(15), };
        private DockPanel _panelTopLeftOver   = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        private TextBlock _txtTopLeftOver     = new TextBlock() { TextAlignment = TextAlignment.Left, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, MinHeight = 20, Margin = new Thickness(0, 0, 0, 4), FontWeight = FontWeights.Bold, };

        private TextBlock _txtTopRightOver    = new TextBlock() { TextAlignment = TextAlignment.Left, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, MinHeight = 20, Margin = new Thickness(0, 0, 0, 0), FontWeight = FontWeights.Bold, };
        private DockPanel _panelTopRightOver  = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Margin = new Thickness(15, 0, 0, 0) };
        private DockPanel _panelMiddleOver    = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Margin = new Thickness(0, 15, 0, 0) };
        private TextBlock _txtKindDesTitleOver= new TextBlock() { TextAlignment = TextAlignment.Left, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, MinHeight = 20, Margin = new Thickness(0, 0, 0, 4), FontWeight = FontWeights.Bold, };
        private TextBlock _txtKindDesOver     = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Left };
        /// <summary>
        /// Restores the defaults on MouseDown, not Click, through RestoreDefault.
        /// </summary>
        private RecoveryToDefaultButton _rtdBtn = new RecoveryToDefaultButton(20, 30) { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
        /// <summary>
        /// Enum descriptions of the distinct markets of the current product class; the same strings
        /// are the list box texts and the outer keys of _dicMarketVarietyPointOver.
        /// </summary>
        private List<string> listMarket= new List<string>();
        /// <summary>
        /// Kind/Type pairs for the selected market, plus an arbitrage entry for DCE and SHFE;
        /// SetDefaultListShowRight turns it into rows.
        /// </summary>
        private List<KindTypeConverterItem> listKind = new List<KindTypeConverterItem>();
        //市场选择
        private ListBox _listBoxLeftOver = new ListBox() { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch, };

        /// <summary>
        /// Market texts staged before they are wrapped as ListBoxItems in _listBoxLeftOver.
        /// </summary>
        private ObservableCollection<string> listShowLeft = new ObservableCollection<string>();
        /// <summary>
        /// ItemsSource of the variety grid; its items are mutated in place by UpdatePoint and bound
        /// TwoWay to the tick boxes.
        /// </summary>
        private ObservableCollection<OverPriceKindListItem> listShowRight = new ObservableCollection<OverPriceKindListItem>();
        private CuteListview _listviewRightOver = new CuteListview() { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
        private GridView gridViewOfRightList = new GridView { AllowsColumnReorder = false };
        /// <summary>
        /// The item order matters: the handlers treat index 0 as filling both values, 1 as the
        /// OPTION_Call value and 2 as the OPTION_Put value.
        /// </summary>
        private readonly ComboBox _comboGlobalPointType = new ComboBox() { Height = 24, Width = 100, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
        /// <summary>
        /// Global tick count used by the fill button; its text also enables or disables that button
        /// through a binding.
        /// </summary>
        private readonly FlightNumberTextBoxSpin _tbGlobalPoint = new FlightNumberTextBoxSpin() { IsShowPopup = false, Width = 120, Height = 24, WaterMark = "请输入跳点数" };
        /// <summary>
        /// Varieties of the current product class, looked up by a row's Type to get the name,
        /// market, trade unit and PriceStep.
        /// </summary>
        private readonly Dictionary<string, VarietyInfo> varietyList = new Dictionary<string, VarietyInfo>();
        /// <summary>
        /// Descriptions shown in _comboGlobalPointType, in the index order the handlers rely on.
        /// </summary>
        private List<string> _unitePointTypeList = new List<string>()
        {
            GlobalPointSettingType.Future.GetDescription(),
            GlobalPointSettingType.OPTION_Call.GetDescription(),
            GlobalPointSettingType.OPTION_Put.GetDescription()
        };
        /// <summary>
        /// In-memory global pair: the OPTION_Call entry supplies BuyOverPrice and the OPTION_Put
        /// entry supplies SaleOverPrice in UpdatePoint; the "0" values are replaced by
        /// InitPointCache.
        /// </summary>
        private readonly Dictionary<GlobalPointSettingType, string> _dicGlobalPoint = new Dictionary<GlobalPointSettingType, string>()
        {
            {GlobalPointSettingType.OPTION_Call, "0"},
            {GlobalPointSettingType.OPTION_Put, "0"},
        };

        /// <summary>
        /// Per-market overrides: market description, then variety Type, then "buy|sale", for
        /// example "2|3". Rows with no entry fall back to _dicGlobalPoint.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _dicMarketVarietyPointOver = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Product class of the last UpdateListSource call, passed to ResetModify on save.
        /// </summary>
        private ProductClass product = ProductClass.Future;
        #endregion
        /// <summary>
        /// Only builds the visual tree; data arrives later through UpdateListSource.
        /// </summary>
        public OverPriceParamSetWidget()
        {
            InitMainGrid();
            Content = _gridMainOver;
        }

        #region 超价方案参数private
        private void InitMainGrid()
        {
            // Theme colours are set through resource keys instead of fixed brushes.
            this.SetForegroundKey(BrushKeys.DataUnchanged);
            this.SetBackgroundKey(BrushKeys.F1);
            // Left column for markets, right column three times as wide for the variety grid.
            _gridMainOver.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(3, GridUnitType.Star));
            _gridMainOver.AddRows(new GridLength(1, GridUnitType.Auto), new GridLength(6, GridUnitType.Star), new GridLength(2, GridUnitType.Star), new GridLength(1, GridUnitType.Star)
            );
            // Global fill bar across both columns of the top row.
            UIElement global = GetOverGlobalSettingControl();
            _gridMainOver.AddChild(global, 0, 2, 0, 1);

            //文本框
            _txtTopLeftOver.Text = "市场";
            // Title strips are built without a border; only the description box gets the one-pixel
            // border.
            _panelTopLeftOver.AddChildFLight(SetTextBlockBord(_txtTopLeftOver,false), Dock.Top);
            // Selecting a market rebuilds the variety rows, so this handler drives the right-hand
            // list.
            _listBoxLeftOver.SelectionChanged += MarketSelectionChanged;
            _listBoxLeftOver.BorderThickness = new Thickness(1);
            _listBoxLeftOver.SetBorderBrushKey(BrushKeys.L1);
            _listBoxLeftOver.SetBackgroundKey(BrushKeys.F1);
            _panelTopLeftOver.AddChildFLight(_listBoxLeftOver, Dock.Top);

            _txtTopRightOver.Text = "品种列表";

            // The title is wrapped in a horizontal StackPanel so the header row has room for more
            // controls beside it.
            var bord = SetTextBlockBord(_txtTopRightOver, false); 
            var sp = new StackPanel { Orientation = Orientation.Horizontal };
            sp.Children.Add(bord);
            _panelTopRightOver.AddChildFLight(sp, Dock.Top);
            var listviewBord = new Border
            {
                BorderThickness = new Thickness(1),
            };
            listviewBord.SetBorderBrushKey(BrushKeys.L1);
            listviewBord.Child = _listviewRightOver;
            _listviewRightOver.SetBackgroundKey(BrushKeys.F1);
            _panelTopRightOver.AddChildFLight(listviewBord, Dock.Top);
            // Refreshes the description box for the clicked variety.
            _listviewRightOver.SelectionChanged += KindSelectionChangedHandler;
            
            _gridMainOver.AddChild(_panelTopLeftOver, 0, 1);
            _gridMainOver.AddChild(_panelTopRightOver, 1, 1);

            //品种简介
            _txtKindDesTitleOver.Text = "品种简介";
            _panelMiddleOver.AddChildFLight(SetTextBlockBord(_txtKindDesTitleOver,false),Dock.Top);
            var borderKindDesTxt = SetTextBlockBord(_txtKindDesOver, true);
            borderKindDesTxt.SetBorderBrushKey(BrushKeys.L1);
            borderKindDesTxt.SetBackgroundKey(BrushKeys.F1);
            _panelMiddleOver.AddChildFLight(borderKindDesTxt, Dock.Top);
            // Description box across both columns in the third row.
            _gridMainOver.AddChild(_panelMiddleOver, 0, 2, 2, 1);

            //保存或取消按钮
            DockPanel panelButton = new DockPanel() { LastChildFill = false };
            Button cancel = new Button() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right, Height = 24, Width = 80, Content = "取消" };
            cancel.Click += OnBtnCancelClick;
            OkButton saveBut = new OkButton() { Content = "保存", Width = 50, Height = 24, Margin = new Thickness(0, 0, 10, 0) };
            saveBut.Click += OnBtnSaveClick;
            // Cancel is docked first, so it ends up rightmost with Save to its left.
            panelButton.AddChild(cancel, System.Windows.Controls.Dock.Right);
            panelButton.AddChild(saveBut, System.Windows.Controls.Dock.Right);

            _rtdBtn.MouseDown += RestoreDefault;

            // Save/cancel go in the right column of the last row and the restore button in the
            // left column.
            _gridMainOver.AddChild(panelButton, 1, 3);
            _gridMainOver.AddChild(_rtdBtn, 0, 3);
        }

        /// <summary>
        /// Builds the top bar: a title row, then three equal columns holding the fill type combo,
        /// the tick count box and the fill button.
        /// </summary>
        private UIElement GetOverGlobalSettingControl()
        {
            Grid globalGrid = new Grid()
            {
                Margin = new Thickness(0, 5, 0, 15),
            };
            globalGrid.AddRows(new GridLength(1, GridUnitType.Auto), new GridLength(1, GridUnitType.Auto));
            Grid panel = new Grid();
            panel.AddColumns(new GridLength(1, GridUnitType.Star),new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            StackPanel sp = new StackPanel { Orientation = Orientation.Horizontal };
            TextBlock globalPointTypeText = new TextBlock()
            {
                Text = "统一跳点设置",
                Margin = new Thickness(0, 0, 0, 5),
                VerticalAlignment = VerticalAlignment.Center
            };
            //填充类型
            TextBlock tmpText2 = new TextBlock()
            {
                Text = "填充类型",
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            tmpText2.SetFontSizeKey(FontKeys.Smaller);
            tmpText2.SetForegroundKey(BrushKeys.C2);
            // The handler is attached before SelectedIndex is set, so setting index 0 already runs
            // it and loads the saved OPTION_Call value into _tbGlobalPoint during construction.
            _comboGlobalPointType.ItemsSource = _unitePointTypeList;
            _comboGlobalPointType.SelectionChanged += OnGlobalPointTypeSelectionChanged;
            _comboGlobalPointType.SelectedIndex = 0;
            sp.Children.Add(tmpText2);
            sp.Children.Add(_comboGlobalPointType);

            //跳点数
            StackPanel sp2 = new StackPanel { Orientation = Orientation.Horizontal };
            TextBlock tmpText1 = new TextBlock()
            {
                Text = "跳点数",
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            tmpText1.SetFontSizeKey(FontKeys.Smaller);
            tmpText1.SetForegroundKey(BrushKeys.C2);
            // Unlike the grid cells, the global box keeps a validation rule and may be left empty.
            _tbGlobalPoint.SetValidateRule(TextBoxContentValidateHelper.OnNullablePointValidateRule);
            _tbGlobalPoint.ValueChanged += OnGlobalPointValueChanged;
            sp2.Children.Add(tmpText1);
            sp2.Children.Add(_tbGlobalPoint);
            //填充
            OkButton fillButton = new OkButton() { Content = "填充", Width = 50, Height = 24 };
            //根据文本框输入的值开启或关闭填充按钮
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            binding.Path = new PropertyPath(TextBox.TextProperty);
            binding.Source = _tbGlobalPoint;
            // OneWay because the button only reads the text.
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            binding.Converter = new FillBtnEnableConverter();
            fillButton.SetBinding(UIElement.IsEnabledProperty,binding);
            fillButton.Click += OnBtnFillClick;

            panel.AddChild(sp, 0, 0);
            panel.AddChild(sp2, 1, 0);
            panel.AddChild(fillButton, 2, 0);

            globalGrid.AddChild(globalPointTypeText,0,0);
            globalGrid.AddChild(panel,0,1);
            return globalGrid;
        }
        #endregion

        #region 超价参数设置部分
        /// <summary>
        /// Reloads everything for one product class. It must run before the widget is usable, and
        /// the order inside matters: caches are filled before the first market is selected, because
        /// selecting it runs MarketSelectionChanged, which reads them.
        /// </summary>
        public void UpdateListSource(ProductClass product = ProductClass.Future)
        {
            this.product = product;
            //获取各个市场中所有品种的信息
            varietyList.Clear();
            // Filters the shared variety table down to the requested product class; keys are kept
            // so a row's Type can be looked up later.
            foreach (var item in QuerySupport.VarietyInfos)
            {
                if (item.Value.ProductClass == product)
                {
                    varietyList.Add(item.Key, item.Value);
                }
            }

            // varietyList is a readonly field and never null; an empty result leaves the old
            // market list and rows on screen.
            if (varietyList == null || varietyList.Count == 0)
            {
                return;
            }

            listShowLeft.Clear();
            // Markets are deduplicated as enum values first, then turned into descriptions; a
            // market with five varieties appears once.
            var distinctMarketList = varietyList.Values.Select(a => a.Market).Distinct();
            listMarket = distinctMarketList.Select(a => a.GetEnumDescription()).ToList();
            foreach (var exchangeString in listMarket)
            {
                listShowLeft.Add(exchangeString);
            }

            // Adds every variety of all markets to listKind; MarketSelectionChanged clears and
            // rebuilds it for one market once a market is selected.
            foreach (var item in varietyList)
            {
                var typeItem = new KindTypeConverterItem()
                {
                    Kind = item.Value.Name,
                    Type = item.Value.Type
                };
                listKind.Add(typeItem);
            }

            // Items are replaced, not appended, so calling this again does not duplicate markets.
            _listBoxLeftOver.Items.Clear();
            foreach (var str in listShowLeft)
            {
                _listBoxLeftOver.Items.Add(CreateListItem(str));
            }
            SetDefaultListShowRight();

            _listviewRightOver.ItemsSource = listShowRight;
            // SelectedValue becomes the row's Type string, which KindSelectionChangedHandler uses
            // as the varietyList key.
            _listviewRightOver.SelectedValuePath = "Type";
            _listviewRightOver.View = gridViewOfRightList;
            // Columns are cleared first so repeated calls do not add a second set.
            gridViewOfRightList.Columns.Clear();
            gridViewOfRightList.Columns.Add(new GridViewColumn
            {
                Header = "品种",
                Width = 90,
                DisplayMemberBinding = new System.Windows.Data.Binding("Kind"),
            });
            // Both point columns share one template builder; the property name picks the bound
            // field and is also stored in Tag.
            var buyColumn = GetOverPricePointColumn("买超价（最小变动价位）","BuyOverPrice");
            gridViewOfRightList.Columns.Add(buyColumn);
            var saleColumn = GetOverPricePointColumn("卖超价（最小变动价位）", "SaleOverPrice"); 
            gridViewOfRightList.Columns.Add(saleColumn);

            // Loads saved globals and per-market overrides before the selection below triggers
            // UpdatePoint.
            InitPointCache();
            // Selecting the first market builds the rows for it through MarketSelectionChanged.
            _listBoxLeftOver.SelectedIndex =  0;
        }

        /// <summary>
        /// Makes a column whose cells are tick-count spin boxes bound TwoWay to one integer
        /// property of OverPriceKindListItem, with shared handlers for text change, load and focus.
        /// </summary>
        private GridViewColumn GetOverPricePointColumn(string header, string propertyName)
        {
            GridViewColumn pointEditColumn = new GridViewColumn()
            {
                Header = header,
                Width = 175
            };
            FrameworkElementFactory tbFactory = new FrameworkElementFactory(typeof(FlightNumberTextBoxSpin));
            // Cell boxes turn off their own popup and validation; the Loaded handler sets the
            // minimum of 1 instead.
            tbFactory.SetValue(FlightNumberTextBoxSpin.IsShowPopupProperty, false);
            tbFactory.SetValue(FrameworkElement.WidthProperty, 120d);
            tbFactory.SetValue(FrameworkElement.HeightProperty, 24d);
            tbFactory.SetValue(FlightNumberTextBoxSpin.EnableValidateRuleProperty, false);
            // PropertyChanged trigger writes each keystroke straight into the row item, so
            // OnPointTextChanged can read current values from the DataContext.
            tbFactory.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(propertyName) { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            tbFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(20, 0, 0, 0));
            // Tag holds "BuyOverPrice" or "SaleOverPrice" so the shared handlers know which column
            // raised the event.
            tbFactory.SetValue(FrameworkElement.TagProperty, propertyName);
            // Handlers are added on the factory because every cell box is generated from the
            // template.
            tbFactory.AddHandler(TextBoxBase.TextChangedEvent,new TextChangedEventHandler(OnPointTextChanged));
            tbFactory.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(OnPointTbLoaded));
            tbFactory.AddHandler(UIElement.GotFocusEvent,new RoutedEventHandler(OnPointTbGetFocus));
            tbFactory.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(OnPointTbLostFocus));
            pointEditColumn.CellTemplate = new DataTemplate() { VisualTree = tbFactory };
            return pointEditColumn;
        }
        private ListBoxItem CreateListItem(string option)
        {
            return new ListBoxItem
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Height = 22,
                Content = option,
            };
        }

        /// <summary>
        /// Rebuilds the variety rows for the chosen market, adds the arbitrage row for DCE and
        /// SHFE, applies stored points and shows the first variety's description; exceptions are
        /// logged, not rethrown.
        /// </summary>
        private void MarketSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                //获取选中的节点
                int selectIndex = _listBoxLeftOver.SelectedIndex;
                // Guards against no selection (-1), for example while Items is being cleared in
                // UpdateListSource.
                if (selectIndex < 0 || selectIndex > _listBoxLeftOver.Items.Count - 1)
                {
                    return;
                }
                var item = (_listBoxLeftOver.Items[selectIndex] as ListBoxItem);
                string selectExchangeStr = item.Content as string;
                listKind.Clear();
                foreach (var varKVPair in varietyList)
                {
                    // Markets are matched by description text, the same string shown in the list
                    // box.
                    if (selectExchangeStr == varKVPair.Value.Market.GetEnumDescription())
                    {
                        KindTypeConverterItem kindItem = new KindTypeConverterItem()
                        {
                            Kind = varKVPair.Value.Name,
                            Type = varKVPair.Value.Type
                        };
                        listKind.Add(kindItem);
                    }
                }
                // Only these two markets get the extra arbitrage row, appended after the regular
                // varieties.
                if (selectExchangeStr == Exchange_F.DCE.GetEnumDescription() || selectExchangeStr == Exchange_F.SHFE.GetEnumDescription())
                {
                    //套利
                    listKind.Add(GetArbitrageItem(selectExchangeStr));
                }
                // Rows start at 1/1 and UpdatePoint then overwrites them from the override or
                // global values, so this order is required.
                SetDefaultListShowRight();
                UpdatePoint();
                ChangeBottomContentToFirst();
            }
            catch (Exception e)
            {
                APMLogger.AddTradeExceptionAndLocal(e, "OverPriceParamSetWidget.MarketSelectionChanged", e + "");
            }
        }

        /// <summary>
        /// Builds the arbitrage row: its Type joins the enum names, so DCE gives "DCEArbitrage";
        /// that key is not in varietyList, so the row has no description or price difference.
        /// </summary>
        private KindTypeConverterItem GetArbitrageItem(string marketName)
        {
            KindTypeConverterItem kindItem = new KindTypeConverterItem()
            {
                Kind = "标准套利"
            };
            if (marketName == Exchange_F.DCE.GetEnumDescription())
            {
                kindItem.Type = Exchange_F.DCE.ToString() + ProductClass.Arbitrage.ToString();
            }
            else if (marketName == Exchange_F.SHFE.GetEnumDescription())
            {
                kindItem.Type = Exchange_F.SHFE.ToString() + ProductClass.Arbitrage.ToString();
            }
            return kindItem;
        }

        /// <summary>
        /// Shows the description of the first row after a market change; when the first row's Type
        /// is not in varietyList the box keeps its previous text.
        /// </summary>
        private void ChangeBottomContentToFirst()
        {
            if (listShowRight.Count != 0)
            {
                string str = listShowRight[0].Type;

                VarietyInfo verInfo;
                varietyList.TryGetValue(str, out verInfo);

                UpdateVarietyInfo(verInfo);
            }
        }


        /// <summary>
        /// Looks up the clicked row by its Type (SelectedValue) and shows its description.
        /// </summary>
        private void KindSelectionChangedHandler(object ob, EventArgs e)
        {
            // Returns when nothing is selected, as happens while the rows are rebuilt.
            if (_listviewRightOver.SelectedItem as OverPriceKindListItem == null)
            {
                return;
            }
            string str = _listviewRightOver.SelectedValue as string;

            VarietyInfo verInfo;
            varietyList.TryGetValue(str, out verInfo);

            UpdateVarietyInfo(verInfo);
        }

        /// <summary>
        /// Fills the description box; a null variety leaves the previous text unchanged.
        /// </summary>
        private void UpdateVarietyInfo(VarietyInfo varietyInfo)
        {
            if (varietyInfo != null)
            {
                string tmp;
                // FIN varieties show a point value in yuan; the rest show the trade unit per lot
                // with its unit name.
                if (varietyInfo.Market == Exchange_F.FIN)
                {
                    tmp = string.Format("点值{0}元", varietyInfo.TradeUnit);
                }
                else
                {
                    tmp = string.Format("每手{0}{1}", varietyInfo.TradeUnit, varietyInfo.UnitName);
                }

                string like = string.Format("   {0}{1}   {2}\n   跳点（最小变动价位）：{3}"
                    , varietyInfo.Name, varietyInfo.Type, tmp, varietyInfo.PriceStep);
                _txtKindDesOver.Text = like;
            }

        }
        /// <summary>
        /// 恢复默认
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RestoreDefault(object sender, MouseButtonEventArgs e)
        {
            // Resets only the in-memory values; nothing is saved until the save button, and the
            // global box text is left as it is.
            _dicGlobalPoint[GlobalPointSettingType.OPTION_Call] = "1";
            _dicGlobalPoint[GlobalPointSettingType.OPTION_Put] = "1";
            // Dropping all overrides makes every row fall back to the 1/1 globals in UpdatePoint.
            _dicMarketVarietyPointOver.Clear();
            UpdatePoint();
            var window = Window.GetWindow(this);
            MessageShow.ShowTip("已恢复默认设置", window);
        }
        /// <summary>
        /// Rebuilds the rows from listKind with both points at 1 as placeholders until UpdatePoint
        /// runs.
        /// </summary>
        private void SetDefaultListShowRight()
        {
            listShowRight.Clear();
            foreach (var kindItem in listKind)
            {
                listShowRight.Add(new OverPriceKindListItem
                {
                    Kind = kindItem.Kind,
                    Type = kindItem.Type,
                    BuyOverPrice = 1,
                    SaleOverPrice = 1,
                });
            }
        }

        /// <summary>
        /// Wraps a TextBlock in a Border whose brush is always set but which gets a one-pixel edge
        /// only when needTopBord is true.
        /// </summary>
        private Border SetTextBlockBord(TextBlock txtBlock,bool needTopBord = true)
        {
            Border borderTopLeft = new Border();
            borderTopLeft.Child = txtBlock;
            if (needTopBord)
            {
                borderTopLeft.BorderThickness = new Thickness(1);
            }
            borderTopLeft.SetBorderBrushKey(BrushKeys.L1);

            return borderTopLeft;
        }

        /// <summary>
        /// Records each cell edit as a "buy|sale" override for the selected market, refreshes the
        /// price difference tip and sends a Cbas event.
        /// </summary>
        private void OnPointTextChanged(object sender, TextChangedEventArgs args)
        {
            var tmpTextBox = sender as TextBox;
            // Returns for boxes that are not bound to a row item.
            var dataContext = tmpTextBox.DataContext as OverPriceKindListItem;
            if (dataContext == null)
            {
                return;
            }
            //保存临时跳点设置
            var selectMarketName = GetSelectedMarketName();
            Dictionary<string, string> dicSave;
            // Both values are written together, so editing one column also stores the row's
            // current value for the other.
            if (_dicMarketVarietyPointOver.TryGetValue(selectMarketName, out dicSave))
            {
                dicSave[dataContext.Type] = dataContext.BuyOverPrice + "|" + dataContext.SaleOverPrice;
            }
            else
            {
                _dicMarketVarietyPointOver[GetSelectedMarketName()] = new Dictionary<string, string>()
                {
                    {dataContext.Type, dataContext.BuyOverPrice + "|" + dataContext.SaleOverPrice},
                };
            }
            //更新价差显示
            VarietyInfo verInfo;
            // Price difference is the tick count times PriceStep of the column that raised the
            // event; for example 3 ticks with a PriceStep of 5 shows 15. Arbitrage rows are not in
            // varietyList and are skipped.
            if (varietyList.TryGetValue(dataContext.Type, out verInfo))
            {
                if (_tbOverPrice != null)
                {
                    _tbOverPrice.Text = ((tmpTextBox.Tag.ToString() == "BuyOverPrice"
                        ? dataContext.BuyOverPrice
                        : dataContext.SaleOverPrice) * verInfo.PriceStep).ToString();
                }
            }
            // Only sends the event after the widget is loaded and when the cell differs from the
            // global box text; verInfo may be null here, so the name is read with ?. .
            if (this.IsLoaded && tmpTextBox.Text != _tbGlobalPoint.Text)
            {
                CbasCenter.SendCbas(23, FKeyInput.Key_Space, FMouseInput.Mouse_LeftButtonDown,new string[]{"超价参数",verInfo?.Name,"跳点数","选择"});
            }
        }

        /// <summary>
        /// Runs per generated cell: removes validation, sets minimum 1 and disallows empty,
        /// overriding what the template set.
        /// </summary>
        private void OnPointTbLoaded(object sender, RoutedEventArgs e)
        {
            (sender as FlightNumberTextBoxSpin).SetValidateRule(null);
            (sender as FlightNumberTextBoxSpin).MinValue = 1;
            (sender as FlightNumberTextBoxSpin).Nullable = false;
        }
        /// <summary>
        /// Opens the price difference tip under the focused cell and fills it for that cell's
        /// column.
        /// </summary>
        private void OnPointTbGetFocus(object sender, RoutedEventArgs e)
        {
            var tmpTextBox = sender as TextBox;
            var dataContext = tmpTextBox.DataContext as OverPriceKindListItem;
            if (dataContext == null)
            {
                return;
            }
            // The tip is created only on the first focus and reused after that.
            if (_popupOverPrice == null)
            {
                InitPriceTip();
            }
            if (_popupOverPrice != null)
            {
                _popupOverPrice.PlacementTarget = tmpTextBox;
                _popupOverPrice.Placement = PlacementMode.Bottom;
                _popupOverPrice.IsOpen = true;
            }
            VarietyInfo verInfo;
            if (varietyList.TryGetValue(dataContext.Type, out verInfo))
            {
                if (_tbOverPrice != null)
                {
                    _tbOverPrice.Text = ((tmpTextBox.Tag.ToString() == "BuyOverPrice"
                        ? dataContext.BuyOverPrice
                        : dataContext.SaleOverPrice) * verInfo.PriceStep).ToString();
                }
            }
        }

        /// <summary>
        /// The popup has StaysOpen set, so it must be closed here when the cell loses focus.
        /// </summary>
        private void OnPointTbLostFocus(object sender, RoutedEventArgs e)
        {
            if (_popupOverPrice != null)
            {
                _popupOverPrice.IsOpen = false;
            }
        }

        /// <summary>
        /// Applies the global tick count by fill type, rewrites the in-memory overrides to match,
        /// refreshes the rows and sends a Cbas event.
        /// </summary>
        private void OnBtnFillClick(object sender, RoutedEventArgs e)
        {           
            var content = _tbGlobalPoint.Text;
            var index = _comboGlobalPointType.SelectedIndex;
            if (index == 0) //商品期货，期权
            {
                _dicGlobalPoint[GlobalPointSettingType.OPTION_Call] = content;
                _dicGlobalPoint[GlobalPointSettingType.OPTION_Put] = content;
                // Index 0 sets both values and drops every per-variety override, so all rows of
                // all markets take the new value.
                _dicMarketVarietyPointOver.Clear();//填充统一跳点数值较高，就清除市场品种跳点数的临时保存

            }
            else if (index == 1) //期权认购
            {
                _dicGlobalPoint[GlobalPointSettingType.OPTION_Call] = content;
                // Index 1 keeps the overrides but replaces their buy half with the new value.
                UpdateMarketVarietyPointToGlobal(GlobalPointSettingType.OPTION_Call);
            }
            else   //期权认沽
            {
                _dicGlobalPoint[GlobalPointSettingType.OPTION_Put] = content;
                // Any other index replaces only the sale half of every override.
                UpdateMarketVarietyPointToGlobal(GlobalPointSettingType.OPTION_Put);
            }
            UpdatePoint();
            CbasCenter.SendCbas(23, FKeyInput.Key_Space, FMouseInput.Mouse_LeftButtonDown, new string[] { "超价参数", "统一跳点数设置", "填充" });
        }

        /// <summary>
        /// Loads the saved global value for the chosen fill type into the box: indices 0 and 1 read
        /// OPTION_Call, the rest read OPTION_Put, and a missing value shows "1".
        /// </summary>
        private void OnGlobalPointTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tmpObject = sender as ComboBox;
            if (tmpObject.SelectedIndex == 0 || tmpObject.SelectedIndex == 1)
            {
                var curValue = SettingManager.Instance.GetValueByAttributeName(SettingPageKeys.OverPriceGlobalPoint, GlobalPointSettingType.OPTION_Call.ToString());
                _tbGlobalPoint.Text = (string.IsNullOrEmpty(curValue)) ? "1" : curValue;
            }
            else
            {
                var curValue = SettingManager.Instance.GetValueByAttributeName(SettingPageKeys.OverPriceGlobalPoint, GlobalPointSettingType.OPTION_Put.ToString());
                _tbGlobalPoint.Text = (string.IsNullOrEmpty(curValue)) ? "1" : curValue;
            }
            CbasCenter.SendCbas(23, FKeyInput.Key_Space, FMouseInput.Mouse_LeftButtonDown, new string[] { "超价参数", "统一跳点数设置", "填充类型", tmpObject.SelectedValue?.ToString() });
        }

        #region 保存或取消
        /// <summary>
        /// Writes the global pair, then each override that differs from it, marks the settings as
        /// changed and closes the dialog with true.
        /// </summary>
        private void OnBtnSaveClick(object sender, RoutedEventArgs e)
        {
            Dictionary<string, string> dicValuePairs = new Dictionary<string, string>()
            {
                { GlobalPointSettingType.OPTION_Call.ToString(),_dicGlobalPoint[GlobalPointSettingType.OPTION_Call]},
                { GlobalPointSettingType.OPTION_Put.ToString(),_dicGlobalPoint[GlobalPointSettingType.OPTION_Put]},
            };
            SettingManager.Instance.SetValuePairs(SettingPageKeys.OverPriceGlobalPoint, dicValuePairs);
            // ResetModify runs before UpdateOverPrice writes the per-variety values.
            SettingManager.Instance.ResetModify(product, "OverPrice-OverPriceSet");
            foreach (var outerKv in _dicMarketVarietyPointOver)
            {
                // ToList iterates over a snapshot of the inner map.
                foreach (var innerKv in outerKv.Value.ToList())
                {
                    //与全局值相同不存储
                    string[] valueParams = innerKv.Value.Split('|');
                    // An override equal to the global pair, for example "2|2" when both globals
                    // are "2", is not written, so only real exceptions are stored.
                    if (valueParams.Length == 2 && valueParams[0] == _dicGlobalPoint[GlobalPointSettingType.OPTION_Call]
                        && valueParams[1] == _dicGlobalPoint[GlobalPointSettingType.OPTION_Put])
                    {
                        continue;
                    }
                    SettingManager.Instance.UpdateOverPrice(outerKv.Key, innerKv.Key, innerKv.Value);
                }
            }
            
            NotifyCommands.Instance.InvokeTradeSettingsChanged("OverPrice-OverPriceSet");
            // Setting DialogResult closes the host window, which must be shown as a dialog.
            Window.GetWindow(this).DialogResult = true;
        }

        private void OnBtnCancelClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).DialogResult = false;
        }

        /// <summary>
        /// Sends a Cbas event for global tick changes only after load, so the initial value set
        /// during construction is not reported.
        /// </summary>
        private void OnGlobalPointValueChanged(int obj)
        {
            if (this.IsLoaded)
            {
                CbasCenter.SendCbas(23, FKeyInput.Key_Space, FMouseInput.Mouse_LeftButtonDown,new string[]{ "超价参数", "统一跳点数设置", "跳点数", "设置" });
            }
        }
        #endregion

        #region 工具方法

        /// <summary>
        /// Loads the saved global pair, falling back to "1" for any value that is not an integer,
        /// then loads stored overrides for every current market by description.
        /// </summary>
        private void InitPointCache()
        {
            var callPoint = SettingManager.Instance.GetValueByAttributeName(SettingPageKeys.OverPriceGlobalPoint, GlobalPointSettingType.OPTION_Call.ToString());
            int point;
            if (!int.TryParse(callPoint, out point))
            {
                callPoint = "1";
            }
            _dicGlobalPoint[GlobalPointSettingType.OPTION_Call] = callPoint;
            var putPoint = SettingManager.Instance.GetValueByAttributeName(SettingPageKeys.OverPriceGlobalPoint, GlobalPointSettingType.OPTION_Put.ToString());
            if (!int.TryParse(putPoint, out point))
            {
                putPoint = "1";
            }
            _dicGlobalPoint[GlobalPointSettingType.OPTION_Put] = putPoint;
            foreach (var marketName in listMarket)
            {
                var dicOfMarketVar = SettingManager.Instance.GetOverPriceByMarketName(marketName);
                // Each market's entry is replaced, so edits held for these markets are discarded.
                _dicMarketVarietyPointOver[marketName] = dicOfMarketVar;
            }
        }

        /// <summary>
        /// Returns the selected market's description, or null when nothing is selected.
        /// </summary>
        private string GetSelectedMarketName()
        {
            //获取选中的节点
            int selectIndex = _listBoxLeftOver.SelectedIndex;
            if (selectIndex < 0 || selectIndex > _listBoxLeftOver.Items.Count - 1)
            {
                return null;
            }
            var item = (_listBoxLeftOver.Items[selectIndex] as ListBoxItem);
            string selectExchangeStr = item.Content as string;
            return selectExchangeStr;
        }

        /// <summary>
        /// Builds a new override map in which every "buy|sale" entry takes the current global value
        /// for one half; with OPTION_Call at "4", "2|3" becomes "4|3". Entries that do not split
        /// into two parts are dropped.
        /// </summary>
        private void UpdateMarketVarietyPointToGlobal(GlobalPointSettingType settingType)
        {
            Dictionary<string, Dictionary<string, string>> dicMarketVarietyPointOverNew = new Dictionary<string, Dictionary<string, string>>();
            foreach (var outerKv in _dicMarketVarietyPointOver)
            {
                foreach(var innerKv in outerKv.Value.ToList())
                {
                    var strValue = innerKv.Value;
                    string[] pointArray = strValue.Split('|');
                    if (pointArray.Length == 2)
                    {
                        string value = settingType == GlobalPointSettingType.OPTION_Call ? _dicGlobalPoint[GlobalPointSettingType.OPTION_Call] + "|" + pointArray[1] : pointArray[0] + "|" + _dicGlobalPoint[GlobalPointSettingType.OPTION_Put]; 
                        Dictionary<string, string> valueInDic;
                        // Creates the inner map the first time a market is seen, then adds to it
                        // for later varieties.
                        if (!dicMarketVarietyPointOverNew.TryGetValue(outerKv.Key, out valueInDic))
                        {
                            dicMarketVarietyPointOverNew[outerKv.Key] = new Dictionary<string, string>();
                            dicMarketVarietyPointOverNew[outerKv.Key][innerKv.Key] = value;
                        }
                        else
                        {
                            valueInDic[innerKv.Key] = value;
                        }
                    }
                }
            }
            // Replaces the whole map, so markets with no valid entries disappear from it.
            _dicMarketVarietyPointOver = dicMarketVarietyPointOverNew;
        }

        /// <summary>
        /// Pushes points into the rows: a row with an override for the selected market takes its
        /// "buy|sale" values, otherwise buy comes from the OPTION_Call global and sale from the
        /// OPTION_Put global.
        /// </summary>
        private void UpdatePoint()
        {
            var currentMarketName = GetSelectedMarketName();
            Dictionary<string, string> dicValue = null;
            if (currentMarketName != null)
            {
                // No selected market leaves dicValue null, so every row uses the globals.
                _dicMarketVarietyPointOver.TryGetValue(currentMarketName, out dicValue);
            }

            foreach (var item in listShowRight)
            {
                string point;
                if (dicValue != null && dicValue.TryGetValue(item.Type, out point))
                {
                    // An entry "2|3" gives BuyOverPrice 2 and SaleOverPrice 3; the row items push
                    // the changes to the bound cells.
                    var pointArray = point.Split('|');
                    item.BuyOverPrice = Convert.ToInt32(pointArray[0]);
                    item.SaleOverPrice = Convert.ToInt32(pointArray[1]);
                }
                else
                {
                    if (_dicGlobalPoint.TryGetValue(GlobalPointSettingType.OPTION_Call, out point))
                    {
                        item.BuyOverPrice = Convert.ToInt32(point);
                    }
                    if (_dicGlobalPoint.TryGetValue(GlobalPointSettingType.OPTION_Put, out point))
                    {
                        item.SaleOverPrice = Convert.ToInt32(point);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the price difference tip: a label and _tbOverPrice, which starts as "--" until a
        /// cell gets focus, placed inside a HornTipContainer within a transparent popup.
        /// </summary>
        private void InitPriceTip()
        {
            TextBlock tb1 = new TextBlock() { Text = "价差：" };
            _tbOverPrice = new TextBlock() { Text = "--" };
            tb1.SetForegroundKey(BrushKeys.Gray9);
            tb1.SetFontSizeKey(FontKeys.Small);

            _tbOverPrice.SetForegroundKey(BrushKeys.Gray9);
            _tbOverPrice.SetFontSizeKey(FontKeys.Small);
            var stackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Children =
                {
                    tb1,
                    _tbOverPrice
                }
            };

            HornTipContainer tipContainer = new HornTipContainer(stackPanel, 110, new Thickness(48, 0, 0, 0));
            // StaysOpen keeps the tip visible while typing; OnPointTbLostFocus closes it.
            _popupOverPrice = new Popup()
            {
                StaysOpen = true,
                AllowsTransparency = true,
                Child = tipContainer,
            };
        }
        #endregion
        #endregion

    }
}
