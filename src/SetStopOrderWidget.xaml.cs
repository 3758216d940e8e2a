/*
 * Builds and runs a WPF dialog, laid out in code, that creates or edits a stop order on a futures
 * position. The order is a stop loss, a take profit or a profit spread, chosen by StopType, and is
 * placed for one account or for a trade group. The constructor lays out the controls, applies the
 * stop type and saved settings, and subscribes to quote and position events. A caller then fills
 * the dialog with one of the two LoadData overloads. The symbol selection this triggers runs
 * ChangeSecurity, LoadPosSetting and, through the direction combo, ChangeDirect and
 * InitTriggerPrice. Every input edit ends in UpdatePosProfit, which redraws the expected-profit
 * line and gates the submit button; submitting validates, sends through StopOrderOp and closes the
 * parent window.
 */
using Flight.Base;
using Flight.FutureTrader;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Business;
using Flight.Sdk.Condition;
using Flight.Sdk.CustomLib;
using Flight.Sdk.Models;
using Flight.Trade;
using Flight.TradeCenter;
using Flight.TradeCenter.AccountControl;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCenter.Order;
using Hevo.CompositeControl;
using Hevo.Sdk;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Ths.Sdk;
using Flight.FutureTrader.Query;
using OkButton = Flight.FutureTrader.Controls.OkButton;
using DialogButton = Flight.FutureTrader.Controls.DialogButton;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Widget hosted inside a parent Window that it closes itself. Quote and position events are
    /// attached in the constructor and detached by Close or ManualDispose, so one of those must run
    /// or the singletons keep this instance alive.
    /// </summary>
    public class SetStopOrderWidget : Controls.Widget, IManualDispose
    {
        #region 界面元素

        /// <summary>
        /// The last, upper-limit and lower-limit price labels show a hand cursor because clicking
        /// them copies their text into the trigger price box (see TxtPrice_LeftMouseDown); the
        /// rise-rate label is display only.
        /// </summary>
        private readonly TextBlock txtLastPx = new TextBlock() { Width = 60, VerticalAlignment = VerticalAlignment.Center, Cursor = Cursors.Hand };
        private readonly TextBlock txtUpDownRate = new TextBlock() { Width = 60, VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock txtUpperPx = new TextBlock() { Width = 60, VerticalAlignment = VerticalAlignment.Center, Cursor = Cursors.Hand };
        private readonly TextBlock txtLowerPx = new TextBlock() { Width = 60, VerticalAlignment = VerticalAlignment.Center, Cursor = Cursors.Hand };
        /// <summary>
        /// Filled by UpdatePosDetail with one line per held side of the current symbol.
        /// </summary>
        private readonly TextBlock txtPosDetail = new TextBlock() { FontSize = 12, Text = "" };
        /// <summary>
        /// Its text is replaced by InitStopType with the label matching the stop type.
        /// </summary>
        private readonly TextBlock tbTriggerPx = new TextBlock() { Text = "触发价", VerticalAlignment = VerticalAlignment.Center };
        #endregion

        /// <summary>
        /// Holds the content panel and, as an overlay above it, the symbol drop-down list;
        /// BtnExpand_Click positions the list using coordinates relative to this grid.
        /// </summary>
        private Grid gridMain;
        /// <summary>
        /// Exactly one of txtSecurity and drpSecurity is visible. The plain text is shown when
        /// editing an existing order, and the drop-down is shown when the caller supplies a
        /// position list to choose from.
        /// </summary>
        private TextBlock txtSecurity = null;
        private DropDownButton drpSecurity = null;
        /// <summary>
        /// Each item's content is "InstrumentId name"; BoxSecurity_SelectionChanged takes the first
        /// space-separated token as CurrentSymbol.
        /// </summary>
        private ListBox boxSecurity = null;
        private Border bordBoxSecurity = null;
        /// <summary>
        /// The hosting window: its PreviewMouseDown collapses the symbol list, and Close sets its
        /// DialogResult and closes it.
        /// </summary>
        private Window _parentWin;
        /// <summary>
        /// Items are the close-short or close-long direction strings produced by
        /// GetPosSide(PosSide) and turned back into a PosSide by GetPosSide(string), so both
        /// overloads must stay in step.
        /// </summary>
        private ComboBox cboDirect = null;
        /// <summary>
        /// Shown instead of cboDirect when editing, because the edited order's side cannot change.
        /// </summary>
        private TextBlock tbDirection = null;
        private ComboBox cboExpire = null;
        /// <summary>
        /// Read on submit for every stop type, even ProfitLoss where it is hidden; InitTriggerPrice
        /// still fills it so that parse succeeds.
        /// </summary>
        private FlightDoubleOnlyTextBoxSpin txtTriggerPrice = null;
        private FlightNumberTextBoxSpin txtTriggerVol = null;
        private TextBlock txtProfit = null;
        private Button btnSubimt = null;
        private TextBlock tbOrderType = null;
        private StackPanel panelDynamicTrack;
        private CheckBox ckbDynamicTrack;
        /// <summary>
        /// Its IsEnabled flag doubles as the "dynamic tracking on" switch that several methods
        /// test, and the checkbox handlers are what toggle it.
        /// </summary>
        private FlightDoubleOnlyTextBoxSpin tbTrackUnit;
        /// <summary>
        /// Price spread used only by ProfitLoss orders; ChangeSecurity seeds it from the variety's
        /// stop points.
        /// </summary>
        private FlightDoubleOnlyTextBoxSpin tbProfitUnit;
        /// <summary>
        /// Current stop type; set by the constructor and ChangeStopType through InitStopType, and
        /// copied into new orders on submit.
        /// </summary>
        public StopType StopType = StopType.OpenLoss;
        /// <summary>
        /// Set from the selected list item; every position lookup filters _positionInfos by this
        /// symbol.
        /// </summary>
        public string CurrentSymbol;
        /// <summary>
        /// Looked up in QuerySupport.VarietyInfos by ChangeSecurity and null for unsupported
        /// varieties; its PriceStep, TradeUnit and BidUnit feed the price snapping and profit math.
        /// </summary>
        private VarietyInfo CurrentVariety;
        /// <summary>
        /// Positions the dialog works on, looked up by symbol plus PosSide. It is replaced by
        /// LoadData and by position-update events, while the edit overload appends to it.
        /// </summary>
        private List<PositionInfo> _positionInfos = new List<PositionInfo>();
        /// <summary>
        /// Decides which direction is listed first when both sides of a symbol are held; LoadData
        /// overwrites it from the current position.
        /// </summary>
        private PosSide _defaultPosSide = PosSide.Short;
        #region 初始化

        /// <summary>
        /// InitView must run first because InitStopType and LoadConfig write to the controls it
        /// creates. The four subscriptions below are undone in Close; ManualDispose undoes the
        /// three data ones.
        /// </summary>
        public SetStopOrderWidget(Window parentWin, StopType stopType, BrokerAccount account = null, TradeGroup group = null )
        {
            _parentWin = parentWin;
            StopType = stopType;
            SelectedAccount = account;
            SelectedGroup = group;
            InitView();
            InitStopType(stopType);
            LoadConfig(stopType);
            // The expiry combo's selection handler is attached only once loaded, so the selections
            // made by LoadConfig and UpdateCboExpire during construction send no usage event.
            Loaded += SetStopOrderWidget_Loaded;
            _parentWin.PreviewMouseDown += SetStopOrderWidget_MouseDown;
            QuoteManager.Instance.ReadyDataed += QuoteManger_ReadyDataed;
            DataCenterManger.PositionCenter.PositionProfitUpdated += Instance_PositionProfitUpdated;
            DataCenterManger.PositionCenter.PositionUpdatedNotify += Instance_PositionUpdatedNotify;
        }

        private void SetStopOrderWidget_Loaded(object sender, RoutedEventArgs e)
        {
            cboExpire.SelectionChanged += CboExpire_SelectionChanged;
        }

        /// <summary>
        /// When SelectedGroup is set it takes precedence over SelectedAccount in
        /// GetSelectedAccounts.
        /// </summary>
        public BrokerAccount SelectedAccount;
        public TradeGroup SelectedGroup;
        /// <summary>
        /// Returns an empty list when neither is set, the group's accounts when a group is set,
        /// otherwise a one-element list. A new list is built on every call, and callers use its
        /// Count to tell group mode (more than one) from single-account mode.
        /// </summary>
        List<BrokerAccount> GetSelectedAccounts()
        {
            if (SelectedAccount == null && SelectedGroup == null) { return new List<BrokerAccount>(); }
            if (SelectedGroup != null)
            {
                return TradeAccountManager.GetAccounts(SelectedGroup, true).Select(x => x.BrokerAccount).ToList();
            }
            else
                return new List<BrokerAccount> { SelectedAccount };
        }
        /// <summary>
        /// Ignores updates for accounts outside the selection. Otherwise it rebuilds the working
        /// list from the position center for all selected accounts, and when editing an order
        /// narrows it to the order's symbol on the side derived from OrderSide, the same mapping
        /// LoadPosSetting uses.
        /// </summary>
        private void Instance_PositionUpdatedNotify(BrokerAccount account, List<PositionInfo> positions)
        {
            if (!GetSelectedAccounts().Contains(account)) { return; }
            var temp = DataCenterManger.PositionCenter.Get(GetSelectedAccounts());
            var data = QryPositionHelper.GetPositionCollection(temp);
            if (_stopOrderInfo != null)
            {
                var  poside = _stopOrderInfo.OrderSide == OrderSide.Ask ? PosSide.Short : PosSide.Long;
                data = positions.FindAll(x => x.Symbol == _stopOrderInfo.Symbol && x.PosSide == poside);
            }
            // The closing check and the refresh touch controls, so they are queued on the widget's
            // dispatcher.
            Dispatcher.InvokeAsync(() =>
            {
                // Fewer entries than before means a held side went away. For example, two entries
                // (long and short) dropping to one shows the tip and closes the dialog with a
                // false result; no entries at all does the same.
                if (data.Count == 0||data.Count<_positionInfos.Count)
                {
                    MessageShow.ShowTip("已有合约平仓成交，请先查看", null);
                    Close(false);
                    return;
                }
                _positionInfos = data;
                UpdatePosDetail();
            });
        }
        /// <summary>
        /// Profit figures are copied only when exactly one account is selected, since one account
        /// is needed to match incoming entries. The stored PositionInfo objects are mutated in
        /// place, and the detail text is redrawn only for the symbol on screen.
        /// </summary>
        private void Instance_PositionProfitUpdated(string symbol, List<PositionInfo> infos)
        {
            var accounts = GetSelectedAccounts();
            if (accounts.Count > 1 || accounts.Count == 0)
            { return; }
            var posInfos = _positionInfos.FindAll(a => a.Symbol == symbol);
            if (posInfos.Count == 0) { return; }
            foreach (var posInfo in posInfos)
            {
                // Matches by that single account and by the stored entry's side, so a long and a
                // short entry of the same symbol each pick up their own figures.
                var posInfo1 = infos.Find(x => accounts.First() == x.BrokerAccount && x.PosSide == posInfo.PosSide);
                if (posInfo1 != null)
                {
                    posInfo.DropIncome = posInfo1.DropIncome;
                    posInfo.DropIncomeFloat = posInfo1.DropIncomeFloat;
                }
            }
            if (CurrentSymbol == symbol)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    UpdatePosDetail();
                });
            }
            
        }
        /// <summary>
        /// Builds the whole layout in code: a DockPanel with the button row docked at the bottom
        /// and gridMain filling the rest. The order in which panels are added to panelContent near
        /// the end sets their top-to-bottom order.
        /// </summary>
        private void InitView()
        {
            this.FontSize = 13;
            #region 生成树结构UI
            //生成树结构UI
            var dock = new DockPanel() { LastChildFill = true };
            dock.SetBackgroundKey(BrushKeys.F1);
            var gridButton = new Grid() { Height = 40 };
            var panelContent = new StackPanel();
            panelContent.SetBackgroundKey(BrushKeys.F1);
            dock.AddChildFLight(gridButton, Dock.Bottom);
            gridMain = new Grid();
            gridMain.Children.Add(panelContent);
            dock.Children.Add(gridMain);
            #endregion

            #region 合约
            //代码
            var panelSetCompnent = new StackPanel() { Height = 26, Margin = new Thickness(13, 16, 0, 0), Orientation = Orientation.Horizontal };
            txtSecurity = new TextBlock() { Width = 142, Height = 24, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
            txtSecurity.SetFontSizeKey(FontKeys.Bigger);
            txtSecurity.FontWeight = FontWeights.Bold;
            txtSecurity.SetForegroundKey(BrushKeys.Gray9);
            drpSecurity = new DropDownButton() { BorderThickness = ThickNessHelper.zero, Background = Brushes.Transparent, Width = 156, Height = 24, Padding = new Thickness(0), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
            drpSecurity.SetFontSizeKey(FontKeys.Bigger);
            drpSecurity.SetForegroundKey(BrushKeys.Gray9);
            drpSecurity.FontWeight = FontWeights.Bold;
            drpSecurity.Click += BtnExpand_Click;
            drpSecurity.MouseEnter += DrpSecurity_MouseEnter;
            drpSecurity.MouseLeave += DrpSecurity_MouseLeave;
            //boxSecurity
            boxSecurity = new ListBox() { Width = 132, VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left, MaxHeight = 150 };
            boxSecurity.SelectionChanged += BoxSecurity_SelectionChanged;
            bordBoxSecurity = new Border() { BorderThickness = new Thickness(1), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            bordBoxSecurity.SetBorderBrushKey(BrushKeys.Blue5);
            bordBoxSecurity.Child = boxSecurity;
            bordBoxSecurity.Visibility = Visibility.Collapsed;
            gridMain.Children.Add(bordBoxSecurity);
            Panel.SetZIndex(bordBoxSecurity, 30);
            panelSetCompnent.Children.Add(txtSecurity);
            panelSetCompnent.Children.Add(drpSecurity);
            #endregion

            #region 合约详情UI+持仓详情UI
            //合约详情UI
            var panelQuoteDetail = new StackPanel() { Height = 26, Margin = new Thickness(13, 0, 0, 0), Orientation = Orientation.Horizontal };
            //最新价
            var tbLP = new TextBlock() { Text = "最新价：", VerticalAlignment = VerticalAlignment.Center };
            tbLP.SetForegroundKey(BrushKeys.Gray8);
            // All three clickable price labels share one handler that copies their text into the
            // trigger price box.
            txtLastPx.MouseLeftButtonDown += TxtPrice_LeftMouseDown;

            var tbZF = new TextBlock() { Text = "涨跌幅：", VerticalAlignment = VerticalAlignment.Center };
            tbZF.SetForegroundKey(BrushKeys.Gray8);

            var tbZT = new TextBlock() { Text = "涨停：", VerticalAlignment = VerticalAlignment.Center };
            tbZT.SetForegroundKey(BrushKeys.Gray8);
            txtUpperPx.SetForegroundKey(BrushKeys.DataRise);
            txtUpperPx.MouseLeftButtonDown += TxtPrice_LeftMouseDown;

            var tbDT = new TextBlock() { Text = "跌停：", VerticalAlignment = VerticalAlignment.Center };
            tbDT.SetForegroundKey(BrushKeys.Gray8);
            txtLowerPx.SetForegroundKey(BrushKeys.DataFall);
            txtLowerPx.MouseLeftButtonDown += TxtPrice_LeftMouseDown;

            panelQuoteDetail.Children.Add(tbLP);
            panelQuoteDetail.Children.Add(txtLastPx);
            panelQuoteDetail.Children.Add(tbZF);
            panelQuoteDetail.Children.Add(txtUpDownRate);
            panelQuoteDetail.Children.Add(tbZT);
            panelQuoteDetail.Children.Add(txtUpperPx);
            panelQuoteDetail.Children.Add(tbDT);
            panelQuoteDetail.Children.Add(txtLowerPx);

            //持仓详情UI
            var tbHoldText = new TextBlock() { Text = "持仓详情：", Margin = new Thickness(13, 20, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
            tbHoldText.SetFontSizeKey(FontKeys.Normal);
            tbHoldText.SetForegroundKey(BrushKeys.Gray10);
            tbHoldText.FontWeight = FontWeights.Bold;

            var panelHoldDetail = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(13, 6, 0, 0) };
            txtPosDetail.FontSize = 12;
            panelHoldDetail.Children.Add(txtPosDetail);

            #region 触发方式
            //触发方式UI
            var tbCkm = new TextBlock() { Text = "触发条件：", Margin = new Thickness(13, 20, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
            tbCkm.SetFontSizeKey(FontKeys.Normal);
            tbCkm.SetForegroundKey(BrushKeys.Gray10);
            tbCkm.FontWeight = FontWeights.Bold;

            var panelTypeContent = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(13, 6, 0, 0) };
            //面板1：最新价 方向 价格
            tbTriggerPx.SetForegroundKey(BrushKeys.Gray9);
            tbTriggerPx.Margin = new Thickness(0, 0, 5, 0);
            // Negative input is refused, and OnTriggerPriceValidateRule checks the price step and
            // which side of the latest price the trigger lies on.
            txtTriggerPrice = new FlightDoubleOnlyTextBoxSpin() { Width = 80, Height = 24, SupportNegative=false};
            txtTriggerPrice.ValueChanged += TxtTriggerPrice_ValueChanged;
            txtTriggerPrice.SetValidateRule(OnTriggerPriceValidateRule);
            txtTriggerPrice.LostKeyboardFocus+= TxtTriggerPrice_LostKeyboardFocus;
            tbProfitUnit = new FlightDoubleOnlyTextBoxSpin() { Width = 80, Height = 24, Visibility = Visibility.Collapsed ,SupportNegative=false};
            tbProfitUnit.Text = "0";
            tbProfitUnit.ValueChanged += TbProfitUnit_ValueChanged;
            // The symbol is read through a lambda, so the rule always validates against the symbol
            // selected at the time it runs, not the one at construction.
            tbProfitUnit.SetValidateRule(TextBoxContentValidateHelper.GetPriceDiffValidateRule("盈利价差", () => new Code_F(CurrentSymbol)));
            txtProfit = new TextBlock() { Text = "", Margin = new Thickness(5, 0, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };

            panelTypeContent.Children.Add(tbTriggerPx);
            panelTypeContent.Children.Add(txtTriggerPrice);
            panelTypeContent.Children.Add(tbProfitUnit);
            panelTypeContent.Children.Add(txtProfit);

            //动态追踪
            panelDynamicTrack = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(13, 6, 0, 0), Height = 30 };
            ckbDynamicTrack = new CheckBox() { Content = "动态追踪，价格回撤幅度", VerticalAlignment = VerticalAlignment.Center };
            ckbDynamicTrack.Checked += CkbDynamicTrack_Checked;
            ckbDynamicTrack.Unchecked += CkbDynamicTrack_Unchecked;
            // Disabled until the dynamic-tracking checkbox is ticked; its value is a price
            // distance that TbTrackUnit_ValueChanged applies to the latest price.
            tbTrackUnit = new FlightDoubleOnlyTextBoxSpin() { Width = 70, Height = 24, Margin = new Thickness(5, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center ,IsEnabled=false,SupportNegative=false};
            tbTrackUnit.ValueChanged += TbTrackUnit_ValueChanged;
            tbTrackUnit.SetValidateRule(TextBoxContentValidateHelper.GetPriceDiffValidateRule("回撤价位",()=>new Code_F(CurrentSymbol)));
            tbTrackUnit.LostKeyboardFocus += TbTrackUnit_LostKeyboardFocus;
            var textBlock27 = new TextBlock() { Text = "元", VerticalAlignment = VerticalAlignment.Center };
            panelDynamicTrack.Children.Add(ckbDynamicTrack);
            panelDynamicTrack.Children.Add(tbTrackUnit);
            panelDynamicTrack.Children.Add(textBlock27);
            #endregion
            #endregion
            #region 委托设置UI
            //委托设置UI
            var tbEntrust = new TextBlock() { Text = "委托设置：", Margin = new Thickness(13, 20, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
            tbEntrust.SetFontSizeKey(FontKeys.Normal);
            tbEntrust.SetForegroundKey(BrushKeys.Gray10);
            tbEntrust.FontWeight = FontWeights.Bold;

            var panelEntrustContent = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(13, 6, 0, 0), Height = 24 };

            var tbDirect = new TextBlock() { Text = "方向：", VerticalAlignment = VerticalAlignment.Center };
            tbDirect.SetForegroundKey(BrushKeys.Gray8);
            cboDirect = new ComboBox() { Width = 72, Height = 24, Margin = new Thickness(0, 0, 10, 0), VerticalContentAlignment = VerticalAlignment.Center };
            cboDirect.SelectionChanged += CboDirect_SelectionChanged;

            tbDirection = new TextBlock() { Text = "平空仓", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 20, 0) };
            tbDirection.SetForegroundKey(BrushKeys.Gray9);
            tbDirection.Visibility = Visibility.Collapsed;


            var tbVol = new TextBlock() { Text = "手数：", VerticalAlignment = VerticalAlignment.Center };
            tbVol.SetForegroundKey(BrushKeys.Gray8);
            // Changes recompute the profit preview; OnTriggerVolumeValidateRule caps the value at
            // the held position.
            txtTriggerVol = new FlightNumberTextBoxSpin() { IsShowPopup = false, Width = 55, Height = 24, Margin = new Thickness(0, 0, 20, 0) };
            txtTriggerVol.ValueChanged += TxtVol_ValueChanged;
            txtTriggerVol.SetValidateRule(OnTriggerVolumeValidateRule);
            txtTriggerVol.LostKeyboardFocus += TxtTriggerVol_LostKeyboardFocus;

            var tbOT = new TextBlock() { Text = "委托价：", VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
            tbOT.SetForegroundKey(BrushKeys.Gray8);
            // Its text is the description of an OrderType and is converted back with
            // CondiOrderData.GetOrderType on submit, so it must stay a text that conversion
            // recognises.
            tbOrderType = new TextBlock() { Text = "对手价", Margin = new Thickness(0, 0, 20, 0), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
            tbOrderType.SetForegroundKey(BrushKeys.Gray9);

            var tbValidity = new TextBlock() { Text = "有效期限：", VerticalAlignment = VerticalAlignment.Center };
            tbValidity.SetForegroundKey(BrushKeys.Gray8);
            cboExpire = new ComboBox() { Width = 120, Height = 24, VerticalContentAlignment = VerticalAlignment.Center };
            // UpdateCboExpire selects among these items by comparing each item's ToString with a
            // stored valid-days string.
            cboExpire.ItemsSource = CondiOrderData.GetValidDaysItems();

            panelEntrustContent.Children.Add(tbDirect);
            panelEntrustContent.Children.Add(cboDirect);
            panelEntrustContent.Children.Add(tbDirection);
            panelEntrustContent.Children.Add(tbVol);
            panelEntrustContent.Children.Add(txtTriggerVol);
            panelEntrustContent.Children.Add(tbOT);
            panelEntrustContent.Children.Add(tbOrderType);
            panelEntrustContent.Children.Add(tbValidity);
            panelEntrustContent.Children.Add(cboExpire);
            #endregion
            panelContent.Children.Add(panelSetCompnent);
            panelContent.Children.Add(panelQuoteDetail);
            panelContent.Children.Add(tbHoldText);
            panelContent.Children.Add(panelHoldDetail);
            panelContent.Children.Add(tbCkm);
            panelContent.Children.Add(panelTypeContent);
            panelContent.Children.Add(panelDynamicTrack);
            panelContent.Children.Add(tbEntrust);
            panelContent.Children.Add(panelEntrustContent);

            //确定取消按钮
            btnSubimt = new OkButton() { IsDefault=false,Content = "创建", Width = 80, Height = 28, Margin = new Thickness(0, 0, 100, 0), VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Right };
            btnSubimt.Click += BtnSubimt_Click;
            var btnCancel = new DialogButton() { Content = "取消", Width = 80, Height = 28, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Right };
            btnCancel.Click += BtnCancel_Click;
            gridButton.Children.Add(btnSubimt);
            gridButton.Children.Add(btnCancel);

            Content = dock;
        }
        #endregion
        /// <summary>
        /// This and the three focus-loss handlers below only report a usage event through
        /// CbasCenter, each tagged with a path of labels naming the field.
        /// </summary>
        private void CboExpire_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CbasCenter.SendCbas(4096, FKeyInput.Select, FMouseInput.None, new string[] { "损盈单", "有效期限" ,"设置"});
        }
        private void TxtTriggerVol_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CbasCenter.SendCbas(4096, FKeyInput.Select, FMouseInput.None, new string[] { "损盈单", "委托手数", "设置" });
        }
        private void TbTrackUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CbasCenter.SendCbas(4096, FKeyInput.Select, FMouseInput.None, new string[] { "损盈单", "回撤幅度", "设置" });
        }
        private void TxtTriggerPrice_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CbasCenter.SendCbas(4096, FKeyInput.Select, FMouseInput.None, new string[] { "损盈单", "触发价", "设置" });
        }
        #region 初始化配置
        /// <summary>
        /// Source of the saved defaults read by LoadConfig and LoadOrderType.
        /// </summary>
        SettingManager setManager = SettingManager.Instance;
        /// <summary>
        /// The expiry setting defaults to the one-day text from CondiOrderData.GetValidDay(1) when
        /// nothing is stored.
        /// </summary>
        private void LoadConfig(StopType stopType)
        {
            var validDays = setManager.GetValue(ConfigureKeys.StopValidCount, CondiOrderData.GetValidDay(1));
            UpdateCboExpire(validDays);
            LoadOrderType(stopType);
        }

        /// <summary>
        /// ProfitLoss reads its own stored price type and the other types share one key; both
        /// default to the counterparty price text. A stored ConditionLast is shown as Limit for a
        /// single account that TradeHelper says cannot take condition orders. With a group,
        /// SelectedAccount is null and the check is skipped.
        /// </summary>
        private void LoadOrderType(StopType stopType)
        {
            var temp = setManager.GetValue(ConfigureKeys.StopOrderPriceType, "对手价");
            if (stopType == StopType.ProfitLoss)
            {
                temp = setManager.GetValue(ConfigureKeys.StopProfitPriceType, "对手价");
            }
            var orderTypeTemp = CondiOrderData.GetOrderType(temp);
            if (orderTypeTemp == OrderType.ConditionLast && SelectedAccount != null && !TradeHelper.SupportCondiOrder(SelectedAccount))
            {
                orderTypeTemp = OrderType.Limit;
            }

            tbOrderType.Text = orderTypeTemp.GetEnumDescription();
        }
        #endregion

        //动态追踪
        private void CkbDynamicTrack_Unchecked(object sender, RoutedEventArgs e)
        {
            tbTrackUnit.IsEnabled = false;
            txtTriggerPrice.IsEnabled = true;
            UpdatePosProfit();
            CbasCenter.SendCbas(4096, FKeyInput.Select, FMouseInput.None, new string[] { "损盈单", "动态追踪", "取消勾选" });
        }
        //动态追踪
        private void CkbDynamicTrack_Checked(object sender, RoutedEventArgs e)
        {
            tbTrackUnit.IsEnabled = true;
            txtTriggerPrice.IsEnabled = false;
            if (double.TryParse(tbTrackUnit.Text, out double priceUnit))
            {
                TbTrackUnit_ValueChanged(priceUnit);
                UpdatePosProfit();
                tbTrackUnit.InvokeValidateRule();
            }
            CbasCenter.SendCbas(4096, FKeyInput.Select, FMouseInput.None, new string[] { "损盈单", "动态追踪", "勾选" });
        }
        //动态追踪
        private void TbTrackUnit_ValueChanged(double priceUnit)
        {
            if (StopType != StopType.OpenLoss) { return; }
            if (!tbTrackUnit.IsEnabled) { return; }
            if (QuoteManager.Instance.GetQuoteInfo(CurrentSymbol, out QuoteInfo quoteInfo))
            {
                var price = !double.IsNaN(quoteInfo.LastPrice) ? quoteInfo.LastPrice : quoteInfo.PreClosePx;
                var trigMethod = GetPosSide(cboDirect.SelectedItem.ToString()) == PosSide.Long ? -1 : 1;
                txtTriggerPrice.Text = (price + trigMethod * priceUnit).ToString();
            }
        }

        /// <summary>
        /// "--" and other non-numeric label text fail the parse and are ignored, as are clicks
        /// while the trigger box is disabled by tracking.
        /// </summary>
        private void TxtPrice_LeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            var text = sender as TextBlock;
            if (text == null) { return; }
            if (double.TryParse(text.Text, out double text1) && txtTriggerPrice.IsEnabled)
            {
                txtTriggerPrice.Text = text.Text;
            }
        }
        #region +乐
        /// <summary>
        /// New-order entry point. Null or empty input leaves the dialog untouched. Each distinct
        /// symbol becomes a list item, and the item whose InstrumentId equals currentPos.Symbol is
        /// preselected, else the first. Setting SelectedIndex after Clear fires
        /// BoxSecurity_SelectionChanged, which runs the whole ChangeSecurity chain.
        /// </summary>
        public void LoadData(List<PositionInfo> positions, PositionInfo currentPos)
        {
            if (positions == null || positions.Count == 0) { return; }
            _positionInfos = QryPositionHelper.GetPositionCollection(positions);
            var symbols = positions.Select(x => x.Symbol).Distinct().ToList();
            if (currentPos != null)
            {
                _defaultPosSide = currentPos.PosSide;
            }
            boxSecurity.Items.Clear();
            int currentIndex = 0;
            for (int i = 0; i < symbols.Count; i++)
            {
                Code_F code = new Code_F(symbols[i]);
                string content = $"{code.InstrumentId} {code.GetChineseName()}";
                ListBoxItem listBoxItem = new ListBoxItem() { Content = content };
                boxSecurity.Items.Add(listBoxItem);
                if (currentPos != null && code.InstrumentId == currentPos.Symbol)
                {
                    currentIndex = i;
                }
            }
            boxSecurity.SelectedIndex = currentIndex;
            txtSecurity.Visibility = Visibility.Collapsed;
            drpSecurity.Visibility = Visibility.Visible;

        }
        //条件单修改
        StopOrderInfo _stopOrderInfo;
        /// <summary>
        /// Edit entry point. _stopOrderInfo is set before the list item is selected, because that
        /// selection runs ChangeSecurity, whose direction and trigger steps must already see edit
        /// mode.
        /// </summary>
        public void LoadData(StopOrderInfo stopOrder, PositionInfo currentPos)
        {
            tbOrderType.Text = stopOrder.OrderType.GetEnumDescription();
            btnSubimt.Content = "修改";

            _stopOrderInfo = stopOrder;
            if (currentPos != null)
            {
                _positionInfos.Add(currentPos);
            }

            // An order with no account ID but a parent ID is taken as a group order. Its group is
            // found through the parent order's GroupID; when the parent or group is not found it
            // falls back to the order's own account.
            if (string.IsNullOrEmpty(stopOrder.BrokerAccount?.AccountID) && !string.IsNullOrEmpty(stopOrder.ParentOrderID))
            {
                var parentOrder = MultiCondiOrderManager.GetParentOrderByID(stopOrder.ParentOrderID);
                if (parentOrder != null)
                {
                    var gp = TradeGroupManager.Groups.Find(x => x.GroupID == parentOrder.GroupID);
                    if (gp != null)
                        SelectedGroup = gp;
                    else
                        SelectedAccount = stopOrder.BrokerAccount;
                }
                else
                    SelectedAccount = stopOrder.BrokerAccount;
            }
            else
                SelectedAccount = stopOrder.BrokerAccount;



            var codeInfoTemp = new Code_F(stopOrder.Symbol);
            string content = $"{codeInfoTemp.InstrumentId} {codeInfoTemp.GetChineseName()}";
            txtSecurity.Text = content;
            txtSecurity.Visibility = Visibility.Visible;
            drpSecurity.Visibility = Visibility.Collapsed;
            cboDirect.Visibility = Visibility.Collapsed;
            tbDirection.Visibility = Visibility.Visible;
            ListBoxItem listBoxItem = new ListBoxItem() { Content = content };
            boxSecurity.Items.Add(listBoxItem);
            // Selecting the single item runs ChangeSecurity, which writes default tracking and
            // spread values; the restores below come after it so the order's saved values
            // overwrite those defaults.
            boxSecurity.SelectedIndex = 0;

            UpdateCboExpire(CondiOrderData.GetValidDay(stopOrder.ValidDays));

            // A non-zero DynamicTrackUnit means tracking for OpenLoss orders and the price spread
            // for ProfitLoss orders.
            if (stopOrder.StopType == StopType.OpenLoss && stopOrder.DynamicTrackUnit != 0)
            {
                ckbDynamicTrack.IsChecked = true;
                tbTrackUnit.Text = stopOrder.DynamicTrackUnit.ToString();
            }
            if (stopOrder.StopType == StopType.ProfitLoss && stopOrder.DynamicTrackUnit != 0)
            {
                tbProfitUnit.Text = stopOrder.DynamicTrackUnit.ToString();
            }
        }


        /// <summary>
        /// Selects the item whose text equals validDays. When none matches, the last item is
        /// selected instead, so an unknown stored value still leaves a selection that submit can
        /// read.
        /// </summary>
        private void UpdateCboExpire(string validDays)
        {
            cboExpire.SelectedIndex = -1;
            for (int i = 0; i < cboExpire.Items.Count; i++)
            {
                string text = cboExpire.Items[i].ToString();
                if (text == validDays)
                {
                    cboExpire.SelectedIndex = i;
                    break;
                }
            }
            if (cboExpire.SelectedIndex < 0)
            {
                cboExpire.SelectedIndex = cboExpire.Items.Count - 1;
            }
        }

        //修改类型：新建的时候用
        private void InitStopType(StopType stopType)
        {
            StopType = stopType;
            if (StopType == StopType.OpenLoss)
            {
                tbTriggerPx.Text = "止损触发价";
                panelDynamicTrack.Visibility = Visibility.Visible;
                txtTriggerPrice.Visibility = Visibility.Visible;
                tbProfitUnit.Visibility = Visibility.Collapsed;
                //触发价是否可编辑：当动态追踪未被选中时，可编辑
                txtTriggerPrice.IsEnabled = !tbTrackUnit.IsEnabled;
            }
            else if (StopType == StopType.CloseProfit)
            {
                tbTriggerPx.Text = "止盈触发价";
                panelDynamicTrack.Visibility = Visibility.Collapsed;
                txtTriggerPrice.Visibility = Visibility.Visible;
                tbProfitUnit.Visibility = Visibility.Collapsed;
                txtTriggerPrice.IsEnabled = true;
            }
            else if (StopType == StopType.ProfitLoss)
            {
                tbTriggerPx.Text = "盈利价差";
                panelDynamicTrack.Visibility = Visibility.Collapsed;
                txtTriggerPrice.Visibility = Visibility.Collapsed;
                tbProfitUnit.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The order matters: visibility first, then the direction list is rebuilt, which fires
        /// ChangeDirect. Then come the order-type text and a fresh trigger price for the new type,
        /// and last a revalidation of every box.
        /// </summary>
        public void ChangeStopType(StopType stopType)
        {
            InitStopType(stopType);
            LoadPosSetting();
            LoadOrderType(stopType);
            InitTriggerPrice();
            ValidateTextBoxContent();
        }

        /// <summary>
        /// This and the next two handlers route every edit of price, volume or spread into the
        /// profit preview.
        /// </summary>
        private void TxtTriggerPrice_ValueChanged(double obj)
        {
            UpdatePosProfit();
        }

        private void TxtVol_ValueChanged(int obj)
        {
            UpdatePosProfit();
        }

        private void TbProfitUnit_ValueChanged(double obj)
        {
            UpdatePosProfit();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }


        /// <summary>
        /// The handlers are detached before closing so no event arrives at a closed dialog. Setting
        /// DialogResult and closing share one try block, so an exception from the first skips the
        /// second; either exception is only logged.
        /// </summary>
        public void Close(bool? dialogResult)
        {
            _parentWin.PreviewMouseDown -= SetStopOrderWidget_MouseDown;
            QuoteManager.Instance.ReadyDataed -= QuoteManger_ReadyDataed;
            DataCenterManger.PositionCenter.PositionProfitUpdated -= Instance_PositionProfitUpdated;
            DataCenterManger.PositionCenter.PositionUpdatedNotify -= Instance_PositionUpdatedNotify;
            try
            {
                _parentWin.DialogResult = dialogResult;
                _parentWin.Close();
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Submission path. It parses and checks the trigger price and volume, verifies the
        /// symbol's variety and price step, builds a new order or updates the edited one, and
        /// applies tracking or spread settings. It rejects an immediately triggering plain order,
        /// then awaits Submit.
        /// </summary>
        private async void BtnSubimt_Click(object sender, RoutedEventArgs e)
        {
            PosSide posSide = GetPosSide(cboDirect.SelectedItem.ToString());
            //输入检测
            if (!Extension.ValidAsDouble(txtTriggerPrice.Text, out double triggerPrice))
            {
                MessageShow.ShowTip("触发价格错误",_parentWin);
                return;
            }
            if (!int.TryParse(txtTriggerVol.Text, out int tirggerVol))
            {
                MessageShow.ShowTip("手数输入错误", _parentWin);
                return;
            }
            if (tirggerVol == 0)
            {
                MessageShow.ShowTip("手数不可为0", _parentWin);
                return;
            }
            //判断条件：输入价格是否符合最小变动价位
            Code_F codeF = new Code_F(CurrentSymbol);
            if(!QuerySupport.VarietyInfos.TryGetValue(codeF.GetVarietyCode(),out VarietyInfo varietyInfo) )
            {
                MessageShow.ShowTip("止盈止损不支持的合约："+CurrentSymbol);
                return;
            }
            // Decimal arithmetic keeps the remainder exact. With step 0.2, a price of 3500.4
            // leaves 0 and passes, while 3500.5 with step 1 leaves 0.5 and is rejected.
            if ((decimal)triggerPrice % (decimal)varietyInfo.PriceStep != 0)
            {
                MessageShow.ShowTip("价格输入有误：不符合最小变动价位");
                return;
            }
            int validDay = CondiOrderData.GetValidDay(cboExpire.SelectedItem.ToString());
            var orderType = CondiOrderData.GetOrderType(tbOrderType.Text);
            // In edit mode this is the same object as _stopOrderInfo, so the assignments below
            // change the stored order in place. Side, symbol and order type of an edited order are
            // kept as they were.
            var stopOrder = _stopOrderInfo;
            if (_stopOrderInfo == null)
            {
                stopOrder = new StopOrderInfo
                {
                    Symbol = CurrentSymbol,
                    Exchange = _positionInfos.Find(x => x.Symbol == CurrentSymbol).Exchange,
                    OrderSide = posSide == PosSide.Long ? OrderSide.Ask : OrderSide.Bid,
                    TriggerPx = triggerPrice,
                    Volume = tirggerVol,
                    StopType = StopType,
                    ValidDays = validDay,
                    OrderType = orderType
                };
            }
            else
            {
                stopOrder.TriggerPx = triggerPrice;
                stopOrder.Volume = tirggerVol;
                stopOrder.ValidDays = validDay;
            }
            //动态追踪单
            if (StopType == StopType.OpenLoss && tbTrackUnit.IsEnabled && tbTrackUnit.Text != "0")
            {
                if (string.IsNullOrWhiteSpace(tbTrackUnit.Text))
                {
                    MessageShow.ShowTip("请输入回撤价位");
                    return; 
                }
                stopOrder.DynamicTrackUnit = Convert.ToDouble(tbTrackUnit.Text);
            }
            //盈利价差单
            else if (StopType == StopType.ProfitLoss && tbProfitUnit.Visibility == Visibility.Visible && tbProfitUnit.Text != "0")
            {
                if (string.IsNullOrWhiteSpace(tbProfitUnit.Text))
                {
                    MessageShow.ShowTip("请输入盈利价差");
                    return;
                }
                stopOrder.DynamicTrackUnit = Convert.ToDouble(tbProfitUnit.Text);
                var post = _positionInfos.Find(x => x.Symbol == CurrentSymbol && x.PosSide == posSide);
                if (post != null)
                {
                    // For a profit-spread order, the trigger is the open average plus the spread
                    // for a long and minus it for a short. With an average of 3500 and a spread of
                    // 10, a long gets 3510 and a short gets 3490. The result is then snapped to the
                    // price step for the closing side, and it replaces whatever was typed in the
                    // trigger box. An edited order with no position keeps its trigger.
                    var highPriceDiff = (posSide == PosSide.Long ? post.OpenAvgPrice + stopOrder.DynamicTrackUnit : post.OpenAvgPrice - stopOrder.DynamicTrackUnit);
                    stopOrder.TriggerPx = Convert.ToDouble(TradeHelper.GetNearestPrice(highPriceDiff
                                                , CurrentVariety.PriceStep, stopOrder.OrderSide));
                }
            }
            else
            {
                stopOrder.DynamicTrackUnit = 0;
            }
            // The immediate-trigger check runs only for plain orders, since tracking and spread
            // orders get their trigger from other inputs. It tests the typed trigger price, not
            // stopOrder.TriggerPx.
            if(stopOrder.DynamicTrackUnit==0&&CanTriggerNow(CurrentSymbol, posSide, triggerPrice))
            {
                MessageShow.ShowTip("当前价格已满足触发条件，请重新设置触发方式",_parentWin);
                return; 
            }
            //新建单、修改单
            btnSubimt.IsEnabled = false;
            await Submit(stopOrder, _stopOrderInfo==null);
            btnSubimt.IsEnabled = true;

            CbasCenter.SendCbas(53, FKeyInput.Select, FMouseInput.None, new string[] { "云" + stopOrder.StopType.GetEnumDescription() + "单" ,"创建" });
        }

        /// <summary>
        /// 达到平仓价格时条件单自动触发   满足触发条件
        /// </summary>
        private bool CanTriggerNow(string symbol, PosSide posSide, double triggerPx)
        {
            if (!QuoteManager.Instance.GetQuoteInfo(symbol, out QuoteInfo quoteInformation))
            {
                return false;
            }
            if (double.IsNaN(quoteInformation.LastPrice))
            {
                return false;
            }
            if (StopType == StopType.OpenLoss)
            {
                if (posSide == PosSide.Long && triggerPx >= quoteInformation.LastPrice) { return true; }

                if (posSide == PosSide.Short && triggerPx <= quoteInformation.LastPrice) { return true; }
            }
            else if (StopType == StopType.CloseProfit)
            {
                if (posSide == PosSide.Long && triggerPx <= quoteInformation.LastPrice) { return true; }

                if (posSide == PosSide.Short && triggerPx >= quoteInformation.LastPrice) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Returns false without a message when no accounts are selected. In group mode each
        /// account gets a deep copy with volume scaled by TradeGroupManager.GetOrderQuantity, all
        /// under one parent order. resultInfo is overwritten on every call, so the check at the end
        /// sees only the last call's result.
        /// </summary>
        private async Task<bool> Submit(StopOrderInfo stopOrder, bool isCreate)
        {
            ResultInfo resultInfo = new ResultInfo();
            if (GetSelectedAccounts().Count == 0) { return false; }
            if (SelectedGroup != null)
            {
                if (isCreate)
                {
                    ParentOrder parentOrder = new ParentOrder { GroupID = SelectedGroup?.GroupID };
                    foreach (var account in GetSelectedAccounts())
                    {
                        var tempStopOrder = stopOrder.DeepCopy();
                        tempStopOrder.Volume = TradeGroupManager.GetOrderQuantity(parentOrder.GroupID, tempStopOrder.Volume, account);
                        resultInfo = await StopOrderOp.Create(account, tempStopOrder, parentOrder);
                    }

                }
                else
                {
                    // Group edits go through the parent's child order IDs; children with no valid
                    // order are passed over, and each copy takes the child's StopID and account.
                    var parentOrder = MultiCondiOrderManager.GetParentOrderByID(stopOrder.ParentOrderID);
                    if (parentOrder == null) { return false; }
                    foreach (var stopid in parentOrder.ChildOrderIDs.Values)
                    {
                        StopOrderInfo temporder = StopOrderOp.GetValidOrder(stopid);
                        if (temporder != null)
                        {
                            var tempStopOrder = stopOrder.DeepCopy();
                            tempStopOrder.Volume = TradeGroupManager.GetOrderQuantity(parentOrder.GroupID, tempStopOrder.Volume, temporder.BrokerAccount);
                            tempStopOrder.StopID = stopid;
                            resultInfo = await StopOrderOp.Modify(temporder.BrokerAccount, tempStopOrder, parentOrder);
                        }

                    }
                }
            }
            else if (GetSelectedAccounts().Count == 1)
            {
                if (isCreate)
                {
                    resultInfo = await StopOrderOp.Create(GetSelectedAccounts().First(), stopOrder);
                }
                else
                {
                    resultInfo = await StopOrderOp.Modify(GetSelectedAccounts().First(), stopOrder);
                }
            }

            // The failure tip is shown only while the trading main window exists, and the dialog
            // stays open for another try.
            if (resultInfo.IsError)
            {
                if (AppManager.GetInstance().TradeMainWindow != null)
                {
                    MessageShow.ShowTip("云损盈单创建失败：" + resultInfo.ErrorMsg);
                }

                return false;
            }
            // Success notifies listeners of a created stop order and closes the dialog with a true
            // result.
            NotifyCommands.Instance.InvokeOnStopOrderCreated();
            Close(true);
            return true;
        }

       
        #endregion
        /// <summary>
        /// Preview handler on the parent window: it sees every click first and collapses the open
        /// symbol list, unless the click lands on the drop-down button or the list itself.
        /// </summary>
        private void SetStopOrderWidget_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (drpSecurity.IsMouseOver || bordBoxSecurity.IsMouseOver)
            {
                return;
            }
            if (bordBoxSecurity.Visibility == Visibility.Visible)
            {
                bordBoxSecurity.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Toggles the symbol list. The height is 26 per item, capped at MaxHeight: 3 items give 78
        /// and 7 give 182, capped to 150. The list is placed 6 below whichever symbol header is
        /// visible.
        /// </summary>
        private void BtnExpand_Click(object sender, RoutedEventArgs e)
        {
            if (bordBoxSecurity.Visibility == Visibility.Visible)
            {
                bordBoxSecurity.Visibility = Visibility.Collapsed;
                return;
            }
            if (bordBoxSecurity.Visibility == Visibility.Collapsed)
            {
                bordBoxSecurity.Visibility = Visibility.Visible;
                boxSecurity.Width = drpSecurity.Width;
                var count = boxSecurity.Items.Count * 26;
                boxSecurity.Height = count > boxSecurity.MaxHeight ? boxSecurity.MaxHeight : count;
                bordBoxSecurity.Width = boxSecurity.Width;
                bordBoxSecurity.Height = boxSecurity.Height;
                if (txtSecurity.Visibility == Visibility.Visible)
                {
                    var translate = txtSecurity.TranslatePoint(new Point(0, 0), gridMain);
                    bordBoxSecurity.Margin = new Thickness(translate.X, translate.Y + txtSecurity.Height + 6, 0, 0);
                }
                else
                {
                    var translate = drpSecurity.TranslatePoint(new Point(0, 0), gridMain);
                    bordBoxSecurity.Margin = new Thickness(translate.X, translate.Y + drpSecurity.Height + 6, 0, 0);
                }
            }
        }

        /// <summary>
        /// Hover highlight for the drop-down; MouseLeave restores the normal colour.
        /// </summary>
        private void DrpSecurity_MouseEnter(object sender, MouseEventArgs e)
        {
            drpSecurity.SetForegroundKey(BrushKeys.T4);
        }

        private void DrpSecurity_MouseLeave(object sender, MouseEventArgs e)
        {
            drpSecurity.SetForegroundKey(BrushKeys.Gray9);
        }

        /// <summary>
        /// Out-of-range indexes, including the -1 after Items.Clear, are ignored. The header width
        /// is measured from the text at size 16 plus 10, and the drop-down is 14 wider.
        /// CurrentSymbol becomes the text before the first space, and the list is collapsed after
        /// ChangeSecurity runs.
        /// </summary>
        private void BoxSecurity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = boxSecurity.SelectedIndex;
            if (index < 0 || boxSecurity.Items.Count <= index)
            {
                return;
            }
            string content = (boxSecurity.Items[index] as ListBoxItem).Content as string;
            if (string.IsNullOrWhiteSpace(content))
            {
                return;
            }
            txtSecurity.Text = content;
            drpSecurity.Content = content;
            FormattedText formattedText = Helpers.MakeFormattedText(txtSecurity.Text, Brushes.White, 16);
            txtSecurity.Width = formattedText.Width + 10;
            drpSecurity.Width = txtSecurity.Width + 14;
            CurrentSymbol = content.Split(' ')[0];
            ChangeSecurity();
            bordBoxSecurity.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Refresh chain for a new symbol. When the variety is unknown it stops after the tip,
        /// before any step that reads CurrentVariety. Otherwise it updates quotes, position detail
        /// and the direction list, then seeds default distances, recomputes the trigger and
        /// revalidates.
        /// </summary>
        private void ChangeSecurity()
        {
            Code_F code = new Code_F(CurrentSymbol);
            QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out VarietyInfo varietyInfo);
            CurrentVariety = varietyInfo;
            if (CurrentVariety == null)
            {
                MessageShow.ShowTip("止盈止损不支持的合约：" + CurrentSymbol);
                return;
            }
            //5：最新价格/涨跌幅/涨停/跌停
            if (QuoteManager.Instance.GetQuoteInfo(CurrentSymbol, out QuoteInfo quoteInfo))
            {
                UpdateQuoteUI(quoteInfo);
            }
            //6：持仓详情
            UpdatePosDetail();
            //方向
            LoadPosSetting();


            // Stop points of zero or less are raised to 1 before seeding the distance boxes. With
            // step 0.5 and loss points 0, the tracking distance becomes 0.5; with 4 points it
            // becomes 2.
            StopLossOpenOperate.TryGetVarietyStopPoint(code, out int openLossTriggerPoint, out int openProfitTriggerPoint);
            openLossTriggerPoint = openLossTriggerPoint > 0 ? openLossTriggerPoint : 1;
            openProfitTriggerPoint = openProfitTriggerPoint > 0 ? openProfitTriggerPoint : 1;
            tbTrackUnit.Text = (CurrentVariety.PriceStep * openLossTriggerPoint).ToString();
            tbProfitUnit.Text = (CurrentVariety.PriceStep * openProfitTriggerPoint).ToString();

            InitTriggerPrice();
            ValidateTextBoxContent();
        }


        /// <summary>
        /// SelectedIndex is -1 while LoadPosSetting rebuilds the items; those changes are ignored
        /// until a real selection is made.
        /// </summary>
        private void CboDirect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboDirect.SelectedIndex == -1) { return; }
            ChangeDirect(cboDirect.SelectedItem.ToString());
            CbasCenter.SendCbas(4096, FKeyInput.Select, FMouseInput.None, new string[] { "损盈单", "委托方向", cboDirect.SelectedItem.ToString() });
        }

        /// <summary>
        /// For a new order the volume defaults to 1 across several accounts, otherwise to the held
        /// position minus arbitrage position, at least 1: 5 held with 2 arbitrage gives 3, and 2
        /// with 2 gives 1. An edited order keeps its own volume. Trigger, tracking, preview and
        /// validation are then refreshed for the side.
        /// </summary>
        private void ChangeDirect(string direct)
        {
            if (_stopOrderInfo == null)
            {
                var posSide = GetPosSide(direct);
                var positionInfo = _positionInfos.Find(x => x.Symbol == CurrentSymbol && x.PosSide == posSide);
                txtTriggerVol.Text = GetSelectedAccounts().Count>1?"1":Math.Max(1, positionInfo.Position - positionInfo.ArbitragePosition).ToString();
            }
            else
            {
                txtTriggerVol.Text = _stopOrderInfo.Volume.ToString();
            }
            InitTriggerPrice();
            TbTrackUnit_ValueChanged(tbTrackUnit.Text.ToDouble(0));
            UpdatePosProfit();
            ValidateTextBoxContent();
        }

        /// <summary>
        /// First points all three price boxes at the current variety code for formatting. For a new
        /// order the list holds one locked side or both sides with _defaultPosSide first, and with
        /// no position for the symbol it is left empty. For an edit it holds the order's side only.
        /// The final SelectedIndex = 0 fires ChangeDirect.
        /// </summary>
        private void LoadPosSetting()
        {
            Code_F code = new Code_F(CurrentSymbol);
            //修改文本框的格式
            txtTriggerPrice.VarietyCode = code.GetVarietyCode();
            tbTrackUnit.VarietyCode = code.GetVarietyCode();
            tbProfitUnit.VarietyCode = code.GetVarietyCode();
            if (_stopOrderInfo == null)
            {
                var positionInfos = _positionInfos.FindAll(x => x.Symbol == CurrentSymbol);
                cboDirect.Items.Clear();
                if (positionInfos == null || positionInfos.Count == 0) { return; }
                cboDirect.SelectedIndex = -1;
                if (positionInfos.Count == 1)
                {
                    cboDirect.Items.Add(GetPosSide(positionInfos.First().PosSide));
                    cboDirect.IsEnabled = false;
                }
                else if (positionInfos.Count == 2)
                {
                    //持仓方向默认选项
                    cboDirect.Items.Add(GetPosSide(_defaultPosSide));
                    //第二持仓方向选项
                    var tempDirect = _defaultPosSide == PosSide.Short ? PosSide.Long : PosSide.Short;
                    cboDirect.Items.Add(GetPosSide(tempDirect));
                    cboDirect.IsEnabled = true;
                }
            }
            else
            {
                var orderSide = _stopOrderInfo.OrderSide == OrderSide.Ask ? PosSide.Short : PosSide.Long;
                var tempContent = GetPosSide(orderSide);
                cboDirect.Items.Add(tempContent);
                cboDirect.IsEnabled = false;
                tbDirection.Text = tempContent;
            }
            cboDirect.SelectedIndex = 0;
        }

        private string GetPosSide(PosSide posSide)
        {
            return posSide == PosSide.Short ? "平空仓" : "平多仓";
        }

        /// <summary>
        /// Any text other than the close-short text maps to Long.
        /// </summary>
        private PosSide GetPosSide(string msg)
        {
            return msg == "平空仓" ? PosSide.Short : PosSide.Long;
        }

        /// <summary>
        /// While tracking an OpenLoss order, each quote moves the trigger with the latest price
        /// through TbTrackUnit_ValueChanged.
        /// </summary>
        private void UpdateTriggerPxByQuote()
        { 
            //动态追踪,不是静止追踪
            if (StopType == StopType.OpenLoss && tbTrackUnit.IsEnabled)
            {
                TbTrackUnit_ValueChanged(tbTrackUnit.Text.ToDouble(0));
            }
        }

        /// <summary>
        /// Redraws the expected-profit line and decides whether submit is allowed. A zero
        /// ProfitLoss spread or a zero tracking distance disables submit. The other early returns
        /// leave the button as it was.
        /// </summary>
        private void UpdatePosProfit()
        {
            txtProfit.Inlines.Clear();
            if (this.cboDirect.SelectedItem == null || string.IsNullOrEmpty(this.cboDirect.SelectedItem.ToString())) { return; }
            if (!int.TryParse(txtTriggerVol.Text, out int vol)) { return; }
            if (!double.TryParse(txtTriggerPrice.Text, out double triggerPrice)) { return; }
            decimal.TryParse(tbProfitUnit.Text, out decimal priceUnit);
            //止盈止损单盈亏比率
            if (StopType == StopType.ProfitLoss && priceUnit == 0)
            {
                txtProfit.Text = "盈利价差必须大于0";
                btnSubimt.IsEnabled = false;
                return;
            }
            //动态追踪价位点数
            decimal.TryParse(tbTrackUnit.Text, out decimal trackPriceUnit);
            if (StopType == StopType.OpenLoss && tbTrackUnit.IsEnabled && trackPriceUnit == 0)
            {
                btnSubimt.IsEnabled = false;
                return;
            }
            PosSide posSide = GetPosSide(this.cboDirect.SelectedItem.ToString());
            var pos = _positionInfos.Find(x => x.Symbol == CurrentSymbol && x.PosSide == posSide);
            if (pos == null) { return; }
            // A long is closed by an Ask and a short by a Bid, so the average price is passed with
            // that closing side to GetNearestPrice, matching how submit handles prices.
            var stopOrderSide = pos.PosSide == PosSide.Long ? OrderSide.Ask : OrderSide.Bid;
            //开仓均价
            decimal openAvgPirce = TradeHelper.GetNearestPrice(pos.OpenAvgPrice, CurrentVariety.PriceStep, stopOrderSide);
            //预期盈利点数=触发价-开仓均价
            var profitPoint = priceUnit;
            // For ProfitLoss the spread itself is the point value; for other types it is the
            // trigger minus the average price snapped to the price step.
            if (StopType != StopType.ProfitLoss)
                profitPoint = Convert.ToDecimal(triggerPrice) - openAvgPirce;
            //盈亏金额（逐日统计）
            Int64 profit = (Int64)(profitPoint * CurrentVariety.TradeUnit * (decimal)CurrentVariety.BidUnit * vol);
            //盈亏比例
            string profitPorp = pos == null ? "" : (profit / pos.Margin).FormatPercent();
            string profitPorpLoss = pos == null ? "" : (-profit / pos.Margin).FormatPercent();
            if (!QuoteManager.Instance.GetQuoteInfo(CurrentSymbol, out QuoteInfo quoteInfo)) { return; }
            var quotePrice = !double.IsNaN(quoteInfo.LastPrice) ? quoteInfo.LastPrice : quoteInfo.PreClosePx;
            //盈亏提示
            bool canAdded = false;
            #region 覆盖情况
            // canAdded marks a trigger on the wrong side of the latest price for its type; it is
            // set only where no text is added, and at the end it disables submit.
            if (posSide == PosSide.Long)
            {
                if (StopType == StopType.CloseProfit)
                {
                    // Long take profit: a trigger at or above the average shows the gain. A
                    // trigger below the average still shows a loss if it lies above the latest
                    // price; otherwise submit is blocked.
                    if (profitPoint >= 0)
                    {
                        txtProfit.Inlines.Add(new Run() { Text = "价差", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = $"{profitPoint}", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                        txtProfit.Inlines.Add(new Run() { Text = "，预期盈利", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = $"{profit}", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                        txtProfit.Inlines.Add(new Run() { Text = "元，占比", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = profitPorp ?? "", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                    }
                    else if (triggerPrice > quotePrice)
                    {
                        txtProfit.Inlines.Add(new Run() { Text = "预期亏损", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = $"{-profit}", Foreground = Theme.Brushes[BrushKeys.DataFall] });
                        txtProfit.Inlines.Add(new Run() { Text = "元，占比", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = profitPorp ?? "", Foreground = Theme.Brushes[BrushKeys.DataFall] });
                    }
                    else
                        canAdded = true;
                }
                else if (StopType == StopType.OpenLoss)
                {
                    // Long stop loss: a trigger above the average counts as locked-in gain only
                    // when below the latest price, else submit is blocked; at or below the average
                    // it shows the loss.
                    if (profitPoint > 0)
                    {
                        if (triggerPrice < quotePrice)
                        {
                            txtProfit.Inlines.Add(new Run() { Text = "预期盈利", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                            txtProfit.Inlines.Add(new Run() { Text = $"{profit}", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                            txtProfit.Inlines.Add(new Run() { Text = "元，占比", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                            txtProfit.Inlines.Add(new Run() { Text = profitPorp ?? "", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                        }
                        else
                            canAdded = true;
                    }
                    else
                    {
                        txtProfit.Inlines.Add(new Run() { Text = "价差", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = $"{-profitPoint}", Foreground = Theme.Brushes[BrushKeys.DataFall] });
                        txtProfit.Inlines.Add(new Run() { Text = "，预期亏损", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = $"{-profit}", Foreground = Theme.Brushes[BrushKeys.DataFall] });
                        txtProfit.Inlines.Add(new Run() { Text = "元，占比", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = profitPorp ?? "", Foreground = Theme.Brushes[BrushKeys.DataFall] });
                    }
                }
            }
            else
            {
                // For shorts, a positive point value is a loss and a negative one a gain, so signs
                // are flipped and the loss ratio string is used.
                if (StopType == StopType.CloseProfit)
                {
                    if (profitPoint > 0)
                    {
                        if (triggerPrice < quotePrice)
                        {
                            txtProfit.Inlines.Add(new Run() { Text = "预期亏损", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                            txtProfit.Inlines.Add(new Run() { Text = $"{profit}", Foreground = Theme.Brushes[BrushKeys.DataFall] });
                            txtProfit.Inlines.Add(new Run() { Text = "元，占比", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                            txtProfit.Inlines.Add(new Run() { Text = profitPorpLoss ?? "", Foreground = Theme.Brushes[BrushKeys.DataFall] });
                        }
                        else
                            canAdded = true;
                    }
                    else
                    {
                        txtProfit.Inlines.Add(new Run() { Text = "价差", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = $"{-profitPoint}", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                        txtProfit.Inlines.Add(new Run() { Text = "，预期盈利", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = $"{-profit}", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                        txtProfit.Inlines.Add(new Run() { Text = "元，占比", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = profitPorpLoss ?? "", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                    }
                }
                else if (StopType == StopType.OpenLoss)
                {
                    if (profitPoint >= 0)
                    {
                        txtProfit.Inlines.Add(new Run() { Text = "价差", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = $"{profitPoint}", Foreground = Theme.Brushes[BrushKeys.DataFall] });
                        txtProfit.Inlines.Add(new Run() { Text = "，预期亏损", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = $"{profit}", Foreground = Theme.Brushes[BrushKeys.DataFall] });
                        txtProfit.Inlines.Add(new Run() { Text = "元，占比", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = profitPorpLoss ?? "", Foreground = Theme.Brushes[BrushKeys.DataFall] });
                    }
                    else if (triggerPrice > quotePrice)
                    {
                        txtProfit.Inlines.Add(new Run() { Text = "预期盈利", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = $"{-profit}", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                        txtProfit.Inlines.Add(new Run() { Text = "元，占比", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                        txtProfit.Inlines.Add(new Run() { Text = profitPorpLoss ?? "", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                    }
                    else
                        canAdded = true;
                }

            }
            #endregion

            // Nothing was added only in the blocked cases, which then show a zero placeholder
            // line.
            if (txtProfit.Inlines.Count == 0)
            {
                txtProfit.Inlines.Add(new Run() { Text = "价差", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                txtProfit.Inlines.Add(new Run() { Text = "0", Foreground = Theme.Brushes[BrushKeys.DataUnchanged] });
                txtProfit.Inlines.Add(new Run() { Text = "，预期盈利", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                txtProfit.Inlines.Add(new Run() { Text = "0", Foreground = Theme.Brushes[BrushKeys.DataUnchanged] });
                txtProfit.Inlines.Add(new Run() { Text = "元，占比", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                txtProfit.Inlines.Add(new Run() { Text = "0", Foreground = Theme.Brushes[BrushKeys.DataUnchanged] });
            }
            // With tracking on, the trigger follows the market, so no fixed preview is shown.
            if (StopType == StopType.OpenLoss && tbTrackUnit.IsEnabled)
            {
                txtProfit.Inlines.Clear();
            }
            // ProfitLoss always replaces the line with the spread-based gain, whatever the
            // branches above wrote.
            if (StopType == StopType.ProfitLoss)//止盈止损单
            {
                txtProfit.Inlines.Clear();
                txtProfit.Inlines.Add(new Run() { Text = "价差", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                txtProfit.Inlines.Add(new Run() { Text = $"{profitPoint}", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                txtProfit.Inlines.Add(new Run() { Text = "，预期盈利", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                txtProfit.Inlines.Add(new Run() { Text = $"{profit}", Foreground = Theme.Brushes[BrushKeys.DataRise] });
                txtProfit.Inlines.Add(new Run() { Text = "元，占比", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                txtProfit.Inlines.Add(new Run() { Text = profitPorp ?? "", Foreground = Theme.Brushes[BrushKeys.DataRise] });
            }

            btnSubimt.IsEnabled = !canAdded;

        }

        /// <summary>
        /// NaN values show as "--", and prices are rounded to 3 decimals; the last price and rise
        /// rate are coloured by the sign of the rise percent.
        /// </summary>
        private void UpdateQuoteUI(QuoteInfo quoteInformation)
        {
            txtLastPx.Text = double.IsNaN(quoteInformation.LastPrice) ? "--" : Math.Round(quoteInformation.LastPrice, 3).ToString();
            txtLastPx.Foreground = GetBrush(quoteInformation.RisePercent);
            txtUpDownRate.Foreground = GetBrush(quoteInformation.RisePercent);
            txtUpDownRate.Text = double.IsNaN(quoteInformation.RisePercent) ? "--" : quoteInformation.RisePercent.FormatPercent();
            txtUpperPx.Text = double.IsNaN(quoteInformation.UpperLimitPx) ? "--" : Math.Round(quoteInformation.UpperLimitPx, 3).ToString();
            txtLowerPx.Text = double.IsNaN(quoteInformation.LowerLimitPx) ? "--" : Math.Round(quoteInformation.LowerLimitPx, 3).ToString();
        }

        /// <summary>
        /// Writes a long line, then a short line, separated by a newline when both exist. Available
        /// is Position minus Frozen: 5 held with 2 frozen shows 3/5. Each cost goes through
        /// GetNearestPrice with that side's closing side, and profit is shown only when a single
        /// account is selected.
        /// </summary>
        private void UpdatePosDetail()
        {
            txtPosDetail.Inlines.Clear();
            var posCollection = _positionInfos;
            PositionInfo buyPos = posCollection.Find(a => a.Symbol == CurrentSymbol && a.PosSide == PosSide.Long);
            PositionInfo sellPos = posCollection.Find(a => a.Symbol == CurrentSymbol && a.PosSide == PosSide.Short);
            if (buyPos != null)
            {
                decimal cost = TradeHelper.GetNearestPrice(buyPos.OpenAvgPrice, CurrentVariety.PriceStep, OrderSide.Ask);
                txtPosDetail.Inlines.Add(AddNameRun("方向："));
                txtPosDetail.Inlines.Add(new Run() { Text = $"{buyPos.PosSide.GetEnumDescription().First()}头" });
                txtPosDetail.Inlines.Add(AddNameRun("    可用/持仓："));
                txtPosDetail.Inlines.Add(new Run() { Text = $"{buyPos.Position - buyPos.Frozen}/{buyPos.Position}手" });
                txtPosDetail.Inlines.Add(AddNameRun("    成本价："));
                txtPosDetail.Inlines.Add(new Run() { Text = cost + "" });
                if (GetSelectedAccounts().Count == 1)
                {
                    txtPosDetail.Inlines.Add(AddNameRun("    盈亏："));
                    txtPosDetail.Inlines.Add(AddProfitRun(Convert.ToDecimal(buyPos.DropIncomeFloat)));
                }
            }
            if (sellPos != null)
            {
                if (buyPos != null)
                {
                    txtPosDetail.Inlines.Add(new Run() { Text = "\n" });
                }
                decimal cost = TradeHelper.GetNearestPrice(sellPos.OpenAvgPrice, CurrentVariety.PriceStep, OrderSide.Bid);
                txtPosDetail.Inlines.Add(AddNameRun("方向："));
                txtPosDetail.Inlines.Add(new Run() { Text = $"{sellPos.PosSide.GetEnumDescription().First()}头", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                txtPosDetail.Inlines.Add(AddNameRun("    可用/持仓："));
                txtPosDetail.Inlines.Add(new Run() { Text = $"{sellPos.Position - sellPos.Frozen}/{sellPos.Position}手", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                txtPosDetail.Inlines.Add(AddNameRun("    成本价："));
                txtPosDetail.Inlines.Add(new Run() { Text = cost + "", Foreground = Theme.Brushes[BrushKeys.Gray9] });
                if (GetSelectedAccounts().Count == 1)
                {
                    txtPosDetail.Inlines.Add(AddNameRun("    盈亏："));
                    txtPosDetail.Inlines.Add(AddProfitRun(Convert.ToDecimal(sellPos.DropIncomeFloat)));
                }
            }
        }

        private Run AddNameRun(string name)
        {
            return new Run() { Foreground = Theme.Brushes[BrushKeys.Gray8], Text = name };
        }

        private Run AddProfitRun(decimal profit)
        {
            // The trailing spaces separate the profit from any text that follows on the same line.
            return new Run() { Foreground = GetBrush(Convert.ToDouble(profit)), Text = profit.Format() + "      " };
        }

        /// <summary>
        /// Positive values get the rise brush, negative the fall brush and zero the neutral C1
        /// brush.
        /// </summary>
        private Brush GetBrush(double price)
        {
            if (price > 0)
                return Theme.Brushes[BrushKeys.DataRise];
            else if (price < 0)
                return Theme.Brushes[BrushKeys.DataFall];
            else
                return Theme.Brushes[BrushKeys.C1];
        }

        /// <summary>
        /// 行情推送时，更新行情显示和动态追踪的触发价
        /// </summary>
        private void QuoteManger_ReadyDataed(string arg1, QuoteInfo arg2)
        {
            // Quotes for other symbols, or before any symbol is chosen, are dropped; matching ones
            // update the UI on the dispatcher.
            if (string.IsNullOrEmpty(CurrentSymbol) || arg1 != CurrentSymbol) { return; }

            Dispatcher.InvokeAsync(() =>
            {
                UpdateQuoteUI(arg2);
                UpdateTriggerPxByQuote();
            });
        }

        /// <summary>
        /// An edited order keeps its own trigger passed through GetNearestPrice. A new order is
        /// offset from the open average by step × stop points, using the raw points without the
        /// minimum of 1 that ChangeSecurity applies. OpenLoss goes below the average for a long and
        /// above for a short: average 3500, step 1 and 5 points give 3495 or 3505. CloseProfit is
        /// the reverse, and ProfitLoss uses the average itself.
        /// </summary>
        private void InitTriggerPrice()
        {
            if (cboDirect.SelectedIndex == -1) { return; }

            PosSide posSide = GetPosSide(cboDirect.SelectedItem.ToString());
            var pos = _positionInfos.Find(x => x.Symbol == CurrentSymbol && x.PosSide == posSide);
            var orderSide = posSide == PosSide.Long ? OrderSide.Ask : OrderSide.Bid;
            if (_stopOrderInfo != null)
            {
                txtTriggerPrice.Text = TradeHelper.GetNearestPrice(_stopOrderInfo.TriggerPx,CurrentVariety.PriceStep,_stopOrderInfo.OrderSide).ToString();
                return;
            }


            StopLossOpenOperate.TryGetVarietyStopPoint(new Code_F(CurrentSymbol), out int openLossTriggerPoint, out int openProfitTriggerPoint);

            if (StopType == StopType.OpenLoss)
            {
                var today = pos.PosSide == PosSide.Long ? pos.OpenAvgPrice - CurrentVariety.PriceStep * openLossTriggerPoint : pos.OpenAvgPrice + CurrentVariety.PriceStep * openLossTriggerPoint;
                txtTriggerPrice.Text = TradeHelper.GetNearestPrice(today, CurrentVariety.PriceStep, orderSide).ToString();
            }
            else if (StopType == StopType.CloseProfit)
            {
                var today = pos.PosSide == PosSide.Long ? pos.OpenAvgPrice + CurrentVariety.PriceStep * openProfitTriggerPoint : pos.OpenAvgPrice - CurrentVariety.PriceStep * openProfitTriggerPoint;
                txtTriggerPrice.Text = TradeHelper.GetNearestPrice(today, CurrentVariety.PriceStep, orderSide).ToString();
            }
            else
            {
                txtTriggerPrice.Text = TradeHelper.GetNearestPrice(pos.OpenAvgPrice, CurrentVariety.PriceStep, orderSide).ToString();
            }
        }

        /// <summary>
        /// Re-runs each box's rule so error markers match the current symbol, side and type.
        /// </summary>
        private void ValidateTextBoxContent()
        {
            txtTriggerPrice.InvokeValidateRule();
            txtTriggerVol.InvokeValidateRule();
            tbProfitUnit.InvokeValidateRule();
            tbTrackUnit.InvokeValidateRule();
        }
      
        /// <summary>
        /// 指定触发价校验规则
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private ResultInfo OnTriggerPriceValidateRule(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return new ResultInfo(-1, "请输入价格");
            }
            if (!double.TryParse(arg, out double price))
            {
                return new ResultInfo(0, "ok");
            }
            //最小变动价位整数倍校验
            if (!TradeHelper.IsMatchPriceStep(new Code_F(CurrentSymbol), price))
            {
                return new ResultInfo(-1, $"需是最小变动价位{CurrentVariety.PriceStep}的整数倍");
            }
            PosSide posSide = GetPosSide(cboDirect.SelectedItem.ToString());
            var pos = _positionInfos.Find(x => x.Symbol == CurrentSymbol && x.PosSide == posSide);
            if (pos == null) { return new ResultInfo(0, "ok"); }
            var orderSide = pos.PosSide == PosSide.Long ? OrderSide.Ask : OrderSide.Bid;

            //平仓开仓均价
            decimal posVolumnPrice = TradeHelper.GetNearestPrice(pos.OpenAvgPrice, CurrentVariety.PriceStep, orderSide);

            if (!QuoteManager.Instance.GetQuoteInfo(CurrentSymbol, out QuoteInfo quoteInfo))
            {
                return new ResultInfo(0, "ok");
            }
            var newPrice = !double.IsNaN(quoteInfo.LastPrice) ? quoteInfo.LastPrice : quoteInfo.PreClosePx;
            var lastDistance = newPrice - price;
            // The gain or loss tag compares the snapped average with the latest price: a long with
            // average 3490 against latest 3500 is tagged as a floating gain.
            string flag = pos.PosSide == PosSide.Long ? (posVolumnPrice < Extension.ToDecimal(newPrice) ? "浮盈" : "浮亏") : (posVolumnPrice > Extension.ToDecimal(newPrice) ? "浮盈" : "浮亏");

            if (pos.PosSide == PosSide.Long)
            {
                // For example, a long OpenLoss with latest 3500 and trigger 3500 gives a distance
                // of 0 and is rejected, since the stop must lie strictly below the latest price.
                if (lastDistance <= 0 && StopType == StopType.OpenLoss)
                {
                    return new ResultInfo(-1, $"【{flag}多仓】{StopType.GetEnumDescription()}价需 < 最新价");
                }
                else if (lastDistance >= 0 && StopType == StopType.CloseProfit)
                {
                    return new ResultInfo(-1, $"【{flag}多仓】{StopType.GetEnumDescription()}价需 > 最新价");
                }
            }
            else
            {
                if (lastDistance >= 0 && StopType == StopType.OpenLoss)
                {
                    return new ResultInfo(-1, $"【{flag}空仓】{StopType.GetEnumDescription()}价需 > 最新价");
                }
                else if (lastDistance <= 0 && StopType == StopType.CloseProfit)
                {
                    return new ResultInfo(-1, $"【{flag}空仓】{StopType.GetEnumDescription()}价需 < 最新价");
                }
            }
            return new ResultInfo(0, "ok");
        }

        /// <summary>
        /// 校验手数
        /// </summary>
        /// <param name="arg">手数</param>
        /// <returns></returns>
        private ResultInfo OnTriggerVolumeValidateRule(string arg)
        {
            //数量校验
            if (!int.TryParse(arg, out int volume))
            {
                return new ResultInfo(-1, "请输入手数");
            }
            if (volume == 0)
            {
                return new ResultInfo(-1, "手数不可为0");
            }
            PosSide posSide = GetPosSide(cboDirect.SelectedItem.ToString());
            var postion = _positionInfos.Find(x => x.Symbol == CurrentSymbol && x.PosSide == posSide);
            if (postion != null && postion.Position < volume)
            {
                return new ResultInfo(-1, $"手数需 <= 持仓手数{postion.Position}");
            }
            return new ResultInfo(0, "ok");
        }
        /// <summary>
        /// Detaches the three data subscriptions; the parent window's mouse handler is removed only
        /// by Close.
        /// </summary>
        public void ManualDispose()
        {
            QuoteManager.Instance.ReadyDataed -= QuoteManger_ReadyDataed;
            DataCenterManger.PositionCenter.PositionProfitUpdated -= Instance_PositionProfitUpdated;
            DataCenterManger.PositionCenter.PositionUpdatedNotify -= Instance_PositionUpdatedNotify;
        }
    }
}
