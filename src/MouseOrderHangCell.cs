/*
 * A grid cell for resting orders. It shows an unsettled figure, a 2-wide coloured bar and an order
 * figure side by side, with each figure bound to a string dependency property.
 * MouseOrderHangCellIsBuyOrSell colours all three DataRise when true (the default) or DataFall
 * when false, and MouseOrderHangCellIsShow shows or hides them together. Selection is driven from
 * outside: SetSelectedRect toggles a dashed outline and the IsDrag flag, while IsPress sets
 * IsPressed. A pressed cell keeps its highlight when SetSelectedRect(false) arrives, and
 * IsPress(false) clears it back to the near-transparent brush.
 */
using Hevo.UI;
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 体验版挂单盈亏
    /// </summary>
    public class MouseOrderHangCell : Grid
    {

        public static readonly DependencyProperty MouseOrderHangCellIsShowProperty =
        DependencyProperty.Register("MouseOrderHangCellIsShow", typeof(bool), typeof(MouseOrderHangCell),
        new PropertyMetadata(false, MouseOrderHangCellIsShowChangedCallback));


        public bool MouseOrderHangCellIsShow
        {
            get { return (bool)GetValue(MouseOrderHangCellIsShowProperty); }
            set { SetValue(MouseOrderHangCellIsShowProperty, value); }
        }


        public static readonly DependencyProperty MouseOrderUnsettledNumberProperty =
        DependencyProperty.Register("MouseOrderUnsettledNumber", typeof(string), typeof(MouseOrderHangCell),
        new PropertyMetadata("", null));

        public string MouseOrderUnsettledNumber
        {
            get { return (string)GetValue(MouseOrderUnsettledNumberProperty); }
            set { SetValue(MouseOrderUnsettledNumberProperty, value); }
        }

        public static readonly DependencyProperty MouseOrderNumberProperty =
       DependencyProperty.Register("MouseOrderNumber", typeof(string), typeof(MouseOrderHangCell),
       new PropertyMetadata("", null));

        public string MouseOrderNumber
        {
            get { return (string)GetValue(MouseOrderNumberProperty); }
            set { SetValue(MouseOrderNumberProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so a new cell uses DataRise colours; the callback fires only when the
        /// value changes.
        /// </summary>
        public static readonly DependencyProperty MouseOrderHangCellIsBuyOrSellProperty =
      DependencyProperty.Register("MouseOrderHangCellIsBuyOrSell", typeof(bool), typeof(MouseOrderHangCell),
      new PropertyMetadata(true, MouseOrderHangCellIsBuyOrSellChangedCallback));

        public bool MouseOrderHangCellIsBuyOrSell
        {
            get { return (bool)GetValue(MouseOrderHangCellIsBuyOrSellProperty); }
            set { SetValue(MouseOrderHangCellIsBuyOrSellProperty, value); }
        }

        public static void MouseOrderHangCellIsBuyOrSellChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderHangCell).SetRiseOrFall();
        }

        public static void MouseOrderHangCellIsShowChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderHangCell).SetIsShow();
        }

        public static readonly DependencyProperty MouseOrderHangPriceProperty =
       DependencyProperty.Register("MouseOrderHangPrice", typeof(string), typeof(MouseOrderHangCell),
       new PropertyMetadata("", null));

        public string MouseOrderHangPrice
        {
            get { return (string)GetValue(MouseOrderHangPriceProperty); }
            set { SetValue(MouseOrderHangPriceProperty, value); }
        }

        /// <summary>
        /// Set true by SetSelectedRect(true) and false by SetSelectedRect(false); callers can only
        /// read it, through IsDrag.
        /// </summary>
        private bool _isDrag;
        public bool IsDrag
        {
            get { return _isDrag; }
        }
        /// <summary>
        /// Set only by IsPress. While it is true, SetSelectedRect(false) leaves the outline and
        /// background alone.
        /// </summary>
        private bool _isPressed;
        public bool IsPressed
        {
            get { return _isPressed; }           
        }
        private TextBlock _textUnsettled;
        private Border _border;
        private TextBlock _textOrderNumber;
        private StackPanel _stackPanel;//数字，横线和数字
        private Rectangle _rectangle;//划定区域
        /// <summary>
        /// Kept in a field so every reset returns to the same key the constructor applied.
        /// </summary>
        private string _opacityBrush;
        public MouseOrderHangCell()
        {
            // Opacity 0.01 instead of no brush lets clicks and hover land on the empty part of the
            // cell.
            _opacityBrush = Theme.SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.DataUnchanged, 0.01);
            GridExtension.SetBackgroundKey(this, _opacityBrush);
            _rectangle = new Rectangle();
            // The outline follows the cell's Height and Width properties, not its rendered size.
            _rectangle.SetBinding(Rectangle.HeightProperty, new Binding() { Source = this, Path = new PropertyPath(HeightProperty) });
            _rectangle.Stroke = Theme.Brushes[BrushKeys.Gray7];
            _rectangle.SetBinding(Rectangle.WidthProperty, new Binding() { Source = this, Path = new PropertyPath(WidthProperty) });
            // WPF measures dash lengths in stroke thicknesses, so each dash and each gap is five
            // strokes long.
            _rectangle.StrokeDashArray = new DoubleCollection() { 5d, 5d };
            _rectangle.SnapsToDevicePixels = true;
            // Stays hidden until SetSelectedRect(true). It is added first, so it draws beneath the
            // text stack.
            _rectangle.Visibility = System.Windows.Visibility.Collapsed;
            this.Children.Add(_rectangle);
            _stackPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            _textUnsettled = new TextBlock();
            // A border 2 wide and 20 high whose background forms the separator bar between the two
            // figures.
            _border = new System.Windows.Controls.Border()
            { Height = 20, Width = 2, Margin = new Thickness(2, 0, 0, 0) };
            _textOrderNumber = new TextBlock()
            { Margin = new Thickness(2, 0, 0, 0) };
            // The bindings show the source strings as they are; both default to empty strings, so
            // the texts start blank.
            _textOrderNumber.SetBinding(TextBlock.TextProperty, new Binding() { Source = this, Path = new PropertyPath(MouseOrderNumberProperty) });
            _textUnsettled.SetBinding(TextBlock.TextProperty, new Binding() { Source = this, Path = new PropertyPath(MouseOrderUnsettledNumberProperty) });


            this.Cursor = Cursors.SizeAll;

            _stackPanel.Children.Add(_textUnsettled);
            _stackPanel.Children.Add(_border);
            _stackPanel.Children.Add(_textOrderNumber);
            // Callbacks do not run for default values, so the initial colours and visibility are
            // applied here by hand.
            SetRiseOrFall();
            SetIsShow();
            this.Children.Add(_stackPanel);
        }


        public void SetRiseOrFall()
        {
            if (MouseOrderHangCellIsBuyOrSell)
            {
                TextBlockExtension.SetForegroundKey(_textUnsettled, BrushKeys.DataRise);
                BorderExtension.SetBackgroundKey(_border, BrushKeys.DataRise);
                TextBlockExtension.SetForegroundKey(_textOrderNumber, BrushKeys.DataRise);
            }
            else
            {
                TextBlockExtension.SetForegroundKey(_textUnsettled, BrushKeys.DataFall);
                BorderExtension.SetBackgroundKey(_border, BrushKeys.DataFall);
                TextBlockExtension.SetForegroundKey(_textOrderNumber, BrushKeys.DataFall);
            }
        }
        public void SetIsShow()
        {
            if (MouseOrderHangCellIsShow)
            {
                // Hidden keeps the stack's width, so the cell's layout does not shift when the
                // figures toggle.
                _textUnsettled.Visibility = _border.Visibility = _textOrderNumber.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _textUnsettled.Visibility = _border.Visibility = _textOrderNumber.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public void SetSelectedRect(bool isshow)
        {
            if (isshow)
            {
                GridExtension.SetBackgroundKey(this, BrushKeys.Blue4);
                _rectangle.Visibility = System.Windows.Visibility.Visible;
                _isDrag = true;
            }
            else
            {
                // Example: after SetSelectedRect(true), IsPress(true) and SetSelectedRect(false),
                // Blue6 and the outline still show while IsDrag is false. A later IsPress(false)
                // then clears both.
                if(!_isPressed)
                {
                    _rectangle.Visibility = System.Windows.Visibility.Collapsed;
                    GridExtension.SetBackgroundKey(this, _opacityBrush);
                }
              
                _isDrag = false;
            }
        }

        public void IsPress(bool isshow)
        {
            if (isshow)
            {
                // Pressing changes only the background; the outline shows only if
                // SetSelectedRect(true) has already made it visible.
                GridExtension.SetBackgroundKey(this, BrushKeys.Blue6);
                _isPressed = true;
            }
            else
            {
                // Clears the flag, then resets the background and hides the outline whatever
                // IsDrag says.
                _isPressed = false;
                GridExtension.SetBackgroundKey(this, _opacityBrush);
                _rectangle.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
