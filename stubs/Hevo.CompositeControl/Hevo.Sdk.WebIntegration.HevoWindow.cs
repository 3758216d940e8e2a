// Stand-in for the absent host platform: the host's plain window for web pages
// (Hevo.Sdk.WebIntegration.HevoWindow), a TradeWindow whose minimise and maximise buttons can be
// left out, and the helper that lets an element in a custom title bar take mouse input.
using System.Windows;
using System.Windows.Shell;
using Hevo.CompositeControl;

namespace Hevo.Sdk.WebIntegration
{
    public class HevoWindow : TradeWindow
    {
        public HevoWindow(bool showMinimizeButton, bool showMaximizeButton)
        {
            if (!showMinimizeButton) MinimizeButton.Visibility = Visibility.Collapsed;
            if (!showMaximizeButton) MaximizeButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>Makes the element take mouse input although it lies in the window's title area.</summary>
        public static void SetCanHitInTitle(IInputElement element) => WindowChrome.SetIsHitTestVisibleInChrome(element, true);
    }
}
