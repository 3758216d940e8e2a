/*
 * Lets the user place futures orders by clicking price rows in mouseDataGrid and buttons in
 * mouseOrderButtonControl, with hand counts, position and profit shown beside them. There are two
 * modes. The parameterless constructor follows the application's main code and main account
 * through a search box, and saves its layout under personal-config scope "0". The constructor that
 * takes a MultiAccountsControl sets _isDiy, takes accounts from that selector, and exchanges its
 * layout as one string through GetDiyConfig and SetDiyConfig. Order, position, profit, quote and
 * asset events are hooked by StartSubscribeAssetInfo and unhooked by StopSubscribeAssetInfo, on
 * visibility, trade lock or Dispose. Their handlers filter by _code and the current accounts, then
 * post UI work to the dispatcher, while order clicks are checked and sent per account through
 * MouseOrderExecute.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.MultiTrade;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.CbasUsed;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.UI;
using Ths.Sdk;
using Privotec.CompositeControl;
using Privotec.Sdk;
using Privotec.Sdk.ModuleModel;
using Privotec.UI.Controls;
using Privotec.UI.CustomControl;
using Privotec.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Privotec.Interface;
using System.Windows.Input;
using Flight.API;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using Privotec.UI;

namespace Flight.FutureTrader
{
    /// <summary>
    /// MouseOrderControl.xaml 的交互逻辑
    /// </summary>
    public partial class MouseOrderControl : UserControl, IDisposable
    {
        /// <summary>
        /// Account selector used in diy mode; it is assigned only by the diy constructor, so
        /// members that touch it are reached only when _isDiy is true.
        /// </summary>
        protected MultiAccountsControl _accountControl;
        /// <summary>
        /// True only when built with an account selector, which switches account lookup, validation
        /// and config storage to the diy paths.
        /// </summary>
        bool _isDiy;
        /// <summary>
        /// Current contract. It stays null until SetCode receives a non-null code that is not
        /// IsBad, and most event handlers return early while it is null.
        /// </summary>
        Ths.Sdk.Code_F _code;
        /// <summary>
        /// Created only by the parameterless constructor; uses are guarded by !_isDiy or the
        /// null-conditional operator because it is null in diy mode.
        /// </summary>
        Controls.FlightSecuritySearch _searchBox;

        /// <summary>
        /// True means the left column is collapsed; saved with the layout and read back through
        /// SetControlStatus.
        /// </summary>
        bool _isHideLeft = false;//左侧是否收起
        /// <summary>
        /// True means the top row and plTop are collapsed.
        /// </summary>
        bool _isHideTop = false;//上侧是否收起
        /// <summary>
        /// Mirrors mouseDataGrid.IsSetNewPriceCenter; the two are assigned together in
        /// SetControlStatus and flipped together by iconCenter_MouseDown.
        /// </summary>
        bool _isCenter = true;
        FutureDashWidget _futureDashWidget;

        /// <summary>
        /// Sends every order, cancel and close; created in Init for the owner window.
        /// </summary>
        private MouseOrderExecute _mouseOrderExecute;

        /// <summary>
        /// Accounts orders go to. In main mode it is fixed to the main account in the constructor;
        /// in diy mode it is rebuilt on each read of BrokerAccounts, so direct reads of this field
        /// see the result of the last property read.
        /// </summary>
        private List<Flight.Base.BrokerAccount> _brokerAccounts;
        /// <summary>
        /// In diy mode each read recomputes the list from the selector. More than one selected
        /// account gives every account of the selected group; exactly one gives that account; none
        /// gives null. Outside diy mode it returns the stored list unchanged.
        /// </summary>
        public List<Flight.Base.BrokerAccount> BrokerAccounts
        {
            get
            {
                if (_isDiy)
                {
                    var accounts = _accountControl.GetSelectedAccounts();
                    if (accounts?.Count > 1)
                    {
                        // The group's accounts are used here, not the selected list, so the order
                        // goes to the whole SelectedGroup.
                        _brokerAccounts = Flight.TradeCenter.TradeAccountManager.GetAccounts(_accountControl.SelectedGroup, true, true).Select(o => o.BrokerAccount).ToList();
                    }
                    else
                    {
                        var accActount = _accountControl.GetSelectedAccounts();
                        if (accActount == null || accActount.Count == 0)
                        {
                            _brokerAccounts = null;
                        }
                        else
                        {
                            _brokerAccounts = new List<BrokerAccount> { _accountControl.GetSelectedAccounts().FirstOrDefault() };
                        }
                    }
                }
                return _brokerAccounts;
            }
        }

        /// <summary>
        /// Diy constructor. _isDiy is set before Init, then the selector is embedded in
        /// plMultiAccountsControl and the code box and single-account label are hidden.
        /// </summary>
        public MouseOrderControl(MultiAccountsControl accountControl)
        {
            InitializeComponent();
            _isDiy = true;
            _accountControl = accountControl;
            Init();
            spCode.Visibility = Visibility.Collapsed;
            _accountControl.IsShowTradeGroupStrategyText(false);
            _accountControl.Height = 20;
            plMultiAccountsControl.Children.Add(_accountControl);
            plMultiAccountsControl.Visibility = Visibility.Visible;
            tbAccount.Visibility = Visibility.Collapsed;
            _accountControl.SelectorChanged += _accountControl_SelectorChanged;
            // These handlers are on static events, so the control stays referenced until Dispose
            // removes them.
            TradeLockManager.LockTrade += TradeLockManager_LockTrade;
            TradeLockManager.UnlockTrade += TradeLockManager_UnlockTrade;

            // Subscriptions start here only if at least one trade caller exists and trading is not
            // locked; otherwise they start on the next UnlockTrade.
            if (TradeCallerManager.GetTradeCallersCount() > 0)
            {
                if (!TradeLockManager.IsLock)
                {
                    SetBrokerAccount(_brokerAccounts);
                    StartSubscribeAssetInfo();
                }
            }
            // Applies the group-dependent state of the direction control and the Reverse button
            // for the initial selection.
            SetTradeGroupShowControl();
        }

        /// <summary>
        /// Unlocking trading resumes all data subscriptions.
        /// </summary>
        private void TradeLockManager_UnlockTrade()
        {
            StartSubscribeAssetInfo();
        }

        /// <summary>
        /// Locking trading drops all data subscriptions, including the grid's data feed.
        /// </summary>
        private void TradeLockManager_LockTrade()
        {
            StopSubscribeAssetInfo();
        }

        /// <summary>
        /// When a trade group is selected, the auto option and the Reverse button are disabled, and
        /// a direction of None is forced to OpenOrClose. Otherwise both controls are re-enabled and
        /// the direction is left as it is.
        /// </summary>
        private void SetTradeGroupShowControl()
        {
            if (_accountControl.SelectedGroup != null)
            {
                tradingInstructionsControl.SetAutoIsEnable(false);
                if (tradingInstructionsControl.MouseOrderDirectionType == MouseOrderDirectionType.None)
                {
                    tradingInstructionsControl.MouseOrderDirectionType = MouseOrderDirectionType.OpenOrClose;
                }
                mouseOrderButtonControl.SetButtonIsEnable(false, MouseOrderType.Reverse);
            }
            else
            {
                tradingInstructionsControl.SetAutoIsEnable(true);
                mouseOrderButtonControl.SetButtonIsEnable(true, MouseOrderType.Reverse);
            }
        }

        /// <summary>
        /// Builds eight '|'-separated fields in the order SetDiyConfig reads them: left hidden, top
        /// hidden, grid type, centred, direction, instruction, hedge flag, then comma-joined column
        /// widths. An example is "False|True|DEF|True|OpenOrClose|None|Speculation|60,80,60".
        /// </summary>
        public string GetDiyConfig()
        {
            return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
                _isHideLeft.ToString(), _isHideTop.ToString(),
                mouseDataGrid.MouseOrderGridType.ToString(), _isCenter.ToString(),
                tradingInstructionsControl.MouseOrderDirectionType.ToString(),
                tradingInstructionsControl.MouseOrderInstruction.ToString(),
                tradingInstructionsControl.HedgeFlag.ToString(),
                string.Join(",", mouseDataGrid.ColumnWidths).Trim(',')
                );
        }

        /// <summary>
        /// Needs at least eight fields; a shorter string makes the array indexing throw. Only the
        /// exact text "True" sets a flag, and the remaining fields go to SetControlStatus, which
        /// keeps current values for empty or unparsable text.
        /// </summary>
        public void SetDiyConfig(string config)
        {
            var array = config.Split('|');
            _isHideLeft = array[0].Equals("True") ? true : false;
            _isHideTop = array[1].Equals("True") ? true : false;
            string mouseOrderGridType = array[2];
            string isCenter = array[3];
            string mouseOrderOpenClose = array[4];
            string mouseOrderTradingInstructions = array[5];
            string mouseOrderInsure = array[6];
            string columnsWidth = array[7];

            SetControlStatus(_isHideLeft, _isHideTop,
                mouseOrderGridType, isCenter, mouseOrderOpenClose, mouseOrderTradingInstructions, mouseOrderInsure, columnsWidth);
        }

        /// <summary>
        /// Maps a side and offset to a button type. Any offset other than Open gives Close,
        /// whatever the side; Open gives Buy or Sell from the side. For example, Sell with
        /// Offset.Half gives Close.
        /// </summary>
        private TradeButtonType GetTradeBtnType(Base.OrderSide orderSide, Base.Offset offset)
        {
            TradeButtonType tradeButtonType = TradeButtonType.Buy;
            if (offset != Offset.Open)
            {
                tradeButtonType = TradeButtonType.Close;
            }
            else
            {
                tradeButtonType = orderSide == OrderSide.Buy ? TradeButtonType.Buy : TradeButtonType.Sell;
            }
            return tradeButtonType;
        }
    }

    /// <summary>
    /// 鼠标下单主控件
    /// </summary>
    public partial class MouseOrderControl : UserControl
    {
        /// <summary>
        /// Main-mode constructor. Init must run first because SetCode writes to the dash widget
        /// Init creates. _brokerAccounts must be set before SetCode, because SetMaxHand and
        /// InitPosion read BrokerAccounts.
        /// </summary>
        public MouseOrderControl()
        {
            InitializeComponent();
            Init();
            _searchBox = new Controls.FlightSecuritySearch(true, ProductClass.Comm)
            {
                FontSize = 12,
                Width = 90d,
                Height = 20d,
                VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 20, 0)
            };
            _searchBox.SetBackgroundKey(BrushKeys.F2);
            _searchBox.CatchSpaceHotKey = false;
            borFlightSecuritySearch.Child = _searchBox;
            _searchBox.CodeChanged += SearchBox_CodeChanged;
            // In this mode subscriptions follow visibility, so showing the control starts data and
            // hiding it stops data and saves settings.
            this.IsVisibleChanged += MouseOrderControl_IsVisibleChanged;

            // Main mode always trades the single main account, so BrokerAccounts[0] is valid in
            // every later call.
            _brokerAccounts = new List<BrokerAccount>() { TradeCallerManager.Main.BrokerAccount };
            tbAccount.Text = TradeAccountManager.GetAccountName(_brokerAccounts[0]);
            SetBrokerAccount(_brokerAccounts);

            SetCode(UserManger.Current.MainCode);
            // Called without await; the hand box is filled when the default volume lookup
            // completes.
            SetDefaultVolumeBoxByPosition();
            _isDiy = false;
            plMultiAccountsControl.Visibility = Visibility.Collapsed;
            tbAccount.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shared by both constructors. It wires the grid and button order events and the
        /// quick-number tips, and creates the dash widget. UpdateAutoStopMark runs here before any
        /// code is set.
        /// </summary>
        private void Init()
        {
            _mouseOrderExecute = new MouseOrderExecute(this.GetOwnerWindow());
            numberSelectTip.IsShowPath = false;
            numberSelectTip.NumberSelectTipButtonWidth = 33;
            numberSelectTip.NumberSelectTipButtonHeight = 18;
            numberSelectTip.SetIndependentButtonType(new Thickness(right: 2, left: 0, bottom: 0, top: 3));
            numberSelectTip.NumberChanged += NumberSelectedChanged;
            mouseDataGrid.ExecuteMouseOrder += MouseDataGrid_ExecuteMouseOrder;
            mouseOrderButtonControl.ExecuteMouseOrder += MouseOrderButtonControl_ExecuteMouseOrder;
            this.Loaded += MouseOrderControl_Loaded;
            _futureDashWidget = new FutureDashWidget();
            borPositin.Child = _futureDashWidget;
            UpdateAutoStopMark();
        }

        /// <summary>
        /// A new account selection refreshes the grid's accounts, and reading BrokerAccounts here
        /// also rebuilds _brokerAccounts. The grid data, maximum hands, position display, group
        /// controls and stop mark are then recomputed.
        /// </summary>
        private void _accountControl_SelectorChanged(MultiAccountsControl obj)
        {
            mouseDataGrid.BrokerAccounts = BrokerAccounts;
            mouseDataGrid.InitData();
            SetMaxHand();
            InitPosion();
            SetTradeGroupShowControl();
            _accountControl.IsShowTradeGroupStrategyText(false);
            UpdateAutoStopMark();
        }

        /// <summary>
        /// For a code on Exchange_F.SZ the FOK option is disabled and a selected FOK falls back to
        /// None; any other exchange, or no code, re-enables it.
        /// </summary>
        private void SetInstruction()
        {
            if (_code != null && _code.Exchange == Flight.Base.Exchange_F.SZ)
            {
                tradingInstructionsControl.SetFokIsEnable(false);
                if (tradingInstructionsControl.MouseOrderInstruction == MouseOrderInstruction.FOK)
                {
                    tradingInstructionsControl.MouseOrderInstruction = MouseOrderInstruction.None;
                }
            }
            else
            {
                tradingInstructionsControl.SetFokIsEnable(true);
            }
        }

        /// <summary>
        /// Only trade-number config changes matter here; they refresh the quick-number buttons.
        /// </summary>
        private void MouseOrderTradeManager_MouseOrderConfigChange(MouseOrderConfigType mouseOrderConfigType, MouseOrderConfig mouseOrderConfig)
        {
            if (mouseOrderConfigType == MouseOrderConfigType.TradeNumber)//委托数量
            {
                numberSelectTip.RefreshControl();
            }
        }

        /// <summary>
        /// Unhooks everything StartSubscribeAssetInfo hooks and stops the grid feed.
        /// MainCodeChanged is touched only in main mode, the only mode that subscribes to it.
        /// </summary>
        public void StopSubscribeAssetInfo()
        {
            DataCenterManger.OrderCenter.OrderDataChanged -= OrderDataChanged;
            DataCenterManger.PositionCenter.PositionUpdatedNotify -= PositionUpdatedNotify;
            DataCenterManger.PositionCenter.PositionProfitUpdated -= PositionCenterPositionProfitUpdated;
            QuoteManager.Instance.ReadyDataed -= InstanceReadyDataed;
            MouseOrderTradeManager.MouseOrderConfigChange -= MouseOrderTradeManager_MouseOrderConfigChange;
            DataCenterManger.AssestCenter.OnAssetInfoChanged -= AssestCenterOnAssetInfoChanged;
            Ths.Sdk.NotifyCommands.Instance.TradeSettingsChanged -= OnTradeSettingChanged;
            mouseDataGrid.StopDataFeed();
            if (!_isDiy)
            {
                Ths.Sdk.NotifyCommands.Instance.MainCodeChanged -= MainCodeChangedUpdateUI;
            }
        }

        /// <summary>
        /// The six data-center, quote and config handlers are removed before being added, so a
        /// repeated start after an unlock or a visibility change leaves one subscription for each.
        /// </summary>
        public void StartSubscribeAssetInfo()
        {
            DataCenterManger.OrderCenter.OrderDataChanged -= OrderDataChanged;
            DataCenterManger.PositionCenter.PositionUpdatedNotify -= PositionUpdatedNotify;
            DataCenterManger.PositionCenter.PositionProfitUpdated -= PositionCenterPositionProfitUpdated;
            QuoteManager.Instance.ReadyDataed -= InstanceReadyDataed;
            MouseOrderTradeManager.MouseOrderConfigChange -= MouseOrderTradeManager_MouseOrderConfigChange;
            DataCenterManger.AssestCenter.OnAssetInfoChanged -= AssestCenterOnAssetInfoChanged;

            DataCenterManger.OrderCenter.OrderDataChanged += OrderDataChanged;
            DataCenterManger.PositionCenter.PositionUpdatedNotify += PositionUpdatedNotify;
            DataCenterManger.PositionCenter.PositionProfitUpdated += PositionCenterPositionProfitUpdated;
            QuoteManager.Instance.ReadyDataed += InstanceReadyDataed;
            MouseOrderTradeManager.MouseOrderConfigChange += MouseOrderTradeManager_MouseOrderConfigChange;
            DataCenterManger.AssestCenter.OnAssetInfoChanged += AssestCenterOnAssetInfoChanged;
            Ths.Sdk.NotifyCommands.Instance.TradeSettingsChanged += OnTradeSettingChanged;
            mouseDataGrid.StartDataFeed();
            if (!_isDiy)
            {
                Ths.Sdk.NotifyCommands.Instance.MainCodeChanged -= MainCodeChangedUpdateUI;
                Ths.Sdk.NotifyCommands.Instance.MainCodeChanged += MainCodeChangedUpdateUI;
            }
        }

        /// <summary>
        /// When hidden in main mode, the column widths, hedge flag, direction and instruction are
        /// saved under scope "0". SetControlStatus() reads them back on the next Loaded.
        /// </summary>
        private void MouseOrderControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                StartSubscribeAssetInfo();
            }
            else
            {
                StopSubscribeAssetInfo();
                if (!_isDiy)
                {
                    // Widths are saved only when the grid has some, so an empty list does not
                    // overwrite saved widths.
                    if (mouseDataGrid.ColumnWidths != null && mouseDataGrid.ColumnWidths.Count > 0)
                    {
                        PersonConfigManage.Instance.SetValue("0", "MouseWindowColumnWidth",
                            string.Join(",", mouseDataGrid.ColumnWidths).Trim(','));
                    }
                    PersonConfigManage.Instance.SetValue("0", "MouseOrderInsure",
                            tradingInstructionsControl.HedgeFlag.ToString());
                    PersonConfigManage.Instance.SetValue("0", "MouseOrderOpenClose",
                         tradingInstructionsControl.MouseOrderDirectionType.ToString());
                    PersonConfigManage.Instance.SetValue("0", "MouseOrderTradingInstructions",
                        tradingInstructionsControl.MouseOrderInstruction.ToString());
                }
            }
        }

        /// <summary>
        /// Runs after layout, so the grid's ActualHeight is available for SetMode before the saved
        /// settings are applied.
        /// </summary>
        private void MouseOrderControl_Loaded(object sender, RoutedEventArgs e)
        {
            mouseDataGrid.SetMode(mouseDataGrid.MouseOrderGridType, mouseDataGrid.ActualHeight);
            SetControlStatus();
            SetInstruction();
            SetMaxHand();
        }

        /// <summary>
        /// Only the "DefaultLots-TypeLots" setting changes the default volume, which reloads the
        /// hand box and the quick numbers.
        /// </summary>
        private void OnTradeSettingChanged(string obj)
        {
            if (obj == "DefaultLots-TypeLots")
            {
                SetDefaultVolumeBoxByPosition();
                numberSelectTip?.RefreshControl();
            }
        }

        /// <summary>
        /// Fills the position and profit displays from the positions of all current accounts for
        /// _code's instrument. Missing accounts or code clear both displays.
        /// </summary>
        private void InitPosion()
        {
            if (BrokerAccounts == null || _code == null)
            {
                SetPosionInfo(null);
                RefreshPositionProfit(null);
                return;
            }
            var positionInfos = Flight.TradeCenter.DataCenter.DataCenterManger.PositionCenter.Get(BrokerAccounts)?.FindAll(o => { return o.Symbol == _code.InstrumentId; });
            SetPosionInfo(positionInfos);
            RefreshPositionProfit(positionInfos);
        }

        /// <summary>
        /// Splits positions by side for the net text. When both sides exist the average price is
        /// blank. Otherwise it is a simple mean of each position's open average, rounded to three
        /// places and not weighted by volume. For example, 3500.1234 and 3510 give (3500.123 +
        /// 3510) / 2 = 3505.0615.
        /// </summary>
        private void SetPosionInfo(List<PositionInfo> positionInfos)
        {
            if (positionInfos != null && positionInfos.Count > 0)
            {
                var longPositionInfos = positionInfos.FindAll(o => { return o.PosSide == PosSide.Buy; });
                var shortPositionInfo = positionInfos.FindAll(o => { return o.PosSide == PosSide.Sell; });
                tbPosion.Text = GetShowText(longPositionInfos, shortPositionInfo);
                //avgPrice
                if (longPositionInfos != null && shortPositionInfo != null && longPositionInfos.Count > 0 && shortPositionInfo.Count > 0)
                {
                    tbAvgPrice.Text = string.Empty;
                }
                else
                {
                    if (longPositionInfos != null && longPositionInfos.Count > 0)
                    {
                        tbAvgPrice.Text = string.Format("{0}", longPositionInfos.Average(o => { return Math.Round(o.OpenAvgPrice, 3); }));
                    }
                    else if (shortPositionInfo != null && shortPositionInfo.Count > 0)
                    {
                        tbAvgPrice.Text = string.Format("{0}", shortPositionInfo.Average(o => { return Math.Round(o.OpenAvgPrice, 3); }));
                    }
                }
            }
            else
            {
                tbPosion.Text = GetShowText(null, null);
                tbAvgPrice.Text = string.Empty;
            }
        }

        /// <summary>
        /// Sums the lots per side and picks a label. For example, 5 long and 0 short gives the long
        /// label with 5; 3 long and 5 short gives the net short label with 2; 4 and 4 falls to the
        /// last branch, a zero net position.
        /// </summary>
        string GetShowText(List<PositionInfo> longPositionInfos, List<PositionInfo> shortPositionInfos)
        {
            int longVolume = 0;
            int shortVolume = 0;
            if (longPositionInfos != null)
            {
                longVolume = longPositionInfos.Sum(o => o.Position);
            }
            if (shortPositionInfos != null)
            {
                shortVolume = shortPositionInfos.Sum(o => o.Position);
            }
            if (longVolume > 0 && shortVolume == 0)
            {
                return string.Format("多仓: {0}", longVolume);
            }
            else if (longVolume == 0 && shortVolume > 0)
            {
                return string.Format("空仓: {0}", shortVolume);
            }
            else if (longVolume == 0 && shortVolume == 0)
            {
                return "持仓: 0";
            }
            else if (longVolume >= 0 && shortVolume > 0 && longVolume - shortVolume > 0)
            {
                return string.Format("净多仓: {0}", (longVolume - shortVolume));
            }
            else if (longVolume >= 0 && shortVolume > 0 && longVolume - shortVolume < 0)
            {
                return string.Format("净空仓: {0}", (shortVolume - longVolume));
            }
            else
            {
                return "净仓: 0";
            }
        }

        /// <summary>
        /// Colours the profit by the sign of the summed DropIncomeFloat and shows it rounded to
        /// three places. A null or empty list shows "0" in the unchanged colour.
        /// </summary>
        public void RefreshPositionProfit(List<PositionInfo> positionInfos)
        {
            if (positionInfos != null && positionInfos.Count > 0)
            {
                double profit = positionInfos.Sum(x => x.DropIncomeFloat);
                if (profit > 0)
                {
                    tbMoney.SetForegroundKey(BrushKeys.DataRise);
                }
                else if (profit < 0)
                {
                    tbMoney.SetForegroundKey(BrushKeys.DataFall);
                }
                else
                {
                    tbMoney.SetForegroundKey(BrushKeys.DataUnchanged);
                }
                tbMoney.Text = Math.Round(profit, 3).ToString();
            }
            else
            {
                tbMoney.SetForegroundKey(BrushKeys.DataUnchanged);
                tbMoney.Text = "0";
            }
        }

        /// <summary>
        /// The symbol check drops updates for other instruments. The passed list is then replaced
        /// by a fresh read across all current accounts, so the profit shown is the multi-account
        /// total.
        /// </summary>
        private void PositionCenterPositionProfitUpdated(string symbol, List<PositionInfo> positionInfos)
        {
            if (_code == null || symbol != _code.InstrumentId)
            {
                return;
            }
            if (BrokerAccounts == null)
            {
                return;
            }
            positionInfos = Flight.TradeCenter.DataCenter.DataCenterManger.PositionCenter.Get(BrokerAccounts)?.FindAll(o => { return o.Symbol == _code.InstrumentId; });
            // UI updates are posted to the control's dispatcher rather than made on the calling
            // thread.
            this.Dispatcher.InvokeAsync(new Action(delegate
            {
                RefreshPositionProfit(positionInfos);
                SetMaxHand();
            }));
        }

        /// <summary>
        /// Any account's asset change triggers a maximum-hands recalculation; no account filter is
        /// applied.
        /// </summary>
        private void AssestCenterOnAssetInfoChanged(BrokerAccount brokerAccount, AssetInfo assetInfo)
        {
            this.Dispatcher.InvokeAsync(new Action(delegate
            {
                SetMaxHand();
            }));
        }

        /// <summary>
        /// The grid takes every quote for the current instrument and reports through isSetMax
        /// whether the maximum hands must be recomputed.
        /// </summary>
        private void InstanceReadyDataed(string symbol, QuoteInfo quoteInfo)
        {
            if (_code == null || _code.InstrumentId != symbol)
            {
                return;
            }
            bool isSetMax;
            mouseDataGrid.InstanceReadyDataed(symbol, quoteInfo, out isSetMax);
            if (isSetMax)
            {
                this.Dispatcher.InvokeAsync(new Action(delegate
                {
                    SetMaxHand();
                }));
            }
        }

        /// <summary>
        /// Updates from accounts not in the current list are ignored. The position text uses a
        /// fresh read across all accounts, while the grid gets the event's own account and list.
        /// </summary>
        private void PositionUpdatedNotify(BrokerAccount brokerAccount, List<Flight.Base.PositionInfo> positionInfos)
        {
            if (_code == null)
            {
                return;
            }
            if (BrokerAccounts == null)
            {
                return;
            }
            if (BrokerAccounts.Find(o => o == brokerAccount) == null || BrokerAccounts.Count == 0)
            {
                return;
            }
            var positionInfo = Flight.TradeCenter.DataCenter.DataCenterManger.PositionCenter.Get(BrokerAccounts)?.FindAll(o => { return o.Symbol == _code.InstrumentId; });
            // Posted at Background priority, so queued input and rendering run before this
            // refresh.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                SetPosionInfo(positionInfo);
                mouseDataGrid.PositionUpdatedNotify(brokerAccount, positionInfos);
            }));
        }

        /// <summary>
        /// Order changes are forwarded unfiltered; the grid decides which apply to it.
        /// </summary>
        private void OrderDataChanged(BrokerAccount brokerAccount, OrderInfo orderInfo)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                mouseDataGrid.OrderDataChanged(brokerAccount, orderInfo);
            }));
        }

        #region 下单
        /// <summary>
        /// Handles clicks on grid rows. Diy mode needs accounts and a valid _code. Main mode needs
        /// IsTextBadCode to accept the search-box text. Orders are always sent for _code.
        /// </summary>
        private void MouseDataGrid_ExecuteMouseOrder(MouseOrderType mouseOrderType, decimal nowPrice, decimal prePrice)
        {
            if (_isDiy)
            {
                if (BrokerAccounts == null || _code == null || _code.IsBad)
                {
                    return;
                }
            }
            else
            {
                Ths.Sdk.Code_F code;
                if (!KeyBoardControlPublicMethod.IsTextBadCode(_searchBox, out code))
                {
                    return;
                }
            }
            ShowTradeAction(mouseOrderType);
            switch (mouseOrderType)
            {
                case MouseOrderType.Buy:
                case MouseOrderType.Sell:
                    {
                        // Buy and Sell need tbHand to parse to a positive integer and the variety
                        // to be in QuerySupport.VarietyInfos; otherwise nothing is sent, with a
                        // tip shown only for the variety case.
                        MouseOrderDirectionType mouseOrderOpenClose = tradingInstructionsControl.MouseOrderDirectionType;
                        int actualHand;
                        if (!Int32.TryParse(tbHand.Text, out actualHand))
                        {
                            return;
                        }
                        if (actualHand <= 0)
                        {
                            return;
                        }

                        Base.VarietyInfo varietyInfo;
                        if (!QuerySupport.VarietyInfos.TryGetValue(_code.GetVarietyCode(), out varietyInfo))
                        {
                            MessageShow.ShowTip("请输入支持的品种！");
                            return;
                        }
                        bool isGroupOrder = false;
                        if (_isDiy)
                        {
                            var accounts = _accountControl.GetSelectedAccounts();
                            // With more than one selected account the order goes to the group.
                            // OpenOrClose maps to Offset.Open and any other direction to
                            // Offset.Half, so a group Sell without OpenOrClose gets
                            // TradeButtonType.Close.
                            if (accounts?.Count > 1)
                            {
                                TradeButtonType tradeButtonType = GetTradeBtnType(
                                    mouseOrderType == MouseOrderType.Buy ? OrderSide.Buy : OrderSide.Sell,
                                    mouseOrderOpenClose == MouseOrderDirectionType.OpenOrClose ? Offset.Open : Offset.Half);

                                _mouseOrderExecute.TradeGroupSendOrder(_accountControl.SelectedGroup, _code, mouseOrderType == MouseOrderType.Buy ? OrderSide.Buy : OrderSide.Sell, Convert.ToDouble(nowPrice), actualHand,
                                    tradeButtonType, this);
                                isGroupOrder = true;
                            }
                        }
                        // The single-account path sends to the first account only, with the
                        // instruction and hedge flag mapped to the SDK enums.
                        if (!isGroupOrder)
                        {
                            _mouseOrderExecute.ExecuteBuyOrSell(
                                mouseOrderOpenClose,
                                mouseOrderType == MouseOrderType.Buy ? OrderSide.Buy : OrderSide.Sell,
                                actualHand,
                                _code,
                                _brokerAccounts[0],
                                Convert.ToDouble(nowPrice),
                                GetOrderCommandByMouseOrderInstruction(tradingInstructionsControl.MouseOrderInstruction),
                                GetHedgeFlagByInsure(tradingInstructionsControl.HedgeFlag));
                        }
                        #region Cbas
                        CbasCenter.SendCbas(565, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", mouseOrderType == MouseOrderType.Buy ? "买入" : "卖出");
                        #endregion
                        break;
                    }
                // The remaining grid actions run once per account in _brokerAccounts. Cancel uses
                // the clicked price. Alter passes prePrice then nowPrice, both converted from
                // decimal to double.
                case MouseOrderType.Cancle:
                    _brokerAccounts.ForEach(o =>
                    {
                        _mouseOrderExecute.ExecuteCancelOrders(_code, o, Convert.ToDouble(nowPrice));
                    });
                    CbasCenter.SendCbas(566, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "撤单");
                    break;
                case MouseOrderType.Alter:
                    _brokerAccounts.ForEach(o =>
                    {
                        _mouseOrderExecute.ExecuteOrderFollowHandle(_code, o, Convert.ToDouble(prePrice), Convert.ToDouble(nowPrice));
                    });
                    CbasCenter.SendCbas(567, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "改价");
                    break;
                case MouseOrderType.CloseLong:
                    _brokerAccounts.ForEach(o => { _mouseOrderExecute.ExecuteClosePosition(_code, o, false, PosSide.Buy); });
                    CbasCenter.SendCbas(568, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "平买仓");
                    break;
                case MouseOrderType.CloseShort:
                    _brokerAccounts.ForEach(o => { _mouseOrderExecute.ExecuteClosePosition(_code, o, false, PosSide.Sell); });
                    CbasCenter.SendCbas(569, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "平卖仓");
                    break;
                case MouseOrderType.CancelAll:
                    _brokerAccounts.ForEach(o =>
                    {
                        _mouseOrderExecute.ExecuteCancelAllOrders(_code, o);
                    });
                    CbasCenter.SendCbas(576, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "全撤");
                    break;

            }
        }

        /// <summary>
        /// Shows a success tip naming the action, unless tips are turned off in MouseOrderConfig.
        /// The tip names the group when more than one account is selected, otherwise the first
        /// account.
        /// </summary>
        private void ShowTradeAction(MouseOrderType mouseOrderType)
        {
            if (!MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowTips)
            {
                return;
            }
            if (_isDiy)
            {
                var accounts = _accountControl.GetSelectedAccounts();
                if (accounts?.Count > 1)
                {
                    MessageTip.SetSuccees(mouseOrderType.GetDescription() + " - 旋风下单", _accountControl.SelectedGroup.GroupName);
                    return;
                }
            }
            MessageTip.SetSuccees(mouseOrderType.GetDescription() + " - 旋风下单", TradeAccountManager.GetBrokerAccountName(_brokerAccounts[0]));
        }

        /// <summary>
        /// Handles the toolbar buttons with the same validation as the grid, then applies the
        /// chosen action to each account in _brokerAccounts.
        /// </summary>
        private void MouseOrderButtonControl_ExecuteMouseOrder(MouseOrderType mouseOrderType)
        {
            if (_isDiy)
            {
                if (BrokerAccounts == null || _code == null || _code.IsBad)
                {
                    return;
                }
            }
            else
            {
                Ths.Sdk.Code_F code;
                if (!KeyBoardControlPublicMethod.IsTextBadCode(_searchBox, out code))
                {
                    return;
                }
            }
            ShowTradeAction(mouseOrderType);
            switch (mouseOrderType)
            {
                case MouseOrderType.CancelAll:
                    _brokerAccounts.ForEach(o =>
                    {
                        _mouseOrderExecute.ExecuteCancelAllOrders(_code, o);
                    });
                    CbasCenter.SendCbas(561, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "全撤");
                    break;
                case MouseOrderType.CloseAll:
                    // CloseAll passes true with PosSide.Sell, while CloseLong and CloseShort in
                    // the grid handler pass false with a side each.
                    _brokerAccounts.ForEach(o => { _mouseOrderExecute.ExecuteClosePosition(_code, o, true, PosSide.Sell); });
                    CbasCenter.SendCbas(562, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "全平");
                    break;
                case MouseOrderType.ClosePosition:
                    // ClosePosition passes double.NaN as the price argument.
                    _brokerAccounts.ForEach(o => { _mouseOrderExecute.ExecuteFlatNetPosition(_code, o, double.NaN); });
                    CbasCenter.SendCbas(563, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "平净持仓");
                    break;
                case MouseOrderType.Reverse:
                    _brokerAccounts.ForEach(o => { _mouseOrderExecute.ExecuteBackhand(_code, o); });
                    CbasCenter.SendCbas(564, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "反手");
                    break;
                case MouseOrderType.LockPosition:
                    _brokerAccounts.ForEach(o => { _mouseOrderExecute.ExecuteOneKeyLock(_code, o); });
                    CbasCenter.SendCbas(565, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "锁仓");
                    break;
            }
        }

        /// <summary>
        /// Maps the UI instruction to the SDK command; values not listed give OrderCommand.None.
        /// </summary>
        private OrderCommand GetOrderCommandByMouseOrderInstruction(MouseOrderInstruction mouseOrderInstruction)
        {
            switch (mouseOrderInstruction)
            {
                case MouseOrderInstruction.None:
                    return OrderCommand.None;
                case MouseOrderInstruction.IOC:
                    return OrderCommand.IOC;
                case MouseOrderInstruction.FOK:
                    return OrderCommand.FOK;
            }
            return OrderCommand.None;
        }

        /// <summary>
        /// Values not listed give HedgeFlag.Speculation.
        /// </summary>
        private HedgeFlag GetHedgeFlagByInsure(MouseOrderHedgeFlag insure)
        {
            switch (insure)
            {
                case MouseOrderHedgeFlag.Speculation:
                    return HedgeFlag.Speculation;
                case MouseOrderHedgeFlag.Hedge:
                    return HedgeFlag.Hedge;
            }
            return HedgeFlag.Speculation;
        }
        #endregion

        /// <summary>
        /// The maximum is awaited first so MaxLots is current. A value ending in "%" takes that
        /// share of MaxLots, truncated; for example, "50%" of 37 gives 18. Otherwise the text is
        /// parsed as hands.
        /// </summary>
        private async void NumberSelectedChanged(string number)
        {
            await SetMaxHand();
            int hands = 0;
            if (number.EndsWith("%"))
            {
                number = number.Replace("%", "");
                double num;
                // A failed parse leaves num at 0, so the hand count becomes 0.
                double.TryParse(number, out num);
                //构造100份数
                hands = (int)(this.tbHand.MaxLots * num / 100);
            }
            else
            {
                int hand = this.tbHand.MinValue;
                // TryParse sets hand to 0 on failure, so MinValue survives only when parsing
                // succeeds with that value.
                int.TryParse(number, out hand);
                //构造手数
                hands = hand;
            }
            this.tbHand.Text = hands.ToString();
            Flight.Sdk.CbasCenter.SendCbas(577, Flight.Sdk.FKeyInput.Mouse, Flight.Sdk.FMouseInput.Left, "旋风下单", "调整手数");
        }

        /// <summary>
        /// Needs at least one account and uses the first one with the grid's last price. Up to four
        /// digits show at size 13, five at 10, and six or more at 9; for example, 12345 shows at
        /// 10. The result also becomes tbHand.MaxLots, which percentage picks use.
        /// </summary>
        private async Task SetMaxHand()
        {
            if (BrokerAccounts == null || BrokerAccounts.Count == 0)
            {
                return;
            }
            var hands = await KeyBoardControlPublicMethod.GetMaxHand(_code, mouseDataGrid.LastPrice, BrokerAccounts[0]);
            int length = hands.ToString().Length;
            if (length > 4 && length < 6)
            {
                tbMaxHand.FontSize = 10;
            }
            else if (length >= 6)
            {
                tbMaxHand.FontSize = 9;
            }
            else
            {
                tbMaxHand.FontSize = 13;
            }
            tbMaxHand.Text = string.Format("≤{0}", hands);
            tbHand.MaxLots = hands;
        }

        /// <summary>
        /// The search box does not set the code directly. It changes the application's main code,
        /// and MainCodeChangedUpdateUI applies it while subscribed.
        /// </summary>
        private void SearchBox_CodeChanged(Ths.Sdk.Code_F obj)
        {
            if (obj != UserManger.Current.MainCode)
            {
                MainCodeArgs codeArgs = new MainCodeArgs();
                codeArgs.newCode = obj;
                UserManger.Current.SetApplicationCode(codeArgs);
            }
        }

        /// <summary>
        /// Runs only when the new code differs. It sets the code, then fills the hand box from the
        /// position carried in the event.
        /// </summary>
        private void MainCodeChangedUpdateUI(MainCodeArgs mainCodeArgs)
        {
            if (_code != mainCodeArgs.newCode)
            {
                SetCode(mainCodeArgs.newCode);
                PositionInfo positionInfo = mainCodeArgs.newPositionInfo;
                SetVolumeBoxByPosition(positionInfo);
                SetInstruction();
                UpdateAutoStopMark();
            }
        }

        /// <summary>
        /// Needs BrokerAccounts to have at least one entry; main mode always has the main account.
        /// </summary>
        private async Task SetVolumeBoxByPosition(Base.PositionInfo positionInfo)
        {
            tbHand.Text = await KeyBoardControlPublicMethod.GetVolumeBoxByPosition(_code, BrokerAccounts[0], positionInfo);
        }

        /// <summary>
        /// Same precondition as SetVolumeBoxByPosition; it fills the hand box with the default
        /// volume for the code and first account.
        /// </summary>
        private async Task SetDefaultVolumeBoxByPosition()
        {
            var volume = await TradeHelper.GetDefaultVolume(_code, BrokerAccounts[0]);
            tbHand.Text = volume.ToString();
        }

        /// <summary>
        /// Null or IsBad codes are ignored and the previous code stays. Grid data is initialised
        /// here only on the grid's first load, and the search-box text is synced only in main mode.
        /// </summary>
        public void SetCode(Ths.Sdk.Code_F code)
        {
            if (code == null)
            {
                return;
            }
            if (code.IsBad)
            {
                return;
            }
            _futureDashWidget.security = QuerySupport.ConvertSymbolToSecurity(code.InstrumentId);

            _code = mouseDataGrid.Code = code;
            if (mouseDataGrid.IsFirstLoad)
            {
                mouseDataGrid.InitData();
            }
            if (!_isDiy)
            {
                _searchBox.Text = code.DisplayCode;
            }
            SetMaxHand();
            InitPosion();
            SetInstruction();
            UpdateAutoStopMark();
        }

        /// <summary>
        /// Only the grid gets the accounts here; _brokerAccounts is not changed.
        /// </summary>
        private void SetBrokerAccount(List<Base.BrokerAccount> brokerAccounts)
        {
            this.mouseDataGrid.BrokerAccounts = brokerAccounts;
        }

        /// <summary>
        /// 隐藏、打开左侧工具栏
        /// </summary>
        private void iconLeftOrRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The stored value is the hide flag, which SetControlStatus() reads back as
            // isHideLeft.
            _isHideLeft = !_isHideLeft;
            ShowOrHideLeftControl(_isHideLeft);
            PersonConfigManage.Instance.SetValue
                ("0", "MouseOrderLeftExpand", _isHideLeft.ToString());
        }

        /// <summary>
        /// 隐藏、打开上侧工具栏
        /// </summary>
        private void iconDownOrUp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isHideTop = !_isHideTop;
            ShowOrHideTopControl(_isHideTop);
            PersonConfigManage.Instance.SetValue
                ("0", "MouseOrderTopExpand", _isHideTop.ToString());
        }

        private void iconCenter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both flags are flipped rather than assigned from each other, so they stay equal only
            // because SetControlStatus sets them together.
            _isCenter = !_isCenter;
            this.mouseDataGrid.IsSetNewPriceCenter = !this.mouseDataGrid.IsSetNewPriceCenter;
            IsLastPriceCenter(_isCenter);

            PersonConfigManage.Instance.SetValue("0", "MouseOrderLastPriceIsCenter", _isCenter.ToString());
        }

        /// <summary>
        /// 设置控件的状态
        /// </summary>
        private void SetControlStatus(bool isHideLeft, bool isHideTop, string girdType,
            string isCenter, string mouseOrderOpenClose, string mouseOrderTradingInstructions, string mouseOrderInsure, string columnsWidth)
        {
            // Empty text falls back to a default: DEF grid, centred, direction None, instruction
            // None, Speculation. Text that fails to parse leaves the current value unchanged.
            ShowOrHideLeftControl(isHideLeft);
            ShowOrHideTopControl(isHideTop);
            MouseOrderGridType gridType;
            if (string.IsNullOrEmpty(girdType))
            {
                this.mouseDataGrid.MouseOrderGridType = MouseOrderGridType.DEF;
            }
            else if (Enum.TryParse<MouseOrderGridType>(girdType, out gridType))
            {
                this.mouseDataGrid.MouseOrderGridType = gridType;
                // SetMode runs only for a parsed type and uses the control's height; the empty
                // case sets DEF without calling SetMode.
                mouseDataGrid.SetMode(gridType, this.ActualHeight);
            }
            if (!string.IsNullOrEmpty(columnsWidth))
            {
                List<double> list = new List<double>();
                Array.ForEach<string>(columnsWidth.Split(','), item =>
                {
                    list.Add(item.ToDouble(0));
                });
                mouseDataGrid.ColumnWidths = list;
            }
            SetLimitmouseOrderGridTypeBackColor(mouseDataGrid.MouseOrderGridType);
            if (string.IsNullOrEmpty(isCenter))
            {
                _isCenter = true;
            }
            else
            {
                _isCenter = isCenter.Equals("True") ? true : false;
            }
            this.mouseDataGrid.IsSetNewPriceCenter = _isCenter;
            IsLastPriceCenter(_isCenter);
            MouseOrderDirectionType mouseOrderDirectionType;
            if (string.IsNullOrEmpty(mouseOrderOpenClose))
            {
                this.tradingInstructionsControl.MouseOrderDirectionType = MouseOrderDirectionType.None;
            }
            else if (Enum.TryParse<MouseOrderDirectionType>(mouseOrderOpenClose, out mouseOrderDirectionType))
            {
                this.tradingInstructionsControl.MouseOrderDirectionType = mouseOrderDirectionType;
            }
            MouseOrderInstruction mouseOrderInstruction;
            if (string.IsNullOrEmpty(mouseOrderTradingInstructions))
            {
                this.tradingInstructionsControl.MouseOrderInstruction = MouseOrderInstruction.None;
            }
            else if (Enum.TryParse<MouseOrderInstruction>(mouseOrderTradingInstructions, out mouseOrderInstruction))
            {
                this.tradingInstructionsControl.MouseOrderInstruction = mouseOrderInstruction;
            }
            if (string.IsNullOrEmpty(mouseOrderInsure))
            {
                this.tradingInstructionsControl.HedgeFlag = MouseOrderHedgeFlag.Speculation;
            }
            else
            {
                MouseOrderHedgeFlag insure;
                if (Enum.TryParse<MouseOrderHedgeFlag>(mouseOrderInsure, out insure))
                {
                    this.tradingInstructionsControl.HedgeFlag = insure;
                }
            }
        }

        private void SetControlStatus()
        {
            // Only main mode reads personal config; diy mode gets the same values through
            // SetDiyConfig.
            if (!_isDiy)
            {
                _isHideLeft = PersonConfigManage.Instance.GetValue("0", "MouseOrderLeftExpand").Equals("True") ? true : false;
                _isHideTop = PersonConfigManage.Instance.GetValue("0", "MouseOrderTopExpand").Equals("True") ? true : false;
                string MouseOrderGridType = PersonConfigManage.Instance.GetValue("0", "MouseOrderGridType");
                string isCenter = PersonConfigManage.Instance.GetValue("0", "MouseOrderLastPriceIsCenter");
                string mouseOrderOpenClose = PersonConfigManage.Instance.GetValue("0", "MouseOrderOpenClose");
                string mouseOrderTradingInstructions = PersonConfigManage.Instance.GetValue("0", "MouseOrderTradingInstructions");
                string mouseOrderInsure = PersonConfigManage.Instance.GetValue("0", "MouseOrderInsure");
                string columnsWidth = PersonConfigManage.Instance.GetValue("0", "MouseWindowColumnWidth");
                SetControlStatus(_isHideLeft, _isHideTop, MouseOrderGridType, isCenter, mouseOrderOpenClose, mouseOrderTradingInstructions, mouseOrderInsure, columnsWidth);
            }
        }

        /// <summary>
        /// 隐藏、打开左侧栏
        /// </summary>
        private void ShowOrHideLeftControl(bool isShow)
        {
            // A true value hides the column by giving column 0 zero width; false restores 150.
            if (isShow)
            {
                this.iconLeftOrRight.IconGeometry = (Geometry)Application.Current.Resources["DrawingGroup.RightPanel"];
                this.gridMain.ColumnDefinitions[0].Width = new GridLength(0);
                this.iconLeftOrRight.ToolTip = "展开左侧栏";
            }
            else
            {
                this.iconLeftOrRight.IconGeometry = (Geometry)Application.Current.Resources["DrawingGroup.LeftPanel"];
                this.gridMain.ColumnDefinitions[0].Width = new GridLength(150);
                this.iconLeftOrRight.ToolTip = "隐藏左侧栏";
            }
        }

        /// <summary>
        /// 隐藏、打开上侧栏
        /// </summary>
        private void ShowOrHideTopControl(bool isShow)
        {
            // A true value collapses row 1 and plTop; false restores a 60-unit row.
            if (isShow)
            {
                this.iconDownOrUp.IconGeometry = (Geometry)Application.Current.Resources["DrawingGroup.DownDoubleArrow"];
                gridRight.RowDefinitions[1].Height = new GridLength(0);
                plTop.Visibility = Visibility.Collapsed;
                this.iconDownOrUp.ToolTip = "展开上侧栏";
            }
            else
            {
                this.iconDownOrUp.IconGeometry = (Geometry)Application.Current.Resources["DrawingGroup.UpDoubleArrow"];
                gridRight.RowDefinitions[1].Height = new GridLength(60);
                plTop.Visibility = Visibility.Visible;
                this.iconDownOrUp.ToolTip = "关闭上侧栏";
            }
        }

        /// <summary>
        /// Changes only the icon and tooltip; the grid's centring flag is set by the callers.
        /// </summary>
        private void IsLastPriceCenter(bool isCenter)
        {
            if (isCenter)
            {
                this.iconCenter.IconGeometry = (Geometry)Application.Current.Resources["DrawingGroup.Center"];
                this.iconCenter.ToolTip = "最新价居中";
            }
            else
            {
                this.iconCenter.IconGeometry = (Geometry)Application.Current.Resources["DrawingGroup.NoCenter"];
                this.iconCenter.ToolTip = "最新不居中";
            }
        }

        /// <summary>
        /// 单行价格列表的展开、收起
        /// </summary>
        private void iconReduce_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // SetType steps the grid one size down and returns the new type, which sets the limit
            // icons. The type is saved in both modes.
            var tmpMouseOrderGridType = mouseDataGrid.SetType(MouseOrderGridPlusOrReduce.Reduce, mouseDataGrid.ActualHeight);
            SetLimitmouseOrderGridTypeBackColor(tmpMouseOrderGridType);
            PersonConfigManage.Instance.SetValue("0", "MouseOrderGridType", mouseDataGrid.MouseOrderGridType.ToString());
        }

        private void iconAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same as iconReduce_MouseDown but steps the grid one size up.
            var tmpMouseOrderGridType = mouseDataGrid.SetType(MouseOrderGridPlusOrReduce.Plus, mouseDataGrid.ActualHeight);
            SetLimitmouseOrderGridTypeBackColor(tmpMouseOrderGridType);
            PersonConfigManage.Instance.SetValue("0", "MouseOrderGridType", mouseDataGrid.MouseOrderGridType.ToString());
        }

        /// <summary>
        /// SingleRow is the lower limit and Max the upper limit. The icon that cannot step further
        /// is dimmed to 0.3 opacity.
        /// </summary>
        private void SetLimitmouseOrderGridTypeBackColor(MouseOrderGridType mouseOrderGridType)
        {
            if (mouseOrderGridType == MouseOrderGridType.SingleRow)
            {
                this.iconReduce.Opacity = 0.3d;
                this.iconAdd.Opacity = 1d;
            }
            else if (mouseOrderGridType == MouseOrderGridType.Max)
            {
                this.iconAdd.Opacity = 0.3d;
                this.iconReduce.Opacity = 1d;
            }
            else
            {
                this.iconAdd.Opacity = 1d;
                this.iconReduce.Opacity = 1d;
            }
        }

        private void UpdateAutoStopMark()
        {
            // The stop mark gets an account only when exactly one is in use. Reading
            // BrokerAccounts refreshes _brokerAccounts first, so index 0 matches that list.
            if (BrokerAccounts != null && BrokerAccounts.Count == 1)
            {
                _autoStopMarkControl.UpdateStatus(_brokerAccounts[0], _code);
            }
            else
            {
                _autoStopMarkControl.UpdateStatus(null, _code);
            }
        }
        #region Dispose

        /// <summary>
        /// Standard dispose pattern; once resources are released the finalizer is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Static lock events hold this control, so they are unhooked first. The finalizer also
            // runs this, but returns before touching any UI objects.
            if (!disposing)
            {
                return;
            }
            TradeLockManager.LockTrade -= TradeLockManager_LockTrade;
            TradeLockManager.UnlockTrade -= TradeLockManager_UnlockTrade;
            _futureDashWidget?.Dispose();
            _searchBox?.Dispose();
            // The grid is disposed before StopSubscribeAssetInfo, which still calls its
            // StopDataFeed.
            mouseDataGrid.Dispose();
            if (_isDiy)
            {
                // Only diy mode subscribed to SelectorChanged, so only it unhooks.
                _accountControl.SelectorChanged -= _accountControl_SelectorChanged;
            }
            StopSubscribeAssetInfo();
        }

        ~MouseOrderControl()
        {
            Dispose(false);
        }
        #endregion
    }
}
