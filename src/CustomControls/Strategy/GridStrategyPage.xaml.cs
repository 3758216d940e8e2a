/*
 * Runs a grid trading strategy panel for one futures contract, either live on a single account or
 * as a back-test over today's history. Setting Code moves the quote subscription to the new
 * contract and resets the price boxes and test time range. Both start buttons go through
 * CheckConfig, which turns the inputs into a GridStrategyConfig or returns null after flagging the
 * first bad box. A live run then builds a GridStrategy, and a back-test builds a GridStrategyTest;
 * their events come in off the UI thread and are sent through the Dispatcher. Clock ticks drive
 * the close-time countdown, and width changes switch between two layouts.
 */
using Flight.Base;
using Hevo.CompositeControl;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.Sdk.Business;
using Flight.Sdk.Forms;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCenter.Strategy;
using Flight.TradeCenter.Strategy.StrategyClass;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Flight.Quote;
using Flight.Sdk.Controls;
using Hevo.Sdk.ModuleModel;
using Hevo.UI.Common;

namespace Flight.FutureTrader.CustomControls.Strategy
{
    /// <summary>
    /// GridTradeStrategyPage.xaml 的交互逻辑
    /// </summary>
    public partial class GridStrategyPage : UserControl, IDisposable
    {
        /// <summary>
        /// Backing field for Code. It may hold null or a bad code, because the setter stores the
        /// value before it checks it.
        /// </summary>
        Ths.Sdk.Code_F _code;

        /// <summary>
        /// Changing the contract first releases the previous quote subscription, then stores the
        /// new value. A null or bad code is kept, but no new subscription is made and the controls
        /// are not updated.
        /// </summary>
        public Ths.Sdk.Code_F Code
        {
            set
            {
                UnSub(_code);
                _code = value;
                if (value == null || value.IsBad)
                    return;
                // This subscribes quotes for the new contract and refreshes the price boxes and
                // back-test time range.
                UpdateControlByCode(_code);
            }
            get { return _code; }
        }

        /// <summary>
        /// Id of the current quote subscription. Zero means nothing has been subscribed yet, and
        /// UnSub then does nothing.
        /// </summary>
        private int _quoteSubID = 0;

        /// <summary>
        /// Reports only the live strategy. Before any live start it returns the enum's default
        /// value, and after a stop it keeps reporting the finished strategy's state.
        /// </summary>
        public Flight.TradeCenter.Strategy.StrategyState StrategyState
        {
            get
            {
                if (_strategy != null)
                    return _strategy.State;
                return default(Flight.TradeCenter.Strategy.StrategyState);
            }
        }

        /// <summary>
        /// Raised by RefreshUI each time the page switches between its running and idle
        /// arrangements. A finished back-test also raises it with Stop.
        /// </summary>
        public event Action<Flight.TradeCenter.Strategy.StrategyState> StrategyStateChanged;

        /// <summary>
        /// Maps the combo-box keys 1 to 3 to stop-type descriptions. The selection handlers parse
        /// these keys back from cmbStopType.SelectedValue.
        /// </summary>
        Dictionary<int, string> StopTypes = new Dictionary<int, string>();        
        /// <summary>
        /// The live strategy. It stays assigned after it stops, so the stop and close handlers can
        /// still read its Symbol, RunningInfo and positions.
        /// </summary>
        GridStrategy _strategy;
        GridStrategyTest _test;
        /// <summary>
        /// Close time of the current session for the live run. While it is MaxValue, the countdown
        /// logic does nothing.
        /// </summary>
        DateTime _closeTime = DateTime.MaxValue;
        /// <summary>
        /// Base caption of the stop button. The countdown appends a timer to it, and
        /// RefreshUI(Stop) puts the plain text back.
        /// </summary>
        string _stopBtnContent = "结束并保留持仓";
        string _closeBtnContent = "结束并平仓";
        /// <summary>
        /// The last live and back-test profit snapshots. Switching between the two views shows the
        /// matching one again.
        /// </summary>
        StrategyProfitInfo _lastRunProfit = new StrategyProfitInfo();
        StrategyProfitInfo _lastTestProfit = new StrategyProfitInfo();
        /// <summary>
        /// When the "set test time" hint was last shown. MinValue means it has not been shown yet.
        /// InitTimeSpanControl compares its month and day with today.
        /// </summary>
        DateTime _lastTestTime = DateTime.MinValue;
        /// <summary>
        /// Set on each clock tick while a live strategy is open. The stop buttons read it through
        /// WhenIsNoTrading.
        /// </summary>
        bool _isNoTrading = false;
        /// <summary>
        /// The close-countdown confirm dialog. Its presence also arms the forced stop in the last
        /// minute before the close.
        /// </summary>
        private StrategyStopConfirmWindow _countDownWindow;
        /// <summary>
        /// Controls are set up before the account selector is hosted. SizeChanged is hooked last so
        /// the layout can switch on width changes.
        /// </summary>
        public GridStrategyPage(MultiAccountsControl accountControl)
        {
            InitializeComponent();
            InitControl();
            _accountControl = accountControl;
            borderMultiAccountsControl.Child = accountControl;
            SizeChanged += GridStrategyPage_SizeChanged;
        }

        /// <summary>
        /// Source of the selected accounts and trader. In back-test view it is hidden, and its
        /// first selected account, if any, is still handed to the test.
        /// </summary>
        protected MultiAccountsControl _accountControl = null;

