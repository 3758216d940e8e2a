/*
 * Provides a password field that can switch between masked and plain display while keeping one
 * value. A PasswordBox and a TextBox share the same grid cell; IsShowPassword collapses one and
 * shows the other. The PasswordChanged and TextChanged handlers copy text across so both boxes
 * keep the same characters. Only the TextBox is bound two-way to Password, so typing in either box
 * reaches Password through it. A popup above the control warns while Caps Lock is on, using the OS
 * state on load and on becoming visible, and toggling on each Caps Lock key press.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    public class MultiPasswordInput : Grid
    {
        /// <summary>
        /// Tracked Caps Lock state. It is read from the OS on load and when the control becomes
        /// visible, and flipped by each Caps Lock key press in either box.
        /// </summary>
        private bool IsBig;
        private TextBox _textClearText;
        private PasswordBox _passwordBox;
        private TextBlock _tbTip;
        /// <summary>
        /// The constructor sets StaysOpen to true, so the caps-lock tip closes only when the code
        /// closes it.
        /// </summary>
        Popup _popupTip = new Popup()
        {
            AllowsTransparency = true,
            PopupAnimation = PopupAnimation.Slide,
            Placement = PlacementMode.Top,
            StaysOpen = false
        };

        /// <summary>
        /// False by default, which shows the masked box.
        /// </summary>
        public bool IsShowPassword
        {
            get { return (bool)this.GetValue(IsShowPasswordProperty); }
            set { this.SetValue(IsShowPasswordProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsShowPassword.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsShowPasswordProperty =
            DependencyProperty.Register("IsShowPassword", typeof(bool), typeof(MultiPasswordInput), new PropertyMetadata(false, OnIsShowPasswordChanged));

        private static void OnIsShowPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as MultiPasswordInput;
            if (view != null)
            {
                view.UpdateOnIsShowPasswordChanged();
            }
        }

        private void UpdateOnIsShowPasswordChanged()
        {
            _passwordBox.Visibility = IsShowPassword ? Visibility.Collapsed : Visibility.Visible;
            _textClearText.Visibility = IsShowPassword ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Filled through the two-way binding on the plain TextBox; text typed in the PasswordBox
        /// arrives once it has been copied into the TextBox.
        /// </summary>
        public string Password
        {
            get { return (string)this.GetValue(PasswordProperty); }
            set { this.SetValue(PasswordProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Password.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(MultiPasswordInput), new PropertyMetadata(null));

        public int MaxLength
        {
            get { return (int)this.GetValue(MaxLengthProperty); }
            set { this.SetValue(MaxLengthProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MaxLength.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(MultiPasswordInput), new PropertyMetadata(16));


        /// <summary>
        /// When true, PreviewKeyDown marks key presses in either box as handled, so typed keys do
        /// not reach the boxes.
        /// </summary>
        public bool MultiPasswordInputIsReadOnly
        {
            get { return (bool)this.GetValue(MultiPasswordInputIsReadOnlyProperty); }
            set { this.SetValue(MultiPasswordInputIsReadOnlyProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MultiPasswordInputIsReadOnly.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MultiPasswordInputIsReadOnlyProperty =
            DependencyProperty.Register("MultiPasswordInputIsReadOnly", typeof(bool), typeof(MultiPasswordInput), new PropertyMetadata(false));


        /// <summary>
        /// Both inner boxes are bound to MaxLength here, so a later change to MaxLength reaches
        /// them.
        /// </summary>
        public MultiPasswordInput()
        {
            _tbTip = new System.Windows.Controls.TextBlock() { Text = "大写锁定已开启"};
            var child = Hevo.Sdk.PopUpTipslHelper.GetTipPopupChild(_tbTip,124,20);
            _popupTip.Child = child;
            _popupTip.PlacementTarget = this;
            _popupTip.StaysOpen = true;


            this._passwordBox = new PasswordBox()
            {
                MaxLength = this.MaxLength,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            this._textClearText = new TextBox()
            {
                Visibility = System.Windows.Visibility.Collapsed,
                MaxLength = this.MaxLength,
                VerticalContentAlignment = VerticalAlignment.Center
            };

           
            // Both boxes sit in the same cell, and Visibility decides which one is shown.
            this.Children.Add(this._passwordBox);
            this.Children.Add(this._textClearText);
            SetSelectionAllOnGotFocus( _textClearText);
            SetPasswordBoxSelectionAllOnGotFocus(_passwordBox);
            Binding bind = new Binding()
            {
                Path = new PropertyPath(PasswordProperty),
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // The input method is turned off for the plain box, so characters go in as typed.
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(this._textClearText, false);
            this._textClearText.SetBinding(TextBox.TextProperty, bind);
            this._passwordBox.SetBinding(PasswordBox.MaxLengthProperty, new Binding() { Path = new PropertyPath(MaxLengthProperty), Source = this });
            this._textClearText.SetBinding(TextBox.MaxLengthProperty, new Binding() { Path = new PropertyPath(MaxLengthProperty), Source = this });
            // Both boxes share one key handler, so Caps Lock tracking and the read-only block work
            // the same in either view.
            this._passwordBox.PreviewKeyDown += new KeyEventHandler(_textClearText_PreviewKeyDown);
            this._textClearText.PreviewKeyDown += new KeyEventHandler(_textClearText_PreviewKeyDown);
            this._textClearText.TextChanged += new TextChangedEventHandler(TextClearText_TextChanged);
            this._passwordBox.PasswordChanged += new RoutedEventHandler(PasswordBox_PasswordChanged);
            this.IsVisibleChanged += MultiPasswordInput_IsVisibleChanged;

            this.Loaded += MultiPasswordInput_Loaded;

        }

        /// <summary>
        /// Focuses whichever box is visible, then opens or closes the tip to match the OS Caps Lock
        /// state at that moment.
        /// </summary>
        private void MultiPasswordInput_Loaded(object sender, RoutedEventArgs e)
        {
            if (_passwordBox.Visibility == Visibility.Visible)
            {
                _passwordBox.Focus();
            }
            else
            {
                _textClearText.Focus();
            }

            IsBig = Hevo.Util.OS.IsCapsLockStatus;
            if (IsBig)
            {
                _popupTip.IsOpen = true;
            }
            else
            {
                _popupTip.IsOpen = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The read-only check does not return early, so a Caps Lock press still toggles the tip
        /// while read-only. Example: with IsBig false, pressing Caps Lock opens the tip and sets
        /// IsBig to true; pressing it again closes the tip and sets IsBig to false.
        /// </summary>
        private void _textClearText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (MultiPasswordInputIsReadOnly)
            {
                e.Handled = true;
            }
            if (e.Key == Key.Capital)
            {
                if (!IsBig)
                {
                    if (!_popupTip.IsOpen)
                    {
                        _popupTip.IsOpen = true;
                    }
                    IsBig = true;
                }
                else
                {
                    _popupTip.IsOpen = false;
                    IsBig = false;
                }
            }
        }
        /// <summary>
        /// On becoming visible only IsBig is refreshed; the tip does not reopen until a Caps Lock
        /// press or the next Loaded. Hiding the control closes it.
        /// </summary>
        private void MultiPasswordInput_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                IsBig = Hevo.Util.OS.IsCapsLockStatus;
            }
            else
            {
                _popupTip.IsOpen = false;
            }

        }


        /// <summary>
        /// The inequality checks stop the two change handlers from echoing each other: copying into
        /// the TextBox raises TextChanged, which finds the values equal and does nothing.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_passwordBox.Password != this._textClearText.Text)
            {
                _textClearText.Text = this._passwordBox.Password;
            }

        }

        /// <summary>
        /// Mirror of the handler above, for text typed in the plain box.
        /// </summary>
        private void TextClearText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this._textClearText.Text != this._passwordBox.Password)
            {
                this._passwordBox.Password = _textClearText.Text;
            }
        }

        /// <summary>
        /// The first click focuses the box and swallows the mouse-down, so caret placement does not
        /// undo the select-all done on GotFocus. Once the box has focus the handler is removed so
        /// later clicks behave normally, and LostFocus adds it back.
        /// </summary>
        private void SetSelectionAllOnGotFocus(TextBox textbox)
        {
            MouseButtonEventHandler OnPreviewMouseDown = (sender, e) =>
            {
                textbox.Focus();//获取焦点
                e.Handled = true;//表明此处理结束。整个事件结束,不再传播。
            };

            RoutedEventHandler OnLostFocus = (sender, e) =>
            {
                //失去焦点的时候注册点击全选（以便能够获得焦点）
                textbox.PreviewMouseDown += OnPreviewMouseDown;
            };

            RoutedEventHandler OnSelectAll = (sender, e) =>
            {
                textbox.SelectAll();
                //全选的话说明一已经点了，那么不再需要MouseDown全选
                textbox.PreviewMouseDown -= OnPreviewMouseDown;
            };

            textbox.PreviewMouseDown += OnPreviewMouseDown;
            textbox.LostFocus += OnLostFocus;
            textbox.GotFocus += OnSelectAll;
        }
        /// <summary>
        /// Same click-to-select-all sequence for the PasswordBox, which needs its own copy because
        /// PasswordBox does not derive from TextBox.
        /// </summary>
        private void SetPasswordBoxSelectionAllOnGotFocus(PasswordBox textbox)
        {
            MouseButtonEventHandler OnPreviewMouseDown = (sender, e) =>
            {
                textbox.Focus();//获取焦点
                e.Handled = true;//表明此处理结束。整个事件结束,不再传播。
            };

            RoutedEventHandler OnLostFocus = (sender, e) =>
            {
                //失去焦点的时候注册点击全选（以便能够获得焦点）
                textbox.PreviewMouseDown += OnPreviewMouseDown;
            };

            RoutedEventHandler OnSelectAll = (sender, e) =>
            {
                textbox.SelectAll();
                //全选的话说明一已经点了，那么不再需要MouseDown全选
                textbox.PreviewMouseDown -= OnPreviewMouseDown;
            };

            textbox.PreviewMouseDown += OnPreviewMouseDown;
            textbox.LostFocus += OnLostFocus;
            textbox.GotFocus += OnSelectAll;
        }
    }
}
