/*
 * A sell-side header laid out like the buy header. One Grid overlays a stack with "卖出" over a
 * parenthesised count and a collapsed border holding "平卖仓". Hovering swaps them and sets a Green5
 * background, and leaving swaps back and sets Transparent. The count is coloured DataFall and
 * written only by SetSellNumber.
 */
using Hevo.UI;
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 体验版卖表头
    /// </summary>
    public class MouseOrderSellHeader : Grid
    {
        /// <summary>
        /// Holds the count between "(" and ")" and stays blank until SetSellNumber runs.
        /// </summary>
        private TextBlock _txtSellOrSellNumber;
        private Border _borderSell;
        private StackPanel _stackPanelSell;
        public MouseOrderSellHeader()
        {
            _stackPanelSell = new StackPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            var txtSell = new TextBlock()
            { Text = "卖出" };
            var stacksellNumber = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            var txt1 = new TextBlock() { Text = "(" };
            _txtSellOrSellNumber = new TextBlock();
            TextBlockExtension.SetForegroundKey(_txtSellOrSellNumber, BrushKeys.DataFall);
            var txt2 = new TextBlock() { Text = ")" };
            stacksellNumber.Children.Add(txt1);
            stacksellNumber.Children.Add(_txtSellOrSellNumber);
            stacksellNumber.Children.Add(txt2);
            _stackPanelSell.Children.Add(txtSell);
            _stackPanelSell.Children.Add(stacksellNumber);

            var txtSellOffset = new TextBlock()
            { Text = "平卖仓" };

            // Centring sits on the border here, while the buy header centres the text inside a
            // stretched border; both end up centred in the grid.
            _borderSell = new Border()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            _borderSell.Child = txtSellOffset;
            // Starts collapsed, so the caption and count show first.
            _borderSell.Visibility = Visibility.Collapsed;

            this.Children.Add(_stackPanelSell);
            this.Children.Add(_borderSell);
            this.Cursor = Cursors.SizeAll;
            this.MouseEnter += MouseOrderSellHeader_MouseEnter;
            this.MouseLeave += MouseOrderSellHeader_MouseLeave;
        }

        /// <summary>
        /// Example: SetSellNumber(0) shows "(0)". Each call replaces the text, so the header shows
        /// the last value passed.
        /// </summary>
        public void SetSellNumber(int number)
        {
            _txtSellOrSellNumber.Text = number.ToString();
        }

        private void MouseOrderSellHeader_MouseLeave(object sender, MouseEventArgs e)
        {
            _stackPanelSell.Visibility = System.Windows.Visibility.Visible;
            _borderSell.Visibility = System.Windows.Visibility.Collapsed;
            // Transparent rather than null keeps the whole grid hit-testable for the next
            // MouseEnter.
            GridExtension.SetBackgroundKey(this, BrushKeys.Transparent);
        }

        private void MouseOrderSellHeader_MouseEnter(object sender, MouseEventArgs e)
        {
            // Both children are set on every event, so the one showing always matches the last
            // event.
            _stackPanelSell.Visibility = System.Windows.Visibility.Collapsed;
            _borderSell.Visibility = System.Windows.Visibility.Visible;
            GridExtension.SetBackgroundKey(this, BrushKeys.Green5);
        }
    }
}
