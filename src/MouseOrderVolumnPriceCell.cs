/*
 * Draws a short-volume bar and a long-volume bar for one row, and shows a hover popup with long,
 * short and total volume. The three int dependency properties MaxNumber, LongNumber and
 * ShortNumber feed SetRect, which sizes both bars against the fixed _rectwidth scale.
 * MouseOrderVolumnPriceCellIsShow sets the cell's visibility and gates both bar sizing and the
 * popup. The popup is built once, after the cell has loaded, and its value texts are refreshed on
 * each mouse enter, so it shows the counts at hover time.
 */
using Flight.Base;
using Flight.Sdk.Business.CommonDataManager;
using Hevo.CompositeControl;
using Hevo.CompositeControl.Helpers;
using Hevo.Core.DataModel.Common;
using Hevo.UI;
using Hevo.UI.Controls;
using Ths.Sdk;
using Ths.Sdk.Runtime.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Flight.FutureTrader
{
    public class MouseOrderVolumnPriceCell : DockPanel
    {
        // Using a DependencyProperty as the backing store for MouseOrderVolumnPriceCellIsShow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MouseOrderVolumnPriceCellIsShowProperty =
            DependencyProperty.Register("MouseOrderVolumnPriceCellIsShow", typeof(bool), typeof(MouseOrderVolumnPriceCell), new PropertyMetadata(false, MouseOrderVolumnPriceCellIsShowChangedCallback));

        /// <summary>
        /// True makes the cell visible and false collapses it. While it is false, SetRect and both
        /// mouse handlers return early, so bar widths are not updated.
        /// </summary>
        public bool MouseOrderVolumnPriceCellIsShow
        {
            get { return (bool)GetValue(MouseOrderVolumnPriceCellIsShowProperty); }
            set { SetValue(MouseOrderVolumnPriceCellIsShowProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MaxNumber.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaxNumberProperty =
            DependencyProperty.Register("MaxNumber", typeof(int), typeof(MouseOrderVolumnPriceCell), new PropertyMetadata(0, MouseOrderVolumnPriceCellNumberChangedCallback));

        /// <summary>
        /// Volume that fills the whole bar width. The three number properties share one callback,
        /// so a change to any of them resizes both bars.
        /// </summary>
        public int MaxNumber
        {
            get { return (int)GetValue(MaxNumberProperty); }
            set { SetValue(MaxNumberProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LongNumber.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LongNumberProperty =
            DependencyProperty.Register("LongNumber", typeof(int), typeof(MouseOrderVolumnPriceCell), new PropertyMetadata(0, MouseOrderVolumnPriceCellNumberChangedCallback));

        public int LongNumber
        {
            get { return (int)GetValue(LongNumberProperty); }
            set { SetValue(LongNumberProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShortNumber.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShortNumberProperty =
            DependencyProperty.Register("ShortNumber", typeof(int), typeof(MouseOrderVolumnPriceCell), new PropertyMetadata(0, MouseOrderVolumnPriceCellNumberChangedCallback));

        public int ShortNumber
        {
            get { return (int)GetValue(ShortNumberProperty); }
            set { SetValue(ShortNumberProperty, value); }
        }

        /// <summary>
        /// The cast assumes the property is set only on this class, since the property is
        /// registered only with this owner type.
        /// </summary>
        public static void MouseOrderVolumnPriceCellIsShowChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderVolumnPriceCell).SetIsShow();
        }

        public static void MouseOrderVolumnPriceCellNumberChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderVolumnPriceCell).SetRect();
        }

        /// <summary>
        /// Placed side by side in one panel, short first and then long, so together they read as
        /// one bar split by side.
        /// </summary>
        Border _longRect;
        Border _shortRect;
        private Popup _hevoPopUp;
        /// <summary>
        /// Width that a total equal to MaxNumber fills.
        /// </summary>
        private const double _rectwidth = 60;

        /// <summary>
        /// Value texts are created up front. The popup built later adds them as children, and the
        /// mouse-enter handler writes into them.
        /// </summary>
        private TextBlock _tbAll = new TextBlock();
        private TextBlock _tbLong = new TextBlock();
        private TextBlock _tbShort = new TextBlock();

        public MouseOrderVolumnPriceCell()
        {
            var numPanel = new StackPanel() { Margin = new Thickness(5, 0, 0, 0), Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left };
            _longRect = new Border()
            {
                Height = 13,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            _longRect.SetBackgroundKey(BrushKeys.DataRise);
            _shortRect = new Border()
            {
                Height = 13,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            _shortRect.SetBackgroundKey(BrushKeys.DataFall);
            numPanel.Children.Add(_shortRect);
            numPanel.Children.Add(_longRect);
            // The bar panel is docked to the right of the cell, on the F1 background.
            this.SetBackgroundKey(BrushKeys.F1);
            this.AddChild(numPanel, Dock.Right);

            this.Loaded += MouseOrderVolumnPriceCell_Loaded;
            this.MouseEnter += MouseOrderVolumnPriceCell_MouseEnter;
            this.MouseLeave += MouseOrderVolumnPriceCell_MouseLeave;
        }

        private void MouseOrderVolumnPriceCell_Loaded(object sender, RoutedEventArgs e)
        {
            // Popup construction is queued at Background priority, so it runs after the pending
            // higher-priority dispatcher work rather than inside Loaded itself.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                CreatePopup();
            }));
        }

        /// <summary>
        /// Closes the popup when the mouse leaves. If the cell is hidden or the popup is not built
        /// yet, nothing happens.
        /// </summary>
        private void MouseOrderVolumnPriceCell_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!MouseOrderVolumnPriceCellIsShow || _hevoPopUp == null)
            {
                return;
            }
            _hevoPopUp.IsOpen = false;
        }

        private void MouseOrderVolumnPriceCell_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!MouseOrderVolumnPriceCellIsShow || _hevoPopUp == null)
            {
                return;
            }
            // The texts are refreshed just before opening, so the popup reflects the current
            // property values.
            _tbLong.Text = LongNumber.ToString() + "手";
            _tbShort.Text = ShortNumber.ToString() + "手";
            // The total is recomputed from the two counts. For example, LongNumber 12 and
            // ShortNumber 8 show 20手.
            _tbAll.Text = (LongNumber + ShortNumber).ToString() + "手";
            _hevoPopUp.IsOpen = true;
        }

        public void SetIsShow()
        {
            if (MouseOrderVolumnPriceCellIsShow)
            {
                this.Visibility = Visibility.Visible;
            }
            else
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sizes the bars in two steps. The total's share of MaxNumber gives the combined width,
        /// and that width is then split by each side's share of the total.
        /// </summary>
        private void SetRect()
        {
            if (!MouseOrderVolumnPriceCellIsShow)
            {
                return;
            }
            var all = ShortNumber + LongNumber;
            // When the total is zero, both bars are cleared to zero width.
            if (all > 0)
            {
                // For MaxNumber 100, LongNumber 30 and ShortNumber 20: all is 50, allwidth is 60 ×
                // 0.5 = 30, the long bar is 30 × 0.6 = 18 and the short bar is 30 × 0.4 = 12.
                var allwidth = _rectwidth * ((double)all / MaxNumber);
                _longRect.Width = allwidth * ((double)LongNumber / all);
                _shortRect.Width = allwidth * ((double)ShortNumber / all);
            }
            else
            {
                _longRect.Width = 0;
                _shortRect.Width = 0;
            }
        }

        /// <summary>
        /// Builds the popup only once. Later calls return at once, because _hevoPopUp is already
        /// set.
        /// </summary>
        private void CreatePopup()
        {
            if (_hevoPopUp != null)
            {
                return;
            }
            _hevoPopUp = new Popup();
            var innerborder = new Border();
            innerborder.BorderThickness = new Thickness(1);
            innerborder.SetBorderBrushKey(BrushKeys.L3);
            innerborder.SetBackgroundKey(BrushKeys.F1);
            var innerGrid = new Grid();
            innerGrid.Opacity = 0.9;
            innerGrid.Margin = new Thickness(7, 5, 7, 3);
            // Three rows hold the total, the long count and the short count, in that order. Each
            // row is a caption followed by its value text.
            innerGrid.RowDefinitions.Add(new RowDefinition());
            innerGrid.RowDefinitions.Add(new RowDefinition());
            innerGrid.RowDefinitions.Add(new RowDefinition());

            var allContent = new StackPanel() { Orientation = Orientation.Horizontal };
            var longContent = new StackPanel() { Orientation = Orientation.Horizontal };
            var shortContent = new StackPanel() { Orientation = Orientation.Horizontal };
            var _tbAllHeader = new TextBlock() { Text = "总成交量: " };
            var _tbLongHeader = new TextBlock() { Text = "多头成交量: " };
            var _tbShortHeader = new TextBlock() { Text = "空头成交量: " };
            allContent.Children.Add(_tbAllHeader);
            allContent.Children.Add(_tbAll);
            longContent.Children.Add(_tbLongHeader);
            _tbLong.SetForegroundKey(BrushKeys.DataRise);
            longContent.Children.Add(_tbLong);
            shortContent.Children.Add(_tbShortHeader);
            _tbShort.SetForegroundKey(BrushKeys.DataFall);
            shortContent.Children.Add(_tbShort);

            innerGrid.Children.Add(allContent);
            Grid.SetRow(allContent, 0);
            Grid.SetColumn(allContent, 0);
            innerGrid.Children.Add(longContent);
            Grid.SetRow(longContent, 1);
            Grid.SetColumn(longContent, 0);
            innerGrid.Children.Add(shortContent);
            Grid.SetRow(shortContent, 2);
            Grid.SetColumn(shortContent, 0);

            innerborder.Child = innerGrid;
            _hevoPopUp.Child = innerborder;
            _hevoPopUp.AllowsTransparency = true;
            // The popup opens to the right of this cell, 150 wide. It is opened and closed only by
            // the mouse-enter and mouse-leave handlers.
            _hevoPopUp.Placement = PlacementMode.Right;
            _hevoPopUp.PlacementTarget = this;
            _hevoPopUp.Width = 150;
        }
    }
}
