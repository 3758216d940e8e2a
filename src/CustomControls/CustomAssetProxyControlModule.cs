/*
 * Registers CustomAssetProxyControl as a viewable module under FutureWidgetKeys.Asset.
 * CreateUIElement builds a new control per call, and CreateWidget throws NotSupportedException.
 */
using Hevo.Cbas;
using Hevo.Sdk.ModuleModel;
using System.Windows;

namespace Flight.FutureTrader.CustomControls
{
    public class CustomAssetProxyControlModule : ViewableModule
    {
        public override string WidgetKey => FutureWidgetKeys.Asset;

        public override Widget CreateWidget()
        {
            throw new System.NotSupportedException();
        }

        public override UIElement CreateUIElement()
        {
            return new CustomAssetProxyControl();
        }
    }
}
