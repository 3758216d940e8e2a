/*
 * A buy-side column header built from two overlapping children in one Grid cell. One is a stack
 * with the "买入" caption above a count in parentheses; the other is a collapsed border holding
 * "平买仓". Hovering collapses the stack, shows the border and sets a Red4 background, and leaving
 * reverses both and sets Transparent. SetBuyNumber is the only writer of the count.
 */
using Hevo.UI;
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 体验版买表头
    /// </summary>
    public class MouseOrderBuyHeader : Grid
    {
        /// <summary>
        /// The count text is coloured DataRise and is written only through SetBuyNumber.
        /// </summary>
        private TextBlock _txtBuyOrSellNumber;
        private Border _borderBuy;
        private StackPanel _stackPanelBuy;
        public MouseOrderBuyHeader()
        {
            this.VerticalAlignment = VerticalAlignment.Center;
            this.HorizontalAlignment = HorizontalAlignment.Center;
            _stackPanelBuy = new StackPanel()
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            var txtBuy = new TextBlock()
            { Text = "买入" };
            var stackBuyNumber = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            var txt1 = new TextBlock() { Text = "(" };
            _txtBuyOrSellNumber = new TextBlock();
            TextBlockExtension.SetForegroundKey(_txtBuyOrSellNumber, BrushKeys.DataRise);
            var txt2 = new TextBlock() { Text = ")" };
            _stackPanelBuy.Children.Add(txtBuy);
            stackBuyNumber.Children.Add(txt1);
            stackBuyNumber.Children.Add(_txtBuyOrSellNumber);
            stackBuyNumber.Children.Add(txt2);
            _stackPanelBuy.Children.Add(stackBuyNumber);

            var txtBuyOffset = new TextBlock()
            { Text = "平买仓", VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };

            _borderBuy = new Border();
            _borderBuy.Child = txtBuyOffset;
            // Starts collapsed, so only the caption stack shows until the pointer enters.
            _borderBuy.Visibility = System.Windows.Visibility.Collapsed;

            this.Children.Add(_stackPanelBuy);
            this.Children.Add(_borderBuy);
            this.Cursor = Cursors.SizeAll;
            this.MouseEnter += MouseOrderBuyHeader_MouseEnter;
            this.MouseLeave += MouseOrderBuyHeader_MouseLeave;
        }

        /// <summary>
        /// Example: SetBuyNumber(12) makes the second line read "(12)". A negative value shows with
        /// its minus sign, and the text stays empty until the first call.
        /// </summary>
        public void SetBuyNumber(int number)
        {
            _txtBuyOrSellNumber.Text = number.ToString();
        }

        private void MouseOrderBuyHeader_MouseLeave(object sender, MouseEventArgs e)
        {
            _stackPanelBuy.Visibility = System.Windows.Visibility.Visible;
            _borderBuy.Visibility = System.Windows.Visibility.Collapsed;
            // Transparent rather than no background keeps the header hit-testable after its first
            // hover, so MouseEnter fires again next time.
            GridExtension.SetBackgroundKey(this, BrushKeys.Transparent);
        }

        private void MouseOrderBuyHeader_MouseEnter(object sender, MouseEventArgs e)
        {
            // Both handlers set both visibilities explicitly, so the state shown follows the last
            // event received.
            _stackPanelBuy.Visibility = System.Windows.Visibility.Collapsed;
            _borderBuy.Visibility = System.Windows.Visibility.Visible;
            GridExtension.SetBackgroundKey(this, BrushKeys.Red4);
        }
    }
}
