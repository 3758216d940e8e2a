/*
 * Builds and runs a futures order board that works in either a three-key mode or a traditional
 * mode. The first assignment of boardType calls InitMain, which creates the shared controls, wires
 * events and wraps the main grid in a lock overlay. The shared controls are the account selector,
 * price and volume inputs, the stop-loss/take-profit control and the contract info control. When
 * the contract changes, CodeChangedUpdate pushes the new code into every child and recomputes
 * price, volume, button positions and labels. GetRealOpenOrderPrice turns the price box text into
 * a number, either as typed or from a quote keyword. GetMaxLots estimates how many lots the
 * selected trader can open from available funds and margin.
 */
using Flight.Base;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Business;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Privotec.Core;
using Privotec.Core.DataModel;
using Privotec.Interface;
using Privotec.Sdk.ModuleModel;
using Privotec.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Flight.FutureTrader.CustomControls
{
    // 三键下单， 传统下单.
    public partial class CustomTradeBoard : TradeCustomControl, ISecuritySettable, IDiyMenuItemSettable, IThreeKeyBoardCustomBoardSettable, IDiyConfig, IHotKeyboardGlobal
    {
        #region 属性.

        /// <summary>
        /// Hotkey callbacks the host can invoke. BindEvents adds PreviewKeyDownHandler to the
        /// preview callback so that Tab switches focus between the price and volume boxes.
        /// </summary>
        public Action<Privotec.Interface.HotkeyEnum, object, KeyEventArgs> PreviewKeyDownAction { get; set; }
        public Action<Privotec.Interface.HotkeyEnum, object, KeyEventArgs> KeyDownAction { get; set; }

        /// <summary>
        /// Guards OnThreeKeyBoardLoaded. It stays false until the first Loaded event has chosen the
        /// layout and refreshed the UI, then becomes true so later Loaded events do nothing.
        /// </summary>
        private bool _isFirstLoad = false; // 第一次会重置窗体大小.
        /// <summary>
        /// True when the user hid the stop panel through the menu. UpdateStopInputs, ChangeForm and
        /// ShowOrHiddenStopInputsAuto read it so that automatic sizing does not show the panel
        /// again. GetOtherConfig and SetOtherConfig persist it.
        /// </summary>
        private bool _isHiddenStopManually = false; // 是否主动隐藏止损止盈栏.
        /// <summary>
        /// Subscription id taken from the quote manager at construction. SubQuote unsubscribes this
        /// id before every new subscription, and both logout and Dispose release it.
        /// </summary>
        private int _quoteSubId;
        private TradeBoardType _boardType;
        /// <summary>
        /// The first set, while the stored type is still Undefined, builds the whole control tree
        /// through InitMain before the value is stored. Later sets only store the value. The
        /// inputs, grids' contents and trade buttons exist only after that first set.
        /// </summary>
        public TradeBoardType boardType 
        { 
            get { return _boardType; }
            set 
            {
                if (_boardType == TradeBoardType.Undefined)
                    InitMain();
                _boardType = value;
            }
        }
        #region UI控件.
        /// <summary>
        /// Created once in MakePriceVolumnControl and moved between grids by each ChangeFormTo*
        /// method when the layout switches.
        /// </summary>
        protected StackPanel stackPrice; // 价格.
        protected StackPanel stackVolumn; // 手数.
        protected Controls.FlightDoubleTextBoxSpin inputPrice; // 价格输入框.
        protected Controls.FlightNumberTextBoxSpin inputVolume; // 手数输入框.
        protected PrivotecIcon iconVol; // 手数刷新.
        /// <summary>
        /// Section grids are reused across layout switches. RemoveAllGridChildren empties their
        /// rows, columns and children, and the layout methods then rebuild them around the same
        /// child controls.
        /// </summary>
        protected Grid gridMain = new Grid(); // 整体布局.
        protected Grid gridPriceVolume = new Grid(); // 价格、手数.
        protected Grid gridStop = new Grid(); // 止损止盈.
        protected Grid gridTradeBtn = new Grid(); // 买入卖出.
        protected Grid gridContractCondition = new Grid(); // 合约信息和持仓条件.
        /// <summary>
        /// These hold the dynamic-track strip and the contract-info strip in horizontal layouts.
        /// Vertical layouts empty them so those children can be placed directly in grid cells. A
        /// WPF element can have only one parent at a time.
        /// </summary>
        protected DockPanel dpHorizontalDynamicTrack = new DockPanel { LastChildFill = false }; // 横版布局止损止盈动态追踪栏.
        protected DockPanel dpVerticalConditionEntry = new DockPanel { LastChildFill = false }; // 竖版布局合约信息与持仓条件栏.
        protected Border borderHorizontalBottom = new Border { BorderThickness = new Thickness(0, 1, 0, 0) }; // 横版布局合约信息和持仓条件底部边框.

        /// <summary>
        /// Shared stop-loss/take-profit control. Its individual inputs are placed cell by cell into
        /// gridStop by the layout methods. It also receives the current account, contract and open
        /// price from this board.
        /// </summary>
        protected StopLossProfitControl unitLossProfit; // 止损止盈宏容器.
        protected ContractInfoControl unitContractInfo; // 合约信息和持仓条件的宏容器.

        #endregion

        #region UI常量.

        /// <summary>
        /// Container sizes passed to CustomHelper.SetContainerSize. The total height of 528 is used
        /// when the stop panel shows in vertical form, 259 when it is hidden, and 265 in horizontal
        /// form.
        /// </summary>
        private const double VerticalDefaultHeight = 259.0;
        private const double VerticalDefaultWidth = 266.0;
        private const double VerticalTotalHeight = 528;
        private const double HorizontalTotalHeight = 265;
        /// <summary>
        /// Width at or above which ChangeForm picks the horizontal layout, unless the stop panel
        /// was hidden manually.
        /// </summary>
        private const double FormChangeWidth = 662;
        /// <summary>
        /// Despite its name, this is compared against ActualHeight. In vertical form, a height of
        /// 408 or less collapses the stop panel.
        /// </summary>
        private const double StopShowHiddenWidth = 408.0; // 当出现这个高度时候，自动隐藏止损止盈.

        /// <summary>
        /// Max width of each input column in the vertical price/volume and stop grids.
        /// </summary>
        private const double _maxInputWidth = 240.0;

        /// <summary>
        /// Max sizes restored on the stop row (vertical) or stop column (horizontal) when
        /// ShowOrHiddenStopInputs shows the panel. Both are set to 0 when it hides.
        /// </summary>
        private const double _verticalStopRowMaxHeight = 225.0;
        private const double _horizontalStopColumnMaxWidth = 960;

        #endregion
        #endregion

        /// <summary>
        /// Takes a quote subscription id up front and binds background, foreground and font size to
        /// theme resources. No child controls exist until boardType is first set.
        /// </summary>
        public CustomTradeBoard()
        {
            _quoteSubId = QuoteManager.Instance.InstanceID;

            this.SetBackgroundKey(Privotec.UI.BrushKeys.F1);
            this.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, Privotec.UI.BrushKeys.DataUnchanged);
            this.SetResourceReference(System.Windows.Controls.Control.FontSizeProperty, Privotec.UI.FontKeys.Normal);
        }

        #region UI操作.

        // 第一次加载.
        private void InitMain()
        {
            // The account selector must exist before MakeLossProfitPanel and
            // MakeContractInfoEntry, because both read its selected accounts.
            _accountControl = new MultiAccountsControl();
            _accountControl.SelectorChanged += AccountControl_SelectorChanged;
            MakePriceVolumnControl();
            MakeLossProfitPanel();
            MakeTradeButtonPanel();
            MakeContractInfoEntry();
            // Events are bound only after every control exists, because the three-key and
            // traditional binders attach to buttons created just above.
            BindEvents();

            // The unsupported-trade panel sits over gridMain in the same cell. The pair is wrapped
            // by SetLockAndUnloginMantle before becoming this control's Child.
            var grid = new Grid();
            grid.Children.Add(gridMain);
            grid.Children.Add(GetUnSupportTradePanel());
            var lockGrid = SetLockAndUnloginMantle(grid);

            Child = lockGrid;
        }

        /// <summary>
        /// When the account selection changes, this recomputes the three-key buttons for the new
        /// accounts and hands the whole selection to the contract info control, then refreshes it.
        /// The stop control gets the first selected account, or null when none is selected.
        /// </summary>
        private void AccountControl_SelectorChanged(MultiAccountsControl accountsControl)
        {
            UpdateTradeButtonPosition();
            unitContractInfo.Accounts = accountsControl.GetSelectedAccounts();
            unitContractInfo.RefreshData();
            unitLossProfit.Account = accountsControl.GetSelectedAccounts().FirstOrDefault(); 
        }

        /// <summary>
        /// Builds the price and volume spin boxes, their captions and the refresh icon. The volume
        /// box receives GetMaxLots. The method ends by building the traditional side and offset
        /// radio groups, which the layout builders place next to these inputs.
        /// </summary>
        private void MakePriceVolumnControl()
        {
            inputPrice = new Controls.FlightDoubleTextBoxSpin(CurrentCode.ProductClass, false) { Height = 24, IsIgnoreSpace = false, MinWidth = 90, CornerRadius = new CornerRadius(2) };
            inputPrice.SetResourceReference(Control.FontSizeProperty, Privotec.UI.FontKeys.Small);
            inputVolume = new Flight.FutureTrader.Controls.FlightNumberTextBoxSpin(GetMaxLots) { Height = 24, IsIgnoreSpace = false, MinWidth = 90, CornerRadius = new CornerRadius(2) };
            inputVolume.SetResourceReference(Control.FontSizeProperty, Privotec.UI.FontKeys.Small);

            var tbPrice = new TextBlock { Text = "价格", VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 6), Focusable = true };
            tbPrice.SetResourceReference(Control.FontSizeProperty, Privotec.UI.FontKeys.Smaller);
            var tbVolumn = new TextBlock { Text = "手数", VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 6) };
            tbVolumn.SetResourceReference(Control.FontSizeProperty, Privotec.UI.FontKeys.Smaller);
            // Clicking this icon reloads the default volume for the selected account (see
            // BindEvents).
            iconVol = new PrivotecIcon("DrawingGroup.TradeRefresh") { Width = 12, Margin = new Thickness(6, 0, 0, 6), VerticalAlignment = VerticalAlignment.Center };

            var dockVolumn = new DockPanel { LastChildFill = false };
            dockVolumn.AddChildFLight(tbVolumn, Dock.Left);
            dockVolumn.AddChildFLight(iconVol, Dock.Left);

            stackPrice = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center };
            stackPrice.Children.Add(tbPrice);
            stackPrice.Children.Add(inputPrice);
            stackVolumn = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center };
            stackVolumn.Children.Add(dockVolumn);
            stackVolumn.Children.Add(inputVolume);

            InitTraditionalPriceVolume();
        }

        /// <summary>
        /// Runs after login. It loads the configured default price and the account's default
        /// volume, then places the three-key buttons by position.
        /// </summary>
        private void InitData()
        {
            UpdateInputPrice();
            UpdateInputVolume();
            UpdateTradeButtonPosition();
        }

        /// <summary>
        /// Runs on logout. The price returns to its configured default, and the volume is forced to
        /// 1 because no account is available to look up a default.
        /// </summary>
        private void ResetData()
        {
            UpdateInputPrice();
            inputVolume.Text = "1";
        }

        private void BindEvents()
        {
            // UpdateInputVolume is async, so this handler starts it without waiting for it.
            iconVol.MouseDown += (sender, e) => UpdateInputVolume();
            inputPrice.TextChanged += OnOpenpriceChanged;
            // Loaded picks the initial layout once. SizeChanged switches layout and toggles the
            // stop panel as the control is resized.
            Loaded += OnThreeKeyBoardLoaded;
            SizeChanged += OnSizeChanged;
            PreviewKeyDownAction += PreviewKeyDownHandler;
            BindThreeKeyEvents();
            BindTraditionalEvents();
            // Settings changes are routed to OnTradeSettingChanged. Dispose removes this handler.
            Jalsavan.Sdk.NotifyCommands.Instance.TradeSettingsChanged += OnTradeSettingChanged;
        }

        private void MakeLossProfitPanel()
        {
            // The stop control starts with the first selected account, or null when nothing is
            // selected.
            unitLossProfit = new StopLossProfitControl(CurrentCode, _accountControl?.GetSelectedAccounts()?.FirstOrDefault());
        }
        private void MakeTradeButtonPanel()
        {
            InitThreeKeyTradeButton();
            InitTraditionalTradeButton();
        }
        private void MakeContractInfoEntry()
        {
            // The contract info control is always created with a height value of 0.
            var actualHeight = 0.0;
            
            unitContractInfo = new ContractInfoControl(CurrentCode, actualHeight);
            unitContractInfo.Accounts = _accountControl?.GetSelectedAccounts();
        }

        /// <summary>
        /// Hides the stop panel when the user hid it, or when the vertical form is 408 or less
        /// tall. Otherwise it shows the panel. For example, vertical at height 400 hides it;
        /// vertical at height 420 with no manual hide shows it.
        /// </summary>
        private void UpdateStopInputs()
        {
            if (_isHiddenStopManually || (IsVerticalForm && this.ActualHeight <= StopShowHiddenWidth))
            {
                ShowOrHiddenStopInputs(false);
                return;
            }

            ShowOrHiddenStopInputs(true);
        }

        /// <summary>
        /// Every gridStop layout defines rows 0–7. In horizontal form, row 7 is reset to the 16*
        /// weight it had when the layout was built.
        /// </summary>
        private void UpdateDynamicTrackShow()
        {
            if (!IsVerticalForm)
            {
                gridStop.RowDefinitions[7].Height = new GridLength(16, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Contract and position details are refreshed only while at least one trade caller exists
        /// (logged in). Otherwise they are cleared.
        /// </summary>
        private void UpdateContractInfo()
        {
            if (TradeCallerManager.GetTradeCallersCount() > 0)
            {
                unitContractInfo.RefreshData();
            }
            else
            {
                unitContractInfo.ClearData();
            }
        }

        // 合约变化后更新界面.
        private void CodeChangedUpdate()
        {
            // The new code goes to every dependent child first, because the recompute steps below
            // read those children. UpdateInputVolume is not awaited, so the volume may change
            // after the labels are drawn.
            unitContractInfo.CurrentCode = CurrentCode;
            unitLossProfit.CurrentCode = CurrentCode;
            inputPrice.CurrentCode = CurrentCode;
            inputVolume.CurrentCode = CurrentCode;
            UpdateInputPrice();
            UpdateInputVolume();
            UpdatePriceSelectTip();
            UpdateTradeButtonPosition();
            UpdateTraditionalTradeButtonShowMark();
            UpdateTradeButtonShowPrice();
            UpdateCloseBtn();
        }

        private void UpdateInputPrice()
        {
            // The default-price setting key depends on the product class. A bad code falls back to
            // the futures key.
            var key = ConfigureKeys.GetDefaultOrderPrice(CurrentCode.IsBad ? ProductClass.Future : CurrentCode.ProductClass);
            var defaultPrice = SettingManager.Instance.GetValue(key, "true", true);
            // The stored value "对价" is shown as "对手价". Any other stored value, numeric or keyword,
            // is put into the box as is.
            inputPrice.Text = defaultPrice.Equals("对价") ? "对手价" : defaultPrice;
        }

        /// <summary>
        /// Returns early when the code is bad or no account is selected, but the finally block
        /// still runs. Any volume text that is not an integer becomes "1". For example, empty text
        /// becomes "1", and a looked-up default of 3 becomes "3".
        /// </summary>
        private async Task UpdateInputVolume()
        {
            try
            {
                if (CurrentCode.IsBad)
                    return;

                if (_accountControl?.SelectedAccount != null)
                {
                    var defaultVolume = await TradeHelper.GetDefaultVolume(CurrentCode, _accountControl.SelectedAccount);
                    inputVolume.Text = defaultVolume.ToString();
                }
            }
            finally
            {
                // Runs on every exit path, including the early return and a failed lookup, so the
                // volume box never keeps non-integer text.
                if (!int.TryParse(inputVolume.Text, out _))
                {
                    inputVolume.Text = "1";
                }
            }
        }

        /// <summary>
        /// Updates the price box's tip for the product class; it is skipped for a bad code.
        /// </summary>
        private void UpdatePriceSelectTip()
        {
            if (CurrentCode.IsBad)
                return;

            inputPrice.UpdatePriceSelectTipOrderType(CurrentCode.ProductClass);
        }

        /// <summary>
        /// Chooses the price shown on the buy and sell buttons in priority order. The last price is
        /// written first as a fallback. A TAS code with a quoted linked future uses that future's
        /// previous settlement. After that come a numeric price typed in the box, the "超价"
        /// over-price, and finally a quote for the keyword's order type.
        /// </summary>
        private void UpdateTradeButtonShowPrice()
        {
            try
            {
                if (QuoteManager.Instance == null)
                    return;
                // Without a quote for the instrument, the buttons keep whatever they showed
                // before.
                if (!QuoteManager.Instance.GetQuoteInfo(CurrentCode.InstrumentId, out QuoteInfo qi))
                    return;

                btnBuy.ShowPrice = qi.LastPrice;
                btnSell.ShowPrice = qi.LastPrice;

                // For a TAS code whose linked future has a quote, the previous settlement price is
                // shown on both buttons and the method stops here.
                if (CurrentCode.IsTAS() && QuoteManager.Instance.GetQuoteInfo(CurrentCode.GetTASFutureSymbol(), out QuoteInfo qiFuture))
                {
                    btnBuy.ShowPrice = qiFuture.PreSettlementPx;
                    btnSell.ShowPrice = qiFuture.PreSettlementPx;
                    return;
                }

                if (double.TryParse(inputPrice.Text, out double price))
                {
                    btnBuy.ShowPrice = price;
                    btnSell.ShowPrice = price;
                }
                else if (inputPrice.Text.Equals("超价"))
                {
                    btnBuy.ShowPrice = TradeHelper.GetOverPrice(CurrentCode, PosSide.Short);
                    btnSell.ShowPrice = TradeHelper.GetOverPrice(CurrentCode, PosSide.Long);
                }
                else
                {
                    // 计算对价，排队价.
                    var orderType = TradeHelper.GetOrderType(inputPrice.Text);
                    // Any other keyword is mapped to an order type and quoted separately for the
                    // buy and the sell side.
                    QuoteManager.Instance.GetOrderQuote(CurrentCode.InstrumentId, orderType, OrderSide.Buy, out double buyPrice);
                    btnBuy.ShowPrice = buyPrice;
                    QuoteManager.Instance.GetOrderQuote(CurrentCode.InstrumentId, orderType, OrderSide.Sell, out double sellPrice);
                    btnSell.ShowPrice = sellPrice;
                }
            }
            finally
            {
                // The finally block runs on every exit, including the early returns above, so TAS
                // codes get this extra label on both close buttons.
                if (CurrentCode.IsTAS())
                {
                    btnClose.SetExtraContent("TAS结算价");
                    btnCloseShort.SetExtraContent("TAS结算价");
                }
            }
        }

        private void UpdateTraditionalTradeButtonShowMark()
        {
            // Side comes from rbBuy (else sell). Offset comes from rbOpen, then rbClose, else
            // close-today. The same derivation is used by OnTraditionalTradeButtonMouseDown.
            var orderSide = (bool)rbBuy.IsChecked ? OrderSide.Buy : OrderSide.Sell;
            var offset = (bool)rbOpen.IsChecked ? Offset.Open : ((bool)rbClose.IsChecked ? Offset.Close : Offset.CloseToday);

            var instrumentId = CurrentCode.InstrumentId;
            var volumeText = inputVolume.Text;
            // The price is resolved for the chosen side, so a keyword such as "超价" can show
            // different numbers for buy and sell.
            var price = GetRealOpenOrderPrice(orderSide);

            var instrumentContent = instrumentId;
            var volumeContent = volumeText + "手";
            var priceContent = $"@{price}";

            // For example, volume text "2" and a price of 3500 give the texts "2手" and "@3500"
            // under the instrument id.
            tbInstrument.Text = instrumentContent;
            tbVolumn.Text = volumeContent;
            tbOrderPrice.Text = priceContent;

            rbTrade.IsBuy = orderSide == OrderSide.Buy;
            // Vertical form has no room for stackTradeInfo, so the whole summary goes on rbTrade.
            // Horizontal form shows only the side and offset descriptions there, because the
            // summary texts sit beside it.
            if (IsVerticalForm)
            {
                rbTrade.Content = instrumentContent + " " + volumeContent + " " + GetDescription(orderSide) + GetDescription(offset) + " " + priceContent;
            }
            else
            {
                rbTrade.Content = GetDescription(orderSide) + GetDescription(offset);
            }
        }

        /// <summary>
        /// Returns the DescriptionAttribute text of an enum value, or the value's name when it has
        /// no such attribute.
        /// </summary>
        private string GetDescription(System.Enum enumValue)
        {
            var str = enumValue.ToString();
            var fi = enumValue.GetType().GetField(str);
            var attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

            return attributes.Length > 0 ? attributes[0].Description : str;
        }

        private void UpdateCloseBtn()
        {
            // Both close buttons are labelled according to whether the variety and exchange close
            // today's positions first.
            var isTodayFirst = SettingHelpers.GetIsFirstToday(CurrentCode.GetVarietyCode(), CurrentCode.Exchange);
            var text = isTodayFirst ? "（优先平今）" : "（先开先平）";
            btnClose.SetExtraContent(text);
            btnCloseShort.SetExtraContent(text);
        }

        /// <summary>
        /// Builds a caption TextBlock with the smaller font, used for the stop panel headings.
        /// </summary>
        protected TextBlock GetStopMarkTextBlock(string text, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left)
        {
            TextBlock tb = new TextBlock { HorizontalAlignment = horizontalAlignment, VerticalAlignment = VerticalAlignment.Center, Text = text };
            tb.SetResourceReference(Control.FontSizeProperty, Privotec.UI.FontKeys.Smaller);
            return tb;
        }

        /// <summary>
        /// Empties the main grid and the four section grids so a layout method can rebuild them
        /// from scratch. The controls themselves are kept and re-added.
        /// </summary>
        protected void RemoveAllGridChildren()
        {
            var allGrid = new List<Grid> { this.gridMain, this.gridPriceVolume, this.gridStop, this.gridTradeBtn, this.gridContractCondition };
            foreach (var subGrid in allGrid)
            {
                RemoveChildrenFromGrid(subGrid);
            }
        }

        /// <summary>
        /// Clears definitions and children of one grid. A null grid is ignored.
        /// </summary>
        protected void RemoveChildrenFromGrid(Grid grid)
        {
            if (grid == null)
                return;

            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();
            grid.Children.Clear();
        }

        /// <summary>
        /// Shows or hides gridStop and sizes the neighbouring cells. Vertical form uses gridMain
        /// rows 1 (divider) and 2 (stop row); horizontal form uses columns 1 and 2. Showing
        /// restores a 1px divider and the stop max size, and hiding sets both to 0. A layout must
        /// already have been built, since the definitions are indexed directly.
        /// </summary>
        private void ShowOrHiddenStopInputs(bool isShow)
        {
            if (isShow)
            {
                gridStop.Visibility = Visibility.Visible;
                if (IsVerticalForm)
                {
                    gridMain.RowDefinitions[2].MaxHeight = _verticalStopRowMaxHeight;
                    gridMain.RowDefinitions[1].MaxHeight = 1;
                }
                else
                {
                    gridMain.ColumnDefinitions[2].MaxWidth = _horizontalStopColumnMaxWidth;
                    gridMain.ColumnDefinitions[1].MaxWidth = 1;
                }
            }
            else
            {
                gridStop.Visibility = Visibility.Collapsed;
                if (IsVerticalForm)
                {
                    gridMain.RowDefinitions[2].MaxHeight = 0;
                    gridMain.RowDefinitions[1].MaxHeight = 0;
                }
                else
                {
                    gridMain.ColumnDefinitions[2].MaxWidth = 0;
                    gridMain.ColumnDefinitions[1].MaxWidth = 0;
                }
            }
            // Hiding also clears the stop control's entered values.
            if (!isShow && unitLossProfit != null)
            {
                unitLossProfit.ClearData();
            }

            // Showing restores the dynamic-track row weight in horizontal form.
            if (isShow)
                UpdateDynamicTrackShow();
        }
        #endregion

        #region 数据获取.

        /// <summary>
        /// Numeric text is returned as typed. The "超价" keyword uses the position side opposite the
        /// order (a buy prices against Short). Any other text is mapped to an order type and quoted
        /// for the given side.
        /// </summary>
        protected double GetRealOpenOrderPrice(OrderSide orderSide = OrderSide.Buy)
        {
            var code = CurrentCode;
            if (double.TryParse(inputPrice.Text, out double actualPrice))
            {
                return actualPrice;
            }
            else
            {
                var price = 0.0;
                if (inputPrice.Text.Equals("超价"))
                {
                    var posSide = orderSide == OrderSide.Buy ? PosSide.Short : PosSide.Long;
                    price = TradeHelper.GetOverPrice(code, posSide);
                }
                else
                {
                    var orderType = TradeHelper.GetOrderType(inputPrice.Text);
                    // When QuoteManager.Instance is null the call is skipped and the price stays
                    // 0.0.
                    QuoteManager.Instance?.GetOrderQuote(code.InstrumentId, orderType, orderSide, out price);
                }

                return price;
            }
        }

        // 获取当前账户可开最大手数.
        private async Task<int> GetMaxLots()
        {
            var maxLots = 1;
            if (!QuoteManager.Instance.GetQuoteInfo(this.CurrentCode.InstrumentId, out var quoteInfo))
            {
                return maxLots;
            }

            var account = _accountControl.GetSelectedTrader();
            if (account == null)
            {
                return 1;
            }
            
            var margin = await account.GetMargin(this.CurrentCode, quoteInfo.LastPrice, 1);
            var assetInfo = DataCenterManger.AssestCenter.Get(account.BrokerAccount);

            if (assetInfo == null)
            {
                return maxLots;
            }
            maxLots = (int)((assetInfo.Available).Divide(margin.MarginLong));
            return maxLots;
        }
        #endregion
    }
}
