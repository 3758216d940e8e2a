/*
 * A confirmation tip asking whether to change a value to a given price, with Cancel and Modify
 * buttons. Either button, or hiding or resizing the parent while the tip is visible, raises
 * ModifyConfirmed: true for Modify, false otherwise. The tip never hides itself, so the listener
 * decides what happens to it after the answer.
 */
using System;
using System.Windows.Controls;

using Hevo.UI;
using Hevo.UI.Controls;

namespace Flight.FutureTrader.Controls
{
    public class PriceModifyConfirmTip : UserControl
    {
        private TextBlock _text;
        
        /// <summary>
        /// Raised with true from Modify and with false from Cancel or a parent change; nothing is
        /// raised while no handler is attached.
        /// </summary>
        public event Action<bool> ModifyConfirmed;

        /// <summary>
        /// The parent supplies the size and visibility changes that cancel the tip. The prompt
        /// embeds the given price, which may be empty and can be replaced later through SetPrice.
        /// </summary>
        public PriceModifyConfirmTip(Control parent, string price = "")
        {
            var mainGrid = new Grid();
            var icon = new HevoIconConst("DrawingGroup.TradingLayoutBorder")
            {
                Stretch = System.Windows.Media.Stretch.Fill,
                SizePattern = IconSizePattern.Size12
            };

            var sp = new StackPanel()
            {
                Margin = new System.Windows.Thickness(0,10,0,0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            _text = new TextBlock()
            {
                Margin = new System.Windows.Thickness(5,3,5,5),
                Text = "确定将数值修改为 " + price + " 吗？"          
            };

            // Right-to-left flow places the first-added Cancel button at the far right, with
            // Modify to its left.
            var buttonPanel = new StackPanel()
            {
                Margin = new System.Windows.Thickness(5,0,5,5),
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                FlowDirection = System.Windows.FlowDirection.RightToLeft
            };

            var cancelButton = new DialogButton()
            {
                MinWidth = 0,
                Width = 57,
                Height = 23,
                Content = "取消",
                FontSize = 12,
                Margin = new System.Windows.Thickness(1, 0, 1, 0)
            };
            cancelButton.Click += BtnCancel_Click;

            var okButton = new OkButton()
            {
                MinWidth = 0,
                Width = 57,
                Height = 23,
                Content = "修改",
                FontSize = 12,
                Margin = new System.Windows.Thickness(1, 0, 1, 0)
            };
            okButton.Click += BtnOK_Click;
            buttonPanel.Children.Add(cancelButton);
            buttonPanel.Children.Add(okButton);

            sp.Children.Add(_text);
            sp.Children.Add(buttonPanel);

            mainGrid.Children.Add(icon);
            mainGrid.Children.Add(sp);

            this.Content = mainGrid;

            parent.SizeChanged += Parent_SizeChanged;
            parent.IsVisibleChanged += Parent_IsVisibleChanged;
        }

        private void Parent_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Hiding the parent while the tip is shown counts as a cancel, so listeners never wait
            // for an answer that cannot come.
            if((bool)e.NewValue == false && this.IsVisible)
            {
                BtnCancel_Click(null, null);
            }
        }

        private void Parent_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Any resize of the parent while the tip is shown also cancels, since the tip's
            // position may no longer match the price it refers to.
            if (!this.IsVisible) return;
            BtnCancel_Click(null, null);
        }

        /// <summary>
        /// Rewrites the prompt for a new price without rebuilding the tip.
        /// </summary>
        public void SetPrice(string price)
        {
            _text.Text = "确定将数值修改为" + price + "吗？";
        }

        private void BtnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ModifyConfirmed != null) ModifyConfirmed(true);
        }

        private void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ModifyConfirmed != null) ModifyConfirmed(false);
        }
    }
}
