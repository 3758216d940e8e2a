/*
 * A WPF price ladder for one contract: each row is a price level, with the upper limit first, the
 * lower limit last, and contiguous price steps in between, shown next to resting orders, buy and
 * sell cells, depth volume, volume at price and last deal. Setting Code or RowNumber, or a config
 * change, runs InitData. InitData loads contract, quote, order and position data on a worker
 * thread, builds _prices, then fills the bound MouseOrderDatas collection row by row. Quote pushes
 * either re-center the ladder on the new last price or refresh flags and depth in place, and two
 * feeds push volume-at-price and last-deal data through the Dispatcher. Mouse and key handlers
 * shift the ladder or raise ExecuteMouseOrder. _prices[i] is the price of MouseOrderDatas[i], and
 * code that touches both takes lockhelper.
 */
using Flight.Base;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore.Business;
using Privotec.Api.Quotes;
using Privotec.Interface;
using Privotec.Sdk;
using Privotec.UI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Interaction logic for MouseOrderDataGridControl.xaml
    /// </summary>
    public partial class MouseOrderDataGridControl : UserControl, IDisposable
    {
        /// <summary>
        /// Guards _prices and MouseOrderDatas across feed callbacks, scrolling, quote pushes and
        /// rebuilds. It is static, so every instance of this control shares one lock.
        /// </summary>
        private static readonly object lockhelper = new object();
        /// <summary>
        /// Serializes clearing and refilling _positionInfos.
        /// </summary>
        private static readonly object lockPosition = new object();
        /// <summary>
        /// Serializes rebuilding _orderInfos; the finished list replaces the field in one
        /// assignment.
        /// </summary>
        private static readonly object lockOrder = new object();

        #region 行情参数

        /// <summary>
        /// Contract shown by the ladder; InitData does nothing while it is null or IsBad.
        /// </summary>
        private Code_F _code;

        /// <summary>
        /// Stays true until the first InitData that gets past its code check finishes.
        /// </summary>
        public bool IsFirstLoad => _isFirstLoad;

        /// <summary>
        /// Assigning a different contract points both feeds at its security and restarts the
        /// last-deal subscription. Assigning the current reference again does nothing.
        /// </summary>
        public Code_F Code
        {
            get => _code;
            set
            {
                if (_code != value)
                {
                    _code = value;
                    if (_volumnPriceDataFeed != null)
                    {
                        _volumnPriceDataFeed.security = QuerySupport.ConvertSymbolToSecurity(_code.InstrumentId);
                    }

                    if (_lastDealDataFeed != null)
                    {
                        _lastDealDataFeed.security = QuerySupport.ConvertSymbolToSecurity(_code.InstrumentId);
                        _lastDealDataFeed.StartSubLastDealData();
                    }

                    // Before the first load the setter skips the rebuild, so the first InitData
                    // comes from the caller or from RowNumber.
                    if (!_isFirstLoad)
                    {
                        InitData();
                    }
                }
            }
        }

        private bool _isFirstLoad = true;

        #endregion 行情参数

        #region 列表行情参数

        /// <summary>
        /// Accounts whose orders and positions are merged into the ladder; while null, InitBaseData
        /// skips order and position loading.
        /// </summary>
        private List<Flight.Base.BrokerAccount> _brokerAccounts;

        public List<Flight.Base.BrokerAccount> BrokerAccounts
        {
            get => _brokerAccounts;
            set { _brokerAccounts = value; }
        }

        /// <summary>
        /// Open orders on _code from every listed account, rebuilt by _UpdateOrderInfos.
        /// </summary>
        private List<OrderInfo> _orderInfos = new List<OrderInfo>();
        /// <summary>
        /// Cleared and refilled in place, so the reference returned by PositionInfos stays the same
        /// object.
        /// </summary>
        private List<PositionInfo> _positionInfos = new List<PositionInfo>();

        public List<PositionInfo> PositionInfos => _positionInfos;

        private VarietyInfo _varietyInfo;
        /// <summary>
        /// Number of ticks per ladder row, read from config in InitBaseData.
        /// </summary>
        private int _skipStep = 1;
        /// <summary>
        /// Latest quote snapshot; depth, buy/sell flags and GetMaxNumber read it directly.
        /// </summary>
        private QuoteInfo _quote;
        /// <summary>
        /// With _lowerLimitPx, the prices pinned to the first and last rows; both come from the
        /// quote in SetQuoteInfo.
        /// </summary>
        private decimal _upperLimitPx;
        private decimal _lowerLimitPx;
        /// <summary>
        /// Row spacing: variety tick times _skipStep, recomputed on each InitBaseData that finds
        /// variety info.
        /// </summary>
        private decimal _priceStep;
        private decimal _lastPrice;
        /// <summary>
        /// Reference price for rise/fall coloring: previous settlement or previous close, depending
        /// on chart config.
        /// </summary>
        private decimal _averagePrice;
        /// <summary>
        /// Whether SetQuoteInfo found a quote. While false, each matching push retries the full
        /// initialisation instead of updating.
        /// </summary>
        private bool _isInited;

        public decimal LastPrice => _lastPrice;
        /// <summary>
        /// Arguments are order type, target price and original price. Buy and sell pass 0 as the
        /// second price; batch actions pass 0 for both.
        /// </summary>
        public event Action<MouseOrderType, decimal, decimal> ExecuteMouseOrder;

        /// <summary>
        /// Visible row count, including the two limit rows. SetMode and Grid_SizeChanged assign it,
        /// and any change rebuilds the ladder.
        /// </summary>
        public int RowNumber
        {
            get => _rowNumber;
            set
            {
                if (_rowNumber != value)
                {
                    _rowNumber = value;
                    InitData();
                }
            }
        }

        private int _rowNumber;
        /// <summary>
        /// Row prices in descending order, as built by GetPriceList and shifted by
        /// UpOrDownUpdateData.
        /// </summary>
        private List<decimal> _prices = new List<decimal>();

        /// <summary>
        /// Bound as the grid's DataContext once in InitDataGrid; the collection is changed in place
        /// afterwards, never replaced.
        /// </summary>
        public MouseOrderViewModel _mouseOrderViewModel = new MouseOrderViewModel()
        {
            MouseOrderDatas = new ObservableCollection<MouseOrderData>()
        };

        /// <summary>
        /// Maps a column's display position to its column type, so mouse handlers can turn a hit
        /// cell's DisplayIndex back into a type.
        /// </summary>
        private Dictionary<int, MouseOrderColumnType> _dicColumnType;

        /// <summary>
        /// Cleared while the pointer moves over the grid and set again on leave. Pushes re-center
        /// only while it is true, so the ladder holds still under the pointer.
        /// </summary>
        public bool IsPriceChange
        {
            get => _isPriceChange;
            set
            {
                // Only the false-to-true change rebuilds; assigning true while it is already true
                // does not.
                if (!_isPriceChange && value)
                {
                    _isPriceChange = value;
                    InitData();
                }
                _isPriceChange = value;
            }
        }

        private bool _isPriceChange = true;

        /// <summary>
        /// When false, quote pushes never re-center the ladder and only refresh rows in place.
        /// </summary>
        public bool IsSetNewPriceCenter
        {
            get => _IsSetNewPriceCenter;
            set { _IsSetNewPriceCenter = value; }
        }

        private bool _IsSetNewPriceCenter = true;
        private bool _isHangPress;    // 点击挂单格
        /// <summary>
        /// Hang cell pressed at mouse down; SetPress(false) clears it.
        /// </summary>
        private MouseOrderHangCell _museOrderHangCell;

        /// <summary>
        /// Size order that SetType steps through; its first and last entries are the ends for
        /// Reduce and Plus.
        /// </summary>
        private List<MouseOrderGridType> mouseOrderGridTypes = new List<MouseOrderGridType>()
        {
            MouseOrderGridType.Small,
            MouseOrderGridType.Mid,
            MouseOrderGridType.Big,
            MouseOrderGridType.SuperBig
        };

        public MouseOrderGridType MouseOrderGridType { get; set; } = MouseOrderGridType.Big;

        #endregion 列表行情参数

        #region 列表订阅

        /// <summary>
        /// Both feeds exist from construction, but RefreshColumn attaches their handlers only when
        /// the matching column is configured.
        /// </summary>
        private VolumnPriceDataFeed _volumnPriceDataFeed = new VolumnPriceDataFeed();
        private LastDealDataFeed _lastDealDataFeed = new LastDealDataFeed();

        #endregion 列表订阅

        #region 构造

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseOrderDataGridControl"/> class.
        /// </summary>
        public MouseOrderDataGridControl()
        {
            this.InitializeComponent();
            // 监听配置变化
            MouseOrderTradeManager.MouseOrderConfigChange += MouseOrderTradeManager_MouseOrderConfigChange;
            dataGrid.PreviewMouseWheel += DataGrid_PreviewMouseWheel;
            dataGrid.PreviewKeyDown += DataGrid_PreviewKeyDown;
            this.Loaded += MouseOrderDataGridControl_Loaded;
            // Binds the view model before any data exists; later rebuilds fill the already bound
            // collection.
            InitDataGrid();
        }

        #endregion 构造

        #region ===============订阅推数据============================

        /// <summary>
        /// 最后一笔成交数据回调
        /// </summary>
        /// <param name="tradeHistoryRowData"></param>
        private void _lastDealDataFeed_TradeHistoryRowDataChange(TradeHistoryRowData tradeHistoryRowData)
        {
            // The feed may call back on its own thread, so the work is queued onto the UI thread
            // before rows are touched.
            Dispatcher.InvokeAsync(() =>
            {
                lock (lockhelper)
                {
                    // Skips all work while the last-deal column is hidden.
                    if (dghLastDeal.Visibility != Visibility.Visible)
                        return;
                    // Bounded by both counts, since the collection can lag _prices during a
                    // resize.
                    for (int i = 0; i < _prices.Count && i < _mouseOrderViewModel.MouseOrderDatas.Count; i++)
                    {
                        UpdateDealNumber(_mouseOrderViewModel.MouseOrderDatas[i], _prices[i], tradeHistoryRowData);
                    }
                }
            });
        }

        /// <summary>
        /// 成交量数据回调
        /// </summary>
        /// <param name="dic"></param>
        private void _volumnPriceDataFeed_VolumnPriceChange(System.Collections.Concurrent.ConcurrentDictionary<string, PriceVolumeDetail> dic)
        {

            // Queued onto the UI thread for the same reason as the last-deal callback; the
            // visibility check happens there too.
            Dispatcher.InvokeAsync(() =>
            {
                if (dghVolumnPrice.Visibility != Visibility.Visible)
                    return;
                lock (lockhelper)
                {
                    // Returns on an empty dictionary, where Max over no elements would throw.
                    if (dic.Count <= 0)
                        return;

                    // Scale for the volume bars: the largest long-plus-short total over every
                    // price in the feed, not just the visible rows. For example, entries 3+2 and
                    // 10+4 give 14.
                    var max = dic.Values.Max(o => o.MoreSideTransactionVolumeCount + o.LessSideTransactionVolumeCount);

                    for (int i = 0; i < _prices.Count && i < _mouseOrderViewModel.MouseOrderDatas.Count; i++)
                    {
                        UpdateVolumnPrice(_mouseOrderViewModel.MouseOrderDatas[i], _prices[i], dic, max);
                    }
                }
            });
        }

        #endregion ===============订阅推数据============================

        /// <summary>
        /// A change in up/down points changes _skipStep, so InitData recomputes _priceStep and the
        /// ladder. A change in column type only reorders columns. Other config types are ignored.
        /// </summary>
        private void MouseOrderTradeManager_MouseOrderConfigChange(MouseOrderConfigType mouseOrderConfigType, MouseOrderConfig mouseOrderConfig)
        {
            if (mouseOrderConfigType == MouseOrderConfigType.UpOrDownPoints)
            {
                CbasCenter.SendCbas(578, FKeyInput.FE_CLICK, FMouseInput.EM_MOUSE_CLICK, "旋风下单", "修改跳点");
                InitData();
            }
            else if (mouseOrderConfigType == MouseOrderConfigType.ColumnType)
            {
                CbasCenter.SendCbas(577, FKeyInput.FE_CLICK, FMouseInput.EM_MOUSE_CLICK, "旋风下单", "调整表头顺序");
                RefreshColumn();
            }
        }

        /// <summary>
        /// Runs on every Loaded. Each run hides all columns and re-attaches feed handlers from the
        /// current settings.
        /// </summary>
        private void MouseOrderDataGridControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshColumn();
        }

        #region UP DOWN

        /// <summary>
        /// 滚轮监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // While a hang cell is pressed the event is left unhandled, so the ladder is not
            // shifted and the grid's own wheel handling applies.
            if (_isHangPress) return;
            e.Handled = true;
            // A negative Delta means down; zero or positive means up.
            var isUP = (e.Delta < 0 ? Key.Down : Key.Up) == Key.Up;
            UpOrDownUpdateData(isUP);
            // Clears the row selection that may be left behind by scrolling.
            dataGrid.SelectedIndex = -1;
        }

        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_isHangPress) return;
            // Every key is marked handled here, not just Up and Down, so the grid itself receives
            // no key presses unless a hang cell is pressed.
            e.Handled = true;
            if (e.Key == Key.Up)
            {
                UpOrDownUpdateData(true);
            }
            else if (e.Key == Key.Down)
            {
                UpOrDownUpdateData(false);
            }
        }

        /// <summary>
        /// Moves every inner row one _priceStep, keeping the limit rows fixed, and replaces just
        /// one MouseOrderData so the other rows keep their objects.
        /// </summary>
        private void UpOrDownUpdateData(bool isUp)
        {
            lock (lockhelper)
            {
                // Makes sure indexes 1 and RowNumber - 2, the top and bottom inner rows, exist in
                // _prices.
                if (_prices.Count < 2 || RowNumber < 2 || RowNumber - 2 >= _prices.Count)
                    return;
                var newPrice = new List<decimal>();
                if (isUp)
                {
                    // Shifts up only if the top inner row plus one step stays below the upper
                    // limit.
                    if (_prices[1] + _priceStep < _upperLimitPx)
                    {
                        _prices.ForEach(o =>
                        {
                            // Limit rows stay put. Example: limits 110/90, step 1,
                            // [110,105,104,103,90] becomes [110,106,105,104,90].
                            if (o < _upperLimitPx && o != _lowerLimitPx)
                            {
                                newPrice.Add(o + _priceStep);
                            }
                            else
                            {
                                newPrice.Add(o);
                            }
                        });
                        _prices = newPrice;
                        // Needs at least RowNumber rows. The old bottom inner row (103 in the
                        // example) is removed and a new row for 106 goes in at index 1, so 105 and
                        // 104 keep their objects, now one index lower.
                        if (_mouseOrderViewModel.MouseOrderDatas.Count > RowNumber - 1)
                        {
                            _mouseOrderViewModel.MouseOrderDatas.Remove(_mouseOrderViewModel.MouseOrderDatas[RowNumber - 2]);
                            _mouseOrderViewModel.MouseOrderDatas.Insert(1, GetMouseOrderData(_prices[1]));
                        }
                    }
                }
                else
                {
                    // Mirror of the up case: shifts down only while the bottom inner row minus a
                    // step stays above the lower limit.
                    if (_prices[RowNumber - 2] - _priceStep > _lowerLimitPx)
                    {
                        _prices.ForEach(o =>
                        {
                            if (o > _lowerLimitPx && o != _upperLimitPx)
                            {
                                newPrice.Add(o - _priceStep);
                            }
                            else
                            {
                                newPrice.Add(o);
                            }
                        });
                        _prices = newPrice;
                        if (_mouseOrderViewModel.MouseOrderDatas.Count > RowNumber - 1)
                        {
                            // Example: [110,105,104,103,90] becomes [110,104,103,102,90]. Row 105
                            // is removed and a new row for 102 is inserted at RowNumber - 2.
                            _mouseOrderViewModel.MouseOrderDatas.Remove(_mouseOrderViewModel.MouseOrderDatas[1]);
                            _mouseOrderViewModel.MouseOrderDatas.Insert(RowNumber - 2, GetMouseOrderData(_prices[RowNumber - 2]));
                        }
                    }
                }
            }
        }

        #endregion UP DOWN

        /// <summary>
        /// 开启订阅
        /// </summary>
        public void StartDataFeed()
        {
            // Starts both subscriptions no matter which columns are visible; the handlers that
            // consume them are attached by RefreshColumn.
            _volumnPriceDataFeed?.StartSubVolumnPrice();
            _lastDealDataFeed?.StartSubLastDealData();

        }
        /// <summary>
        /// 关闭订阅
        /// </summary>
        public void StopDataFeed()
        {
            _volumnPriceDataFeed?.StopVolumnPrice();
            _lastDealDataFeed?.StopSubLastDealData();
        }

        #region ===============加号减号 大小规格============================

        /// <summary>
        /// 设置字段规格
        /// </summary>
        /// <param name="mouseOrderGridPlusOrReduce">加号还是减号</param>
        /// <param name="height">高度 用于计算行数</param>
        public MouseOrderGridType SetType(MouseOrderGridPlusOrReduce mouseOrderGridPlusOrReduce, double height)
        {
            // Steps one size up or down in mouseOrderGridTypes. At either end it returns the
            // current type without laying out again, for example SuperBig plus Plus stays
            // SuperBig. Any other argument lays out again with the current type.
            if (mouseOrderGridPlusOrReduce == MouseOrderGridPlusOrReduce.Plus)
            {
                var index = mouseOrderGridTypes.FindIndex(o => o == MouseOrderGridType);
                if (index == mouseOrderGridTypes.Count - 1)
                {
                    return MouseOrderGridType;
                }
                MouseOrderGridType = mouseOrderGridTypes[index + 1];
            }
            else if (mouseOrderGridPlusOrReduce == MouseOrderGridPlusOrReduce.Reduce)
            {
                var index = mouseOrderGridTypes.FindIndex(o => o == MouseOrderGridType);
                if (index == 0)
                {
                    return MouseOrderGridType;
                }
                MouseOrderGridType = mouseOrderGridTypes[index - 1];
            }
            SetMode(MouseOrderGridType, height);
            return MouseOrderGridType;
        }

        /// <summary>
        /// 设置模式
        /// </summary>
        /// <param name="mouseOrderGridType">字体大小</param>
        /// <param name="actualHeight">高度 用于计算行数</param>
        public void SetMode(MouseOrderGridType mouseOrderGridType, double actualHeight)
        {
            // An unlisted type keeps the grid's current font and row sizes.
            switch (mouseOrderGridType)
            {
                case MouseOrderGridType.Small:
                    dataGrid.FontSize = 12;
                    dataGrid.RowHeight = 20;
                    dataGrid.ColumnHeaderHeight = 40;
                    break;

                case MouseOrderGridType.Mid:
                    dataGrid.FontSize = 13;
                    dataGrid.RowHeight = 22;
                    dataGrid.ColumnHeaderHeight = 42;
                    break;

                case MouseOrderGridType.Big:
                    dataGrid.FontSize = 14;
                    dataGrid.RowHeight = 24;
                    dataGrid.ColumnHeaderHeight = 44;
                    break;

                case MouseOrderGridType.SuperBig:
                    dataGrid.FontSize = 15;
                    dataGrid.RowHeight = 26;
                    dataGrid.ColumnHeaderHeight = 46;
                    break;

                default:
                    break;
            }
            // Fits whole rows under the header: Big at 500 height gives (500 - 44) / 24 = 19. The
            // cast truncates. A new value rebuilds the ladder through the RowNumber setter.
            RowNumber = (int)((actualHeight - dataGrid.ColumnHeaderHeight) / dataGrid.RowHeight);
        }

        #endregion ===============加号减号============================

        #region 表头和列表宽度

        /// <summary>
        /// 刷新列配置
        /// </summary>
        private void RefreshColumn()
        {
            // Hides every column and drops both feed handlers first, so only the columns in the
            // current settings come back, each subscribed once.
            dghHang.Visibility = Visibility.Collapsed;
            dghBuy.Visibility = Visibility.Collapsed;
            dghSell.Visibility = Visibility.Collapsed;
            dghPrice.Visibility = Visibility.Collapsed;
            dghVolumn.Visibility = Visibility.Collapsed;
            dghVolumnPrice.Visibility = Visibility.Collapsed;
            dghLastDeal.Visibility = Visibility.Collapsed;
            _dicColumnType = new Dictionary<int, MouseOrderColumnType>();

            var list = MouseOrderTradeManager.GetMouseOrderSettingItems();

            //成交量关闭订阅
            _volumnPriceDataFeed.StopVolumnPrice();
            _volumnPriceDataFeed.VolumnPriceChange -= _volumnPriceDataFeed_VolumnPriceChange;
            //最后成交价量订阅
            _lastDealDataFeed.StopSubLastDealData();
            _lastDealDataFeed.TradeHistoryRowDataChange -= _lastDealDataFeed_TradeHistoryRowDataChange;

            // Each column's display position is its index in the settings list, and _dicColumnType
            // records the same mapping for hit testing.
            for (int i = 0; i < list.Count; i++)
            {
                if (!_dicColumnType.ContainsKey(i))
                {
                    _dicColumnType.Add(i, list[i]);
                }
                switch (list[i])
                {
                    case MouseOrderColumnType.Hang:
                        dghHang.DisplayIndex = i;
                        dghHang.Visibility = Visibility.Visible;
                        break;

                    case MouseOrderColumnType.Buy:
                        dghBuy.DisplayIndex = i;
                        dghBuy.Visibility = Visibility.Visible;
                        break;

                    case MouseOrderColumnType.Sell:
                        dghSell.DisplayIndex = i;
                        dghSell.Visibility = Visibility.Visible;
                        break;

                    case MouseOrderColumnType.Price:
                        dghPrice.DisplayIndex = i;
                        dghPrice.Visibility = Visibility.Visible;
                        break;

                    case MouseOrderColumnType.Volumn:
                        dghVolumn.DisplayIndex = i;
                        dghVolumn.Visibility = Visibility.Visible;
                        break;

                    case MouseOrderColumnType.VolumnPrice:
                        dghVolumnPrice.DisplayIndex = i;
                        dghVolumnPrice.Visibility = Visibility.Visible;
                        //成交量订阅
                        _volumnPriceDataFeed.StartSubVolumnPrice();
                        // The handler is attached after the subscription starts, so pushes that
                        // arrive between the two calls are not handled.
                        _volumnPriceDataFeed.VolumnPriceChange += _volumnPriceDataFeed_VolumnPriceChange;
                        break;

                    case MouseOrderColumnType.LastDeal:
                        dghLastDeal.DisplayIndex = i;
                        dghLastDeal.Visibility = Visibility.Visible;
                        _lastDealDataFeed.StartSubLastDealData();
                        _lastDealDataFeed.TradeHistoryRowDataChange += _lastDealDataFeed_TradeHistoryRowDataChange;
                        break;

                    default:
                        break;
                }
            }
            dataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        private List<double> _columnWidths = new List<double>();

        /// <summary>
        /// The getter rebuilds the list from each column's ActualWidth in Columns order, not
        /// display order, reusing the same list instance.
        /// </summary>
        public List<double> ColumnWidths
        {
            get
            {
                _columnWidths.Clear();
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    _columnWidths.Add(dataGrid.Columns[i].ActualWidth);
                }
                return _columnWidths;
            }
            set
            {
                _columnWidths = value;
                SetColumnWidth(value);
            }
        }

        /// <summary>
        /// Widths become star weights, so only their ratios count: [100, 200] gives the second
        /// column twice the first's share. Entries past the column count are ignored.
        /// </summary>
        public void SetColumnWidth(List<double> columnWidth)
        {
            for (int i = 0; i < columnWidth.Count; i++)
            {
                if (i < dataGrid.Columns.Count)
                {
                    dataGrid.Columns[i].Width = new DataGridLength(columnWidth[i], DataGridLengthUnitType.Star);
                }
            }
        }

        #endregion 表头和列表宽度

        #region 加载

        /// <summary>
        /// 初始化合约信息
        /// </summary>
        private void InitBaseData()
        {
            // Lookup is by the contract's variety code. If no info is found, _skipStep and
            // _priceStep keep their previous values.
            QuerySupport.VarietyInfos.TryGetValue(_code.GetVarietyCode(), out _varietyInfo);
            if (_varietyInfo != null)
            {
                // Example: tick 0.2 and a skip of 3 give a row step of 0.6.
                _skipStep = MouseOrderTradeManager.MouseOrderConfig.MouseOrderSkip;
                //上下跳点=跳一跳*跳价位
                _priceStep = _varietyInfo.PriceStep.ToDecimal() * _skipStep;
            }

            SetQuoteInfo();
            // Without accounts, orders and positions are left as they were.
            if (_brokerAccounts != null)
            {
                _UpdateOrderInfos();
                _UpdatePositionInfos();
            }
        }

        /// <summary>
        /// 初始化表格
        /// </summary>
        public void InitDataGrid()
        {
            dataGrid.DataContext = _mouseOrderViewModel;
        }

        /// <summary>
        /// 初始化价格数据
        /// </summary>
        public async Task InitData()
        {
            if (_code == null || _code.IsBad)
            {
                return;
            }
            await Task.Run(() =>
            {
                InitBaseData();
                GetPriceList(_lastPrice);
            });

            // Header totals and rows are refreshed only after the thread-pool work has finished,
            // so they read the new _prices and quote.
            InitViewModel();
            if (_isFirstLoad)
            {
                _isFirstLoad = false;
            }
        }

        /// <summary>
        /// Refreshes the header order and position totals first, then brings the row collection to
        /// the length of _prices and fills each row in place.
        /// </summary>
        private void InitViewModel()
        {
            UpdateEntrust();
            UpdatePosition();
            lock (lockhelper)
            {
                // On the first fill, one new row is created per price.
                if (_mouseOrderViewModel.MouseOrderDatas.Count == 0)
                {
                    foreach (var item in _prices)
                    {
                        _mouseOrderViewModel.MouseOrderDatas.Add(GetMouseOrderData(item));
                    }
                }
                else
                {
                    if (_mouseOrderViewModel.MouseOrderDatas.Count != _prices.Count)
                    {
                        // Positive means rows are missing: 18 rows for 20 prices gives 2. Blank
                        // rows are appended and filled by the loop below.
                        var count = _prices.Count - _mouseOrderViewModel.MouseOrderDatas.Count;
                        if (count > 0)
                        {
                            for (int i = 0; i < count; i++)
                            {
                                _mouseOrderViewModel.MouseOrderDatas.Add(new MouseOrderData());
                            }
                        }
                        else
                        {
                            for (int i = 0; i < Math.Abs(count); i++)
                            {
                                // Each pass removes the row now at index i of the shrinking
                                // collection, so for a difference of -2 the rows originally at 0
                                // and 2 are removed.
                                _mouseOrderViewModel.MouseOrderDatas.Remove(_mouseOrderViewModel.MouseOrderDatas[i]);
                            }
                        }
                    }

                    for (int i = 0; i < _prices.Count; i++)
                    {
                        GetMouseOrderData(_prices[i], _mouseOrderViewModel.MouseOrderDatas[i]);
                    }
                }
            }
        }

        /// <summary>
        /// 得到列表数据
        /// </summary>
        /// <param name="price"></param>
        /// <param name="mouseOrderData"></param>
        /// <returns></returns>
        private MouseOrderData GetMouseOrderData(decimal price, MouseOrderData mouseOrderData = null)
        {
            if (mouseOrderData == null)
            {
                mouseOrderData = new MouseOrderData();
            }

            // Rise/fall marking against _averagePrice: with 100 as the reference, 101 gives true,
            // 99 false, 100 null.
            if (price > _averagePrice)
            {
                mouseOrderData.IsRiseOrFall = true;
            }
            else if (price < _averagePrice)
            {
                mouseOrderData.IsRiseOrFall = false;
            }
            else
            {
                mouseOrderData.IsRiseOrFall = null;
            }

            // True on the upper-limit row, false on the lower-limit row, null elsewhere.
            if (price == _upperLimitPx)
            {
                mouseOrderData.IsLimitOrDropPrice = true;
            }
            else if (price == _lowerLimitPx)
            {
                mouseOrderData.IsLimitOrDropPrice = false;
            }
            else
            {
                mouseOrderData.IsLimitOrDropPrice = null;
            }

            if (price == _lastPrice)
            {
                mouseOrderData.IsLastPrice = true;
            }
            else
            {
                mouseOrderData.IsLastPrice = false;
            }

            // A buy at or above ask 1 would trade at once. A NaN ask leaves the flag false.
            if (dghBuy.Visibility == Visibility.Visible)
            {
                mouseOrderData.IsBuyRightNow = (!double.IsNaN(_quote.AskPrice1) && price >= _quote.AskPrice1.ToDecimal()) ? true : false;
            }
            if (dghSell.Visibility == Visibility.Visible)
            {
                // Mirror for sells: at or below bid 1, false when bid 1 is NaN.
                mouseOrderData.IsSellRightNow = (!double.IsNaN(_quote.BidPrice1) && price <= _quote.BidPrice1.ToDecimal()) ? true : false;
            }
            if (dghHang.Visibility == Visibility.Visible)
            {
                UpdateHangNumber(mouseOrderData, price);
            }
            // Depth is needed by the volume column and also by the buy and sell cells.
            if (dghVolumn.Visibility == Visibility.Visible || dghBuy.Visibility == Visibility.Visible || dghSell.Visibility == Visibility.Visible)
            {
                UpdateVolumn(mouseOrderData, price);
            }

            // Price is written last because UpdateVolumn, through SetVolumn, compares it with the
            // new price to decide whether a volume delta applies.
            mouseOrderData.Price = price.ToString();

            return mouseOrderData;
        }

        /// <summary>
        /// 得到最大量
        /// </summary>
        /// <returns></returns>
        private int GetMaxNumber()
        {
            // The largest of the ten depth volumes becomes AllNumber, the common scale for every
            // row's depth bar.
            return new List<int>()
            {
                _quote.AskVolume1,
                _quote.AskVolume2,
                _quote.AskVolume3,
                _quote.AskVolume4,
                _quote.AskVolume5,
                _quote.BidVolume1,
                _quote.BidVolume2,
                _quote.BidVolume3,
                _quote.BidVolume4,
                _quote.BidVolume5
            }.Max();
        }

        /// <summary>
        /// 设置当前量和上一量
        /// </summary>
        /// <param name="mouseOrderData">数据model</param>
        /// <param name="Volume">现量</param>
        /// <param name="isSell">买还是卖</param>
        /// <param name="price">价格串</param>
        private void SetVolumn(MouseOrderData mouseOrderData, int Volume, bool isSell, string price)
        {
            // Shows the number cell; the count itself is displayed only when config enables it.
            mouseOrderData.IsNumberCellIsShow = true;
            if (MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowNumber)
            {
                mouseOrderData.IsShowCurrentNumber = true;
            }

            // A delta is kept only if the row still shows the same price. For example, 12 becoming
            // 15 at 100 gives LastNumber 3, while a row that just moved from 99 gets 0.
            if (Volume != mouseOrderData.CurrentNumber && mouseOrderData.Price == price)
            {
                mouseOrderData.LastNumber = Volume - mouseOrderData.CurrentNumber;
            }
            else
            {
                mouseOrderData.LastNumber = 0;
            }
            mouseOrderData.CurrentNumber = Volume;
            // Ask matches pass false and bid matches pass true.
            mouseOrderData.IsBuyOrSell = isSell;
        }

        /// <summary>
        /// 更新现量
        /// </summary>
        /// <param name="mouseOrderData"></param>
        /// <param name="price"></param>
        private void UpdateVolumn(MouseOrderData mouseOrderData, decimal price)
        {
            // All show flags are reset first, so a price with no matching depth level ends up
            // hidden even though its old counts remain in the row.
            var allNumber = GetMaxNumber();
            mouseOrderData.IsNumberCellIsShow = false;
            mouseOrderData.IsShowCurrentNumber = false;
            mouseOrderData.AllNumber = allNumber;

            // The string form of the price is what SetVolumn compares against the row's previous
            // Price.
            var s = price.ToString();

            // The first matching ask level is used; after that the bid levels are checked, and if
            // one also matches, its call runs last and sets the row.
            if (!double.IsNaN(_quote.AskPrice1) && _quote.AskPrice1.ToDecimal() == price)
            {
                SetVolumn(mouseOrderData, _quote.AskVolume1, false, s);
            }
            else
            if (!double.IsNaN(_quote.AskPrice2) && _quote.AskPrice2.ToDecimal() == price)
            {
                SetVolumn(mouseOrderData, _quote.AskVolume2, false, s);
            }
            else
                if (!double.IsNaN(_quote.AskPrice3) && _quote.AskPrice3.ToDecimal() == price)
            {
                SetVolumn(mouseOrderData, _quote.AskVolume3, false, s);
            }
            else
                    if (!double.IsNaN(_quote.AskPrice4) && _quote.AskPrice4.ToDecimal() == price)
            {
                SetVolumn(mouseOrderData, _quote.AskVolume4, false, s);
            }
            else
                        if (!double.IsNaN(_quote.AskPrice5) && _quote.AskPrice5.ToDecimal() == price)
            {
                SetVolumn(mouseOrderData, _quote.AskVolume5, false, s);
            }

            if (!double.IsNaN(_quote.BidPrice1) && _quote.BidPrice1.ToDecimal() == price)
            {
                SetVolumn(mouseOrderData, _quote.BidVolume1, true, s);
            }
            else if (!double.IsNaN(_quote.BidPrice2) && _quote.BidPrice2.ToDecimal() == price)
            {
                SetVolumn(mouseOrderData, _quote.BidVolume2, true, s);
            }
            else if (!double.IsNaN(_quote.BidPrice3) && _quote.BidPrice3.ToDecimal() == price)
            {
                SetVolumn(mouseOrderData, _quote.BidVolume3, true, s);
            }
            else if (!double.IsNaN(_quote.BidPrice4) && _quote.BidPrice4.ToDecimal() == price)
            {
                SetVolumn(mouseOrderData, _quote.BidVolume4, true, s);
            }
            else if (!double.IsNaN(_quote.BidPrice5) && _quote.BidPrice5.ToDecimal() == price)
            {
                SetVolumn(mouseOrderData, _quote.BidVolume5, true, s);
            }
        }

        /// <summary>
        /// 更新成交量
        /// </summary>
        /// <param name="mouseOrderData"></param>
        /// <param name="price"></param>
        private void UpdateDealNumber(MouseOrderData mouseOrderData, decimal price, TradeHistoryRowData tradeHistoryRowData)
        {
            // Reset on every trade, so only the row matching the latest trade price shows a deal.
            mouseOrderData.DealNumber = 0;
            mouseOrderData.MouseOrderLastDealCell = false;
            if (tradeHistoryRowData.Latest.ToDecimal() == price)
            {

                var volclass = (int)tradeHistoryRowData.Volclass;
                var brushKey = BrushKeys.DataUnchanged;
                // Volclass 5 selects the rise brush, 1 the fall brush, and any other value stays
                // on the unchanged brush.
                if (volclass == 5)
                {
                    brushKey = BrushKeys.DataRise;
                }
                else if (volclass == 1)
                {
                    brushKey = BrushKeys.DataFall;
                }
                mouseOrderData.MouseOrderLastDealCell = true;
                mouseOrderData.DealNumberBrushKey = brushKey;
                mouseOrderData.DealNumber = Convert.ToInt32(tradeHistoryRowData.LatestTransactionVolume);
            }
        }

        /// <summary>
        /// Looks the row up by price.ToString(), so the feed's key must use exactly the same
        /// digits, since "3500" and "3500.0" are different keys.
        /// </summary>
        private void UpdateVolumnPrice(MouseOrderData mouseOrderData, decimal price, ConcurrentDictionary<string, PriceVolumeDetail> dic, double max)
        {
            mouseOrderData.MouseOrderVolumnPriceCellIsShow = false;

            if (dic.Keys.Contains(price.ToString()))
            {
                mouseOrderData.MouseOrderVolumnPriceCellIsShow = true;
                var data = dic[price.ToString()];

                mouseOrderData.VolumnPriceMaxNumber = (int)max;
                mouseOrderData.VolumnPriceLongNumber = (int)data.MoreSideTransactionVolumeCount;
                mouseOrderData.VolumnPriceShortNumber = (int)data.LessSideTransactionVolumeCount;
            }
        }

        /// <summary>
        /// 更新挂单量
        /// </summary>
        /// <param name="mouseOrderData"></param>
        /// <param name="price"></param>
        private void UpdateHangNumber(MouseOrderData mouseOrderData, decimal price)
        {
            // With no order list the row is left exactly as it was, without even a reset.
            if (_orderInfos == null)
                return;
            mouseOrderData.OrderNumber = string.Empty;
            mouseOrderData.UnsettledNumber = string.Empty;
            mouseOrderData.IsHangCellIsShow = false;
            // Only open orders at exactly this price count.
            var orders = _orderInfos.FindAll(o => o.Price.ToDecimal() == price && o.IsOpen());
            if (orders != null && orders.Count > 0)
            {
                int OrderNumber;
                int unsettleNumber;
                bool isBuy = true;
                GetOrderNumebr(orders, out OrderNumber, out unsettleNumber, out isBuy);

                mouseOrderData.IsHangCellIsShow = true;
                mouseOrderData.OrderNumber = OrderNumber.ToString();
                mouseOrderData.UnsettledNumber = unsettleNumber.ToString();
                mouseOrderData.IsPositionBuy = isBuy;
            }
            else
            {
                mouseOrderData.IsHangCellIsShow = false;
            }
        }

        /// <summary>
        /// Totals for one side: quantity and quantity minus filled. Buys of 2 and 3 with 1 filled
        /// give 5 and 4. When both sides rest at the price, the sell block runs last and its totals
        /// and isBuy = false are what the row shows.
        /// </summary>
        private void GetOrderNumebr(List<OrderInfo> orders, out int OrderNumber, out int unSettleNumber, out bool isBuy)
        {
            OrderNumber = 0;
            unSettleNumber = 0;
            isBuy = true;
            var buys = orders.FindAll(o => o.OrderSide == OrderSide.Buy);
            var sells = orders.FindAll(o => o.OrderSide == OrderSide.Sell);
            if (buys != null && buys.Count > 0)
            {
                OrderNumber = buys.Sum(o => o.Quantity);
                unSettleNumber = buys.Sum(o => o.Quantity) - buys.Sum(o => o.Filled);
                isBuy = true;
            }
            if (sells != null && sells.Count > 0)
            {
                OrderNumber = sells.Sum(o => o.Quantity);
                unSettleNumber = sells.Sum(o => o.Quantity) - sells.Sum(o => o.Filled);
                isBuy = false;
            }
        }

        /// <summary>
        /// 得到价格列表
        /// </summary>
        /// <param name="price"></param>
        private void GetPriceList(decimal price)
        {
            // Inner rows number RowNumber - 2 and are split around the center price. RowNumber 10
            // gives downCount 3 and upCount 4, so the rows run from price + 4 steps down to price
            // - 3 steps.
            var downCount = (RowNumber - 3) / 2;
            var upCount = (RowNumber - 3) / 2 + (RowNumber - 1) % 2;

            lock (lockhelper)
            {
                _prices.Clear();
                // Near the upper limit the inner rows hang from just under it. With limit 110,
                // price 108, step 1, count = 2 - 1 = 1, so they run 109 down to 102, followed by
                // the lower limit.
                if (price + (upCount) * _priceStep >= _upperLimitPx)
                {
                    var count = (int)((_upperLimitPx - price) / _priceStep) - 1;
                    var minPrice = price + (count * _priceStep);
                    _prices.Add(_upperLimitPx);
                    for (int i = 0; i < RowNumber - 2; i++)
                    {
                        _prices.Add(minPrice - i * _priceStep);
                    }
                    _prices.Add(_lowerLimitPx);
                }
                else if (price - (upCount) * _priceStep < _lowerLimitPx)
                {
                    // Near the lower limit the inner rows sit on just above it. With lower 90,
                    // price 92, step 1, maxPrice is 91 and the inserts produce 98 down to 91.
                    // Despite its name, maxPrice holds the lowest inner price.
                    var count = (int)((price - _lowerLimitPx) / _priceStep) - 1;
                    var maxPrice = price - count * _priceStep;
                    for (int i = 0; i < RowNumber - 2; i++)
                    {
                        _prices.Insert(0, maxPrice + i * _priceStep);
                    }
                    _prices.Add(_lowerLimitPx);
                    _prices.Insert(0, _upperLimitPx);
                }
                else
                {
                    // Inserting at index 0 while i grows puts the highest price first, so the list
                    // stays descending.
                    for (int i = 0; i < RowNumber - 2; i++)
                    {
                        _prices.Insert(0, price + (i - downCount) * _priceStep);
                    }
                    _prices.Insert(0, _upperLimitPx);
                    _prices.Add(_lowerLimitPx);
                }
            }
        }

        /// <summary>
        /// 获取表格推送信息
        /// </summary>
        private void SetQuoteInfo()
        {
            // The quote is written to _quote even when false is returned; the limits and prices
            // are taken only on success.
            if (QuoteManager.Instance.GetQuoteInfo(_code.InstrumentId, out _quote))
            {
                _isInited = true;
                _upperLimitPx = _quote.UpperLimitPx.ToDecimal();
                _lowerLimitPx = _quote.LowerLimitPx.ToDecimal();
                // If there is no last price yet, ask 1 stands in as the ladder center.
                _lastPrice = double.IsNaN(_quote.LastPrice) ? _quote.AskPrice1.ToDecimal() : _quote.LastPrice.ToDecimal();
                // Mode 0 colors against previous settlement; any other mode uses previous close.
                _averagePrice = ChartConfigManager.ChartShowConfig.RiseAndFallMode == 0 ? _quote.PreSettlementPx.ToDecimal() : _quote.PreClosePx.ToDecimal();
            }
            else
            {
                _isInited = false;
            }
        }

        #endregion 加载

        #region 订单和持仓

        /// <summary>
        /// 订单状态变更回调
        /// </summary>
        /// <param name="brokerAccount"></param>
        /// <param name="orderInfo"></param>
        public void OrderDataChanged(Flight.Base.BrokerAccount brokerAccount, Base.OrderInfo orderInfo)
        {
            // Queued to the UI thread. Changes for accounts not in _brokerAccounts are ignored,
            // and the list itself is checked on the UI thread.
            Dispatcher.InvokeAsync(() =>
            {
                if (_brokerAccounts == null || _brokerAccounts.FindIndex(o => o == brokerAccount) == -1)
                    return;
                _UpdateOrderInfos();
                UpdateEntrust();
                lock (lockhelper)
                {
                    // Only the hang counts are refreshed here; prices and other cells stay as they
                    // are.
                    for (int i = 0; i < _prices.Count && i < _mouseOrderViewModel.MouseOrderDatas.Count; i++)
                    {
                        UpdateHangNumber(_mouseOrderViewModel.MouseOrderDatas[i], _prices[i]);
                    }
                }
            });
        }

        /// <summary>
        /// 更新挂单量
        /// </summary>
        private void _UpdateOrderInfos()
        {
            // Does nothing without a contract or accounts, so _orderInfos then keeps its old
            // contents.
            if (_code == null || _brokerAccounts == null || _brokerAccounts.Count == 0)
                return;
            lock (lockOrder)
            {
                var orderInfos = new List<OrderInfo>();

                foreach (var item in _brokerAccounts)
                {
                    // An account that OrderCenter returns null for adds nothing.
                    var tmpOrderList = DataCenterManger.OrderCenter.Get(item)?.FindAll(o => o.Symbol == _code.InstrumentId && o.IsOpen());
                    if (tmpOrderList != null && tmpOrderList.Count > 0)
                    {
                        orderInfos.AddRange(tmpOrderList);
                    }
                }
                // The new list replaces the old one in a single assignment, so readers never see
                // it half-filled.
                _orderInfos = orderInfos;
            }
        }

        /// <summary>
        /// 更新持仓信息
        /// </summary>
        private void _UpdatePositionInfos()
        {
            // Both callers check _brokerAccounts for null before calling.
            lock (lockPosition)
            {
                _positionInfos.Clear();

                foreach (var item in _brokerAccounts)
                {
                    var positionInfos = DataCenterManger.PositionCenter.Get(item)?.FindAll(o => o.Symbol == _code.InstrumentId);
                    if (positionInfos != null && positionInfos.Count > 0)
                    {
                        _positionInfos.AddRange(positionInfos);
                    }
                }
            }
        }

        /// <summary>
        /// 更新委托信息显示
        /// </summary>
        private void UpdateEntrust()
        {
            if (_orderInfos != null && _orderInfos.Count > 0)
            {
                var buys = _orderInfos.FindAll(o => o.OrderSide == OrderSide.Buy);
                var sells = _orderInfos.FindAll(o => o.OrderSide == OrderSide.Sell);
                // Unfilled quantity per side: buys of 5 with 2 filled plus 3 with 0 filled give 6.
                var buynumber = buys.Sum(o => o.Quantity) - buys.Sum(o => o.Filled);
                var sellnumber = sells.Sum(o => o.Quantity) - sells.Sum(o => o.Filled);
                // The header is null until its Loaded event, and until then nothing is shown.
                _mouseOrderHangHeader?.SetBuyAndSellText(buynumber, sellnumber);
            }
            else
            {
                _mouseOrderHangHeader?.SetBuyAndSellText(0, 0);
            }
        }

        /// <summary>
        /// 持仓变更回调
        /// </summary>
        /// <param name="brokerAccount"></param>
        /// <param name="positionInfos"></param>
        public void PositionUpdatedNotify(Flight.Base.BrokerAccount brokerAccount, List<PositionInfo> positionInfos)
        {
            if (_brokerAccounts == null || _brokerAccounts.FindIndex(o => o == brokerAccount) == -1)
                return;
            // Positions are reloaded on the calling thread under lockPosition; only the header
            // update goes to the UI thread.
            _UpdatePositionInfos();
            Dispatcher.InvokeAsync(() =>
            {
                UpdatePosition();
            });
        }

        /// <summary>
        /// 更新持仓信息显示
        /// </summary>
        public void UpdatePosition()
        {
            if (_positionInfos == null)
                return;
            // Long positions are summed into the buy header and short positions into the sell
            // header, with 0 when a side has none.
            var buys = _positionInfos.FindAll(o => o.PosSide == PosSide.Long);
            var sells = _positionInfos.FindAll(o => o.PosSide == PosSide.Short);
            if (buys != null && buys.Count > 0)
            {
                _mouseOrderBuyHeader?.SetBuyNumber(buys.Sum(o => o.Position));
            }
            else
            {
                _mouseOrderBuyHeader?.SetBuyNumber(0);
            }
            if (sells != null && sells.Count > 0)
            {
                _mouseOrderSellHeader?.SetSellNumber(sells.Sum(o => o.Position));
            }
            else
            {
                _mouseOrderSellHeader?.SetSellNumber(0);
            }
        }

        #endregion 订单和持仓

        #region 更新推送数据

        /// <summary>
        /// 推数据回调
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="quoteInfo"></param>
        public void InstanceReadyDataed(string symbol, QuoteInfo quoteInfo, out bool isSetMax)
        {
            // Tells the caller whether the last price moved; it stays false for other symbols and
            // while not initialised.
            isSetMax = false;
            if (_code.InstrumentId != symbol)
                return;
            if (!_isInited)
            {
                // Without a quote yet, the push only triggers another full initialisation on the
                // UI thread.
                Dispatcher.InvokeAsync(() =>
                {
                    SetQuoteInfo();
                    GetPriceList(_lastPrice);
                    InitViewModel();
                });
                return;
            }
            _quote = quoteInfo;
            // A NaN last price keeps the previous one, so a NaN quote never counts as a price
            // change.
            var newLastPrice = double.IsNaN(quoteInfo.LastPrice) ? _lastPrice : quoteInfo.LastPrice.ToDecimal();
            var isLastPricechange = _lastPrice != newLastPrice;
            isSetMax = isLastPricechange;
            _lastPrice = newLastPrice;

            if (IsSetNewPriceCenter && isLastPricechange && _isPriceChange)
            {
                // Re-centering rebuilds _prices on the pushing thread under lockhelper. Rows
                // follow at Background priority, and InitViewModel takes the same lock again,
                // which works because Monitor locks are reentrant on one thread.
                GetPriceList(_lastPrice);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    lock (lockhelper)
                    {
                        InitViewModel();
                    }
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    lock (lockhelper)
                    {
                        // No re-center: rows keep their prices and get their last-price mark,
                        // buy/sell flags and depth refreshed.
                        for (int i = 0; i < _prices.Count && i < _mouseOrderViewModel.MouseOrderDatas.Count; i++)
                        {
                            if (isLastPricechange)
                            {
                                _mouseOrderViewModel.MouseOrderDatas[i].IsLastPrice = (_lastPrice == _prices[i]) ? true : false;
                            }
                            UpdateBackgroud(_mouseOrderViewModel.MouseOrderDatas[i], _prices[i]);
                            // Depth is refreshed for the volume column, or for the buy and sell
                            // cells only when they display numbers.
                            if (dghVolumn.Visibility == Visibility.Visible || ((dghBuy.Visibility == Visibility.Visible || dghSell.Visibility == Visibility.Visible) && MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowNumber))
                            {
                                UpdateVolumn(_mouseOrderViewModel.MouseOrderDatas[i], _prices[i]);
                            }
                        }
                    }
                }));
            }
        }

        private void UpdateBackgroud(MouseOrderData mouseOrderData, decimal price)
        {
            // Sets both flags whether or not the buy and sell columns are visible.
            mouseOrderData.IsBuyRightNow = (!double.IsNaN(_quote.AskPrice1) && price >= _quote.AskPrice1.ToDecimal()) ? true : false;
            mouseOrderData.IsSellRightNow = (!double.IsNaN(_quote.BidPrice1) && price <= _quote.BidPrice1.ToDecimal()) ? true : false;
        }

        #endregion 更新推送数据

        /// <summary>
        /// 设置鼠标样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A miss gives column -1, which is absent from _dicColumnType and goes straight to
            // ending the press.
            GetMouseRowIndexAndColumnIndex(sender, e, out int rowindex, out int columnIndex);

            if (_dicColumnType.ContainsKey(columnIndex))
            {
                var columnType = _dicColumnType[columnIndex];

                // Mouse-up does nothing more unless a hang cell was pressed first.
                if (_museOrderHangCell == null)
                    return;
                if (columnType == MouseOrderColumnType.Hang)
                {
                    var cell = (sender as UIElement).TryFindFromPoint<MouseOrderHangCell>(e.GetPosition(dataGrid));
                    if (cell == null)
                        return;
                    var selectPrice = cell.MouseOrderHangPrice;
                    var clickPrice = _museOrderHangCell.MouseOrderHangPrice;
                    // Releasing on the pressed price without dragging cancels there. Releasing on
                    // another price revises from the pressed price to the release price. The same
                    // price after a drag does neither.
                    if (clickPrice.Equals(selectPrice) && !cell.IsDrag)
                    {
                        ExecuteMouseOrder?.Invoke(MouseOrderType.Cancel, Convert.ToDecimal(selectPrice), Convert.ToDecimal(clickPrice));
                    }
                    else if (!clickPrice.Equals(selectPrice))
                    {
                        ExecuteMouseOrder?.Invoke(MouseOrderType.Revise, Convert.ToDecimal(selectPrice), Convert.ToDecimal(clickPrice));
                    }
                    cell?.SetSelectedRect(false);
                }
            }
            // Releasing outside the hang column still ends the press.
            SetPress(false);
        }

        /// <summary>
        /// Any failure, such as no cell under the pointer or no selected cell, yields -1 for both.
        /// The row comes from the first selected cell, not from the pointer.
        /// </summary>
        private void GetMouseRowIndexAndColumnIndex(object sender, MouseEventArgs e, out int rowindex, out int columnIndex)
        {
            try
            {
                var cell = (sender as UIElement).TryFindFromPoint<DataGridCell>(e.GetPosition(dataGrid));
                columnIndex = cell.Column.DisplayIndex;
                var cells = dataGrid.SelectedCells;
                rowindex = dataGrid.Items.IndexOf(cells.First().Item);
            }
            catch
            {
                rowindex = -1;
                columnIndex = -1;
            }
        }

        #region 选中挂单格

        /// <summary>
        /// 挂单格鼠标按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseOrderHangCell_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Trace.WriteLine("点击");
            // Remembers the pressed cell for mouse-up and enters press mode, in which the wheel
            // and keys no longer shift the ladder.
            _museOrderHangCell = sender as MouseOrderHangCell;

            SetPress(true);
        }

        /// <summary>
        /// 设置挂单格是否按下
        /// </summary>
        /// <param name="isPress">是否按压</param>
        private void SetPress(bool isPress)
        {
            // The cell is told first, while the reference is still set, and cleared only
            // afterwards.
            _museOrderHangCell?.IsPress(isPress);
            _isHangPress = isPress;
            if (!isPress)
            {
                _museOrderHangCell = null;
                this.Cursor = Cursors.Arrow;
            }
            else
            {
                this.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Leaving the grid ends any press, allows re-centering again and rebuilds the ladder
        /// around the current last price.
        /// </summary>
        private void dataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            SetPress(false);
            _museOrderHangCell?.SetSelectedRect(false);
            IsPriceChange = true;
            InitData();
        }

        private void dataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            var gridCell = (sender as UIElement).TryFindFromPoint<DataGridCell>(e.GetPosition(dataGrid));
            if (gridCell == null)
                return;
            var columnIndex = gridCell.Column.DisplayIndex;
            if (_dicColumnType.ContainsKey(columnIndex))
            {
                var columnType = _dicColumnType[columnIndex];

                // Dragging out of the hang column cancels the press.
                if (columnType != MouseOrderColumnType.Hang && _isHangPress)
                {
                    SetPress(false);
                    _museOrderHangCell?.SetSelectedRect(false);
                }

                if (columnType == MouseOrderColumnType.Hang && _isHangPress)
                {
                    var cell = (sender as UIElement).TryFindFromPoint<MouseOrderHangCell>(e.GetPosition(dataGrid));
                    cell?.SetSelectedRect(true);
                }
                // Any move over a mapped column stops re-centering until the pointer leaves the
                // grid.
                IsPriceChange = false;
            }
        }

        #endregion 选中挂单格

        #region 执行下单

        /// <summary>
        /// 鼠标左侧格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseOrderHangCell_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as MouseOrderHangCell).SetSelectedRect(false);
        }

        private void MouseOrderBuyCell_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var buyCell = sender as MouseOrderBuyCell;
            if (buyCell == null)
                return;
            var buyPrice = buyCell.MouseOrderBuyPrice;
            // Sends the order at the clicked row's price at once; no press state is involved.
            ExecuteMouseOrder?.Invoke(MouseOrderType.Buy, Convert.ToDecimal(buyPrice), 0M);
        }

        private void MouseOrderSellCell_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var sellCell = sender as MouseOrderSellCell;
            if (sellCell == null)
                return;
            var sellPrice = sellCell.MouseOrderSellPrice;
            ExecuteMouseOrder?.Invoke(MouseOrderType.Sell, Convert.ToDecimal(sellPrice), 0M);
        }

        private void MouseOrderHangHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Header clicks raise batch actions with both prices 0.
            ExecuteMouseOrder?.Invoke(MouseOrderType.BatchCancel, 0M, 0M);
        }

        private void MouseOrderBuyHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ExecuteMouseOrder?.Invoke(MouseOrderType.BatchSellAllBuyPosition, 0M, 0M);
        }

        private void MouseOrderSellHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ExecuteMouseOrder?.Invoke(MouseOrderType.BatchBuyAllSellPosition, 0M, 0M);
        }

        #endregion 执行下单

        #region 获取表头对象

        private MouseOrderHangHeader _mouseOrderHangHeader;
        private MouseOrderSellHeader _mouseOrderSellHeader;
        private MouseOrderBuyHeader _mouseOrderBuyHeader;

        // The view names the header and cell handlers as Owner.Event (cells by EventSetter); a plain event name builds unwired.
        private void MouseOrderHangHeader_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the header so UpdateEntrust and UpdatePosition can write totals into it.
            _mouseOrderHangHeader = sender as MouseOrderHangHeader;
        }

        private void MouseOrderSellHeader_Loaded(object sender, RoutedEventArgs e)
        {
            _mouseOrderSellHeader = sender as MouseOrderSellHeader;
        }

        private void MouseOrderBuyHeader_Loaded(object sender, RoutedEventArgs e)
        {
            _mouseOrderBuyHeader = sender as MouseOrderBuyHeader;
        }

        #endregion 获取表头对象

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width != e.PreviousSize.Width)
            {
                // Keeps the grid 16 less than the control's width.
                dataGrid.Width = ActualWidth - 16;
            }
            if (e.NewSize.Height != e.PreviousSize.Height)
            {
                // Uses the control's ActualHeight and a fixed 44 offset: 500 high with 24-high
                // rows gives 19 rows. A change rebuilds the ladder through RowNumber.
                var number = (int)((ActualHeight - 44) / dataGrid.RowHeight);
                if (number != RowNumber)
                {
                    RowNumber = number;
                }
            }
        }

        public void Dispose()
        {
            // Finalization is suppressed because Dispose(true) has already removed the handlers.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes this control from the static config event, which would otherwise keep a
        /// reference to it, and stops both feeds.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // 监听配置变化
            MouseOrderTradeManager.MouseOrderConfigChange -= MouseOrderTradeManager_MouseOrderConfigChange;
            if (_volumnPriceDataFeed != null)
            {
                _volumnPriceDataFeed.StopVolumnPrice();
                _volumnPriceDataFeed.VolumnPriceChange -= _volumnPriceDataFeed_VolumnPriceChange;
            }
            if (_lastDealDataFeed != null)
            {
                _lastDealDataFeed.StopSubLastDealData();
                _lastDealDataFeed.TradeHistoryRowDataChange -= _lastDealDataFeed_TradeHistoryRowDataChange;
            }
        }

        ~MouseOrderDataGridControl()
        {
            // Runs the same unsubscription when the control is finalized without Dispose.
            Dispose(false);
        }
    }
}
