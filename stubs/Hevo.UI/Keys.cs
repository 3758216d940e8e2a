// Stand-in for the absent host platform: the theme resource keys, the theme lookups and the
// key-setting helpers of the host UI library. Keys name resources of the host's theme; where a
// key is not defined in the application's resources the lookups fall back to a neutral value.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Flight
{
    /// <summary>Brush resource keys of the host theme (shared by both UI families).</summary>
    public class BrushKeys
    {
        public const string AccentStatic = "AccentStatic", BackgroundF3 = "BackgroundF3", BackgroundZero = "BackgroundZero";
        public const string Blue4 = "Blue4", Blue5 = "Blue5", Blue6 = "Blue6", Border = "Border";
        public const string C1 = "C1", C2 = "C2", C3 = "C3", C4 = "C4", C5 = "C5", Caret = "Caret";
        public const string DataFall = "DataFall", DataFieldValue = "DataFieldValue", DataRise = "DataRise", DataUnchanged = "DataUnchanged";
        public const string F1 = "F1", F2 = "F2", F3 = "F3", F4 = "F4", F5 = "F5", Gold7 = "Gold7";
        public const string Gray3 = "Gray3", Gray6 = "Gray6", Gray7 = "Gray7", Gray8 = "Gray8", Gray9 = "Gray9", Gray10 = "Gray10";
        public const string Green4 = "Green4", Green5 = "Green5", Green6 = "Green6", Green8 = "Green8", ImageBlue = "ImageBlue";
        public const string L1 = "L1", L2 = "L2", L3 = "L3", Module = "Module", Orange7 = "Orange7";
        public const string Red4 = "Red4", Red5 = "Red5", Red6 = "Red6", Red8 = "Red8";
        public const string T1 = "T1", T3 = "T3", T4 = "T4", Text = "Text", TextHighlight = "TextHighlight";
        public const string Transparent = "Transparent", Yellow7 = "Yellow7";
    }

    /// <summary>Font size and family resource keys of the host theme.</summary>
    public class FontKeys
    {
        public const string Bigger = "FontSize.Bigger", Family = "FontFamily", Normal = "FontSize.Normal";
        public const string Small = "FontSize.Small", Smaller = "FontSize.Smaller", Smallest = "FontSize.Smallest";
    }

    /// <summary>The host's current theme: resources looked up by key.</summary>
    public static class Theme
    {
        public sealed class Table<T>
        {
            private readonly Func<object, T> _read;
            internal Table(Func<object, T> read) { _read = read; }
            public T this[string key] => _read(Find(key));
        }

        public sealed class LanguageTable
        {
            public string GetCurrentLanguageText(string key) => Find(key) as string ?? key;
        }

        public static class SolidColorBrushes
        {
            public static SolidColorBrush MakeOpacityBrush(string key, double opacity)
            {
                var color = ResourceSolidColorBrush(key).Color;
                return new SolidColorBrush(Color.FromArgb((byte)(opacity * 255), color.R, color.G, color.B));
            }

            /// <summary>Registers the brush under a derived key and returns that key.</summary>
            public static string MakeOpacityBrushKey(string key, double opacity)
            {
                string newKey = key + "@" + opacity.ToString("0.##");
                var app = Application.Current;
                if (app != null && !app.Resources.Contains(newKey))
                    app.Resources[newKey] = MakeOpacityBrush(key, opacity);
                return newKey;
            }
        }

        private static readonly Dictionary<string, double> DefaultSizes = new Dictionary<string, double>
        {
            [FontKeys.Bigger] = 16, [FontKeys.Normal] = 13, [FontKeys.Small] = 12, [FontKeys.Smaller] = 11, [FontKeys.Smallest] = 10,
        };

        internal static object Find(string key)
        {
            if (key == null) return null;
            var value = Application.Current?.TryFindResource(key);
            if (value == null && DefaultSizes.TryGetValue(key, out double size)) return size;
            return value;
        }

        public static string current => Application.Current?.Resources["ThemeName"] as string ?? "Black";
        public static Table<Brush> Brushes { get; } = new Table<Brush>(v => v as Brush ?? System.Windows.Media.Brushes.Gray);
        public static Table<object> CurrentResources { get; } = new Table<object>(v => v);
        public static Table<string> Strings { get; } = new Table<string>(v => v as string ?? string.Empty);
        public static Table<double> Doubles { get; } = new Table<double>(v => v is double d ? d : 12d);
        public static LanguageTable Languages { get; } = new LanguageTable();

        public static Brush ResourceBrush(string key) => Brushes[key];

        public static SolidColorBrush ResourceSolidColorBrush(string key) => Find(key) as SolidColorBrush ?? new SolidColorBrush(Colors.Gray);

        /// <summary>A copy of the host's data-grid cell style, or a new empty cell style.</summary>
        public static Style MakeCellStyleCopy()
        {
            var style = new Style(typeof(System.Windows.Controls.DataGridCell));
            if (Find("DataGridCellStyle") is Style baseStyle) style.BasedOn = baseStyle;
            return style;
        }
    }
}

namespace Hevo.UI
{
    public class BrushKeys : Flight.BrushKeys { }
    public class FontKeys : Flight.FontKeys { }
}
