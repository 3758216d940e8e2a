// Stand-in for the absent host platform: small host helpers of Flight.Sdk. Tree and copy helpers,
// the local address, the weak-event manager of theme colour changes, the interface of controls
// that adjust themselves when put into an icon bar, the horned tip bubble, a contract of the
// contract list, and the layout window of the host (Flight.Sdk.Extension).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Flight.Base;
using Newtonsoft.Json;
using Ths.Sdk;

namespace Flight.Sdk
{
    /// <remarks>
    /// No type parameter here is constrained to a WPF type: such a constraint makes the whole class
    /// fail to load without WPF, and with it GetLocalIP and DeepCopy.
    /// </remarks>
    public static class FlightHelpers
    {
        /// <summary>The element itself or its nearest ancestor of the given type, or null.</summary>
        public static T get_nearest_parent_with_type<T>(FrameworkElement element) where T : class
        {
            DependencyObject current = element;
            while (current != null && !(current is T))
                current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
            return current as T;
        }

        /// <summary>Every logical descendant of the given type, depth first.</summary>
        public static IEnumerable<T> Find_logic_children<T>(DependencyObject root) where T : class
        {
            if (root == null)
                yield break;
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                if (child is T found)
                    yield return found;
                foreach (var descendant in Find_logic_children<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>A copy of the object made through its JSON form.</summary>
        public static T DeepCopy<T>(T source)
        {
            if (source == null)
                return default(T);
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        /// <summary>The first IPv4 address of a working network interface of this machine, or an empty string.</summary>
        public static string GetLocalIP()
        {
            try
            {
                var address = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return address?.ToString() ?? string.Empty;
            }
            catch (NetworkInformationException)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Weak event of theme colour changes: listeners registered with a theme name are told when the
    /// host changes the theme (NotifyCommands.OnThemeChanged).
    /// </summary>
    public sealed class ThemeColorEventMananger : WeakEventManager
    {
        private readonly List<object> _sources = new List<object>();

        private ThemeColorEventMananger()
        {
        }

        public static void AddListener(object source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(object source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private static ThemeColorEventMananger CurrentManager
        {
            get
            {
                var manager = (ThemeColorEventMananger)GetCurrentManager(typeof(ThemeColorEventMananger));
                if (manager == null)
                {
                    manager = new ThemeColorEventMananger();
                    SetCurrentManager(typeof(ThemeColorEventMananger), manager);
                }
                return manager;
            }
        }

        protected override void StartListening(object source)
        {
            if (_sources.Count == 0)
                NotifyCommands.Instance.OnThemeChanged += OnThemeChanged;
            _sources.Add(source);
        }

        protected override void StopListening(object source)
        {
            _sources.Remove(source);
            if (_sources.Count == 0)
                NotifyCommands.Instance.OnThemeChanged -= OnThemeChanged;
        }

        private void OnThemeChanged()
        {
            foreach (var source in _sources.ToArray())
            {
                DeliverEvent(source, EventArgs.Empty);
            }
        }
    }

    /// <summary>A control that adjusts itself when the host puts it into an icon bar.</summary>
    public interface Integrate
    {
        void IntegrateInto();
    }

    /// <summary>A tip bubble with a small horn on top pointing at what it explains.</summary>
    public class HornTipContainer : Grid
    {
        /// <param name="content">What the bubble shows.</param>
        /// <param name="width">Width of the bubble.</param>
        /// <param name="hornMargin">Places the horn along the top edge of the bubble.</param>
        public HornTipContainer(UIElement content, double width, Thickness hornMargin)
        {
            var horn = new Path
            {
                Data = Geometry.Parse("M 0,6 L 6,0 L 12,6 Z"),
                Width = 12,
                Height = 6,
                Margin = hornMargin,
                HorizontalAlignment = HorizontalAlignment.Left,
                Stretch = Stretch.None,
            };
            horn.SetResourceReference(Shape.FillProperty, BrushKeys.F3);

            var bubble = new Border
            {
                Width = width,
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(8, 4, 8, 4),
                HorizontalAlignment = HorizontalAlignment.Left,
                Child = content,
            };
            bubble.SetResourceReference(Border.BackgroundProperty, BrushKeys.F3);

            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SetRow(horn, 0);
            SetRow(bubble, 1);
            Children.Add(horn);
            Children.Add(bubble);
        }
    }

    /// <summary>A contract of the host's contract list.</summary>
    public class ContractInfo
    {
        public string Symbol { get; set; }

        public string ContractName { get; set; }

        public Exchange_F Exchange { get; set; }

        public ProductClass ProductClass { get; set; }

        /// <summary>The last trading day as digits, e.g. 20240315.</summary>
        public int ExpireDate { get; set; }
    }
}

namespace Flight.Sdk.Extension
{
    /// <summary>A window of the host's window layout; the primary one is the client's main window.</summary>
    public class LayoutWindow : Hevo.CompositeControl.TradeWindow
    {
        public bool IsPrimary { get; set; }
    }
}
