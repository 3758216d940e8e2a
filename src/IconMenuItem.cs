/*
 * A menu item that takes its style from the shared trade resources. It shows an icon shape found
 * by resource key, and the header text and a caller-chosen Tag are set when it is built.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Hevo.UI;

namespace Flight.FutureTrader
{
    public class IconMenuItem : MenuItem
    {
        /// <summary>
        /// geometry string
        /// </summary>
        public static readonly DependencyProperty IconMenuItemGeometryProperty =
            DependencyProperty.Register(
                "IconMenuItemGeometry",
                typeof(Geometry),
                typeof(IconMenuItem),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null)
             );

        /// <summary>
        /// The default is null. No change callback is registered, so setting this property runs no
        /// code in this class.
        /// </summary>
        public Geometry IconMenuItemGeometry
        {
            get { return (Geometry)GetValue(IconMenuItemGeometryProperty); }
            set { SetValue(IconMenuItemGeometryProperty, value); }
        }

        /// <summary>
        /// 传入三个参数
        /// header item 的显示名
        /// geometry_key 在 IconMenuItem.xaml 里面定义的 Geometry 名字(PathData)
        /// tag 绑定对应的参数
        /// </summary>
        /// <param name="header"></param>
        /// <param name="geometry_key"></param>
        /// <param name="tag"></param>
        public IconMenuItem(string header, string geometry_key, object tag)
        {
            // The style is put in this element's own resources under the MenuItem type key and
            // then referenced by that key. The Style property therefore resolves through this
            // element's resource lookup.
            var style = ResourcesManager.Current.TradeResources["IconMenuItemStyle"] as Style;
            this.Resources.Add(typeof(MenuItem), style);
            this.SetResourceReference(StyleProperty, typeof(MenuItem));
            this.Header = header;

            // This is a resource reference, not a copied value, so the geometry resolves through
            // resource lookup and follows later changes to that resource. A null or empty key
            // leaves the property at null.
            if (!string.IsNullOrEmpty(geometry_key))
                this.SetResourceReference(IconMenuItemGeometryProperty, geometry_key);

            this.Tag = tag;
        }
    }
}
