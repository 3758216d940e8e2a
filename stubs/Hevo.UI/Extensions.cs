// Stand-in for the absent host platform: the layout and theme-key helpers that the host UI
// library adds to WPF elements. They live in namespace Flight so that every file of the module
// finds one copy, whichever host family it imports.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Flight
{
    public static class UIElementExtensions
    {
        /// <summary>Binds the element's foreground to the theme resource; returns the element.</summary>
        public static T SetForegroundKey<T>(this T element, string key) where T : FrameworkElement
        {
            if (element is Control) element.SetResourceReference(Control.ForegroundProperty, key);
            else if (element is TextBlock) element.SetResourceReference(TextBlock.ForegroundProperty, key);
            else element.SetResourceReference(TextElement.ForegroundProperty, key);
            return element;
        }

        public static T SetBackgroundKey<T>(this T element, string key) where T : FrameworkElement
        {
            switch (element)
            {
                case Control _: element.SetResourceReference(Control.BackgroundProperty, key); break;
                case Panel _: element.SetResourceReference(Panel.BackgroundProperty, key); break;
                case Border _: element.SetResourceReference(Border.BackgroundProperty, key); break;
                case TextBlock _: element.SetResourceReference(TextBlock.BackgroundProperty, key); break;
            }
            return element;
        }

        public static T SetBorderBrushKey<T>(this T element, string key) where T : FrameworkElement
        {
            if (element is Border) element.SetResourceReference(Border.BorderBrushProperty, key);
            else if (element is Control) element.SetResourceReference(Control.BorderBrushProperty, key);
            return element;
        }

        public static T SetFontSizeKey<T>(this T element, string key) where T : FrameworkElement
        {
            if (element is TextBlock) element.SetResourceReference(TextBlock.FontSizeProperty, key);
            else element.SetResourceReference(TextElement.FontSizeProperty, key);
            return element;
        }

        /// <summary>Adds a child to a panel, docked where a dock side is given.</summary>
        public static void AddChildFLight(this Panel panel, UIElement child)
        {
            panel.Children.Add(child);
        }

        public static void AddChildFLight(this Panel panel, UIElement child, Dock dock)
        {
            DockPanel.SetDock(child, dock);
            panel.Children.Add(child);
        }

        /// <summary>Adds a child to a grid at a column and row, with optional spans.</summary>
        public static void AddChildFLight(this Panel panel, UIElement child, int column, int row = 0, int columnSpan = 0, int rowSpan = 0)
        {
            PlaceInGrid(child, column, row, columnSpan, rowSpan);
            panel.Children.Add(child);
        }

        public static void AddChild(this Panel panel, UIElement child, Dock dock) => panel.AddChildFLight(child, dock);

        public static void AddChild(this Panel panel, UIElement child, int column, int row = 0, int columnSpan = 0, int rowSpan = 0)
            => panel.AddChildFLight(child, column, row, columnSpan, rowSpan);

        public static void SetChildColumnRow(this Grid grid, UIElement child, int column, int row) => grid.AddChildFLight(child, column, row);

        public static void SetChildColumnRowSpan(this Grid grid, UIElement child, int columnSpan, int rowSpan)
        {
            PlaceInGrid(child, Grid.GetColumn(child), Grid.GetRow(child), columnSpan, rowSpan);
            if (!grid.Children.Contains(child)) grid.Children.Add(child);
        }

        internal static void PlaceInGrid(UIElement child, int column, int row, int columnSpan, int rowSpan)
        {
            Grid.SetColumn(child, column);
            Grid.SetRow(child, row);
            if (columnSpan > 0) Grid.SetColumnSpan(child, columnSpan);
            if (rowSpan > 0) Grid.SetRowSpan(child, rowSpan);
        }

        public static void AddRows(this Grid grid, params GridLength[] heights)
        {
            foreach (var h in heights) grid.RowDefinitions.Add(new RowDefinition { Height = h });
        }

        public static void AddRow(this Grid grid, GridLength height) => grid.AddRows(height);

        public static void AddColumns(this Grid grid, params GridLength[] widths)
        {
            foreach (var w in widths) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = w });
        }

        public static void AddColomns(this Grid grid, params GridLength[] widths) => grid.AddColumns(widths);

        public static void AddColumn(this Grid grid, GridLength width) => grid.AddColumns(width);

        /// <summary>The nearest element of type T under the point, searching up from the hit element.</summary>
        public static T TryFindFromPoint<T>(this UIElement reference, Point point) where T : DependencyObject
        {
            var hit = reference.InputHitTest(point) as DependencyObject;
            while (hit != null && !(hit is T))
                hit = hit is Visual || hit is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(hit) : LogicalTreeHelper.GetParent(hit);
            return hit as T;
        }

        public static T get_nearest_parent_with_type<T>(this FrameworkElement element) where T : DependencyObject
        {
            DependencyObject current = element;
            while (current != null && !(current is T))
                current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
            return current as T;
        }

        public static void SetDefaultFontConfig(this Control control)
        {
            control.SetResourceReference(Control.FontFamilyProperty, FontKeys.Family);
            control.SetResourceReference(Control.FontSizeProperty, FontKeys.Normal);
        }
    }

    public static class ValueExtensions
    {
        /// <summary>
        /// The description of the value; where several names share the value, the first declared
        /// name that carries one (ToString may give any of the names).
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var fields = Fields(value);
            return fields.Select(f => f.GetCustomAttribute<DescriptionAttribute>()?.Description).FirstOrDefault(d => d != null)
                ?? fields.FirstOrDefault()?.Name ?? value.ToString();
        }

        public static string GetDescription(this Enum value) => value.GetEnumDescription();

        public static T GetEnumAttributes<T>(this Enum value) where T : Attribute
            => Fields(value).Select(f => f.GetCustomAttribute<T>()).FirstOrDefault(a => a != null);

        private static FieldInfo[] Fields(Enum value)
            => value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => Equals(f.GetValue(null), value)).ToArray();

        public static double ToDouble(this string text, int defaultValue = 0)
            => double.TryParse(text, out double v) ? v : defaultValue;

        public static int ToInt(this string text, int defaultValue = 0)
            => int.TryParse(text, out int v) ? v : defaultValue;

        /// <summary>The number of decimals a value such as a price step carries.</summary>
        public static int GetDecimalNumber(this double value)
        {
            string s = ((decimal)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
            int dot = s.IndexOf('.');
            return dot < 0 ? 0 : s.Length - dot - 1;
        }

        public static decimal ToDecimal(this double value) => (decimal)value;

        public static string FormatPercent(this double value, string format = "0.00") => (value * 100).ToString(format) + "%";

        /// <summary>a / b, or the fallback when b is zero.</summary>
        public static double Divide(this double a, double b, double zeroResult = 0d) => b == 0 ? zeroResult : a / b;

        public static GridLength AsStar(this double value) => new GridLength(value, GridUnitType.Star);

        public static string Format(this double value, int decimals = 2, string zeroText = null)
            => value == 0 && zeroText != null ? zeroText : value.ToString("F" + decimals);

        public static string Format(this decimal value, int decimals = 2, string zeroText = null) => ((double)value).Format(decimals, zeroText);

        public static string SafeToString(this object value) => value?.ToString() ?? string.Empty;

        /// <summary>Compares two times in trading-day order: the night session (from 20:00) comes first.</summary>
        public static int TradeTimeCompare(this DateTime x, DateTime y)
        {
            (int Session, TimeSpan Time) Key(DateTime t) => (t.Hour >= 20 ? 0 : 1, t.TimeOfDay);
            return Key(x).CompareTo(Key(y));
        }
    }
}
