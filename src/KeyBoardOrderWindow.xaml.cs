/*
 * Runs a floating order window built around a price ladder for the application's main code. On
 * load it reads the quote, price limits, tick size, available funds, open orders and positions for
 * one broker account. It builds eleven prices one tick apart and binds one KeyBoardOrderData row
 * to each, keeping _prices[i] and KeyBoardOrderDatas[i] index-aligned under a static lock. Quote,
 * order, position, asset and main-code events arrive from shared data centers and are moved onto
 * the Dispatcher, where they patch the existing rows in place. Hotkeys come in through
 * ExecuteKeyBoardOrder, which hands each keyboard config to KeyBoardControlPublicMethod together
 * with the volume box, the searched code and the account. Closing saves the window position and
 * expand state and detaches the external subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flight.FutureTrader;
using Flight.FutureTrader.CustomControls;
using Ths.Sdk;
using Flight.Quote;
using Flight.Base;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.CompositeControl;
using Hevo.UI.Controls;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.FutureTrader.Controls;
using System.ComponentModel;
using Flight.Sdk;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Hevo.UI;
using System.Linq;
using Flight.API;

namespace Flight.FutureTrader
{
    /// <summary>
    /// KeyBoardOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class KeyBoardOrderWindow : TradeWindow, IKeyBoardOrder, IDisposable
    {
        /// <summary>
        /// Account whose funds, orders and positions this window shows, taken once from
        /// TradeCallerManager.Main in the constructor. Asset, order and position events for any
        /// other account are dropped by comparing against it.
        /// </summary>
        private BrokerAccount _brokerAccount;
        /// <summary>
        /// Instrument the ladder is built for. InitBaseData reloads it from
        /// UserManger.Current.MainCode each time, so it follows the main code rather than the
        /// search box text.
        /// </summary>
        private Code_F _code;
        private VarietyInfo _varietyInfo;
        /// <summary>
        /// Latest quote snapshot. UpdateBackgroud and UpdateVolumn read its level 1 to 5 prices and
        /// volumes, so it must be set before any row is built.
        /// </summary>
        private QuoteInfo _quote;
        /// <summary>
        /// Open orders for _code on _brokerAccount, or null when the order center has none for the
        /// account. The row and header helpers treat null as no orders.
        /// </summary>
        private List<OrderInfo> _orderInfos;
        /// <summary>
        /// Positions for _code on _brokerAccount. GetLongAndPrice reads at most one long and one
        /// short entry from it.
        /// </summary>
        private List<PositionInfo> _positionInfos;
        /// <summary>
        /// Upper daily limit from the quote. GetPriceList and upward scrolling never place a ladder
        /// price above it.
        /// </summary>
        private decimal _upperLimitPx = 0;
        /// <summary>
        /// Lower daily limit. It is the floor for GetPriceList and for downward scrolling.
        /// </summary>
        private decimal _lowerLimitPx = 0;
        /// <summary>
        /// Tick size from the variety info. It stays 0 until a variety is found, and with a step of
        /// 0 all eleven ladder prices come out equal.
        /// </summary>
        private decimal _priceStep = 0;
        /// <summary>
        /// Last trade price, or ask 1 when the quote has no last trade yet. The row with exactly
        /// this price is flagged IsLastPrice, and its presence in _prices hides the new-price
        /// button.
        /// </summary>
        private decimal _lastPrice = 0;
        /// <summary>
        /// Reference price for rise and fall coloring: the previous settlement price or the
        /// previous close, chosen in SetQuoteInfo from the chart config.
        /// </summary>
        private decimal _averagePrice = 0;
        /// <summary>
        /// Set true once SetQuoteInfo has obtained a quote. While it is false, the next quote event
        /// runs a full initialization instead of a row patch. A main-code change resets it.
        /// </summary>
        private bool _isInited;
        /// <summary>
        /// Available funds rounded down to whole units, shown in tbMoney unless masked.
        /// </summary>
        private double _available;
        /// <summary>
        /// Static, so every instance of this window shares it. It serializes rebuilding or shifting
        /// _prices with the loops that walk _prices and KeyBoardOrderDatas by index.
        /// </summary>
        private static readonly Object lockhelper = new Object();
        /// <summary>
        /// Executor passed to the limit and other order helpers and used to throttle repeated keys.
        /// Its order-event subscription is removed when the window closes.
        /// </summary>
        private KeyBoardOrderExecute _keyBoardOrderExecute = new KeyBoardOrderExecute();
        /// <summary>
        /// The eleven ladder prices in descending order: index 0 is the highest and index 10 the
        /// lowest. Row i of KeyBoardOrderDatas always shows _prices[i].
        /// </summary>
        private List<decimal> _prices = new List<decimal>();
        /// <summary>
        /// When false, the funds text is masked with asterisks, both by the toggle icon and by
        /// asset updates.
        /// </summary>
        private bool _isShowMoney = true;
        /// <summary>
        /// Whether the ladder grid is shown. When it is false, quote, order and position updates
        /// skip the rows. Its value is persisted on close and read back by SetLocation.
        /// </summary>
        private bool _isExpand = true;
        /// <summary>
        /// First-use tip popup. It is null once dismissed, which stops IsVisibleChanged from
        /// reopening it.
        /// </summary>
        private GuidePopup _tipSettingPop;
        /// <summary>
        /// Order header control captured by its Loaded handler. It stays null until then, so
        /// UpdateEntrust null-checks it.
        /// </summary>
        private OrderHeaderControl _orderHeaderControl;
        /// <summary>
        /// Rows bound to the grid. Their order matches _prices, and the code indexes them alongside
        /// it.
        /// </summary>
        public ObservableCollection<KeyBoardOrderData> KeyBoardOrderDatas { get; set; } = new ObservableCollection<KeyBoardOrderData>();
        /// <summary>
        /// Code search box hosted in borFlightSecuritySearch. ExecuteKeyBoardOrder reads the code
        /// to trade from it.
        /// </summary>
        private FlightSecuritySearch _searchBox;
        /// <summary>
        /// 初始化一个键盘下单实例
        /// </summary>
        /// <param name="volumn"></param>
        public KeyBoardOrderWindow(int volumn = 1) : base(false)
        {
            // Registers this instance with KeyBoradTradeManager. The matching
            // RemoveKeyBoardOrderUserControl runs on close and from the close icon.
            KeyBoradTradeManager.SetKeyBoardOrderUserControl(this);
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
            //设置代码
            _searchBox = new FlightSecuritySearch(true){FontSize = 12,Width = 90,Height = 20,VerticalContentAlignment = VerticalAlignment.Center,Margin = new Thickness(4, 0, 20, 0)};
            // The search box is created in code and placed inside the border declared in the view.
            borFlightSecuritySearch.Child = _searchBox;
            _searchBox.CodeChanged += SearchBox_CodeChanged;
            // The box is seeded with the main code. SearchBox_CodeChanged only acts on a code
            // different from the main code.
            _searchBox.Text = UserManger.Current.MainCode.DisplayCode;
            EnableDragging();
            HideCaptionBar();
            // The volume box is not allowed to be left empty.
            tbHand.Nullable = false;
            // Each external subscription from here on is detached in Dispose(bool), so a
            // subscription added here needs a matching removal there.
            NotifyCommands.Instance.MainCodeChanged += MainCodeChangedUpdateUI;
            DataCenterManger.OrderCenter.OrderDataChanged += OrderDataChanged;
            DataCenterManger.PositionCenter.PositionUpdatedNotify += PositionUpdatedNotify;
            DataCenterManger.PositionCenter.PositionProfitUpdated += PositionCenter_PositionProfitUpdated;
            QuoteManager.Instance.ReadyDataed += Instance_ReadyDataed;
            DataCenterManger.AssestCenter.OnAssetInfoChanged += AssestCenter_OnAssetInfoChanged;
            NotifyCommands.Instance.OnLockCodeEvent += ChangeLockState;

            // These intercept arrow keys and the mouse wheel so they shift the ladder by one tick
            // instead of scrolling or selecting rows.
            dataGrid.PreviewKeyDown += DataGrid_PreviewKeyDown;
            dataGrid.PreviewMouseWheel += DataGrid_PreviewMouseWheel;
            this.Closing += KeyBoardOrderWindow_Closing;
            this.Loaded += KeyBoardOrderWindow_Loaded;
            this.MouseDown += KeyBoardOrderWindow_MouseDown;
            this.IsVisibleChanged += KeyBoardOrderWindow_IsVisibleChanged;
            PreviewKeyDownAction += HotKeyHandle;
            ChartConfigManager.SubscribeChartConfigEvent(RefreshRiseOrFall, ChartConfigEunm.FlatOrPreDaySettlement);
            // Bound before InitData runs. On its first run InitViewModel adds rows to this same
            // collection.
            dataGrid.ItemsSource = KeyBoardOrderDatas;
            _brokerAccount = TradeCallerManager.Main.BrokerAccount;
            tbAccount.Text = TradeAccountManager.GetAccountName(_brokerAccount);
            // The toggle reflects the manager's global on or off state for keyboard ordering.
            KeyOrderSwitch.IsChecked = KeyBoradTradeManager.IsOpenKeyBoradOrder;
            tbHand.Text = volumn.ToString();
            // SetLocation calls ShowOrHideExpand, and in the expanded state this reaches InitData
            // through ShowQuoteInfo, so InitData starts once there and again on the next line.
            // Both runs rebuild _prices under the lock, and InitViewModel updates rows in place
            // once they exist.
            SetLocation();
            // Not awaited: the constructor returns while InitBaseData and GetPriceList run on a
            // pool thread.
            InitData();
        }

        /// <summary>
        /// 当涨跌基准设置更改时
        /// </summary>
        /// <param name="chartShowConfig"></param>
        public void RefreshRiseOrFall(ChartShowConfig chartShowConfig)
        {
            // A full reload is needed because SetQuoteInfo picks _averagePrice from the chart's
            // rise and fall mode, and every row's IsRiseOrFall depends on it.
            InitData();
        }

        /// <summary>
        /// 当窗体隐藏化窗体提示打开关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyBoardOrderWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The tip popup follows the window's visibility, so it shows only while the window
            // does, until it is dismissed.
            if (_tipSettingPop != null)
            {
                if (this.IsVisible)
                {
                    this._tipSettingPop.IsOpen = true;
                }
                else
                {
                    this._tipSettingPop.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// 切换账户后,改变锁定状态
        /// </summary>
        /// <param name="isLock"></param>
        public void ChangeLockState(bool isLock)
        {
            // Delegates to the shared helper with this window's account.
            KeyBoardControlPublicMethod.ChangeLockState(isLock,_brokerAccount);
        }

        /// <summary>
        /// 快捷键（键盘下单）
        /// </summary>
        /// <param name="hotkeyEnum"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HotKeyHandle(HotkeyEnum hotkeyEnum, object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the keyboard-order hotkey is handled here. Any other hotkey leaves e unhandled.
            switch (hotkeyEnum)
            {
                case HotkeyEnum.KeyBoardOrder:
                    // Opens the keyboard order window with a volume of 1. Marking the event
                    // handled stops further processing of the key.
                    CustomHelper.OpenKeyBoardOrderWindow(1);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// 当点击窗体后，手数输入框上的文字消失
        /// 并且窗体获取输入焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyBoardOrderWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Moving focus to the main grid takes it out of the volume box, whose
            // LostKeyboardFocus handler then gives focus to the data grid.
            this.girdMain.Focus();
        }

        /// <summary>
        /// 加载时显示设置提示
        /// </summary>
        private void KeyBoardOrderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Shown on Loaded rather than in the constructor so the popup has a laid-out target.
            ShowSettingsTipMessage();
        }

        /// <summary>
        /// 设置键盘下单的位置
        /// </summary>
        private void SetLocation()
        {
            // Only the exact stored string False collapses the ladder. Any other stored value
            // keeps it expanded.
            bool isShowInfo =!PersonConfigManage.Instance.GetValue("0", "KeyBoardExpand").Equals("False");
            ShowOrHideExpand(isShowInfo);
            this._isExpand = isShowInfo;
            // Stored by the Closing handler as Left and Top joined by a comma. For example, 120,80
            // parses to a point with X 120 and Y 80.
            var point = PersonConfigManage.Instance.GetValue("0", "KeyBoardWindowPoint");
            if (!string.IsNullOrWhiteSpace(point))
            {
                var keyBoardOrderPoint = Point.Parse(point);
                // A saved point that no longer fits on a screen at the window's size, or a missing
                // one, falls back to centering.
                if (Hevo.Util.ScreenHelper.IsPointWithinScreen(keyBoardOrderPoint,Width,Height))
                {
                    this.Left = keyBoardOrderPoint.X;
                    this.Top = keyBoardOrderPoint.Y;
                }
                else
                {
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        /// <summary>
        /// 提示设置快捷键
        /// </summary>
        private void ShowSettingsTipMessage()
        {
            // An empty or missing flag means the tip was never dismissed. Both the close icon and
            // the settings icon write the flag.
            if (string.IsNullOrEmpty(FuncGuideConfigManager.instance.GetValue("IsShowKeyBoardOrderTips")))
            {
                StackPanel sp = new StackPanel()
                {
                    Orientation = Orientation.Horizontal
                };
                TextBlock textBlock = new TextBlock()
                {
                    Text = "请设置键值后,再使用键盘下单功能"
                };
                // The close icon sits to the right of the message inside the horizontal panel.
                HevoIcon closeIcon = CreateCloseIcon();
                sp.Children.Add(textBlock);
                sp.Children.Add(closeIcon);
                // StaysOpen keeps the tip visible when focus moves elsewhere. It opens and closes
                // only through code.
                _tipSettingPop = new GuidePopup
                {
                    Topmost = false,
                    StaysOpen = true,
                    AllowsTransparency = true,
                    PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Slide,
                    Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                    HorizontalOffset = -17,
                };
                PopupHelper.SetPopupPlacementTarget(_tipSettingPop, this);
                var tipMessageControlForKeyBoardOrder = PopUpTipslHelper.GetTipPopupChildTop(sp, 300, 20);
                _tipSettingPop.Child = tipMessageControlForKeyBoardOrder;
                // The placement target ends up as the settings icon, so the tip drops below it, 17
                // pixels to the left.
                _tipSettingPop.PlacementTarget = iconSettings;
                _tipSettingPop.IsOpen = true;
            }
        }

        /// <summary>
        /// Builds the small close icon for the tip. Clicking it records that the tip was dismissed.
        /// </summary>
        private HevoIcon CreateCloseIcon()
        {
            HevoIcon hevoIcon = new HevoIcon("DrawingGroup.CloseBtn");
            hevoIcon.SizePattern = IconSizePattern.Small12;
            hevoIcon.MouseLeftButtonDown += this.Close_MouseLeftButtonDown;
            hevoIcon.Cursor = System.Windows.Input.Cursors.Hand;
            hevoIcon.Margin = new Thickness(5, 0, 0, 0);
            return hevoIcon;
        }

        /// <summary>
        /// 关闭提示查看设置快捷键的记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ShowSettingsTipMessage only tests whether this value is empty, so its content does
            // not matter.
            FuncGuideConfigManager.instance.SetValue("IsShowKeyBoardOrderTips", "Ture");
            if (_tipSettingPop != null)
            {
                _tipSettingPop.IsOpen = false;
                // Cleared so IsVisibleChanged stops reopening it and the settings click does not
                // close it again.
                _tipSettingPop = null;
            }
        }

        /// <summary>
        /// 更新账户 刷新资金
        /// </summary>
        private void AssestCenter_OnAssetInfoChanged(BrokerAccount account, AssetInfo assetInfo)
        {
            // Without a main trade caller there is no account to compare against, so the update is
            // ignored.
            if (TradeCallerManager.Main == null)
            {
                return;
            }
            // Asset updates for other accounts are ignored.
            if (account != _brokerAccount)
            {
                return;
            }
            // Runs on the UI thread because it writes text boxes.
            this.Dispatcher.InvokeAsync(() =>
            {
                // Rounded down, for example 10234.87 becomes 10234.
                _available = Math.Floor(assetInfo.Available);
                tbMoney.Text = _isShowMoney ? string.Format("(可用资金: {0})", _available) : "(可用资金: *****)";
                // Async and not awaited, so the maximum-lots text updates after the call returns.
                SetMaxHand();
            });
        }

        /// <summary>
        /// 设置最大手数
        /// </summary>
        /// <returns></returns>
        private async Task SetMaxHand()
        {
            // The maximum lots come from the current code and last price with the main trade
            // caller's account, through the shared helper.
            int maxLots = await KeyBoardControlPublicMethod.GetMaxHand(_code, _lastPrice, TradeCallerManager.Main.BrokerAccount);

            tbMaxHand.Text = string.Format("≤{0}", maxLots);

            // Caps the volume box at the same maximum that the tbMaxHand text shows as ≤N.
            tbHand.MaxLots = maxLots;
        }

        /// <summary>
        /// 鼠标滚动（设置新价格的中枢并且上下移动）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // In follow mode the ladder recenters on the last price by itself. The wheel is left
            // unhandled so the grid receives it, and only the selection is cleared.
            if(KeyBoradTradeManager.KeyBoardOrderKeys.IsSetNewPriceCenter)
            {
                dataGrid.SelectedIndex = -1;
                return;
            }
            // Handled so the grid does not scroll. The ladder moves one tick instead.
            e.Handled = true;
            // A positive wheel delta means up, a negative one down. A delta of zero is treated as
            // up.
            bool isUp = e.Delta < 0 ? false : true;
            if (isUp)
            {
                UpOrDownUpdateData(true);
            }
            else
            {
                UpOrDownUpdateData(false);
            }
            // Cleared so no row stays highlighted as if selected.
            dataGrid.SelectedIndex = -1;
        }

        /// <summary>
        /// 上下按键（设置新价格的中枢并且上下移动）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same follow-mode bypass as the wheel handler: the key is not consumed.
            if (KeyBoradTradeManager.KeyBoardOrderKeys.IsSetNewPriceCenter)
            {
                dataGrid.SelectedIndex = -1;
                return;
            }
            // Every key that reaches the grid outside follow mode is consumed, but only Up and
            // Down move the ladder.
            e.Handled = true;
            if (e.Key == Key.Up)
            {
                UpOrDownUpdateData(true);
            }
            else if (e.Key == Key.Down)
            {
                UpOrDownUpdateData(false);
            }
            // Keeps keyboard focus on the grid so the next arrow key arrives here.
            dataGrid.Focus();
            dataGrid.SelectedIndex = -1;
        }

        /// <summary>
        /// 根据方向来起始数据
        /// </summary>
        /// <param name="isUp"></param>
        private void UpOrDownUpdateData(bool isUp)
        {
            // Holds the shared lock while _prices is replaced and rows are swapped, so quote,
            // order and position loops never see the two lists at different lengths.
            lock (lockhelper)
            {
                var newPrice = new List<decimal>();
                KeyBoardOrderData keyBoardOrderData = new KeyBoardOrderData();
                if (isUp)
                {
                    // Shifts up only when the new top price stays within the upper limit. For
                    // example, with top 3510, step 1 and upper limit 3511, one shift is allowed
                    // and the next stops at 3512.
                    if (_prices[0] + _priceStep <= _upperLimitPx)
                    {
                        _prices.ForEach((o) =>
                        {
                            newPrice.Add(o + _priceStep);
                        });
                        // Replaced with a shifted copy. Every price moves by one tick.
                        _prices = newPrice;
                        // Only the edge rows are rebuilt. The bottom row object is dropped and a
                        // fresh top row is inserted. The middle row objects keep their data
                        // because after the shift each still sits beside the same price.
                        if (KeyBoardOrderDatas.Count > 10)
                        {
                            KeyBoardOrderDatas.Remove(KeyBoardOrderDatas[10]);
                            KeyBoardOrderDatas.Insert(0, GetKeyBoardOrderData(_prices[0]));
                        }
                    }
                }
                else
                {
                    // Shifts down only when the new bottom price stays at or above the lower
                    // limit.
                    if (_prices[10] - _priceStep >= _lowerLimitPx)
                    {
                        _prices.ForEach((o) =>
                        {
                            newPrice.Add(o - _priceStep);
                        });
                        _prices = newPrice;
                        if (KeyBoardOrderDatas.Count > 10)
                        {
                            // The mirror of the upward case: the top row is dropped and a new
                            // bottom row for _prices[10] is appended.
                            KeyBoardOrderDatas.Remove(KeyBoardOrderDatas[0]); 
                            KeyBoardOrderDatas.Add(GetKeyBoardOrderData(_prices[10]));
                        }
                    }
                }
                // Shows the button when the shift has moved the last price out of view.
                ShowNewPriceButton();
            }    
        }

        /// <summary>
        /// 隐藏或者打开设置新价格的按钮
        /// </summary>
        private void ShowNewPriceButton()
        {
            // Exact decimal match against the last price. Hidden keeps the button's layout space,
            // unlike Collapsed.
            btnNewPrice.Visibility = _prices.FindIndex(o => o == _lastPrice) > -1 ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// 起始数据
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        private KeyBoardOrderData GetKeyBoardOrderData(decimal price)
        {
            // Position lookup is redone on every call, so each edge row built during scrolling
            // reflects current positions.
            PositionInfo longPositionInfo = null, shortPositionInfo = null;
            decimal longPrice, shortPrice;
            GetLongAndPrice(ref longPositionInfo, out longPrice, ref shortPositionInfo, out shortPrice);
            return GetKeyBoardOrderData(price, longPositionInfo, shortPositionInfo, longPrice, shortPrice);
        }

        /// <summary>
        /// 将报价转换为数据
        /// </summary>
        /// <param name="price"></param>
        /// <param name="longPositionInfo"></param>
        /// <param name="shortPositionInfo"></param>
        /// <param name="longPrice"></param>
        /// <param name="shortPrice"></param>
        /// <param name="keyBoardOrderData"></param>
        /// <returns></returns>
        private KeyBoardOrderData GetKeyBoardOrderData(decimal price, PositionInfo longPositionInfo, PositionInfo shortPositionInfo, decimal longPrice, decimal shortPrice, KeyBoardOrderData keyBoardOrderData = null)
        {
            // Passing an existing row fills it in place instead of creating one. InitViewModel
            // relies on this to refresh without rebuilding the collection.
            if (keyBoardOrderData == null)
            {
                keyBoardOrderData = new KeyBoardOrderData();
            }
            keyBoardOrderData.Price = price.ToString();
            // Three-way flag. For example, with a reference price of 3500: 3501 gives true, 3499
            // gives false and 3500 gives null.
            if (price > _averagePrice)
            {
                keyBoardOrderData.IsRiseOrFall = true;
            }
            else if (price < _averagePrice)
            {
                keyBoardOrderData.IsRiseOrFall = false;
            }
            else
            {
                keyBoardOrderData.IsRiseOrFall = null;
            }

            // Exact equality with _lastPrice marks the last-price row.
            if (price == _lastPrice)
            {
                keyBoardOrderData.IsLastPrice = true;
            }
            else
            {
                keyBoardOrderData.IsLastPrice = false;
            }

            // When there is no long position, longPrice is decimal.MinValue and never equals a
            // ladder price. The position size is shown only on the row at the tick-snapped average
            // open price.
            if (longPositionInfo != null && longPrice == price)
            {
                keyBoardOrderData.MultiNumber = longPositionInfo.Position.ToString();
            }
            else
            {
                keyBoardOrderData.MultiNumber = string.Empty;
            }

            // The same rule for the short position, using the sell-side snapped price.
            if (shortPositionInfo != null && shortPrice == price)
            {
                keyBoardOrderData.EmptyNumber = shortPositionInfo.Position.ToString();
            }
            else
            {
                keyBoardOrderData.EmptyNumber = string.Empty;
            }

            // All three read the current _quote and _orderInfos, so those must be loaded before
            // rows are built.
            UpdateBackgroud(keyBoardOrderData, price);
            UpdateHangNumber(keyBoardOrderData, price);
            UpdateVolumn(keyBoardOrderData, price);
            return keyBoardOrderData;
        }

        /// <summary>
        /// 更新背景
        /// </summary>
        /// <param name="keyBoardOrderData"></param>
        /// <param name="price"></param>
        private void UpdateBackgroud(KeyBoardOrderData keyBoardOrderData, decimal price)
        {
            // Runs only when both level 1 prices exist. Otherwise IsBuyOrSell and IsBold keep
            // their previous values, or their defaults on a new row.
            if (!double.IsNaN(_quote.AskPrice1) && !double.IsNaN(_quote.BidPrice1))
            {
                // For example, with bid 3500 and ask 3502: prices up to 3500 are true, 3501 is
                // null and prices from 3502 up are false. 3500 and 3502 are bold.
                if (price <= _quote.BidPrice1.ToDecimal())
                {
                    keyBoardOrderData.IsBuyOrSell = true;
                }
                else if (price > _quote.BidPrice1.ToDecimal() && price < _quote.AskPrice1.ToDecimal())
                {
                    keyBoardOrderData.IsBuyOrSell = null;
                }
                else
                {
                    keyBoardOrderData.IsBuyOrSell = false;
                }
                if (price == _quote.BidPrice1.ToDecimal() || price == _quote.AskPrice1.ToDecimal())
                {
                    keyBoardOrderData.IsBold = true;
                }
                else
                {
                    keyBoardOrderData.IsBold = false;
                }
            }
        }

        /// <summary>
        /// 更新表头的买卖挂单数量
        /// </summary>
        private void UpdateEntrust()
        {
            // Counts every open order for the code, not one price level, for the header totals.
            var descendings = _orderInfos?.FindAll(x => x.IsOpen()) ?? new List<OrderInfo>();

            GetOrderNumebr(descendings, out int longNumber, out int shortNumber);

            _orderHeaderControl?.SetBuyAndSellText(longNumber, shortNumber);
        }

        /// <summary>
        /// 更新挂单数量
        /// </summary>
        /// <param name="keyBoardOrderData"></param>
        /// <param name="price"></param>
        private void UpdateHangNumber(KeyBoardOrderData keyBoardOrderData, decimal price)
        {
            // Cleared first so a row whose orders were filled or cancelled goes blank.
            keyBoardOrderData.LongNumber = string.Empty;
            keyBoardOrderData.ShortNumber = string.Empty;
            keyBoardOrderData.Splitvisibility = Visibility.Collapsed;
            // Open orders whose double price converted to decimal exactly equals this ladder
            // price.
            var orders = _orderInfos?.FindAll(o => o.Price.ToDecimal() == price && o.IsOpen());
            if (orders != null && orders.Count > 0)
            {
                GetOrderNumebr(orders, out int longNumber, out int shortNumber);

                // When both sides have a remaining quantity, both are shown with the separator
                // visible.
                if (longNumber > 0 && shortNumber > 0)
                {
                    keyBoardOrderData.LongNumber = longNumber.ToString();
                    keyBoardOrderData.ShortNumber = shortNumber.ToString();
                    keyBoardOrderData.Splitvisibility = Visibility.Visible;
                }
                else if (longNumber > 0 && shortNumber <= 0)
                {
                    keyBoardOrderData.LongNumber = longNumber.ToString();
                    keyBoardOrderData.Splitvisibility = Visibility.Collapsed;
                }
                else if (longNumber <= 0 && shortNumber > 0)
                {
                    keyBoardOrderData.ShortNumber = shortNumber.ToString();
                    keyBoardOrderData.Splitvisibility = Visibility.Collapsed;
                }
                else
                {
                    keyBoardOrderData.LongNumber = string.Empty;
                    keyBoardOrderData.ShortNumber = string.Empty;
                    keyBoardOrderData.Splitvisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 获取多单挂单数量和空单挂单数量
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="longNumber"></param>
        /// <param name="shortNumber"></param>
        private void GetOrderNumebr(List<OrderInfo> orders, out int longNumber, out int shortNumber)
        {
            // Remaining quantity per side is the sum of quantities minus the sum of fills. For
            // example, buys of 5 with 2 filled and 3 with none filled give 6.
            longNumber = 0;
            shortNumber = 0;
            var longOrders = orders.FindAll(o => o.OrderSide == OrderSide.Buy);
            var shortOrders = orders.FindAll(o => o.OrderSide == OrderSide.Sell);
            // FindAll returns an empty list, not null, so a side with no orders yields 0.
            if (longOrders != null)
            {
                longNumber = longOrders.Sum(o => o.Quantity) - longOrders.Sum(o => o.Filled);
            }
            if (shortOrders != null)
            {
                shortNumber = shortOrders.Sum(o => o.Quantity) - shortOrders.Sum(o => o.Filled);
            }
        }

        /// <summary>
        /// 设置当前价格对应的挂单量
        /// </summary>
        /// <param name="keyBoardOrderData"></param>
        /// <param name="price"></param>
        private void UpdateVolumn(KeyBoardOrderData keyBoardOrderData, decimal price)
        {
            // Cleared first. The ask levels are checked from 1 to 5, then the bid levels, so a bid
            // match overwrites an ask match at the same price.
            keyBoardOrderData.Number = string.Empty;
            if (!double.IsNaN(_quote.AskPrice1) && _quote.AskPrice1.ToDecimal() == price)
            {
                keyBoardOrderData.Number = _quote.AskVolume1.ToString();
            }
            else if (!double.IsNaN(_quote.AskPrice2) && _quote.AskPrice2.ToDecimal() == price)
            {
                keyBoardOrderData.Number = _quote.AskVolume2.ToString();
            }
            else if (!double.IsNaN(_quote.AskPrice3) && _quote.AskPrice3.ToDecimal() == price)
            {
                keyBoardOrderData.Number = _quote.AskVolume3.ToString();
            }
            else if (!double.IsNaN(_quote.AskPrice4) && _quote.AskPrice4.ToDecimal() == price)
            {
                keyBoardOrderData.Number = _quote.AskVolume4.ToString();
            }
            else if (!double.IsNaN(_quote.AskPrice5) && _quote.AskPrice5.ToDecimal() == price)
            {
                keyBoardOrderData.Number = _quote.AskVolume5.ToString();
            }

            if (!double.IsNaN(_quote.BidPrice1) && _quote.BidPrice1.ToDecimal() == price)
            {
                keyBoardOrderData.Number = _quote.BidVolume1.ToString();
            }
            else if (!double.IsNaN(_quote.BidPrice2) && _quote.BidPrice2.ToDecimal() == price)
            {
                keyBoardOrderData.Number = _quote.BidVolume2.ToString();
            }
            else if (!double.IsNaN(_quote.BidPrice3) && _quote.BidPrice3.ToDecimal() == price)
            {
                keyBoardOrderData.Number = _quote.BidVolume3.ToString();
            }
            else if (!double.IsNaN(_quote.BidPrice4) && _quote.BidPrice4.ToDecimal() == price)
            {
                keyBoardOrderData.Number = _quote.BidVolume4.ToString();
            }
            else if (!double.IsNaN(_quote.BidPrice5) && _quote.BidPrice5.ToDecimal() == price)
            {
                keyBoardOrderData.Number = _quote.BidVolume5.ToString();
            }
        }

        /// <summary>
        /// 设置持仓。
        /// </summary>
        /// <param name="longPositionInfo"></param>
        /// <param name="shortPositionInfo"></param>
        private void SetPositionInfo(PositionInfo longPositionInfo, PositionInfo shortPositionInfo)
        {
            // Position summary text comes from the shared helper. Profit is then refreshed from
            // the whole _positionInfos list.
            tbPosition.Text = KeyBoardControlPublicMethod.GetShowText(longPositionInfo, shortPositionInfo);
            KeyBoardControlPublicMethod.RefreshPositionProfit(tbProfitAndLoss, _positionInfos);
        }

        /// <summary>
        /// 当选中代码报价数据更新
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="quoteInfo"></param>
        private void Instance_ReadyDataed(string symbol, QuoteInfo quoteInfo)
        {
            // Quotes for other instruments are ignored.
            if (_code.InstrumentId != symbol)
            {
                return;
            }
            // While collapsed, no quote work is done at all, including keeping _quote current.
            // Expanding calls InitData, which reloads the quote.
            if (this._isExpand == false)
            {
                return;
            }
            //首次初始化
            if (!this._isInited)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    SetQuoteInfo();
                    GetPriceList();
                    InitViewModel();
                });
                return;
            }
            _quote = quoteInfo;
            // A NaN last price keeps the previous value, so a quote without a trade does not move
            // the ladder.
            var newLastPrice = double.IsNaN(quoteInfo.LastPrice) ? _lastPrice : quoteInfo.LastPrice.ToDecimal();
            bool isLastPricechange = _lastPrice != newLastPrice;
            _lastPrice = newLastPrice; 
            // The non-short-circuit & evaluates both sides but gives the same result as &&. In
            // follow mode a changed last price recenters the ladder, and GetPriceList runs on the
            // event's thread under the lock before the row rebuild is dispatched.
            if(KeyBoradTradeManager.KeyBoardOrderKeys.IsSetNewPriceCenter & isLastPricechange)
            {
                GetPriceList();
                this.Dispatcher.InvokeAsync(() =>
                {
                    InitViewModel();
                    ShowNewPriceButton();
                    SetMaxHand();
                });
            }
            else
            {
                // Otherwise the rows are patched in place: last-price flags only when the price
                // moved, plus depth volumes and bid or ask shading for every row. This assumes one
                // row per entry in _prices.
                this.Dispatcher.InvokeAsync(() =>
                {
                    lock (lockhelper)
                    {
                        for (int i = 0; i < _prices.Count; i++)
                        {
                            if (isLastPricechange)
                            {
                                if (_lastPrice == _prices[i])
                                {
                                    KeyBoardOrderDatas[i].IsLastPrice = true;
                                }
                                else
                                {
                                    KeyBoardOrderDatas[i].IsLastPrice = false;
                                }
                            }
                            UpdateVolumn(KeyBoardOrderDatas[i], _prices[i]);
                            UpdateBackgroud(KeyBoardOrderDatas[i], _prices[i]);
                        }
                        ShowNewPriceButton();
                        SetMaxHand();
                    }
                });
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private async Task InitData()
        {
            // Loading and price-list building run on a pool thread. After the await, the row
            // building continues in the calling context, which is the UI thread for UI-initiated
            // calls.
            await Task.Run(() =>
            {
                InitBaseData();
                GetPriceList();
            });
            InitViewModel();
            ShowNewPriceButton();
            // Refreshes the auto-stop marker for the newly loaded account and code.
            _autoStopMarkControl.UpdateStatus(_brokerAccount, _code);
        }

        /// <summary>
        /// 根据主代码账户加载基础数据
        /// </summary>
        private void InitBaseData()
        {
            // The main code is re-read on every call, so a main-code change is picked up here.
            _code = UserManger.Current.MainCode;
            AssetInfo assestInfo = DataCenterManger.AssestCenter.Get(_brokerAccount);
            _available = Math.Floor(assestInfo.Available);
            // When no variety is found, _varietyInfo becomes null and _priceStep keeps its
            // previous value.
            QuerySupport.VarietyInfos.TryGetValue(_code.GetVarietyCode(), out _varietyInfo);
            if (_varietyInfo != null)
            {
                _priceStep = _varietyInfo.PriceStep.ToDecimal();
            }
            SetQuoteInfo();
            if (_brokerAccount != null)
            {
                // Only open orders for the current code are kept. Both lists stay null when no
                // account is set.
                _orderInfos = DataCenterManger.OrderCenter.Get(_brokerAccount)?.FindAll(o => o.Symbol == _code.InstrumentId && o.IsOpen());
                _positionInfos = DataCenterManger.PositionCenter.Get(_brokerAccount)?.FindAll(o => o.Symbol == _code.InstrumentId);
            }
        }

        private void SetQuoteInfo()
        {
            // Fields change only when a quote exists. Otherwise _isInited stays false and the
            // first later quote event repeats this.
            if (QuoteManager.Instance.GetQuoteInfo(_code.InstrumentId, out _quote))
            {
                _isInited = true;
                _upperLimitPx = _quote.UpperLimitPx.ToDecimal();
                _lowerLimitPx = _quote.LowerLimitPx.ToDecimal();
                if (double.IsNaN(_quote.LastPrice))
                {
                    // Before any trade the ask 1 price stands in as the last price when centering
                    // the ladder.
                    _lastPrice = _quote.AskPrice1.ToDecimal();
                }
                else
                {
                    _lastPrice = _quote.LastPrice.ToDecimal();
                }
                // Mode 0 colors rows against the previous settlement price, and any other mode
                // against the previous close.
                if (ChartConfigManager.ChartShowConfig.RiseAndFallMode == 0)
                {
                    //持平结算价
                    _averagePrice = _quote.PreSettlementPx.ToDecimal();
                }
                else
                {
                    //前一天收盘价
                    _averagePrice = _quote.PreClosePx.ToDecimal();
                }
            }
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        private void GetPriceList()
        {
            lock (lockhelper)
            {
                _prices.Clear();
                // Always produces eleven descending prices. For example, with last 3500, step 2
                // and upper limit 3505, 3510 exceeds the limit, so the ladder runs 3505, 3503,
                // down to 3485, starting at the limit.
                if (((_lastPrice + 5 * _priceStep) > _upperLimitPx))
                {
                    for (int i = 0; i <= 10; i++)
                    {
                        _prices.Add(_upperLimitPx - i * _priceStep);
                    }
                    return;
                }
                // Near the lower limit the ladder is built upward from the limit. For example,
                // with limit 3400, last 3405 and step 2, it runs 3420 down to 3400.
                if (((_lastPrice - 5 * _priceStep) < _lowerLimitPx))
                {
                    for (int i = 0; i <= 10; i++)
                    {
                        _prices.Insert(0, _lowerLimitPx + i * _priceStep);
                    }
                    return;
                }
                else
                {
                    // Otherwise the ladder is centered on the last price. For example, with last
                    // 3500 and step 1, it runs 3505 down to 3495, with the last price at index 5.
                    for (int i = 0; i <= 10; i++)
                    {
                        _prices.Insert(0, _lastPrice + (i - 5) * _priceStep);
                    }
                }
            }
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitViewModel()
        {
            // When funds are masked, the masked text is left as it is.
            if (_isShowMoney)
            {
                tbMoney.Text = string.Format("(可用资金: {0})", _available);
            }
            PositionInfo longPositionInfo = null, shortPositionInfo = null;
            decimal longPrice, shortPrice;
            GetLongAndPrice(ref longPositionInfo, out longPrice, ref shortPositionInfo, out shortPrice);
            SetPositionInfo(longPositionInfo, shortPositionInfo);
            // This compares a nullable count with null. It is true whenever _orderInfos holds a
            // list.
            if (_orderInfos?.FindAll(o => o.IsOpen())?.Count != null)
            {
                // Refreshes the header's buy and sell pending totals along with the open-order
                // count.
                UpdateEntrust();
                tbOrder.Text = string.Format("挂单={0}", _orderInfos?.FindAll(o => o.IsOpen())?.Count);
            }
            // Column headers show the long and short position sizes, or 0.
            SePositiontHeader(longPositionInfo, shortPositionInfo);
            // Not awaited, so the maximum-lots text may update after the rows.
            SetMaxHand();
            if (this._isExpand)
            {
                lock (lockhelper)
                {
                    // The first run adds eleven rows. Later runs refill the existing row objects
                    // by index, which assumes the row count still matches _prices.
                    if (KeyBoardOrderDatas.Count == 0)
                    {
                        foreach (var item in _prices)
                        {
                            KeyBoardOrderDatas.Add(GetKeyBoardOrderData(item, longPositionInfo, shortPositionInfo, longPrice, shortPrice));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < _prices.Count; i++)
                        {
                            GetKeyBoardOrderData(_prices[i], longPositionInfo, shortPositionInfo, longPrice, shortPrice, KeyBoardOrderDatas[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 持仓通知，更新属性，以及刷新盈亏值
        /// </summary>
        /// <param name="brokerAccount"></param>
        /// <param name="positionInfos"></param>
        private void PositionUpdatedNotify(BrokerAccount brokerAccount, List<PositionInfo> positionInfos)
        {
            // Position changes for other accounts are ignored.
            if (brokerAccount != _brokerAccount)
            {
                return;
            }
            // Positions are re-read from the center and filtered to the current code before the UI
            // update.
            _positionInfos = DataCenterManger.PositionCenter.Get(_brokerAccount)?.FindAll(o => o.Symbol == _code.InstrumentId);
            this.Dispatcher.InvokeAsync(() =>
            {
                UpdatePosition();
            });
        }

        /// <summary>
        /// 持仓盈亏更新
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="positionInfos"></param>
        private void PositionCenter_PositionProfitUpdated(string symbol, List<PositionInfo> positionInfos)
        {
            if (symbol != _code.InstrumentId)
            {
                return;
            }
            // The profit event covers all accounts for the symbol, so it is narrowed to this
            // window's account before the profit text is refreshed.
            positionInfos = positionInfos.FindAll(x => x.BrokerAccount == _brokerAccount);
            this.Dispatcher.InvokeAsync(() =>
            {
                KeyBoardControlPublicMethod.RefreshPositionProfit(tbProfitAndLoss, positionInfos);
            });
        }

        /// <summary>
        /// 获取多单价格和空单的价格
        /// </summary>
        /// <param name="longPositionInfo"></param>
        /// <param name="longPrice"></param>
        /// <param name="shortPositionInfo"></param>
        /// <param name="shortPrice"></param>
        private void GetLongAndPrice(ref PositionInfo longPositionInfo, out decimal longPrice, ref PositionInfo shortPositionInfo, out decimal shortPrice)
        {
            // decimal.MinValue marks that there is no position. Callers compare against it, or
            // rely on it never matching a ladder price.
            longPrice = decimal.MinValue;
            shortPrice = decimal.MinValue;
            if (_positionInfos != null && _positionInfos.Count > 0)
            {
                // Only the first long and the first short entry are used.
                longPositionInfo = _positionInfos.Find(o => o.PosSide == PosSide.Long);
                if (longPositionInfo != null)
                {
                    // The average open price is snapped onto the tick grid with the order side, so
                    // it can equal one of the ladder prices exactly.
                    longPrice = TradeHelper.GetNearestPrice(longPositionInfo.OpenAvgPrice, Convert.ToDouble(_priceStep), OrderSide.Buy);
                }
                shortPositionInfo = _positionInfos.Find(o => o.PosSide == PosSide.Short);
                if (shortPositionInfo != null)
                {
                    shortPrice = TradeHelper.GetNearestPrice(shortPositionInfo.OpenAvgPrice, Convert.ToDouble(_priceStep), OrderSide.Sell);
                }
            }
        }

        /// <summary>
        /// 修改表头
        /// </summary>
        private void SePositiontHeader(PositionInfo longPositionInfo, PositionInfo shortPositionInfo)
        {
            // Column headers read 多仓(n) and 空仓(n), with 0 when there is no position on that side.
            if (longPositionInfo != null)
            {
                dgcLong.Header = "多仓(" + longPositionInfo.Position.ToString() + ")";
            }
            else
            {
                dgcLong.Header = "多仓(0)";
            }

            if (shortPositionInfo != null)
            {
                dgcShort.Header = "空仓(" + shortPositionInfo.Position.ToString() + ")";
            }
            else
            {
                dgcShort.Header = "空仓(0)";
            }
        }

        /// <summary>
        /// 更新持仓列表
        /// </summary>
        private void UpdatePosition()
        {
            PositionInfo longPositionInfo = null, shortPositionInfo = null;
            decimal longPrice, shortPrice;
            GetLongAndPrice(ref longPositionInfo, out longPrice, ref shortPositionInfo, out shortPrice);
            SePositiontHeader(longPositionInfo, shortPositionInfo);
            SetPositionInfo(longPositionInfo, shortPositionInfo);
            KeyBoardControlPublicMethod.RefreshPositionProfit(tbProfitAndLoss, _positionInfos);
            // Only the position columns are rewritten here. The other row fields are left to the
            // quote and order handlers.
            if (this._isExpand)
            {
                lock (lockhelper)
                {
                    for (int i = 0; i < _prices.Count; i++)
                    {
                        // Cleared first so a closed position disappears from its old row.
                        KeyBoardOrderDatas[i].MultiNumber = string.Empty;
                        KeyBoardOrderDatas[i].EmptyNumber = string.Empty;
                        // The sentinel check skips the side that has no position.
                        if (!(longPrice == decimal.MinValue) && longPrice == _prices[i])
                        {
                            KeyBoardOrderDatas[i].MultiNumber = longPositionInfo.Position.ToString();
                        }
                        if (!(shortPrice == decimal.MinValue) && shortPrice == _prices[i])
                        {
                            KeyBoardOrderDatas[i].EmptyNumber = shortPositionInfo.Position.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 当订单数据发生变化
        /// </summary>
        /// <param name="brokerAccount"></param>
        /// <param name="orderInfo"></param>
        private void OrderDataChanged(BrokerAccount brokerAccount, OrderInfo orderInfo)
        {
           
            // Everything runs on the UI thread, including the account check, because the handler
            // writes text and rows.
            this.Dispatcher.InvokeAsync(() =>
            {
                if (brokerAccount != _brokerAccount)
                {
                    return;
                }
                // Open orders are re-read for the current code, not patched from the single
                // changed order.
                _orderInfos = DataCenterManger.OrderCenter.Get(_brokerAccount)?.FindAll(o => o.Symbol == _code.InstrumentId && o.IsOpen());
                // When the order center returned nothing, the count shows 0.
                if (_orderInfos?.Count != null)
                {
                    tbOrder.Text = string.Format("挂单={0}", _orderInfos?.Count);
                }
                else
                {
                    tbOrder.Text = string.Format("挂单={0}", 0);
                }
                UpdateEntrust();
                if (this._isExpand )
                {
                    lock (lockhelper)
                    {
                        for (int i = 0; i < _prices.Count; i++)
                        {
                            // Only the pending-order columns of each row are refreshed.
                            UpdateHangNumber(KeyBoardOrderDatas[i], _prices[i]);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 当下拉框设置了新值
        /// </summary>
        /// <param name="obj"></param>
        private void SearchBox_CodeChanged(Code_F obj)
        {
            // Only a code different from the main code is pushed to the application. That raises
            // the main-code change, which MainCodeChangedUpdateUI handles.
            if (obj != UserManger.Current.MainCode)
            {
                MainCodeArgs mainCodeArgs = new MainCodeArgs { newCode = obj };
                UserManger.Current.SetApplicationCode(mainCodeArgs);
            }
        }

        /// <summary>
        /// 切换主代码
        /// </summary>
        /// <param name="mainCodeArgs"></param>
        private async void MainCodeChangedUpdateUI(MainCodeArgs mainCodeArgs)
        {
            // Async void event handler. Clearing _isInited makes quote events rebuild the ladder
            // until the new quote is found.
            if (_code != mainCodeArgs.newCode)
            {
                _isInited = false;
                _searchBox.Text = mainCodeArgs.newCode.DisplayCode;
                // Awaited so the volume logic below uses the reloaded _code.
                await InitData();
                PositionInfo info = mainCodeArgs.newPositionInfo;
                // The position carried with the code change, when present, decides the default
                // volume.
                UpdateVolumeBoxByPosition(info);
                ShowNewPriceButton();
            }
        }

        /// <summary>
        /// 根据持仓判断是否需要获取最大持仓
        /// </summary>
        /// <param name="info"></param>
        private void UpdateVolumeBoxByPosition(PositionInfo info = null)
        { 
            // When the setting selects the full available position for the contract, the volume
            // box takes the available position size. Otherwise the configured default volume is
            // used.
            if (SettingManager.Instance.GetValue(ConfigureKeys.PointPositionListNum, "true",true).Equals("该合约全部可用持仓"))
            {
                if (info!=null)
                {
                    // Available lots are position minus frozen. For example, 5 held with 2 frozen
                    // gives 3. Zero or less falls back to 1.
                    var volumn = info.Position - info.Frozen;
                    tbHand.Text = volumn > 0 ? volumn.ToString() : "1";
                }
                else
                {
                    var infos = DataCenterManger.PositionCenter.Get(TradeCallerManager.Main.BrokerAccount)?.Where(x => x.Symbol.Equals(UserManger.Current.MainCode.InstrumentId)).ToList();
                    // Only a single position for the symbol is used. Both a long and a short, or
                    // none, fall back to the default volume.
                    if (infos != null && infos.Count==1)
                    {
                        var firstCount = infos.First().Position - infos.First().Frozen;
                        tbHand.Text = firstCount > 0 ? firstCount.ToString() : "1";
                    }
                    else
                    {
                        RefreshVolume();
                    }
                }
            }
            else
            {
                RefreshVolume();
            }
        }

        /// <summary>
        /// 读取默认手数
        /// </summary>
        /// <returns></returns>
        private async Task RefreshVolume()
        {
            // The default volume comes from TradeHelper for the current code and account.
            int volume = await TradeHelper.GetDefaultVolume(this._code, this._brokerAccount);
            tbHand.Text = volume.ToString();
        }

        /// <summary>
        /// 关闭键盘下单窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iconClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Unregisters from the manager and sets IsOpenKeyBoradOrder to true before closing.
            // Close then raises Closing, which calls RemoveKeyBoardOrderUserControl again.
            KeyBoradTradeManager.RemoveKeyBoardOrderUserControl();
            KeyBoradTradeManager.IsOpenKeyBoradOrder = true;
            CbasCenter.SendCbas(310, FKeyInput.Key_None, FMouseInput.Mouse_LeftButton, new string[] { "键盘下单", "关闭键盘下单" });
            this.Close();
        }

        /// <summary>
        /// 当窗口关闭时移除掉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyBoardOrderWindow_Closing(object sender, CancelEventArgs e)
        {
            KeyBoradTradeManager.RemoveKeyBoardOrderUserControl();
            // Saved as Left,Top, which SetLocation parses on the next open.
            PersonConfigManage.Instance.SetValue("0", "KeyBoardWindowPoint", this.Left+","+this.Top);
            PersonConfigManage.Instance.SetValue("0", "KeyBoardExpand",_isExpand.ToString());
            // Stops the executor's order tracking before the window's own subscriptions are
            // detached.
            _keyBoardOrderExecute.RemoveOrderDataChangedEvent();
            Dispose();
        }

        /// <summary>
        /// 显示或隐藏可用资金
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iconNotSee_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each click flips the masking. The icon and tooltip swap with it.
            _isShowMoney = !_isShowMoney;
            var hevoIcon = sender as HevoIcon;
            if (_isShowMoney)
            {
                hevoIcon.ToolTip = "显示资金";
                hevoIcon.IconGeometry = Application.Current.Resources["Drawline.Tool.Hide"] as Geometry; 
                tbMoney.Text = string.Format("(可用资金: {0})", _available);
            }
            else
            {
                hevoIcon.ToolTip = "隐藏资金";
                hevoIcon.IconGeometry = Application.Current.Resources["Drawline.Tool.Visible"] as Geometry;  
                tbMoney.Text = "(可用资金: *****)"; 
            }
        }
        /// <summary>
        /// 点击切换展开隐藏图标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iconExpand_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Flips the state persisted on close. Expanding reloads the data through
            // ShowQuoteInfo.
            _isExpand = !_isExpand;
            ShowOrHideExpand(_isExpand);
        }
 
        /// <summary>
        /// 展开或者隐藏信息
        /// </summary>
        /// <param name="isShow"></param>
        private void ShowOrHideExpand(bool isShow)
        {
            if (isShow)
            {
                iconExpand.ToolTip = "点击隐藏";
                iconExpand.IconGeometry = Application.Current.Resources["DrawingGroup.UpDoubleArrow"] as Geometry; 
                // Expanding reruns InitData, because quote and order updates were skipped while
                // collapsed.
                ShowQuoteInfo(true);
                CbasCenter.SendCbas(311, FKeyInput.Key_None, FMouseInput.Mouse_LeftButton, new string[] { "键盘下单", "点击展开" });
            }
            else
            {
                iconExpand.ToolTip = "点击展开";
                iconExpand.IconGeometry = Application.Current.Resources["DrawingGroup.DownDoubleArrow"] as Geometry; 
                ShowQuoteInfo(false);
                CbasCenter.SendCbas(312, FKeyInput.Key_None, FMouseInput.Mouse_LeftButton, new string[] { "键盘下单", "点击隐藏" });
            }
        }

        /// <summary>
        /// 隐藏展开展开报价部分
        /// </summary>
        /// <param name="isShow"></param>
        private void ShowQuoteInfo(bool isShow)
        {
            if (isShow)
            {
                dataGrid.Visibility = Visibility.Visible;
                // Row 2 of the main grid is sized to its content when shown and to zero pixels
                // when hidden, so the window shrinks with the ladder.
                girdMain.RowDefinitions[2].Height = GridLength.Auto;
                InitData();
            }
            else
            {
                dataGrid.Visibility = Visibility.Collapsed;
                girdMain.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// 打开或关闭键盘下单。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyOrderSwitch_Click(object sender, RoutedEventArgs e)
        {
            // The check box's new state becomes the global keyboard-order switch. A message
            // confirms the change for this account.
            KeyBoradTradeManager.IsOpenKeyBoradOrder = (sender as CheckBox).IsChecked.Value;
            if (KeyBoradTradeManager.IsOpenKeyBoradOrder)
            {
              MessageTip.SetSuccees("键盘下单已开启", TradeAccountManager.GetBrokerAccountName(this._brokerAccount));
            }
            else
            {
              MessageTip.SetSuccees("键盘下单已关闭", TradeAccountManager.GetBrokerAccountName(this._brokerAccount));
            }
        }
        
        /// <summary>
        /// 展开快捷键设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iconSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opening the settings also counts as dismissing the first-use tip.
            FuncGuideConfigManager.instance.SetValue("IsShowKeyBoardOrderTips", "Ture");
            SettingPageWindow.GetInstance(_brokerAccount).GotoPage(null, SettingType.KeyBoardOrder);
            if (_tipSettingPop != null)
            {
                _tipSettingPop.IsOpen = false;
                _tipSettingPop = null;
            }
        }
        /// <summary>
        /// 执行键盘下单
        /// </summary>
        /// <param name="config"></param>
        /// <param name="e"></param>
        public void ExecuteKeyBoardOrder(KeyboardConfig config,KeyEventArgs e)
        {
            // While a text input control has focus, keys are left to it and are not treated as
            // order commands.
            if (KeyBoardControlPublicMethod.IsInputControl())
            {
               return; 
            }
            // Throttling uses the key event's timestamp with a limit of 100. A throttled key is
            // swallowed without acting.
            if (_keyBoardOrderExecute.LimitClick(e.Timestamp, 100))
            {
                e.Handled = true;
                return;
            }
            Code_F code;
            // The order code comes from the search box. When the helper returns false, nothing is
            // executed.
            if (!KeyBoardControlPublicMethod.IsTextBadCode(_searchBox, out code))
            {
                return;
            }
            // The type checks are independent ifs, so a config matching several of these types
            // runs each matching action.
            if (config is HandPlusOrReduce)
            {
                KeyBoardControlPublicMethod.ExecuteHandPlusOrReduce(tbHand,config as HandPlusOrReduce, _brokerAccount);
                e.Handled = true;
            }
            if (config is SpecifiedQuantity)
            {
                KeyBoardControlPublicMethod.ExecuteSpecifiedQuantity(tbHand,config as SpecifiedQuantity, _brokerAccount);
                e.Handled = true;
            }
            if (config is PlusOrReduceMultiple)
            {
                KeyBoardControlPublicMethod.ExecutePlusOrReduceMultiple(tbHand,config as PlusOrReduceMultiple, _brokerAccount);
                e.Handled = true;
            }

            if (config is Purchaselimit)
            {
                // The optional toast is shown before the limit buy is sent.
                if (KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetSuccees("限价买入 - 键盘下单",TradeAccountManager.GetBrokerAccountName(this._brokerAccount));
                }
                // The limit buy uses the volume box, the executor, the searched code and this
                // account.
                KeyBoardControlPublicMethod.ExecutePurchaselimit(tbHand,_keyBoardOrderExecute, config as Purchaselimit, code,_brokerAccount);
                e.Handled = true;
            }

            if (config is SellLimit)
            {
                if (KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetSuccees("限价卖出 - 键盘下单",TradeAccountManager.GetBrokerAccountName(this._brokerAccount));
                }
                // The limit sell uses the same inputs as the limit buy.
                KeyBoardControlPublicMethod.ExecuteSellLimit(tbHand,_keyBoardOrderExecute, config as SellLimit, code, _brokerAccount);
                e.Handled = true;
            }  

            if (config is OtherTradeBoardKey)
            {
                // Other trade-board actions do not read the volume box.
                KeyBoardControlPublicMethod.ExecuteOtherTradeBoardKey(_keyBoardOrderExecute, config as OtherTradeBoardKey, code, _brokerAccount);
                e.Handled = true;
            }
        }

        /// <summary>
        /// 新价格按钮的点击设置新价格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNewPrice_Click(object sender, RoutedEventArgs e)
        {
            // Recenters the ladder on the current last price. The rows are then refilled in place,
            // and the button hides because the last price is back in view.
            GetPriceList();
            this.Dispatcher.InvokeAsync(() =>
            {
                InitViewModel();
                ShowNewPriceButton();
            });
        }

        /// <summary>
        /// 失去焦点后恢复当前表格的焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbHand_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Returns focus to the grid so arrow keys move the ladder again.
            this.dataGrid.Focus();
        }
        /// <summary>
        /// 关闭窗口并切换为嵌入式键盘下单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iconEmed_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a positive parsed volume is carried over to the embedded order panel.
            if (int.TryParse(tbHand.Text, out int volumn))
            {
                if (volumn > 0)
                {
                    KeyBoradTradeManager.Volumn = volumn;
                }
            }
            // Closes this window, records the embedded layout setting, and sends
            // StartVerticalKeyBoardOrder through the API controller.
            this.Close();
            PersonConfigManage.Instance.SetValue("0","KeyBoardEmed", "False");
            ApiController.Instance.SendAsync(MsgType.StartVerticalKeyBoardOrder, true.ToString());
        }

        /// <summary>
        /// Called from the Closing handler, so the subscriptions are detached when the window
        /// closes.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            //告诉虚拟机垃圾回收可以不调用Finalize方法了，Finalize方法只会被执行一次
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes each external subscription made in the constructor, so the closed window no
        /// longer receives quote, order, position, asset or config events.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            NotifyCommands.Instance.MainCodeChanged -= MainCodeChangedUpdateUI;
            DataCenterManger.OrderCenter.OrderDataChanged -= OrderDataChanged;
            DataCenterManger.PositionCenter.PositionUpdatedNotify -= PositionUpdatedNotify;
            DataCenterManger.PositionCenter.PositionProfitUpdated -= PositionCenter_PositionProfitUpdated;
            QuoteManager.Instance.ReadyDataed -= Instance_ReadyDataed;
            DataCenterManger.AssestCenter.OnAssetInfoChanged -= AssestCenter_OnAssetInfoChanged;
            NotifyCommands.Instance.OnLockCodeEvent -= ChangeLockState;
            this.PreviewKeyDownAction -= HotKeyHandle;
            ChartConfigManager.StopSubscribeChartConfigEvent(RefreshRiseOrFall, ChartConfigEunm.FlatOrPreDaySettlement);
        }

        /// <summary>
        /// 记录委托表头控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderHeaderControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The view names this handler as FrameworkElement.Loaded: a plain Loaded builds unwired.
            _orderHeaderControl = sender as OrderHeaderControl;
        }

        /// <summary>
        /// 展示使用说明
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iconQuestion_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the help window: it opens one owned by this window when none is open, and
            // otherwise closes the open one.
            WebWindow webWindow = AppManager.GetInstance().GetOpenedWin<WebWindow>();
            if (webWindow == null)
            {
                webWindow = new WebWindow("键盘下单使用说明", UrlType.KeyBoardDetails, 596, 700);
                webWindow.Owner = this;
                webWindow.Show();
            }
            else
            {
                webWindow.Close();
            }
        }
    }
}
