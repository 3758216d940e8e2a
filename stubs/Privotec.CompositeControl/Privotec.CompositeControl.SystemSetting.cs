// Stand-in for the absent host platform: the host program's system-settings window
// (Privotec.CompositeControl.SystemSetting). The settings pages are the host program's own and are
// absent; the stand-in is the window itself: one instance, shown modally, made anew after it closes.
using System.Windows;
using Privotec.Util;

namespace Privotec.CompositeControl.SystemSetting
{
    public class SystemSettingWindow
    {
        private static readonly SystemSettingWindow Instance = new SystemSettingWindow();
        private PrivotecWindow _window;

        private SystemSettingWindow() { }

        public static SystemSettingWindow GetInstance() => Instance;

        /// <summary>The settings window; a new one once the last has closed.</summary>
        public PrivotecWindow PrivotecWindow
        {
            get
            {
                if (_window == null)
                {
                    _window = new PrivotecWindow { Width = 640, Height = 480, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                    _window.SetTitleContent("系统设置");
                    _window.Closed += (s, e) => _window = null;
                }
                return _window;
            }
        }

        public bool Visible => _window != null && _window.IsVisible;

        public bool? ShowDialogWithLayer() => PrivotecWindow.ShowDialogWithLayer();

        /// <summary>Brings the window forward with the keyboard focus on it (the trade-lock page lives in the absent settings pages).</summary>
        public void SetTradeLockFocus()
        {
            if (_window == null) return;
            _window.Activate();
            _window.Focus();
        }
    }
}
