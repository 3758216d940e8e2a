/*
 * A menu item that carries a group name and an order strategy name for its style to display. Both
 * constructors apply the same trade-resource style. Only the two-argument one fills in the names;
 * otherwise they stay at their "" defaults.
 */
using System.Windows;
using System.Windows.Controls;
using Hevo.UI;

namespace Flight.FutureTrader
{
    public class MulitTradeGroupNameItem : MenuItem
    {
        /// <summary>
        /// mulitgroupname
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty =
       DependencyProperty.Register(
       "GroupName",
       typeof(string),
       typeof(MulitTradeGroupNameItem),
       new FrameworkPropertyMetadata("")
       );

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        /// <summary>
        /// 所选控件的 OrderStrategyName
        /// </summary>
        public static readonly DependencyProperty OrderStrategyNameProperty =
       DependencyProperty.Register(
       "OrderStrategyName",
       typeof(string),
       typeof(MulitTradeGroupNameItem),
       new FrameworkPropertyMetadata("")
       );

        public string OrderStrategyName
        {
            get { return (string)GetValue(OrderStrategyNameProperty); }
            set { SetValue(OrderStrategyNameProperty, value); }
        }

        /// <summary>
        /// Leaves GroupName and OrderStrategyName at "" for callers to set afterwards.
        /// </summary>
        public MulitTradeGroupNameItem()
        {
            // Stores the style under the MenuItem type key in this element's own resources, then
            // references it through that key.
            var style = ResourcesManager.Current.TradeResources["MulitTradeGroupNameItemStyle"] as Style;
            this.Resources.Add(typeof(MenuItem), style);
            this.SetResourceReference(StyleProperty, typeof(MenuItem));
        }

        public MulitTradeGroupNameItem(string groupName, string orderStrategyName)
        {
            var style = ResourcesManager.Current.TradeResources["MulitTradeGroupNameItemStyle"] as Style;
            this.Resources.Add(typeof(MenuItem), style);
            this.SetResourceReference(StyleProperty, typeof(MenuItem));
            // Both values are written after the style reference is set.
            this.GroupName = groupName;
            this.OrderStrategyName = orderStrategyName;
        }
    }
}
