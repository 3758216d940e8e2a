// Stand-in for the absent host platform: helpers the host adds to the module's elements and
// trade callers, kept in namespace Flight so that every file of the module finds them.
using System.Windows;
using Flight.TradeCenter;
using Hevo.CompositeControl;

namespace Flight
{
    public static class HostElementExtensions
    {
        /// <summary>The host window the element is shown in, or null.</summary>
        public static TradeWindow GetOwnerWindow(this DependencyObject element)
            => element == null ? null : Window.GetWindow(element) as TradeWindow;

        /// <summary>True when there is no caller or it is no longer logged in.</summary>
        public static bool IsBad(this TradeCaller caller) => caller == null || !caller.IsValid;
    }
}
