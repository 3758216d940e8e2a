/*
 * Builds a horizontal strip of link-styled text blocks that open the condition-order,
 * draw-line-order and stop-loss-open windows for one broker account. The constructor creates the
 * text blocks once and hooks the visibility and hotkey-change events. Each time the control
 * becomes visible, RefreshEntry rebuilds the strip. It shows the links only when
 * TradeHelper.SupportCondiOrder accepts the account, and it adds the draw-line link only for the
 * FutureTrader product type. Each tooltip adds the enabled global hotkey for its action and is
 * rebuilt when one of those three hotkeys changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ths.Sdk;
using Flight.Base;
using Privotec.UI;
using System.Runtime.CompilerServices;
using Flight.Quote;
using Flight.FutureTrader;
using Flight.Sdk;
using Privotec.Common;
using Privotec.Interface;
using Privotec.Sdk;
using Flight.API;
using Privotec.UI.Controls;

namespace Flight.FutureTrader.CustomControls
{
    public class ConditionEntryControl : Border, IDisposable
    {
        TextBlock txtQuick;

        TextBlock txtCondition;

        TextBlock txtConditionLine;

        TextBlock txtStopOpen;

        public BrokerAccount Account { get; set; }

        StackPanel bottomPanel = new StackPanel() { Orientation = Orientation.Horizontal };

        /// <summary>
        /// Public field set by the owner; it is read only when the condition link is clicked.
        /// </summary>
        public Code_F CurrentCode = Code_F._badValue;
        public ConditionEntryControl(BrokerAccount account)
        {
            Account = account;
            // A resource reference rather than a fixed value, so the font size follows later
            // changes to the FontKeys.Small resource.
            this.SetResourceReference(Control.FontSizeProperty, FontKeys.Small);
            InitMain();
            // The panel starts empty; children are added only by RefreshEntry, which runs when the
            // control becomes visible.
            Child = bottomPanel;
            IsVisibleChanged += OnVisibleChanged;
            // A static event, so this subscription keeps the control reachable until Dispose
            // removes it.
            Ths.Sdk.ConsoleEvents.ChangeHotKeyExplain += UpdateToolTipWhenChange;
        }

        void InitMain()
        {
            txtQuick = new TextBlock() { Text = "快捷下单：", Margin = new Thickness(5, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };

            txtCondition = new TextBlock() { Text = "条件单", VerticalAlignment = VerticalAlignment.Center };
            TextBlockExtension.SetForegroundKey(txtCondition, BrushKeys.Blue6);
            // If the resource is missing or is not a Style, the cast yields null and the text
            // block keeps its default style.
            txtCondition.Style = Application.Current.Resources["LinkTextBlock"] as Style;
            txtCondition.MouseLeftButtonDown += TxtCondition_MouseLeftButtonDown;


            txtConditionLine = new TextBlock() { Text = "画线下单", Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            TextBlockExtension.SetForegroundKey(txtConditionLine, BrushKeys.Blue6);
            txtConditionLine.Style = Application.Current.Resources["LinkTextBlock"] as Style;
            txtConditionLine.MouseLeftButtonDown += TxtConditionLine_MouseLeftButtonDown;


            txtStopOpen = new TextBlock() { Text = "止损开仓", Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            TextBlockExtension.SetForegroundKey(txtStopOpen, BrushKeys.Blue6);
            txtStopOpen.Style = Application.Current.Resources["LinkTextBlock"] as Style;
            txtStopOpen.MouseLeftButtonDown += TxtStopOpen_MouseLeftButtonDown;

            // Needs all three link text blocks, so it must run after they are created.
            UpdateToolTip();
        }

        private void UpdateToolTipWhenChange(HotkeyEnum hotkeyEnum)
        {
            // Only these three hotkeys appear in this control's tooltips; changes to any other
            // hotkey are ignored.
            if (hotkeyEnum == HotkeyEnum.ConditionOrder || hotkeyEnum == HotkeyEnum.DrawLineOrder || hotkeyEnum == HotkeyEnum.StopLossOrder)
            {
                UpdateToolTip();
            }
        }

        private void UpdateToolTip()
        {
            // Looks only at enabled entries: none enabled gives null, so the tooltip is just the
            // caption; more than one enabled entry for the same hotkey makes SingleOrDefault
            // throw.
            var keyConditionOrder = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable).SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.ConditionOrder)?.GlobalHotKeyValue;
            // The value "无" is treated as no hotkey, so the tooltip shows only the caption; a
            // value such as "F5" is appended directly after the caption.
            keyConditionOrder = keyConditionOrder == "无" ? string.Empty : keyConditionOrder;

            txtCondition.ToolTip = "条件单" + keyConditionOrder;

            var keyDrawLineOrder = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable).SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.DrawLineOrder)?.GlobalHotKeyValue;
            keyDrawLineOrder = keyDrawLineOrder == "无" ? string.Empty : keyDrawLineOrder;

            txtConditionLine.ToolTip = "画线下单" + keyDrawLineOrder;

            var keyStopLossOrder = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable).SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.StopLossOrder)?.GlobalHotKeyValue;
            keyStopLossOrder = keyStopLossOrder == "无" ? string.Empty : keyStopLossOrder;

            txtStopOpen.ToolTip = "止损开仓" + keyStopLossOrder;
        }

        public void RefreshEntry()
        {
            // Clearing first makes repeated calls safe: adding an element that already has a
            // parent panel would make WPF throw.
            bottomPanel.Children.RemoveRange(0, bottomPanel.Children.Count);

            // Unsupported accounts get an empty strip, and the "快捷下单：" caption is left out too.
            if (TradeHelper.SupportCondiOrder(Account))
            {
                bottomPanel.Children.Add(txtQuick);
                bottomPanel.Children.Add(txtCondition);

                if (ApiController.Instance.productType == ProductType.FutureTrader)
                {
                    bottomPanel.Children.Add(txtConditionLine);
                }

                bottomPanel.Children.Add(txtStopOpen);
            }
        }

        /// <summary>
        /// Rebuilding on each show picks up an Account or product type that changed while the
        /// control was hidden.
        /// </summary>
        void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                RefreshEntry();
            }
        }

        private void TxtConditionLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Works as a toggle: it opens a new window for UserManger.Current.PrivotecCurrentCode
            // if none is open, otherwise it closes the open one.
            var ConditionLineSetWindow = AppManager.GetInstance().GetOpenedWin<Flight.FutureTrader.ConditionLineSetWindow>();
            if (ConditionLineSetWindow == null)
            {
                ConditionLineSetWindow = new Flight.FutureTrader.ConditionLineSetWindow(UserManger.Current.PrivotecCurrentCode);
                ConditionLineSetWindow.Show();
            }
            else
            {
                ConditionLineSetWindow.Close();
            }

            // Reports event id 25060 with its labels whether the click opened or closed the
            // window.
            CbasCenter.SendCbas(25060, FKeyInput.MouseLeftBtnClick, FMouseInput.MouseLeftBtnShortClick, "三键下单", "画线下单");
        }

        private void TxtCondition_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // While CurrentCode.IsBad is true, the window opens with an empty instrument id
            // instead of the bad code's id.
            ConditionInteractHelper.ShowConditionWindow(CurrentCode.IsBad ? "" : CurrentCode.InstrumentId, Account, null, false);

            CbasCenter.SendCbas(25061, FKeyInput.MouseLeftBtnClick, FMouseInput.MouseLeftBtnShortClick, "三键下单", "条件单");
        }

        private void TxtStopOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StopLossOpenWindow.ShowStopLossOpenWindow(Account);

            CbasCenter.SendCbas(25062, FKeyInput.MouseLeftBtnClick, FMouseInput.MouseLeftBtnShortClick, "三键下单", "止损开仓");
        }

        /// <summary>
        /// Empties the strip but keeps the text blocks, tooltips and handlers, so the next
        /// RefreshEntry or visibility change fills it again.
        /// </summary>
        public void ClearData()
        {
            bottomPanel.Children.RemoveRange(0, bottomPanel.Children.Count);
        }

        public void Dispose()
        {
            txtStopOpen.MouseLeftButtonDown -= TxtStopOpen_MouseLeftButtonDown;
            // Detaching from the static event lets this control be garbage-collected once the
            // owner drops it.
            Ths.Sdk.ConsoleEvents.ChangeHotKeyExplain -= UpdateToolTipWhenChange;
        }
    }
}
