/*
 * Confirmation dialog for modifying an existing take-profit or stop-loss order, optionally while
 * switching it between the two types. The constructor records the switch flag before InitView so
 * the header can depend on it, then calls LoadData. InitView titles the window from the live order
 * list and adds a coloured question line when the type changes. It also restores the
 * don't-show-again checkbox from settings. Confirm passes through CheckData, saves the checkbox
 * under the modify key, broadcasts the change and closes with a true result.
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
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 止盈止损确认下单窗口
    /// </summary>
    public class ConfirmEditStopWin : ConfirmStopBaseWin
    {
        //是否改变止盈止损的类型订单
        private bool _isChangeStopType = false;
        public ConfirmEditStopWin(Window parentWin, StopOrderInfo stopOrderInfo,bool isChangeStopType) : base(parentWin, stopOrderInfo)
        {
            // This must be set before InitView, which reads it to decide whether to build the
            // type-switch line.
            _isChangeStopType = isChangeStopType;
            Width = 390;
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
            SettingManager.Instance.SetValue(ConfigureKeys.ShowMotifyStopWin, this.checkBox.IsChecked.GetValueOrDefault() == true ? "false" : "true");
            // The value saved above is the inverse of the checkbox, matching how InitView reads it
            // back. Listeners are told after the save so they see the new value.
            NotifyCommands.Instance.InvokeTradeSettingsChanged(ConfigureKeys.ShowMotifyStopWin);

            this.DialogResult = true;
            this.Close();
        }

        protected override void InitView()
        {
            base.InitView();
            // The order is looked up by StopID among the valid orders of the main broker account,
            // so the title reflects its current type. When it is not found, the passed info is
            // used instead.
            StopOrderInfo stopOrder = StopOrderOp.GetValidOrder(TradeCallerManager.Main.BrokerAccount).Find(x => { return x.StopID == this._stopOrderInfo.StopID; }) ?? this._stopOrderInfo;
            this.tbTitle.Text = stopOrder.StopType == StopType.TakeProftStop ? "修改止盈单" : "修改止损单";
            this.Title = this.tbTitle.Text;

            if (_isChangeStopType)
            {
                StopType OldType = this._stopOrderInfo.StopType;
                // Only two types are handled: stop-loss flips to take-profit, and anything else
                // flips to stop-loss.
                StopType NewType = OldType == StopType.StopLossStop ? StopType.TakeProftStop : StopType.StopLossStop;

                StackPanel spTopContent = new StackPanel();
                spTopContent.Orientation = Orientation.Horizontal;
                spTopContent.Margin = new Thickness(20, 0, 20, 0);

                // The line is a sentence of five text blocks in order: a lead-in, the NewType
                // label, a connector, the OldType label and a question mark.
                TextBlock textBlock1 = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
                textBlock1.Text = "确定将";
                textBlock1.SetForegroundKey(BrushKeys.C1);
                spTopContent.Children.Add(textBlock1);

                TextBlock textBlock2 = new TextBlock() { Margin = new Thickness(5, 0, 5, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
                textBlock2.Text = NewType.GetEnumDescription() + "单";
                // Stop-loss labels use the red brush and take-profit labels the green one; the
                // OldType label below follows the same rule.
                textBlock2.SetForegroundKey(NewType == StopType.StopLossStop ? BrushKeys.Red5 : BrushKeys.Green5);
                spTopContent.Children.Add(textBlock2);


            TextBlock textBlock3 = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
            textBlock3.Text = "转换为";
            textBlock3.SetForegroundKey(BrushKeys.C1);
            spTopContent.Children.Add(textBlock3);

            TextBlock textBlock4 = new TextBlock() { Margin = new Thickness(5, 0, 5, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
                textBlock4.Text = OldType.GetEnumDescription() + "单";
                textBlock4.SetForegroundKey(OldType == StopType.StopLossStop ? BrushKeys.Red5 : BrushKeys.Green5);
                spTopContent.Children.Add(textBlock4);

                TextBlock textBlock5 = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
                textBlock5.Text = "？";
                textBlock5.SetForegroundKey(BrushKeys.C1);
                spTopContent.Children.Add(textBlock5);

                gridContent.AddChild(spTopContent, 0, 0);
            }

            checkBox.Content = "不再提示";
            // The box is checked when the stored value is anything but "true" (case ignored). The
            // default "true" leaves it unchecked. BtnConfirm_Click writes "false" when the box is
            // checked, so the choice round-trips.
            this.checkBox.IsChecked = !SettingManager.Instance.GetValue(ConfigureKeys.ShowMotifyStopWin, "true", true).Equals("true", StringComparison.OrdinalIgnoreCase);
            this.btnConfirm.Click += BtnConfirm_Click;
            this.Content = dock;
        }
    }
}
