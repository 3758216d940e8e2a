// Stand-in for the absent host platform: the controls of the host UI library (Hevo.UI) that the
// module's XAML and code create. Each derives from the WPF control it stands for and adds only the
// members the module uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Hevo.UI.Controls
{
    public enum IconSizePattern
    {
        Normal, Content, Default_16, Fixed12, Huge, Icon12px, Middle, MiddleBalanceWidth, PX12, S12, S16, Size12, Size16, Small12, _12
    }

    /// <summary>A vector icon: draws the theme geometry named by its key with a fill brush.</summary>
    public class HevoIcon : Control
    {
        public static readonly DependencyProperty IconGeometryProperty = DependencyProperty.Register(
            nameof(IconGeometry), typeof(Geometry), typeof(HevoIcon), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IconFillProperty = DependencyProperty.Register(
            "IconFill", typeof(Brush), typeof(HevoIcon), new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IconHoverFillProperty = DependencyProperty.Register(
            "IconHoverFill", typeof(Brush), typeof(HevoIcon), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        public HevoIcon() { }

        public HevoIcon(string geometryKey)
        {
            SetResourceReference(IconGeometryProperty, geometryKey);
        }

        public HevoIcon(string geometryKey, string fillBrushKey, string hoverBrushKey) : this(geometryKey)
        {
            SetResourceReference(IconFillProperty, fillBrushKey);
            SetResourceReference(IconHoverFillProperty, hoverBrushKey);
        }

        public Geometry IconGeometry
        {
            get => (Geometry)GetValue(IconGeometryProperty);
            set => SetValue(IconGeometryProperty, value);
        }

        public IconSizePattern SizePattern { get; set; }

        /// <summary>Draws with the hover fill even when the mouse is elsewhere.</summary>
        public bool IsForceHover { get; set; }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e) { base.OnMouseEnter(e); InvalidateVisual(); }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e) { base.OnMouseLeave(e); InvalidateVisual(); }

        /// <summary>Whether the icon is drawn with its hover fill now.</summary>
        protected virtual bool ShowsHoverFill => IsForceHover || IsMouseOver;

        protected override void OnRender(DrawingContext dc)
        {
            IconDrawing.Draw(dc, this, IconGeometry, (Brush)GetValue(ShowsHoverFill ? IconHoverFillProperty : IconFillProperty));
        }
    }

    /// <summary>An icon whose fill does not change on hover.</summary>
    public class HevoIconConst : HevoIcon
    {
        public HevoIconConst(string geometryKey) : base(geometryKey) { }

        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    internal static class IconDrawing
    {
        internal static void Draw(DrawingContext dc, FrameworkElement owner, Geometry geometry, Brush fill)
        {
            if (geometry == null || geometry.Bounds.IsEmpty) return;
            var b = geometry.Bounds;
            double w = owner.ActualWidth > 0 ? owner.ActualWidth : b.Width, h = owner.ActualHeight > 0 ? owner.ActualHeight : b.Height;
            double scale = System.Math.Min(w / System.Math.Max(b.Width, 1e-6), h / System.Math.Max(b.Height, 1e-6));
            dc.PushTransform(new MatrixTransform(scale, 0, 0, scale, -b.X * scale, -b.Y * scale));
            dc.DrawGeometry(fill, null, geometry);
            dc.Pop();
        }
    }

    public class OkButton : Button { }

    public class DialogButton : Button { }

    public class NomalBtn : Button { }

    public class CompanyButton : Button { }

    public class CornerButton : Button { }

    /// <summary>A flat button with a red notification dot.</summary>
    public class FlightTransparentButton : Button
    {
        public Visibility RedPointVisibility { get; set; } = Visibility.Collapsed;
    }

    public class ScrollViewerNonSpace : ScrollViewer { }

    public class BuySellRadioButton : RadioButton { }

    public class CapsuleSwitch : ToggleButton { }

    public class HevoTabControl : TabControl { }

    public static class DockPanelExtension
    {
        public static void AddChildFLight(this DockPanel panel, UIElement child, Dock dock) => Flight.UIElementExtensions.AddChildFLight(panel, child, dock);
    }

    public static class ContentControlExtension
    {
        public static void SetForegroundKey(this ContentControl control, string key) => Flight.UIElementExtensions.SetForegroundKey(control, key);
    }
}

namespace Hevo.UI
{
    public static class GridExtension
    {
        public static void SetBackgroundKey(this Panel panel, string key) => Flight.UIElementExtensions.SetBackgroundKey(panel, key);

        public static void AddElement(this Grid grid, UIElement child, int column, int row, int columnSpan, int rowSpan)
            => Flight.UIElementExtensions.AddChildFLight(grid, child, column, row, columnSpan, rowSpan);
    }

    public static class BorderExtension
    {
        public static void SetBackgroundKey(this Border border, string key) => Flight.UIElementExtensions.SetBackgroundKey(border, key);
    }

    public static class TextBlockExtension
    {
        public static void SetForegroundKey(this TextBlock text, string key) => Flight.UIElementExtensions.SetForegroundKey(text, key);
    }

    public static class PopupHelper
    {
        /// <summary>Places the popup relative to the target element.</summary>
        public static void SetPopupPlacementTarget(Popup popup, UIElement target)
        {
            popup.PlacementTarget = target;
            popup.Placement = PlacementMode.Bottom;
        }
    }

    /// <summary>The host's resource manager: the current theme name and the trade resource dictionary.</summary>
    public class ResourcesManager
    {
        public static ResourcesManager Current { get; } = new ResourcesManager();

        public string ThemeName => Flight.Theme.current;

        public ResourceDictionary TradeResources => Application.Current?.Resources ?? new ResourceDictionary();
    }

    /// <summary>A toolbar button with a stop-order mark.</summary>
    public class StopMarkButton : Button
    {
        public Visibility MarkVisibility { get; set; } = Visibility.Collapsed;

        public void SetBackgroundKey(string key) => SetResourceReference(BackgroundProperty, key);
    }
}

namespace Hevo.UI.Theme
{
    public static class SolidColorBrushes
    {
        public static SolidColorBrush MakeOpacityBrush(string key, double opacity) => Flight.Theme.SolidColorBrushes.MakeOpacityBrush(key, opacity);
        public static string MakeOpacityBrushKey(string key, double opacity) => Flight.Theme.SolidColorBrushes.MakeOpacityBrushKey(key, opacity);
    }
}
