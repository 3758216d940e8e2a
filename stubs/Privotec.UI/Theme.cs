// Stand-in for the absent host platform: theme keys and key-setting helpers of the later UI
// generation (Privotec.UI); they share the keys and helpers of namespace Flight.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Privotec.UI
{
    public class BrushKeys : Flight.BrushKeys { }

    public class FontKeys : Flight.FontKeys { }

    public static class ControlExtension
    {
        public static void SetBorderBrushKey(this Control control, string key) => Flight.UIElementExtensions.SetBorderBrushKey(control, key);
        public static void SetFontSizeKey(this Control control, string key) => Flight.UIElementExtensions.SetFontSizeKey(control, key);
    }

    public static class GridExtension
    {
        public static void SetBackgroundKey(this Panel panel, string key) => Flight.UIElementExtensions.SetBackgroundKey(panel, key);

        public static void AddElement(this Grid grid, UIElement child, int column, int row, int columnSpan, int rowSpan)
            => Flight.UIElementExtensions.AddChildFLight(grid, child, column, row, columnSpan, rowSpan);
    }

    public static class ContentControlExtension
    {
        public static void SetForegroundKey(this ContentControl control, string key) => Flight.UIElementExtensions.SetForegroundKey(control, key);
    }

    public class ResourcesManager : Hevo.UI.ResourcesManager
    {
        public static new ResourcesManager Current { get; } = new ResourcesManager();
    }
}

namespace Privotec.UI.Theme
{
    public static class SolidColorBrushes
    {
        public static SolidColorBrush MakeOpacityBrush(string key, double opacity) => Flight.Theme.SolidColorBrushes.MakeOpacityBrush(key, opacity);
        public static string MakeOpacityBrushKey(string key, double opacity) => Flight.Theme.SolidColorBrushes.MakeOpacityBrushKey(key, opacity);
    }

    public interface ITradeAccountContainer { }
}
