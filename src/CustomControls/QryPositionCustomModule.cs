/*
 * Exposes QryPositionCustom as a viewable module keyed by FutureWidgetKeys.QryPositionInfo. Each
 * CreateUIElement call builds a new view, and CreateWidget throws NotSupportedException.
 */
using Flight.FutureTrader.CustomControls;
using Hevo.Sdk.ModuleModel;
using System.Windows;

namespace Flight.FutureTrader.CustomControls
{
    public class QryPositionCustomModule : ViewableModule
    {
        public override string WidgetKey => FutureWidgetKeys.QryPositionInfo;

        public override Widget CreateWidget()
        {
            throw new System.NotSupportedException();
        }

        public override UIElement CreateUIElement()
        {
            return new QryPositionCustom();
        }
    }
}
