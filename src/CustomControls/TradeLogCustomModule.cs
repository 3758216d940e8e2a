/*
 * Registers TradeLogCustom under FutureWidgetKeys.QryTradeLog. Each CreateUIElement call returns a
 * new control, and CreateWidget always throws NotSupportedException.
 */
using Flight.FutureTrader.CustomControls;
using Hevo.Sdk.ModuleModel;
using System.Windows;

namespace Flight.FutureTrader.CustomControls
{
    public class TradeLogCustomModule : ViewableModule
    {
        public override string WidgetKey => FutureWidgetKeys.QryTradeLog;

        public override Widget CreateWidget()
        {
            throw new System.NotSupportedException();
        }

        public override UIElement CreateUIElement()
        {
            return new TradeLogCustom();
        }
    }
}
