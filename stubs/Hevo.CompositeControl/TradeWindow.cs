// Stand-in for the absent host platform: the host's composite controls (Hevo.CompositeControl),
// chiefly TradeWindow, the window every dialog of the module derives from. It is a plain WPF
// window with the host's caption bar (title and system buttons) above the content.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Flight;
using Hevo.Sdk;
using Hevo.Interface;
using Hevo.Sdk.WebIntegration;

namespace Hevo.CompositeControl
{
    public class TradeWindow : Flight.TradeCore.Base.BaseWindow
    {
        private CefWinformBrowser _browser;
        private bool _escapeQuit;

        public TradeWindow() : this(true) { }

        public TradeWindow(bool showInTaskbar)
        {
            ShowInTaskbar = showInTaskbar;
            CaptionBar = new FlightWindowCaptionBar();
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var caption = new FrameworkElementFactory(typeof(ContentControl));
            caption.SetValue(DockPanel.DockProperty, Dock.Top);
            caption.SetValue(ContentControl.ContentProperty, CaptionBar);
            root.AppendChild(caption);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            root.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            Template = new ControlTemplate(typeof(Window)) { VisualTree = root };
            CaptionBar.MouseLeftButtonDown += (s, e) => { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); };
        }

        public FlightWindowCaptionBar CaptionBar { get; }

        public FlightSystemButton MaximizeButton => CaptionBar.SystemButtons.MaximizeButton;

        public FlightSystemButton MinimizeButton => CaptionBar.SystemButtons.MinimizeButton;

        public bool IsCloseButtonOver => CaptionBar.SystemButtons.CloseButton.IsMouseOver;

        /// <summary>Host hot keys pressed in this window, with the key event.</summary>
        public Action<HotkeyEnum, object, KeyEventArgs> PreviewKeyDownAction { get; set; }

        public event EventHandler EscCloseWindowEvent;

        public event CancelEventHandler WindowBeforeClosing;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            PreviewKeyDownAction?.Invoke(HotKeyManager.Find(e), this, e);
            if (!e.Handled && _escapeQuit && e.Key == Key.Escape)
            {
                EscCloseWindowEvent?.Invoke(this, EventArgs.Empty);
                Close();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            WindowBeforeClosing?.Invoke(this, e);
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            _browser?.CefDisposed();
            base.OnClosed(e);
        }

        public void HideCaptionBar() => CaptionBar.Visibility = Visibility.Collapsed;

