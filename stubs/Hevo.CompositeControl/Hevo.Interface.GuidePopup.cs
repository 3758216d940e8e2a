// Stand-in for the absent host platform: the guide popup the host shows under a button to point
// at a feature. Unlike a plain WPF popup it need not stay above other applications' windows.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Hevo.Interface
{
    public class GuidePopup : Popup
    {
        public static readonly DependencyProperty TopmostProperty = DependencyProperty.Register(
            nameof(Topmost), typeof(bool), typeof(GuidePopup), new PropertyMetadata(true, (d, e) => ((GuidePopup)d).ApplyTopmost()));

        /// <summary>Whether the open popup stays above all windows (true, as a WPF popup does).</summary>
        public bool Topmost
        {
            get => (bool)GetValue(TopmostProperty);
            set => SetValue(TopmostProperty, value);
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            ApplyTopmost();
        }

        private void ApplyTopmost()
        {
            if (!IsOpen || Child == null || !(PresentationSource.FromVisual(Child) is HwndSource source))
            {
                return;
            }
            SetWindowPos(source.Handle, Topmost ? HwndTopmost : HwndNotTopmost, 0, 0, 0, 0, SwpNoSize | SwpNoMove | SwpNoActivate);
        }

        private static readonly IntPtr HwndTopmost = new IntPtr(-1);
        private static readonly IntPtr HwndNotTopmost = new IntPtr(-2);
        private const uint SwpNoSize = 0x0001;
        private const uint SwpNoMove = 0x0002;
        private const uint SwpNoActivate = 0x0010;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }
}
