/*
 * Wraps an input control in a dock panel with an optional icon header on the left and an optional
 * icon tail on the right, and removes the input's own border. RepaintByImageKey builds the icon
 * labels from brush keys and hands them to Repaint. Repaint lays them out and ties the input's
 * focus to the header icon's hover look. CuteCheckBox and CuteComboBox add nothing to their bases.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Flight.Sdk;

namespace Flight.FutureTrader
{
    public class IconInput : UserControl
    {
        /// <summary>
        /// Kept between calls, so an empty key in RepaintByImageKey leaves the previous Header or
        /// Tail in place.
        /// </summary>
        public UIElement Header;
        public UIElement Tail;

        Flight.FutureTrader.Controls.HevoIcon HeaderIcon;


        /// <summary>
        /// Leaves Content empty until a subclass or caller runs RepaintByImageKey or Repaint.
        /// </summary>
        public IconInput()
        {

        }

        public IconInput(Control input, string headerImageKey = "", string tailImageKey = "")
        {
            RepaintByImageKey(input, headerImageKey, tailImageKey);
        }

        /// <summary>
        /// Driven by the input's focus handlers; does nothing when no header icon was built.
        /// </summary>
        public bool IsHeaderHover
        {
            set
            {
                if (HeaderIcon != null)
                {
                    HeaderIcon.IsForceHover = value;
                }
            }
        }

        public void RepaintByImageKey(Control input, string headerImageKey = "", string tailImageKey = "")
        {
            if (!string.IsNullOrEmpty(headerImageKey))
            {
                HeaderIcon = new Flight.FutureTrader.Controls.HevoIcon(headerImageKey, "BaseBrush.Icon", "BaseBrush.Main") { Width = 15 };
                Header = new Label()
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 5, 0),
                    Content = HeaderIcon
                };
            }

            if (!string.IsNullOrEmpty(tailImageKey))
            {
                Tail = new Label()
                {
                    VerticalAlignment = VerticalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    Margin = new Thickness(0, 0, 5, 0),
                    Content = new Flight.FutureTrader.Controls.HevoIcon(tailImageKey) { Width = 11 }
                };
            }
            Repaint(input, Header, Tail);
        }

        /// <summary>
        /// Each call adds new focus handlers to input, so calling it twice on the same control
        /// doubles them. A non-null header docks left ahead of the tail and the input.
        /// </summary>
        public void Repaint(Control input, UIElement header, UIElement tail)
        {
            var panel = new DockPanel();
            var line = new Separator();
            line.Height = 1;

            if (header != null)
            {
                panel.AddChild(header, Dock.Left);
            }

            if (tail != null)
            {
                panel.AddChild(tail, Dock.Right);
            }

            input.GotFocus += (sender, e) =>
            {
                IsHeaderHover = true;
            };

            input.LostFocus += (sender, e) =>
            {
                IsHeaderHover = false;
            };

            // Controls implementing Sdk.Integrate get IntegrateInto called before being docked.
            if ((input as Sdk.Integrate) != null)
            {
                (input as Sdk.Integrate).IntegrateInto();
            }

            // The input is added after the header and tail, so with DockPanel's default last-child
            // fill it takes the remaining width.
            panel.AddChild(input, Dock.Left);
            input.SetBorderBrushKey(BrushKeys.Transparent);
            input.BorderThickness = new Thickness(0);
            Content = panel;
        }
    }

    public class CuteCheckBox : CheckBox
    {

    }

    public class CuteComboBox : ComboBox
    {

    }
}
