// Stand-in for the absent host platform: the menu item of the later host generation
// (Privotec.Cbas.NewMenuItem) that can show a "new" badge next to its header.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Privotec.Cbas
{
    public class NewMenuItem : MenuItem
    {
        public static readonly DependencyProperty ShowNewTipsProperty =
            DependencyProperty.Register(nameof(ShowNewTips), typeof(Visibility), typeof(NewMenuItem), new PropertyMetadata(Visibility.Collapsed, OnShowNewTipsChanged));

        private readonly Ellipse _badge = new Ellipse { Width = 6, Height = 6, Visibility = Visibility.Collapsed };

        public NewMenuItem()
        {
            _badge.SetResourceReference(Shape.FillProperty, Flight.BrushKeys.Red6);
            Icon = _badge;
        }

        /// <summary>Whether the "new" badge shows.</summary>
        public Visibility ShowNewTips
        {
            get => (Visibility)GetValue(ShowNewTipsProperty);
            set => SetValue(ShowNewTipsProperty, value);
        }

        private static void OnShowNewTipsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((NewMenuItem)d)._badge.Visibility = (Visibility)e.NewValue;
    }
}
