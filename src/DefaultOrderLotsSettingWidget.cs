/*
 * Builds a settings panel where the user sets the default order lot count for each futures variety
 * and one global default that fills every row. UpdateListSource loads the varieties of one product
 * class, groups them by market and reads the saved lots into a per-variety cache. Edits in the
 * right-hand list go into that cache, which UpdateLots reads back whenever the shown market
 * changes, so values survive switching markets. Fill and restore replace the global value and
 * clear the cache. Save writes the global value, resets the product's lots and then stores only
 * the varieties that differ from the global value.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ths.Sdk;
using OkButton = Flight.FutureTrader.Controls.OkButton;

namespace Flight.FutureTrader {
    class DefaultOrderLotsSettingWidget : Controls.Widget {

        //总容器
        Grid gridMain = new Grid() {
            Margin = new Thickness(15),
        };

        //顶行容器
        DockPanel panelTopLeft = new DockPanel();
        /// <summary>
        /// Header text for the market column; txtTopRight plays the same role above the variety
        /// list.
        /// </summary>
        TextBlock txtTopLeft = new TextBlock() {
            TextAlignment = TextAlignment.Left,
            MinHeight = 20,
            Margin = new Thickness(0, 0, 0, 4),
            FontWeight = FontWeights.Bold
        };
        TextBlock txtTopRight = new TextBlock {
            TextAlignment = TextAlignment.Left,
            MinHeight = 20,
            Margin = new Thickness(0, 0, 0, 4),
            FontWeight = FontWeights.Bold
        };
        DockPanel panelTopRight = new DockPanel() {
            Margin = new Thickness(15, 0, 0, 0)
        };

        //数据缓存
        List<DefaultLotsVM> listKind = new List<DefaultLotsVM>();
        /// <summary>
        /// Varieties of the current product class, keyed by variety code; filled by
        /// UpdateListSource and used to look up the description of the selected row.
        /// </summary>
        Dictionary<string, VarietyInfo> varietyList = new Dictionary<string, VarietyInfo>();

        //市场&品种列表
        System.Windows.Controls.ListBox listBoxLeft = new System.Windows.Controls.ListBox {
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
        };
        /// <summary>
        /// Market descriptions shown on the left, in the order they first appear in varietyList.
        /// </summary>
        ObservableCollection<string> listShowLeft = new ObservableCollection<string>();
        /// <summary>
        /// Rows of the market selected on the left; it is the list view's ItemsSource, so clearing
        /// and refilling it redraws the list.
        /// </summary>
        ObservableCollection<DefaultLotsVM> listShowRight = new ObservableCollection<DefaultLotsVM>();
        /// <summary>
        /// Market descriptions compared against DefaultLotsVM.Market to filter rows.
        /// </summary>
        List<string> marketList = new List<string>();
        CuteListview listviewRight = new CuteListview() {
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
        };
        GridView gridViewOfRightList = new GridView();

        //中间行容器
        DockPanel panelMiddle = new DockPanel() {
            Margin = new Thickness(0, 15, 0, 0)
        };
        TextBlock txtKindDesTitle = new TextBlock() {
            TextAlignment = TextAlignment.Left,
            MinHeight = 20,
            Margin = new Thickness(0, 0, 0, 4),
            FontWeight = FontWeights.Bold
        };
        TextBlock txtKindDes = new TextBlock() {
            TextAlignment = TextAlignment.Left,
            MinHeight = 40,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };

        //参数定义
        ProductClass product = ProductClass.Future;
        /// <summary>
        /// Lot count used for every variety that has no entry in _dicMarketVarietyPoint; also the
        /// reference value that Save compares against.
        /// </summary>
        private int _globalLots = 1;
        /// <summary>
        /// Per-variety lot counts as strings, keyed by DefaultLotsVM.Type; loaded from settings,
        /// updated by cell edits and cleared by fill and restore.
        /// </summary>
        private Dictionary<string, string> _dicMarketVarietyPoint = new Dictionary<string, string>();
        private readonly FlightNumberTextBoxSpin _tbGlobalPoint = new FlightNumberTextBoxSpin {
            IsShowPopup = false,
            Width = 120,
            Height = 24,
            WaterMark = "请输入默认手数",
            Text = "1"
        };

        //恢复默认
        RecoveryToDefaultButton rtdbtn = new RecoveryToDefaultButton(20, 30);

        public DefaultOrderLotsSettingWidget() {
            InitMainGrid();
            this.Content = gridMain;
        }

        /// <summary>
        /// Lays out a two-column grid (1:2 width) with four rows: the global setting, the market
        /// and variety lists, the variety description, and the buttons.
        /// </summary>
        private void InitMainGrid() {

            this.SetForegroundKey(BrushKeys.DataUnchanged);
            this.SetBackgroundKey(BrushKeys.F1);

            gridMain.AddColumns(new GridLength(1, GridUnitType.Star),
                                           new GridLength(2, GridUnitType.Star));
            gridMain.AddRows(new GridLength(1, GridUnitType.Auto),
                                     new GridLength(6, GridUnitType.Star),
                                     new GridLength(2, GridUnitType.Star),
                                     new GridLength(1, GridUnitType.Star));

            // The global setting block spans both columns of the first row.
            var globalSettingControl = GetGlobalSettingControl();
            gridMain.AddChild(globalSettingControl, 0, 0, 2, 1);


            #region 市场列表+品种列表
            txtTopLeft.Text = "市场";
            panelTopLeft.AddChildFLight(SetTextBlockBord(txtTopLeft, needTopBord: false), Dock.Top);

            // Picking a market refilters the right list; see MarketSelectionChanged.
            listBoxLeft.SelectionChanged += MarketSelectionChanged;
            listBoxLeft.BorderThickness = new Thickness(1);
            listBoxLeft.SetBorderBrushKey(BrushKeys.L1);
            listBoxLeft.SetBackgroundKey(BrushKeys.F1);
            panelTopLeft.AddChildFLight(listBoxLeft, Dock.Top);

            txtTopRight.Text = "品种列表";
            panelTopRight.AddChildFLight(SetTextBlockBord(txtTopRight, needTopBord: false), Dock.Top);

            Border borderRight = new Border { BorderThickness = new Thickness(1) };
            borderRight.SetBorderBrushKey(BrushKeys.L1);
            borderRight.Child = listviewRight;
            listviewRight.SetBackgroundKey(BrushKeys.F1);
            panelTopRight.AddChildFLight(borderRight, Dock.Top);
            // Selecting a row shows that variety's details in the description box.
            listviewRight.SelectionChanged += KindListSelectionChangedHandler;

            gridMain.AddChild(panelTopLeft, 0, 1);
            gridMain.AddChild(panelTopRight, 1, 1);
            #endregion

            #region 品种简介
            txtKindDesTitle.Text = "品种简介";
            panelMiddle.AddChild(SetTextBlockBord(txtKindDesTitle, needTopBord: false), Dock.Top);

            // Only the description body gets a full border; the section titles use needTopBord
            // false and so keep a zero-thickness border.
            var desBorder = SetTextBlockBord(txtKindDes, needTopBord: true);
            desBorder.SetBorderBrushKey(BrushKeys.L1);
            desBorder.SetBackgroundKey(BrushKeys.F1);
            panelMiddle.AddChild(desBorder, Dock.Top);

            gridMain.AddChild(panelMiddle, 0, 2, 2, 1);
            #endregion

            //确定保存
            DockPanel lastRowContainer = new DockPanel { LastChildFill = false };
            var cancelBtn = new System.Windows.Controls.Button() {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Height = 24,
                Width = 80,
                Content = "取消"
            };
            cancelBtn.Click += OnBtnCancelClick;

            var okBtn = new OkButton() {
                Content = "保存",
                Width = 50,
                Height = 24,
                Margin = new Thickness(0, 0, 10, 0)
            };
            okBtn.Click += OnBtnSaveClick;

            lastRowContainer.AddChild(cancelBtn, Dock.Right);
            lastRowContainer.AddChild(okBtn, Dock.Right);
            gridMain.AddChild(lastRowContainer, 1, 3);


            gridMain.AddChild(rtdbtn, 0, 3);
            // Restore is wired to a mouse press on the custom button rather than a Click event.
            rtdbtn.MouseLeftButtonDown += RecoveryRightList;
        }

        /// <summary>
        /// Builds the global block: a title row, then a "default lots" label, the number box and a
        /// fill button.
        /// </summary>
        private UIElement GetGlobalSettingControl() {
            Grid root = new Grid {
                //公共设置
                Margin = new Thickness(0, 0, 0, 15)
            };
            root.AddRows(new GridLength(1, GridUnitType.Auto), new GridLength(1, GridUnitType.Auto));
            Grid content = new Grid();
            content.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            TextBlock title = new TextBlock {
                Text = "统一手数设置",
                Margin = new Thickness(0, 0, 0, 5),
                VerticalAlignment = VerticalAlignment.Center,
            };
            StackPanel contentLeft = new StackPanel {
                Orientation = System.Windows.Controls.Orientation.Horizontal
            };
            var label = new TextBlock() {
                Text = "默认手数",
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            }.SetFontSizeKey(FontKeys.Smaller)
             .SetForegroundKey(BrushKeys.C2);
            contentLeft.Children.Add(label);
            contentLeft.Children.Add(_tbGlobalPoint);

            var triggerButton = new OkButton {
                Content = "填充",
                Width = 50,
                Height = 24
            };
            // The fill button is enabled or disabled from the number box's text through
            // FillBtnEnableConverter, so its state follows every text change.
            var multivalueBinding = new Binding {
                Path = new PropertyPath(TextBox.TextProperty),
                Source = _tbGlobalPoint,
                Mode = BindingMode.OneWay,
                Converter = new FillBtnEnableConverter()
            };
            triggerButton.SetBinding(IsEnabledProperty, multivalueBinding);
            triggerButton.Click += OnBtnFillClick;

            content.AddChild(contentLeft, 0, 0);
            content.AddChild(triggerButton, 1, 0);
            root.AddChild(title, 0, 0);
            root.AddChild(content, 0, 1, 2, 1);
            return root;
        }

        /// <summary>
        /// Reloads everything for one product class. The order matters: rows are built with a
        /// placeholder of 1, the cache is loaded, and only then is the first market selected so
        /// that UpdateLots can apply the loaded values.
        /// </summary>
        public void UpdateListSource(ProductClass product = ProductClass.Future) {
            this.product = product;

            // Copies only the varieties whose ProductClass matches the requested one out of the
            // shared variety table.
            varietyList.Clear();
            foreach (var pair in QuerySupport.VarietyInfos) {
                if (pair.Value.ProductClass == product) {
                    varietyList.Add(pair.Key, pair.Value);
                }
            }

            // With no matching varieties the method stops here, and the lists and cache keep
            // whatever they held before.
            if (varietyList == null || varietyList.Count == 0) {
                return;
            }

            if (listKind.Count != 0) {
                listKind.Clear();
            }

            //市场
            var markets = varietyList.Values.Select(a => a.Market).Distinct();
            marketList = markets.Select(a => a.GetEnumDescription()).ToList();

            //品种
            foreach (var item in varietyList) {
                var model = new DefaultLotsVM();
                model.Kind = item.Value.Name;
                model.Type = item.Key;
                model.Market = item.Value.Market.GetEnumDescription();
                // Placeholder value; UpdateLots replaces it with the cached or global value once a
                // market is selected.
                model.DefaultOrderLotsNum = 1;
                model.PriceUnit = item.Value.PriceUnit;
                listKind.Add(model);
            }

            //套利数据处理
            listKind.Add(GetArbitrageItem(Exchange_F.CZCE));
            listKind.Add(GetArbitrageItem(Exchange_F.DCE));

            //左侧市场布局
            listShowLeft.Clear();
            foreach (var item in marketList) {
                listShowLeft.Add(item);
            }
            listBoxLeft.Items.Clear();
            foreach (var item in listShowLeft) {
                listBoxLeft.Items.Add(CreateListItem(item));
            }

            //右侧品种列表
            listShowRight.Clear();
            foreach (var item in listKind) {
                // Pre-fills the right list with the first market's rows; MarketSelectionChanged
                // rebuilds the same set when index 0 is selected below.
                if (item.Market == marketList.FirstOrDefault()) {
                    listShowRight.Add(item);
                }
            }
            //右侧数据绑定
            listviewRight.ItemsSource = listShowRight;
            // SelectedValue then yields the variety code, which KindListSelectionChangedHandler
            // uses as the varietyList key.
            listviewRight.SelectedValuePath = "Type";

            //右侧品种列表布局
            listviewRight.View = gridViewOfRightList;
            // Columns are cleared first so that repeated calls do not add duplicate columns.
            gridViewOfRightList.Columns.Clear();

            gridViewOfRightList.Columns.Add(new GridViewColumn {
                Header = "品种",
                Width = 100,
                DisplayMemberBinding = new Binding("Kind")
            });

            var arbColumn = GetLotsColumn("默认下单手数", "DefaultOrderLotsNum");
            gridViewOfRightList.Columns.Add(arbColumn);

            // Must run before the selection below, because the selection change calls UpdateLots,
            // which reads the cache.
            InitLotsCache();

            // Setting index 0 raises SelectionChanged only if the index actually changes; in that
            // case the rows are refreshed from the cache.
            listBoxLeft.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a column whose cells are number boxes bound two-way to propertyName, updating the
        /// row model on every keystroke.
        /// </summary>
        private GridViewColumn GetLotsColumn(string header, string propertyName) {
            var col = new GridViewColumn {
                Header = header,
                Width = 130
            };
            var CellTemplate = new FrameworkElementFactory(typeof(FlightNumberTextBoxSpin));
            CellTemplate.SetValue(FlightNumberTextBoxSpin.IsShowPopupProperty, false);
            CellTemplate.SetValue(FlightNumberTextBoxSpin.WidthProperty, 80d);
            CellTemplate.SetValue(FlightNumberTextBoxSpin.HeightProperty, 24d);
            CellTemplate.SetValue(FlightTextBoxWithUpDown.EnableValidateRuleProperty, false);

            // Two-way binding with PropertyChanged pushes each typed value straight into the row
            // model.
            CellTemplate.SetBinding(TextBox.TextProperty, new Binding(propertyName) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            CellTemplate.SetValue(FlightNumberTextBoxSpin.MarginProperty, new Thickness(20, 0, 0, 0));
            // Text changes also record the row's value in the cache so it is kept when another
            // market is shown.
            CellTemplate.AddHandler(FlightNumberTextBoxSpin.TextChangedEvent, new TextChangedEventHandler(OnPointTextChanged));
            CellTemplate.AddHandler(FlightNumberTextBoxSpin.LoadedEvent, new RoutedEventHandler(OnPointTbLoaded));

            col.CellTemplate = new DataTemplate { VisualTree = CellTemplate };
            return col;
        }

        private ListBoxItem CreateListItem(string option) {
            return new System.Windows.Controls.ListBoxItem() {
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                Height = 22,
                Content = option
            };
        }

        /// <summary>
        /// Shows only the rows whose Market text matches the chosen item's content, applies the
        /// cached or global lots to them and describes the first one. Exceptions are logged instead
        /// of being rethrown.
        /// </summary>
        private void MarketSelectionChanged(object sender, SelectionChangedEventArgs args) {
            try {
                int selectedindex = listBoxLeft.SelectedIndex;
                // Index -1 occurs when the selection is cleared, for example when the items are
                // rebuilt.
                if (selectedindex < 0 || selectedindex >= listBoxLeft.Items.Count) {
                    return;
                }

                var item = listBoxLeft.Items[selectedindex] as ListBoxItem;
                string value = (item).Content as string;

                listShowRight.Clear();
                foreach (var datum in listKind) {
                    if (datum.Market == value) {
                        listShowRight.Add(datum);
                    }
                }

                UpdateLots();
                ChangeBottomContentToFirst();
            } catch (Exception ex) {

                APMLogger.AddTradeExceptionAndLocal(ex, "DefaultOrderLotsSettingWidget.MarketSelectionChanged", ex.ToString() ?? "");
            }
        }

        /// <summary>
        /// Updates the description for the first visible row. A missing key gives a null info,
        /// which UpdateVarietyInfo ignores.
        /// </summary>
        private void ChangeBottomContentToFirst() {
            if (listShowRight.Count > 0) {
                var item = listShowRight[0]; string type = item.Type;

                VarietyInfo info;
                varietyList.TryGetValue(type, out info);

                UpdateVarietyInfo(info);
            }
        }

        /// <summary>
        /// Ignores selection changes that leave no row selected.
        /// </summary>
        private void KindListSelectionChangedHandler(object sender, SelectionChangedEventArgs args) {
            if (listviewRight.SelectedItem as DefaultLotsVM == null) {
                return;
            }

            string type = listviewRight.SelectedValue as string;

            VarietyInfo info;
            varietyList.TryGetValue(type, out info);

            UpdateVarietyInfo(info);
        }

        /// <summary>
        /// A null info leaves the previous text in place, so arbitrage rows and unknown codes do
        /// not blank the box.
        /// </summary>
        private void UpdateVarietyInfo(VarietyInfo varietyInfo) {
            if (varietyInfo != null) {
                string des = $"   {varietyInfo.Name}{varietyInfo.Type}" +
                                   $"\n   最小变动价位：{varietyInfo.PriceUnit}";
                txtKindDes.Text = des;
            }
        }

        /// <summary>
        /// Sets the global lots back to 1 and drops every per-variety value, then refreshes the
        /// visible rows, which all become 1.
        /// </summary>
        private void RecoveryRightList(object ob, EventArgs e) {
            _globalLots = 1;
            _dicMarketVarietyPoint.Clear();
            UpdateLots();
            var win = Window.GetWindow(this);
            MessageShow.ShowTip("已恢复默认设置", win, null, "确定");
        }

        //加矩形框
        Border SetTextBlockBord(TextBlock txtBlock, bool needTopBord = true) {
            Border bord = new Border();
            bord.Child = txtBlock;
            if (needTopBord) {
                bord.BorderThickness = new Thickness(1);
            }
            bord.SetBorderBrushKey(BrushKeys.L1);
            return bord;
        }

        /// <summary>
        /// 获取套利品种数据
        /// </summary>
        private DefaultLotsVM GetArbitrageItem(Exchange_F exchange) {
            return new DefaultLotsVM {
                Kind = "标准套利",
                Type = exchange.ToString() + ProductClass.Arbitrage.ToString(),
                Market = exchange.GetEnumDescription(),
                DefaultOrderLotsNum = 1
            };
        }

        /// <summary>
        /// Writes the global value, resets the stored lots for the current product, then stores
        /// each cached variety whose value differs from the global one. For example, with global 2
        /// and a cache of {"cu": "2", "al": "5"}, only "al" is written. Afterwards it raises the
        /// settings-changed notification and closes the window.
        /// </summary>
        private void OnBtnSaveClick(object sender, RoutedEventArgs e) {
            SettingManager.Instance.SetValue(SettingPage.SettingPageKeys.DefaultLotsGlobalPoint, _globalLots.ToString());
            SettingManager.Instance.ResetLots(product);
            foreach (var pair in _dicMarketVarietyPoint) {
                // Entries equal to the global value are skipped because the reset plus the global
                // setting already cover them.
                if (pair.Value != _globalLots.ToString()) {
                    SettingManager.Instance.UpdateDefaultLots(pair.Key, pair.Value.ToString());
                }
            }

            NotifyCommands.Instance.InvokeTradeSettingsChanged("DefaultLots-TypeLots");
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// 手数输入文字变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnPointTextChanged(object sender, TextChangedEventArgs args) {
            // The cell's DataContext is the row model. Its current lot count is stored under the
            // variety code, overwriting any earlier entry.
            var dto = (sender as System.Windows.Controls.TextBox).DataContext as DefaultLotsVM;
            if (dto == null)
                return;

            _dicMarketVarietyPoint[dto.Type] = dto.DefaultOrderLotsNum.ToString();
        }

        /// <summary>
        /// Each loaded cell drops the default validation, has a minimum of 1 and does not accept an
        /// empty value.
        /// </summary>
        private void OnPointTbLoaded(object sender, RoutedEventArgs e) {
            (sender as FlightNumberTextBoxSpin).SetValidateRule(null);
            (sender as FlightNumberTextBoxSpin).MinValue = 1;
            (sender as FlightNumberTextBoxSpin).Nullable = false;
        }

        private void OnBtnCancelClick(object sender, RoutedEventArgs e) {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// A number that parses becomes the new global value and clears every per-variety override,
        /// so all visible rows show it. Text that does not parse leaves the state as it is, and the
        /// rows are still refreshed.
        /// </summary>
        private void OnBtnFillClick(object sender, RoutedEventArgs e) {
            int temp;
            if (int.TryParse(_tbGlobalPoint.Text, out temp)) {
                _globalLots = temp;
                _dicMarketVarietyPoint.Clear();
            }
            UpdateLots();
        }

        private void InitLotsCache() {
            int temp;
            // If the stored value does not parse as an integer, the global lots and its text box
            // keep their current values.
            var globalPoint = SettingManager.Instance.GetValue(SettingPage.SettingPageKeys.DefaultLotsGlobalPoint, "true", true);
            if (int.TryParse(globalPoint, out temp)) {
                _globalLots = temp;
                _tbGlobalPoint.Text = _globalLots.ToString();
            }

            // Each pass replaces the cache with the full stored dictionary, so the result is the
            // same however many markets there are.
            foreach (string market in marketList) {
                var pointDict = SettingManager.Instance.GetAllLots();
                _dicMarketVarietyPoint = pointDict;
            }
        }

        /// <summary>
        /// For each visible row, applies the cached value when there is one and it parses as an
        /// integer. For example, a cached "3" gives 3, while a missing or non-numeric entry falls
        /// back to _globalLots.
        /// </summary>
        private void UpdateLots() {
            foreach (var item in listShowRight) {
                string temp;
                int result;

                if (_dicMarketVarietyPoint != null &&
                    _dicMarketVarietyPoint.TryGetValue(item.Type, out temp) &&
                    int.TryParse(temp, out result)) {
                    item.DefaultOrderLotsNum = result;
                } else {
                    item.DefaultOrderLotsNum = _globalLots;
                }
            }
        }
    }
}
