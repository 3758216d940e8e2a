// Stand-in for the absent host platform: the host's module model (Hevo.Sdk.ModuleModel). A module
// panel is a ViewableModule: the host finds the module classes, picks one by WidgetKey and calls
// CreateUIElement (or CreateWidget) to get the panel. Also the widget keys of the trade panels
// in both spellings, the futures panels' second set of keys and the owner-window helper. The
// later generation's spelling of the keys is Privotec.Sdk.ModuleModel.TradeWidgetKeys.
using System.Windows;
using System.Windows.Controls;

namespace Hevo.Sdk.ModuleModel
{
    /// <summary>A panel the host can place in its layout.</summary>
    public abstract class ViewableModule
    {
        /// <summary>The key the host files the panel under.</summary>
        public abstract string WidgetKey { get; }

        public abstract UIElement CreateUIElement();

        /// <summary>The panel wrapped in a widget.</summary>
        public virtual Widget CreateWidget()
        {
            return new Widget { Content = CreateUIElement() };
        }
    }

    /// <summary>A panel as a host widget.</summary>
    public class Widget : UserControl
    {
    }

    /// <summary>Keys of the trade panels.</summary>
    public class TradeWidgetKeys
    {
        public const string AccountAnalyze = "AccountAnalyze";
        public const string AssetControl = "AssetControl";
        public const string CompanyConfig = "CompanyConfig";
        public const string GridStrategyTrade = "GridStrategyTrade";
        public const string KeyboardOrder = "KeyboardOrder";
        public const string MouseOrder = "MouseOrder";
        public const string QryConditionOrder = "QryConditionOrder";
        public const string QryOrderInfo = "QryOrderInfo";
        public const string QryPositionInfo = "QryPositionInfo";
        public const string QryStopOrder = "QryStopOrder";
        public const string QryTradeInfo = "QryTradeInfo";
        public const string QryTradeLog = "QryTradeLog";
        public const string ThreeKeyBoard = "ThreeKeyBoard";
        public const string TradeCapturePackage = "TradeCapturePackage";
        public const string TradeMainWidget = "TradeMainWidget";
        public const string TradeToolBar = "TradeToolBar";
        public const string TraditionalBoard = "TraditionalBoard";

        protected TradeWidgetKeys()
        {
        }
    }

    /// <summary>Keys of the futures panels: the second set of keys the host files trade panels under.</summary>
    public static class FutureWidgetKeys
    {
        public const string Asset = "FutureAsset";
        public const string GridStrategyTrade = "FutureGridStrategyTrade";
        public const string QryConditionOrder = "FutureQryConditionOrder";
        public const string QryOrderInfo = "FutureQryOrderInfo";
        public const string QryPositionInfo = "FutureQryPositionInfo";
        public const string QryStopOrder = "FutureQryStopOrder";
        public const string QryTradeInfo = "FutureQryTradeInfo";
        public const string QryTradeLog = "FutureQryTradeLog";
        public const string ThreeKeyBoard = "FutureThreeKeyBoard";
        public const string TradeCapturePackage = "FutureTradeCapturePackage";
        public const string TradeToolBar = "FutureTradeToolBar";
    }

    public static class WidgetExtension
    {
        /// <summary>The window the element is in (a window is its own).</summary>
        public static Window GetOwnerWindow(DependencyObject element)
        {
            return element == null ? null : Window.GetWindow(element);
        }
    }
}

namespace Privotec.Sdk.ModuleModel
{
    /// <summary>The later spelling of Hevo.Sdk.ModuleModel.TradeWidgetKeys; the keys are the same.</summary>
    public class TradeWidgetKeys : Hevo.Sdk.ModuleModel.TradeWidgetKeys
    {
        private TradeWidgetKeys()
        {
        }
    }
}
