/*
 * A DockPanel cell that draws a coloured bar, a signed change figure and a count for one price
 * level. Dependency property callbacks route to private Set methods. AllNumber and CurrentNumber
 * redraw the count and bar width, LastNumber redraws the change figure, and the buy/sell flag
 * recolours the bar. While MouseOrderNumberCellIsShow is false, the cell is hidden and the count
 * and change updates are skipped. When it turns true, SetIsShow redraws from the current property
 * values. The constructor builds the three children and applies the default colour and visibility,
 * since WPF runs no callbacks for default values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Hevo.UI;
using Hevo.UI.Controls;

namespace Flight.FutureTrader
{
    public class MouseOrderNumberCell : DockPanel
    {
        /// <summary>
        /// Default false, so the constructor's SetIsShow call starts the cell hidden.
        /// </summary>
        public static readonly DependencyProperty MouseOrderNumberCellIsShowProperty = DependencyProperty.Register("MouseOrderNumberCellIsShow", typeof(bool), typeof(MouseOrderNumberCell), new PropertyMetadata(false, MouseOrderHangCellIsShowChangedCallback));
        /// <summary>
        /// Denominator of the bar ratio; while it is 0 or less the bar keeps its previous width.
        /// </summary>
        public static readonly DependencyProperty AllNumberProperty = DependencyProperty.Register("AllNumber", typeof(int), typeof(MouseOrderNumberCell), new PropertyMetadata(0, AllNumberCallback));
        /// <summary>
        /// Signed change shown beside the bar, with its sign choosing the text and colour.
        /// </summary>
        public static readonly DependencyProperty LastNumberProperty = DependencyProperty.Register("LastNumber", typeof(int), typeof(MouseOrderNumberCell), new PropertyMetadata(0, LastNumberCallback));
        /// <summary>
        /// Numerator of the bar ratio and the figure shown in the right-hand text block.
        /// </summary>
        public static readonly DependencyProperty CurrentNumberProperty = DependencyProperty.Register("CurrentNumber", typeof(int), typeof(MouseOrderNumberCell), new PropertyMetadata(0, CurrentNumberCallback));
        /// <summary>
        /// True paints the bar with the DataRise brush, false with DataFall; the default true gives
        /// the rise colour at construction.
        /// </summary>
        public static readonly DependencyProperty MouseOrderNumberCellIsBuyOrSellProperty = DependencyProperty.Register("MouseOrderNumberCellIsBuyOrSell", typeof(bool), typeof(MouseOrderNumberCell), new PropertyMetadata(true, IsBuyOrSellCallback));
        /// <summary>
        /// Has no change callback; the value is only stored for whoever reads it.
        /// </summary>
        public static readonly DependencyProperty MouseOrderNumberPriceProperty = DependencyProperty.Register("MouseOrderNumberPrice", typeof(string), typeof(MouseOrderNumberCell), new PropertyMetadata(""));
        private Border _numberRect;
        private TextBlock _tbChangeNumebr;
        private TextBlock _tbNumebr;
        /// <summary>
        /// Bar width in pixels when CurrentNumber equals AllNumber; larger ratios give wider bars.
        /// </summary>
        private double width = 60;

        public bool MouseOrderNumberCellIsShow
        {
            get { return (bool)GetValue(MouseOrderNumberCellIsShowProperty); }
            set { SetValue(MouseOrderNumberCellIsShowProperty, value); }
        }
        public int AllNumber
        {
            get { return (int)GetValue(AllNumberProperty); }
            set { SetValue(AllNumberProperty, value); }
        }
        public int LastNumber
        {
            get { return (int)GetValue(LastNumberProperty); }
            set { SetValue(LastNumberProperty, value); }
        }
        public int CurrentNumber
        {
            get { return (int)GetValue(CurrentNumberProperty); }
            set { SetValue(CurrentNumberProperty, value); }
        }
        public bool MouseOrderNumberCellIsBuyOrSell
        {
            get { return (bool)GetValue(MouseOrderNumberCellIsBuyOrSellProperty); }
            set { SetValue(MouseOrderNumberCellIsBuyOrSellProperty, value); }
        }

        public string MouseOrderNumberPrice
        {
            get { return (string)GetValue(MouseOrderNumberPriceProperty); }
            set { SetValue(MouseOrderNumberPriceProperty, value); }
        }



        public static void MouseOrderHangCellIsShowChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderNumberCell).SetIsShow();
        }

        public static void AllNumberCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // AllNumber and CurrentNumber share one handler because both feed the bar width, and
            // CurrentNumber also feeds the count text.
            SetNumber(d);
        }

        public static void LastNumberCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderNumberCell).SetLastNumber();
        }
        public static void CurrentNumberCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetNumber(d);
        }

        private static void SetNumber(DependencyObject dependencyObject)
        {
            (dependencyObject as MouseOrderNumberCell).SetNumber();
        }

        public static void IsBuyOrSellCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderNumberCell).SetIsBuyOrSell();
        }

        public void SetIsShow()
        {
            if (MouseOrderNumberCellIsShow)
            {
                this.Visibility = Visibility.Visible;
                // Redraws the count, bar and change figure on becoming visible, because updates
                // made while hidden were skipped.
                SetNumber();
                SetLastNumber();
            }
            else
                this.Visibility = Visibility.Hidden;
        }

        private void SerBorderWidth()
        {
            // While hidden, updates are dropped; the current values are redrawn when shown again.
            if (!MouseOrderNumberCellIsShow) return;

            if (this.AllNumber > 0)
            {
                // Example: CurrentNumber 150 and AllNumber 200 give 60 × 0.75 = 45 px.
                var w = width * ((double)this.CurrentNumber / (double)this.AllNumber);
                // Widths of 10 or less become 10, e.g. CurrentNumber 30 of 200 gives 9 and is
                // drawn at 10 px.
                this._numberRect.Width = w > 10 ? w : 10;
            }
        }

        private void SetLastNumber()
        {
            if (!MouseOrderNumberCellIsShow) return;

            if (this.LastNumber > 0)
            {
                // Positive values get an explicit plus sign, e.g. 5 shows "+5" in the rise colour.
                this._tbChangeNumebr.Text = "+" + this.LastNumber;
                this._tbChangeNumebr.SetForegroundKey(BrushKeys.DataRise);
            }
            else if (this.LastNumber < 0)
            {
                // Negative values show their magnitude after a minus, e.g. -3 shows "-3" in the
                // fall colour.
                this._tbChangeNumebr.Text = "-" + Math.Abs(this.LastNumber);
                this._tbChangeNumebr.SetForegroundKey(BrushKeys.DataFall);
            }
            else
                this._tbChangeNumebr.Text = "";
        }
        private void SetNumber()
        {
            if (!MouseOrderNumberCellIsShow) return;
            this._tbNumebr.Text = this.CurrentNumber.ToString();
            // Width is recalculated with every count update, so the bar always matches the text
            // shown.
            SerBorderWidth();
        }

        /// <summary>
        /// Not gated on visibility, so the bar colour stays current even while the cell is hidden.
        /// </summary>
        private void SetIsBuyOrSell()
        {
            if (this.MouseOrderNumberCellIsBuyOrSell)
                this._numberRect.SetBackgroundKey(BrushKeys.DataRise);
            else
                this._numberRect.SetBackgroundKey(BrushKeys.DataFall);
        }

        public MouseOrderNumberCell()
        {
            this._numberRect = new Border()
            {
                Height = 13,
                Margin = new Thickness(6, 0, 0, 0)
            };
            this._tbChangeNumebr = new TextBlock()
            {
                Margin = new Thickness(2, 0, 4, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            this._tbChangeNumebr.SetFontSizeKey(FontKeys.Smaller);

            this._tbNumebr = new TextBlock()
            {
                Margin = new Thickness(0, 0, 4, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Children are added as bar, change figure, then count, with the count docked on the
            // right.
            this.AddChild(_numberRect, Dock.Left);
            this.AddChild(_tbChangeNumebr, Dock.Left);
            this.AddChild(_tbNumebr, Dock.Right);
            _tbNumebr.SetForegroundKey(BrushKeys.C2);

            // Applies the default flag and visibility by hand, since their callbacks do not fire
            // for defaults.
            this.SetIsBuyOrSell();
            this.SetIsShow();
            this.SetIsBuyOrSell();
        }
    }
}
