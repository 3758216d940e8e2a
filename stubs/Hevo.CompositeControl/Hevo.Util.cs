// Stand-in for the absent host platform: the host's utility helpers (Hevo.Util). The exception
// telemetry writes to the trade log; the server clock is the local clock with a one-second tick;
// the operating-system, screen, INI and AES helpers do their work with .NET and WPF; the list view
// and the "restore defaults" link are plain WPF controls.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Hevo.Util
{
    /// <summary>Exception telemetry. The stand-in has no telemetry service and writes each report to the trade log.</summary>
    public static class APMLogger
    {
        public static void AddTradeExceptionAndLocal(Exception exception, string source, string message)
        {
            LogHelper.Trade.LogError($"[{source}] {message ?? exception?.Message}");
        }
    }

    /// <summary>
    /// The host's server clock. The stand-in has no time server: ServerTime is the local time, and
    /// DataTimeChange fires once a second, on a pool thread, while anything is subscribed.
    /// </summary>
    public class DateTimeService
    {
        private static readonly object Sync = new object();
        private static Action<DateTime> _dataTimeChange;
        private static Timer _timer;

        protected DateTimeService() { }

        public static DateTime ServerTime => DateTime.Now;

        public static event Action<DateTime> DataTimeChange
        {
            add
            {
                lock (Sync)
                {
                    _dataTimeChange += value;
                    if (_timer == null && _dataTimeChange != null) _timer = new Timer(Tick, null, 1000, 1000);
                }
            }
            remove
            {
                lock (Sync)
                {
                    _dataTimeChange -= value;
                    if (_dataTimeChange == null && _timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                }
            }
        }

        /// <summary>Calls each handler with the time; a handler that throws is logged and the others still run.</summary>
        private static void Tick(object state)
        {
            Action<DateTime> handlers;
            lock (Sync) handlers = _dataTimeChange;
            if (handlers == null) return;
            var now = ServerTime;
            foreach (Action<DateTime> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(now);
                }
                catch (Exception ex)
                {
                    LogHelper.Trade.LogError("DateTimeService.DataTimeChange handler: " + ex);
                }
            }
        }
    }

    /// <summary>Keyboard and idle state of the operating system.</summary>
    public static class OS
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LastInputInfo
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LastInputInfo info);

        public static bool IsCapsLockStatus => Keyboard.IsKeyToggled(Key.CapsLock);

        /// <summary>Milliseconds since the user last pressed a key or moved the mouse; 0 where the system cannot tell.</summary>
        public static long GetLastInputTime()
        {
            var info = new LastInputInfo { cbSize = (uint)Marshal.SizeOf<LastInputInfo>() };
            try
            {
                if (!GetLastInputInfo(ref info)) return 0;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return 0;
            }
            return (uint)Environment.TickCount - info.dwTime;
        }
    }

    /// <summary>Screen geometry in WPF units (device pixels divided by the monitor's DPI scale).</summary>
    public static class ScreenHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MonitorInfo
        {
            public int cbSize;
            public NativeRect rcMonitor;
            public NativeRect rcWork;
            public uint dwFlags;
        }

        private const uint MonitorDefaultToNearest = 2;

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo info);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);

        /// <summary>True when a window of the given size placed at the point would overlap the virtual screen.</summary>
        public static bool IsPointWithinScreen(Point point, double width, double height)
        {
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            return screen.IntersectsWith(new Rect(point.X, point.Y, Math.Max(1, width), Math.Max(1, height)));
        }

        public static System.Drawing.Rectangle GetDpiAdaptiveWorkingAreaFromWindow(Window window)
        {
            return GetDpiAdaptiveWorkingAreaFromHandle(window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle);
        }

        /// <summary>The working area of the monitor that holds the window; the primary working area when the system cannot tell.</summary>
        public static System.Drawing.Rectangle GetDpiAdaptiveWorkingAreaFromHandle(IntPtr handle)
        {
            try
            {
                var info = new MonitorInfo { cbSize = Marshal.SizeOf<MonitorInfo>() };
                IntPtr monitor = MonitorFromWindow(handle, MonitorDefaultToNearest);
                if (monitor != IntPtr.Zero && GetMonitorInfo(monitor, ref info))
                {
                    uint dpi = handle == IntPtr.Zero ? 96 : GetDpiForWindow(handle);
                    double scale = dpi == 0 ? 1d : dpi / 96d;
                    var work = info.rcWork;
                    return new System.Drawing.Rectangle((int)(work.Left / scale), (int)(work.Top / scale),
                        (int)((work.Right - work.Left) / scale), (int)((work.Bottom - work.Top) / scale));
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }
            var area = SystemParameters.WorkArea;
            return new System.Drawing.Rectangle((int)area.X, (int)area.Y, (int)area.Width, (int)area.Height);
        }
    }

    /// <summary>Reads INI files in the format the Windows profile API writes.</summary>
    public class IniHelpers
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode, EntryPoint = "GetPrivateProfileStringW")]
        private static extern int NativeGetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string filePath);

        protected IniHelpers() { }

        /// <summary>The value of the key in the section, or the default when the file, section or key is missing.</summary>
        public static string GetPrivateProfileString(string section, string key, string defaultValue, string filePath)
        {
            if (OperatingSystem.IsWindows())
            {
                var value = new StringBuilder(4096);
                NativeGetPrivateProfileString(section, key, defaultValue, value, value.Capacity, filePath);
                return value.ToString();
            }
            return ReadValue(section, key, filePath) ?? defaultValue;
        }

        private static string ReadValue(string section, string key, string filePath)
        {
            if (!File.Exists(filePath)) return null;
            bool inSection = false;
            foreach (var raw in File.ReadAllLines(filePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == ';') continue;
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (inSection && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return null;
        }
    }

    /// <summary>AES (CBC, PKCS7, UTF-8 keys) and URL decoding with the keys the callers pass.</summary>
    public static class Cryptography
    {
        /// <summary>Encrypts the UTF-8 text with the key and a zero IV; the result is Base64.</summary>
        public static string EncryptByAES(string text, string key)
        {
            using (var aes = CreateAes(key, new byte[16]))
            using (var encryptor = aes.CreateEncryptor())
            {
                var plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>Decrypts the cipher text (hexadecimal when <paramref name="hexInput"/> is set, Base64 otherwise) to UTF-8 text.</summary>
        public static string AESDecrypt(string key, string cipherText, string iv, bool hexInput)
        {
            byte[] cipher = hexInput ? Convert.FromHexString(cipherText.Trim()) : Convert.FromBase64String(cipherText.Trim());
            using (var aes = CreateAes(key, Encoding.UTF8.GetBytes(iv)))
            using (var decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        public static string UrlDecode(string text) => System.Net.WebUtility.UrlDecode(text);

        private static Aes CreateAes(string key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = iv;
            return aes;
        }
    }

    public static class EnumExtension
    {
        /// <summary>The Description attribute of the value, or its name.</summary>
        public static string GetDescription(Enum value) => Flight.ValueExtensions.GetEnumDescription(value);
    }

    /// <summary>The host's list view, a WPF ListView.</summary>
    public class CuteListview : ListView
    {
    }

    /// <summary>
    /// The "restore defaults" link of the setting pages: a turn-back glyph of the given size and
    /// the text, on a label of the given height. It is a label, not a button, so the MouseDown and
    /// MouseLeftButtonDown handlers the pages attach do fire.
    /// </summary>
    public class RecoveryToDefaultButton : Label
    {
        public RecoveryToDefaultButton(double iconSize, double height)
        {
            Height = height;
            Padding = new Thickness(0);
            VerticalContentAlignment = VerticalAlignment.Center;
            Cursor = Cursors.Hand;
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock { Text = "\u21BA", FontSize = iconSize * 0.8, Width = iconSize, TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(new TextBlock { Text = "恢复默认", VerticalAlignment = VerticalAlignment.Center });
            Content = panel;
            SetResourceReference(ForegroundProperty, Flight.BrushKeys.Blue6);
        }
    }
}
