/*
 * Pairs the account analysis widget key with an AccountAnalyzeBackControl element.
 */
using System.Windows;
using Hevo.Sdk.ModuleModel;

namespace Flight.FutureTrader
{
    public class AccountAnalyzeModule : ViewableModule
    {
        public override string WidgetKey
        {
            get { return TradeWidgetKeys.AccountAnalyze; }
        }
        public override UIElement CreateUIElement()
        {
            // Each call constructs a separate control instance.
            return new Flight.FutureTrader.AccountAnalyze.AccountAnalyzeBackControl();
        }
    }
}
