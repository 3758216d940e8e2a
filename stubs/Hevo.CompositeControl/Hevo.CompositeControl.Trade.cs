// Stand-in for the absent host platform: the trade input controls of the host's composite
// controls (Hevo.CompositeControl.Trade): password boxes with a watermark or a show button, and
// the bank account item the transfer pages list.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Hevo.CompositeControl.Trade
{
    /// <summary>A password box with a button that shows the typed text.</summary>
    public class PasswordBoxCanShow : UserControl
    {
        private readonly PasswordBox _password = new PasswordBox();
        private readonly TextBox _plain = new TextBox { Visibility = Visibility.Collapsed };
        private readonly System.Windows.Controls.Primitives.ToggleButton _show = new System.Windows.Controls.Primitives.ToggleButton { Content = "显示", Width = 40 };

        public PasswordBoxCanShow()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_show, Dock.Right);
            panel.Children.Add(_show);
            panel.Children.Add(_password);
            panel.Children.Add(_plain);
            Content = panel;
            _password.PasswordChanged += (s, e) => { if (_plain.Text != _password.Password) _plain.Text = _password.Password; PasswordChanged?.Invoke(_password.Password); };
            _plain.TextChanged += (s, e) => { if (_password.Password != _plain.Text) _password.Password = _plain.Text; };
            _show.Checked += (s, e) => { _plain.Visibility = Visibility.Visible; _password.Visibility = Visibility.Collapsed; };
            _show.Unchecked += (s, e) => { _plain.Visibility = Visibility.Collapsed; _password.Visibility = Visibility.Visible; };
        }

        /// <summary>Raised with the new text whenever the password changes.</summary>
        public event Action<string> PasswordChanged;

        public string InputString
        {
            get => _password.Password;
            set => _password.Password = value ?? string.Empty;
        }
    }
}

namespace Flight
{
    /// <summary>A password box that shows a hint while it is empty.</summary>
    public class WaterMarkPassword : UserControl
    {
        private readonly TextBlock _mark = new TextBlock { IsHitTestVisible = false, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Opacity = 0.5 };

        public WaterMarkPassword(string mark)
        {
            tb_main = new PasswordBox { VerticalContentAlignment = VerticalAlignment.Center };
            var grid = new Grid();
            grid.Children.Add(tb_main);
            grid.Children.Add(_mark);
            Content = grid;
            SetMarkContent(mark);
            tb_main.PasswordChanged += (s, e) => _mark.Visibility = tb_main.Password.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public PasswordBox tb_main { get; }

        public string Password
        {
            get => tb_main.Password;
            set => tb_main.Password = value ?? string.Empty;
        }

        public int MaxLength
        {
            get => tb_main.MaxLength;
            set => tb_main.MaxLength = value;
        }

        public double MainHeight
        {
            get => tb_main.Height;
            set => tb_main.Height = value;
        }

        public void SetMarkContent(string mark) => _mark.Text = mark;

        public void SetFocus() => tb_main.Focus();

        public void SetBackgroundKey(string key) => tb_main.SetResourceReference(Control.BackgroundProperty, key);
    }
}
