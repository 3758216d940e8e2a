/*
 * Pairs the trade toolbar widget key with a TradeToolBarWidget control.
 */
using System.Windows;
using Hevo.Sdk.ModuleModel;
using Flight.FutureTrader.TradeToolBar;

namespace Flight.FutureTrader
{
    public class TradeToolBarModule : ViewableModule
    {
        public override string WidgetKey
        {
            get { return TradeWidgetKeys.TradeToolBar; }
        }
        public override UIElement CreateUIElement()
        {
            // A new toolbar widget is constructed on every call.
            return new TradeToolBarWidget();
        }
    }
}
