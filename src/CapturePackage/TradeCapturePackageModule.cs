/*
 * Exposes the trade capture package as a viewable module: it reports its widget key from
 * FutureWidgetKeys and builds a new CapturePackageControl whenever a UI element is requested.
 */
using Flight.Base;
using Flight.FutureTrader.CapturePackage;
using Flight.TradeCenter.API;
using Flight.TradeCenter.Controls;
using Hevo.Sdk;
using Hevo.Sdk.ModuleModel;
using Hevo.Sdk.ResourceModel;
using Hevo.UI;

namespace Flight.FutureTrader.CapturePackage
{
    public class TradeCapturePackageModule : ViewableModule
    {
        public override string WidgetKey => FutureWidgetKeys.TradeCapturePackage;

        public override System.Windows.UIElement CreateUIElement()
        {
            return new CapturePackageControl();
        }
    }
}
