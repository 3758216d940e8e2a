/*
 * A borderless, code-built dialog that shows the fixed rules of simulated trading. The constructor
 * hides the standard caption bar and sizes the window to 500×330. ShowIntroduceWindow then builds
 * the custom title bar, a scrollable message and a bottom button into _gridMain, which becomes the
 * window's Content. Dragging is enabled because there is no native caption. Clicking the "已了解"
 * button closes the window.
 */
using Privotec.CompositeControl;
using Privotec.UI;
using Privotec.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Flight.FutureTrader.Windows
{    
    public class SimulatedTradeIntroduceWindow : TradeWindow
    {
        private static readonly string _windowTitle = "期货通模拟交易说明";

        /// <summary>
        /// Each rule ends with "\n" so the TextBlock shows one rule per line before wrapping.
        /// </summary>
        private static readonly string _message = "1，使用期货通模拟交易前需登陆易达账户；\n" +
                                                  "2，模拟交易初始资金为 100 万，模拟银行内有 900 万，可相互转账；\n" +
                                                  "3，模拟交易保证金标准为交易所标准 +3%，手续费标准为交易所标准的 3 倍；\n" +
                                                  "4，交易范围为国内期货所品种，包含上海期货交易所、大连商品交易所、郑州商品交易所、上海能源交易所、中国金融期货交易所的品种；\n" +
                                                  "5，模拟交易暂不支持股票、外汇、期权、外盘股指等；\n" +
                                                  "6，当日收盘以结算价计算后若可用资金为负，系统会在下一交易日开盘后自动强平，先平亏损大的品种，平仓至可用资金为正数后停止平仓；\n";

        /// <summary>
        /// Created with the window and docked into the title bar by GetTitleBar, which hides its
        /// maximize and minimize buttons.
        /// </summary>
        private FlightSystemButtonGroup _systemBtns = new FlightSystemButtonGroup
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top
        };

        /// <summary>
        /// Root layout. ShowIntroduceWindow fills it before the constructor assigns it as Content.
        /// </summary>
        private Grid _gridMain = new Grid();

        public SimulatedTradeIntroduceWindow(Window parentWindow)
            : base(false)
        {
            HideCaptionBar();
            Owner = parentWindow;
            Height = 330;
            Width = 500;
            SetShowInTaskbar(false);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowIntroduceWindow();
            this.Content = _gridMain;
            EnableDragging();
        }

        public void ShowIntroduceWindow()
        {
            // Three rows: a 30-pixel title bar, a message area that takes the remaining height,
            // and a 30-pixel bottom bar. The two equal columns are spanned by every child.
            _gridMain.AddRows(new GridLength(30), new GridLength(1, GridUnitType.Star), new GridLength(30));
            _gridMain.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));

            var txtBoxMessage = new TextBlock()
            {
                Margin = new Thickness(4),
                Text = _message,
                FontSize = 14,
                TextWrapping = TextWrapping.WrapWithOverflow,
                LineHeight = 25,
            };
            // The text colour comes from a theme brush key rather than a fixed colour.
            txtBoxMessage.SetForegroundKey(BrushKeys.DataUnchanged);

            // With IsDefault false, pressing Enter does not trigger this button.
            var okButton = new OkButton()
            {
                IsDefault = false,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Content = "已了解"
            };


            var gridBottom = new Grid();
            gridBottom.Children.Add(okButton);
            gridBottom.SetBackgroundKey(BrushKeys.F1);


            // Horizontal scrolling is disabled so the text wraps to the window width. The vertical
            // scrollbar appears only when the rules overflow the middle row.
            var labelMessage = new ScrollViewer()
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            labelMessage.Content = txtBoxMessage;
            labelMessage.SetBackgroundKey(BrushKeys.F1);


            var grid2Title = GetTitleBar();
            // The title bar, message and bottom bar go in rows 0, 1 and 2, each spanning both
            // columns.
            _gridMain.AddChildFLight(grid2Title, 0, 0, 2, 1);
            _gridMain.AddChildFLight(labelMessage, 0, 1, 2, 1);
            _gridMain.AddChildFLight(gridBottom, 0, 2, 2, 1);
            okButton.Click += OKButton_Click;
        }

        private DockPanel GetTitleBar()
        {
            // LastChildFill is false so the right-docked system buttons stay at the right edge
            // instead of stretching over the remaining space.
            var titleBar = new DockPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                LastChildFill = false
            };
            titleBar.SetBackgroundKey(BrushKeys.F3);

            var imgLogo = new Image()
            {
                Height = 24,
                Width = 24,
                Margin = new Thickness(4, 3, 8, 3),
                Source = CreateIconImageSource(),
            };
            // The logo is docked before the title, so it sits at the far left.
            titleBar.AddChildFLight(imgLogo, Dock.Left);

            var lblTitle = new Label
            {
                FontWeight = FontWeights.ExtraBold,
                Content = _windowTitle,
                Padding = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            titleBar.AddChildFLight(lblTitle, Dock.Left);

            titleBar.AddChildFLight(_systemBtns, Dock.Right);
            _systemBtns.MaximizeButton.Visibility = Visibility.Collapsed;
            _systemBtns.MinimizeButton.Visibility = Visibility.Collapsed;
            return titleBar;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
