/*
 * Pairs the QryTradeLog widget key with a TradeLogCustom control.
 */
using System.Windows;
using Hevo.Sdk.ModuleModel;
using Flight.FutureTrader.CustomControls;

namespace Flight.FutureTrader
{
    public class QryTradeLogModule : ViewableModule
    {
        public override string WidgetKey
        {
            get { return TradeWidgetKeys.QryTradeLog; }
        }
        public override UIElement CreateUIElement()
        {
            // Every call constructs its own TradeLogCustom instance.
            return new TradeLogCustom();
        }
    }
}
