/*
 * A DockPanel cell that shows one integer in a right-docked text block, driven by three dependency
 * properties. DealNumber sets the text, DealNumberBrushKey sets its foreground brush key, and
 * MouseOrderLastDealCellIsShow toggles its visibility. Each change callback casts the sender back
 * to this cell and calls the matching Set method. Values set by binding or in code therefore
 * update the text block directly.
 */
using System.Windows;
using System.Windows.Controls;
using Hevo.Interface;
using Hevo.UI;
using Hevo.UI.Controls;

namespace Flight.FutureTrader
{
    public class MouseOrderLastDealCell : DockPanel
    {
        private TextBlock _tbLastDeal;
        /// <summary>
        /// WPF runs the callback only when the value actually changes, so SetIsShow first runs when
        /// this becomes true.
        /// </summary>
        public static readonly DependencyProperty MouseOrderLastDealCellIsShowProperty = DependencyProperty.Register("MouseOrderLastDealCellIsShow", typeof(bool), typeof(MouseOrderLastDealCell), new PropertyMetadata(false, MouseOrderLastDealCellChangedCallback));
        /// <summary>
        /// With the default 0 no callback runs, so the text block stays empty until DealNumber is
        /// set to a non-zero value.
        /// </summary>
        public static readonly DependencyProperty DealNumberProperty = DependencyProperty.Register("DealNumber", typeof(int), typeof(MouseOrderLastDealCell), new PropertyMetadata(0, DealNumberChangeCallback));
        /// <summary>
        /// Default is the unchanged-data brush key, but SetLastDealColor only runs once this key
        /// changes.
        /// </summary>
        public static readonly DependencyProperty DealNumberBrushKeyProperty = DependencyProperty.Register("DealNumberBrushKey", typeof(string), typeof(MouseOrderLastDealCell), new PropertyMetadata(BrushKeys.DataUnchanged, DealNumberBrushKeyChangeCallback));


        public bool MouseOrderLastDealCellIsShow
        {
            get { return (bool)GetValue(MouseOrderLastDealCellIsShowProperty); }
            set { SetValue(MouseOrderLastDealCellIsShowProperty, value); }
        }
        public int DealNumber
        {
            get { return (int)GetValue(DealNumberProperty); }
            set { SetValue(DealNumberProperty, value); }
        }
        public string DealNumberBrushKey
        {
            get { return (string)GetValue(DealNumberBrushKeyProperty); }
            set { SetValue(DealNumberBrushKeyProperty, value); }
        }



        public static void DealNumberBrushKeyChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderLastDealCell).SetLastDealColor();
        }

        public static void DealNumberChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderLastDealCell).SetLastDeal();
        }

        public static void MouseOrderLastDealCellChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MouseOrderLastDealCell).SetIsShow();
        }

        public void SetIsShow()
        {
            // Hidden, not Collapsed, keeps the text block's layout space, so toggling does not
            // shift the cell's contents.
            if (MouseOrderLastDealCellIsShow)
                _tbLastDeal.Visibility = Visibility.Visible;
            else
                _tbLastDeal.Visibility = Visibility.Hidden;
        }
        public MouseOrderLastDealCell()
        {
            _tbLastDeal = new TextBlock()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            // Docked right with a 10 px right margin, so the number sits against the cell's right
            // edge.
            this.AddChild(_tbLastDeal, Dock.Right);
        }

        public void SetLastDeal()
        {
            _tbLastDeal.Text = this.DealNumber.ToString();
        }

        public void SetLastDealColor()
        {
            // A null or empty key leaves the current foreground unchanged.
            if (!string.IsNullOrEmpty(DealNumberBrushKey))
                _tbLastDeal.SetForegroundKey(DealNumberBrushKey);
        }
    }
}
