/*
 * Adds the capture package view as a module: its key is TradeWidgetKeys.TradeCapturePackage, and
 * CreateUIElement returns a new CapturePackageControl on each call.
 */
using Hevo.Sdk.ModuleModel;
using System;
using Flight.FutureTrader.CapturePackage;

namespace Flight.FutureTrader
{
    public class TradeCapturePackageModule : ViewableModule
    {
        public override string WidgetKey => TradeWidgetKeys.TradeCapturePackage;

        public override Widget CreateWidget()
        {
            throw new NotImplementedException();
        }

        public override System.Windows.UIElement CreateUIElement()
        {
            return new CapturePackageControl();
        }
    }
}
