/*
 * A price-ladder cell drawn as a Border whose single child is swapped between a quantity TextBlock
 * and a fixed "买入" label. Dependency-property callbacks drive it. A change to
 * MouseOrderBuyCellCurrentNumber rewrites the quantity text. MouseOrderBuyCellNumberIsShow and
 * IsBuyRightNow both settle the quantity's visibility by one rule: it is shown only when the first
 * is true and the second false. Hovering deepens the red background to opacity 0.5 and shows the
 * label. Leaving hands the background back to SetBuyOrSellBackColor and makes the quantity the
 * child again.
 */
using Hevo.UI;
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 体验版买价格列
    /// </summary>
    public class MouseOrderBuyCell : Border
    {

        /// <summary>
        /// Defaults to false, and its callback runs only when the value changes, so the constructor
        /// hides the quantity itself.
        /// </summary>
        public static readonly DependencyProperty MouseOrderBuyCellNumberIsShowProperty =
       DependencyProperty.Register("MouseOrderBuyCellNumberIsShow", typeof(bool), typeof(MouseOrderBuyCell),
       new PropertyMetadata(false, MouseOrderBuyCellNumberIsShowChangedCallback));


        public bool MouseOrderBuyCellNumberIsShow
        {
            get { return (bool)GetValue(MouseOrderBuyCellNumberIsShowProperty); }
            set { SetValue(MouseOrderBuyCellNumberIsShowProperty, value); }
        }

        /// <summary>
        /// Besides its own callback, SetIsShow also reads this value, so a buy-now cell hides the
        /// quantity whatever MouseOrderBuyCellNumberIsShow says.
        /// </summary>
        public static readonly DependencyProperty IsBuyRightNowProperty =
       DependencyProperty.Register("IsBuyRightNow", typeof(bool), typeof(MouseOrderBuyCell),
       new PropertyMetadata(false, IsBuyOrBuyPropertyChangedCallback));
        public bool IsBuyRightNow
        {
            get { return (bool)GetValue(IsBuyRightNowProperty); }
            set { SetValue(IsBuyRightNowProperty, value); }
        }

        public static void IsBuyOrBuyPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderBuyCell).SetBuyOrSellBackColor();
        }


        public static readonly DependencyProperty MouseOrderBuyPriceProperty =
       DependencyProperty.Register("MouseOrderBuyPrice", typeof(string), typeof(MouseOrderBuyCell),
       new PropertyMetadata("", null));

        public string MouseOrderBuyPrice
        {
            get { return (string)GetValue(MouseOrderBuyPriceProperty); }
            set { SetValue(MouseOrderBuyPriceProperty, value); }
        }


        /// <summary>
        /// Example: setting 7 runs the callback, and SetNumber writes "7" into the quantity text
        /// even while that text is hidden or swapped out, so the text is current when it shows
        /// again.
        /// </summary>
        public static readonly DependencyProperty MouseOrderBuyCellCurrentNumberProperty =
       DependencyProperty.Register("MouseOrderBuyCellCurrentNumber", typeof(int), typeof(MouseOrderBuyCell),
       new PropertyMetadata(0, MouseOrderBuyCellCurrentNumberCallback));

        public int MouseOrderBuyCellCurrentNumber
        {
            get { return (int)GetValue(MouseOrderBuyCellCurrentNumberProperty); }
            set { SetValue(MouseOrderBuyCellCurrentNumberProperty, value); }
        }

        public static void MouseOrderBuyCellNumberIsShowChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderBuyCell).SetIsShow();
        }

        public void SetIsShow()
        {
            // Hidden, not Collapsed, keeps the quantity's layout space, so the cell does not
            // resize when it toggles.
            if (MouseOrderBuyCellNumberIsShow && IsBuyRightNow == false)
            {
                _tbNumber.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _tbNumber.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public static void MouseOrderBuyCellCurrentNumberCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetNumber(d);
        }

        private static void SetNumber(DependencyObject dependencyObject)
        {
            (dependencyObject as MouseOrderBuyCell).SetNumber();
        }

        private void SetNumber()
        {
            _tbNumber.Text = MouseOrderBuyCellCurrentNumber.ToString();
        }

        private TextBlock _tbBuy = new TextBlock()
        { Text = "买入" };

        private TextBlock _tbNumber = new TextBlock();
        public MouseOrderBuyCell()
        {

            // The quantity is the resting child; _tbBuy is built up front but attached only while
            // the pointer is over the cell.
            this.Child = _tbNumber;
            _tbNumber.Visibility = System.Windows.Visibility.Hidden;

            this.Cursor = Cursors.SizeAll;
            this.MouseEnter += MouseOrderBuyOrBuyCell_MouseEnter;
            this.MouseLeave += MouseOrderBuyOrBuyCell_MouseLeave;
            _tbNumber.VerticalAlignment = VerticalAlignment.Center;
            TextBlockExtension.SetForegroundKey(_tbNumber, BrushKeys.C2);
            _tbNumber.HorizontalAlignment = HorizontalAlignment.Center;
            _tbBuy.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _tbBuy.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            TextBlockExtension.SetForegroundKey(_tbBuy, BrushKeys.C2);
            // A near-invisible brush rather than none lets the border's empty area take mouse
            // hits, so MouseEnter and MouseLeave fire across the whole cell.
            var s = Theme.SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Red6, 0.01);
            BorderExtension.SetBackgroundKey(this, s);
        }

        private void MouseOrderBuyOrBuyCell_MouseLeave(object sender, MouseEventArgs e)
        {
            SetBuyOrSellBackColor();
            // Runs after the background reset so the label put in by MouseEnter is replaced by the
            // quantity, whose visibility has already been settled.
            this.Child = _tbNumber;
        }

        private void MouseOrderBuyOrBuyCell_MouseEnter(object sender, MouseEventArgs e)
        {
            string deepBack = Theme.SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Red6, 0.5);
            BorderExtension.SetBackgroundKey(this, deepBack);
            this.Child = _tbBuy;
        }

        /// <summary>
        /// Buy-now: hides the quantity and uses opacity 0.2. Otherwise the background returns to
        /// 0.01 and the quantity's visibility is restored through SetIsShow.
        /// </summary>
        public void SetBuyOrSellBackColor()
        {
            if (IsBuyRightNow)
            {
                _tbNumber.Visibility = System.Windows.Visibility.Hidden;
                string deepBack = Theme.SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Red6, 0.2);
                BorderExtension.SetBackgroundKey(this, deepBack);
            }
            else
            {
                // With IsBuyRightNow false on this path, whether the quantity reappears depends
                // only on MouseOrderBuyCellNumberIsShow.
                SetIsShow();

                string d = Theme.SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Red6, 0.01);
                BorderExtension.SetBackgroundKey(this, d);
            }
        }
    }
}
