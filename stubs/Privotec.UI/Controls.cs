// Stand-in for the absent host platform: the controls of the host UI library's later generation
// (Privotec.UI) that the module's XAML and code create. Each derives from the WPF control it
// stands for and adds only the members the module uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Privotec.UI.Controls
{
    public enum IconSizePattern
    {
        Normal, Content, Default_16, Fixed12, Huge, Icon12px, Middle, MiddleBalanceWidth, PX12, S12, S16, Size12, Size16, Small12, _12
    }

    /// <summary>A vector icon: draws the theme geometry named by its key with a fill brush.</summary>
    public class PrivotecIcon : Control
    {
        public static readonly DependencyProperty IconGeometryProperty = DependencyProperty.Register(
            nameof(IconGeometry), typeof(Geometry), typeof(PrivotecIcon), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IconFillProperty = DependencyProperty.Register(
            "IconFill", typeof(Brush), typeof(PrivotecIcon), new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IconHoverFillProperty = DependencyProperty.Register(
            "IconHoverFill", typeof(Brush), typeof(PrivotecIcon), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        public PrivotecIcon() { }

        public PrivotecIcon(string geometryKey)
        {
            SetResourceReference(IconGeometryProperty, geometryKey);
        }

        public PrivotecIcon(string geometryKey, string fillBrushKey, string hoverBrushKey) : this(geometryKey)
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

        /// <summary>When false the icon keeps its fill while the mouse is over it.</summary>
        public bool IsEnableHoverChange { get; set; } = true;

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e) { base.OnMouseEnter(e); InvalidateVisual(); }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e) { base.OnMouseLeave(e); InvalidateVisual(); }

        protected override void OnRender(DrawingContext dc)
        {
            var geometry = IconGeometry;
            if (geometry == null || geometry.Bounds.IsEmpty) return;
            var fill = (Brush)GetValue(IsEnableHoverChange && IsMouseOver ? IconHoverFillProperty : IconFillProperty);
            var b = geometry.Bounds;
            double w = ActualWidth > 0 ? ActualWidth : b.Width, h = ActualHeight > 0 ? ActualHeight : b.Height;
            double scale = System.Math.Min(w / System.Math.Max(b.Width, 1e-6), h / System.Math.Max(b.Height, 1e-6));
            dc.PushTransform(new MatrixTransform(scale, 0, 0, scale, -b.X * scale, -b.Y * scale));
            dc.DrawGeometry(fill, null, geometry);
            dc.Pop();
        }
    }

    /// <summary>An icon whose fill does not change on hover.</summary>
    public class PrivotecIconConst : PrivotecIcon
    {
        public PrivotecIconConst(string geometryKey) : base(geometryKey) { IsEnableHoverChange = false; }

        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    public class OkButton : Button { }

    public class CancelButton : Button { }

    /// <summary>A flat button with a red notification dot.</summary>
    public class FlightTransparentButton : Button
    {
        public Visibility RedPointVisibility { get; set; } = Visibility.Collapsed;
    }

    public class ScrollViewerNonSpace : ScrollViewer { }

    public class CapsuleSwitch : ToggleButton { }

    public class CuteToggleButton : ToggleButton { }

    public class RedPointExpander : Expander { }
}

namespace Flight.TradeCore.Base
{
    /// <summary>The icon under the name the trade core's pages use.</summary>
    public class PrivotecIcon : Privotec.UI.Controls.PrivotecIcon
    {
        public PrivotecIcon(string geometryKey) : base(geometryKey) { }

        public PrivotecIcon(string geometryKey, string fillBrushKey, string hoverBrushKey) : base(geometryKey, fillBrushKey, hoverBrushKey) { }
    }
}
