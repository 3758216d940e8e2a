/*
 * Pairs the keyboard order widget key with a KeyBoardOrderWidget element.
 */
using System.Windows;
using Hevo.Sdk.ModuleModel;

namespace Flight.FutureTrader
{
    public class KeyboardOrderModule : ViewableModule
    {
        public override string WidgetKey
        {
            get { return TradeWidgetKeys.KeyboardOrder; }
        }
        public override UIElement CreateUIElement()
        {
            // A fresh widget instance is created on each call.
            return new KeyBoardOrderWidget();
        }
    }
}
