/*
 * A Border that shows one price cell. The constructor installs an inner TextBlock whose Text is
 * bound to KeyBoardTextPrice. Four other dependency properties each route through a static change
 * callback to an instance method that restyles the cell. IsLastPrice toggles a one-pixel
 * DataUnchanged border, IsRiseOrFall picks the text colour, IsBuyOrSell picks a translucent
 * background, and IsBold sets the font weight. WPF runs these callbacks only when a value actually
 * changes, so a property left at its default of false or null never runs its styling method.
 */
using Hevo.UI;
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Flight.FutureTrader
{
    public class KeyBoardTextBlock : Border
    {
        /// <summary>
        /// Has no change callback; its value reaches the screen only through the binding made in
        /// the constructor.
        /// </summary>
        public string KeyBoardTextPrice
        {
            get
            {
                return (string)GetValue(KeyBoardTextPriceProperty);
            }
            set
            {
                SetValue(KeyBoardTextPriceProperty, value);
            }
        }

        public bool IsLastPrice
        {
            get
            {
                return (bool)GetValue(IsLastPriceProperty);
            }
            set
            {
                SetValue(IsLastPriceProperty, value);
            }
        }

        public bool? IsRiseOrFall
        {
            get
            {
                return (bool?)GetValue(IsRiseOrFallProperty);
            }
            set
            {
                SetValue(IsRiseOrFallProperty, value);
            }
        }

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
        public static readonly DependencyProperty KeyBoardTextPriceProperty
            = DependencyProperty.Register("KeyBoardTextPrice", typeof(string), typeof(KeyBoardTextBlock), new PropertyMetadata(""));

        /// <summary>
        /// The callback named after the price property is registered here. So it is changes to
        /// IsLastPrice, not to the price text, that run SetNewPrice.
        /// </summary>
        public static readonly DependencyProperty IsLastPriceProperty
            = DependencyProperty.Register("IsLastPrice", typeof(bool), typeof(KeyBoardTextBlock), new PropertyMetadata(false, KeyBoardTextPricePropertyChangedCallback));

        public static readonly DependencyProperty IsRiseOrFallProperty
            = DependencyProperty.Register("IsRiseOrFall", typeof(bool?), typeof(KeyBoardTextBlock), new PropertyMetadata(null, IsRiseOrFallPropertyChangedCallback));

        public static readonly DependencyProperty IsBuyOrSellProperty
            = DependencyProperty.Register("IsBuyOrSell", typeof(bool?), typeof(KeyBoardTextBlock), new PropertyMetadata(null, IsBuyOrSellPropertyChangedCallback));
        public static readonly DependencyProperty IsBoldProperty
            = DependencyProperty.Register("IsBold", typeof(bool), typeof(KeyBoardTextBlock), new PropertyMetadata(false, IsBoldPropertyChangedCallback));


        /// <summary>
        /// Each callback casts the sender and calls the matching instance method. Those methods
        /// read the current property value rather than e.NewValue, so they can also be called
        /// directly to reapply styling.
        /// </summary>
        public static void KeyBoardTextPricePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as KeyBoardTextBlock) as KeyBoardTextBlock).SetNewPrice();
        }

        public static void IsRiseOrFallPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as KeyBoardTextBlock) as KeyBoardTextBlock).SetRiseOrFall();
        }

        public static void IsBuyOrSellPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as KeyBoardTextBlock) as KeyBoardTextBlock).SetBuyOrSellBackColor();
        }
        public static void IsBoldPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as KeyBoardTextBlock) as KeyBoardTextBlock).SetFontWeight();
        }

        /// <summary>
        /// Created by the field initialiser, so it exists before the constructor body and before
        /// any callback reaches it.
        /// </summary>
        private TextBlock _textBlock = new TextBlock();
        public KeyBoardTextBlock()
        {
            Child = _textBlock;
            _textBlock.VerticalAlignment = VerticalAlignment.Center;
            _textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            // Binding with Source set to this and the dependency property as the path keeps Text
            // in step with KeyBoardTextPrice with no further code. The default "" shows an empty
            // cell.
            _textBlock.SetBinding(TextBlock.TextProperty, new Binding() { Source = this, Path = new PropertyPath(KeyBoardTextPriceProperty) });
        }
        /// <summary>
        /// 设置新的价格
        /// </summary>
        public void SetNewPrice()
        {
            // Thickness and brush change together: thickness 1 with DataUnchanged for the last
            // price, and thickness 0 with Transparent otherwise.
            if(IsLastPrice)
            {
                BorderThickness = new Thickness(1);
                this.SetBorderBrushKey(BrushKeys.DataUnchanged);
            }
            else
            {
                BorderThickness = new Thickness(0);
                this.SetBorderBrushKey(BrushKeys.Transparent);
            }
        }
        /// <summary>
        /// 涨跌的字体颜色
        /// </summary>
        public void SetRiseOrFall()
        {
            // Three cases: null gives C2, true gives DataRise, false gives DataFall. Only the
            // inner text changes colour, not the border.
            if (!IsRiseOrFall.HasValue)
            {
                _textBlock.SetForegroundKey(BrushKeys.C2);
                return;
            }
            if (IsRiseOrFall.Value)
                _textBlock.SetForegroundKey(BrushKeys.DataRise);
            else
                _textBlock.SetForegroundKey(BrushKeys.DataFall);

        }
        /// <summary>
        /// 买卖的背景色
        /// </summary>
        public void SetBuyOrSellBackColor()
        {
            if (!IsBuyOrSell.HasValue)
            {
                this.SetBackgroundKey(BrushKeys.Transparent);
                return;
            }
            // Both branches make an opacity brush key at 0.20 from a base colour, Red6 for true
            // and Green6 for false. Null falls back to Transparent above.
            if (IsBuyOrSell.Value)
            {
                var brushKey = Hevo.UI.Theme.SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Red6, 0.20);
                this.SetBackgroundKey(brushKey);
            }
            else
            {
                var brushKey = Hevo.UI.Theme.SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Green6, 0.20);
                this.SetBackgroundKey(brushKey);
            }
        }
        /// <summary>
        /// 设置字体深浅
        /// </summary>
        public void SetFontWeight()
        {
            // Applies only to the inner TextBlock, since the Border itself has no text.
            _textBlock.FontWeight = IsBold ? FontWeights.Bold : FontWeights.Normal;
        }
    }
}
