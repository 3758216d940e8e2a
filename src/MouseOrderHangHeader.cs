/*
 * A header for the resting-order column that overlays two children in one Grid cell. One is a
 * stack reading "挂单" over a "(buy|sell)" count row; the other is a collapsed border holding "全撤".
 * Hovering collapses the stack, shows the border and paints Blue4, and leaving restores the stack
 * on a Transparent background. SetBuyAndSellText fills both counts at once, buy in DataRise and
 * sell in DataFall.
 */
using Hevo.UI;
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{

    /// <summary>
    /// 体验版挂单表头
    /// </summary>
    public class MouseOrderHangHeader : Grid
    {
        private StackPanel _stackPanel;
        /// <summary>
        /// These buy and sell count texts stay empty until SetBuyAndSellText is first called.
        /// </summary>
        private TextBlock _tbBuy;
        private TextBlock _tbSell;
        private Border _borderHang;
        public MouseOrderHangHeader()
        {
            _tbBuy = new TextBlock();
            TextBlockExtension.SetForegroundKey(_tbBuy, BrushKeys.DataRise);
            _tbSell = new TextBlock();
            TextBlockExtension.SetForegroundKey(_tbSell, BrushKeys.DataFall);
            _stackPanel = new StackPanel() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

            var stackPanelBuyOrSell = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            var tb2 = new TextBlock() { Text = "(" };
            stackPanelBuyOrSell.Children.Add(tb2);
            stackPanelBuyOrSell.Children.Add(_tbBuy);
            // Children are added in reading order, so the row renders as "(", buy, "|", sell, ")".
            stackPanelBuyOrSell.Children.Add(new TextBlock() { Text = "|" });
            stackPanelBuyOrSell.Children.Add(_tbSell);
            stackPanelBuyOrSell.Children.Add(new TextBlock() { Text = ")" });
            _stackPanel.Children.Add(new TextBlock()
            { Text = "挂单", VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
            _stackPanel.Children.Add(stackPanelBuyOrSell);

            var txtHang = new TextBlock()
            { Text = "全撤", VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

            _borderHang = new Border();
            _borderHang.Child = txtHang;
            // Starts collapsed, so only the summary stack shows until the pointer enters.
            _borderHang.Visibility = Visibility.Collapsed;

            this.Children.Add(_stackPanel);
            this.Children.Add(_borderHang);
            this.Cursor = Cursors.SizeAll;
            this.MouseEnter += MouseOrderHangHeader_MouseEnter;
            this.MouseLeave += MouseOrderHangHeader_MouseLeave;
        }

        private void MouseOrderHangHeader_MouseLeave(object sender, MouseEventArgs e)
        {
            _stackPanel.Visibility = System.Windows.Visibility.Visible;
            _borderHang.Visibility = System.Windows.Visibility.Collapsed;
            // Transparent keeps the grid hit-testable after the first hover; before that, the
            // constructor leaves the background unset.
            GridExtension.SetBackgroundKey(this, BrushKeys.Transparent);
        }

        private void MouseOrderHangHeader_MouseEnter(object sender, MouseEventArgs e)
        {
            _stackPanel.Visibility = System.Windows.Visibility.Collapsed;
            _borderHang.Visibility = System.Windows.Visibility.Visible;
            // Blue4 here, where the buy and sell headers use Red4 and Green5.
            GridExtension.SetBackgroundKey(this, BrushKeys.Blue4);
        }

        /// <summary>
        /// Example: SetBuyAndSellText(3, 5) makes the row read "(3|5)"; both values are replaced on
        /// every call.
        /// </summary>
        public void SetBuyAndSellText(int buy, int Sell)
        {
            _tbBuy.Text = buy.ToString();
            _tbSell.Text = Sell.ToString();
        }
    }
}