        public void EnableDragging()
        {
            MouseLeftButtonDown += (s, e) => { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); };
        }

        public void EnableEscapeQuit() => _escapeQuit = true;

        public void HideMaxAndMinBtn()
        {
            HideMaxBtn();
            MinimizeButton.Visibility = Visibility.Collapsed;
        }

        public void HideMaxBtn() => MaximizeButton.Visibility = Visibility.Collapsed;

        public void SetTitleContent(object content)
        {
            CaptionBar.Title.Content = content;
            if (content is string text) Title = text;
        }

        public void SetShowInTaskbar(bool show) => ShowInTaskbar = show;

        public void SetBackgroundKey(string key) => SetResourceReference(BackgroundProperty, key);

        public void SetBorderBrushKey(string key) => SetResourceReference(BorderBrushProperty, key);

        public void SetFontSizeKey(string key) => SetResourceReference(FontSizeProperty, key);

        /// <summary>Keeps the window inside the working area of the screen.</summary>
        public void LimitWindowSize()
        {
            MaxWidth = SystemParameters.WorkArea.Width;
            MaxHeight = SystemParameters.WorkArea.Height;
        }

        public ImageSource CreateIconImageSource() => FlightWindowCaptionBar.CreateIconImageSource();

        /// <summary>Shows the window modally over its owner.</summary>
        public bool? ShowDialogWithMatte() => ShowDialog();

        public bool? ShowDialogWithLayer() => ShowDialog();

        /// <summary>The embedded browser of this window, created on first use.</summary>
        public CefWinformBrowser GetWinformBrowser() => _browser ?? (_browser = new CefWinformBrowser());
    }

    /// <summary>Minimise, maximise and close buttons of a caption bar.</summary>
    public class FlightSystemButtonGroup : StackPanel
    {
        public FlightSystemButtonGroup()
        {
            Orientation = Orientation.Horizontal;
            MinimizeButton = new FlightSystemButton { ButtonType = FlightSystemButtonType.Minimize, Group = this };
            MaximizeButton = new FlightSystemButton { ButtonType = FlightSystemButtonType.Maximize, Group = this };
            CloseButton = new FlightSystemButton { ButtonType = FlightSystemButtonType.Close, Group = this };
            Children.Add(MinimizeButton);
            Children.Add(MaximizeButton);
            Children.Add(CloseButton);
        }

        public FlightSystemButton MinimizeButton { get; }

        public FlightSystemButton MaximizeButton { get; }

        public FlightSystemButton CloseButton { get; }

        /// <summary>
        /// When set, the buttons only raise Click: the module's handlers close or minimise (the
        /// trade panel's title bar, whose window may be the host's while the panel is embedded).
        /// </summary>
        public bool CloseModule { get; set; }
    }

    /// <summary>
    /// A caption-bar button. In a system button group it minimises, maximises or closes its window
    /// after raising Click, unless the group's CloseModule is set; on its own it only raises Click,
    /// and the window's handler does the rest.
    /// </summary>
    public class FlightSystemButton : Button
    {
        public const string MinimizeIconKey = "DrawingGroup.Minimize";
        public const string RestoreIconKey = "DrawingGroup.Restore";
        public const string MaximizeIconKey = "DrawingGroup.Maximize";
        public const string CloseIconKey = "DrawingGroup.CloseBtn";

        private FlightSystemButtonType _buttonType;

        public FlightSystemButtonType ButtonType
        {
            get => _buttonType;
            set
            {
                _buttonType = value;
                SetContentIcon(value == FlightSystemButtonType.Minimize ? MinimizeIconKey
                    : value == FlightSystemButtonType.Maximize ? MaximizeIconKey : CloseIconKey);
            }
        }

        internal FlightSystemButtonGroup Group { get; set; }

        public void SetContentIcon(string iconKey) => Content = new Hevo.UI.Controls.HevoIcon(iconKey) { Width = 12, Height = 12 };

        protected override void OnClick()
        {
            base.OnClick();
            var window = Window.GetWindow(this);
            if (Group == null || Group.CloseModule || window == null) return;
            switch (ButtonType)
            {
                case FlightSystemButtonType.Minimize: window.WindowState = WindowState.Minimized; break;
                case FlightSystemButtonType.Maximize:
                    window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized; break;
                default: window.Close(); break;
            }
        }
    }

    public class TimeSpanPicker : UserControl
    {
        private readonly TextBox _text = new TextBox();

        public TimeSpanPicker()
        {
            Content = _text;
        }

        public TimeSpan TimeSpan
        {
            get => TimeSpan.TryParse(_text.Text, out var t) ? t : TimeSpan.Zero;
            set => _text.Text = value.ToString(@"hh\:mm\:ss");
        }
    }

    /// <summary>A numeric text box limited to a range.</summary>
    public class NumberTextBoxSpin : TextBox
    {
        private double _max = int.MaxValue, _min = int.MinValue;

        /// <summary>The text box itself, as the host's spin exposes its inner box.</summary>
        public NumberTextBoxSpin TextBox => this;

        /// <summary>Whether decimals are accepted; otherwise the value is rounded to a whole number.</summary>
        public bool IsDecimal { get; set; }

        public void SetMaxAndMin(double max, double min)
        {
            _max = max;
            _min = min;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (double.TryParse(Text, out double v))
            {
                v = Math.Max(_min, Math.Min(_max, IsDecimal ? v : Math.Round(v)));
                Text = v.ToString();
            }
            base.OnLostFocus(e);
        }
    }

    public enum TradeStatus { Loging, LoginSuccess, LoginFailure }

    /// <summary>The caption bar of a TradeWindow: the title on the left, the system buttons on the right.</summary>
    public class FlightWindowCaptionBar : ContentControl
    {
        public FlightWindowCaptionBar()
        {
            var panel = new DockPanel { LastChildFill = true };
            SystemButtons = new FlightSystemButtonGroup();
            DockPanel.SetDock(SystemButtons, Dock.Right);
            panel.Children.Add(SystemButtons);
            Title = new ContentControl { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
            panel.Children.Add(Title);
            Content = panel;
            Height = 30;
        }

        public FlightSystemButtonGroup SystemButtons { get; }

        public ContentControl Title { get; }

        /// <summary>The application's icon, as shown in a caption bar.</summary>
        public static ImageSource CreateIconImageSource() => Application.Current?.MainWindow?.Icon;
    }

    public static class WindowCaptionBar
    {
        public static ImageSource CreateIconImageSource() => FlightWindowCaptionBar.CreateIconImageSource();
    }
}
