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

    /// <summary>
    /// A vector icon of this generation: the earlier generation's icon with this generation's size
    /// patterns and a switch that keeps the fill while the mouse is over it.
    /// </summary>
    public class PrivotecIcon : Hevo.UI.Controls.HevoIcon
    {
        public PrivotecIcon() { }

        public PrivotecIcon(string geometryKey) : base(geometryKey) { }

        public PrivotecIcon(string geometryKey, string fillBrushKey, string hoverBrushKey) : base(geometryKey, fillBrushKey, hoverBrushKey) { }

        public new IconSizePattern SizePattern { get; set; }

        /// <summary>When false the icon keeps its fill while the mouse is over it.</summary>
        public bool IsEnableHoverChange { get; set; } = true;

        protected override bool ShowsHoverFill => IsEnableHoverChange && IsMouseOver;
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
