// Stand-in for the absent host platform: general helpers of the host (Helpers), kept in namespace
// Flight so that every file of the module finds them.
using System;
using System.Windows;
using System.Windows.Media;

namespace Flight
{
    public static class Helpers
    {
        public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Treasury bond futures: the T, TF, TS and TL varieties.</summary>
        public static bool IsTreasuryFuture(Hevo.Core.Security security)
        {
            if (Hevo.Core.Security.IsNullOrBad(security)) return false;
            string variety = new Ths.Sdk.Code_F(security.Code).GetVarietyCode().ToUpperInvariant();
            return variety == "T" || variety == "TF" || variety == "TS" || variety == "TL";
        }

        public static FormattedText MakeFormattedText(string text, Brush brush, double size)
            => new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Microsoft YaHei"), size, brush, 1.0);

        public static T GetFirstVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found) return found;
                var nested = GetFirstVisualChild<T>(child);
                if (nested != null) return nested;
            }
            return null;
        }
    }
}
