/*
 * A WPF panel for keyboard-driven futures ordering on the application's current main instrument.
 * It shows that instrument's open orders, long and short positions, profit, available funds and a
 * lot limit, and passes bound key commands to KeyBoardControlPublicMethod. Event subscriptions are
 * added when the control is built or becomes visible and removed when it is hidden. Each
 * data-center or quote handler first drops events for other accounts or symbols, then moves UI
 * work onto the Dispatcher. InitData reads the shared state on a worker thread, then fills the
 * text blocks after the await.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.CustomControls;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Business.QuickOrder;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Privotec.CompositeControl;
using Privotec.Interface;
using Privotec.Sdk;
using Privotec.UI.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalsavan.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// KeyBoardOrderControl.xaml 的交互逻辑
    /// </summary>
    public partial class KeyBoardOrderControl : UserControl, IKeyBoardOrder, IDisposable
    {
        /// <summary>
        /// The instrument every filter compares against; it is reassigned only in InitData, from
        /// UserManger.Current.MainCode.
        /// </summary>
        private Code_F _code;
        /// <summary>
        /// Whole-number available funds. Math.Round to 2 places followed by an int cast drops the
        /// cents, so 1234.567 becomes 1234.57 and then 1234.
        /// </summary>
        private int _available;
        private VarietyInfo _varietyInfo;
        private bool _isShowMoney = true;
        private List<OrderInfo> _orderInfos;
        private List<PositionInfo> _positionInfos;
        private QuoteInfo _quote;
        /// <summary>
        /// The last traded price cached for SetMaxHand. It changes only on a real (non-NaN),
        /// different price, so repeated ticks at the same price do not trigger a recalculation.
        /// </summary>
        private decimal _lastPrice;
        private BrokerAccount _brokerAccount;
        KeyBoardOrderExecute _keyBoardOrderExecute = new KeyBoardOrderExecute();
        FlightSecuritySearch _searchBox;
        public KeyBoardOrderControl(int volumn = 1)
        {
            InitializeComponent();
            _searchBox = new FlightSecuritySearch(true)
            {
                FontSize = 12,
                Width = 90,
                Height = 20,
                VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 20, 0)
            };
            borFlightSecuritySearch.Child = _searchBox;

            // The handler is attached before Text is assigned. A code the user picks in the box is
            // then pushed out as the application-wide main code.
            _searchBox.CodeChanged += SearchBox_CodeChanged;
            _searchBox.Text = UserManger.Current.MainCode.DisplayCode;
            KeyOrderSwitch.IsChecked = KeyBoradTradeManager.IsOpenKeyBoradOrder;
            _brokerAccount = TradeCallerManager.Main.BrokerAccount;
            tbAccount.Text = TradeAccountManager.GetAccountName(_brokerAccount);
            // RegisterEvent runs here and again each time the control becomes visible. It
            // unsubscribes first, so the two calls never leave a handler attached twice.
            this.RegisterEvent();
            this.IsVisibleChanged += KeyboardOrderControl_IsVisibleChanged;
            InitData();

            KeyOrderSwitch.IsChecked = KeyBoradTradeManager.IsOpenKeyBoradOrder;
            tbHand.Nullable = false;
            this.tbHand.Text = KeyBoradTradeManager.Volumn.ToString();
            this.MouseDown += KeyBoardOrderControl_MouseDown;
        }

        private void KeyBoardOrderControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the panel moves keyboard focus to girdmain, so key presses are not left
            // with a focused input box.
            girdmain.Focus();
        }

        private void RegisterEvent()
        {
            // In C#, removing a delegate that was never added does nothing. That makes this call a
            // harmless reset, so RegisterEvent can be called repeatedly.
            RemoveEvent();
            _keyBoardOrderExecute.AddOrderDataChangedEvent();
            NotifyCommands.Instance.MainCodeChanged += MainCodeChangedUpdateUI;
            DataCenterManger.OrderCenter.OrderDataChanged += OrderDataChanged;
            DataCenterManger.PositionCenter.PositionUpdatedNotify += PositionUpdatedNotify;
            DataCenterManger.PositionCenter.PositionProfitUpdated += PositionCenter_PositionProfitUpdated;
            Flight.Quote.QuoteManager.Instance.ReadyDataed += Instance_ReadyDataed;
            DataCenterManger.AssestCenter.OnAssetInfoChanged += AssestCenter_OnAssetInfoChanged;
            NotifyCommands.Instance.OnLockCodeEvent += ChangeLockState;
        }

        private void RemoveEvent()
        {
            _keyBoardOrderExecute.RemoveOrderDataChangedEvent();
            NotifyCommands.Instance.MainCodeChanged -= MainCodeChangedUpdateUI;
            DataCenterManger.OrderCenter.OrderDataChanged -= OrderDataChanged;
            DataCenterManger.PositionCenter.PositionUpdatedNotify -= PositionUpdatedNotify;
            DataCenterManger.PositionCenter.PositionProfitUpdated -= PositionCenter_PositionProfitUpdated;
            Flight.Quote.QuoteManager.Instance.ReadyDataed -= Instance_ReadyDataed;
            DataCenterManger.AssestCenter.OnAssetInfoChanged -= AssestCenter_OnAssetInfoChanged;
            NotifyCommands.Instance.OnLockCodeEvent -= ChangeLockState;
        }

        //锁定品种时间
        public void ChangeLockState(bool isLock)
        {
            KeyBoardControlPublicMethod.ChangeLockState(isLock, _brokerAccount);
        }

        //当该用户控件可见
        private void KeyboardOrderControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On show, the panel re-reads the switch state and lot count from
            // KeyBoradTradeManager, registers itself as the active keyboard panel, subscribes and
            // reloads. On hide, it unregisters and unsubscribes, so a hidden panel stops reacting
            // to data events.
            if (this.IsVisible)
            {
                this.KeyOrderSwitch.IsChecked = KeyBoradTradeManager.IsOpenKeyBoradOrder;
                KeyBoradTradeManager.SetKeyBoardOrderUserControl(this);
                this.tbHand.Text = KeyBoradTradeManager.Volumn.ToString();
                RegisterEvent();
                InitData();
            }
            else
            {
                KeyBoradTradeManager.RemoveKeyBoardOrderUserControl();
                RemoveEvent();
            }
        }

        private void OrderDataChanged(BrokerAccount brokerAccount, OrderInfo orderInfo)
        {
            // The account check and the refresh both run on the UI thread. The refresh ignores the
            // single orderInfo and recounts every open order for the current symbol from
            // OrderCenter.
            this.Dispatcher.InvokeAsync(() =>
            {
                if (brokerAccount != _brokerAccount)
                {
                    return;
                }
                _orderInfos = DataCenterManger.OrderCenter.Get(_brokerAccount)?.FindAll(o => o.Symbol == _code.InstrumentId && o.IsOpen());
                int? count = _orderInfos?.Count;
                // When OrderCenter has nothing for the account, count is null and the label shows
                // 挂单=0.
                tbOrder.Text = count != null ? $"挂单={count}" : $"挂单={0}";
            });
        }

        private void PositionCenter_PositionProfitUpdated(string symbol, List<PositionInfo> positionInfos)
        {
            // The symbol filter runs on the event's own thread. FindAll then builds a new list for
            // this account only, and that list is what the UI lambda captures.
            if (symbol != _code.InstrumentId)
            {
                return;
            }
            positionInfos = positionInfos.FindAll(x => x.BrokerAccount == _brokerAccount);
            this.Dispatcher.InvokeAsync(() =>
            {
                KeyBoardControlPublicMethod.RefreshPositionProfit(tbProfitAndLoss, positionInfos);
            });
        }

        private void Instance_ReadyDataed(string symbol, QuoteInfo quoteInfo)
        {
            if (_code.InstrumentId != symbol)
            {
                return;
            }
            _quote = quoteInfo;
            // NaN last prices are ignored. For ticks of 3500, 3500 and 3501, the lot limit is
            // recomputed at most for the first tick and for 3501.
            if (!double.IsNaN(quoteInfo.LastPrice) && _lastPrice != quoteInfo.LastPrice.ToDecimal())
            {
                _lastPrice = quoteInfo.LastPrice.ToDecimal();
                this.Dispatcher.InvokeAsync(() =>
                {
                    SetMaxHand();
                });
            }
        }

        private void SearchBox_CodeChanged(Code_F obj)
        {
            // A picked code only changes the global main code when it is a different object. The
            // panel itself is then refreshed through MainCodeChangedUpdateUI, not directly from
            // here.
            if (!object.ReferenceEquals(obj, UserManger.Current.MainCode))
            {
                var arg = new MainCodeArgs()
                {
                    newCode = obj,
                };
                UserManger.Current.SetApplicationCode(arg);
            }
        }

        //响应主代码改变事件
        private async void MainCodeChangedUpdateUI(MainCodeArgs mainCodeArgs)
        {
            // The new code is compared with this panel's _code. InitData must finish before the
            // lot box is filled, because GetVolumeBoxByPosition reads the _code that InitData has
            // just set.
            if (!object.ReferenceEquals(_code, mainCodeArgs.newCode))
            {
                _searchBox.Text = mainCodeArgs.newCode.DisplayCode;
                await InitData();
                PositionInfo positionInfo = mainCodeArgs.newPositionInfo;
                this.tbHand.Text = await KeyBoardControlPublicMethod.GetVolumeBoxByPosition(_code, _brokerAccount, positionInfo);
            }
        }

        private void AssestCenter_OnAssetInfoChanged(BrokerAccount account, AssetInfo assetInfo)
        {
            // Updates are skipped when there is no main trade caller or the asset belongs to
            // another account.
            if (TradeCallerManager.Main == null || account != _brokerAccount)
            {
                return;
            }
            _available = (int)Math.Round(assetInfo.Available, 2);
            this.Dispatcher.InvokeAsync(() =>
            {
                // Funds stay masked while the user has hidden them, but the lot limit is still
                // recomputed with the new funds.
                tbMoney.Text = _isShowMoney ? $"(可用资金: {_available})" : "(可用资金: *****)";
                SetMaxHand();
            });
        }

        //持仓变化
        private void PositionUpdatedNotify(BrokerAccount brokerAccount, List<PositionInfo> positionInfos)
        {
            if (brokerAccount != _brokerAccount)
            {
                return;
            }
            // The list passed with the event is not used; positions for the current symbol are
            // queried again from PositionCenter.
            _positionInfos = DataCenterManger.PositionCenter.Get(_brokerAccount)?.FindAll(o => o.Symbol == _code.InstrumentId);
            this.Dispatcher.InvokeAsync(() =>
            {
                UpdatePosition();
            });
        }

        private void UpdatePosition()
        {
            // Only the first long and the first short entry for the symbol are shown. With no
            // position list, both are null.
            PositionInfo longPositionInfo = _positionInfos?.Find(o => o.PosSide == PosSide.Long);
            PositionInfo shortPositionInfo = _positionInfos?.Find(o => o.PosSide == PosSide.Short);
            this.SetPositionInfo(longPositionInfo, shortPositionInfo);
            KeyBoardControlPublicMethod.RefreshPositionProfit(tbProfitAndLoss, _positionInfos);
        }

        private void SetPositionInfo(PositionInfo longPositionInfo, PositionInfo shortPositionInfo)
        {
            tbPosition.Text = KeyBoardControlPublicMethod.GetShowText(longPositionInfo, shortPositionInfo);
            KeyBoardControlPublicMethod.RefreshPositionProfit(tbProfitAndLoss, _positionInfos);
        }

        private async Task SetMaxHand()
        {
            // The result appears as "≤n" and is also set as MaxLots on the lot box, which caps the
            // volume that can be entered.
            int maxHand = await KeyBoardControlPublicMethod.GetMaxHand(_code, this._lastPrice, TradeCallerManager.Main.BrokerAccount);
            tbMaxHand.Text = $"≤{maxHand}";
            this.tbHand.MaxLots = maxHand;
        }

        private async Task InitData()
        {
            // Shared state is read off the UI thread. The code after the await updates controls,
            // so it relies on InitData being called from the UI thread.
            await Task.Run(() =>
            {
                _code = UserManger.Current.MainCode;
                AssetInfo asset = DataCenterManger.AssestCenter.Get(_brokerAccount);
                _available = (int)Math.Round(asset.Available, 2);
                QuerySupport.VarietyInfos.TryGetValue(_code.GetVarietyCode(), out _varietyInfo);
                // With no quote or no trade yet, _lastPrice keeps its previous value.
                if (QuoteManager.Instance.GetQuoteInfo(_code.InstrumentId, out _quote) && !double.IsNaN(_quote.LastPrice))
                {
                    _lastPrice = _quote.LastPrice.ToDecimal();
                }
                // Without an account, the order and position lists keep whatever they held before.
                if (_brokerAccount != null)
                {
                    _orderInfos = DataCenterManger.OrderCenter.Get(_brokerAccount)?.FindAll(o => o.Symbol == _code.InstrumentId && o.IsOpen());
                    _positionInfos = DataCenterManger.PositionCenter.Get(_brokerAccount)?.FindAll(o => o.Symbol == _code.InstrumentId);
                }
            });
            PositionInfo longPositionInfo = _positionInfos?.Find(o => o.PosSide == PosSide.Long);
            PositionInfo shortPositionInfo = _positionInfos?.Find(o => o.PosSide == PosSide.Short);
            this.SetPositionInfo(longPositionInfo, shortPositionInfo);
            // A null count, which means no order list, leaves the previous 挂单 text unchanged.
            int? count = _orderInfos?.FindAll(o => o.IsOpen())?.Count;
            if (count != null)
            {
                tbOrder.Text = $"挂单={count}";
            }
            // While funds are hidden, the masked text is left as it is.
            if (_isShowMoney)
            {
                tbMoney.Text = $"(可用资金: {_available})";
            }
            SetMaxHand();
            // Brings the auto-stop marker up to date with the account and code just loaded.
            _autoStopMarkControl.UpdateStatus(_brokerAccount, _code);
        }

        private void iconNotSee_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Flips the funds mask and swaps the icon and tooltip. The real number is restored
            // from _available, so no fresh query is needed.
            _isShowMoney = !_isShowMoney;
            var icon = sender as PrivotecIcon;
            if (_isShowMoney)
            {
                icon.ToolTip = "显示资金";
                icon.IconGeometry = (System.Windows.Media.Geometry)Application.Current.Resources["Drawline.Tool.Hide"];
                tbMoney.Text = $"(可用资金: {_available})";
            }
            else
            {
                icon.ToolTip = "隐藏资金";
                icon.IconGeometry = (System.Windows.Media.Geometry)Application.Current.Resources["Drawline.Tool.Visible"];
                tbMoney.Text = "(可用资金: *****)";
            }
        }

        private void KeyOrderSwitch_Click(object sender, RoutedEventArgs e)
        {
            // Writes the shared KeyBoradTradeManager flag from the checkbox, then shows a
            // confirmation naming the broker account.
            KeyBoradTradeManager.IsOpenKeyBoradOrder = (sender as CheckBox).IsChecked.Value;
            if (KeyBoradTradeManager.IsOpenKeyBoradOrder)
            {
                MessageTip.SetSuccees("键盘下单已开启", TradeAccountManager.GetBrokerAccountName(_brokerAccount));
            }
            else
            {
                MessageTip.SetSuccees("键盘下单已关闭", TradeAccountManager.GetBrokerAccountName(_brokerAccount));
            }
        }
        //关闭键盘下单
        private void iconClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the click handled stops it from bubbling further up. The parent
            // KeyBoardOrderWidget is hidden, which makes IsVisibleChanged unregister this panel.
            e.Handled = true;
            (this.Parent as KeyBoardOrderWidget).Visibility = Visibility.Hidden;
            KeyBoradTradeManager.IsOpenKeyBoradOrder = true;
        }
        //设置是否记住大键盘下单界面
        private void iconEmed_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Saves the KeyBoardEmed preference and hides this widget. A separate keyboard order
            // window opens only when the lot box holds a positive integer: "5" opens it with 5,
            // while "" or "0" only hides the widget.
            Flight.Sdk.PersonConfigManage.Instance.SetValue("0", "KeyBoardEmed", "True");
            (this.Parent as KeyBoardOrderWidget).Visibility = Visibility.Hidden;
            if (int.TryParse(tbHand.Text, out int volumn))
            {
                if (volumn > 0)
                {
                    CustomHelper.OpenKeyBoardOrderWindow(volumn);
                }
            }
        }
        private void iconSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the shared settings window for this account at its keyboard order page.
            SettingPageWindow.GetInstance(_brokerAccount).GotoPage(null, SettingType.KeyBoardOrder);
        }

        /// <summary>
        /// 执行快捷键绑定的命令
        /// </summary>
        /// <param name="config">键盘绑定的命令</param>
        /// <param name="e">按键事件</param>
        public void ExecuteKeyBoardOrder(KeyboardConfig config, KeyEventArgs e)
        {
            // When an input control is focused, the method returns without setting Handled, so the
            // key stays with that control.
            if (KeyBoardControlPublicMethod.IsInputControl())
            {
                return;
            }

            // When LimitClick returns true for this timestamp, the key is swallowed, marked
            // handled and nothing runs.
            if (_keyBoardOrderExecute.LimitClick(e.Timestamp, 100))
            {
                e.Handled = true;
                return;
            }

            // Nothing runs unless IsTextBadCode returns true and supplies the code. That gate also
            // covers the lot-adjust commands, even though they do not use code.
            if (!KeyBoardControlPublicMethod.IsTextBadCode(this._searchBox, out Code_F code))
            {
                return;
            }

            //手数加减
            if (config is HandPlusOrReduce)
            {
                // The three lot commands only change tbHand, and each is checked against this
                // account.
                KeyBoardControlPublicMethod.ExecuteHandPlusOrReduce(this.tbHand, config as HandPlusOrReduce, _brokerAccount);
                e.Handled = true;
            }
            //指定手数
            if (config is SpecifiedQuantity)
            {
                KeyBoardControlPublicMethod.ExecuteSpecifiedQuantity(this.tbHand, config as SpecifiedQuantity, _brokerAccount);
                e.Handled = true;
            }
            //手数按倍数加减
            if (config is PlusOrReduceMultiple)
            {
                KeyBoardControlPublicMethod.ExecutePlusOrReduceMultiple(this.tbHand, config as PlusOrReduceMultiple, _brokerAccount);
                e.Handled = true;
            }
            //限价买入
            if (config is Purchaselimit)
            {
                // The optional tip is shown before the order is handed to _keyBoardOrderExecute
                // with the lot box, code and account.
                if (KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetSuccees("限价买入 - 键盘下单", TradeAccountManager.GetBrokerAccountName(_brokerAccount));
                }
                KeyBoardControlPublicMethod.ExecutePurchaselimit(this.tbHand, _keyBoardOrderExecute, config as Purchaselimit, code, _brokerAccount);
                e.Handled = true;
            }
            //限价卖出
            if (config is SellLimit)
            {
                if (KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips)
                {
                    MessageTip.SetSuccees("限价卖出 - 键盘下单", TradeAccountManager.GetBrokerAccountName(_brokerAccount));
                }
                KeyBoardControlPublicMethod.ExecuteSellLimit(this.tbHand, _keyBoardOrderExecute, config as SellLimit, code, _brokerAccount);
                e.Handled = true;
            }
            //反手开仓，一键全平
            if (config is OtherTradeBoardKey)
            {
                // Handles the remaining trade keys (reverse or close all) through
                // _keyBoardOrderExecute without reading tbHand.
                KeyBoardControlPublicMethod.ExecuteOtherTradeBoardKey(_keyBoardOrderExecute, config as OtherTradeBoardKey, code, _brokerAccount);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Standard dispose pattern: calls Dispose(true) and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Releases only the search box. Event subscriptions are removed by RemoveEvent when
            // the panel is hidden.
            _searchBox?.Dispose();
        }
    }
}
