/*
 * Registers six trading views as modules on ViewableModule. Each class supplies its view's key
 * from TradeWidgetKeys and builds that view's WPF control in CreateUIElement. The classes have no
 * fields and do not refer to each other, so any one view can be changed or removed without
 * touching the others.
 */
using System;
using System.ComponentModel.Composition;
using Flight.CommonLibrary.AccountCenter;
using Flight.FutureTrader.CustomControls;
using Flight.TradeCenter.DataCenter;
using Hevo.Sdk.ModuleModel;
using Widget = Hevo.Sdk.ModuleModel.Widget;
using Hevo.Sdk.Utilities;
using Flight.FutureTrader.Controls;
using Hevo.Sdk.UserWidgetSystem;
using Asr.Sdk;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.Base;
using Flight.TradeCenter.Trade;
using Flight.TradeCenter.Trade.Position;
using Flight.TradeCenter.Trade.TradeAnalysis.MultiProfit;
using Flight.UI.WindowManagement;
using Hevo.Core;
using Hevo.Core.DataModel;
using Hevo.Util;

namespace Flight.FutureTrader
{
    /// <summary>
    /// View keyed by TradeWidgetKeys.AssetControl. CreateUIElement returns a new
    /// CustomAssetProxyControl on every call, so no control instance is shared between calls.
    /// </summary>
    public class AssetModule : ViewableModule
    {
        public override string WidgetKey => TradeWidgetKeys.AssetControl;

        public override Widget CreateWidget()
        {
            throw new NotImplementedException();
        }

        public override System.Windows.UIElement CreateUIElement()
        {
            return new CustomAssetProxyControl();
        }
    }

    /// <summary>
    /// View keyed by TradeWidgetKeys.MouseOrder. It is built as a new CustomMouseOrderControl on
    /// each call.
    /// </summary>
    public class MouseOrderModule : ViewableModule
    {
        public override string WidgetKey => TradeWidgetKeys.MouseOrder;

        public override Widget CreateWidget()
        {
            throw new NotImplementedException();
        }

        public override System.Windows.UIElement CreateUIElement()
        {
            return new CustomMouseOrderControl();
        }
    }
    /// <summary>
    /// View keyed by TradeWidgetKeys.QryConditionOrder. It is built as a new QryCondOrderCustom on
    /// each call.
    /// </summary>
    public class QryConditionOrderModule : ViewableModule
    {
        public override string WidgetKey => TradeWidgetKeys.QryConditionOrder;

        public override Widget CreateWidget()
        {
            throw new NotImplementedException();
        }

        public override System.Windows.UIElement CreateUIElement()
        {
            return new QryCondOrderCustom();
        }
    }
    /// <summary>
    /// View keyed by TradeWidgetKeys.QryTradeInfo. It is built as a new QryTradeCustom on each
    /// call.
    /// </summary>
    public class QryTradeInfoModule : ViewableModule
    {
        public override string WidgetKey => TradeWidgetKeys.QryTradeInfo;

        public override Widget CreateWidget()
        {
            throw new NotImplementedException();
        }

        public override System.Windows.UIElement CreateUIElement()
        {
            return new QryTradeCustom();
        }
    }
    /// <summary>
    /// View keyed by TradeWidgetKeys.QryOrderInfo. It is built as a new QryOrderCustom on each
    /// call.
    /// </summary>
    public class QryOrderInfoModule : ViewableModule
    {
        public override string WidgetKey => TradeWidgetKeys.QryOrderInfo;

        public override Widget CreateWidget()
        {
            throw new NotImplementedException();
        }

        public override System.Windows.UIElement CreateUIElement()
        {
            return new QryOrderCustom();
        }
    }
    /// <summary>
    /// View keyed by TradeWidgetKeys.QryPositionInfo. It is built as a new QryPositionCustom on
    /// each call.
    /// </summary>
    public class QryPositionInfoModule : ViewableModule
    {
        public override string WidgetKey => TradeWidgetKeys.QryPositionInfo;

        public override Widget CreateWidget()
        {
            throw new NotImplementedException();
        }

        public override System.Windows.UIElement CreateUIElement()
        {
            return new QryPositionCustom();
        }
    }
}
