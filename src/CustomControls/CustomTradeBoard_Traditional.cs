/*
 * Traditional mode: radio groups choose the side (buy or sell) and the offset (open, close or
 * close-today), and the single rbTrade button submits the order. Any change of side, offset, price
 * text or volume redraws the summary texts and passes the side and its resolved open price to the
 * stop control. Two layout builders place these controls, together with the shared price, stop and
 * contract info parts, in vertical or horizontal form.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk.Business;
using Flight.TradeCenter.DataCenter;
using Privotec.Core.DataModel;
using Privotec.Interface;
using Privotec.Sdk.ModuleModel;
using Privotec.UI.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader.CustomControls
{
    public partial class CustomTradeBoard : TradeCustomControl, ISecuritySettable, IDiyMenuItemSettable, IThreeKeyBoardCustomBoardSettable, IDiyConfig
    {
        #region 属性.

        // 传统下单-按钮.
        private const double _maxTradeBtnRowHeightTraditional = 36.0;
        /// <summary>
        /// Row and column sizes for the traditional layouts. The 36 row-height constant above also
        /// serves as a star weight in the vertical stop rows of both modes.
        /// </summary>
        private const double _verticalPriceRowMaxHeightTraditional = 177.0;
        private const double _verticalTradeBtnRowMaxHeightTraditional = 44.0;
        private const double _horizontalFirstRowMaxHeightTraditional = 226.0;
        private const double _horizontalPriceColumnMaxWidthTraditional = 162.0;
        private const double _horizontalTradeBtnColumnMaxWidthTraditional = 106;

        // 传统下单.
        private Grid gridBuySellbtn;
        /// <summary>
        /// The radio groups and their host grids are built once in InitTraditionalPriceVolume and
        /// moved between layouts.
        /// </summary>
        private Grid gridClosebtn;
        private BuySellRadioButton rbBuy;
        private BuySellRadioButton rbSell;
        private BuySellRadioButton rbOpen;
        private BuySellRadioButton rbClose;
        private BuySellRadioButton rbCloseToday;
        /// <summary>
        /// rbTrade is the submit button. Its IsBuy and Content are rewritten by
        /// UpdateTraditionalTradeButtonShowMark.
        /// </summary>
        private BuySellRadioButton rbTrade;
        /// <summary>
        /// Summary texts collected in stackTradeInfo, which only the horizontal layout places next
        /// to rbTrade.
        /// </summary>
        private TextBlock tbInstrument;
        private TextBlock tbVolumn;
        private TextBlock tbOrderPrice;
        private StackPanel stackTradeInfo;

        #endregion
        #region UI操作.

        private void BindTraditionalEvents()
        {
            // Volume and price changes call OnMarkBtnChecked with null arguments, which it does
            // not read.
            inputVolume.ValueChanged += value => OnMarkBtnChecked(null, null);
            inputPrice.TextChanged += (sender, e) => OnMarkBtnChecked(null, null);
            // Only the Checked event is handled, so unchecking a radio button triggers no refresh
            // on its own.
            rbBuy.Checked += OnMarkBtnChecked;
            rbSell.Checked += OnMarkBtnChecked;
            rbOpen.Checked += OnMarkBtnChecked;
            rbClose.Checked += OnMarkBtnChecked;
            rbCloseToday.Checked += OnMarkBtnChecked;
            // Submitting on the preview mouse-down runs the order before the button's own click
            // handling.
            rbTrade.PreviewMouseLeftButtonDown += OnTraditionalTradeButtonMouseDown;
        }

        private void ChangeFormToVerticalTraditional()
        {
            RemoveAllGridChildren();
            // Uses the same six-row gridMain as vertical three-key, with a 177px top row for the
            // selectors and inputs and a 44px row holding only rbTrade.
            gridMain.AddRows(new GridLength(_verticalPriceRowMaxHeightTraditional, GridUnitType.Pixel), // 价格、手数行.
                new GridLength(1, GridUnitType.Pixel), //分界线.
                new GridLength(_verticalStopRowMaxHeight, GridUnitType.Pixel), // 止损止盈行.
                new GridLength(1, GridUnitType.Pixel), // 分界线.
                new GridLength(_verticalTradeBtnRowMaxHeightTraditional, GridUnitType.Pixel), // 买卖按钮行.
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

            // Rows hold the account, the side group, the offset group, then price and volume. The
            // 40 constant is reused as a star weight.
            this.gridPriceVolume.AddRows(new GridLength(19, GridUnitType.Star),
                new GridLength(_minTradeBtnWidthThreeKey, GridUnitType.Star),
                new GridLength(_minTradeBtnWidthThreeKey, GridUnitType.Star),
                new GridLength(65, GridUnitType.Star));
            this.gridPriceVolume.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            this.gridPriceVolume.ColumnDefinitions[0].MaxWidth = _maxInputWidth;
            this.gridPriceVolume.ColumnDefinitions[1].MaxWidth = _maxInputWidth;
            this.gridPriceVolume.Margin = new Thickness(8, 13, 8, 0);
            stackPrice.Margin = new Thickness(0, 0, 4, 0);
            stackVolumn.Margin = new Thickness(4, 0, 0, 0);
            gridBuySellbtn.Margin = new Thickness(0, 12, 0, 0);
            gridClosebtn.Margin = new Thickness(0, 12, 0, 0);
            this.gridPriceVolume.AddChildFLight(_accountControl, 0, 0, 2, 1);
            this.gridPriceVolume.AddChildFLight(gridBuySellbtn, 0, 1, 2, 1);
            this.gridPriceVolume.AddChildFLight(gridClosebtn, 0, 2, 2, 1);
            this.gridPriceVolume.AddChildFLight(stackPrice, 0, 3);
            this.gridPriceVolume.AddChildFLight(stackVolumn, 1, 3);

            // The same stop grid as vertical three-key, but it places the absolute stop and profit
            // price fields under a "价格" caption instead of the price offsets.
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
            gridStop.ColumnDefinitions[0].MaxWidth = _maxInputWidth;
            gridStop.ColumnDefinitions[2].MaxWidth = _maxInputWidth;
            gridStop.Margin = new Thickness(8, 0, 8, 0);

            // The dock panel is emptied so the dynamic-track controls can sit directly in
            // gridStop.
            this.dpHorizontalDynamicTrack.Children.RemoveRange(0, dpHorizontalDynamicTrack.Children.Count);
            var hopPointMarkTB = GetStopMarkTextBlock("跳点", HorizontalAlignment.Center);
            var priceDiffMarkTB = GetStopMarkTextBlock("价格", HorizontalAlignment.Center);
            var profitMarkTB = GetStopMarkTextBlock("盈亏￥", HorizontalAlignment.Center);
            var profitRateMarkTB = GetStopMarkTextBlock("盈亏%", HorizontalAlignment.Center);
            unitLossProfit.ChangeStyleToVertival();
            gridStop.AddChildFLight(unitLossProfit.CheckLoss, 0, 0);
            gridStop.AddChildFLight(unitLossProfit.CheckProfit, 2, 0);
            gridStop.AddChildFLight(unitLossProfit.NumberStopLossPoint, 0, 1);
            gridStop.AddChildFLight(hopPointMarkTB, 1, 1);
            gridStop.AddChildFLight(unitLossProfit.NumberStopProfitPoint, 2, 1);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossPrice, 0, 2);
            gridStop.AddChildFLight(priceDiffMarkTB, 1, 2);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitPrice, 2, 2);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossExpected, 0, 3);
            gridStop.AddChildFLight(profitMarkTB, 1, 3);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitExpected, 2, 3);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossExpectedRate, 0, 4);
            gridStop.AddChildFLight(profitRateMarkTB, 1, 4);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitExpectedRate, 2, 4);
            gridStop.AddChildFLight(unitLossProfit.CheckDynamicTrack, 0, 5, 3, 1);
            gridStop.AddChildFLight(unitLossProfit.DoubleTrackUnit, 0, 6);
            gridStop.AddChildFLight(unitLossProfit.DpValid, 0, 7, 3, 1);

            // One column capped at 480 holds rbTrade. Vertical form shows the full summary on the
            // button itself.
            this.gridTradeBtn.AddColumns(new GridLength(1, GridUnitType.Star));
            this.gridTradeBtn.ColumnDefinitions[0].MaxWidth = 480;
            gridTradeBtn.Margin = new Thickness(8, 12, 8, 0);
            gridTradeBtn.AddChildFLight(rbTrade, 0, 0);

            // The contract texts are detached from the horizontal strip before being placed into
            // rows 0–2.
            this.borderHorizontalBottom.Child = null;
            this.dpVerticalConditionEntry.Children.RemoveRange(0, dpVerticalConditionEntry.Children.Count);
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

        private void ChangeFormToHorizontalTraditional()
        {
            RemoveAllGridChildren();

            // Uses the same column scheme as horizontal three-key, with a 226px top row.
            this.gridMain.AddRows(new GridLength(_horizontalFirstRowMaxHeightTraditional, GridUnitType.Pixel),
                new GridLength(1, GridUnitType.Star),
                new GridLength(28, GridUnitType.Pixel));
            this.gridMain.AddColumns(new GridLength(_horizontalPriceColumnMaxWidthTraditional, GridUnitType.Star),
                new GridLength(1, GridUnitType.Pixel),
                new GridLength(386, GridUnitType.Star),
                new GridLength(1, GridUnitType.Pixel),
                new GridLength(_horizontalTradeBtnColumnMaxWidthTraditional, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star)); // 调整pri\工具栏\trade三个空间占比
            this.gridMain.AddChildFLight(gridPriceVolume, 0, 0);
            this.gridMain.AddChildFLight(gridStop, 2, 0);
            this.gridMain.AddChildFLight(gridTradeBtn, 4, 0);
            this.gridMain.AddChildFLight(gridContractCondition, 0, 2, 6, 1);
            gridMain.ColumnDefinitions[0].MaxWidth = _horizontalPriceColumnMaxWidthTraditional;
            gridMain.ColumnDefinitions[4].MaxWidth = _horizontalTradeBtnColumnMaxWidthTraditional;

            var stopLine = new Border { BorderThickness = new Thickness(1, 0, 0, 0), Width = 1 };
            stopLine.SetBorderBrushKey(Privotec.UI.BrushKeys.F4);
            var tradeBtnLine = new Border { BorderThickness = new Thickness(1, 0, 0, 0), Width = 1 };
            tradeBtnLine.SetBorderBrushKey(Privotec.UI.BrushKeys.F4);
            this.gridMain.AddChildFLight(stopLine, 1, 0, 1, 2); // 左侧分界线
            this.gridMain.AddChildFLight(tradeBtnLine, 3, 0, 1, 2); // 右侧分界线.
 
            // The price column stacks the account, side group, offset group, price and volume in
            // five star-weighted rows.
            this.gridPriceVolume.AddRows(new GridLength(16, GridUnitType.Star),
                new GridLength(39, GridUnitType.Star),
                new GridLength(_verticalTradeBtnRowMaxHeightTraditional, GridUnitType.Star),
                new GridLength(64, GridUnitType.Star),
                new GridLength(46, GridUnitType.Star));
            gridPriceVolume.Margin = new Thickness(8, 13, 0, 0);
            stackPrice.Margin = new Thickness(0, 0, 8, 0);
            stackVolumn.Margin = new Thickness(0, 0, 8, 0);
            gridBuySellbtn.Margin = new Thickness(0, 12, 8, 0);
            gridClosebtn.Margin = new Thickness(0, 12, 8, 4);
            this.gridPriceVolume.AddChildFLight(_accountControl, 0, 0, 1, 1);
            this.gridPriceVolume.AddChildFLight(gridBuySellbtn, 0, 1, 1, 1);
            this.gridPriceVolume.AddChildFLight(gridClosebtn, 0, 2, 1, 1);
            this.gridPriceVolume.AddChildFLight(stackPrice, 0, 3);
            this.gridPriceVolume.AddChildFLight(stackVolumn, 0, 4);


            // The same eight-by-eight stop grid as horizontal three-key, with absolute price
            // fields in place of price offsets.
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

            var topBorder = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Height = 1, Margin = new Thickness(-8, 0, -8, 0) };
            topBorder.SetBorderBrushKey(Privotec.UI.BrushKeys.F4);
            var bottomBorder = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Height = 1, Margin = new Thickness(-8, 0, -8, 0) };
            bottomBorder.SetBorderBrushKey(Privotec.UI.BrushKeys.F4);
            this.gridStop.AddChildFLight(topBorder, 0, 3, 8, 1);
            this.gridStop.AddChildFLight(bottomBorder, 0, 6, 8, 1);
            unitLossProfit.ChangeStyleToHorizontal();
            // The dock panel survives rebuilds, so it is cleared before the two dynamic-track
            // controls are added again.
            this.dpHorizontalDynamicTrack.Children.Clear();
            this.dpHorizontalDynamicTrack.AddChildFLight(unitLossProfit.CheckDynamicTrack, Dock.Left);
            this.dpHorizontalDynamicTrack.AddChildFLight(unitLossProfit.DoubleTrackUnit, Dock.Left);
            var stopHopPointMarkTB = GetStopMarkTextBlock("跳点");
            var priceDiffStopMarkTB = GetStopMarkTextBlock("价格");
            var profitMarkTB = GetStopMarkTextBlock("盈亏￥");
            var profitRateMarkTB = GetStopMarkTextBlock("盈亏%");
            var profitHopPointMarkTB = GetStopMarkTextBlock("跳点");
            var priceDiffProfitMarkTB = GetStopMarkTextBlock("价格");
            var profitProfitMarkTB = GetStopMarkTextBlock("盈亏￥");
            var profitRateProfitMarkTB = GetStopMarkTextBlock("盈亏%");
            gridStop.AddChildFLight(unitLossProfit.CheckLoss, 0, 1);
            gridStop.AddChildFLight(unitLossProfit.CheckProfit, 0, 5);
            gridStop.AddChildFLight(unitLossProfit.NumberStopLossPoint, 1, 1);
            gridStop.AddChildFLight(stopHopPointMarkTB, 1, 0);
            gridStop.AddChildFLight(profitHopPointMarkTB, 1, 4);
            gridStop.AddChildFLight(unitLossProfit.NumberStopProfitPoint, 1, 5);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossPrice, 3, 1);
            gridStop.AddChildFLight(priceDiffStopMarkTB, 3, 0);
            gridStop.AddChildFLight(priceDiffProfitMarkTB, 3, 4);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitPrice, 3, 5);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossExpected, 5, 1);
            gridStop.AddChildFLight(profitMarkTB, 5, 0);
            gridStop.AddChildFLight(profitProfitMarkTB, 5, 4);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitExpected, 5, 5);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopLossExpectedRate, 7, 1);
            gridStop.AddChildFLight(profitRateMarkTB, 7, 0);
            gridStop.AddChildFLight(profitRateProfitMarkTB, 7, 4);
            gridStop.AddChildFLight(unitLossProfit.DoubleStopProfitExpectedRate, 7, 5);
            gridStop.AddChildFLight(dpHorizontalDynamicTrack, 1, 2, 7, 1); // 动态追踪开关、下拉框.
            gridStop.AddChildFLight(unitLossProfit.DpValid, 0, 7, 8, 1); // 止损止盈有效.

            gridTradeBtn.Margin = new Thickness(8, 13, 8, 0);
            // Two rows: the summary texts above, and rbTrade below capped at 36px.
            gridTradeBtn.AddRows(new GridLength(1, GridUnitType.Star));
            gridTradeBtn.AddRows(new GridLength(1, GridUnitType.Star));
            this.gridTradeBtn.RowDefinitions[1].MaxHeight = _maxTradeBtnRowHeightTraditional;
            gridTradeBtn.AddChildFLight(stackTradeInfo, 0, 0);
            gridTradeBtn.AddChildFLight(rbTrade, 0, 1);

            // The contract texts move into the bottom dock strip on one line, as in horizontal
            // three-key.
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

        /// <summary>
        /// Builds the summary texts and rbTrade. rbTrade starts checked and in buy style, and
        /// UpdateTraditionalTradeButtonShowMark fills in the texts later.
        /// </summary>
        private void InitTraditionalTradeButton()
        {
            tbInstrument = new TextBlock { Opacity = 0.87 };
            tbVolumn = new TextBlock { Opacity = 0.87, Margin = new Thickness(0, 7, 0, 7) };
            tbOrderPrice = new TextBlock { Opacity = 0.87 };
            tbInstrument.SetForegroundKey(Privotec.UI.BrushKeys.C1);
            tbVolumn.SetForegroundKey(Privotec.UI.BrushKeys.C1);
            tbOrderPrice.SetForegroundKey(Privotec.UI.BrushKeys.C1);
            stackTradeInfo = new StackPanel { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
            stackTradeInfo.Children.Add(tbInstrument);
            stackTradeInfo.Children.Add(tbVolumn);
            stackTradeInfo.Children.Add(tbOrderPrice);

            rbTrade = new BuySellRadioButton { IsChecked = true, IsBuy = true, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, CornerRadius = new CornerRadius(2) };
        }

        private void InitTraditionalPriceVolume()
        {
            // Buy and open start checked. Corner radii and border thicknesses make each group look
            // like one segmented control.
            rbBuy = new BuySellRadioButton { Content = "买入", IsBuy = true, IsChecked = true, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, CornerRadius = new CornerRadius(2, 0, 0, 2), BorderThickness = new Thickness(1, 1, 0.5, 1) };
            rbSell = new BuySellRadioButton { Content = "卖出", IsBuy = false, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, CornerRadius = new CornerRadius(0, 2, 2, 0), BorderThickness = new Thickness(0.5, 1, 1, 1) };
            gridBuySellbtn = new Grid();
            gridBuySellbtn.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            gridBuySellbtn.AddChildFLight(rbBuy, 0, 0);
            gridBuySellbtn.AddChildFLight(rbSell, 1, 0);

            rbOpen = new BuySellRadioButton { Content = "开仓", IsChecked = true, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, CornerRadius = new CornerRadius(2, 0, 0, 2), BorderThickness = new Thickness(1, 1, 1, 1) };
            rbClose = new BuySellRadioButton { Content = "平仓", HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, BorderThickness = new Thickness(0, 1, 0, 1) };
            rbCloseToday = new BuySellRadioButton { Content = "平今", HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, CornerRadius = new CornerRadius(0, 2, 2, 0), BorderThickness = new Thickness(1, 1, 1, 1) };
            gridClosebtn = new Grid();
            gridClosebtn.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            gridClosebtn.AddChildFLight(rbOpen, 0, 0);
            gridClosebtn.AddChildFLight(rbClose, 1, 0);
            gridClosebtn.AddChildFLight(rbCloseToday, 2, 0);
        }

        /// <summary>
        /// Redraws the labels, then tells the stop control the chosen side and the open price
        /// resolved for that side. This keeps the stop values in step, for example when switching
        /// from buy to sell.
        /// </summary>
        private void OnMarkBtnChecked(object sender, RoutedEventArgs e)
        {
            UpdateTraditionalTradeButtonShowMark();
            var orderSide = (bool)rbBuy.IsChecked ? OrderSide.Buy : OrderSide.Sell;
            unitLossProfit.OpenOrderSide = orderSide;

            var actualPrice = GetRealOpenOrderPrice(orderSide);
            unitLossProfit.OpenPrice = actualPrice;
        }

        private async void OnTraditionalTradeButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Side and offset are read exactly as in UpdateTraditionalTradeButtonShowMark.
            // Close-today is used when neither open nor close is checked.
            var orderSide = (bool)rbBuy.IsChecked ? OrderSide.Buy : OrderSide.Sell;
            var offset = (bool)rbOpen.IsChecked ? Offset.Open : ((bool)rbClose.IsChecked ? Offset.Close : Offset.CloseToday);
            // No action name is passed, so ConfirmOrderAction derives one from the side and
            // offset. Any error result is shown in a tip.
            var resultInfo = await CommonTradeHandle(orderSide, offset);

            if (resultInfo.IsError)
            {
                MessageShow.ShowTip(resultInfo.ErrorMsg, this.GetOwnerWindow(), null, "确定");
            }
        }

        #endregion
    }
}
