/*
 * Builds the grid strategy's settings panel. LoadData binds four check boxes and one combo box to
 * stored setting keys through SettingHelpers, and only then attaches the change handlers. Each
 * handler sends a CbasCenter.SendCbas report with its own numeric code, the same setting path and
 * a detail string. Toggling either line box also raises a full position or resting-order change
 * notification, so the dependent displays redraw.
 */
using Flight.Sdk;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.CustomControls.Strategy
{
    public partial class GridStrategySettingPage : StackPanel
    {
        public GridStrategySettingPage()
        {
            InitializeComponent();
            // LoadData uses the named controls, so it must run after InitializeComponent has
            // created them.
            LoadData();
        }

        private void LoadData()
        {
            SettingHelpers.CreateSettingCheckBox(ckbConfirm, "Strategy-Grid-StopConfirm", null, true, false, null);
            SettingHelpers.CreateSettingCheckBox(ckbAutoClose, "Strategy-Grid-AutoClosePosition", null, true, false, null);
            SettingHelpers.CreateSettingCheckBox(ckbShowOrderLine, "Strategy-Grid-OrderLine", null, false, false, null);
            SettingHelpers.CreateSettingCheckBox(ckbShowPosLine, "Strategy-Grid-PosLine", null, false, false, null);
            // The combo box gets these exact strings, and the selection handler reports the
            // selected string itself, so editing this list changes the reported text as well.
            List<string> closeOrderTypes = new List<string>() { "对手价", "最新价", "市价" };
            // The helper's return value replaces the field, so the SelectionChanged subscription
            // below goes to whatever control the helper hands back.
            this.cmbOrderType = SettingHelpers.CreateSettingComboBox(cmbOrderType, closeOrderTypes, "Strategy-Grid-CloseOrderType", "", 0, false);

            // Handlers are attached only after every control has its initial value, so values
            // applied during setup raise no reports.
            this.ckbConfirm.Checked += CkbConfirm_CheckChanged;
            this.ckbConfirm.Unchecked += CkbConfirm_CheckChanged;

            this.ckbAutoClose.Checked += CkbAutoClose_CheckChanged;
            this.ckbAutoClose.Unchecked += CkbAutoClose_CheckChanged;

            this.cmbOrderType.SelectionChanged += CmbOrderType_SelectionChanged;

            // The order-line and position-line boxes use separate Checked and Unchecked handlers:
            // both states refresh the lines, but only checking sends a report.
            this.ckbShowOrderLine.Checked += CkbShowOrderLine_Checked;
            this.ckbShowOrderLine.Unchecked += CkbShowOrderLine_Unchecked;


            this.ckbShowPosLine.Checked += CkbShowPosLine_Checked;
            this.ckbShowPosLine.Unchecked += CkbShowPosLine_Unchecked;
        }


        private void CmbOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string no = this.cmbOrderType.SelectedItem.ToString();
            CbasCenter.SendCbas(263, FKeyInput.Setting, FMouseInput.PopDialogBox, "自定义", "策略", "网格策略", "设置", no);
        }

        private void CkbAutoClose_CheckChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked == true treats an indeterminate (null) state like unchecked, and an
            // unchecked box puts "不" in front of the text.
            string no = (this.ckbAutoClose.IsChecked == true ? "" : "不") + "自动平仓";
            CbasCenter.SendCbas(262, FKeyInput.Setting, FMouseInput.PopDialogBox, "自定义", "策略", "网格策略", "设置", no);
        }

        private void CkbConfirm_CheckChanged(object sender, RoutedEventArgs e)
        {
            // Checked builds "勾选操作确认", and unchecked or null builds "取消操作确认".
            string no = (this.ckbConfirm.IsChecked == true ? "勾选" : "取消") + "操作确认";
            CbasCenter.SendCbas(261, FKeyInput.Setting, FMouseInput.PopDialogBox, "自定义", "策略", "网格策略", "设置", no);
        }

        private void CkbShowPosLine_Checked(object sender, RoutedEventArgs e)
        {
            UpdatePositionLine();
            CbasCenter.SendCbas(264, FKeyInput.Setting, FMouseInput.PopDialogBox, "自定义", "策略", "网格策略", "设置", "显示成本价线");
        }

        private void CkbShowOrderLine_Checked(object sender, RoutedEventArgs e)
        {
            UpdateOrderLine();
            CbasCenter.SendCbas(265, FKeyInput.Setting, FMouseInput.PopDialogBox, "自定义", "策略", "网格策略", "设置", "显示委托价线");
        }

        private void CkbShowPosLine_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdatePositionLine();
        }

        private void CkbShowOrderLine_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateOrderLine();
        }

        private void UpdatePositionLine()
        {
            // Creates a new sender with UpdateTradeToolBar set to false and raises a change for
            // every position, so displays that depend on positions pick up the new setting.
            new HevoClientPosSender() { UpdateTradeToolBar = false }.AllPositionChanged();
        }

        private void UpdateOrderLine()
        {
            // Does the same for resting orders, through a new order sender.
            new HevoClientOrderSender() { UpdateTradeToolBar = false }.AllRestingOrderChanged();
        }
    }
}
