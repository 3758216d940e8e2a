/*
 * Pairs the QryStopOrder widget key with a QryStopOrderCustom control.
 */
using System.Windows;
using Hevo.Sdk.ModuleModel;
using Flight.FutureTrader.CustomControls;

namespace Flight.FutureTrader
{
    public class QryStopOrderModule : ViewableModule
    {
        public override string WidgetKey
        {
            get { return TradeWidgetKeys.QryStopOrder; }
        }
        public override UIElement CreateUIElement()
        {
            // Each call builds a new control rather than reusing one.
            return new QryStopOrderCustom();
        }
    }
}
