/*
 * Confirmation dialog for creating a take-profit or stop-loss order on an existing position. The
 * constructor gives up with a tip and closes when no position is available; otherwise it builds
 * the header through InitView and then calls LoadData. InitView adds a line with the contract,
 * side and position lots, pre-fills the trigger volume and widens the window to fit that line. On
 * confirm, CheckData must pass before the don't-show-again choice is saved and broadcast and the
 * dialog returns true.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Jalsavan.Sdk;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Privotec.Interface;
using Privotec.UI;
using Privotec.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 止盈止损确认下单窗口
    /// </summary>
    public class ConfirmAddStopWin : ConfirmStopBaseWin
    {
        /// <summary>
        /// Minimum window width; InitView only widens the window beyond it, never below.
        /// </summary>
        private double _defualtWidth = 390;
        public ConfirmAddStopWin(Window parentWin, StopOrderInfo stopOrderInfo) : base(parentWin, stopOrderInfo)
        {
            Width = _defualtWidth;
            // _position is not assigned in this class; when it is null the window closes at once
            // and skips InitView, which reads _position.
            if (_position == null)
            {
                MessageShow.ShowTip("对应的持仓已不存在,损盈单创建失败!", AppManager.GetInstance().TradeMainWindow, null, "确定");
                this.Close();
                return;
            }
            InitView();
            LoadData();
        }


        /// <summary>
        /// 确认下单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            //检查价格是否合理
            if (!CheckData())
            {
                return;
            }

            //保存用户设置
            SettingManager.Instance.SetValue(ConfigureKeys.ShowCreateStopWin, this.checkBox.IsChecked.GetValueOrDefault() == true ? "false" : "true");
            // The setting saved above stores the inverse of the checkbox, so a checked box writes
            // "false", meaning do not show this window again. Listeners are notified only after
            // the save so they read the new value for this key.
            NotifyCommands.Instance.InvokeTradeSettingsChanged(ConfigureKeys.ShowCreateStopWin);

            this.DialogResult = true;
            this.Close();
        }

        protected override void InitView()
        {
            base.InitView();
            this.tbTitle.Text = this._stopOrderInfo.StopType == StopType.TakeProftStop ? "创建止盈单" : "创建止损单";
            this.Title = this.tbTitle.Text;


            // A sell stop is labelled as covering a long position; any other order side is
            // labelled short.
            PosSide side = this._stopOrderInfo.OrderSide == OrderSide.Sell ? PosSide.Long : PosSide.Short;
            StackPanel spTopContent = new StackPanel();
            spTopContent.Orientation = Orientation.Horizontal;
            spTopContent.Margin = new Thickness(20, 0, 0, 0);


            TextBlock textBlock1 = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
            textBlock1.Text = code.DisplayCode + " " + code.GetChineseName() + side.GetEnumDescription();
            textBlock1.SetForegroundKey(BrushKeys.C1);
            textBlock1.FontWeight = FontWeights.Bold;
            spTopContent.Children.Add(textBlock1);

            TextBlock textBlock2 = new TextBlock() { Margin = new Thickness(5, 0, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
            textBlock2.Text = $" 持仓{_position.Position}手，可用{_position.Position - _position.Frozen}手。";
            // The trigger volume defaults to held lots minus arbitrage lots and never goes below
            // 1: Position 5 with 2 arbitrage lots gives 3, and Position 0 gives 1.
            this.txtTriggerVol.Text = Math.Max(1, this._position.Position - _position.ArbitragePosition).ToString();
            textBlock2.SetForegroundKey(BrushKeys.C1);
            spTopContent.Children.Add(textBlock2);

            gridContent.AddChild(spTopContent, 0, 0);

            checkBox.Content = "不再提示，默认全部持仓手数";
            this.btnConfirm.Click += BtnConfirm_Click;
            this.Content = dock;

            //根据内容大小，设置窗口
            FormattedText formatText1 = ChartHelpers.GetFormattedText(textBlock1.Text, Theme.Brushes[BrushKeys.C1], 14);
            FormattedText formatText2 = ChartHelpers.GetFormattedText(textBlock2.Text, Theme.Brushes[BrushKeys.C1], 14);
            // Both texts are measured at size 14, then the 5 margin and 20 for borders are added.
            // For example, 300 + 5 + 120 + 20 = 445 beats 390, while a total of 350 keeps 390.
            double conWidth = formatText1.Width + textBlock2.Margin.Left + formatText2.Width + 20;//内容长度+边框
            this.Width = conWidth > _defualtWidth ? conWidth : _defualtWidth;
        }
    }
}
