/*
 * Pairs the grid strategy trade widget key with a GridStrategyCustom control that is built on
 * demand.
 */
using System.Windows;
using Hevo.Sdk.ModuleModel;
using Flight.FutureTrader.CustomControls.Strategy;

namespace Flight.FutureTrader
{
    public class GridStrategyTradeModule : ViewableModule
    {
        public override string WidgetKey
        {
            get { return TradeWidgetKeys.GridStrategyTrade; }
        }
        public override UIElement CreateUIElement()
        {
            // Each call yields a new, distinct control.
            return new GridStrategyCustom();
        }
    }
}
