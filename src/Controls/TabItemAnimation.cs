using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// A tab of a WidgetContainer whose header text is marked by a bar, above it or below it by
    /// TbOriention, that grows in when the tab is selected.
    /// </summary>
    public class TabItemAnimation : TabItem
    {
        /// <summary>The header text.</summary>
        public TextBlock tb = new TextBlock { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

        /// <summary>
        /// A hidden bold copy of the header text: it reserves the width of the selected (bold)
        /// header, so the tabs do not shift when the selection moves.
        /// </summary>
        public Label _lab = new Label { FontWeight = FontWeights.Bold, Visibility = Visibility.Hidden, Padding = new Thickness(0) };

        private readonly Border _bar = new Border { Height = 2, RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = new ScaleTransform(0, 1) };
        private readonly DockPanel _header = new DockPanel { LastChildFill = true };
        private TabItemOrientation _orientation = TabItemOrientation.Up;

        /// <param name="owner">the container the caller adds this tab to</param>
        public TabItemAnimation(string header, object content, WidgetContainer owner)
        {
            tb.Text = header;
            _lab.Content = header;
            Content = content;

            _bar.SetBackgroundKey(BrushKeys.T1);
            var text = new Grid { Margin = new Thickness(10, 4, 10, 4) };
            text.Children.Add(_lab);
            text.Children.Add(tb);
            _header.Children.Add(_bar);
            _header.Children.Add(text);
            TbOriention = TabItemOrientation.Up;
            Header = _header;
        }

        /// <summary>Where the selection bar sits: Up above the text, Down below it.</summary>
        public TabItemOrientation TbOriention
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                DockPanel.SetDock(_bar, value == TabItemOrientation.Up ? Dock.Top : Dock.Bottom);
            }
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            tb.FontWeight = FontWeights.Bold;
            AnimateBar(1);
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            tb.FontWeight = FontWeights.Normal;
            AnimateBar(0);
        }

        private void AnimateBar(double to)
        {
            var animation = new DoubleAnimation(to, new Duration(TimeSpan.FromMilliseconds(200)));
            _bar.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
        }
    }
}
