/*
 * Pairs the ThreeKeyBoard widget key with a CustomTradeBoard control, although the control's type
 * name differs from the key's name.
 */
using System.Windows;
using Hevo.Sdk.ModuleModel;
using Flight.FutureTrader.CustomControls;

namespace Flight.FutureTrader
{
    public class ThreeKeyBoardModule : ViewableModule
    {
        public override string WidgetKey
        {
            get { return TradeWidgetKeys.ThreeKeyBoard; }
        }
        public override UIElement CreateUIElement()
        {
            // A new control is constructed on each call.
            return new CustomTradeBoard();
        }
    }
}
