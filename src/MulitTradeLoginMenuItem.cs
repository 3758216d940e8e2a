/*
 * A menu item for a trade-login entry in a side menu. It takes its style from the trade resources,
 * shows the header text through both Header and TradeLoginHeader, and keeps a caller-chosen Tag.
 * Visibility and login-state properties are exposed for the template; of these, the constructor
 * changes only ShowIcon.
 */
using System.Windows;
using System.Windows.Controls;
using Flight.TradeCenter;
using Hevo.UI;

namespace Flight.FutureTrader
{
    public class MulitTradeLoginMenuItem : MenuItem
    {
        /// <summary>
        /// 筛选交易账户右侧高亮header
        /// </summary>
        public static readonly DependencyProperty ShowIconProperty =
            DependencyProperty.Register(
            "ShowIcon",
            typeof(Visibility),
            typeof(MulitTradeLoginMenuItem), new FrameworkPropertyMetadata(Visibility.Visible)
            );

        /// <summary>
        /// Visible by default. The constructor switches it to Hidden, which keeps its layout space
        /// unlike Collapsed, when isShowIcon is false.
        /// </summary>
        public Visibility ShowIcon
        {
            get { return (Visibility)GetValue(ShowIconProperty); }
            set { SetValue(ShowIconProperty, value); }
        }

        /// <summary>
        /// 全选header
        /// </summary>
        public static readonly DependencyProperty RightArrowProperty =
          DependencyProperty.Register(
          "RightArrow",
          typeof(Visibility),
          typeof(MulitTradeLoginMenuItem), new FrameworkPropertyMetadata(Visibility.Hidden)
          );

        /// <summary>
        /// The default is Hidden, and nothing in this class changes it.
        /// </summary>
        public Visibility RightArrow
        {
            get { return (Visibility)GetValue(RightArrowProperty); }
            set { SetValue(RightArrowProperty, value); }
        }

        public static readonly DependencyProperty IsLoginProperty =
         DependencyProperty.Register(
         "IsLogin",
         typeof(int),
         typeof(MulitTradeLoginMenuItem),
         new FrameworkPropertyMetadata(0)
         );

        /// <summary>
        /// An integer login state with a default of 0. It is not read or written in this class.
        /// </summary>
        public int IsLogin
        {
            get { return (int)GetValue(IsLoginProperty); }
            set { SetValue(IsLoginProperty, value); }
        }

        /// <summary>
		///  带checkbox的费用账户交易账户登录header
		/// </summary>
        public static readonly DependencyProperty TradeLoginHeaderProperty = DependencyProperty.Register(
            "TradeLoginHeader",
            typeof(string),
            typeof(MulitTradeLoginMenuItem),
            new FrameworkPropertyMetadata(string.Empty)
            );

        public string TradeLoginHeader
        {
            get { return (string)GetValue(TradeLoginHeaderProperty); }
            set { SetValue(TradeLoginHeaderProperty, value); }
        }

        /// <summary>
        ///费用账户交易账户登录，右边菜单
        /// </summary>
        /// <param name="header"></param>
        /// <param name="tag"></param>
        /// <param name="isShowIcon"></param>
        public MulitTradeLoginMenuItem(string header, object tag, bool isShowIcon = true)
        {
            // Set before the style reference, so the style sees the chosen visibility from the
            // start.
            if (!isShowIcon)
                ShowIcon = Visibility.Hidden;
            // Stores the style under the MenuItem type key in this element's own resources, then
            // references it through that key.
            var style = ResourcesManager.Current.TradeResources["MulitTradeLoginMenuItemStyle"] as Style;
            this.Resources.Add(typeof(MenuItem), style);
            this.SetResourceReference(StyleProperty, typeof(MenuItem));
            // The same header string goes to both Header and TradeLoginHeader.
            this.Header = TradeLoginHeader = header;
            this.Tag = tag;

        }
    }
}
