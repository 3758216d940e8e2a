/*
 * Makes QryTradeCustom available under FutureWidgetKeys.QryTradeInfo. CreateUIElement constructs a
 * new control per call, and CreateWidget throws NotSupportedException.
 */
using Flight.FutureTrader.CustomControls;
using Hevo.Sdk.ModuleModel;
using System.Windows;

namespace Flight.FutureTrader.CustomControls
{
    public class QryTradeCustomModule : ViewableModule
    {
        public override string WidgetKey => FutureWidgetKeys.QryTradeInfo;

        public override Widget CreateWidget()
        {
            throw new System.NotSupportedException();
        }

        public override UIElement CreateUIElement()
        {
            return new QryTradeCustom();
        }
    }
}
