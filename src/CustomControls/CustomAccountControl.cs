/*
 * Shows the current trading account as an icon followed by a text label that trims with an
 * ellipsis. The label reads the counter name, a dash and the broker account while the state is
 * TRADE_READY_State, and a fixed not-logged-in text in any other state. The label is filled once
 * in the constructor and again on every FlightStateChanged from UserManger.Current. Dispose
 * removes that subscription.
 */
using Flight.API;
using Flight.TradeCenter;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Flight.FutureTrader.CustomControls
{
    public class CustomAccountControl : ContentControl, IDisposable
    {
        DockPanel dockAccount;
        TextBlock tbAccount;
        ContextMenu accountMenu = new ContextMenu();

        public CustomAccountControl()
        {
            this.IsTabStop = false;

            Style style = System.Windows.Application.Current.Resources["CustomComboBox"] as Style;
            // Keyed by type, so every Button placed inside this control picks up the application's
            // CustomComboBox style.
            this.Resources.Add(typeof(Button), style);

            dockAccount = new DockPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center
            };

            HevoIconConst icon = new HevoIconConst("DrawingGroup.RMBColor")
            {
                Width = 14,
                Margin = new Thickness(0, 0, 5, 0)
            };

            tbAccount = new TextBlock()
            {
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            tbAccount.MouseEnter += TbAccount_MouseEnter;
            tbAccount.SetResourceReference(TextBlock.FontSizeProperty, FontKeys.Smaller);

            dockAccount.AddChildFLight(icon, Dock.Left);
            dockAccount.AddChildFLight(tbAccount, Dock.Left);

            this.Content = dockAccount;

            UpdateAccountByFlightState();

            UserManger.Current.FlightStateChanged += OnFlightStateChanged;
        }

        private void TbAccount_MouseEnter(object sender, MouseEventArgs e)
        {
            //判断是否截断 并设置tooltip
            tbAccount.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Measuring with unlimited space gives the untrimmed text width. When that exceeds the
            // laid-out width (for example 180 against 120), the ellipsis is hiding text, so the
            // full text goes into the tooltip.
            if (tbAccount.DesiredSize.Width > tbAccount.ActualWidth)
            {
                tbAccount.ToolTip = tbAccount.Text;
            }
            else
            {
                tbAccount.ToolTip = null;
            }

        }

        private void OnFlightStateChanged(FlightState obj)
        {
            // The passed state is ignored and the method rereads CurrentFlightState, so the
            // constructor and the event apply one rule.
            UpdateAccountByFlightState();
        }

        public void UpdateAccountByFlightState()
        {
            if (UserManger.Current.CurrentFlightState == FlightState.TRADE_READY_State)
            {
                tbAccount.Text = UserManger.Current.Counter.CounterName + "-" + Trader.Current.AdapterCfg.BrokerAccount;
            }
            else
            {
                tbAccount.Text = "未登录";
            };
        }

        public void Dispose()
        {
            // Call this when the control is discarded. Otherwise the handler registered on
            // UserManger.Current keeps the control reachable and still updating.
            UserManger.Current.FlightStateChanged -= OnFlightStateChanged;
        }
    }

}
