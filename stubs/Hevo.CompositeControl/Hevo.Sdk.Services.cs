// Stand-in for the absent host platform: helpers and settings of the host SDK (Hevo.Sdk): tip
// bubbles for popups, a timed tip box, the account-analysis and function-guide settings (kept in
// memory, as set), the lookup of the host program's windows, the draggable item button of the
// column pickers and the kinds of chart-setting change.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Flight;

namespace Hevo.Sdk
{
    /// <summary>Builds the bubble that tip popups show: the content in a bordered box with a small arrow.</summary>
    public class PopUpTipslHelper
    {
        protected PopUpTipslHelper() { }

        /// <summary>A bubble for a popup placed above its target: the arrow is under the box.</summary>
        public static UIElement GetTipPopupChild(UIElement content, double width, double height) => Build(content, width, height, false);

        /// <summary>A bubble for a popup placed below its target: the arrow is above the box.</summary>
        public static UIElement GetTipPopupChildTop(UIElement content, double width, double height) => Build(content, width, height, true);

        private static UIElement Build(UIElement content, double width, double height, bool arrowOnTop)
        {
            var box = new Border
            {
                Child = content,
                MinWidth = width,
                MinHeight = height,
                Padding = new Thickness(6, 2, 6, 2),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(2),
            };
            box.SetResourceReference(Border.BackgroundProperty, BrushKeys.BackgroundF3);
            box.SetResourceReference(Border.BorderBrushProperty, BrushKeys.L2);
            var arrow = new Path
            {
                Data = Geometry.Parse(arrowOnTop ? "M0,6 L6,0 L12,6 Z" : "M0,0 L6,6 L12,0 Z"),
                Margin = new Thickness(12, arrowOnTop ? 0 : -1, 0, arrowOnTop ? -1 : 0),
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            arrow.SetResourceReference(Shape.FillProperty, BrushKeys.BackgroundF3);
            var panel = new StackPanel();
            panel.Children.Add(arrowOnTop ? (UIElement)arrow : box);
            panel.Children.Add(arrowOnTop ? (UIElement)box : arrow);
            return panel;
        }
    }

    /// <summary>A short tip shown in a popup on an element and closed after some seconds.</summary>
    public class TippBox
    {
        protected TippBox() { }

        /// <param name="textKey">A language key of the host's theme; shown as is when the theme has no text for it.</param>
        public static void Show(string textKey, UIElement target, PlacementMode placement, int seconds)
        {
            var text = new TextBlock { Text = Theme.Languages.GetCurrentLanguageText(textKey), Margin = new Thickness(10, 6, 10, 6) };
            var border = new Border { Child = text, CornerRadius = new CornerRadius(2) };
            border.SetResourceReference(Border.BackgroundProperty, BrushKeys.BackgroundF3);
            var popup = new Popup
            {
                Child = border,
                PlacementTarget = target,
                Placement = placement,
                AllowsTransparency = true,
                StaysOpen = true,
                IsOpen = true,
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(1, seconds)) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                popup.IsOpen = false;
            };
            timer.Start();
        }
    }

    /// <summary>Settings of the account analysis, kept in memory.</summary>
    public class AccountAnalyzeConfig
    {
        private readonly ConcurrentDictionary<string, string> _values = new ConcurrentDictionary<string, string>();

        protected AccountAnalyzeConfig() { }

        public static AccountAnalyzeConfig Instance { get; } = new AccountAnalyzeConfig();

        /// <summary>The value set for the key, or null.</summary>
        public string GetValue(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void SetValue(string key, string value) => _values[key] = value;
    }

    /// <summary>Which function guides the user has seen, kept in memory.</summary>
    public class FuncGuideConfigManager
    {
        private readonly ConcurrentDictionary<string, string> _values = new ConcurrentDictionary<string, string>();

        public static FuncGuideConfigManager instance { get; } = new FuncGuideConfigManager();

        /// <summary>The value set for the key, or null.</summary>
        public string GetValue(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void SetValue(string key, string value) => _values[key] = value;
    }

    /// <summary>The windows of the host program.</summary>
    public static class LayoutWindowManager
    {
        public static Window PrimaryWindow => Application.Current?.MainWindow;

        /// <summary>The visible window of the program under the mouse cursor; else the active window, else the main window.</summary>
        public static Window GetWindowWithInCursor()
        {
            var app = Application.Current;
            if (app == null) return null;
            var windows = app.Windows.OfType<Window>().Where(w => w.IsVisible).ToList();
            foreach (var window in windows.OrderByDescending(w => w.IsActive))
            {
                var point = Mouse.GetPosition(window);
                if (point.X >= 0 && point.Y >= 0 && point.X < window.ActualWidth && point.Y < window.ActualHeight) return window;
            }
            return windows.FirstOrDefault(w => w.IsActive) ?? app.MainWindow;
        }
    }

    /// <summary>The button of one item in the drag-and-drop column pickers.</summary>
    public class ItemButton : Button
    {
    }

    /// <summary>The kinds of chart-setting change that ChartConfigManager announces.</summary>
    public enum ChartConfigEunm
    {
        FlatOrPreDaySettlement,
        TrendMarkEnableChanged,
        RequestTrendBSMark,
        RefreshTrendBSMark,
    }
}
