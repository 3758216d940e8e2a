// Stand-in for the absent host platform: input controls of the host's composite controls
// (Hevo.CompositeControl): a button with a drop-down arrow after its content, a zero-thickness
// constant, and the host's text box with up/down buttons, which the module only names in an alias.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Hevo.CompositeControl
{
    /// <summary>A flat button that shows its content followed by a small down arrow.</summary>
    public class DropDownButton : Button
    {
        public DropDownButton()
        {
            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            var arrow = new FrameworkElementFactory(typeof(Path));
            arrow.SetValue(DockPanel.DockProperty, Dock.Right);
            arrow.SetValue(Path.DataProperty, Geometry.Parse("M0,0 L4,4 L8,0 Z"));
            arrow.SetValue(Shape.FillProperty, new TemplateBindingExtension(ForegroundProperty));
            arrow.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            arrow.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 2, 0));
            root.AppendChild(arrow);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            content.SetValue(FrameworkElement.MarginProperty, new TemplateBindingExtension(PaddingProperty));
            root.AppendChild(content);
            Template = new ControlTemplate(typeof(Button)) { VisualTree = root };
        }
    }

    public static class ThickNessHelper
    {
        public static readonly Thickness zero = new Thickness(0);
    }

    /// <summary>The host's text box with up/down buttons (the module has its own class of this name).</summary>
    public class FlightTextBoxWithUpDown : TextBox
    {
    }
}
