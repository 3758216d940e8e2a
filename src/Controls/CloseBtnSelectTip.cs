/*
 * Small pop-up panel with a close-long and a close-short button drawn over a 96 by 36 border
 * graphic. A click raises CloseClick with PosSide.Long or PosSide.Short. TradeButton places it in
 * its popup below the close button and forwards the chosen side as OperateClick.
 */
using Flight.Base;
using Flight.TradeCenter;
using Privotec.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// 交易按钮中的平仓按钮补充选择框，当用户点击平仓按钮而不能进一步判断平开仓方向时，补充提供选择框
    /// </summary>
    public class CloseBtnSelectTip: UserControl
    {
        public event Action<PosSide> CloseClick;
        public CloseBtnSelectTip()
        {
            Grid gLayout = new Grid();
            // The graphic and the button row share one Grid cell, so the buttons are drawn on top
            // of the border image.
            PrivotecIconConst layoutIcon = new PrivotecIconConst("DrawingGroup.TradingLayoutBorder")
            {
                Width = 96,
                Height = 36,
                Stretch = Stretch.Fill
            };
            StackPanel stackPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 3, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // The widths fill the 96-wide graphic exactly: 2 + 45 + 2 for the first button and 0 +
            // 45 + 2 for the second add up to 96.
            Button btnCloseLong = new Button()
            {
                Width = 45,
                Height = 28,
                Content = "平多",
                Margin = new Thickness(2, 3, 2, 2)
            };
            Button btnCloseShort = new Button()
            {
                Width = 45,
                Height = 28,
                Content = "平空",
                Margin = new Thickness(0, 3, 2, 2)
            };
            stackPanel.Children.Add(btnCloseLong);
            stackPanel.Children.Add(btnCloseShort);
            gLayout.Children.Add(layoutIcon);
            gLayout.Children.Add(stackPanel);
            this.Content = gLayout;

            btnCloseLong.Click += BtnCloseLong_Click;
            btnCloseShort.Click += BtnCloseShort_Click;
        }


        private void BtnCloseShort_Click(object sender, RoutedEventArgs e)
        {
            // The control keeps no state; each click only reports its side.
            CloseClick?.Invoke(PosSide.Short);
        }

        private void BtnCloseLong_Click(object sender, RoutedEventArgs e)
        {
            CloseClick?.Invoke(PosSide.Long);
        }
    }
}
