/*
 * Builds a settings window for stop-loss and take-profit tick counts, with one pair of global
 * values and optional per-variety overrides grouped by market. After construction,
 * UpdateListSource must be called: it keeps the varieties of one product class, fills the market
 * list, loads stored values into the caches, and selects the first market. Selecting a market
 * rebuilds the right-hand rows and fills each row from its override or from the globals. Editing a
 * cell, the fill button and restore-default all change the two shared caches, _dicGlobalPoint and
 * _dicMarketVarietyPoint. Only the save button writes them back through SettingManager.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.SettingPage;
using Flight.Sdk;
using Ths.Sdk;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using OkButton = Flight.FutureTrader.Controls.OkButton;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Widget hosting the whole settings page; the hosting window is found with Window.GetWindow
    /// and closed on save or cancel.
    /// </summary>
    class StopOrderParamSetWidget : Controls.Widget
    {
        /// <summary>
        /// Root grid; Focusable lets a left click on the widget take focus away from a point cell.
        /// </summary>
        private Grid gridMain = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Focusable = true };
        private DockPanel panelTopLeft = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        private TextBlock txtTopLeft = new TextBlock() { TextAlignment = TextAlignment.Left, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, MinHeight = 20, Margin = new Thickness(0, 0, 0, 4), FontWeight = FontWeights.Bold };
        /// <summary>
        /// Price text inside the focus popup; it stays null until InitPriceTip runs on the first
        /// cell focus.
        /// </summary>
        private TextBlock _tbPrice;
        private TextBlock txtTopRight = new TextBlock() { TextAlignment = TextAlignment.Left, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, MinHeight = 20, Margin = new Thickness(0, 0, 0, 0), FontWeight = FontWeights.Bold };
        private DockPanel panelTopRight = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Margin = new Thickness(15, 0, 0, 0) };
        private DockPanel panelMiddle = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Margin = new Thickness(0, 15, 0, 0) };
        private TextBlock txtKindDesTitle = new TextBlock() { TextAlignment = TextAlignment.Left, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, MinHeight = 20, Margin = new Thickness(0, 0, 0, 4), FontWeight = FontWeights.Bold };
        private TextBlock txtKindDes = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Left, MinHeight = 40 };

        /// <summary>
        /// Popup that shows the price difference under the focused point cell; it is created lazily
        /// and then reused for every cell.
        /// </summary>
        private Popup _popupPrice;
        /// <summary>
        /// Market display names taken from the enum descriptions of the loaded varieties; they
        /// serve both as list box text and as keys of _dicMarketVarietyPoint and of the stored
        /// settings.
        /// </summary>
        private List<string> listMarket = new List<string>();
        /// <summary>
        /// Varieties of the currently selected market; SetDefaultListShowRight builds one row from
        /// each.
        /// </summary>
        private List<VarietyInfo> listKind = new List<VarietyInfo>();

        private ListBox listBoxLeft = new ListBox() { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
        /// <summary>
        /// Market names shown on the left; UpdateListSource copies them into listBoxLeft as
        /// ListBoxItems.
        /// </summary>
        private ObservableCollection<string> listShowLeft = new ObservableCollection<string>();
        /// <summary>
        /// Rows bound to listviewRight; their LossPoints and ProfitPoints are edited in place by
        /// the point cells.
        /// </summary>
        private ObservableCollection<StopOrderKindListItem> listShowRight = new ObservableCollection<StopOrderKindListItem>();
        private CuteListview listviewRight = new CuteListview { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch }; // right list
        private GridView gridViewOfRightList = new GridView { AllowsColumnReorder = false };

        /// <summary>
        /// Fill type selector; its item order comes from _unitePointTypeList, and the index checks
        /// 0, 1 and 2 elsewhere depend on that order.
        /// </summary>
        private readonly ComboBox _comboGlobalPointType = new ComboBox()
        {
            Height = 24,
            Width = 100,
            VerticalContentAlignment = VerticalAlignment.Center,
        };

        /// <summary>
        /// Global tick count input; its text is copied into _dicGlobalPoint only when the fill
        /// button is clicked.
        /// </summary>
        FlightNumberTextBoxSpin _tbGlobalPoint = new FlightNumberTextBoxSpin()
        {
            IsShowPopup = false,
            Width = 120,
            Height = 24,
            WaterMark = "请输入跳点数"
        };

        /// <summary>
        /// Varieties of the current product class, keyed as in QuerySupport.VarietyInfos; it is
        /// looked up by each row's VarietyCode to show the description and the price step.
        /// </summary>
        Dictionary<string, VarietyInfo> varietyList = new Dictionary<string, VarietyInfo>();
        /// <summary>
        /// Product class last passed to UpdateListSource; saving hands it to ResetModify.
        /// </summary>
        ProductClass product = ProductClass.Commodity;

        /// <summary>
        /// Index 0 fills both values, index 1 only the stop value and index 2 only the profit
        /// value, as OnBtnFillClick reads them.
        /// </summary>
        List<string> _unitePointTypeList = new List<string>
        {
            GlobalPointSettingType.Unite.GetDescription(),
            GlobalPointSettingType.Stop.GetDescription(),
            GlobalPointSettingType.Profit.GetDescription(),
        };

        /// <summary>
        /// Global stop and profit tick counts kept as strings; rows without an override fall back
        /// to them, and save stores them.
        /// </summary>
        readonly Dictionary<GlobalPointSettingType, string> _dicGlobalPoint = new Dictionary<GlobalPointSettingType, string>
        {
            {GlobalPointSettingType.Stop,"0"},
            {GlobalPointSettingType.Profit,"0"},
        };

        /// <summary>
        /// Overrides per market name, then per variety code, encoded as "loss|profit"; for example
        /// "3|5" means 3 ticks loss and 5 ticks profit.
        /// </summary>
        private Dictionary<String, Dictionary<String, string>> _dicMarketVarietyPoint = new Dictionary<string, Dictionary<string, string>> { };

        public StopOrderParamSetWidget()
        {
            // The layout is built before it becomes Content, and the mouse handler lets a click on
            // empty space pull focus away from a cell.
            InitMainGrid();
            Content = gridMain;
            MouseLeftButtonDown += OnWidgetMouseLeftButtonDown;
            CbasCenter.SendCbas(23, FKeyInput.MenuPanelClick, FMouseInput.None, "止盈止损价差", "跳点数", "设置");
        }

        // 初始化主体结构
        private void InitMainGrid()
        {
            // Three main rows: a 30 px caption bar, the auto-sized global fill area, and the
            // star-sized option area that takes the rest.
            this.SetForegroundKey(BrushKeys.DataUnchanged);
            this.SetBackgroundKey(BrushKeys.F1);
            gridMain.AddRows(new GridLength(30, GridUnitType.Pixel), new GridLength(1, GridUnitType.Auto), new GridLength(1, GridUnitType.Star));

            Grid gridMainOption = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Margin = new Thickness(15, 15, 15, 15) };
            // Option grid: the market column and the variety column in a 1:3 width ratio, and rows
            // in a 6:2:1 height ratio for the lists, the description and the buttons.
            gridMainOption.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(3, GridUnitType.Star));
            gridMainOption.AddRows(new GridLength(6, GridUnitType.Star), new GridLength(2, GridUnitType.Star), new GridLength(1, GridUnitType.Star));

            DockPanel captionBar = new DockPanel { LastChildFill = false, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center }; // 标题栏
            captionBar.SetBackgroundKey(BrushKeys.F3);

            Image imgMainIcon = new Image { Height = 24, Width = 24, Source = WindowCaptionBar.CreateIconImageSource(), Margin = new Thickness(4, 3, 8, 3) };
            TextBlock txtMainCaption = new TextBlock { Text = "止损止盈价差设置", HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center };

            FlightSystemButton closeButton = new FlightSystemButton { ButtonType = FlightSystemButtonType.Close };
            // The close button and the cancel button share WindowClosed, which closes without
            // saving.
            closeButton.Click += WindowClosed;

            HevoIcon _helpIcon = new HevoIcon("Geometry.Question")
            {
                Width = 13,
                Height = 13,
                Margin = new Thickness(0, 0, 3, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            _helpIcon.ToolTip = "价差设置对开仓自动止盈止损、止损开仓、条件单附加止损、止盈止损均生效";

            // The right-docked items are added after the left ones and LastChildFill is false, so
            // the close button sits at the far right with the help icon to its left.
            DockPanel.SetDock(imgMainIcon, Dock.Left);
            DockPanel.SetDock(txtMainCaption, Dock.Left);
            DockPanel.SetDock(closeButton, Dock.Right);
            DockPanel.SetDock(_helpIcon, Dock.Right);
            captionBar.Children.Add(imgMainIcon);
            captionBar.Children.Add(txtMainCaption);
            captionBar.Children.Add(closeButton);
            captionBar.Children.Add(_helpIcon);
            gridMain.AddChild(captionBar, 0, 2, 0, 1);

            txtTopLeft.Text = "市场";
            panelTopLeft.AddChildFLight(SetTextBlockBord(txtTopLeft, false), Dock.Top);

            // 填充左侧市场列表
            listBoxLeft.SelectionChanged += MarketSelectionChanged;
            listBoxLeft.BorderThickness = new Thickness(1);
            listBoxLeft.SetBorderBrushKey(BrushKeys.L1);
            listBoxLeft.SetBackgroundKey(BrushKeys.F1);
            panelTopLeft.AddChildFLight(listBoxLeft, Dock.Top);

            // 填充右侧品种列表
            txtTopRight.Text = "品种列表";

            TextBlock tbTip = new TextBlock() { Text = "（设置为0代表不设置）", VerticalAlignment = VerticalAlignment.Bottom };
            tbTip.SetResourceReference(FontSizeProperty, FontKeys.Smaller);

            // The title border gets no border thickness, so only the tip beside it sets the row
            // apart from the list.
            var borderTxt1 = SetTextBlockBord(txtTopRight, false);
            var titleSp = new StackPanel() { Orientation = Orientation.Horizontal };
            titleSp.Children.Add(borderTxt1);
            titleSp.Children.Add(tbTip);

            panelTopRight.AddChildFLight(titleSp, Dock.Top);
            Border borderList = new Border { BorderThickness = new Thickness(1) };
            borderList.SetBorderBrushKey(BrushKeys.L1);
            borderList.Child = listviewRight;
            listviewRight.SetBackgroundKey(BrushKeys.F1);
            panelTopRight.AddChildFLight(borderList, Dock.Top);

            // Selecting a row updates the variety description below the lists.
            listviewRight.SelectionChanged += KindSelectionChangedHandler;

            gridMainOption.AddChild(panelTopLeft, 0, 0);
            gridMainOption.AddChild(panelTopRight, 1, 0);

            txtKindDesTitle.Text = "品种简介";
            panelMiddle.AddChildFLight(SetTextBlockBord(txtKindDesTitle, false), Dock.Top);

            Border borderTop = SetTextBlockBord(txtKindDes, true);
            borderTop.SetBorderBrushKey(BrushKeys.L1);
            borderTop.SetBackgroundKey(BrushKeys.F1);

            panelMiddle.AddChildFLight(borderTop, Dock.Top);
            // The description panel is placed by hand to span both columns of the middle row.
            gridMainOption.Children.Add(panelMiddle);
            Grid.SetColumn(panelMiddle, 0);
            Grid.SetColumnSpan(panelMiddle, 2);
            Grid.SetRow(panelMiddle, 1);

            DockPanel dpBottom = new DockPanel { LastChildFill = false };
            Button btnCancel = new Button
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Height = 24,
                Width = 80,
                Content = "取消",
            };
            btnCancel.Click += WindowClosed;
            OkButton btnSave = new OkButton
            {
                Content = "保存",
                Width = 50,
                Height = 24,
                Margin = new Thickness(0, 0, 10, 0)
            };
            btnSave.Click += OnBtnSaveClick;
            // Both buttons dock right, so the save button ends up to the left of cancel.
            dpBottom.AddChild(btnCancel, Dock.Right);
            dpBottom.AddChild(btnSave, Dock.Right);

            // 恢复默认按钮
            RecoveryToDefaultButton resetbtn = new RecoveryToDefaultButton(20, 30)
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // Restore default listens to MouseDown rather than Click and changes only the
            // in-memory caches until save.
            resetbtn.MouseDown += RestoreDefault;

            gridMainOption.AddChild(dpBottom, 1, 2);
            gridMainOption.AddChild(resetbtn, 0, 2);

            // The global fill area goes into gridMain's middle auto row, above the option grid.
            var globalControl = GetGlobalSettingControl();
            gridMain.AddChild(globalControl, 0, 1);
            gridMain.AddChild(gridMainOption, 0, 2);
        }
        /// <summary>
        /// Builds the global fill row: fill type combo, tick count box and fill button in three
        /// equal columns under a title.
        /// </summary>
        private UIElement GetGlobalSettingControl()
        {
            var grid = new Grid() { Margin = new Thickness(15, 15, 15, 15) };
            grid.AddRows(new GridLength(1, GridUnitType.Auto), new GridLength(1, GridUnitType.Auto));

            var tb = new TextBlock()
            {
                Text = "统一跳点设置",
                Margin = new Thickness(0, 0, 0, 5),
                VerticalAlignment = VerticalAlignment.Center
            };

            var middleGrid = new Grid();
            middleGrid.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));

            var spType = new StackPanel() { Orientation = Orientation.Horizontal };
            var tbType = new TextBlock()
            {
                Text = "填充类型",
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            tbType.SetFontSizeKey(FontKeys.Smaller);
            tbType.SetForegroundKey(BrushKeys.C2);

            // SelectedIndex is set after the handler is attached, so
            // OnGlobalPointTypeSelectionChanged runs at once and loads the stored stop value (or
            // "1") into the box.
            _comboGlobalPointType.ItemsSource = _unitePointTypeList;
            _comboGlobalPointType.SelectionChanged += OnGlobalPointTypeSelectionChanged;
            _comboGlobalPointType.SelectedIndex = 0;

            spType.Children.Add(tbType);
            spType.Children.Add(_comboGlobalPointType);

            var spPoint = new StackPanel() { Orientation = Orientation.Horizontal };
            var tbPoint = new TextBlock()
            {
                Text = "跳点数",
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            tbPoint.SetFontSizeKey(FontKeys.Smaller);
            tbPoint.SetForegroundKey(BrushKeys.C2);

            // A validate rule is set on the global box, unlike the per-row cells whose validation
            // is switched off.
            _tbGlobalPoint.SetValidateRule(TextBoxContentValidateHelper.OnNullablePointValidateRule);
            _tbGlobalPoint.ValueChanged += OnGlobalPointValueChanged;
            spPoint.Children.Add(tbPoint);
            spPoint.Children.Add(_tbGlobalPoint);

            var okBtn = new OkButton() { Content = "填充", Width = 50, Height = 24 };

            // The fill button's enabled state follows the global box's text through
            // FillBtnEnableConverter.
            var binding = new Binding()
            {
                Path = new PropertyPath(TextBox.TextProperty),
                Source = _tbGlobalPoint,
                Mode = BindingMode.OneWay,
                Converter = new FillBtnEnableConverter()
            };
            okBtn.SetBinding(UIElement.IsEnabledProperty, binding);
            okBtn.Click += OnBtnFillClick;

            middleGrid.AddChild(spType, 0, 0);
            middleGrid.AddChild(spPoint, 1, 0);
            middleGrid.AddChild(okBtn, 2, 0);

            grid.AddChild(tb, 0, 0);
            grid.AddChild(middleGrid, 0, 1);

            return grid;
        }

        /// <summary>
        /// Loads the varieties of the given product class and rebuilds both lists and the caches.
        /// If no variety matches, it returns before touching the lists, so the earlier contents
        /// stay.
        /// </summary>
        public void UpdateListSource(ProductClass product = ProductClass.Commodity)
        {
            this.product = product;
            varietyList.Clear();
            foreach (var item in QuerySupport.VarietyInfos)
            {
                if (item.Value.ProductClass == product)
                {
                    varietyList.Add(item.Key, item.Value);
                }
            }
            if (varietyList == null || varietyList.Count == 0)
            {
                return;
            }

            listShowLeft.Clear();
            // Distinct markets of the kept varieties; their enum descriptions become the names
            // used as cache keys.
            IEnumerable<Exchange_F> listMarketOrigin = varietyList.Values.Select(a => a.Market).Distinct(); // get list of Market
            listMarket = listMarketOrigin.Select(a => a.GetEnumDescription()).ToList();
            foreach (var marketStr in listMarket)
            {
                listShowLeft.Add(marketStr);
            }

            // listKind is filled with every variety here, but the market selection at the end
            // clears it and keeps only the selected market.
            foreach (var oneVarietyOrigin in varietyList)
            {
                listKind.Add(oneVarietyOrigin.Value);
            }

            listBoxLeft.Items.Clear();
            foreach (var item in listShowLeft)
            {
                listBoxLeft.Items.Add(CreateListItem(item));
            }

            // SelectedValuePath makes listviewRight.SelectedValue the row's VarietyCode, which
            // KindSelectionChangedHandler uses as a lookup key.
            listviewRight.ItemsSource = listShowRight;
            listviewRight.SelectedValuePath = "VarietyCode";
            listviewRight.View = gridViewOfRightList;
            gridViewOfRightList.Columns.Clear();
            gridViewOfRightList.Columns.Add(new GridViewColumn { Header = "品种", Width = 90, DisplayMemberBinding = new Binding("VarietyName") });

            // Both point columns bind cell text two-way to the named row property and carry that
            // name in Tag.
            GridViewColumn stopPointGridView = GetPointColumn("止损跳点数", "LossPoints");
            gridViewOfRightList.Columns.Add(stopPointGridView);

            GridViewColumn profitPointGridView = GetPointColumn("止盈跳点数", "ProfitPoints");
            gridViewOfRightList.Columns.Add(profitPointGridView);

            // The cache is read before the first market is selected, because selecting it runs
            // MarketSelectionChanged, which rebuilds rows with zeros and then fills them from this
            // cache through UpdatePoint.
            InitPointCache(); // 最后初始化缓存 ，防止缓存的值被重置

            listBoxLeft.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a column whose cells are spin boxes bound two-way to propertyName, updated on
        /// every keystroke so the row value and the popup price follow typing.
        /// </summary>
        private GridViewColumn GetPointColumn(string header, string propertyName)
        {
            GridViewColumn gridView = new GridViewColumn()
            {
                Header = header,
                Width = 175,
            };
            FrameworkElementFactory cellFactory = new FrameworkElementFactory(typeof(FlightNumberTextBoxSpin));
            cellFactory.SetValue(FlightNumberTextBoxSpin.IsShowPopupProperty, false);
            cellFactory.SetValue(WidthProperty, 120d);
            cellFactory.SetValue(HeightProperty, 24d);
            cellFactory.SetValue(FlightTextBoxWithUpDown.EnableValidateRuleProperty, false);
            cellFactory.SetBinding(TextBox.TextProperty, new Binding(propertyName) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            cellFactory.SetValue(MarginProperty, new Thickness(20, 0, 0, 0));
            // Tag holds the bound property name, so the shared handlers can tell a loss cell from
            // a profit cell by comparing it with "LossPoints".
            cellFactory.SetValue(TagProperty, propertyName);
            // Each cell gets the text, load and focus handlers that keep the override cache and
            // the price popup in step.
            cellFactory.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnPointTextChanged));
            cellFactory.AddHandler(LoadedEvent, new RoutedEventHandler(OnPointTbLoaded));
            cellFactory.AddHandler(GotFocusEvent, new RoutedEventHandler(OnPointTbGetFocus));
            cellFactory.AddHandler(LostFocusEvent, new RoutedEventHandler(OnPointTbLostFocus));
            gridView.CellTemplate = new DataTemplate
            {
                VisualTree = cellFactory
            };
            return gridView;
        }

        // 左侧市场列表的创建
        private ListBoxItem CreateListItem(string option)
        {
            // Market items carry the plain name as Content, which GetSelectedMarketName reads
            // back.
            ListBoxItem item = new ListBoxItem
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Height = 22,
                Content = option
            };
            return item;
        }

        /// <summary>
        /// 下部分底部控件内容设置到 右侧品种列表的第一个
        /// </summary>
        private void ChangeBottomContentToFirst()
        {
            // With an empty row list the description keeps whatever it showed before.
            if (listShowRight.Count != 0)
            {
                var code = listShowRight[0].VarietyCode;
                // A missing code leaves varietyInfo null, and UpdateVarietyInfo then changes
                // nothing.
                varietyList.TryGetValue(code, out var varietyInfo);
                UpdateVarietyInfo(varietyInfo);
            }
        }

        /// <summary>
        /// Writes the name, code, contract size and price step of the variety into the description
        /// text; null input leaves the text unchanged.
        /// </summary>
        private void UpdateVarietyInfo(VarietyInfo varietyInfo)
        {
            if (varietyInfo != null)
            {
                string unit;
                // XDCE varieties show a point value in yuan; all others show units per lot with
                // the unit name.
                if (varietyInfo.Market == Exchange_F.XDCE)
                {
                    unit = $"点值{varietyInfo.TradeUnit}元";
                }
                else
                {
                    unit = $"每手{varietyInfo.TradeUnit}{varietyInfo.UnitName}";
                }
                string text = $"   {varietyInfo.Name}{varietyInfo.Type}   {unit}\n   跳点（最小变动价位）：{varietyInfo.PriceStep}";
                txtKindDes.Text = text;
            }
        }

        /// <summary>
        /// Copies the global box into the globals according to the fill type, adjusts the
        /// overrides, and refreshes the visible rows. The text is stored as typed; the integer
        /// parse happens later in UpdatePoint.
        /// </summary>
        private void OnBtnFillClick(object sender, RoutedEventArgs e)
        {
            string pointStr = _tbGlobalPoint.Text;
            int typeIndex = _comboGlobalPointType.SelectedIndex;
            // Both values are set and every override is dropped, so every row in every market
            // falls back to the globals.
            if (typeIndex == 0) //统一设置
            {
                _dicGlobalPoint[GlobalPointSettingType.Stop] = pointStr;
                _dicGlobalPoint[GlobalPointSettingType.Profit] = pointStr;
                _dicMarketVarietyPoint.Clear();
            }
            else if (typeIndex == 1) //止损统一设置
            {
                _dicGlobalPoint[GlobalPointSettingType.Stop] = pointStr;
                // Only the stop half of each override is replaced; for example "2|4" with a stop
                // of "6" becomes "6|4", and the profit part is kept.
                UpdateMarketVarietyPointToGlobal(GlobalPointSettingType.Stop);
            }
            else
            {
                _dicGlobalPoint[GlobalPointSettingType.Profit] = pointStr;
                UpdateMarketVarietyPointToGlobal(GlobalPointSettingType.Profit);
            }

            UpdatePoint();

            CbasCenter.SendCbas(23, FKeyInput.MenuPanelClick, FMouseInput.None, "止盈止损价差", "统一跳点数设置", "填充");
        }

        /// <summary>
        /// Loads the stored value that matches the chosen type into the global box: the stop value
        /// for index 0 and 1 and the profit value for index 2, with "1" when nothing is stored.
        /// </summary>
        private void OnGlobalPointTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox.SelectedIndex == 0 || comboBox.SelectedIndex == 1)
            {
                string pointCacheStr = SettingManager.Instance.GetValueByAttributeName(SettingPageKeys.StopGlobalPoint, GlobalPointSettingType.Stop.ToString());
                _tbGlobalPoint.Text = string.IsNullOrEmpty(pointCacheStr) ? "1" : pointCacheStr;
            }
            else
            {
                string pointCacheStr = SettingManager.Instance.GetValueByAttributeName(SettingPageKeys.StopGlobalPoint, GlobalPointSettingType.Profit.ToString());
                _tbGlobalPoint.Text = string.IsNullOrEmpty(pointCacheStr) ? "1" : pointCacheStr;
            }

            CbasCenter.SendCbas(23, FKeyInput.MenuPanelClick, FMouseInput.None, "止盈止损价差", "统一跳点数设置", "填充类型", comboBox.SelectedValue?.ToString());
        }

        // 右下角 响应 确定按钮 事件
        private void OnBtnSaveClick(object sender, RoutedEventArgs e)
        {
            // Stores the two globals under the Stop and Profit names;
            // OnGlobalPointTypeSelectionChanged and InitPointCache read them back by the same
            // names.
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                {GlobalPointSettingType.Stop.ToString(), _dicGlobalPoint[GlobalPointSettingType.Stop]},
                {GlobalPointSettingType.Profit.ToString(), _dicGlobalPoint[GlobalPointSettingType.Profit]},
            };
            SettingManager.Instance.SetValuePairs(SettingPageKeys.StopGlobalPoint, dic);

            // ResetModify is called before the loop below, which writes the overrides one by one.
            SettingManager.Instance.ResetModify(product, "Stop-LossProfitPointSet");
            foreach (var marketPair in _dicMarketVarietyPoint)
            {
                foreach (var varietyPair in marketPair.Value)
                {
                    string[] arr = varietyPair.Value.Split('|');
                    // Overrides equal to both globals are not written; with globals "2" and "3",
                    // "2|3" is skipped and "2|4" is saved, as is any value that does not split
                    // into two parts.
                    if (arr.Length != 2 || arr[0] != _dicGlobalPoint[GlobalPointSettingType.Stop] || arr[1] != _dicGlobalPoint[GlobalPointSettingType.Profit])
                    {
                        SettingManager.Instance.UpdateStopLossProfitPoint(marketPair.Key, varietyPair.Key, varietyPair.Value);
                    }
                }
            }

            // The window closes before the change notification is sent.
            Window.GetWindow(this)?.Close();

            NotifyCommands.Instance.InvokeTradeSettingsChanged(ConfigureKeys.StopAutoWhenOpen);
            CbasCenter.SendCbas(23, FKeyInput.MenuPanelClick, FMouseInput.None, "止盈止损价差", "设置", "保存");
        }

        // 恢复默认
        private void RestoreDefault(object sender, MouseButtonEventArgs e)
        {
            // Asks for confirmation; only an explicit true clears anything, and a closed dialog
            // (null) counts as cancel.
            bool? result = MessageShow.ShowPrompt(
                new MessagePromptControl("确定恢复并清空所有止损止盈价差设置？", "确认恢复", "    取消    "),
                "恢复默认"
                , Window.GetWindow(this));

            if (result != null && (bool)result)
            {
                // Globals go back to "0" and the overrides are cleared in memory only; nothing is
                // stored until save.
                _dicGlobalPoint[GlobalPointSettingType.Stop] = "0";
                _dicGlobalPoint[GlobalPointSettingType.Profit] = "0";
                _dicMarketVarietyPoint.Clear();

                UpdatePoint();
            }
        }

        /// <summary>
        /// Closes the hosting window without saving; edits made in the caches are lost with the
        /// widget.
        /// </summary>
        public void WindowClosed(object ob, EventArgs e)
        {
            Window.GetWindow(this)?.Close();
            CbasCenter.SendCbas(23, FKeyInput.MenuPanelClick, FMouseInput.None, "止盈止损价差", "设置", "取消");
        }

        /// <summary>
        /// Rebuilds the rows for the selected market: it collects that market's varieties, creates
        /// rows with zero points, applies the overrides or globals, and shows the first row's
        /// description. Any exception is logged rather than thrown into the selection event.
        /// </summary>
        private void MarketSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                string market = GetSelectedMarketName();
                listKind.Clear();
                foreach (var oneVarietyOrigin in varietyList)
                {
                    // Varieties are matched by their market's enum description, the same text used
                    // as the list item name.
                    if (market == oneVarietyOrigin.Value.Market.GetEnumDescription())
                    {
                        listKind.Add(oneVarietyOrigin.Value);
                    }
                }
                SetDefaultListShowRight();
                UpdatePoint();

                ChangeBottomContentToFirst();
            }
            catch (Exception ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "StopOrderParamSetWidget.MarketSelectionChanged", ex.ToString() ?? "");
            }
        }

        /// <summary>
        /// Runs on every text change of a point cell and records the row's full "loss|profit" pair
        /// under the selected market. Unchanged rows recorded this way do no harm, since save skips
        /// entries equal to the globals.
        /// </summary>
        private void OnPointTextChanged(object sender, TextChangedEventArgs args)
        {
            TextBox tb = sender as TextBox;
            StopOrderKindListItem item = tb.DataContext as StopOrderKindListItem;
            if (item == null)
            {
                return;
            }

            string marketName = GetSelectedMarketName();
            if (_dicMarketVarietyPoint.TryGetValue(marketName, out Dictionary<string, string> dic))
            {
                // Both values are written together, so editing one column also stores the row's
                // current value of the other.
                dic[item.VarietyCode] = item.LossPoints + "|" + item.ProfitPoints;
            }
            else
            {
                _dicMarketVarietyPoint[marketName] = new Dictionary<string, string> { { item.VarietyCode, item.LossPoints + "|" + item.ProfitPoints } };
            }

            varietyList.TryGetValue(item.VarietyCode, out var variety);
            if (variety != null)
            {
                TextBlock tbPrice = _tbPrice;
                if (tbPrice != null)
                {
                    // Price difference is ticks times price step; for example 4 loss ticks with a
                    // step of 0.5 show 2.
                    var price = (tb.Tag.ToString() == "LossPoints" ? item.LossPoints : item.ProfitPoints) * variety.PriceStep;
                    tbPrice.Text = price.ToString();
                }
            }

            // IsLoaded and the comparison with the global box limit this to edits made while the
            // widget is shown.
            if (IsLoaded && tb.Text != _tbGlobalPoint.Text)
            {
                CbasCenter.SendCbas(23, FKeyInput.MenuPanelClick, FMouseInput.None, "止盈止损价差", variety?.Name,
                    "跳点数", "选择");
            }
        }

        /// <summary>
        /// Removes the validate rule from each cell as it loads, in addition to the disabled
        /// validation set in the cell factory.
        /// </summary>
        private void OnPointTbLoaded(object sender, RoutedEventArgs e)
        {
            (sender as FlightNumberTextBoxSpin).SetValidateRule(null);
        }

        /// <summary>
        /// Opens the shared price popup under the focused cell and shows that cell's current price
        /// difference.
        /// </summary>
        private void OnPointTbGetFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            StopOrderKindListItem item = tb.DataContext as StopOrderKindListItem;
            if (item == null)
            {
                return;
            }

            // The popup and its text are created on the first focus and reused afterward.
            if (_popupPrice == null)
            {
                InitPriceTip();
            }

            if (_popupPrice != null)
            {
                _popupPrice.PlacementTarget = tb;
                _popupPrice.Placement = PlacementMode.Bottom;
                _popupPrice.IsOpen = true;
            }

            varietyList.TryGetValue(item.VarietyCode, out var variety);
            if (variety != null)
            {
                TextBlock tbPrice = _tbPrice;
                if (tbPrice != null)
                {
                    var price = (tb.Tag.ToString() == "LossPoints" ? item.LossPoints : item.ProfitPoints) * variety.PriceStep;
                    tbPrice.Text = price.ToString();
                }
            }
        }

        /// <summary>
        /// Closing on lost focus keeps only one cell's popup visible, since all cells share it.
        /// </summary>
        private void OnPointTbLostFocus(object sender, RoutedEventArgs e)
        {
            if (_popupPrice != null)
            {
                _popupPrice.IsOpen = false;
            }
        }

        /// <summary>
        /// Shows the description of the selected row's variety; it returns early when the selection
        /// is cleared.
        /// </summary>
        private void KindSelectionChangedHandler(object ob, EventArgs e)// 选中右侧品种列表项目的变动 同步 左下显示的品种数值；
        {
            if (listviewRight.SelectedItem as StopOrderKindListItem == null)
            {
                return;
            }
            string code = listviewRight.SelectedValue as string;
            varietyList.TryGetValue(code, out var varietyInfo);
            UpdateVarietyInfo(varietyInfo);
        }

        /// <summary>
        /// Reports only while the widget is loaded, so values set during setup are not counted.
        /// </summary>
        private void OnGlobalPointValueChanged(int obj)
        {
            if (this.IsLoaded)
            {
                CbasCenter.SendCbas(23, FKeyInput.MenuPanelClick, FMouseInput.None, "止盈止损价差", "统一跳点数设置", "跳点数", "设置");
            }
        }

        /// <summary>
        /// Moving focus to the root grid takes it from any point cell, whose lost-focus handler
        /// then closes the price popup.
        /// </summary>
        private void OnWidgetMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            gridMain.Focus();
        }

        /// <summary>
        /// Loads the stored globals, with any value that is not an integer becoming "0" (for
        /// example an empty string), and then loads each market's stored overrides by market name.
        /// </summary>
        private void InitPointCache()
        {
            string pointStr = SettingManager.Instance.GetValueByAttributeName(SettingPageKeys.StopGlobalPoint, GlobalPointSettingType.Stop.ToString());
            if (!int.TryParse(pointStr, out int point))
            {
                pointStr = "0";
            }
            _dicGlobalPoint[GlobalPointSettingType.Stop] = pointStr;

            string pointStr2 = SettingManager.Instance.GetValueByAttributeName(SettingPageKeys.StopGlobalPoint, GlobalPointSettingType.Profit.ToString());
            if (!int.TryParse(pointStr2, out int point2))
            {
                pointStr2 = "0";
            }
            _dicGlobalPoint[GlobalPointSettingType.Profit] = pointStr2;

            foreach (string market in listMarket)
            {
                Dictionary<string, string> dic = SettingManager.Instance.GetStopLossProfitPoint(market);
                _dicMarketVarietyPoint[market] = dic;
            }
        }

        /// <summary>
        /// Applies the cached values to the rows of the selected market: a row with an override
        /// takes both numbers from its "loss|profit" string, and any other row takes both globals.
        /// Each part must be an integer string for Convert.ToInt32.
        /// </summary>
        private void UpdatePoint()
        {
            string marketName = GetSelectedMarketName();

            _dicMarketVarietyPoint.TryGetValue(marketName, out Dictionary<string, string> dicMarket);

            foreach (StopOrderKindListItem item in listShowRight)
            {
                if (dicMarket != null && dicMarket.TryGetValue(item.VarietyCode, out string pointStr))
                {
                    // For example "3|5" gives LossPoints 3 and ProfitPoints 5.
                    string[] arr = pointStr.Split('|');
                    item.LossPoints = Convert.ToInt32(arr[0]);
                    item.ProfitPoints = Convert.ToInt32(arr[1]);
                }
                else
                {
                    if (_dicGlobalPoint.TryGetValue(GlobalPointSettingType.Stop, out var value))
                    {
                        item.LossPoints = Convert.ToInt32(value);
                    }

                    if (_dicGlobalPoint.TryGetValue(GlobalPointSettingType.Profit, out var value2))
                    {
                        item.ProfitPoints = Convert.ToInt32(value2);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the selected market item's text, or null when nothing is selected or the index
        /// is outside the items.
        /// </summary>
        private string GetSelectedMarketName()
        {
            int index = listBoxLeft.SelectedIndex;
            if (index < 0 || index > listBoxLeft.Items.Count - 1)
            {
                return null;
            }

            return (listBoxLeft.Items[index] as ListBoxItem).Content as string;
        }

        /// <summary>
        /// Rebuilds the override cache, replacing one half of every entry with the matching global
        /// and keeping the other half. Entries that do not split into two parts are left out, and a
        /// market with no valid entries disappears, so its rows fall back to the globals.
        /// </summary>
        private void UpdateMarketVarietyPointToGlobal(GlobalPointSettingType settingType)
        {
            var dicNew = new Dictionary<string, Dictionary<string, string>>();

            foreach (var pair in _dicMarketVarietyPoint)
            {
                foreach (var innerPair in pair.Value.ToList())
                {
                    string[] arr = innerPair.Value.Split('|');
                    if (arr.Length != 2) continue;

                    string newPointStr = settingType == GlobalPointSettingType.Stop ?
                        _dicGlobalPoint[GlobalPointSettingType.Stop] + "|" + arr[1] :
                        arr[0] + "|" + _dicGlobalPoint[GlobalPointSettingType.Profit];

                    if (!dicNew.TryGetValue(pair.Key, out var dic))
                    {
                        // The inner dictionary is created on the first valid entry of each market
                        // and then reused for the rest.
                        dicNew[pair.Key] = new Dictionary<string, string>();
                        dicNew[pair.Key][innerPair.Key] = newPointStr;
                    }
                    else
                    {
                        dic[innerPair.Key] = newPointStr;
                    }
                }
            }
            // The rebuilt dictionary replaces the old one, so no entry from the old cache remains.
            _dicMarketVarietyPoint = dicNew;
        }

        /// <summary>
        /// Creates one row per variety of the selected market with zero points; UpdatePoint must
        /// follow to show the real values.
        /// </summary>
        private void SetDefaultListShowRight()
        {
            listShowRight.Clear();
            foreach (var oneItem in listKind)
            {
                listShowRight.Add(new StopOrderKindListItem
                {
                    VarietyName = oneItem.Name,
                    VarietyCode = oneItem.Type,
                    PriceStep = oneItem.PriceStep,
                    LossPoints = 0,
                    ProfitPoints = 0,
                });
            }
        }

        /// <summary>
        /// Wraps a text block in a border; only needTopBord gives it a visible thickness, though
        /// the brush is set either way.
        /// </summary>
        private Border SetTextBlockBord(TextBlock txtBlock, bool needTopBord = true)
        {
            Border bord = new Border();
            bord.Child = txtBlock;
            if (needTopBord)
            {
                bord.BorderThickness = new Thickness(1);
            }
            bord.SetBorderBrushKey(BrushKeys.L1);
            return bord;
        }

        /// <summary>
        /// Builds the price popup once: a "价差：" title and the _tbPrice value text, which starts as
        /// "--", inside a HornTipContainer.
        /// </summary>
        private void InitPriceTip()
        {
            TextBlock tbPriceTitle = new TextBlock()
            {
                Text = "价差："
            };
            _tbPrice = new TextBlock()
            {
                Text = "--"
            };

            tbPriceTitle.SetForegroundKey(BrushKeys.Gray9);
            tbPriceTitle.SetFontSizeKey(FontKeys.Small);
            _tbPrice.SetForegroundKey(BrushKeys.Gray9);
            _tbPrice.SetFontSizeKey(FontKeys.Small);
            var content = new HornTipContainer(new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Children = { tbPriceTitle, _tbPrice }
            }, 110, new Thickness(48, 0, 0, 0));

            // StaysOpen keeps the popup open when focus moves elsewhere, so it is closed by
            // OnPointTbLostFocus instead.
            _popupPrice = new Popup
            {
                StaysOpen = true,
                AllowsTransparency = true,
                Child = content
            };
        }
    }
}
