/*
 * A price cell for a mouse-order ladder: a Border wrapping a Grid in which a left-aligned marker
 * TextBlock and a centered price TextBlock overlap in one cell. The price string reaches the
 * screen only through a binding. Four other dependency properties have change callbacks that
 * restyle the border, background, margin, foreground or font weight. Those callbacks share the
 * Border's Background, BorderThickness, BorderBrush, Margin and IsBold, so the last one to run
 * decides them. The exception is SetNewPrice, which backs off while the limit flag is set.
 */
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;
using Hevo.UI;
using Hevo.UI.Theme;

namespace Flight.FutureTrader
{
    public class MouseOrderPriceCell : Border
    {
        /// <summary>
        /// Builds the visual tree in code. Both TextBlocks go into the same Grid cell, so the
        /// marker sits 4px in from the left edge while the price stays centered over it. The
        /// binding uses this cell as Source with the registered property path, so later
        /// MouseOrderPrice changes update the text without any callback.
        /// </summary>
        public MouseOrderPriceCell()
        {
            _textBlockLimitOrDrop = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(4,0,0,0)
            };
            _textBlockPirce = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            gridPrice.Children.Add(_textBlockLimitOrDrop);
            gridPrice.Children.Add(_textBlockPirce);
            Child = gridPrice;
            _textBlockPirce.VerticalAlignment = VerticalAlignment.Center;
            _textBlockPirce.HorizontalAlignment = HorizontalAlignment.Center;
            //为价格设置绑定
            _textBlockPirce.SetBinding(TextBlock.TextProperty, new Binding()
            {
                Source = this,
                Path = new PropertyPath(MouseOrderPriceProperty)
            });
        }

        /// <summary>
        /// true跌停 false涨停 null不添加任何跌停
        /// </summary>
        public bool? MouseOrderIsLimitOrDrop
        {
            get
            {
                return (bool?)GetValue(MouseOrderIsLimitOrDropProperty);
            }
            set
            {
                SetValue(MouseOrderIsLimitOrDropProperty, value);
            }
        }
        /// <summary>
        /// Defaults to null. WPF runs no change callback for the default value, so the limit
        /// styling is first applied only when a caller sets this property.
        /// </summary>
        public static readonly DependencyProperty MouseOrderIsLimitOrDropProperty =
         DependencyProperty.Register("MouseOrderIsLimitOrDrop", typeof(bool?), typeof(MouseOrderPriceCell), new PropertyMetadata(null, MouseOrderIsLimitOrDropPropertyChangedCallback));

