/*
 * A watermark input: a placeholder label and a KeyBoardInputTextBox share the same single grid
 * cell, so the hint shows behind an empty box. The label is added first, so the box added later
 * draws on top of it, and the label takes no mouse input, so clicks go to the box. TextChanged
 * switches between the empty state (box at half opacity, label visible) and the filled state (box
 * fully opaque, label hidden). Text and SetFocus forward to the inner box, and SetMarkContent sets
 * the hint text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Privotec.UI.Controls;
using Privotec.UI;

namespace Flight.FutureTrader
{
    /// <summary>
    /// (控件)带水印文字的输入框
    /// </summary>
    public class KeyBoardWaterMarkTextBox : UserControl
    {
        private Grid _root = new Grid();
        private ColumnDefinition _column = new ColumnDefinition();
        private RowDefinition _row = new RowDefinition();

        /// <summary>
        /// Public so owners can attach key and focus handlers and set TipMessage on the inner box
        /// directly, as the key-setting controls here do through txtKey.KeyBoardInputTextBox.
        /// </summary>
        public KeyBoardInputTextBox KeyBoardInputTextBox = new KeyBoardInputTextBox
        {
            VerticalContentAlignment = VerticalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        public Label _tbAssist = new Label
        {
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 0)
        };
        /// <summary>
        /// Opacity of the box while it is empty; at 0.5 the label underneath shows through.
        /// </summary>
        private double _opacity = 0.5;

        public KeyBoardWaterMarkTextBox()
        {
            ControlExtension.SetBorderBrushKey(KeyBoardInputTextBox, BrushKeys.L2);
            _root.ColumnDefinitions.Add(_column);
            _root.RowDefinitions.Add(_row);
            // Row 0, column 0, span 1×1, the same cell the text box gets below, so the two overlap
            // exactly.
            GridExtension.AddElement(_root, _tbAssist, 0, 0, 1, 1);
            ControlExtension.SetFontSizeKey(_tbAssist, FontKeys.Small);
            _tbAssist.HorizontalAlignment = HorizontalAlignment.Center;
            _tbAssist.IsEnabled = false;
            _tbAssist.IsHitTestVisible = false;
            GridExtension.AddElement(_root, KeyBoardInputTextBox, 0, 0, 1, 1);
            // TextChanged fires only on a change, so the empty-state look must be set here at
            // start; the label is already visible by default.
            KeyBoardInputTextBox.Opacity = _opacity;
            _tbAssist.IsHitTestVisible = false;
            ContentControlExtension.SetForegroundKey(_tbAssist, BrushKeys.C2);
            KeyBoardInputTextBox.TextChanged += KeyBoardInputTextBox_TextChanged;
            Content = _root;
        }

        private void KeyBoardInputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: typing so the text becomes "F5" sets opacity 1 and hides the label;
            // clearing back to "" restores 0.5 and shows it. Hidden, rather than Collapsed, keeps
            // the label's layout space, so the cell size does not jump.
            if (String.IsNullOrEmpty(KeyBoardInputTextBox.Text))
            {
                KeyBoardInputTextBox.Opacity = _opacity;
                _tbAssist.Visibility = Visibility.Visible;
            }
            else
            {
                KeyBoardInputTextBox.Opacity = 1;
                _tbAssist.Visibility = Visibility.Hidden;
            }

        }

        public void SetMarkContent(string value)
        {
            _tbAssist.Content = value;
        }

        public string Text
        {
            get
            {
                return KeyBoardInputTextBox.Text;
            }
            set
            {
                // Assigning a different value raises the inner box's TextChanged, so the watermark
                // state also follows values set from code.
                KeyBoardInputTextBox.Text = value;
            }
        }
        public void SetFocus()
        {
            KeyBoardInputTextBox.Focus();
        }

    }
}
