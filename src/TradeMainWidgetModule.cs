/*
 * Exposes the main trade widget through the module interface.
 */
using System.Windows;
using Hevo.Sdk.ModuleModel;

namespace Flight.FutureTrader
{
    public class TradeMainWidgetModule : ViewableModule
     {
       public override string WidgetKey
         {
            get { return TradeWidgetKeys.TradeMainWidget; }
        }
        public override UIElement CreateUIElement()
        {
           // The element is taken from AppManager rather than constructed here, unlike the sibling
           // modules.
           return AppManager.GetInstance().TradeMainWidget;
        }
    }
}
