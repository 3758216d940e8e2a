/*
 * Builds the body of an order or cancel confirmation: a "确定要发出 … 吗？" sentence with the action in
 * bold, each message as a rounded chip in a wrapping row, and OK and Cancel buttons with an
 * optional don't-show-again box. On OK with that box ticked, it saves "false" under ConfigureKey
 * and announces the change. Both buttons then set the hosting window's DialogResult and close it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.Sdk;
using Privotec.UI;
using Privotec.UI.Controls;
using Jalsavan.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 页面消息提示框（下单、撤单）
    /// </summary>
    public class TradeActionControl : UserControl
    {
        /// <summary>
        /// Defaults to the order confirmation key; callers can set another key so that ticking the
        /// box turns off a different confirmation. It is read only at click time, so it may be set
        /// after construction.
        /// </summary>
        public string ConfigureKey { get; set; } = ConfigureKeys.OrderConfirm;

        // accept_button 是按 "确定" 或者 "是" 的按钮,  refuse_button 是按 "取消" 或者 "否" 的按钮
        public OkButton refuse_button = new OkButton() { IsDefault = false, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(10, 0, 10, 0) };
        public OkButton accept_button = new OkButton() { IsDefault = false, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

        public CheckBox check = new CheckBox() { VerticalAlignment = VerticalAlignment.Bottom, Content = " 不再提示", Margin = new Thickness(10, 0, 0, 0) };

        /// <summary>
        /// 构造函数
        /// </summary>
        public TradeActionControl(string action, List<string> messages, bool isNeedCheck = true)
        {
            DockPanel dockpanel = new DockPanel();
            dockpanel.SetBackgroundKey(BrushKeys.F1);
            this.SetForegroundKey(BrushKeys.DataUnchanged);
            this.Content = dockpanel;
            DockPanel panel = new DockPanel();

            TextBlock label = new TextBlock() { Text = "确定要发出", Margin = new Thickness(20, 14, 6, 12), VerticalAlignment = VerticalAlignment.Center };
            panel.AddChildFLight(label, Dock.Left);

            label = new TextBlock() { Text = action, Margin = new Thickness(0, 14, 0, 12), FontWeight = FontWeights.Bold };
            label.SetForegroundKey(BrushKeys.C1);
            panel.AddChildFLight(label, Dock.Left);

            label = new TextBlock() { Text = "吗？", Margin = new Thickness(6, 14, 0, 12) };
            panel.AddChildFLight(label, Dock.Left);
            dockpanel.AddChildFLight(panel, Dock.Top);

            Grid grid = new Grid(); // 主区域的 grid
            dockpanel.AddChildFLight(grid, Dock.Bottom);
            controls_helper.set_grid_column_row(grid, 1, 4);   // 主区域分为4行
            // Row 1 is collapsed to 0, so the messages sit directly above the 30 high button row,
            // with a 14 strip below.
            grid.RowDefinitions[1].Height = new GridLength(0);
            grid.RowDefinitions[2].Height = new GridLength(30);
            grid.RowDefinitions[3].Height = new GridLength(14);

            WrapPanel messagePanel = new WrapPanel() { Orientation = Orientation.Horizontal, Margin =new Thickness(2, 0, 2, 0)};
            grid.Children.Add(messagePanel);
            Grid.SetRow(messagePanel, 0);

            // An empty list leaves the message row empty; the buttons still show.
            foreach (var name in messages)
            {
                Border border = new Border() { Margin = new Thickness(3, 0, 3, 6) };
                border.CornerRadius = new CornerRadius(2);

                label = new TextBlock() { Text = name, Padding = new Thickness(10, 5, 10, 5) };
                border.Child = label;

                border.SetBackgroundKey(BrushKeys.F2);
                messagePanel.Children.Add(border);
            }

            messagePanel.HorizontalAlignment = HorizontalAlignment.Center;
            messagePanel.VerticalAlignment = VerticalAlignment.Center;

            Grid action_grid = new Grid { VerticalAlignment = VerticalAlignment.Center }; // 按一个或者两个按钮的区域
            grid.Children.Add(action_grid);
            Grid.SetRow(action_grid, 2);
            // Three equal star columns in one row: accept goes in column 1 and refuse in column 2.
            controls_helper.set_grid_column_row(action_grid, 3, 1);

            action_grid.Children.Add(accept_button);  // 把按钮加进最内层的 grid
            accept_button.Focusable = true;
            accept_button.Focus();
            accept_button.Click += on_click_ok;
            Grid.SetRow(accept_button, 0);
            Grid.SetColumn(accept_button, 1);

            action_grid.Children.Add(refuse_button);

            Grid.SetRow(refuse_button, 0);
            Grid.SetColumn(refuse_button, 2);

            if (isNeedCheck)
            {
                // The checkbox gets no row or column, so it lands in column 0, left of the
                // buttons; with isNeedCheck false it is never shown and stays unticked, so OK
                // leaves the setting alone.
                action_grid.Children.Add(check);
                check.IsChecked = false;
            }

            refuse_button.Click += on_click_close;
        }

        void on_click_close(object sender, RoutedEventArgs e)
        {
            Window win = Window.GetWindow(sender as DependencyObject);
            // The host window must be shown with ShowDialog, since WPF throws when DialogResult is
            // set otherwise and nothing here catches it.
            win.DialogResult = false;
            win.Close();
        }

        void on_click_ok(object sender, RoutedEventArgs e)
        {
            // Comparing with true treats an unset (null) check state as not ticked.
            if (check.IsChecked == true)
            {
                SettingManager.Instance.SetValue(ConfigureKey, "false");
                NotifyCommands.Instance.InvokeTradeSettingsChanged(ConfigureKey);
            }

            Window win = Window.GetWindow(sender as DependencyObject);
            win.DialogResult = true;
            win.Close();
        }
    }
}