        #region init
        /// <summary>
        /// Fills the stop-type list, attaches validators, sets up the open-price order types and
        /// icons, and wires the edit and up/down events of the stop boxes.
        /// </summary>
        private void InitControl()
        {
            StopTypes.Add(1, StrategyStopType.StopUnit.GetDescription());
            StopTypes.Add(2, StrategyStopType.StopAmount.GetDescription());
            StopTypes.Add(3, StrategyStopType.StopPrice.GetDescription());
            // ItemsSource is set before SelectedIndex, so index 0 refers to the first stop type.
            cmbStopType.ItemsSource = StopTypes;
            cmbStopType.SelectedIndex = 0;

            // The up/down step is 10 for the amount boxes, which matches the 10 that
            // TxtStopLossAmount_UpDownClick puts into an empty box.
            txtStopLossAmount.PriceStep = 10;
            txtStopProfitAmount.PriceStep = 10;
            // Point and run-count boxes must hold a non-empty integer. The stop-point boxes accept
            // an empty value, which leaves that side without a value in GetStopOrderConfig.
            txtLongPoint.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableIntValidateRule("点数"));
            txtShortPoint.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableIntValidateRule("点数"));
            txtRunTimes.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableIntValidateRule("次数"));
            txtStopLossUnit.SetValidateRule(TextBoxContentValidateHelper.OnNullablePointValidateRule);
            txtStopProfitUnit.SetValidateRule(TextBoxContentValidateHelper.OnNullablePointValidateRule);
            txtStopLossAmount.SetValidateRule(StopAmountRule);
            txtStopProfitAmount.SetValidateRule(StopAmountRule);
            // The two price rules check each other's box, so the stop-loss price must stay below
            // the stop-profit price, and both must stay within the day's price limits.
            txtStopLossPrice.SetValidateRule(StopLossPriceRule);//最低价
            txtStopProfitPrice.SetValidateRule(StopProfitPriceRule);//最高价

            // The open-price box offers a typed limit price, the last price or the queue price,
            // and it starts on limit price.
            txtOpenPrice.SetOrderTypes(new List<OrderType> { OrderType.LimitPrice, OrderType.Last, OrderType.Queue });
            txtOpenPrice.SetOrderTypePrice(OrderType.LimitPrice);
            // The lambda reads Code when validation runs, so the rule always checks against the
            // contract that is currently set.
            txtOpenPrice.SetValidateRule(TextBoxContentValidateHelper.GetPriceValidateRule(() => { return Code; }));

            HevoIconConst clockIcon = new HevoIconConst("DrawingGroup.Clock") { Width = 14, VerticalAlignment = VerticalAlignment.Center };
            borderClock.Child = clockIcon;

            HevoIcon openIcon = new HevoIcon("DrawingGroup.BlueAsk") { Width = 12, VerticalAlignment = VerticalAlignment.Center, ToolTip = "一开一平记为一次循环" };
            gridRunTimesAsk.Children.Add(openIcon);
            HevoIcon stopIcon = new HevoIcon("DrawingGroup.BlueAsk") { Width = 12, VerticalAlignment = VerticalAlignment.Center, ToolTip = "共三种止损止盈方式\n累计盈亏点数：按照策略运行过程中的累计盈亏点数止损止盈。\n累计盈亏金额：按照策略运行过程中的累计盈亏金额止损止盈。\n固定损盈价格：行情到达固定价格即止损或止盈" };
            gridStopOrderAsk.Children.Add(stopIcon);

            // Unit, amount and price boxes feed the same two handlers, because StopConfig holds
            // one loss value and one profit value whatever the stop type is.
            txtStopLossUnit.TextChangeConfirmed += UpdateStopLossValue;
            txtStopProfitUnit.TextChangeConfirmed += UpdateStopProfitValue;
            txtStopLossAmount.TextChangeConfirmed += UpdateStopLossValue;
            txtStopProfitAmount.TextChangeConfirmed += UpdateStopProfitValue;
            txtStopLossPrice.TextChangeConfirmed += UpdateStopLossValue;
            txtStopProfitPrice.TextChangeConfirmed += UpdateStopProfitValue;

            // Both amount boxes share one up/down handler, which seeds an empty box with 10.
            txtStopLossAmount.UpDownClick += TxtStopLossAmount_UpDownClick;
            txtStopProfitAmount.UpDownClick += TxtStopLossAmount_UpDownClick;

            // Both price boxes share one up/down handler, which seeds an empty box with the last
            // traded price.
            txtStopProfitPrice.UpDownClick += TxtStopLossPrice_UpDownClick;
            txtStopLossPrice.UpDownClick += TxtStopLossPrice_UpDownClick;

            // Warnings start off so a new page shows no red boxes until CheckConfig flags one.
            txtLongPoint.IsWarning = false;
            txtShortPoint.IsWarning = false;
            txtMaxPosition.IsWarning = false;
            txtVolume.IsWarning = false;
        }

        /// <summary>
        /// If the box already holds a number, this returns and leaves the stepping to the box.
        /// Otherwise it fills in the last price when a quote exists and is not NaN. The direction
        /// flag is not used here.
        /// </summary>
        private void TxtStopLossPrice_UpDownClick(TextBox obj, bool arg)
        {
            double temVal;
            if (double.TryParse(obj.Text, out temVal))
            {
                return;
            }

            QuoteInfo quoteInfo;
            if (QuoteManager.Instance.GetQuoteInfo(Code.InstrumentId, out quoteInfo))
            {
                if (!double.IsNaN(quoteInfo.LastPrice))
                    obj.Text = quoteInfo.LastPrice.ToString();
            }

        }

        /// <summary>
        /// Seeds a non-numeric or empty amount box with 10. A box that already holds a number is
        /// left to step on its own.
        /// </summary>
        private void TxtStopLossAmount_UpDownClick(TextBox obj, bool arg)
        {
            double temVal;
            if (double.TryParse(obj.Text, out temVal))
            {
                return;
            }
            obj.Text = "10";
        }
        /// <summary>
        /// Pushes an edited stop-loss value into the running strategy's StopConfig. It does nothing
        /// before the first live start, and text that does not parse leaves the previous value in
        /// place.
        /// </summary>
        private void UpdateStopLossValue(string text)
        {
            if (_strategy == null)
                return;
            double value;
            if (double.TryParse(text, out value))
            {
                _strategy.StopConfig.StopLossValue = value;
            }
        }
        /// <summary>
        /// Works like UpdateStopLossValue for the profit side, writing StopProfitValue.
        /// </summary>
        private void UpdateStopProfitValue(string text)
        {
            if (_strategy == null)
                return;
            double value;
            if (double.TryParse(text, out value))
            {
                _strategy.StopConfig.StopProfitValue = value;
            }
        }
        #endregion

        #region Method


        /// <summary>
        /// Clears both stop prices, because prices for the old contract don't apply to the new one.
        /// It passes the variety code to the price boxes and points the open-price box at the new
        /// contract.
        /// </summary>
        private void UpdateControlByCode(Ths.Sdk.Code_F code)
        {
            txtStopLossPrice.Text = "";
            txtStopProfitPrice.Text = "";
            txtStopLossPrice.VarietyCode = code.GetVarietyCode();
            txtStopProfitPrice.VarietyCode = code.GetVarietyCode();
            txtOpenPrice.CurrentCode = code;

            // A typed numeric open price is replaced with the limit-price label. For example,
            // "3520" entered for the old contract becomes the label instead of being carried over.
            double p;
            if (double.TryParse(txtOpenPrice.Text, out p))
            {
                txtOpenPrice.Text = OrderType.LimitPrice.GetDescription();
            }

            // The id is stored first, so a later UnSub can release exactly this subscription.
            _quoteSubID = QuoteManager.Instance.InstanceID;
            QuoteManager.Instance.QuoteRequestSub(_quoteSubID, new List<Ths.Sdk.Code_F> { code });
            // Starts reloading the back-test start and end times for the new contract.
            RefreshTestTime();
        }

        private void UnSub(Ths.Sdk.Code_F code)
        {
            // Skips the unsubscribe when no subscription was ever made or when the current code is
            // bad.
            if (_quoteSubID == 0 || _code.IsBad) return;
            QuoteManager.Instance.QuoteRequestUnSub(_quoteSubID);
        }


        //修改止损止盈方式
        private void cmbStopType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A failed parse leaves selectstopType at 0. No case then matches, and the visible
            // panel does not change.
            int selectstopType;
            int.TryParse(cmbStopType.SelectedValue.ToString(), out selectstopType);

            switch (selectstopType)
            {
                // Each case shows exactly one of the three stop-input panels and collapses the
                // other two.
                case (int)StrategyStopType.StopUnit:
                    {
                        gridStopByUnit.Visibility = Visibility.Visible;
                        gridStopByAmount.Visibility = Visibility.Collapsed;
                        gridStopByPrice.Visibility = Visibility.Collapsed;
                        break;
                    }
                case (int)StrategyStopType.StopAmount:
                    {
                        gridStopByUnit.Visibility = Visibility.Collapsed;
                        gridStopByAmount.Visibility = Visibility.Visible;
                        gridStopByPrice.Visibility = Visibility.Collapsed;
                        break;
                    }
                case (int)StrategyStopType.StopPrice:
                    {
                        gridStopByUnit.Visibility = Visibility.Collapsed;
                        gridStopByAmount.Visibility = Visibility.Collapsed;
                        gridStopByPrice.Visibility = Visibility.Visible;
                        break;
                    }
            }
        }

        #region start
        /// <summary>
        /// Starts a live run. The checks run in a fixed order, and the first failure shows a tip
        /// and returns. After the checks it creates and starts the strategy, switches the UI,
        /// resets the profit display, hooks the clock, loads the close time and sends the records.
        /// </summary>
        private async void btnStart_Click(object sender, RoutedEventArgs e)//实盘
        {

            // Exactly one account must be selected: zero and more than one are rejected with
            // different tips.
            if (_accountControl.GetSelectedAccounts().Count == 0)
            {
                MessageShow.ShowTip("请选择指定交易账户");
                return;
            }
            if (_accountControl.GetSelectedAccounts().Count > 1)
            {
                MessageShow.ShowTip("网格策略仅支持单账户运行，请指定交易账户");
                return;
            }
            var account = _accountControl.GetSelectedAccounts().First();
            var trader = _accountControl.GetSelectedTrader();
            // The trader comes from the account control. Null means the selected account is not
            // logged in.
            if (trader == null)
            {
                MessageShow.ShowTip(account.AccountID + "账户未登录，请先登录");
                return;
            }

            #region 配置检查
            // The default isTrade=true includes the margin check on the maximum position.
            GridStrategyConfig config = await CheckConfig();
            if (config == null)
                return;

            //检查是否有正在运行的策略
            if (StrategyManager.Strategies.Values.ToList().Exists(x => x.StrategyType == StrategyType.GridStrategy && x.State == StrategyState.Open))
            {
                MessageShow.ShowTip("网格策略正在运行，不可同时运行多个策略");
                return;
            }
            //检查是否有持仓
            if (DataCenterManger.PositionCenter.Get(account).Exists(x => x.Symbol == Code.InstrumentId))
            {
                MessageShow.ShowTip("合约" + Code.InstrumentId + "有持仓，请平仓后再执行策略交易");
                return;
            }
            //检查是否有挂单
            if (DataCenterManger.OrderCenter.Get(account).Exists(x => x.Symbol == Code.InstrumentId && x.IsOpen()))
            {
                MessageShow.ShowTip("合约" + Code.InstrumentId + "有挂单，请撤单后再执行策略交易");
                return;
            }
            #endregion

            _strategy = new GridStrategy(trader, config);
            //监听
            _strategy.OnProfitChanged += Strategy_OnProfitChanged;
            _strategy.OnStrategyStoped += Strategy_OnStrategyStoped;
            _strategy.OnStrategyClosed += Strategy_OnStrategyClosed;
            _strategy.Start();
            // Switches to the running layout. This locks the parameter inputs and leaves the stop
            // boxes editable, feeding UpdateStopLossValue and UpdateStopProfitValue.
            RefreshUI(StrategyState.Open);
            UpdateProfitInfo(new StrategyProfitInfo());
            // From here, each clock tick updates the no-trading flag and may drive the close
            // countdown.
            Hevo.Util.DateTimeService.DataTimeChange += DateTimeService_DataTimeChange;
            // The close time is loaded after the strategy is already running. Until it arrives,
            // the tick handler works with whatever _closeTime held before.
            _closeTime = await Ths.Sdk.TradeTimeServer.GetCloseTime(Code);
            SendCbas(config);
        }

        /// <summary>
        /// Builds a GridStrategyConfig from the inputs. The first invalid field gets a warning and
        /// focus, and the method returns null; a missing quote or an exception also returns null.
        /// With isTrade false, as in back-tests, it returns before the margin check.
        /// </summary>
        private async Task<GridStrategyConfig> CheckConfig(bool isTrade = true)
        {
            // A bad code is rejected before any field is read.
            if (Code.IsBad)
            {
                MessageShow.ShowTip("不支持的期货品种", this.GetOwnerWindow());
                return null;
            }

            int longPoint;
            if (!int.TryParse(txtLongPoint.Text, out longPoint))
            {
                txtLongPoint.IsWarning = true;
                txtLongPoint.Focus();
                return null;
            }

            int shortPoint;
            if (!int.TryParse(txtShortPoint.Text, out shortPoint))
            {
                txtShortPoint.IsWarning = true;
                txtShortPoint.Focus();
                return null;
            }

            int volume;
            if (!int.TryParse(txtVolume.Text, out volume))
            {
                txtVolume.IsWarning = true;
                txtVolume.Focus();
                return null;
            }

            int maxPosition;
            if (!int.TryParse(txtMaxPosition.Text, out maxPosition))
            {
                txtMaxPosition.IsWarning = true;
                txtMaxPosition.Focus();
                return null;
            }

            //最大持仓须为每笔手数的整数倍且至少两倍
            if (volume <= 0 || maxPosition < 2 * volume || maxPosition % volume != 0)
            {
                txtMaxPosition.IsWarning = true;
                txtMaxPosition.WarningText = "最大持仓手数=N*每笔交易手数，N≥2";
                txtMaxPosition.Focus();
                return null;
            }

            // A run count of 0 in the config means continuous cycling. A typed 0 is rejected, so 0
            // only comes from the keep-run checkbox.
            int runTimes = 0;
            if (ckbKeepRun.IsChecked == true)
            {
                runTimes = 0;
            }
            else if (!int.TryParse(txtRunTimes.Text, out runTimes) || runTimes == 0)
            {
                txtRunTimes.Focus();
                return null;
            }

            // The side is Sell only when the sell radio is checked, otherwise Buy.
            OrderSide side = rdoSell.IsChecked == true ? OrderSide.Sell : OrderSide.Buy;
            // orderType stays at its default when a positive number is typed. It is set only when
            // the text is an order-type label, and that label is then turned into a price from the
            // current quote for the chosen side.
            OrderType orderType = default(OrderType);
            double openPrice;
            if (!double.TryParse(txtOpenPrice.Text, out openPrice) || openPrice <= 0)
            {
                orderType = TradeHelper.GetOrderType(txtOpenPrice.Text);
                // Fails when the text is neither a positive number nor a known label, or when no
                // quote price is available for that label.
                if (orderType == default(OrderType) || !QuoteManager.Instance.GetOrderQuote(Code.InstrumentId, orderType, side, out openPrice))
                {
                    txtOpenPrice.WarningText = "请输入价格";
                    txtOpenPrice.IsWarning = true;
                    txtOpenPrice.Focus();
                    return null;
                }
            }

            QuoteInfo quoteInfo;
            // Returns null with no message when there is no quote for the instrument.
            if (!QuoteManager.Instance.GetQuoteInfo(Code.InstrumentId, out quoteInfo))
                return null;

            // Since && binds tighter than ||, this reads as below the lower limit, or (upper limit
            // > 0 and above it). An upper limit of 0 or less therefore skips the upper check.
            if (openPrice < quoteInfo.LowerLimitPx || quoteInfo.UpperLimitPx > 0 && openPrice > quoteInfo.UpperLimitPx)
            {
                txtOpenPrice.WarningText = "价格超过当日涨跌限制";
                txtOpenPrice.IsWarning = true;
                txtOpenPrice.Focus();
                return null;
            }

            StrategyStopConfig stopConfig;
            // The stop config is built by GetStopOrderConfig, which flags its own invalid boxes.
            if (!GetStopOrderConfig(out stopConfig))
                return null;

            GridStrategyConfig config = new GridStrategyConfig
            {
                Symbol = Code.InstrumentId,
                Exchange = Code.Exchange,
                OpenOrderSide = side,
                LongPoint = longPoint,
                ShortPoint = shortPoint,
                Volume = volume,
                MaxPosition = maxPosition,
                OrderType = orderType,
                OpenPrice = openPrice,
                RunTimes = runTimes,
                StopConfig = stopConfig
            };
            // Only the exact stored string "true" enables AutoClose. The default, used when
            // nothing is stored, is "true".
            config.AutoClose = SettingManager.Instance.GetValue("Strategy-Grid-AutoClosePosition", "true", true) == "true";

            // The awaited fee and margin queries are wrapped so that any exception is logged and
            // ends the check with null.
            try
            {
                var trader = _accountControl.GetSelectedTrader();
                // Both grid point values must reach the minimum profitable point. Example: with a
                // minimum of 3.4, a value of 3 fails and the message shows 3 after the int cast,
                // while 4 passes.
                double minProfitPoint = await StrategyHelper.GetMinProfitPoint(trader, Code, openPrice);
                if (longPoint < minProfitPoint)
                {
                    txtLongPoint.IsWarning = true;
                    txtLongPoint.WarningText = string.Format("点数的盈利需大于手续费，至少大于{0}", (int)minProfitPoint);
                    txtLongPoint.Focus();
                    return null;
                }
                if (shortPoint < minProfitPoint)
                {
                    txtShortPoint.IsWarning = true;
                    txtShortPoint.WarningText = string.Format("点数的盈利需大于手续费，至少大于{0}", (int)minProfitPoint);
                    txtShortPoint.Focus();
                    return null;
                }

                if (!isTrade)
                    return config;

                // For live runs the margin must cover the maximum position. Example: maxVolume 8
                // rejects maxPosition 10 and accepts 8.
                int maxVolume = await StrategyHelper.GetMaxVolume(trader, Code, openPrice);
                if (maxVolume < maxPosition)
                {
                    txtMaxPosition.IsWarning = true;
                    txtMaxPosition.WarningText = string.Format("保证金仅可支持{0}手持仓", maxVolume);
                    txtMaxPosition.Focus();
                    return null;
                }
                // The max-position warning is cleared only after the margin check passes.
                txtMaxPosition.IsWarning = false;
            }
            catch (Exception ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "GridStrategyPage.CheckConfig", ex.ToString());
                return null;
            }
            return config;
        }

        /// <summary>
        /// Clock handler for a live run. It returns unless the strategy is open, refreshes the
        /// no-trading flag, and acts only in the last five minutes before a known, future close
        /// time. Under one minute, with the dialog open, it stops the strategy. Otherwise it opens
        /// the countdown dialog or updates its text.
        /// </summary>
        private void DateTimeService_DataTimeChange(DateTime time)//实盘
        {
            if (_strategy == null || _strategy.State != StrategyState.Open)
                return;

            _isNoTrading = Ths.Sdk.TradeTimeServer.IsNoTrading(_strategy.Config.Exchange, time);
            // During a trading break nothing further is done, and the stop buttons are blocked
            // through WhenIsNoTrading.
            if (_isNoTrading)
                return;

            if (_closeTime == DateTime.MaxValue || time >= _closeTime)
                return;

            TimeSpan closeSpan = _closeTime - time;
            if (closeSpan < new TimeSpan(0, 5, 0))
            {
                // The forced stop needs both less than one minute left and the dialog still
                // referenced. It stops with CloseMarket and closes positions according to
                // AutoClose.
                if (closeSpan < new TimeSpan(0, 1, 0) && _countDownWindow != null)
                {
                    _strategy.Stop(StopStrategyMode.CloseMarket, _strategy.Config.AutoClose);
                    // The dialog was created on the UI thread, so it is closed through the
                    // Dispatcher.
                    Dispatcher.InvokeAsync(new Action(() =>
                    {
                        _countDownWindow?.Close();
                    }));
                    return;
                }

                Dispatcher.InvokeAsync(new Action(() =>
                {
                    // Seconds are padded to two digits, so 7 becomes "07". Example: with 3:07
                    // left, the text says trading ends in 3:07 and the strategy ends in 2:07,
                    // since it uses Minutes − 1.
                    string second = closeSpan.Seconds.ToString().PadLeft(2, '0');
                    var content = string.Format("{0}交易时间将在{1}:{2}后结束，请及时结束网格策略，否则策略将在{3}:{4}后结束运行，是否要结束并平仓？", _strategy.Symbol, closeSpan.Minutes
                        , second, closeSpan.Minutes - 1, second);
                    // The first tick in the window creates the dialog once. ShowDialog runs a
                    // nested message loop, so callbacks from later ticks still run and go to the
                    // else branch to update it.
                    if (_countDownWindow == null && _strategy.State == StrategyState.Open)
                    {
                        _countDownWindow = new StrategyStopConfirmWindow(StrategyType.GridStrategy);
                        _countDownWindow.Closed += CountDownWindow_Closed;
                        _countDownWindow.ShowDialog();
                    }
                    else
                    {
                        // The countdown goes on the close button when AutoClose is on, otherwise
                        // on the stop button. The dialog's confirm text mirrors that caption.
                        if (_strategy.Config.AutoClose)
                        {
                            btnClose.Content = $@"{_closeBtnContent}({closeSpan.Minutes - 1}:{second})";
                            _countDownWindow.SetContent(content, btnClose.Content.ToString());
                        }
                        else
                        {
                            // The stop button's font shrinks to 12 while the timer is appended,
                            // and RefreshUI(Stop) restores 14.
                            if (btnStop.FontSize > 12)
                                btnStop.FontSize = 12;
                            btnStop.Content = $@"{_stopBtnContent}({closeSpan.Minutes - 1}:{second})";
                            _countDownWindow.SetContent(content, btnStop.Content.ToString());
                        }
                    }

                }));
            }
        }

        /// <summary>
        /// Only a confirmed dialog, with DialogResult true, stops the strategy now and clears the
        /// reference. Any other close keeps the reference, which leaves the last-minute forced stop
        /// armed.
        /// </summary>
        private void CountDownWindow_Closed(object sender, EventArgs e)
        {
            if (_countDownWindow.DialogResult != true)
                return;
            _strategy.Stop(StopStrategyMode.CloseMarket, _strategy.Config.AutoClose);
            _countDownWindow = null;
        }

        /// <summary>
        /// Always hands back a new StrategyStopConfig. A stop type key that fails to parse returns
        /// false. Empty or non-numeric boxes leave that side at its default value. A typed zero in
        /// the unit or amount boxes returns false, and price boxes fail when their validator has
        /// flagged a warning.
        /// </summary>
        private bool GetStopOrderConfig(out StrategyStopConfig stragetyStopConfig)
        {
            stragetyStopConfig = new StrategyStopConfig();

            int selectstopType;
            if (!int.TryParse(cmbStopType.SelectedValue.ToString(), out selectstopType))
                return false;
            //按点数设置
            if (selectstopType == 1)
            {
                stragetyStopConfig.StopType = StrategyStopType.StopUnit;
                double s_stopLoss;
                if (double.TryParse(txtStopLossUnit.Text, out s_stopLoss))
                {
                    if (s_stopLoss == 0)
                    {
                        txtStopLossUnit.Focus();
                        return false;
                    }
                    stragetyStopConfig.StopLossValue = s_stopLoss;
                }

                double s_stopProfit;
                if (double.TryParse(txtStopProfitUnit.Text, out s_stopProfit))
                {
                    if (s_stopProfit == 0)
                    {
                        txtStopProfitUnit.Focus();
                        return false;
                    }
                    stragetyStopConfig.StopProfitValue = s_stopProfit;
                }

            }
            //按盈亏金额止盈止损
            if (selectstopType == 2)
            {
                stragetyStopConfig.StopType = StrategyStopType.StopAmount;
                double s_stopLoss;
                if (double.TryParse(txtStopLossAmount.Text, out s_stopLoss))
                {
                    if (s_stopLoss == 0)
                    {
                        txtStopLossAmount.Focus();
                        return false;
                    }
                    stragetyStopConfig.StopLossValue = s_stopLoss;
                }

                double s_stopProfit;
                if (double.TryParse(txtStopProfitAmount.Text, out s_stopProfit))
                {
                    if (s_stopProfit == 0)
                    {
                        txtStopProfitAmount.Focus();
                        return false;
                    }
                    stragetyStopConfig.StopProfitValue = s_stopProfit;
                }

            }


            // Key 3 is fixed prices. Here the validators' warning flags decide, because they
            // already check for zero, ordering and the day's price limits.
            if (selectstopType == 3)
            {
                stragetyStopConfig.StopType = StrategyStopType.StopPrice;

                if (txtStopLossPrice.IsWarning)
                {
                    txtStopLossPrice.Focus();
                    return false;
                }
                double s_stopLossPrice;
                if (double.TryParse(txtStopLossPrice.Text, out s_stopLossPrice))
                {
                    stragetyStopConfig.StopLossValue = s_stopLossPrice;
                }

                if (txtStopProfitPrice.IsWarning)
                {
                    txtStopProfitPrice.Focus();
                    return false;
                }
                double s_stopProfitPrice;
                if (double.TryParse(txtStopProfitPrice.Text, out s_stopProfitPrice))
                {
                    stragetyStopConfig.StopProfitValue = s_stopProfitPrice;
                }

            }

            return true;
        }

        /// <summary>
        /// Rejects only a numeric zero. Empty or non-numeric text passes here, and
        /// GetStopOrderConfig then leaves that side unset. Result code −1 means error and 0 means
        /// ok.
        /// </summary>
        private Flight.Base.ResultInfo StopAmountRule(string arg)
        {
            double v;
            if (double.TryParse(arg, out v))
            {
                if (v == 0)
                {
                    return new Flight.Base.ResultInfo(-1, "金额不可为0");
                }
            }
            return new Flight.Base.ResultInfo(0, "ok");
        }


        /// <summary>
        /// A stop-loss price is rejected when it is 0, when it is not below a non-zero stop-profit
        /// price, or when it is under the day's lower limit. Example: with a profit price of 3500
        /// and a lower limit of 3420, 3500 fails the ordering, 3400 fails the limit and 3450
        /// passes.
        /// </summary>
        private Flight.Base.ResultInfo StopLossPriceRule(string arg)
        {
            double min;
            if (double.TryParse(arg, out min))
            {
                if (min == 0)
                {
                    return new Flight.Base.ResultInfo(-1, "价格不可为0");
                }
                else
                {
                    double max = txtStopProfitPrice.Text.ToDouble();
                    if (max != 0 && min >= max)
                    {
                        return new Flight.Base.ResultInfo(-1, "最低价需小于最高价");
                    }
                    else
                    {
                        QuoteInfo quoteInfo;
                        // The limit check runs only when a quote is available. Without a quote the
                        // price passes.
                        if (QuoteManager.Instance.GetQuoteInfo(Code.InstrumentId, out quoteInfo))
                        {
                            if (quoteInfo.LowerLimitPx > min)
                            {
                                return new Flight.Base.ResultInfo(-1, string.Format("最低价不能低于跌停价:{0}", quoteInfo.LowerLimitPx));
                            }
                        }
                    }
                }
            }
            return new Flight.Base.ResultInfo(0, "ok");
        }
        /// <summary>
        /// Mirror of StopLossPriceRule. The price must be above a non-zero stop-loss price and not
        /// above the upper limit, and the upper check applies only when the limit is positive.
        /// </summary>
        private Flight.Base.ResultInfo StopProfitPriceRule(string arg)
        {
            double max;
            if (double.TryParse(arg, out max))
            {
                if (max == 0)
                {
                    return new Flight.Base.ResultInfo(-1, "价格不可为0");
                }
                else
                {
                    double min = txtStopLossPrice.Text.ToDouble();
                    if (min != 0 && max <= min)
                    {
                        return new Flight.Base.ResultInfo(-1, "最高价需大于最低价");
                    }
                    else
                    {
                        QuoteInfo quoteInfo;
                        if (QuoteManager.Instance.GetQuoteInfo(Code.InstrumentId, out quoteInfo))
                        {
                            if (quoteInfo.UpperLimitPx > 0 && quoteInfo.UpperLimitPx < max)
                            {
                                return new Flight.Base.ResultInfo(-1, string.Format("最高价不能高于涨停价:{0}", quoteInfo.UpperLimitPx));
                            }
                        }
                    }
                }
            }
            return new Flight.Base.ResultInfo(0, "ok");
        }
        /// <summary>
        /// Only Open and Stop change the controls. Open hides Start and shows both stop buttons.
        /// Stop does the reverse and resets their captions and font. StrategyStateChanged fires for
        /// every state passed in.
        /// </summary>
        private void RefreshUI(StrategyState state)
        {
            if (state == StrategyState.Open) //运行策略
            {
                btnStart.Visibility = Visibility.Collapsed;
                btnStop.Visibility = Visibility.Visible;
                btnClose.Visibility = Visibility.Visible;
                EnableInputControl(false);
            }
            if (state == StrategyState.Stop)//停止
            {
                btnStop.Visibility = Visibility.Collapsed;
                btnClose.Visibility = Visibility.Collapsed;
                btnStart.Visibility = Visibility.Visible;
                btnStop.Content = _stopBtnContent;
                btnClose.Content = _closeBtnContent;
                btnStop.FontSize = 14;
                EnableInputControl(true);
            }
            StrategyStateChanged?.Invoke(state);
        }

        /// <summary>
        /// Locks or unlocks the view switch, the parameters, the stop type and the open price. The
        /// stop-value boxes stay editable, and their ConfirmWhenTextChanged is set to the opposite
        /// of isEnable, so it is true while locked.
        /// </summary>
        private void EnableInputControl(bool isEnable)//实盘使用
        {
            btnRun.IsEnabled = isEnable;
            btnHistoryTest.IsEnabled = isEnable;
            txtLongPoint.IsEnabled = isEnable;
            txtShortPoint.IsEnabled = isEnable;
            txtVolume.IsEnabled = isEnable;
            txtMaxPosition.IsEnabled = isEnable;

            ckbKeepRun.IsEnabled = isEnable;
            // In keep-run mode the run-count box is left alone, so it stays disabled after
            // unlocking.
            if (ckbKeepRun.IsChecked == false)
                txtRunTimes.IsEnabled = isEnable;

            cmbStopType.IsEnabled = isEnable;

            rdoBuy.IsEnabled = isEnable;
            rdoSell.IsEnabled = isEnable;
            txtOpenPrice.IsEnabled = isEnable;


            txtStopLossUnit.ConfirmWhenTextChanged = !isEnable;
            txtStopProfitUnit.ConfirmWhenTextChanged = !isEnable;
            txtStopLossAmount.ConfirmWhenTextChanged = !isEnable;
            txtStopProfitAmount.ConfirmWhenTextChanged = !isEnable;
            txtStopLossPrice.ConfirmWhenTextChanged = !isEnable;
            txtStopProfitPrice.ConfirmWhenTextChanged = !isEnable;
        }
        #endregion

        #region Callback GeneralStategy
        /// <summary>
        /// Total values are closed plus position profit, rounded to 2 decimals. Example:
        /// CloseProfit 120.456 and PositionProfit −20.1 show a total of 100.36 and a closed profit
        /// of 120.46.
        /// </summary>
        private void UpdateProfitInfo(StrategyProfitInfo profitInfo)
        {
            tbProfitUnit.Text = Math.Round(profitInfo.CloseProfitUnit + profitInfo.PositionProfitUnit, 2).ToString();
            tbProfitAmount.Text = Math.Round(profitInfo.CloseProfit + profitInfo.PositionProfit, 2).ToString();
            tbCloseProfit.Text = Math.Round(profitInfo.CloseProfit, 2).ToString();
            tbCloseProfitUnit.Text = Math.Round(profitInfo.CloseProfitUnit, 2).ToString();
        }
        /// <summary>
        /// Saves the typed run count in Tag before clearing the box, so unchecking can put it back.
        /// </summary>
        private void ckbKeepRun_Checked(object sender, RoutedEventArgs e)
        {
            txtRunTimes.Tag = txtRunTimes.Text;
            txtRunTimes.Text = "";
            txtRunTimes.WaterMark = "持续循环";
            txtRunTimes.IsEnabled = false;
        }

        /// <summary>
        /// Re-enables the box. If Tag was never set, it returns early and the watermark stays. A
        /// stored blank count is restored as "1".
        /// </summary>
        private void ckbKeepRun_Unchecked(object sender, RoutedEventArgs e)
        {
            txtRunTimes.IsEnabled = true;//启用
            if (txtRunTimes.Tag == null)
                return;
            txtRunTimes.Text = txtRunTimes.Tag.ToString();
            if (string.IsNullOrWhiteSpace(txtRunTimes.Text))
            {
                txtRunTimes.Text = "1";
            }

            txtRunTimes.WaterMark = "";
        }

        /// <summary>
        /// Called from the strategy, and all UI work is queued on the Dispatcher. Error mode only
        /// shows its message. Market and TradeError show a stopped dialog with the first non-empty
        /// position, and clear positions if the user confirms and a position exists. Other modes
        /// only reset the UI.
        /// </summary>
        private void Strategy_OnStrategyStoped(StopStrategyMode mode, string message)
        {
            Dispatcher.InvokeAsync(new Action(() =>
            {
                RefreshUI(StrategyState.Stop);
                if (mode == StopStrategyMode.Error)
                {
                    MessageShow.ShowTip(message, this.GetOwnerWindow());
                    return;
                }

                if (mode == StopStrategyMode.Market || mode==StopStrategyMode.TradeError)
                {
                    var position = _strategy.PositionInfos.FirstOrDefault(x => x.Position > 0);
                    // The auto-close setting is read again here, so this dialog reflects the
                    // current setting rather than the config the run started with.
                    var autoClosePosition = SettingManager.Instance.GetValue("Strategy-Grid-AutoClosePosition", "true", true) == "true";
                    if (mode == StopStrategyMode.TradeError)
                    {
                        // The close-all question is appended only when a position exists.
                        var _message = position == null ? "" : "，是否要全部平仓？";
                        message = string.Format($@"{_strategy.Symbol}交易异常，网格策略已结束(原因：{message}){_message}");
                    }
                    var _position = new StrategyStopedWindow(message, mode.GetDescription(), _strategy.RunningInfo, position, autoClosePosition).ShowDialog();
                    if (_position == true && position != null)
                        _strategy.ClearPosition();
                }
            }));
        }

        /// <summary>
        /// Handlers are detached on the calling thread before anything is queued, so no further
        /// profit or stop events reach the page. Account-related modes and Normal then show a
        /// stopped dialog, and other modes only reset the UI.
        /// </summary>
        private void Strategy_OnStrategyClosed(StopStrategyMode obj)
        {
            StrategyClosed();
            Dispatcher.InvokeAsync(new Action(() =>
            {
                RefreshUI(StrategyState.Stop);
                if (obj == StopStrategyMode.CloseAccount || obj == StopStrategyMode.AccountLogout
                   || obj == StopStrategyMode.AccountError)
                {
                    new StrategyStopedWindow(string.Format($"{_strategy.Symbol}{obj.GetDescription()}，网格策略已结束"), obj.GetDescription(), _strategy.RunningInfo).ShowDialog();

                }
                if (obj == StopStrategyMode.Normal)
                {
                    new StrategyStopedWindow(
                        _strategy.Symbol + "网格策略已结束", obj.GetDescription(), _strategy.RunningInfo)
                        .ShowDialog();
                }
            }));
        }

        /// <summary>
        /// The snapshot is stored at once on the calling thread, so a switch back to live view
        /// shows the latest values. The text blocks are updated on the UI thread.
        /// </summary>
        private void Strategy_OnProfitChanged(StrategyProfitInfo profitInfo)
        {
            _lastRunProfit = profitInfo;
            Dispatcher.InvokeAsync(new Action(() =>
            {
                UpdateProfitInfo(profitInfo);
            }));
        }

        #endregion

        /// <summary>
        /// Blocked during a trading break. Unless the confirm setting is off, the user must
        /// confirm, and then the strategy stops without closing positions.
        /// </summary>
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (WhenIsNoTrading())
                return;
            if (SettingManager.Instance.GetValue("Strategy-Grid-StopConfirm", "true", true) == "true")
            {
                var result = MessageShow.ShowPrompt("确定结束网格策略并保留所有持仓吗？", "网格策略提示", "结束并保留持仓", "", "Strategy-Grid-StopConfirm", this.GetOwnerWindow());
                if (result != true)
                    return;
            }

            _strategy.Stop(StopStrategyMode.Normal, false);
            Flight.Sdk.CbasCenter.SendCbas(264, FKeyInput.ControlKey, FMouseInput.None, "自定义", "策略", "网格策略", "结束并保留仓位");
        }

        /// <summary>
        /// Like btnStop_Click, but it passes true to Stop, and the prompt names the close order
        /// type read from settings.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)//手动平仓
        {
            if (WhenIsNoTrading())
                return;

            if (SettingManager.Instance.GetValue("Strategy-Grid-StopConfirm", "true", true) == "true")
            {
                var orderType = SettingHelpers.GetStrategyOrderType(SettingManager.Instance.GetValue("Strategy-Grid-CloseOrderType", "true", true));
                var result = MessageShow.ShowPrompt($"确定结束网格策略并全部以{orderType.GetDescription()}平仓？",
                    "网格策略提示", "结束并平仓", "", "Strategy-Grid-StopConfirm", this.GetOwnerWindow());
                if (result != true)
                    return;
            }

            _strategy.Stop(StopStrategyMode.Normal, true);
            Flight.Sdk.CbasCenter.SendCbas(265, FKeyInput.ControlKey, FMouseInput.None, "自定义", "策略", "网格策略", "结束并平仓");
        }

        #endregion

        /// <summary>
        /// Toggles the instructions window: it opens one when none is open and closes the open one
        /// otherwise.
        /// </summary>
        private void txtInstruction_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var win = AppManager.GetInstance().GetOpenedWin<WebWindow>();
            if (win == null)
            {
                CbasCenter.SendCbas(259, FKeyInput.ControlKey, FMouseInput.None, "自定义", "策略", "网格策略", "使用说明");
                win = new WebWindow("网格策略使用说明", Ths.Sdk.UrlType.GridStategy, 520, 730);
                win.Owner = this.GetOwnerWindow();
                win.Show();
            }
            else
            {
                win.Close();
            }
        }

        /// <summary>
        /// Returns true, after showing a tip, while the last clock tick of an open live run fell in
        /// a trading break.
        /// </summary>
        private bool WhenIsNoTrading()
        {
            if (_isNoTrading)
            {
                MessageShow.ShowTip("当前合约休市，请开市后再进行操作", this.GetOwnerWindow());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Undoes the subscriptions made in btnStart_Click, including the clock hook, which stops
        /// the countdown logic.
        /// </summary>
        private void StrategyClosed()
        {
            _strategy.OnProfitChanged -= Strategy_OnProfitChanged;
            _strategy.OnStrategyStoped -= Strategy_OnStrategyStoped;
            _strategy.OnStrategyClosed -= Strategy_OnStrategyClosed;
            Hevo.Util.DateTimeService.DataTimeChange -= DateTimeService_DataTimeChange;
        }


        public void Dispose()
        {

        }

        /// <summary>
        /// Sends up to three records: one for the run, with "持续循环" added when RunTimes is 0; one
        /// for the stop type, only when either stop value is non-zero; and one with the close order
        /// type, which is always sent.
        /// </summary>
        void SendCbas(GridStrategyConfig config)
        {
            List<string> list = new List<string> { "自定义", "策略", "网格策略", "运行" };
            if (config.RunTimes == 0)
                list.Add("持续循环");
            CbasCenter.SendCbas(256, FKeyInput.ControlKey, FMouseInput.None, list.ToArray());

            if (config.StopConfig.StopLossValue != 0 || config.StopConfig.StopProfitValue != 0)
            {
                List<string> _list = new List<string> { "自定义", "策略", "网格策略", "止盈止损", config.StopConfig.StopType.GetDescription() };
                CbasCenter.SendCbas(257, FKeyInput.ControlKey, FMouseInput.None, _list.ToArray());
            }
            var orderType = SettingHelpers.GetStrategyOrderType(SettingManager.Instance.GetValue("Strategy-Grid-CloseOrderType", "true", true));
            List<string> _listSet = new List<string>() { "自定义", "策略", "网格策略", "设置", orderType.GetDescription() };
            CbasCenter.SendCbas(258, Flight.Sdk.FKeyInput.ControlKey, FMouseInput.None, _listSet.ToArray());
        }


        #region 历史行情
        /// <summary>
        /// Switches to live view: the account selector and Start button are shown, the time range
        /// and test button are hidden, and the last live profit is shown again.
        /// </summary>
        private void btnRun_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _accountControl.Visibility = Visibility.Visible;
            controlTimespan.Visibility = Visibility.Collapsed;
            //实盘界面
            btnStart.Visibility = Visibility.Visible;
            btnStartTest.Visibility = Visibility.Collapsed;
            UpdateProfitInfo(_lastRunProfit);
        }

        /// <summary>
        /// Switches to back-test view, shows the last test profit, and may prompt for a test time.
        /// </summary>
        private void btnHistoryTest_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            controlTimespan.Visibility = Visibility.Visible;
            _accountControl.Visibility = Visibility.Collapsed;

            btnStart.Visibility = Visibility.Collapsed;
            btnStartTest.Visibility = Visibility.Visible;
            UpdateProfitInfo(_lastTestProfit);
            InitTimeSpanControl();
        }



        /// <summary>
        /// Makes the first switch to back-test view reload the time range once.
        /// </summary>
        private bool _isInited = false;
        /// <summary>
        /// Shows the "set test time" hint at most once per calendar day, comparing month and day
        /// only. An empty stored test date prompts. A stored date that cannot be parsed is
        /// overwritten with today and gives no prompt. A parsable date from another day prompts.
        /// </summary>
        private void InitTimeSpanControl()
        {
            if (!_isInited)
            {
                RefreshTestTime();
                _isInited = true;
            }

            // If the hint was already handled today, nothing else runs.
            if (_lastTestTime.Month == DateTime.Now.Month)
            {
                if (_lastTestTime.Day == DateTime.Now.Day)
                {
                    return;
                }
            }
            

            string dateStr = SettingManager.Instance.GetValue("Strategy-Grid-TestDate", "true", true);
            DateTime dateTime;
            if (string.IsNullOrWhiteSpace(dateStr))
            {
                _lastTestTime = DateTime.Now;
                TimeSpanPopup("请设置测试时间", timePickerStart);
            }
            else if (!DateTime.TryParse(dateStr, out dateTime))
            {
                SettingManager.Instance.SetValue("Strategy-Grid-TestDate", DateTime.Now.ToShortDateString());
            }
            else
            {
                if (dateTime.Month != DateTime.Now.Month || dateTime.Day != DateTime.Now.Day)
                {
                    _lastTestTime = DateTime.Now;
                    TimeSpanPopup("请设置测试时间", timePickerStart);
                    return;
                }
            }
        }

        /// <summary>
        /// Shows a tip above the target and closes it after 5 seconds. The wait runs on the thread
        /// pool, and the close is queued back to the UI thread.
        /// </summary>
        private void TimeSpanPopup(string text, UIElement target)
        {
            Popup popupTip = new Popup();
            popupTip.StaysOpen = true;
            popupTip.AllowsTransparency = true;
            popupTip.Placement = PlacementMode.Top;
            popupTip.PlacementTarget = target;

            TextBlock txt = new TextBlock();
            txt.Text = text;
            popupTip.Child = Hevo.Sdk.PopUpTipslHelper.GetTipPopupChild(txt, 124, 20);
            popupTip.IsOpen = true;

            Task.Run(new Action(() =>
            {
                Thread.Sleep(5000);
                this.Dispatcher.InvokeAsync(new Action(() =>
                {
                    popupTip.IsOpen = false;
                    popupTip = null;
                }));
            }));
        }

        /// <summary>
        /// 刷新时间设定(开盘--收盘)
        /// </summary>
        private async Task RefreshTestTime()
        {
            // Loads the session open and close times. ConfigureAwait(false) lets the continuation
            // leave the UI thread, so the pickers are set through the Dispatcher. The end is
            // capped at the current time of day: with a close at 15:00 and the time now 10:30:12,
            // the end becomes 10:30:12.
            var startTime = await GetOpenTime().ConfigureAwait(false);
            var endTime = await GetCloseTime().ConfigureAwait(false);
            if (DateTime.Now.TimeOfDay < endTime)
            {
                endTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            }
            await this.Dispatcher.InvokeAsync(new Action(() =>
            {
                timePickerStart.TimeSpan = startTime;
                timePickerEnd.TimeSpan = endTime;
            }));
        }

        private async Task<TimeSpan> GetCloseTime()
        {
            // A close time whose time of day equals MaxValue's (23:59:59.9999999) is treated as
            // unknown and replaced with 15:15.
            DateTime time = await Ths.Sdk.TradeTimeServer.GetCloseTime(Code).ConfigureAwait(false);

            TimeSpan endTime = time.TimeOfDay;
            if (endTime == DateTime.MaxValue.TimeOfDay)
                endTime = new TimeSpan(15, 15, 00);
            return endTime;
        }

        private async Task<TimeSpan> GetOpenTime()
        {
            // Any open time at exactly midnight, including MinValue, falls back to 21:00.
            DateTime time = await Ths.Sdk.TradeTimeServer.GetOpenTime(Code).ConfigureAwait(false);

            TimeSpan beginTime = time.TimeOfDay;
            if (beginTime == DateTime.MinValue.TimeOfDay)
                beginTime = new TimeSpan(21, 00, 00);
            return beginTime;
        }

        /// <summary>
        /// Each TimeSpan is printed as hh:mm:ss, parsed as that time today, then mapped through
        /// TradeDate.GetNatureDate. During the hour 20:00–20:59 every test is refused whatever the
        /// pickers say. Start must be strictly before end. Code −1 means error and 0 means ok with
        /// the pair.
        /// </summary>
        private async Task<ResultInfo<Tuple<DateTime, DateTime>>> CheckTimeSpan(TimeSpan start, TimeSpan end)
        {
            DateTime startTime = DateTime.Parse(start.ToString());
            DateTime endTime = DateTime.Parse(end.ToString());

            startTime = await TradeDate.GetNatureDate(startTime);
            endTime = await TradeDate.GetNatureDate(endTime);

            var dt = DateTime.Now;
            if (dt.Hour == 20)
                return new ResultInfo<Tuple<DateTime, DateTime>>(-1, "20:00~21:00为行情初始化，不支持测试", null);

            if (startTime >= endTime)
            {
                return new ResultInfo<Tuple<DateTime, DateTime>>(-1, "开始时间不能大于结束时间", null);
            }

            return new ResultInfo<Tuple<DateTime, DateTime>>(0, "ok", new Tuple<DateTime, DateTime>(startTime, endTime));
        }

        /// <summary>
        /// Clamps the pickers to the current session. A start outside open–close resets to the open
        /// time. An end after the close resets to the close time. An end before the open becomes
        /// the earlier of now and the close. Each correction shows a tip.
        /// </summary>
        private async Task ValidTimeSpan()
        {
            var openT = await Ths.Sdk.TradeTimeServer.GetOpenTime(Code);
            var closeT = await Ths.Sdk.TradeTimeServer.GetCloseTime(Code);
            var startTime = await TradeDate.GetNatureDate(DateTime.Parse(timePickerStart.TimeSpan.ToString()));
            var endTime = await TradeDate.GetNatureDate(DateTime.Parse(timePickerEnd.TimeSpan.ToString()));
            this.Dispatcher.InvokeAsync(new Action(() =>
            {
                string errMsg = $"仅支持当前交易日内({openT.Hour}:{openT.Minute.ToString().PadLeft(2, '0')}-{closeT.Hour}:{closeT.Minute.ToString().PadLeft(2, '0')})测试";
                if (startTime < openT || startTime > closeT)
                {
                    timePickerStart.TimeSpan = openT.TimeOfDay;
                    TimeSpanPopup(errMsg, timePickerStart);
                }

                if (endTime > closeT)
                {
                    timePickerEnd.TimeSpan = closeT.TimeOfDay;
                    TimeSpanPopup(errMsg, timePickerEnd);
                }

                if (endTime < openT)
                {
                    endTime = DateTime.Now > closeT ? closeT : DateTime.Now;
                    timePickerEnd.TimeSpan = endTime.TimeOfDay;
                    TimeSpanPopup(errMsg, timePickerEnd);
                }
            }));
        }

        /// <summary>
        /// Moving focus into a NumbiricTextBox skips validation, and every other focus change runs
        /// ValidTimeSpan without waiting for it.
        /// </summary>
        private void TimePicker_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus is NumbiricTextBox)
                return;

            ValidTimeSpan();
        }

        /// <summary>
        /// Back-test start: it validates without the margin check, then checks the time range, then
        /// starts the test. StartHistoryTest is not awaited, so the record is sent as soon as the
        /// test begins.
        /// </summary>
        private async void btnStartTest_Click(object sender, RoutedEventArgs e)
        {

            GridStrategyConfig config = await CheckConfig(false);
            if (config == null)
                return;

            ResultInfo<Tuple<DateTime, DateTime>> result = await CheckTimeSpan(timePickerStart.TimeSpan, timePickerEnd.TimeSpan);
            if (result.IsError)
            {
                MessageShow.ShowTip(result.ErrorMsg);
                return;
            }

            StartHistoryTest(result.Data.Item1, result.Data.Item2, config);

            List<string> list = new List<string> { "自定义", "策略", "网格策略", "历史行情测试", "运行" };
            CbasCenter.SendCbas(272, FKeyInput.ControlKey, FMouseInput.None, list.ToArray());
        }

        /// <summary>
        /// Locks the inputs and loads history for the range. An empty or null result shows a tip
        /// and unlocks again. Otherwise it resets the profit display and starts a new test; if
        /// Start returns false, the close handler runs directly with TradeError.
        /// </summary>
        private async Task StartHistoryTest(DateTime start, DateTime end, GridStrategyConfig config)
        {
            btnStartTest.IsEnabled = false;
            EnableInputControl(false);
            //request history data 
            HistoryQuote histMktData = new HistoryQuote(start, end);
            List<HistoryQuoteInfo> histMktDataList = await histMktData.RequestHistoryData(Code);
            if (histMktDataList == null || histMktDataList.Count == 0)
            {
                MessageShow.ShowTip(config.Symbol + "该时段没有行情数据");
                btnStartTest.IsEnabled = true;
                EnableInputControl(true);
                return;
            }

            UpdateProfitInfo(new StrategyProfitInfo());
            _test = new GridStrategyTest();
            _test.Account = _accountControl.GetSelectedAccounts().FirstOrDefault();
            _test.OnStrategyClosed += Test_OnStrategyClosed;
            if (!_test.Start(config, histMktDataList))
            {
                Test_OnStrategyClosed(StopStrategyMode.TradeError, "回测启动失败");
            }
        }

        /// <summary>
        /// Builds the result dialog on the UI thread. Example: TradeError with "回测启动失败" gives
        /// "&lt;code&gt;网格策略已结束，回测启动失败". Account modes put their description in front, and
        /// CloseMarket uses the header "回测完成". The trade-list entry is offered except after
        /// TradeError.
        /// </summary>
        private void Test_OnStrategyClosed(StopStrategyMode mode, string message)
        {
            Dispatcher.InvokeAsync(new Action(() =>
            {
                RefreshUI(StrategyState.Stop);
                string errorMessage = _code?.ToString() + "网格策略已结束";
                string header = mode.GetDescription();
                if (mode == StopStrategyMode.TradeError)
                    errorMessage = string.Format(errorMessage + "，" + message);

                if (mode == StopStrategyMode.CloseAccount || mode == StopStrategyMode.AccountError ||
                               mode == StopStrategyMode.AccountLogout)
                    errorMessage = string.Format(mode.GetDescription() + "，" + errorMessage);
                if (mode == StopStrategyMode.CloseMarket) //回测CP
                    header = "回测完成";

                // The test profit is stored only when RunningInfo exists, so a failed start keeps
                // the previous test snapshot.
                if (_test.RunningInfo != null)
                {
                    UpdateProfitInfo((_test.RunningInfo).ProfitInfo);
                    _lastTestProfit = _test.RunningInfo.ProfitInfo;
                }
                StrategyStopedWindow window = new StrategyStopedWindow(errorMessage, header, _test.RunningInfo);
                if (mode != StopStrategyMode.TradeError)
                    window.ShowQryTradeEntry();
                window.ShowTradeInfo += Window_ShowTradeInfo;
                // The dialog is modal, so the inputs unlock and the handler is detached only after
                // the user closes it.
                window.ShowDialog();
                btnStartTest.IsEnabled = true;
                EnableInputControl(true);
                if (_test != null)
                    _test.OnStrategyClosed -= Test_OnStrategyClosed;
            }));
        }
        /// <summary>
        /// Opens the trade list of the most recent back-test as a modal child of the page's window.
        /// </summary>
        private void Window_ShowTradeInfo()
        {
            Dispatcher.InvokeAsync(new Action(() =>
            {
                StrategyTradeWindow w = new StrategyTradeWindow(StrategyType.GridStrategy, _test.Config.Symbol);
                w.Owner = this.GetOwnerWindow();
                w.LoadData(_test.TradeInfos);
                w.ShowDialogWithMatte();
            }));
        }
        #endregion


        /// <summary>
        /// Raised on each layout switch with the fixed number that layout passes.
        /// </summary>
        public event Action<double> LayoutChanged;
        /// <summary>
        /// Starts at 1, so a first width below 520 keeps the current arrangement, and only a width
        /// of 520 or more rebuilds it.
        /// </summary>
        private int _currentLayout = 1;
        private void GridStrategyPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height-only changes are ignored.
            if (!e.WidthChanged)
                return;
            SizeChange(e.NewSize);
        }

        private void SizeChange(Size size)
        {
            // Example: a width of 519.9 selects layout 1 and 520 selects layout 2. Repeated sizes
            // on the same side of 520 do nothing.
            if (size.Width < 520)//调小页面，参数顺版面改一排
            {
                if (_currentLayout == 1)
                    return;
                _currentLayout = 1;
                Layout1();
            }
            else
            {
                if (_currentLayout == 2)
                    return;
                _currentLayout = 2;
                Layout2();
            }
        }
        /// <summary>
        /// Narrow layout. All row and column definitions are cleared first, so stale ones don't
        /// remain. Then two equal star columns are built, with 26-pixel rows and 6-pixel spacer
        /// rows, and children are placed by column and row.
        /// </summary>
        private void Layout1()
        {
            LayoutChanged?.Invoke(666);
            gridParam.ColumnDefinitions.RemoveRange(0, gridParam.ColumnDefinitions.Count);
            gridParam.RowDefinitions.RemoveRange(0, gridParam.RowDefinitions.Count);
            gridStop.ColumnDefinitions.RemoveRange(0, gridStop.ColumnDefinitions.Count);
            gridStop.RowDefinitions.RemoveRange(0, gridStop.RowDefinitions.Count);
            gridButton.ColumnDefinitions.RemoveRange(0, gridButton.ColumnDefinitions.Count);

            gridProfit.ColumnDefinitions.RemoveRange(0, gridProfit.ColumnDefinitions.Count);
            gridProfit.RowDefinitions.RemoveRange(0, gridProfit.RowDefinitions.Count);



            gridParam.AddColumn(new GridLength(50, GridUnitType.Star));
            gridParam.AddColumn(new GridLength(50, GridUnitType.Star));
            gridParam.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(6, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(6, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(26, GridUnitType.Pixel));

            // Label and input pairs stack in one column: the label row is followed by the box row.
            gridParam.SetChildColumnRow(tbLongPoint, 0, 0);
            gridParam.SetChildColumnRow(txtLongPoint, 0, 1);
            gridParam.SetChildColumnRow(tbShortPoint, 1, 0);
            gridParam.SetChildColumnRow(txtShortPoint, 1, 1);
            gridParam.SetChildColumnRow(tbVolume, 0, 3);
            gridParam.SetChildColumnRow(txtVolume, 0, 4);
            gridParam.SetChildColumnRow(tbMaxPosition, 1, 3);
            gridParam.SetChildColumnRow(txtMaxPosition, 1, 4);
            gridParam.SetChildColumnRow(tbRunTimes, 0, 6);
            // The help icon shares the run-count label's cell, and the same holds for the
            // stop-type icon below.
            gridParam.SetChildColumnRow(gridRunTimesAsk, 0, 6);
            gridParam.SetChildColumnRow(txtRunTimes, 0, 7);
            gridParam.SetChildColumnRow(ckbKeepRun, 1, 7);

            gridStop.AddColumn(new GridLength(50, GridUnitType.Star));
            gridStop.AddColumn(new GridLength(50, GridUnitType.Star));
            gridStop.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridStop.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridStop.AddRow(new GridLength(6, GridUnitType.Pixel));
            gridStop.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridStop.AddRow(new GridLength(26, GridUnitType.Pixel));

            gridStop.SetChildColumnRow(tbStopType, 0, 0);
            gridStop.SetChildColumnRow(gridStopOrderAsk, 0, 0);
            gridStop.SetChildColumnRow(cmbStopType, 0, 1);
            // The three stop panels share one cell spanning both columns and two rows; only one is
            // visible at a time.
            gridStop.SetChildColumnRow(gridStopByUnit, 0, 3);
            gridStop.SetChildColumnRowSpan(gridStopByUnit, 2, 2);
            gridStop.SetChildColumnRow(gridStopByAmount, 0, 3);
            gridStop.SetChildColumnRowSpan(gridStopByAmount, 2, 2);
            gridStop.SetChildColumnRow(gridStopByPrice, 0, 3);
            gridStop.SetChildColumnRowSpan(gridStopByPrice, 2, 2);

            gridButton.AddColumn(new GridLength(50, GridUnitType.Star));
            gridButton.AddColumn(new GridLength(50, GridUnitType.Star));

            gridProfit.AddColumn(new GridLength(50, GridUnitType.Star));
            gridProfit.AddColumn(new GridLength(50, GridUnitType.Star));
            gridProfit.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridProfit.AddRow(new GridLength(26, GridUnitType.Pixel));

            // Each profit name and value share one cell.
            gridProfit.SetChildColumnRow(tbProfitAmountName, 0, 0);
            gridProfit.SetChildColumnRow(tbProfitAmount, 0, 0);
            gridProfit.SetChildColumnRow(tbProfitUnitName, 1, 0);
            gridProfit.SetChildColumnRow(tbProfitUnit, 1, 0);
            gridProfit.SetChildColumnRow(tbCloseProfitName, 0, 1);
            gridProfit.SetChildColumnRow(tbCloseProfit, 0, 1);
            gridProfit.SetChildColumnRow(tbCloseProfitUnitName, 1, 1);
            gridProfit.SetChildColumnRow(tbCloseProfitUnit, 1, 1);

        }

        /// <summary>
        /// Wide layout: four 128-pixel columns, 512 in total. Parameters take two rows instead of
        /// three groups, and the stop panels start in column 1 beside the stop-type selector.
        /// </summary>
        private void Layout2()
        {
            LayoutChanged?.Invoke(526);
            gridParam.ColumnDefinitions.RemoveRange(0, gridParam.ColumnDefinitions.Count);
            gridParam.RowDefinitions.RemoveRange(0, gridParam.RowDefinitions.Count);
            gridStop.ColumnDefinitions.RemoveRange(0, gridStop.ColumnDefinitions.Count);
            gridStop.RowDefinitions.RemoveRange(0, gridStop.RowDefinitions.Count);
            gridButton.ColumnDefinitions.RemoveRange(0, gridButton.ColumnDefinitions.Count);

            gridProfit.ColumnDefinitions.RemoveRange(0, gridProfit.ColumnDefinitions.Count);
            gridProfit.RowDefinitions.RemoveRange(0, gridProfit.RowDefinitions.Count);


            gridParam.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridParam.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridParam.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridParam.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(6, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridParam.AddRow(new GridLength(26, GridUnitType.Pixel));

            gridParam.SetChildColumnRow(tbLongPoint, 0, 0);
            gridParam.SetChildColumnRow(txtLongPoint, 0, 1);
            gridParam.SetChildColumnRow(tbShortPoint, 1, 0);
            gridParam.SetChildColumnRow(txtShortPoint, 1, 1);
            gridParam.SetChildColumnRow(tbVolume, 2, 0);
            gridParam.SetChildColumnRow(txtVolume, 2, 1);
            gridParam.SetChildColumnRow(tbMaxPosition, 3, 0);
            gridParam.SetChildColumnRow(txtMaxPosition, 3, 1);
            gridParam.SetChildColumnRow(tbRunTimes, 0, 3);
            gridParam.SetChildColumnRow(gridRunTimesAsk, 0, 3);
            gridParam.SetChildColumnRow(txtRunTimes, 0, 4);
            gridParam.SetChildColumnRow(ckbKeepRun, 1, 4);

            gridStop.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridStop.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridStop.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridStop.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridStop.AddRow(new GridLength(26, GridUnitType.Pixel));
            gridStop.AddRow(new GridLength(26, GridUnitType.Pixel));

            gridStop.SetChildColumnRow(tbStopType, 0, 0);
            gridStop.SetChildColumnRow(gridStopOrderAsk, 0, 0);
            gridStop.SetChildColumnRow(cmbStopType, 0, 1);
            gridStop.SetChildColumnRow(gridStopByUnit, 1, 0);
            gridStop.SetChildColumnRowSpan(gridStopByUnit, 2, 2);
            gridStop.SetChildColumnRow(gridStopByAmount, 1, 0);
            gridStop.SetChildColumnRowSpan(gridStopByAmount, 2, 2);
            gridStop.SetChildColumnRow(gridStopByPrice, 1, 0);
            gridStop.SetChildColumnRowSpan(gridStopByPrice, 2, 2);

            // Two 256-pixel button columns, matching the 512-pixel width of the parameter grid.
            gridButton.AddColumn(new GridLength(256, GridUnitType.Pixel));
            gridButton.AddColumn(new GridLength(256, GridUnitType.Pixel));

            // The profit row uses 128 × 3 + 120 = 504 pixels, with all four name/value pairs in
            // one row.
            gridProfit.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridProfit.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridProfit.AddColumn(new GridLength(128, GridUnitType.Pixel));
            gridProfit.AddColumn(new GridLength(120, GridUnitType.Pixel));
            gridProfit.AddRow(new GridLength(26, GridUnitType.Pixel));

            gridProfit.SetChildColumnRow(tbProfitAmountName, 0, 0);
            gridProfit.SetChildColumnRow(tbProfitAmount, 0, 0);
            gridProfit.SetChildColumnRow(tbProfitUnitName, 1, 0);
            gridProfit.SetChildColumnRow(tbProfitUnit, 1, 0);
            gridProfit.SetChildColumnRow(tbCloseProfitName, 2, 0);
            gridProfit.SetChildColumnRow(tbCloseProfit, 2, 0);
            gridProfit.SetChildColumnRow(tbCloseProfitUnitName, 3, 0);
            gridProfit.SetChildColumnRow(tbCloseProfitUnit, 3, 0);
        }
    }
}
