// Stand-in for the absent host platform: login inputs of the later host generation
// (Privotec.CompositeControl.Trade): a text box that shows a hint while it is empty, and the saved
// login record of one account at one company and counter.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privotec.Interface;

namespace Privotec.CompositeControl.Trade
{
    /// <summary>A saved login: the account and the company and counter it belongs to.</summary>
    public class SettingAccount
    {
        public string Account { get; set; }
        public string CompanyID { get; set; }
        public int CounterID { get; set; }
    }

    /// <summary>The inner text box of a WaterMarkTextBox; it reports each key press with the host hot key it is bound to.</summary>
    public class WaterMarkInnerTextBox : TextBox
    {
        public Action<HotkeyEnum, object, KeyEventArgs> PreviewKeyDownAction { get; set; }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            var action = PreviewKeyDownAction;
            if (action == null) return;
            var hotkey = Enum.TryParse(Hevo.Sdk.HotKeyManager.Find(e).ToString(), out HotkeyEnum found) ? found : HotkeyEnum.None;
            action(hotkey, this, e);
        }
    }

    /// <summary>A text box that shows a hint (a language key of the theme, or plain text) while it is empty.</summary>
    public class WaterMarkTextBox : UserControl
    {
        private readonly TextBlock _mark = new TextBlock { IsHitTestVisible = false, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Opacity = 0.5 };

        public WaterMarkTextBox(string mark)
        {
            TxtMain = new WaterMarkInnerTextBox { VerticalContentAlignment = VerticalAlignment.Center };
            var grid = new Grid();
            grid.Children.Add(TxtMain);
            grid.Children.Add(_mark);
            Content = grid;
            SetMarkContent(mark);
            TxtMain.TextChanged += (s, e) => _mark.Visibility = TxtMain.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public WaterMarkInnerTextBox TxtMain { get; }

        public string Text
        {
            get => TxtMain.Text;
            set => TxtMain.Text = value ?? string.Empty;
        }

        public int MaxLength
        {
            get => TxtMain.MaxLength;
            set => TxtMain.MaxLength = value;
        }

        /// <summary>The opacity of the text box, not of the hint.</summary>
        public double MainOpacity
        {
            get => TxtMain.Opacity;
            set => TxtMain.Opacity = value;
        }

        public void SetMarkContent(string mark) => _mark.Text = Flight.Theme.Languages.GetCurrentLanguageText(mark);

        public void SetFocus() => TxtMain.Focus();
    }
}
