/*
 * Makes GridStrategyCustom available as a viewable module under
 * FutureWidgetKeys.GridStrategyTrade. CreateUIElement constructs a separate GridStrategyCustom on
 * each call, so views never share one instance. CreateWidget throws NotSupportedException instead
 * of producing a widget.
 */
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCenter;
using Hevo.CompositeControl;
using Hevo.Sdk.ModuleModel;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Flight.FutureTrader.CustomControls.Strategy
{
    public class GridStrategyCustomModule : ViewableModule
    {
        public override string WidgetKey => FutureWidgetKeys.GridStrategyTrade;

        public override Widget CreateWidget()
        {
            throw new System.NotSupportedException();
        }

        public override UIElement CreateUIElement()
        {
            return new GridStrategyCustom();
        }
    }
}
