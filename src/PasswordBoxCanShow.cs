/*
 * Lets a password be typed masked or in plain text by stacking a PasswordBox and a TextBox in one
 * grid cell and swapping which is visible when the eye icon is clicked. Both boxes share the same
 * filters. Typed text containing a character of _unvalidCollection, the space key and pasting are
 * refused. A refused input pops a tip to the right of the icon. Each swap copies the value into
 * the box being shown.
 */
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;


namespace Flight.FutureTrader
{
    public class PasswordBoxCanShow : Border
    {

        private readonly char[] _unvalidCollection = new char[] { '|', ' ', '●', '&', '=' };

        PasswordBox pwdBox = new PasswordBox
        {
            MaxLength = 16,
            Height = 25,
            VerticalAlignment=VerticalAlignment.Center
        };
        TextBox txtBox = new TextBox
        {
            MaxLength = 16,
            Visibility = Visibility.Hidden,
            Height = 25,
            VerticalAlignment=VerticalAlignment.Center
        };


        private Label lblIconSee = new Label
        {
            Height = 24,
            Margin = new Thickness(10,0,0,0),
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment=VerticalAlignment.Center
        };

        /// <summary>
        /// Shown while the plain text box is visible; icon_unsee is the starting content, shown
        /// while the password is masked.
        /// </summary>
        private HevoIcon icon_see = new HevoIcon("DrawingGroup.TradeCanSee")
        {
            ToolTip = "隐藏",
            Width = 16,
            Height = 16
        };
        private HevoIcon icon_unsee = new HevoIcon("DrawingGroup.TradeCannotSee")
        {
            ToolTip = "显示",
            Width = 16,
            Height = 16
        };

        private TipBox _tipBox = new TipBox("不支持输入该字符");

        public string InputString
        {
            get {
                // Reads whichever box is shown; each swap has already copied the latest value into
                // it.
                return pwdBox.IsVisible ? pwdBox.Password : txtBox.Text;
            }
        }

        public PasswordBoxCanShow()
        {
            //禁用输入法
            txtBox.SetValue(InputMethod.IsInputMethodEnabledProperty, false);
            var grid = new Grid();
            grid.AddColomns(new GridLength(1, GridUnitType.Star), new GridLength(30, GridUnitType.Pixel));

            lblIconSee.Content = icon_unsee;
            lblIconSee.MouseLeftButtonDown += OnIconSeeMouseDown;
            grid.AddChild(pwdBox, 0, 0);
            grid.AddChild(txtBox, 0, 0);
            grid.AddChild(lblIconSee, 1,0);
            this.Child = grid;

            pwdBox.PreviewTextInput += OnBindPreviewTextInput;
            pwdBox.PreviewKeyDown += OnBindPreviewKeyDwon;

            txtBox.PreviewTextInput += OnBindPreviewTextInput;
            txtBox.PreviewKeyDown += OnBindPreviewKeyDwon;

            CommandBinding cmdCommandBindingPaste = new CommandBinding(ApplicationCommands.Paste);
            // Marking the query handled while CanExecute stays false disables Paste in both boxes.
            cmdCommandBindingPaste.CanExecute += new CanExecuteRoutedEventHandler((sender, e) =>
            {
                e.Handled = true;
            });
            pwdBox.CommandBindings.Add(cmdCommandBindingPaste);
            txtBox.CommandBindings.Add(cmdCommandBindingPaste);


        }

        private void OnBindPreviewKeyDwon(object sender, KeyEventArgs e)
        { 
            // Space is blocked at key level too, with the same tip; any other key closes a tip
            // left open.
            if (e.Key == Key.Space)
            {
                _tipBox.ShowTip(lblIconSee, PlacementMode.Right);
                e.Handled = true;

            }
            else
            {
                _tipBox.CloseTip();
            }
        }
        private void OnBindPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Refused text never reaches the box; accepted text closes any open tip.
            if (CheckIsUnvalidContent(e.Text))
            {
                _tipBox.ShowTip(lblIconSee, PlacementMode.Right);
                e.Handled = true;
            }
            else
            {
                _tipBox.CloseTip();
            }
        }

        private void OnIconSeeMouseDown(object sender, MouseButtonEventArgs e)
        {
            // True while the masked box shows, so this click switches to plain text, shows
            // icon_see and copies the password across; otherwise it masks again and copies the
            // text back.
            bool current_see_state = pwdBox.Visibility == Visibility.Visible;
            pwdBox.Visibility = current_see_state ? Visibility.Collapsed : Visibility.Visible;
            txtBox.Visibility = current_see_state ? Visibility.Visible : Visibility.Collapsed;
            lblIconSee.Content = current_see_state ? icon_see : icon_unsee;
            if (current_see_state)
            {
                txtBox.Text = pwdBox.Password;
            }
            else
            {
                pwdBox.Password = txtBox.Text;
            }
        }

        private bool CheckIsUnvalidContent(string input)
        {
            if (string.IsNullOrEmpty(input)) return false;
            // For input "a=" the intersection contains '=', so the text is refused; for "ab" it is
            // empty and the text is allowed.
            if (input.ToCharArray().Intersect(_unvalidCollection).Any()) return true;
            return false;
        }

    }
}
