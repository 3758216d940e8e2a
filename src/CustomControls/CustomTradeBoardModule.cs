/*
 * Registers CustomTradeBoard as a viewable module under FutureWidgetKeys.ThreeKeyBoard. Each
 * CreateUIElement call returns a new board, while CreateWidget always throws
 * NotSupportedException.
 */
using Flight.FutureTrader.CustomControls;
using Hevo.Sdk.ModuleModel;
using System.Windows;

namespace Flight.FutureTrader.CustomControls
{
    public class CustomTradeBoardModule : ViewableModule
    {
        public override string WidgetKey => FutureWidgetKeys.ThreeKeyBoard;

        public override Widget CreateWidget()
        {
            throw new System.NotSupportedException();
        }

        public override UIElement CreateUIElement()
        {
            return new CustomTradeBoard();
        }
    }
}
