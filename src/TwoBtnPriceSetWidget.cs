using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Hevo.CompositeControl;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 价格设置确认: the body of the dialog that asks for a price (指定价平仓, 改价). It shows what is
    /// to be done, a price box starting at the given price, the automatic stop-loss hints and two
    /// buttons. The callers put it into a TradeWindow and show that with ShowDialog: 确定 closes
    /// the window with true once the price passes TwoBtnPriceCheck.CheckPrice, and SettedPrice then holds it; 取消
    /// closes it with false.
    /// </summary>
    public class TwoBtnPriceSetWidget : UserControl
    {
        private readonly NumberTextBoxSpin _txtPrice = new NumberTextBoxSpin
        {
            IsDecimal = true,
            Width = 100,
            Height = 22,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        private readonly double _lowerPrice;
        private readonly double _upperPrice;
        private readonly string _symbol;

        /// <summary>
        /// 设置的价格, read after the dialog returns true.
        /// </summary>
        public double SettedPrice { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="content">What the price is for, e.g. "对rb2410的多头持仓，平掉3手".</param>
        /// <param name="price">The price the box starts with; an unknown (NaN) price leaves it empty.</param>
        /// <param name="lowerPrice">跌停价, the lowest price accepted (NaN: no bound).</param>
        /// <param name="upperPrice">涨停价, the highest price accepted (NaN: no bound).</param>
        /// <param name="symbol">The contract, whose price step the price must keep.</param>
        /// <param name="question">Lines shown under the price, e.g. the automatic stop-loss hints.</param>
        public TwoBtnPriceSetWidget(string content, double price, double lowerPrice, double upperPrice, string symbol, List<string> question = null)
        {
            _lowerPrice = lowerPrice;
            _upperPrice = upperPrice;
            _symbol = symbol;
            SettedPrice = price;
            InitView(content, price, question);
        }

        private void InitView(string content, double price, List<string> question)
        {
            var layout = new StackPanel { Orientation = Orientation.Vertical };
            layout.SetBackgroundKey(BrushKeys.F1);

            var contentText = new TextBlock
            {
                Text = content,
                Margin = new Thickness(30, 12, 10, 0),
                TextWrapping = TextWrapping.Wrap
            };
            contentText.SetForegroundKey(BrushKeys.C1);
            layout.Children.Add(contentText);

            var pricePanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(30, 10, 0, 0) };
            var priceLabel = new TextBlock { Text = "价格", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
            priceLabel.SetForegroundKey(BrushKeys.C1);
            pricePanel.Children.Add(priceLabel);
            _txtPrice.Text = double.IsNaN(price) ? string.Empty : price.ToString();
            pricePanel.Children.Add(_txtPrice);
            layout.Children.Add(pricePanel);

            if (question != null && question.Count > 0)
            {
                var questionPanel = new WrapPanel { Margin = new Thickness(30, 10, 10, 0) };
                foreach (string line in question)
                {
                    var lineText = new TextBlock { Text = line, Margin = new Thickness(0, 0, 10, 0) };
                    lineText.SetForegroundKey(BrushKeys.DataUnchanged);
                    questionPanel.Children.Add(lineText);
                }
                layout.Children.Add(questionPanel);
            }

            var buttonPanel = new DockPanel { LastChildFill = false, Margin = new Thickness(30, 12, 0, 10) };
            var btnOK = new Button { Content = "确定", Width = 70, Height = 24, Margin = new Thickness(0, 0, 10, 0) };
            btnOK.Click += BtnOK_Click;
            var btnCancel = new Button { Content = "取消", Width = 70, Height = 24, Margin = new Thickness(0, 0, 10, 0) };
            btnCancel.Click += BtnCancel_Click;
            // Right-docked children stack inward from the right edge: 取消 rightmost, 确定 beside it.
            buttonPanel.AddChildFLight(btnCancel, Dock.Right);
            buttonPanel.AddChildFLight(btnOK, Dock.Right);
            layout.Children.Add(buttonPanel);

            Content = layout;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            ResultInfo result = TwoBtnPriceCheck.CheckPrice(_txtPrice.Text, _lowerPrice, _upperPrice, _symbol);
            if (result.IsError)
            {
                MessageShow.ShowTip(result.ErrorMsg, Window.GetWindow(this));
                return;
            }
            SettedPrice = double.Parse(_txtPrice.Text);
            Window.GetWindow(this).DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).DialogResult = false;
        }
    }

    /// <summary>
    /// The price rule of TwoBtnPriceSetWidget, kept apart from the widget so that it needs no WPF.
    /// </summary>
    internal static class TwoBtnPriceCheck
    {
        /// <summary>
        /// 价格检查: the text must be a price of the contract's price step (TextBoxContentValidateHelper)
        /// within the limit-down and limit-up prices; a NaN bound does not limit.
        /// </summary>
        internal static ResultInfo CheckPrice(string text, double lowerPrice, double upperPrice, string symbol)
        {
            ResultInfo result = TextBoxContentValidateHelper.GetPriceValidateRule(() => new Code_F(symbol))(text);
            if (result.IsError)
            {
                return result;
            }
            if (!double.TryParse(text, out double price))
            {
                return new ResultInfo(-1, "请输入价格");
            }
            if (price < lowerPrice || price > upperPrice)
            {
                return new ResultInfo(-1, $"价格需在跌停价{lowerPrice}和涨停价{upperPrice}之间");
            }
            return new ResultInfo(0, "ok");
        }
    }
}
