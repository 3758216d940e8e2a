/*
 * A popup row of order-type labels, each showing its enum description and tagged with the enum
 * value. Clicking a label raises PriceChanged with that description text rather than a number,
 * which the price box then shows and may later swap for a quote. The limit-price label starts
 * hidden and appears only for the option product class. That class can be applied at construction,
 * through UpdateOrderTypeByProductClass, or through the global ProductClassChanged event, which
 * Release unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using Hevo.UI;
using Hevo.UI.Controls;

using Flight.Base;
using Flight.TradeCore;

using Ths.Sdk;
using Ths.Sdk.NotifyClass;

namespace Flight.FutureTrader.Controls
{
    public class PriceSelectTip : Widget
    {
        public delegate void PriceSelectedChangedHandler(string number);
        /// <summary>
        /// Receives the clicked label's Content as a string.
        /// </summary>
        public PriceSelectedChangedHandler PriceChanged;

        /// <summary>
        /// The LimitPriceOrder label when the list had one; while null, product-class changes do
        /// nothing.
        /// </summary>
        private Label lblMidPrice;

        /// <summary>
        /// Every label built, in list order, so UpdateOrderPrcie can toggle them by Tag.
        /// </summary>
        private List<Label> labels = new List<Label>();

        /// <summary>
        /// The default set holds six order types. The product class is applied immediately only
        /// when TradeHelper.SupportOption() holds; otherwise the limit label stays collapsed until
        /// a class change arrives.
        /// </summary>
        public PriceSelectTip(ProductClass product = ProductClass.Futures, bool isLinkWithProductClass = true)
        {
            List<OrderType> orderTypes = new List<OrderType>() {
                OrderType.LimitPriceOrder,
                OrderType.MarketPriceOrder,
                OrderType.BestPriceOrder,
                OrderType.LastPriceOrder,
                OrderType.BreakPriceOrder,
                OrderType.QBuyOrder
            };

            InitView(orderTypes);//初始化界面
            if (TradeHelper.SupportOption())
            {
                Instance_ProductClassChanged(product);
            }
            if (isLinkWithProductClass)
            {
                NotifyCommands.Instance.ProductClassChanged += Instance_ProductClassChanged;//品种切换联动
            }
        }

        public PriceSelectTip(List<OrderType> orderTypes)
        {
            // A null list leaves the tip with no content and no labels, so later UpdateOrderPrcie
            // calls change nothing.
            if (orderTypes == null)
                return;
            InitView(orderTypes);//初始化界面
        }

        private void InitView(List<OrderType> list)
        {
            var mainGrid = new Grid();
            var icon = new HevoIconConst("DrawingGroup.TradingLayoutBorder")
            {
                Stretch = System.Windows.Media.Stretch.Fill,
                SizePattern = IconSizePattern.Size12
            };

            var sp = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Margin = new System.Windows.Thickness(0, 3, 0, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            int i = 0;
            foreach (var item in list)
            {
                string vstr = item.GetEnumDescription();//获取枚举描述
                var content = new Label
                {
                    Content = vstr,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Margin = new System.Windows.Thickness(5, 3, 0, 0),
                    BorderThickness = new System.Windows.Thickness(1),
                    Width = 50,
                    Height=24,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center
                };

                content.SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);
                content.SetForegroundKey(BrushKeys.C1);
                content.FontWeight = System.Windows.FontWeights.Bold;
                content.SetResourceReference(Control.BackgroundProperty, BrushKeys.F1);
                content.MouseEnter += MouseEnterHandle;
                content.MouseLeave += MouseLeaveHandle;
                content.MouseDown += MouseDownHandle;

                content.Tag = item;//标签绑定枚举
                sp.Children.Add(content);
                labels.Add(content);
                if (item == OrderType.LimitPriceOrder)
                {
                    lblMidPrice = content;
                    lblMidPrice.Visibility = System.Windows.Visibility.Collapsed;
                }
                // Only the last label gets a right margin of 5, padding the row at both ends.
                if (i == list.Count - 1)
                {
                    content.Margin = new System.Windows.Thickness(5, 3, 5, 0);
                }
                i++;//整理浮层布局
            }

            mainGrid.Children.Add(icon);
            mainGrid.Children.Add(sp);

            this.Content = mainGrid;
        }

        private void Instance_ProductClassChanged(ProductClass obj)
        {
            if (lblMidPrice == null) return;
            // ProductClass.Opion shows the limit label; every other class collapses it.
            if (obj == ProductClass.Opion)
            {
                lblMidPrice.Visibility = System.Windows.Visibility.Visible;
            }
            else
                lblMidPrice.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void UpdateOrderTypeByProductClass(ProductClass obj)
        {
            Instance_ProductClassChanged(obj);
        }

        /// <summary>
        /// Shows exactly the labels whose order type is in the list and collapses the rest, which
        /// can show the limit label whatever the product class; a null list changes nothing.
        /// </summary>
        public void UpdateOrderPrcie(List<OrderType> orderTypes)
        {
            if (orderTypes == null)
                return;
            foreach (Label label in labels)
            {
                OrderType type = (OrderType)label.Tag;
                label.Visibility = orderTypes.Contains(type) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Content is the enum description set in InitView, so subscribers receive an order type
        /// name, not a price.
        /// </summary>
        private void MouseDownHandle(object obj, EventArgs e)
        {
            Label label = obj as Label;

            if (PriceChanged != null)
                PriceChanged(label.Content as string);
        }

        /// <summary>
        /// Hover sets both background and border to T1; leaving sets the background back to F1.
        /// </summary>
        private void MouseEnterHandle(object obj, EventArgs e)
        {
            (obj as Label).SetResourceReference(Control.BackgroundProperty, BrushKeys.T1);
            (obj as Label).SetResourceReference(Control.BorderBrushProperty, BrushKeys.T1);

        }

        private void MouseLeaveHandle(object obj, EventArgs e)
        {
            (obj as Label).SetResourceReference(Control.BackgroundProperty, BrushKeys.F1);
            (obj as Label).SetResourceReference(Control.BorderBrushProperty, BrushKeys.T1);

        }

        /// <summary>
        /// Removes the subscription the linked constructor made; removing it when none was made has
        /// no effect.
        /// </summary>
        public void Release()
        {
            NotifyCommands.Instance.ProductClassChanged -= Instance_ProductClassChanged;//断开和NotifyCommands委托关系
        }

    }
}
