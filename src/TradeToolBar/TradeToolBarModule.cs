/*
 * Registers TradeToolBarWidget under FutureWidgetKeys.TradeToolBar. CreateUIElement builds a new
 * toolbar per call, and CreateWidget always throws NotSupportedException.
 */
using Flight.FutureTrader.CustomControls;
using Hevo.Sdk.ModuleModel;
using System.Windows;
namespace Flight.FutureTrader.TradeToolBar
{
    public class TradeToolBarModule : ViewableModule
    {
        public override string WidgetKey => FutureWidgetKeys.TradeToolBar;

        public override Widget CreateWidget()
        {
            throw new System.NotSupportedException();
        }

        public override UIElement CreateUIElement()
        {
            return new TradeToolBarWidget();
        }
    }
}
