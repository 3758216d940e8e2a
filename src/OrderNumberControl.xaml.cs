/*
 * Builds a small "(buy|sell)" counter entirely in code: two coloured TextBlocks between literal
 * bracket and bar TextBlocks in a horizontal StackPanel, filled in by SetBuyAndSellText.
 */
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    public class OrderHeaderControl : UserControl
    {
        private StackPanel _stackPanel;
        private TextBlock _tbBuy;
        private TextBlock _tbSell;

        public OrderHeaderControl()
        {
            _tbBuy = new TextBlock();
            // The buy count uses the DataRise brush and the sell count uses DataFall.
            _tbBuy.SetForegroundKey(Hevo.UI.BrushKeys.DataRise);
            _tbSell = new TextBlock();
            _tbSell.SetForegroundKey(Hevo.UI.BrushKeys.DataFall);
            _stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            _stackPanel.Children.Add(new TextBlock() { Text = "(" });
            _stackPanel.Children.Add(_tbBuy);
            _stackPanel.Children.Add(new TextBlock() { Text = "|" });
            _stackPanel.Children.Add(_tbSell);
            _stackPanel.Children.Add(new TextBlock() { Text = ")" });
            Content = _stackPanel;
        }

        /// <summary>
        /// Both counts are shown as int.ToString gives them; for example, (3, 5) displays "(3|5)".
        /// Until the first call, both slots stay empty.
        /// </summary>
        public void SetBuyAndSellText(int buy, int Sell)
        {
            _tbBuy.Text = buy.ToString();
            _tbSell.Text = Sell.ToString();
        }
    }
}