        /// <summary>
        /// Registered as the change callback of MouseOrderIsLimitOrDropProperty; d is the cell
        /// whose value changed.
        /// </summary>
        public static void MouseOrderIsLimitOrDropPropertyChangedCallback(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderPriceCell).SetLimitOrBackColor();
        }


        /// <summary>
        /// 价格
        /// </summary>
        public string MouseOrderPrice
        {
            get
            {
                return (string)GetValue(MouseOrderPriceProperty);
            }
            set
            {
                SetValue(MouseOrderPriceProperty, value);
            }
        }
        /// <summary>
        /// Has no change callback: the empty-string default and any later value reach the screen
        /// only through the constructor's binding.
        /// </summary>
        public static readonly DependencyProperty MouseOrderPriceProperty =
         DependencyProperty.Register("MouseOrderPrice", typeof(string), typeof(MouseOrderPriceCell), new PropertyMetadata(""));

        /// <summary>
        /// 是否是最新价
        /// </summary>
        public bool MouseOrderIsLastPrice
        {
            get
            {
                return (bool)GetValue(MouseOrderIsLastPriceProperty);
            }
            set
            {
                SetValue(MouseOrderIsLastPriceProperty, value);
            }
        }
        /// <summary>
        /// Its change callback is MouseOrderPricePropertyChangedCallback. Toggling the last-price
        /// flag, not changing the price string, is what restyles the cell.
        /// </summary>
        public static readonly DependencyProperty MouseOrderIsLastPriceProperty =
         DependencyProperty.Register("MouseOrderIsLastPrice", typeof(bool), typeof(MouseOrderPriceCell), new PropertyMetadata(false, MouseOrderPricePropertyChangedCallback));
        public static void MouseOrderPricePropertyChangedCallback(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderPriceCell).SetNewPrice();
        }

        /// <summary>
        /// 涨或者跌
        /// </summary>
        public bool? MouseOrderIsRiseOrFall
        {
            get
            {
                return (bool?)GetValue(MouseOrderIsRiseOrFallProperty);
            }
            set
            {
                SetValue(MouseOrderIsRiseOrFallProperty, value);
            }
        }
        /// <summary>
        /// Null means neither direction; each change recolors both TextBlocks.
        /// </summary>
        public static readonly DependencyProperty MouseOrderIsRiseOrFallProperty =
         DependencyProperty.Register("MouseOrderIsRiseOrFall", typeof(bool?), typeof(MouseOrderPriceCell), new PropertyMetadata(null, MouseOrderIsRiseOrFallPropertyChangedCallback));
        public static void MouseOrderIsRiseOrFallPropertyChangedCallback(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderPriceCell).SetRiseOrFall();
        }

        /// <summary>
        /// 买入或是卖出
        /// </summary>
        public bool? IsBuyOrSell
        {
            get
            {
                return (bool?)GetValue(IsBuyOrSellProperty);
            }
            set
            {
                SetValue(IsBuyOrSellProperty, value);
            }
        }
        /// <summary>
        /// A change here repaints only the Background, which the limit and last-price methods also
        /// write.
        /// </summary>
        public static readonly DependencyProperty IsBuyOrSellProperty =
         DependencyProperty.Register("IsBuyOrSell", typeof(bool?), typeof(MouseOrderPriceCell), new PropertyMetadata(null, IsBuyOrSellPropertyChangedCallback));
        public static void IsBuyOrSellPropertyChangedCallback(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderPriceCell).SetBuyOrSellBackColor();
        }

        /// <summary>
        /// 加粗
        /// </summary>
        public bool IsBold
        {
            get
            {
                return (bool)GetValue(IsBoldProperty);
            }
            set
            {
                SetValue(IsBoldProperty, value);
            }
        }
        /// <summary>
        /// Set by SetNewPrice and SetLimitOrBackColor as well as by callers; each actual change
        /// runs SetFontWeight through the callback.
        /// </summary>
        public static readonly DependencyProperty IsBoldProperty =
         DependencyProperty.Register("IsBold", typeof(bool), typeof(MouseOrderPriceCell), new PropertyMetadata(false, IsBoldPropertyChangedCallback));
        public static void IsBoldPropertyChangedCallback(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderPriceCell).SetFontWeight();
        }

        #region 设置新值方法
        /// <summary>
        /// 设置最新价
        /// </summary>
        public void SetNewPrice()
        {
            // A set limit flag owns the background, border and bold state, so last-price
            // highlighting is skipped entirely. For example, IsLastPrice true with LimitOrDrop
            // false keeps the green limit frame.
            if (MouseOrderIsLimitOrDrop != null)
            {
                return;
            }
            // Example: true gives a Yellow7 background at 0.1 opacity, a 1px Yellow7 border, a 1px
            // margin and, via IsBold's callback, bold price text. False resets the background and
            // border brush to transparent and the thickness and margin to zero.
            if (MouseOrderIsLastPrice)
            {
                string opacityKeyYellow7 = SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Yellow7, 0.1);
                this.SetBackgroundKey(opacityKeyYellow7);
                BorderThickness = new Thickness(1);
                this.SetBorderBrushKey(BrushKeys.Yellow7);
                Margin = new Thickness(1);
                IsBold = true;
            }
            else
            {
                this.SetBackgroundKey(BrushKeys.Transparent);
                BorderThickness = new Thickness(0);
                Margin = new Thickness(0);
                this.SetBorderBrushKey(BrushKeys.Transparent);
                IsBold = false;
            }
        }

        /// <summary>
        /// 设置涨跌颜色
        /// </summary>
        public void SetRiseOrFall()
        {
            // Null uses the C2 brush with no margin; true and false use DataRise and DataFall with
            // a 1px margin. Both TextBlocks always get the same brush, so the marker text matches
            // the price color.
            if (MouseOrderIsRiseOrFall == null)
            {
                Margin = new Thickness(0);
                _textBlockPirce.SetForegroundKey(BrushKeys.C2);
                _textBlockLimitOrDrop.SetForegroundKey(BrushKeys.C2);
            }
            else if (MouseOrderIsRiseOrFall.Value)
            {
                Margin = new Thickness(1);
                _textBlockPirce.SetForegroundKey(BrushKeys.DataRise);
                _textBlockLimitOrDrop.SetForegroundKey(BrushKeys.DataRise);
            }
            else
            {
                Margin = new Thickness(1);
                _textBlockPirce.SetForegroundKey(BrushKeys.DataFall);
                _textBlockLimitOrDrop.SetForegroundKey(BrushKeys.DataFall);
            }
        }

        /// <summary>
        /// 设置涨停跌停背景颜色
        /// </summary>
        public void SetLimitOrBackColor()
        {
            // Null clears the background, border width, marker text and bold state, but leaves
            // BorderBrush and Margin as they were.
            if (MouseOrderIsLimitOrDrop == null)
            {
                this.SetBackgroundKey(BrushKeys.Transparent);
                _textBlockLimitOrDrop.Text = string.Empty;
                BorderThickness = new Thickness(0);
                IsBold = false;
            }
            else if (MouseOrderIsLimitOrDrop.Value)//跌停
            {
                // True: a Red6 background at 0.1 opacity inside a 1px Red6 border, with bold price
                // text.
                var opacityKeyBlue7 = SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Red6, 0.1);
                this.SetBackgroundKey(opacityKeyBlue7);
                BorderThickness = new Thickness(1);
                this.SetBorderBrushKey(BrushKeys.Red6);
                IsBold = true;
            }
            else if (!MouseOrderIsLimitOrDrop.Value) //涨停
            {
                // False: the same layout as the true branch, in Green6.
                var opacityKeyBlue7 = SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Green6, 0.1);
                this.SetBackgroundKey(opacityKeyBlue7);
                BorderThickness = new Thickness(1);
                this.SetBorderBrushKey(BrushKeys.Green6);
                IsBold = true;
            }
        }

        /// <summary>
        /// 买入或是卖出的时设置颜色
        /// </summary>
        public void SetBuyOrSellBackColor()
        {
            // The tint here is 0.2 opacity, twice the 0.1 used for the limit and last-price
            // highlights. True maps to Red6, false to Green6 and null to transparent. Because only
            // Background is written, any border set by another method stays.
            if (IsBuyOrSell == null)
            {
                this.SetBackgroundKey(BrushKeys.Transparent);
            }
            else if (IsBuyOrSell.Value)
            {
                string opacityKey = SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Red6, 0.2);
                this.SetBackgroundKey(opacityKey);
            }
            else
            {
                string opacityKey = SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Green6, 0.2);
                this.SetBackgroundKey(opacityKey);
            }
        }

        /// <summary>
        /// 设置是否加粗
        /// </summary>
        public void SetFontWeight()
        {
            // Only the price TextBlock changes weight; the marker text keeps its default weight.
            _textBlockPirce.FontWeight = IsBold ? FontWeights.Bold : FontWeights.Normal;
        }
        #endregion
        /// <summary>
        /// Created at field initialization, so it already exists when the constructor adds the
        /// TextBlocks.
        /// </summary>
        private Grid gridPrice = new Grid();
        private TextBlock _textBlockLimitOrDrop;
        private TextBlock _textBlockPirce;
    }
}
