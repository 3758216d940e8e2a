/*
 * Code-behind for a bordered panel whose three combo boxes are declared in its XAML. It exposes
 * each box's selection as a typed enum property. Setters store the enum as an int in
 * SelectedValue. Getters turn SelectedValue back into text and parse it, returning the enum's None
 * member when parsing fails. Two methods enable or disable a single fixed item and recolour it
 * with brush keys, and a change of instruction reports FOK or FAK selections through CbasCenter.
 */
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Business;
using Hevo.Interface;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    /// <summary>
    /// TradingInstructionsControl.xaml 的交互逻辑
    /// </summary>
    public partial class TradingInstructionsControl : Border
    {
        public TradingInstructionsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 开平类型
        /// 开 买开，卖开  
        /// 平 卖平，买平 平昨仓 平今仓
        /// </summary>
        public MouseOrderDirectionType MouseOrderDirectionType
        {
            get
            {
                MouseOrderDirectionType mouseOrderDirectionType;
                // SelectedValue holds the int the setter stored, so ToString gives digits.
                // Enum.TryParse accepts numeric text: an int 2 becomes "2" and parses to the
                // member with value 2, even if no member is defined for it. Text that is not a
                // number and not a member name yields None.
                if (!Enum.TryParse<MouseOrderDirectionType>(openCloseComboBox.SelectedValue.ToString(), out mouseOrderDirectionType))
                {
                    return MouseOrderDirectionType.None;
                }
                return mouseOrderDirectionType;
            }
            set
            {
                // Convert.ToInt32 stores the enum's numeric value. The combo box selects whichever
                // item has an equal selected value, so the XAML items must expose matching ints.
                openCloseComboBox.SelectedValue = Convert.ToInt32(value);
            }
        }

        public MouseOrderInstruction MouseOrderInstruction
        {
            get
            {
                MouseOrderInstruction instruction;
                if (!Enum.TryParse<MouseOrderInstruction>(tradingInstructionsBox.SelectedValue.ToString(), out instruction))
                {
                    return MouseOrderInstruction.None;
                }
                return instruction;
            }
            set
            {
                tradingInstructionsBox.SelectedValue = Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// 投机保值FLag
        /// </summary>
        public MouseOrderHedgeFlag HedgeFlag
        {
            get
            {
                MouseOrderHedgeFlag mouseOrderHedgeFlag;
                if (!Enum.TryParse<MouseOrderHedgeFlag>(InsureCombox.SelectedValue.ToString(), out mouseOrderHedgeFlag))
                {
                    return MouseOrderHedgeFlag.None;
                }
                return mouseOrderHedgeFlag;
            }
            set
            {
                InsureCombox.SelectedValue = Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// FOKIsEnable
        /// </summary>
        /// <param name="isEnable"></param>
        public void SetFokIsEnable(bool isEnable)
        {
            // Items[1] is the second entry in the XAML order, and the cast expects a ComboBoxItem.
            // Besides being disabled, the item is drawn with C3 when off and C2 when on.
            ComboBoxItem comboBoxItem = tradingInstructionsBox.Items[1] as ComboBoxItem;
            comboBoxItem.IsEnabled = isEnable;
            if (isEnable)
            {
                comboBoxItem.SetForegroundKey(BrushKeys.C2);
            }
            else
            {
                comboBoxItem.SetForegroundKey(BrushKeys.C3);
            }
        }

        /// <summary>
        /// AUTOIsEnable
        /// </summary>
        /// <param name="isEnable"></param>
        public void SetAutoIsEnable(bool isEnable)
        {
            // Same pattern applied to the first entry of openCloseComboBox.
            ComboBoxItem comboBoxItem = openCloseComboBox.Items[0] as ComboBoxItem;
            comboBoxItem.IsEnabled = isEnable;
            if (isEnable)
            {
                comboBoxItem.SetForegroundKey(BrushKeys.C2);
            }
            else
            {
                comboBoxItem.SetForegroundKey(BrushKeys.C3);
            }
        }

        private void tradingInstructionsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue can be null when the selection changes, and returning early keeps
            // ToString from being called on it.
            if (tradingInstructionsBox.SelectedValue == null)
            {
                return;
            }
            MouseOrderInstruction instruction;
            if (!Enum.TryParse<MouseOrderInstruction>(tradingInstructionsBox.SelectedValue.ToString(), out instruction))
            {
                return;
            }
            // Only FOK and FAK are reported, with codes 567 and 566. Any other instruction leaves
            // the switch without doing anything.
            switch (instruction)
            {
                case MouseOrderInstruction.FOK:
                    {
                        CbasCenter.SendCbas(567, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "切换FOK");
                        return;
                    }
                case MouseOrderInstruction.FAK:
                    {
                        CbasCenter.SendCbas(566, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "切换FAK");
                        return;
                    }
            }
        }
    }
}
