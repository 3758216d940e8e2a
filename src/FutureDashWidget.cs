/*
 * Shows a wrapping grid of label-and-value cells with live quote fields for one futures security,
 * plus a popup for cells that do not fit. The fields come from a comma-separated id list supplied
 * by MouseOrderTradeManager, or from the first six known fields, with extra cells for treasury
 * futures and TAS securities; each cell added to ItemsCollection also gets a collapsed copy in
 * MoreItemsCollection. ChangeSize splits the width into 90-pixel columns and, when rows would drop
 * below 20 pixels, collapses trailing cells, shows their copies in the popup and adds a
 * placeholder cell; clicking the number of a cell whose field is bad opens the popup.
 * StartDataFeed lays out, requests a snapshot, fills the leverage cell and subscribes to pushes,
 * which are marshalled to the UI thread and written into both lists by UpdateItem. Visibility,
 * security, rise-type and key-index configuration changes restart the feed, and Dispose detaches
 * the static event handlers.
 */
using Flight.TradeCenter;
using Flight.TradeCore.FutureValuation;
using Flight.TradeCore.Utils;
using Hevo.Core;
using Hevo.Core.Extension;
using Hevo.Core.Protocols;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.Sdk.DataCenter;
using Hevo.Sdk.ModuleModel;
using Hevo.Sdk.Protocols;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using Microsoft.Scripting.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// PropertyChanged is raised only for DockPanelHeight, which every cell template binds its
    /// height to with this widget as the binding source.
    /// </summary>
    public class FutureDashWidget : Controls.Widget, ISecuritySettable, ISetFields, INotifyPropertyChanged, IDiyMenuItemSettable, IDiyWidget, IDisposable
    {
        /// <summary>
        /// Root grid; InitView puts the main items control in its first cell and
        /// CreateDefaultLayout wraps it in a UserControl.
        /// </summary>
        private Grid _mainGrid = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center };
        private ItemsControl _itemsControl;
        /// <summary>
        /// Created on the first click on a bad-field cell by CreateMoreItemsPop and reused
        /// afterwards.
        /// </summary>
        private Popup _moreItemsPop;
        private ItemsControl _moreItemsControl;
        /// <summary>
        /// Column count computed by ChangeSize, at least 1 once set; it stays 0 until ChangeSize
        /// runs with a non-zero size, so the methods that divide or take a modulo by it rely on
        /// ChangeSize running first.
        /// </summary>
        private int _columeIndex;

        /// <summary>
        /// 获取一个列表，用来储存个股持仓控件子项
        /// </summary>
        /// <returns></returns>
        public System.Collections.ObjectModel.ObservableCollection<FutureDashItem> ItemsCollection
        {
            get
            {
                return _itemsCollection;
            }
            set
            {
                // Replacing the collection does not rebind _itemsControl, whose ItemsSource keeps
                // the instance given in InitView.
                _itemsCollection = value;
            }
        }
        /// <summary>
        /// 获取一个列表，用来储存个股持仓控件更多子项
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<FutureDashItem> MoreItemsCollection
        {
            get
            {
                return _moreItemCollection;
            }
            set
            {
                // Replacing this collection does not rebind the popup list once CreateMoreItemsPop
                // has built it.
                _moreItemCollection = value;
            }
        }

        #region 数据处理
        /// <summary>
        /// Each cell added here, except the id 0 placeholder, gets a collapsed copy in
        /// _moreItemCollection, so the popup can show it once the main grid collapses it.
        /// </summary>
        private ObservableCollection<FutureDashItem> _itemsCollection = new ObservableCollection<FutureDashItem>();
        private ObservableCollection<FutureDashItem> _moreItemCollection = new ObservableCollection<FutureDashItem>();
        /// <summary>
        /// Maps FieldID to field for the 22 fields the key-index configuration can choose from;
        /// filled once by InitData.
        /// </summary>
        private Dictionary<uint, Field> _allItemsDic;

        /// <summary>
        /// Starts as BadSecurity, so StartDataFeed only lays out cells until a real security is
        /// set.
        /// </summary>
        private Security _security = Security.BadSecurity;
        public Security security
        {
            get
            {
                return _security;
            }
            set
            {
                // Same or bad values are ignored, so a bad security never replaces the current
                // one.
                if (_security == value || Security.IsNullOrBad(value)) return;

                _security = value;
                // Must be set before SetLabelVisibility, which adds or removes the TAS cells based
                // on it.
                _isTAS = security is SecurityTAS;

                SetLabelVisibility();

                // When hidden, the IsVisibleChanged handler starts the feed once the widget is
                // shown.
                if (IsVisible)
                {
                    StartDataFeed();
                }
            }
        }

        private bool _isTAS;

        /// <summary>
        /// Rebuilt on every read from the current cell visibility, so each snapshot request, push
        /// parse and subscription uses the fields visible at that moment.
        /// </summary>
        private List<QuoteField> _subscribeFields
        {
            get
            {
                // Main cells must be visible, request-enabled, not bad, and not the leverage
                // field, which RefreshTradeItem fills from trade data instead of quotes.
                var fieldList = ItemsCollection.Where(dr => dr.ItemVis == Visibility.Visible && dr.NeedRequest && !dr.Field.IsBad && !IsTradeField(dr.Field)).Select(dr => dr.Field as QuoteField).ToList();
                if (MoreItemsCollection != null)
                {
                    // Popup copies count only while visible, which SetVisibleFuturePositionItems
                    // makes true for copies of collapsed main cells.
                    fieldList.AddRange(MoreItemsCollection.Where(dr => dr.ItemVis == Visibility.Visible && dr.NeedRequest).Select(dr => dr.Field as QuoteField).ToList());
                }
                if (_isTAS)
                {
                    if (!fieldList.Contains(QuoteFields.TASBuyCount)) fieldList.Add(QuoteFields.TASBuyCount);
                    if (!fieldList.Contains(QuoteFields.TASSellCount)) fieldList.Add(QuoteFields.TASSellCount);
                }

                // Arbitrage markets drop the three position fields; after a snapshot UpdateItem
                // shows -- for those cells.
                if (security.Market.IsArbitrageMarket())
                {
                    _arbitrageExceptFields.ForEach(r =>
                    {
                        fieldList.Remove(r);
                    });
                }

                return fieldList;
            }
        }

        readonly private List<QuoteField> _arbitrageExceptFields = new List<QuoteField>()
        {
            QuoteFields.pre_posistion,
            QuoteFields.position,
            QuoteFields.position_increase_daily,
        };
        /// <summary>
        /// Active push subscriptions; cleared by StopDataFeed and SubscribQuotation before new ones
        /// are added.
        /// </summary>
        private List<DataPushJob> _pushJobs = new List<DataPushJob>();
        /// <summary>
        /// Id of the thread that constructs the widget, taken as the UI thread by IsUiThread.
        /// </summary>
        private int _uiThread = Thread.CurrentThread.ManagedThreadId;
        /// <summary>
        /// Serialises snapshot updates applied in HandleBegininvoke.
        /// </summary>
        private readonly object _deferredLock = new object();

        /// <summary>
        /// 是否为UI线程
        /// </summary>
        public bool IsUiThread
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId == _uiThread;
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Minimum column width in pixels; ChangeSize fits as many columns as the width allows.
        /// </summary>
        private const double DOCKPANELWIDTH = 90;
        /// <summary>
        /// Row height floor; below it trailing cells move to the popup.
        /// </summary>
        private const double DOCKPANELMINHEIGHT = 20;

        /// <summary>
        /// Row height shared by every cell through a binding; ChangeSize recomputes it.
        /// </summary>
        private double _dockPanelHeight = 26;
        /// <summary>
        /// 行高
        /// </summary>
        public double DockPanelHeight
        {
            get
            {
                return _dockPanelHeight;
            }
            set
            {
                _dockPanelHeight = value;
                // Notifies the cell templates, whose Height binding uses this widget as source.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DockPanelHeight)));
            }
        }

        /// <summary>
        /// 左键菜单，包括子菜单
        /// </summary>
        private List<DiyMenuItem> _MenuItems = new List<DiyMenuItem>();

        public List<DiyMenuItem> MenuItems { get => _MenuItems; set => _MenuItems = value; }

        private bool _isDiyWidget;

        public bool IsDiyWidget { get => _isDiyWidget; set => _isDiyWidget = value; }

        /// <summary>
        /// Content must exist before InitView adds the items control to _mainGrid, and InitData
        /// then fills the cells; the three static events subscribed here are detached again in
        /// Dispose(bool).
        /// </summary>
        public FutureDashWidget()
        {
            Content = CreateDefaultLayout();
            InitView();
            InitData();
            TradeCallerManager.MainTraderChanged += Trader_TraderChanged;
            this.SizeChanged += OnSizeChanged;
            IsVisibleChanged += FutureTradePositionWidget_IsVisibleChanged;
            ConsoleEvents.RiseTypeChanged += OnRiseTypeChanged;
            MouseOrderTradeManager.MouseOrderConfigChange += MouseOrderTradeManager_MouseOrderConfigChange;
        }

        /// <summary>
        /// Starting on show and stopping on hide keeps push subscriptions alive only while the
        /// widget is visible.
        /// </summary>
        private void FutureTradePositionWidget_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                StartDataFeed();
            }
            else
            {
                StopDataFeed();
            }
        }

        private void MouseOrderTradeManager_MouseOrderConfigChange(MouseOrderConfigType mouseOrderConfigType, MouseOrderConfig mouseOrderConfig)
        {
            // Only key-index configuration changes rebuild the cell list; other mouse-order
            // settings are ignored.
            if (mouseOrderConfigType == MouseOrderConfigType.FuturePositionKeyIndex)
            {
                OnPositionSettingChanged();
            }
        }

        /// <summary>
        /// Only the leverage cells are refreshed on a main trader change; the returned task is not
        /// awaited.
        /// </summary>
        private void Trader_TraderChanged(string obj)
        {
            RefreshTradeItem();
        }

        private void OnPositionSettingChanged()
        {
            // Rebuilding drops the placeholder and all visibility states; the following
            // StartDataFeed runs ChangeSize again.
            InitItemsCollection();
            if (IsVisible)
            {
                StartDataFeed();
            }
        }

        /// <summary>
        /// Restarting re-requests the snapshot, so every value is formatted again.
        /// </summary>
        private void OnRiseTypeChanged()
        {
            if (IsVisible)
            {
                StartDataFeed();
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ChangeSize((sender as FutureDashWidget).ActualWidth, (sender as FutureDashWidget).ActualHeight);
        }

        /// <summary>
        /// Lays out cells into columns and rows; needCollapsedCount true counts collapsed cells
        /// too, so a grown widget can show all cells again, while the recursive call passes false
        /// to size rows by the cells left visible.
        /// </summary>
        private void ChangeSize(double width, double height, bool needCollapsedCount = true)
        {
            if (width == 0 || height == 0) return;

            // With width 400, 388 / 90 gives 4 columns and 388 / 4 gives cells 97 pixels wide.
            var realWidth = width - 12;

            _columeIndex = (int)(realWidth / DOCKPANELWIDTH);

            // A widget narrower than one column still gets one, which keeps the later division and
            // modulo by _columeIndex valid.
            if (_columeIndex == 0) _columeIndex = 1;

            var columeWidth = (int)(realWidth / _columeIndex);

            foreach (var item in ItemsCollection)
            {
                item.SetDockPanelWidth(columeWidth);
            }

            foreach (var item in MoreItemsCollection)
            {
                item.SetDockPanelWidth(columeWidth);
            }

            // Rows are rounded up; ten one-cell items in 4 columns need 3 rows.
            var rowCount = (int)Math.Ceiling(Convert.ToDecimal(GetFuturePositionItemsVisCount(needCollapsedCount)) / _columeIndex);

            var realHeight = height;

            // With ten cells in 4 columns and height 50, 50 / 3 is under 20, so rows become 20
            // high and floor(50 / 20) * 4 = 8 cells are allowed: the first seven stay visible, the
            // rest move to the popup, and the recursive pass sizes two rows of 25 pixels.
            if (realHeight / rowCount < DOCKPANELMINHEIGHT)
            {
                DockPanelHeight = DOCKPANELMINHEIGHT;
                SetVisibleFuturePositionItems((int)(realHeight / DOCKPANELMINHEIGHT) * _columeIndex);

                // Placeholder with field id 0, created without request; AddFuturePositionItem
                // ignores it when already present and never copies it to the popup list.
                AddFuturePositionItem(new QuoteField(0, "", FieldDataType.String), false);
                ChangeSize(width, height, false);
            }
            else
            {
                // With height 60 and 3 rows each row is 20 high, 3 * 4 = 12 cells fit, at least
                // the ten cells counted, so the placeholder is removed and all cells are shown.
                DockPanelHeight = rowCount == 0 ? DOCKPANELMINHEIGHT : realHeight / rowCount;
                int canVisibleCellCount = (int)(realHeight / DockPanelHeight) * _columeIndex;
                if (canVisibleCellCount >= GetFuturePositionItemsVisCount(true))
                {
                    RemoveFuturePositionItem(new QuoteField(0, "", FieldDataType.String));
                    // Passing the total count plus one makes every counted cell satisfy count <
                    // index and become visible.
                    SetVisibleFuturePositionItems(GetFuturePositionItemsVisCount(true) + 1);
                }
            }
        }

        /// <summary>
        /// Built lazily; StaysOpen false closes it on a click outside, and its list uses the same
        /// cell template and row height binding as the main grid.
        /// </summary>
        private void CreateMoreItemsPop()
        {
            var moreBoder = new Border() { BorderThickness = new Thickness(1) };
            moreBoder.CornerRadius = new CornerRadius(2);
            moreBoder.SetBackgroundKey(BrushKeys.F3);
            moreBoder.SetBorderBrushKey(BrushKeys.L2);
            _moreItemsPop = new Popup()
            {
                AllowsTransparency = true,
                Placement = PlacementMode.Bottom,
                PopupAnimation = PopupAnimation.Slide,
                StaysOpen = false
            };
            _moreItemsControl = GetFutureTradePositionItem(MoreItemsCollection);
            moreBoder.Child = _moreItemsControl;
            _moreItemsPop.Child = moreBoder;
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only the number text of a cell whose field is bad opens the popup; other clicks do
            // nothing here.
            FutureDashItem item = (sender as TextBlock).DataContext as FutureDashItem;
            if (item != null && item.Field.IsBad == true)
            {
                if (_moreItemsPop == null) CreateMoreItemsPop();
                // Matches the popup width to the widget it is placed under.
                _moreItemsPop.Width = this.ActualWidth + 2;
                // Two-column cells count as two; five visible copies with one two-column cell in 4
                // columns give 6 cells, 2 rows, so 50 pixels high at a row height of 25.
                int visableCount = 0;
                foreach (var it in MoreItemsCollection)
                {
                    if (it.ItemVis == Visibility.Visible)
                    {
                        visableCount += 1;
                        if(it.IsTwoColumn())
                            visableCount += 1;
                    }
                }
                _moreItemsPop.Height = (int)Math.Ceiling((double)visableCount / _columeIndex) * DockPanelHeight;
                _moreItemsPop.PlacementTarget = this;
                _moreItemsPop.IsOpen = true;
            }
        }


        private void InitView()
        {
            _itemsControl = GetFutureTradePositionItem(ItemsCollection);
            _mainGrid.AddChild(_itemsControl, 0, 0);
        }

        /// <summary>
        /// Fills leverage cells from trade data for the order code of the current security; main
        /// cells are included whether visible or not, popup copies only when visible.
        /// </summary>
        private async Task RefreshTradeItem()
        {
            // A forbidden security puts -- in every leverage cell without looking up trade data;
            // otherwise sec is the security whose order code is looked up.
            var forbid = SecurityHelper.IsForbidFutOrder(security, out Security sec);
            //期货id
            string productCode = "";
            var ls = ItemsCollection
                .Where(dr => IsTradeField(dr.Field))
                .ToList();
            ls.AddRange(MoreItemsCollection.Where(dr => dr.ItemVis == Visibility.Visible && IsTradeField(dr.Field)));
            if (forbid)
            {
                foreach (var item in ls)
                {
                    item.Number = "--";
                }
                return;
            }
            productCode =await FutureHelper.GetFutOrderCode(sec);
            foreach (var item in ls)
            {
                if (item.Field.Equals(QuoteFields.trade_lever))
                {
                    var leverage = await TradeDataAssist.GetLeverage(productCode);
                    // A negative leverage is shown as --.
                    if (leverage < 0)
                    {
                        item.Number = "--";
                    }
                    else
                    {
                        item.Number = leverage.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a WrapPanel list where each cell is a DockPanel holding a label and a value text;
        /// the same builder serves the main grid and the popup.
        /// </summary>
        private ItemsControl GetFutureTradePositionItem(ObservableCollection<FutureDashItem> items)
        {
            
            ItemsControl itemsControl = new ItemsControl() { Margin = new Thickness(5, 0, 0, 0) , ItemsSource = items };
            ItemsPanelTemplate pt = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            itemsControl.ItemsPanel = pt;
            DataTemplate dataTemplate = new DataTemplate();
            FrameworkElementFactory fef = new FrameworkElementFactory(typeof(DockPanel));
            fef.SetBinding(FrameworkElement.WidthProperty, new Binding("DockPanelWidth"));
            // Collapsed cells leave no gap in the wrap panel, which is how ChangeSize hides
            // overflow.
            fef.SetBinding(Control.VisibilityProperty, new Binding("ItemVis"));
            // Height comes from the widget rather than the item, so every row shares
            // DockPanelHeight.
            fef.SetBinding(FrameworkElement.HeightProperty, new Binding("DockPanelHeight") { Source = this });
            fef.SetValue(DockPanel.LastChildFillProperty, false);
            FrameworkElementFactory fefText = new FrameworkElementFactory(typeof(TextBlock));
            fefText.SetValue(DockPanel.DockProperty, Dock.Left);
            fefText.SetBinding(TextBlock.TextProperty, new Binding("Text"));
            fefText.SetBinding(Control.VisibilityProperty, new Binding("TextVis"));
            fefText.SetResourceReference(TextBlock.FontSizeProperty, FontKeys.Smaller);
            fefText.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Stretch);
            fefText.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            fefText.SetValue(TextBlock.TextAlignmentProperty, System.Windows.TextAlignment.Left);
            fefText.SetValue(TextBlock.PaddingProperty, new Thickness(3));
            fefText.SetResourceReference(TextBlock.ForegroundProperty, BrushKeys.Gray7);
            FrameworkElementFactory fefNum = new FrameworkElementFactory(typeof(TextBlock));
            fefNum.SetValue(DockPanel.DockProperty, Dock.Left);
            fefNum.SetBinding(TextBlock.TextProperty, new Binding("Number"));
            // NumberForeground holds a brush key, applied through TextBlockForegroundHelper rather
            // than the Foreground property.
            fefNum.SetBinding(TextBlockForegroundHelper.SourceResourceKeyProperty, new Binding("NumberForeground"));
            fefNum.SetBinding(TextBlock.FontSizeProperty, new Binding("NumberFontSize"));
            // Handlers are attached to every value text, so clicks on any cell reach
            // TextBlock_MouseUp, which filters them.
            fefNum.AddHandler(TextBlock.MouseLeftButtonUpEvent, new MouseButtonEventHandler(TextBlock_MouseUp));
            fefNum.AddHandler(TextBlock.MouseLeftButtonDownEvent, new MouseButtonEventHandler(TextBlock_MouseDown));
            fefNum.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Stretch);
            fefNum.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            fefNum.SetValue(TextBlock.TextAlignmentProperty, System.Windows.TextAlignment.Left);
            fefNum.SetValue(TextBlock.PaddingProperty, new Thickness(3));

            fef.AppendChild(fefText);
            fef.AppendChild(fefNum);
            dataTemplate.VisualTree = fef;
            itemsControl.ItemTemplate = dataTemplate;
            return itemsControl;
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the left-button-down as handled stops it from bubbling to the containers
            // above the value text.
            e.Handled = true;
        }

        /// <summary>
        /// Registers the selectable fields keyed by FieldID; Dictionary.Add throws if two fields
        /// share an id.
        /// </summary>
        private void InitData()
        {
            _allItemsDic = new Dictionary<uint, Field>();
            _allItemsDic.Add(QuoteFields.rise_percentage.FieldID, QuoteFields.rise_percentage);
            _allItemsDic.Add(QuoteFields.high.FieldID, QuoteFields.high);
            _allItemsDic.Add(QuoteFields.low.FieldID, QuoteFields.low);
            _allItemsDic.Add(QuoteFields.index_futures_average.FieldID, QuoteFields.index_futures_average);
            _allItemsDic.Add(QuoteFields.volume_ratio.FieldID, QuoteFields.volume_ratio);
            _allItemsDic.Add(QuoteFields.pre_settlement.FieldID, QuoteFields.pre_settlement);
            _allItemsDic.Add(QuoteFields.open.FieldID, QuoteFields.open);
            _allItemsDic.Add(QuoteFields.position_increase_daily.FieldID, QuoteFields.position_increase_daily);
            _allItemsDic.Add(QuoteFields.upperlim.FieldID, QuoteFields.upperlim);
            _allItemsDic.Add(QuoteFields.pre_posistion.FieldID, QuoteFields.pre_posistion);
            _allItemsDic.Add(QuoteFields.lowerlim.FieldID, QuoteFields.lowerlim);
            _allItemsDic.Add(QuoteFields.position.FieldID, QuoteFields.position);
            _allItemsDic.Add(QuoteFields.amplitude.FieldID, QuoteFields.amplitude);
            _allItemsDic.Add(QuoteFields.latest_transaction_volume_shou.FieldID, QuoteFields.latest_transaction_volume_shou);
            _allItemsDic.Add(QuoteFields.TransactionVolume.FieldID, QuoteFields.TransactionVolume);
            _allItemsDic.Add(QuoteFields.transaction_amount.FieldID, QuoteFields.transaction_amount);
            _allItemsDic.Add(QuoteFields.out_volume.FieldID, QuoteFields.out_volume);
            _allItemsDic.Add(QuoteFields.settlement_price.FieldID, QuoteFields.settlement_price);
            _allItemsDic.Add(QuoteFields.in_volume.FieldID, QuoteFields.in_volume);
            _allItemsDic.Add(QuoteFields.prev_close.FieldID, QuoteFields.prev_close);
            _allItemsDic.Add(QuoteFields.futures_rise_one_minutes.FieldID, QuoteFields.futures_rise_one_minutes);
            _allItemsDic.Add(QuoteFields.trade_lever.FieldID, QuoteFields.trade_lever);


            InitItemsCollection();
        }

        /// <summary>
        /// True only for the leverage field when it is not bad; such cells are filled by
        /// RefreshTradeItem and skipped by quote requests and UpdateItem.
        /// </summary>
        private bool IsTradeField(Field field)
        {
            if (!field.IsBad && field.Equals(QuoteFields.trade_lever))
                return true;
            return false;
        }

        /// <summary>
        /// Rebuilds both lists from scratch in configuration order, then appends the conditional
        /// cells for the current security.
        /// </summary>
        private void InitItemsCollection()
        {
            ItemsCollection.Clear();
            MoreItemsCollection.Clear();

            // Ids that do not parse or are not in _allItemsDic are skipped, and a repeated id
            // yields one cell because AddFuturePositionItem ignores duplicates.
            var keyData = MouseOrderTradeManager.GetKeyDataString();
            if (!string.IsNullOrEmpty(keyData))
            {
                foreach (var fieldKey in keyData.Split(','))
                {
                    if (uint.TryParse(fieldKey, out uint fieldId) && _allItemsDic.ContainsKey(fieldId))
                    {
                        AddFuturePositionItem(_allItemsDic[fieldId], true);
                    }
                }
            }
            else
            {
                // Without configuration the first six entries the dictionary enumerates are shown.
                foreach (var item in _allItemsDic.Take(6))
                {
                    AddFuturePositionItem(item.Value, true);
                }
            }

            SetLabelVisibility();
        }

        /// <summary>
        /// Replaces any running subscription; nothing is subscribed while hidden.
        /// </summary>
        private void SubscribQuotation()
        {
            _pushJobs?.Stop();
            _pushJobs?.Clear();


            if (this.IsVisible)
            {
                // One subscription for the current security with the fields visible now; a later
                // change of visible cells needs a new subscription, which StartDataFeed makes.
                var jobs = DataCenterExtension.SubscribeRealtimeV2(NewProtocol.DataCenter, new List<Security> { _security }, _subscribeFields);
                foreach (var job in jobs)
                {
                    job.Pushed += QuotationPushed;
                }
                _pushJobs.AddRange(jobs);
            }
        }

        /// <summary>
        /// Applies one data set to every cell in both lists; cells without data are left unchanged
        /// except the snapshot case in UpdateItem.
        /// </summary>
        private void UpdateTradeQuotation(Dictionary<Field, object> datalist, bool is_push)
        {
            foreach (var item in ItemsCollection)
            {
                UpdateItem(datalist, is_push, item);
            }

            if(MoreItemsCollection!=null)
            {
                foreach (var item in MoreItemsCollection)
                {
                    UpdateItem(datalist, is_push, item);
                }
            }

        }

        /// <summary>
        /// Runs on the push thread; pushes that do not touch this security are dropped before any
        /// UI work.
        /// </summary>
        private void QuotationPushed(DataPushJob pushJob, DataResponse dataResponse)
        {
            if (!((dataResponse as DataResponseV2).AsPushChanged()).ContainsKey(_security))
            {
                return;
            }

            // InvokeAsync queues the update so the push thread does not wait for the UI thread.
            this.Dispatcher.InvokeAsync(
            () =>
            {
                // The fields are read from the item collections, which only the UI thread changes.
                var resp = new Hevo.Api.Quotes.GenericSubscribePushData(dataResponse as DataResponseV2, _subscribeFields);
                var datalist = resp.FindDataBySecurity(_security);
                if (datalist == null)
                    return;

                UpdateTradeQuotation(datalist, true);
            });
        }

        /// <summary>
        /// Formats one cell from the data set: push values marked as unchanged are skipped, TAS
        /// counts and the one-minute rise get special text and color, and other fields take the
        /// color their ColorMap entry gives.
        /// </summary>
        private void UpdateItem(Dictionary<Field, object> datalist, bool isPush, FutureDashItem item)
        {
            // Leverage comes from trade data, not quotes, so quote data never overwrites it.
            if (item.Field.Equals(QuoteFields.trade_lever)) return;
            if (item.Field.IsBad == false && datalist.ContainsKey(item.Field))
            {
                if (isPush)
                {
                    // Unchanged values in a push carry a no-update marker; returning keeps the
                    // text already shown.
                    if (datalist[item.Field] is double && ((double)datalist[item.Field]).IsPushNoUpdate())
                    {
                        return;
                    }

                    if (datalist[item.Field] is string && ((string)datalist[item.Field]).IsPushNoUpdate())
                    {
                        return;
                    }
                }

                FieldValueFormat format;
                // Fields without a TextMap entry are formatted as automatic numbers.
                if (!FieldConvertors.TextMap.TryGetValue(item.Field, out format))
                    format = FieldValueFormat.NumberAuto;
                string val = FieldTextConverter.Convert(_security, item.Field, datalist, format);
                int tasType = 0;
                // A buy count of 12 becomes 买12 in the rise brush and a sell count 卖12 in the fall
                // brush; 0 or -- keep their text and get the unchanged brush as tasType 3.
                if (item.Field.Equals(QuoteFields.TASBuyCount) || item.Field.Equals(QuoteFields.TASSellCount))
                {
                    if (item.Field.Equals(QuoteFields.TASBuyCount) && val != "0" && val != "--")
                    {
                        tasType = 1;
                        val = "买" + val;
                    }
                    else if (item.Field.Equals(QuoteFields.TASSellCount) && val != "0" && val != "--")
                    {
                        tasType = 2;
                        val = "卖" + val;
                    }
                    else
                    {
                        tasType = 3;
                    }

                }
                var numforegroud = BrushKeys.DataFieldValue;
                // Values that parse as numbers are re-rendered with two decimals: 0.5 becomes
                // +0.50% in the rise brush, -1.234 becomes -1.23% in the fall brush; text that
                // does not parse is left as formatted.
                if (item.Field.Equals(QuoteFields.futures_rise_one_minutes) && double.TryParse(val, out double risenum))
                {
                    if (risenum > 0)
                    {
                        val = "+" + risenum.ToString("F2") + "%";
                        numforegroud = BrushKeys.DataRise;
                    }
                    else if (risenum == 0)
                    {
                        val =  risenum.ToString("F2") + "%";
                        numforegroud = BrushKeys.DataUnchanged;
                    }
                    else if (risenum < 0)
                    {
                        val = risenum.ToString("F2") + "%";
                        numforegroud = BrushKeys.DataFall;
                    }
                }

                item.Number = val;
                // Values of seven or more characters, such as +12.34%, use the smallest font so
                // they fit the cell.
                item.NumberFontSize = Theme.Doubles[val.Length >= 7 ? FontKeys.Smallest : FontKeys.Smaller];
                item.NumberForeground = numforegroud;

                // TAS cells return after their own brush so the ColorMap step below cannot
                // override it.
                if (tasType != 0)
                {
                    var clr = BrushKeys.DataUnchanged;
                    if (tasType == 1)
                    {
                        clr = BrushKeys.DataRise;
                    }
                    else if (tasType == 2)
                    {
                        clr = BrushKeys.DataFall;
                    }
                    item.NumberForeground = clr;
                    return;
                }

                FieldValueColor color;
                if (!FieldConvertors.ColorMap.TryGetValue(item.Field, out color))
                    color = FieldValueColor.Foreground;

                // Single-color fields keep the brush set above; multi-color fields are recolored
                // from the data.
                if (!FieldColorKeyCoverter.is_single_color(color))
                {
                    // The literal 停牌 gets the C2 brush and no data-based color.
                    if (val == "停牌")
                    {
                        item.NumberForeground = BrushKeys.C2;
                        return;
                    }
                    // The average price compared with the previous value is recolored only when
                    // pre_settlement is in the data; otherwise it keeps the brush set above.
                    if (color != FieldValueColor.PriceComapreWithPreValue || item.Field.FieldID != QuoteFields.index_futures_average.FieldID || datalist.ContainsKey(QuoteFields.pre_settlement))
                    {
                        item.NumberForeground = FieldColorKeyCoverter.Convert(_security, item.Field, datalist, color);
                    }
                }
            }
            else if(!isPush &&_arbitrageExceptFields.Contains(item.Field))
            {
                item.Number = "--";
                item.NumberForeground = BrushKeys.DataUnchanged;
            }
        }

        /// <summary>
        /// Requests one snapshot for the visible fields and applies it; if the reply has nothing
        /// for the security, every labelled non-leverage main cell shows -- in C2.
        /// </summary>
        private async Task RequestTradeQuotation()
        {
            var securityTemp = _security;
            var reply = await NewProtocol.DataCenter.RequestRealtimeV2(securityTemp, _subscribeFields);

            // The security may change during the await; a reply for the previous one is discarded.
            if (!securityTemp.Equals(_security)) { return; }

            var replyData = new RealtimeReplyData(reply, _subscribeFields);
            DataResponseV2Extension.Reset(reply);
            if (replyData.data.Count == 0 || !replyData.data.ContainsKey(securityTemp))
            {
                foreach (var item in ItemsCollection)
                {
                    if (!string.IsNullOrEmpty(item.Text) && !IsTradeField(item.Field))
                    {
                        item.Number = "--";
                        // Fixed size for the -- placeholder text.
                        item.NumberFontSize = 13;
                        item.NumberForeground = BrushKeys.C2;
                    }
                }
            }
            else
            {
                if (IsUiThread)
                {
                    HandleBegininvoke(replyData);
                }
                else
                {
                    // Dispatcher.Invoke blocks until the UI thread has applied the reply.
                    this.Dispatcher.Invoke(new Action<RealtimeReplyData>(HandleBegininvoke), replyData);
                }
            }
        }

        /// <summary>
        /// Exceptions are logged with their message only and not rethrown, so a failed update
        /// leaves the previous values.
        /// </summary>
        private void HandleBegininvoke(RealtimeReplyData reply)
        {
            try
            {
                lock (_deferredLock)
                {
                    UpdateTradeQuotation(reply.data[_security], false);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError("HandleBegininvoke : " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the first matching cell from each list; break ends the loop right after removal,
        /// so the foreach enumerator is not advanced over a changed collection.
        /// </summary>
        private void RemoveFuturePositionItem(Field field)
        {
            foreach (var item in ItemsCollection)
            {
                if (item.Field.Equals(field))
                {
                    ItemsCollection.Remove(item);
                    break;
                }
            }

            foreach (var item in MoreItemsCollection)
            {
                if (item.Field.Equals(field))
                {
                    MoreItemsCollection.Remove(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Appends a cell unless one with the same field exists in the main list, and adds its
        /// popup copy for real fields.
        /// </summary>
        private void AddFuturePositionItem(Field field, bool needRequest = true)
        {
            if (ItemsCollection.Count(dr => dr.Field.Equals(field)) > 0)
                return;

            FutureDashItem item;

            // Upper and lower limit fields and bad fields get true for both flags; other fields
            // get false and the needRequest value.
            if(field.Equals(QuoteFields.upperlim) || field.Equals(QuoteFields.lowerlim) || field.IsBad)
            {
                item = new FutureDashItem(field, true, true);
            }
            else if(!needRequest)
            {
                item = new FutureDashItem(field, false, needRequest);
            }
            else
            {
                item = new FutureDashItem(field, false, true);
            }

            // Bad fields get the C2 brush; others with a single-color ColorMap entry get that
            // brush up front.
            if (field.IsBad)
            {
                item.NumberForeground = BrushKeys.C2;
            }
            else
            {
                FieldValueColor color;
                if (!FieldConvertors.ColorMap.TryGetValue(item.Field, out color))
                    color = FieldValueColor.Foreground;

                if (FieldColorKeyCoverter.is_single_color(color))
                {
                    item.NumberForeground = FieldColorKeyCoverter.get_single_brush(color);
                }
            }

            ItemsCollection.Add(item);

            // The placeholder (id 0) and any cell whose number text contains 更多 get no popup copy.
            if (!item.Number.Contains("更多") && item.Field.FieldID != 0)
            {
                AddMoreFuturePositionItem(item);
            }
        }

        /// <summary>
        /// Counts cells of non-bad fields, visible or all; a two-column cell takes two cells and,
        /// when its first cell falls in the last column, skips one so it starts on the next row: in
        /// 4 columns, three cells then a two-column cell count 3, 4, skip to 5, then 6.
        /// </summary>
        private int GetFuturePositionItemsVisCount(bool needCollapsedCount = false)
        {

            int count = 0;
            foreach (var item in ItemsCollection)
            {
                if(!item.Field.IsBad)
                {
                    if (needCollapsedCount || item.ItemVis == Visibility.Visible)
                    {
                        count += 1;
                        if (item.IsTwoColumn())
                        {
                            if(count % _columeIndex == 0)
                            {
                                count += 1;
                            }
                            count += 1;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Shows main cells while the running cell count stays under index and collapses the rest,
        /// showing their popup copies instead; counting matches GetFuturePositionItemsVisCount.
        /// </summary>
        private void SetVisibleFuturePositionItems(int index)
        {
            foreach (var item in MoreItemsCollection)
            {
                // Every popup copy starts collapsed; only copies of cells collapsed below become
                // visible again.
                item.ItemVis = Visibility.Collapsed;
            }

            int count = 0;
            foreach (var item in ItemsCollection)
            {
                if(!item.Field.IsBad)
                {
                   count += 1;
                    if (item.IsTwoColumn())
                    {
                        if (count % _columeIndex == 0)
                        {
                            count += 1;
                        }
                        count += 1;
                    }
                }
                
                // Bad-field cells are not counted and always stay visible.
                if (count < index || item.Field.IsBad)
                {
                    item.ItemVis = Visibility.Visible;
                }
                else
                {
                    item.ItemVis = Visibility.Collapsed;
                    var moreindex = MoreItemsCollection.FindIndex(x => x.Field.Equals(item.Field));
                    if (moreindex != -1)
                    {
                        MoreItemsCollection[moreindex].ItemVis = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// The copy starts collapsed and is shown only when its main cell is collapsed.
        /// </summary>
        private void AddMoreFuturePositionItem(FutureDashItem item)
        {
            FutureDashItem newItem = item.Copy();
            newItem.ItemVis = Visibility.Collapsed;
            MoreItemsCollection.Add(newItem);
        }


        #region 
        /// <summary>
        /// Removes then re-adds the conditional cells, so they reflect the current security and
        /// land at the end of both lists.
        /// </summary>
        private void SetLabelVisibility()
        {
            RemoveFuturePositionItem(QuoteFields.QZXCCBHL);
            // Treasury futures get the QZXCCBHL cell, except codes containing 8888.
            if (Helpers.IsTreasuryFuture(_security) && !_security.Code.ToString().Contains("8888"))
            {
                AddFuturePositionItem(QuoteFields.QZXCCBHL, true);
            }

            RemoveFuturePositionItem(QuoteFields.TASBuyCount);
            RemoveFuturePositionItem(QuoteFields.TASVolume);
            if (_isTAS)
            {
                AddFuturePositionItem(QuoteFields.TASBuyCount, true);
                AddFuturePositionItem(QuoteFields.TASVolume, true);
            }

            // These two fields are removed for every security.
            RemoveFuturePositionItem(QuoteFields.futures_base_diff);
            RemoveFuturePositionItem(QuoteFields.spot_price);
        }

        #endregion

        public void SetFields(string Key)
        {
        }

        /// <summary>
        /// Wraps _mainGrid in a UserControl with the default font settings; the items control is
        /// added later by InitView.
        /// </summary>
        public System.Windows.Controls.UserControl CreateDefaultLayout()
        {

            UserControl content = new UserControl()
            {
                Content = this._mainGrid,
            };
            content.SetDefaultFontConfig();
            return content;
        }

        /// <summary>
        /// Layout runs before the security check so cells are sized even without a security; then
        /// any subscription is stopped, a snapshot is awaited, leverage is refreshed and pushes are
        /// subscribed.
        /// </summary>
        public async Task StartDataFeed()
        {
            ChangeSize(this.ActualWidth, this.ActualHeight);

            if (Security.IsNullOrBad(_security))
            {
                return;
            }

            try
            {
                StopDataFeed();

                await RequestTradeQuotation();
                // RefreshTradeItem is not awaited, so its exceptions are not caught by this try
                // block.
                RefreshTradeItem();
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError("FutureTradePositionWidget StartDataFeed : " + ex.Message);
            }


            // Subscription runs even when the snapshot step threw.
            SubscribQuotation();
        }

        public void StopDataFeed()
        {
            _pushJobs?.Stop();
            _pushJobs?.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches this widget from the events reached through their type names and stops the
        /// feed; disposing is not checked, so both paths do the same work.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ConsoleEvents.RiseTypeChanged -= OnRiseTypeChanged;
            TradeCallerManager.MainTraderChanged -= Trader_TraderChanged;
            MouseOrderTradeManager.MouseOrderConfigChange -= MouseOrderTradeManager_MouseOrderConfigChange;
            StopDataFeed();
        }
    }
}
