/*
 * Three-key mode uses four SimpleTradeButton instances: buy, sell, close and a second close for
 * short positions. The vertical and horizontal three-key builders place them with the shared
 * price, stop and contract info parts. UpdateTradeButtonPosition finds positions in the current
 * instrument across the selected accounts and sets each button's direction and position. It also
 * decides whether the short-close button appears, and the IsShowCloseShort setter then re-places
 * the close buttons. A click derives side and offset from the button and sends them through
 * CommonTradeHandle.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Business;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Privotec.Interface;
using Privotec.Sdk.ModuleModel;
using Privotec.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader.CustomControls
{
    public partial class CustomTradeBoard : TradeCustomControl, ISecuritySettable, IDiyMenuItemSettable, IThreeKeyBoardCustomBoardSettable, IDiyConfig
    {
        #region 属性.

        /// <summary>
        /// 是否显示平空按钮.
        /// </summary>
        public bool IsShowCloseShort
        {
            // Only an actual change re-places the close buttons.
            get { return _isShowCloseShort; }
            set
            {
                if (_isShowCloseShort != value)
                {
                    _isShowCloseShort = value;
                    UpdateBtnCloseVisualTree();
                }
            }
        }
        private bool _isShowCloseShort;
        #region 按钮相关.

        // 三键下单-按钮.
        private const double _minTradeBtnHeightThreeKey = 32.0;
        /// <summary>
        /// Each button's minimum size is set in GetTradeButton. The width value is also reused as a
        /// star weight in some grid rows.
        /// </summary>
        private const double _minTradeBtnWidthThreeKey = 40.0; // 买卖按钮最小值.
        private const double _maxTradeBtnColumnWidthThreeKey = 248.0; // 买卖按钮最大值.
        /// <summary>
        /// Pixel heights of the vertical three-key rows and max widths of the horizontal price and
        /// button columns.
        /// </summary>
        private const double _verticalPriceRowMaxHeightThreeKey = 97.0;
        private const double _verticalTradeBtnRowMaxHeightThreeKey = 84.0;
        private const double _horizontalFirstRowMaxHeightThreeKey = 212.0;
        private const double _horizontalPriceColumnMaxWidthThreeKey = 162.0;
        private const double _horizontalTradeBtnColumnMaxWidthThreeKey = 106.0;

        // 三键下单-按钮.
        private SimpleTradeButton btnBuy;
        /// <summary>
        /// btnCloseShort starts collapsed and is shown only when long and short positions both
        /// exist.
        /// </summary>
        private SimpleTradeButton btnSell;
        private SimpleTradeButton btnClose;
        private SimpleTradeButton btnCloseShort;

        #endregion
        #endregion
        #region UI操作.

        /// <summary>
        /// Two Close-type buttons are created. In UpdateTradeButtonPosition the second one takes
        /// the short position when both sides are held.
        /// </summary>
        private void InitThreeKeyTradeButton()
        {
            btnBuy = GetTradeButton(TradeButtonType.Buy);
            btnSell = GetTradeButton(TradeButtonType.Sell);
            btnClose = GetTradeButton(TradeButtonType.Close);
            btnCloseShort = GetTradeButton(TradeButtonType.Close);
            btnCloseShort.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// All four buttons share one handler, which reads the sender's type and position.
        /// </summary>
        private void BindThreeKeyEvents()
        {
            btnBuy.MouseLeftButtonDown += OnTradeButtonMouseDown;
            btnSell.MouseLeftButtonDown += OnTradeButtonMouseDown;
            btnClose.MouseLeftButtonDown += OnTradeButtonMouseDown;
            btnCloseShort.MouseLeftButtonDown += OnTradeButtonMouseDown;
        }

        /// <summary>
        /// Six gridMain rows stacked top to bottom: price/volume 97px, a 1px divider, the stop row
        /// 225px, a divider, buttons 84px, and contract info taking the rest. As used here,
        /// AddChildFLight takes column then row, then column and row spans.
        /// </summary>
        private void ChangeFormToVerticalThreeKey()
        {
            RemoveAllGridChildren();

            gridMain.AddRows(new GridLength(_verticalPriceRowMaxHeightThreeKey, GridUnitType.Pixel), // 价格手数.
                                                                                                  new GridLength(1, GridUnitType.Pixel), //分界线.
                                                                                                  new GridLength(_verticalStopRowMaxHeight, GridUnitType.Pixel), // 止损止盈行.
                                                                                                  new GridLength(1, GridUnitType.Pixel), // 分界线.
                                                                                                  new GridLength(_verticalTradeBtnRowMaxHeightThreeKey, GridUnitType.Pixel), // 买卖按钮行.
                                                                                                  new GridLength(108, GridUnitType.Star)); // 合约及持仓信息.

            var topBorder = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Height = 1 };
            topBorder.SetBorderBrushKey(Privotec.UI.BrushKeys.F4);
            var bottomBorder = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Height = 1 };
            bottomBorder.SetBorderBrushKey(Privotec.UI.BrushKeys.F4);

            this.gridMain.AddChildFLight(gridPriceVolume, 0, 0);
            this.gridMain.AddChildFLight(topBorder, 0, 1);
            this.gridMain.AddChildFLight(gridStop, 0, 2);
            this.gridMain.AddChildFLight(bottomBorder, 0, 3);
            this.gridMain.AddChildFLight(gridTradeBtn, 0, 4);
            this.gridMain.AddChildFLight(gridContractCondition, 0, 5);

            // Account selector across both columns in row 0, then price left and volume right in
            // row 1, each column capped at 240.
            gridPriceVolume.AddRows(new GridLength(19, GridUnitType.Star),
                new GridLength(65, GridUnitType.Star));
            gridPriceVolume.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            gridPriceVolume.ColumnDefinitions[0].MaxWidth = _maxInputWidth;
            gridPriceVolume.ColumnDefinitions[1].MaxWidth = _maxInputWidth;
            gridPriceVolume.Margin = new Thickness(8, 13, 8, 0);
            stackPrice.Margin = new Thickness(0, 0, 4, 0);
            stackVolumn.Margin = new Thickness(4, 0, 0, 0);

            this.gridPriceVolume.AddChildFLight(_accountControl, 0, 0, 2, 1);
            this.gridPriceVolume.AddChildFLight(stackPrice, 0, 1);
            this.gridPriceVolume.AddChildFLight(stackVolumn, 1, 1);

            // Eight stop rows on three columns: loss inputs left, a 58px caption column in the
            // middle, profit inputs right. The row weights reuse the traditional 36 constant.
            this.gridStop.AddRows(new GridLength(_maxTradeBtnRowHeightTraditional, GridUnitType.Star),
                new GridLength(24, GridUnitType.Star),
                new GridLength(24, GridUnitType.Star),
                new GridLength(24, GridUnitType.Star),
                new GridLength(24, GridUnitType.Star),
                new GridLength(_maxTradeBtnRowHeightTraditional, GridUnitType.Star),
                new GridLength(24, GridUnitType.Star),

                new GridLength(_maxTradeBtnRowHeightTraditional, GridUnitType.Star));
            this.gridStop.AddColumns(new GridLength(4, GridUnitType.Star),
                new GridLength(58, GridUnitType.Pixel),
                new GridLength(4, GridUnitType.Star));
            this.gridStop.ColumnDefinitions[0].MaxWidth = _maxInputWidth;
            this.gridStop.ColumnDefinitions[2].MaxWidth = _maxInputWidth;
            gridStop.Margin = new Thickness(8, 0, 8, 0);

            // The dynamic-track dock panel is used only horizontally. It is emptied so its two
            // children can be placed directly into gridStop.
            this.dpHorizontalDynamicTrack.Children.RemoveRange(0, this.dpHorizontalDynamicTrack.Children.Count);
            var hopPointMarkTB = GetStopMarkTextBlock("跳点", HorizontalAlignment.Center);
            var priceDiffMarkTB = GetStopMarkTextBlock("价差", HorizontalAlignment.Center);
            var profitMarkTB = GetStopMarkTextBlock("盈亏￥", HorizontalAlignment.Center);
            var profitRateMarkTB = GetStopMarkTextBlock("盈亏%", HorizontalAlignment.Center);
            // The stop control's vertical style is set before its parts are placed.
            unitLossProfit.ChangeStyleToVertival();
            gridStop.AddChildFLight(unitLossProfit.CheckLoss, 0, 0); // 止损复选框.
            gridStop.AddChildFLight(unitLossProfit.CheckProfit, 2, 0); // 止盈复选框.
            gridStop.AddChildFLight(unitLossProfit.NumberStopLossPoint, 0, 1); // 止损点数.
            gridStop.AddChildFLight(hopPointMarkTB, 1, 1); // 跳点标题栏.
            gridStop.AddChildFLight(unitLossProfit.NumberStopProfitPoint, 2, 1); // 止盈点数.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossPriceDiff, 0, 2); // 止损价格偏移.
            gridStop.AddChildFLight(priceDiffMarkTB, 1, 2); // 价格偏移标题栏.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitPriceDiff, 2, 2); // 止盈价格偏移.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossExpected, 0, 3); // 止损预期盈亏.
            gridStop.AddChildFLight(profitMarkTB, 1, 3); // 预期盈亏￥标题栏.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitExpected, 2, 3); // 止盈预期盈亏.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossExpectedRate, 0, 4); // 止损预期盈亏比.
            gridStop.AddChildFLight(profitRateMarkTB, 1, 4); // 预期盈亏%标题栏.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitExpectedRate, 2, 4); // 止盈预期盈亏比.

            // The dynamic-track switch and the validity panel span all three columns. The track
            // unit sits in the left column of row 6.
            gridStop.AddChildFLight(unitLossProfit.CheckDynamicTrack, 0, 5, 3, 1);// 动态追踪开关.
            gridStop.AddChildFLight(unitLossProfit.DoubleTrackUnit, 0, 6);
            gridStop.AddChildFLight(unitLossProfit.DpValid, 0, 7, 3, 1);

            // A 2×2 button grid. Buy and sell share the top row. The bottom row holds long-close
            // and short-close side by side, or one close button spanning both columns.
            this.gridTradeBtn.AddRows(new GridLength(1, GridUnitType.Star),
                                    new GridLength(1, GridUnitType.Star));
            this.gridTradeBtn.AddColumns(new GridLength(1, GridUnitType.Star),
                                    new GridLength(1, GridUnitType.Star));
            gridTradeBtn.ColumnDefinitions[0].MaxWidth = _maxTradeBtnColumnWidthThreeKey;
            gridTradeBtn.ColumnDefinitions[1].MaxWidth = _maxTradeBtnColumnWidthThreeKey;
            gridTradeBtn.Margin = new Thickness(8, 12, 4, 0);
            btnBuy.Margin = new Thickness(0, 0, 4, 4);
            btnSell.Margin = new Thickness(4, 0, 4, 4);
            btnClose.Margin = new Thickness(0, 4, 4, 0);
            btnCloseShort.Margin = new Thickness(4, 4, 4, 0);

            gridTradeBtn.AddChildFLight(btnBuy, 0, 0);
            gridTradeBtn.AddChildFLight(btnSell, 1, 0);
            if (IsShowCloseShort)
            {
                gridTradeBtn.AddChildFLight(btnClose, 0, 1);
                gridTradeBtn.AddChildFLight(btnCloseShort, 1, 1);
            }
            else
            {
                gridTradeBtn.AddChildFLight(btnClose, 0, 1, 2, 1);
            }

            // The contract texts are detached from the horizontal strip before being placed into
            // rows 0–2.
            this.borderHorizontalBottom.Child = null;
            this.dpVerticalConditionEntry.Children.Clear();
            gridContractCondition.AddRows(new GridLength(1, GridUnitType.Auto),
                                            new GridLength(1, GridUnitType.Auto),
                                            new GridLength(1, GridUnitType.Auto),
                                            new GridLength(1, GridUnitType.Star));
            gridContractCondition.Margin = new Thickness(0);
            unitContractInfo.TbContractName.Margin = new Thickness(8, 12, 0, 0);
            unitContractInfo.TbContractInfo.Margin = new Thickness(8, 6, 0, 4);
            unitContractInfo.TbPositionInfo.Margin = new Thickness(8, 0, 0, 0);

            gridContractCondition.AddChildFLight(unitContractInfo.TbContractName, 0, 0);
            gridContractCondition.AddChildFLight(unitContractInfo.TbContractInfo, 0, 1);
            gridContractCondition.AddChildFLight(unitContractInfo.TbPositionInfo, 0, 2);
        }

        private void ChangeFormToHorizontalThreeKey()
        {
            RemoveAllGridChildren();

            // Three rows: a 212px top section, a star middle row, and a 28px contract strip. Six
            // columns: price, 1px divider, stop, 1px divider, buttons, filler.
            this.gridMain.AddRows(new GridLength(_horizontalFirstRowMaxHeightThreeKey, GridUnitType.Pixel),
                new GridLength(1, GridUnitType.Star),
                new GridLength(28, GridUnitType.Pixel));
            this.gridMain.AddColumns(new GridLength(_horizontalPriceColumnMaxWidthThreeKey, GridUnitType.Star),
                new GridLength(1, GridUnitType.Pixel),
                new GridLength(386, GridUnitType.Star),
                new GridLength(1, GridUnitType.Pixel),
                new GridLength(_horizontalTradeBtnColumnMaxWidthThreeKey, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star)); // 调整pri\工具栏\trade三个空间占比
            this.gridMain.AddChildFLight(gridPriceVolume, 0, 0);
            this.gridMain.AddChildFLight(gridStop, 2, 0);
            this.gridMain.AddChildFLight(gridTradeBtn, 4, 0);
            // The contract strip spans all six columns in row 2, and each divider spans rows 0–1.
            this.gridMain.AddChildFLight(gridContractCondition, 0, 2, 6, 1);
            // Star weights 162:386:106 share the width, with the price column capped at 162 and
            // the button column at 106.
            gridMain.ColumnDefinitions[0].MaxWidth = _horizontalPriceColumnMaxWidthThreeKey;
            gridMain.ColumnDefinitions[4].MaxWidth = _horizontalTradeBtnColumnMaxWidthThreeKey;

            var stopLine = new Border { BorderThickness = new Thickness(1, 0, 0, 0), Width = 1 };
            stopLine.SetBorderBrushKey(Privotec.UI.BrushKeys.F4);
            var tradeBtnLine = new Border { BorderThickness = new Thickness(1, 0, 0, 0), Width = 1 };
            tradeBtnLine.SetBorderBrushKey(Privotec.UI.BrushKeys.F4);
            this.gridMain.AddChildFLight(stopLine, 1, 0, 1, 2); // 左侧分界线
            this.gridMain.AddChildFLight(tradeBtnLine, 3, 0, 1, 2); // 右侧分界线.

            // The price area stacks the account selector (19px), price (63px) and volume (46px) in
            // one column.
            this.gridPriceVolume.AddRows(new GridLength(19, GridUnitType.Pixel),
                new GridLength(63, GridUnitType.Pixel),
                new GridLength(46, GridUnitType.Pixel));
            gridPriceVolume.Margin = new Thickness(8, 13, 0, 0);
            stackPrice.Margin = new Thickness(0, 0, 8, 0);
            stackVolumn.Margin = new Thickness(0, 0, 8, 0);

            this.gridPriceVolume.AddChildFLight(_accountControl, 0, 0, 1, 1);
            this.gridPriceVolume.AddChildFLight(stackPrice, 0, 1);
            this.gridPriceVolume.AddChildFLight(stackVolumn, 0, 2);

            // The loss block has captions in row 0 and inputs in row 1, and the dynamic-track
            // strip fills row 2. Row 3 is a divider, the profit block uses rows 4 and 5, row 6 is
            // a divider and row 7 holds validity. Column 0 (66px) holds the check boxes. Star
            // columns 1, 3, 5 and 7 hold the tick, price-offset, amount and percent fields,
            // separated by 8px gaps.
            this.gridStop.AddRows(new GridLength(20, GridUnitType.Star),
                new GridLength(24, GridUnitType.Star),
                new GridLength(_minTradeBtnWidthThreeKey, GridUnitType.Star),
                new GridLength(9, GridUnitType.Pixel),
                new GridLength(22, GridUnitType.Star),
                new GridLength(24, GridUnitType.Star),
                new GridLength(25, GridUnitType.Pixel),
                new GridLength(16, GridUnitType.Star));
            this.gridStop.AddColumns(new GridLength(66, GridUnitType.Pixel),
                new GridLength(1, GridUnitType.Star),
                new GridLength(8, GridUnitType.Pixel),
                new GridLength(1, GridUnitType.Star),
                new GridLength(8, GridUnitType.Pixel),
                new GridLength(1, GridUnitType.Star),
                new GridLength(8, GridUnitType.Pixel),
                new GridLength(1, GridUnitType.Star));
            gridStop.Margin = new Thickness(8, 13, 8, 0);

            // Negative side margins cancel gridStop's 8px margins so the dividers reach the
            // section edges.
            var topBorder = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Height = 1, Margin = new Thickness(-8, 0, -8, 0) };
            topBorder.SetBorderBrushKey(Privotec.UI.BrushKeys.F4);
            var bottomBorder = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Height = 1, Margin = new Thickness(-8, 0, -8, 0) };
            bottomBorder.SetBorderBrushKey(Privotec.UI.BrushKeys.F4);
            this.gridStop.AddChildFLight(topBorder, 0, 3, 8, 1);
            this.gridStop.AddChildFLight(bottomBorder, 0, 6, 8, 1);
            // The dock panel survives layout rebuilds, so it is cleared before refilling to avoid
            // adding the same children twice.
            this.dpHorizontalDynamicTrack.Children.Clear();
            this.dpHorizontalDynamicTrack.AddChildFLight(unitLossProfit.CheckDynamicTrack, Dock.Left);
            this.dpHorizontalDynamicTrack.AddChildFLight(unitLossProfit.DoubleTrackUnit, Dock.Left);
            // Captions are created twice because each TextBlock can sit in only one cell.
            var stopHopPointMarkTB = GetStopMarkTextBlock("跳点");
            var priceDiffStopMarkTB = GetStopMarkTextBlock("价差");
            var profitMarkTB = GetStopMarkTextBlock("盈亏￥");
            var profitRateMarkTB = GetStopMarkTextBlock("盈亏%");
            var profitHopPointMarkTB = GetStopMarkTextBlock("跳点");
            var priceDiffProfitMarkTB = GetStopMarkTextBlock("价差");
            var profitProfitMarkTB = GetStopMarkTextBlock("盈亏￥");
            var profitRateProfitMarkTB = GetStopMarkTextBlock("盈亏%");
            unitLossProfit.ChangeStyleToHorizontal();
            gridStop.AddChildFLight(unitLossProfit.CheckLoss, 0, 1); // 止损复选框.
            gridStop.AddChildFLight(unitLossProfit.CheckProfit, 0, 5); // 止盈复选框.
            gridStop.AddChildFLight(unitLossProfit.NumberStopLossPoint, 1, 1); // 止损点数.
            gridStop.AddChildFLight(stopHopPointMarkTB, 1, 0); // 止损跳点标题栏.
            gridStop.AddChildFLight(priceDiffStopMarkTB, 3, 0); // 止损价格偏移标题栏.
            gridStop.AddChildFLight(profitMarkTB, 5, 0); // 止损￥标题栏.
            gridStop.AddChildFLight(unitLossProfit.NumberStopProfitPoint, 1, 5); // 止盈点数.
            gridStop.AddChildFLight(profitHopPointMarkTB, 1, 4); // 止盈跳点标题栏.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossPriceDiff, 3, 1); // 止损价格偏移.
            gridStop.AddChildFLight(priceDiffProfitMarkTB, 3, 4); // 止盈价格偏移标题栏.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitPriceDiff, 3, 5); // 止盈价格偏移.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossExpected, 5, 1); // 止损预期盈亏.
            gridStop.AddChildFLight(profitProfitMarkTB, 5, 4); // 盈亏￥止盈标题栏.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitExpected, 5, 5); // 止盈预期盈亏.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossExpectedRate, 7, 1); // 止损预期盈亏比.
            gridStop.AddChildFLight(profitRateMarkTB, 7, 0); // 盈亏%止损标题栏.
            gridStop.AddChildFLight(profitRateProfitMarkTB, 7, 4); // 盈亏%止盈盈标题栏.
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitExpectedRate, 7, 5); // 止盈预期盈亏比.
            gridStop.AddChildFLight(dpHorizontalDynamicTrack, 1, 2, 7, 1); // 动态追踪开关、下拉框.
            gridStop.AddChildFLight(unitLossProfit.DpValid, 0, 7, 8, 1); // 止损止盈有效.
            this.gridTradeBtn.Margin = new Thickness(8, 13, 8, 0);

            // Buttons stack one per row: buy, sell, close, with a fourth row added for short-close
            // only when it is shown.
            btnBuy.Margin = new Thickness(0, 0, 0, 12);
            btnSell.Margin = new Thickness(0, 0, 0, 12);
            btnClose.Margin = new Thickness(0, 0, 0, 12);
            btnCloseShort.Margin = new Thickness(0, 0, 0, 12);

            gridTradeBtn.AddRows(new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star));
            gridTradeBtn.AddChildFLight(btnBuy, 0, 0);
            gridTradeBtn.AddChildFLight(btnSell, 0, 1);
            gridTradeBtn.AddChildFLight(btnClose, 0, 2);
            if (IsShowCloseShort)
            {
                gridTradeBtn.AddRows(new GridLength(1, GridUnitType.Star));
                gridTradeBtn.AddChildFLight(btnCloseShort, 0, 3);
            }

            // The contract texts move into the bottom dock strip on a single line, hosted by the
            // bordered panel in gridContractCondition.
            gridContractCondition.Margin = new Thickness(0);
            unitContractInfo.TbContractInfo.Margin = new Thickness(0);
            dpVerticalConditionEntry.Children.RemoveRange(0, dpVerticalConditionEntry.Children.Count);
            dpVerticalConditionEntry.VerticalAlignment = VerticalAlignment.Center;
            unitContractInfo.TbContractName.Margin = new Thickness(8, 0, 0, 0);
            unitContractInfo.TbContractInfo.Margin = new Thickness(12, 0, 0, 0);
            unitContractInfo.TbPositionInfo.Margin = new Thickness(12, 0, 0, 0);

            dpVerticalConditionEntry.AddChildFLight(unitContractInfo.TbContractName, Dock.Left);
            dpVerticalConditionEntry.AddChildFLight(unitContractInfo.TbContractInfo, Dock.Left);
            dpVerticalConditionEntry.AddChildFLight(unitContractInfo.TbPositionInfo, Dock.Left);
            borderHorizontalBottom.SetBorderBrushKey(Privotec.UI.BrushKeys.L1);
            borderHorizontalBottom.Child = dpVerticalConditionEntry;
            gridContractCondition.AddChildFLight(borderHorizontalBottom, 0, 0);
        }

        private async void OnTradeButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            var btn = sender as SimpleTradeButton;
            if (btn == null)
                return;

            var btnType = btn.ButtonType;
            var posInfo = btn.PositionInfo;

            // Buy maps to Buy/Open and Sell to Sell/Open. A Close button defaults to Sell/Close.
            var orderSide = btn.ButtonType == TradeButtonType.Buy ? OrderSide.Buy : OrderSide.Sell;
            var offset = btn.ButtonType == TradeButtonType.Close ? Offset.Close : Offset.Open;
            // A close button that holds a position trades against it: a Long position sells and a
            // Short position buys.
            if (btnType == TradeButtonType.Close && posInfo != null) // i.e., btnClose, btnCloseShort.
                orderSide = posInfo.PosSide == PosSide.Long ? OrderSide.Sell : OrderSide.Buy;

            // The button's own action name is passed so the confirmation shows it instead of a
            // derived name.
            var resultInfo = await CommonTradeHandle(orderSide, offset,btn.ButtonAction);

            if (resultInfo.IsError)
            {
                MessageShow.ShowTip(resultInfo.ErrorMsg, this.GetOwnerWindow(), null, "确定");
            }
        }
        #endregion

        #region 交易相关逻辑.
        /// <summary>
        /// Does nothing before Loaded and outside three-key mode, because the layout builders place
        /// the close buttons themselves. Vertical form removes only the close buttons and keeps
        /// buy, sell and the 2×2 definitions. Horizontal form clears the grid and re-adds every row
        /// and button.
        /// </summary>
        private void UpdateBtnCloseVisualTree()
        {
            if (!IsLoaded)
                return;

            if (boardType != TradeBoardType.ThreeKeyboard)
                return;

            if (!IsVerticalForm)
            {
                RemoveChildrenFromGrid(gridTradeBtn);
            }
            else
            {
                gridTradeBtn.Children.Remove(btnClose);
                gridTradeBtn.Children.Remove(btnCloseShort);
            }

            if (IsVerticalForm)
            {
                if (IsShowCloseShort)
                {
                    gridTradeBtn.AddChildFLight(btnClose, 0, 1);
                    gridTradeBtn.AddChildFLight(btnCloseShort, 1, 1);
                }
                else
                {
                    gridTradeBtn.AddChildFLight(btnClose, 0, 1, 2, 1);
                }
            }
            else
            {
                gridTradeBtn.AddRows(new GridLength(1, GridUnitType.Star),
                    new GridLength(1, GridUnitType.Star),
                    new GridLength(1, GridUnitType.Star));
                gridTradeBtn.AddChildFLight(btnBuy, 0, 0);
                gridTradeBtn.AddChildFLight(btnSell, 0, 1);
                gridTradeBtn.AddChildFLight(btnClose, 0, 2);
                if (IsShowCloseShort)
                {
                    gridTradeBtn.AddRows(new GridLength(1, GridUnitType.Star));
                    gridTradeBtn.AddChildFLight(btnCloseShort, 0, 3);
                }
            }
        }

        private void UpdateTradeButtonPosition()
        {
            // Every direction is reset and short-close hidden before the positions are inspected.
            btnBuy.Direction = DirectionType.None;
            btnSell.Direction = DirectionType.None;
            btnClose.Direction = DirectionType.None;
            btnCloseShort.Direction = DirectionType.None;
            btnCloseShort.Visibility = Visibility.Collapsed;

            var allAccounts = _accountControl.GetSelectedAccounts();
            // Positions are gathered across all selected accounts and filtered by instrument id. A
            // null PositionCenter yields null, which is handled like an empty list.
            var allPoss = DataCenterManger.PositionCenter?.Get(allAccounts).FindAll(a => a.Symbol == CurrentCode.InstrumentId);
            if (allPoss == null || allPoss.Count == 0)
            {
                btnBuy.PositionInfo = null;
                btnSell.PositionInfo = null;
                btnClose.PositionInfo = null;
                btnCloseShort.PositionInfo = null;
                IsShowCloseShort = false;
                return;
            }

            // With both a long and a short position, every button shows Direction Both. Close and
            // buy get the long position, short-close and sell the short one, and short-close
            // becomes visible. Find returns the first match, so with several accounts only one
            // position per side is attached.
            if (allPoss.Find(x => x.PosSide == PosSide.Long) != null && allPoss.Find(x => x.PosSide == PosSide.Short) != null)
            {
                btnBuy.Direction = DirectionType.Both;
                btnSell.Direction = DirectionType.Both;
                btnClose.Direction = DirectionType.Both;
                btnCloseShort.Direction = DirectionType.Both;
                btnCloseShort.Visibility = Visibility.Visible;
                btnClose.PositionInfo = allPoss.Find(r => r.PosSide == PosSide.Long);
                btnCloseShort.PositionInfo = allPoss.Find(r => r.PosSide == PosSide.Short);
                btnBuy.PositionInfo = allPoss.Find(r => r.PosSide == PosSide.Long);
                btnSell.PositionInfo = allPoss.Find(r => r.PosSide == PosSide.Short);
                IsShowCloseShort = true;
                return;
            }

            // Otherwise all positions are on one side, and the first one is shared by buy, sell
            // and close.
            var singlePos = allPoss.FirstOrDefault();
            btnBuy.PositionInfo = singlePos;
            btnSell.PositionInfo = singlePos;
            btnClose.PositionInfo = singlePos;
            IsShowCloseShort = false;
        }

        /// <summary>
        /// Applies the minimum size. The button subscribes to LayOutModeChanged so its own form
        /// flag follows the board for the board's lifetime.
        /// </summary>
        private SimpleTradeButton GetTradeButton(TradeButtonType tradeButtonType)
        {
            var btn = new SimpleTradeButton(tradeButtonType)
            {
                MinHeight = _minTradeBtnHeightThreeKey,
                MinWidth = _minTradeBtnWidthThreeKey,
            };
            LayOutModeChanged += (isVertical) => btn.IsVerticalForm = isVertical;
            return btn;
        }

        #endregion
    }
}
