/*
 * A Border cell for the sell side of a mouse-order grid that shows a quantity and reacts to
 * hovering. On mouse enter it swaps its child to a fixed sell label and raises the background
 * opacity. On mouse leave it restores the quantity child and recomputes the background.
 * IsSellRightNow hides the quantity and uses a stronger tint. MouseOrderSellCellNumberIsShow
 * controls the quantity's visibility otherwise. Visibility and background are decided together in
 * SetBuyOrSellBackColor and SetIsShow, so both must be consulted when changing either rule.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Hevo.UI;
using Hevo.UI.Controls;

namespace Flight.FutureTrader
{
    public class MouseOrderSellCell : System.Windows.Controls.Border
    {
        /// <summary>
        /// The quantity is visible only while this is true and IsSellRightNow is false.
        /// </summary>
        public static readonly DependencyProperty MouseOrderSellCellNumberIsShowProperty = DependencyProperty.Register("MouseOrderSellCellNumberIsShow", typeof(bool), typeof(MouseOrderSellCell), new PropertyMetadata(false, MouseOrderSellCellNumberIsShowChangedCallback));
        /// <summary>
        /// Drives the quantity text; the callback updates it even while the text block is hidden.
        /// </summary>
        public static readonly DependencyProperty MouseOrderSellCellCurrentNumberProperty = DependencyProperty.Register("MouseOrderSellCellCurrentNumber", typeof(int), typeof(MouseOrderSellCell), new PropertyMetadata(0, MouseOrderSellCellCurrentNumberCallback));
        /// <summary>
        /// The callback recolours the background and re-evaluates the quantity's visibility through
        /// SetBuyOrSellBackColor.
        /// </summary>
        public static readonly DependencyProperty IsSellRightNowProperty = DependencyProperty.Register("IsSellRightNow", typeof(bool), typeof(MouseOrderSellCell), new PropertyMetadata(false, IsBuyOrSellPropertyChangedCallback));
        /// <summary>
        /// Has no change callback; the value is only stored for whoever reads it.
        /// </summary>
        public static readonly DependencyProperty MouseOrderSellPriceProperty = DependencyProperty.Register("MouseOrderSellPrice", typeof(string), typeof(MouseOrderSellCell), new PropertyMetadata(""));
        /// <summary>
        /// The label swapped in as the Border's only child while the mouse is over the cell.
        /// </summary>
        private TextBlock _tbSell = new TextBlock()
        {
            Text = "卖出"
        };
        private TextBlock _tbNumber = new TextBlock();


        public bool MouseOrderSellCellNumberIsShow
        {
            get { return (bool)GetValue(MouseOrderSellCellNumberIsShowProperty); }
            set { SetValue(MouseOrderSellCellNumberIsShowProperty, value); }
        }
        public int MouseOrderSellCellCurrentNumber
        {
            get { return (int)GetValue(MouseOrderSellCellCurrentNumberProperty); }
            set { SetValue(MouseOrderSellCellCurrentNumberProperty, value); }
        }
        public bool IsSellRightNow
        {
            get { return (bool)GetValue(IsSellRightNowProperty); }
            set { SetValue(IsSellRightNowProperty, value); }
        }
        public string MouseOrderSellPrice
        {
            get { return (string)GetValue(MouseOrderSellPriceProperty); }
            set { SetValue(MouseOrderSellPriceProperty, value); }
        }

        public static void IsBuyOrSellPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderSellCell).SetBuyOrSellBackColor();
        }

        public static void MouseOrderSellCellNumberIsShowChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderSellCell).SetIsShow();
        }

        public void SetIsShow()
        {
            // Both conditions are checked here, so changing either property leaves the quantity
            // consistent with the other.
            if (MouseOrderSellCellNumberIsShow && !IsSellRightNow)
                _tbNumber.Visibility = Visibility.Visible;
            else
                _tbNumber.Visibility = Visibility.Hidden;
        }
        public static void MouseOrderSellCellCurrentNumberCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetNumber(d);
        }

        private static void SetNumber(DependencyObject dependencyObject)
        {
            (dependencyObject as MouseOrderSellCell).SetNumber();
        }

        private void SetNumber()
        {
            // Written even while hidden, so the right value is already there when the quantity
            // becomes visible.
            this._tbNumber.Text = this.MouseOrderSellCellCurrentNumber.ToString();
        }


        public MouseOrderSellCell()
        {

            // The Border holds one child at a time; the quantity is the resting child and the
            // label replaces it on hover.
            this.Child = _tbNumber;
            this._tbNumber.Visibility = Visibility.Hidden;
            // Shows the four-way move cursor over the whole cell.
            this.Cursor = Cursors.SizeAll;
            this.MouseEnter += MouseOrderSellOrSellCell_MouseEnter;
            this.MouseLeave += MouseOrderSellOrSellCell_MouseLeave;

            _tbNumber.VerticalAlignment = VerticalAlignment.Center;
            _tbNumber.HorizontalAlignment = HorizontalAlignment.Center;
            _tbNumber.SetForegroundKey(BrushKeys.C2);

            _tbSell.VerticalAlignment = VerticalAlignment.Center;
            _tbSell.HorizontalAlignment = HorizontalAlignment.Center;
            _tbSell.SetForegroundKey(BrushKeys.C2);

            // A near-transparent but non-null background lets the Border receive mouse enter and
            // leave events over its whole area, not just over the text.
            var b = Hevo.UI.Theme.SolidColorBrushes.MakeOpacityBrushKey(Hevo.UI.BrushKeys.Green6, 0.01);
            this.SetBackgroundKey(b);
        }

        private void MouseOrderSellOrSellCell_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the background to the IsSellRightNow or idle tint before putting the
            // quantity back as the child.
            SetBuyOrSellBackColor();
            this.Child = _tbNumber;
        }

        private void MouseOrderSellOrSellCell_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover tint at 0.5 opacity, stronger than both the idle 0.01 and the IsSellRightNow
            // 0.2.
            string brush = Hevo.UI.Theme.SolidColorBrushes.MakeOpacityBrushKey(Hevo.UI.BrushKeys.Green6, 0.5);
            this.SetBackgroundKey(brush);
            // Replacing the child hides the quantity during hover regardless of its Visibility
            // setting.
            this.Child = _tbSell;
        }

        public void SetBuyOrSellBackColor()
        {
            // IsSellRightNow hides the quantity and tints the cell at 0.2; clearing it restores
            // the quantity's visibility through SetIsShow.
            if (this.IsSellRightNow)
            {
                this._tbNumber.Visibility = Visibility.Hidden;

                string brush = Hevo.UI.Theme.SolidColorBrushes.MakeOpacityBrushKey(Hevo.UI.BrushKeys.Green6, 0.2);
                this.SetBackgroundKey(brush);
            }
            else
            {
                SetIsShow();

                string brush = Hevo.UI.Theme.SolidColorBrushes.MakeOpacityBrushKey(Hevo.UI.BrushKeys.Green6, 0.01);
                this.SetBackgroundKey(brush);
            }
        }
    }
}
