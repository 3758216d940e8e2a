using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.TradeCore;
using Hevo.CompositeControl;
using Hevo.UI;

namespace Flight.FutureTrader
{
    /// <summary>
    /// The frame the module's small order windows share (order box, two-sided open, line order,
    /// stop-loss open): a captionless window with a title bar, a form of labelled rows and an OK /
    /// cancel button pair.
    /// </summary>
    internal static class SmallOrderForm
    {
        /// <summary>
        /// No caption, a fixed width and the height of the content, centred on the owner, small
        /// font, draggable and closed by Esc.
        /// </summary>
        internal static void SetUp(TradeWindow window, Window owner, double width)
        {
            window.HideCaptionBar();
            window.Owner = owner;
            window.Width = width;
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
            window.WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            window.SetResourceReference(Control.FontSizeProperty, FontKeys.Small);
            window.EnableDragging();
            window.EnableEscapeQuit();
        }

        internal static TextBlock Label(string text)
        {
            return new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center };
        }

        /// <summary>Elements side by side in one form cell.</summary>
        internal static StackPanel Line(params UIElement[] items)
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (UIElement item in items)
            {
                panel.Children.Add(item);
            }
            return panel;
        }

        /// <summary>
        /// The window's content: a title bar with a close button, one grid row of 32 per form row
        /// (its label cell labelWidth wide), the notes below the form, then the OK button and the
        /// cancel button, which closes the window.
        /// </summary>
        internal static void Build(TradeWindow window, string title, double labelWidth, (UIElement Label, UIElement Field)[] rows, UIElement[] notes,
            string okText, RoutedEventHandler okClick, string cancelText = "取消", double okWidth = 70)
        {
            StackPanel root = new StackPanel { Orientation = Orientation.Vertical };
            root.SetBackgroundKey(BrushKeys.F1);
            root.SetResourceReference(Control.ForegroundProperty, BrushKeys.C1);

            FlightSystemButton closeButton = new FlightSystemButton { ButtonType = FlightSystemButtonType.Close };
            closeButton.Click += (sender, e) => window.Close();
            DockPanel header = new DockPanel { Height = 30, LastChildFill = false };
            header.SetBackgroundKey(BrushKeys.F3);
            header.AddChildFLight(new System.Windows.Controls.Label { Content = title, FontWeight = FontWeights.ExtraBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) }, Dock.Left);
            header.AddChildFLight(closeButton, Dock.Right);
            root.Children.Add(header);

            Grid grid = new Grid { Margin = new Thickness(20, 12, 20, 0) };
            grid.AddColumns(new GridLength(labelWidth), new GridLength(1, GridUnitType.Star));
            for (int i = 0; i < rows.Length; i++)
            {
                grid.AddRows(new GridLength(32));
                grid.AddChildFLight(rows[i].Label, 0, i);
                grid.AddChildFLight(rows[i].Field, 1, i);
            }
            root.Children.Add(grid);
            foreach (UIElement note in notes)
            {
                root.Children.Add(note);
            }

            DockPanel buttons = new DockPanel { LastChildFill = false, Margin = new Thickness(20, 12, 20, 12) };
            Controls.DialogButton btnCancel = new Controls.DialogButton { Content = cancelText, Width = 70, Height = 24 };
            Controls.OkButton btnOk = new Controls.OkButton { Content = okText, Width = okWidth, Height = 24, Margin = new Thickness(0, 0, 10, 0) };
            btnCancel.Click += (sender, e) => window.Close();
            btnOk.Click += okClick;
            // Right-docked children stack inward, so the cancel button goes first to sit rightmost.
            buttons.AddChildFLight(btnCancel, Dock.Right);
            buttons.AddChildFLight(btnOk, Dock.Right);
            root.Children.Add(buttons);

            window.Content = root;
        }

        /// <summary>
        /// Sends each order with the account's automatic stop and shows each refusal; true when
        /// none was refused.
        /// </summary>
        internal static async Task<bool> SendAutoStop(BrokerAccount account, List<SendOrderArg> orderArgs, Window owner)
        {
            bool failed = false;
            foreach (SendOrderArg item in orderArgs)
            {
                var result = await StopLossOpenOperate.SendOrderAutoStop(account, item);
                if (result.IsError)
                {
                    failed = true;
                    MessageShow.ShowTip(result.ErrorMsg, owner);
                }
            }
            return !failed;
        }
    }
}
