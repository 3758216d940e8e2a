/*
 * Builds a message box body that is hosted inside a window. The constructor stores the text, then
 * init_module creates the accept and refuse buttons and picks one of two layouts by button type.
 * The plain layout centres the text above either a Yes/No pair or a single Yes button. The image
 * layouts, built by InitWidthImage, put the text beside an optional icon, with both buttons docked
 * at the bottom right. Both click handlers find the hosting window, set its DialogResult to true
 * or false and close it, logging and still closing when setting the result fails. Two small
 * subclasses preset the save question and the icon variant.
 */
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Privotec.UI;
using Privotec.UI.Controls;
using Privotec.Util;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 页面消息提示框
    /// </summary>
    public class MessageBoxControl : UserControl
    {
        // accept_button 是按 "确定" 或者 "是" 的按钮,  refuse_button 是按 "取消" 或者 "否" 的按钮
        public Button refuse_button;
        /// <summary>
        /// Both buttons are public but only assigned inside init_module, and refuse_button may be
        /// replaced there, so hosts should touch them only after construction.
        /// </summary>
        public Button accept_button;

        //文本
        public string caption = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        public MessageBoxControl(string tip, MessageBoxButtonType type = MessageBoxButtonType.YesOrNo)
        {
            // caption must be set before init_module because each layout copies it into its text
            // block once; changing caption afterwards does not update what is shown.
            this.caption = tip;
            init_module(type);
        }

        // 初始化控件

        private void init_module(MessageBoxButtonType type)
        {
            this.SetResourceReference(Control.BackgroundProperty, BrushKeys.F1);

            // Created before the type checks because every layout path attaches on_click_close to
            // it; only KeepGoWithNoTipImage swaps it for a DialogButton.
            refuse_button = new Controls.OkButton() { IsDefault = false, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

            // Only KeepGoWithTipImage gets a DialogButton for accept; every other type uses an
            // OkButton.
            if (type == MessageBoxButtonType.KeepGoWithTipImage)
                accept_button = new DialogButton() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            else
                accept_button = new Controls.OkButton() { IsDefault = false, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };

            // Both image types pass KeepGoWithTipImage, so each of them gets the icon; only
            // KeepGoWithNoTipImage reaches InitWidthImage without it.
            if (type == MessageBoxButtonType.TipWidthImage || type == MessageBoxButtonType.KeepGoWithTipImage)
            {
                InitWidthImage(MessageBoxButtonType.KeepGoWithTipImage);
                return;
            }

            if (type == MessageBoxButtonType.KeepGoWithNoTipImage)
            {
                // Replaced before InitWidthImage runs, so this replacement is the button that gets
                // placed and wired.
                refuse_button = new DialogButton() { IsDefault = false, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                InitWidthImage(type);
                return;
            }

            DockPanel dockpanel = new DockPanel();

            this.Content = dockpanel;

            DockPanel _dictPanel = new DockPanel();
            dockpanel.AddChildFLight(_dictPanel, Dock.Top);

            Grid grid = new Grid();  // 主区域的 grid
            dockpanel.AddChildFLight(grid, Dock.Bottom);
            // Four star rows, then rows 1 to 3 are fixed at 14, 30 and 14, so row 0 with the text
            // takes all remaining height.
            controls_helper.set_grid_column_row(grid, 1, 4);   // 主区域分为4行
            grid.RowDefinitions[1].Height = new GridLength(14);
            grid.RowDefinitions[2].Height = new GridLength(30);
            grid.RowDefinitions[3].Height = new GridLength(14);

            TextBlock messageBlock = new TextBlock();  // 文本
            messageBlock.SetForegroundKey(BrushKeys.DataUnchanged);
            messageBlock.Margin = new Thickness(15);
            messageBlock.TextWrapping = TextWrapping.Wrap;
            messageBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            grid.Children.Add(messageBlock);
            Grid.SetRow(messageBlock, 0);
            messageBlock.Text = caption;
            messageBlock.HorizontalAlignment = HorizontalAlignment.Center;
            messageBlock.VerticalAlignment = VerticalAlignment.Center;

            Grid action_grid = new Grid();  // 按一个或者两个按钮的区域
            action_grid.VerticalAlignment = VerticalAlignment.Center;
            grid.Children.Add(action_grid);
            Grid.SetRow(action_grid, 2);

            action_grid.Children.Add(accept_button);  // 把按钮加进最内层的 grid
            accept_button.Focusable = true;
            accept_button.Focus();
            accept_button.Click += on_click_ok;
            // For YesOrNo these indices point into the 5 by 3 grid defined below; for Yes the
            // inner grid gets no definitions, so the button falls into its single cell.
            Grid.SetRow(accept_button, 1);
            Grid.SetColumn(accept_button, 1);

            if (type == MessageBoxButtonType.YesOrNo)  // 两个按钮的情况下布局
            {
                // Columns 1 and 3 are 90 wide with a 10 gap in column 2, and star columns 0 and 4
                // share the rest equally, which centres the pair; row 1 is 30 high.
                controls_helper.set_grid_column_row(action_grid, 5, 3);
                action_grid.RowDefinitions[1].Height = new GridLength(30);
                action_grid.ColumnDefinitions[1].Width = new GridLength(90);
                action_grid.ColumnDefinitions[2].Width = new GridLength(10);
                action_grid.ColumnDefinitions[3].Width = new GridLength(90);
                action_grid.Children.Add(refuse_button);
                refuse_button.Focusable = true;
                Grid.SetRow(refuse_button, 1);
                Grid.SetColumn(refuse_button, 3);
            }
            else if (type == MessageBoxButtonType.Yes)
            {
                accept_button.HorizontalAlignment = HorizontalAlignment.Center;
                accept_button.Width = 60;
            }

            // Wired for every plain type, though only the YesOrNo branch adds refuse_button to the
            // layout; for other types it is not shown.
            refuse_button.Click += on_click_close;
        }

        private void InitWidthImage(MessageBoxButtonType messageBoxButtonType = MessageBoxButtonType.KeepGoWithTipImage)
        {
            DockPanel dockpanel = new DockPanel();

            this.Content = dockpanel;

            DockPanel _dictPanel = new DockPanel();
            dockpanel.AddChildFLight(_dictPanel, Dock.Top);

            Grid grid = new Grid();  // 主区域的 grid
            dockpanel.AddChildFLight(grid, Dock.Bottom);
            controls_helper.set_grid_column_row(grid, 1, 4);   // 主区域分为4行
            grid.RowDefinitions[1].Height = new GridLength(14);
            grid.RowDefinitions[2].Height = new GridLength(32);
            grid.RowDefinitions[3].Height = new GridLength(14);

            // The 75 left margin leaves room for the 16 unit icon, which sits at margin 30 in the
            // same cell.
            TextBlock messageBlock = new TextBlock() { Width = 190, Margin = new Thickness(75, 0, 10, 0) };  // 文本
            messageBlock.SetForegroundKey(BrushKeys.DataUnchanged);
            messageBlock.TextWrapping = TextWrapping.Wrap;
            messageBlock.TextTrimming = TextTrimming.WordEllipsis;
            grid.Children.Add(messageBlock);
            Grid.SetRow(messageBlock, 0);
            messageBlock.Text = caption;
            messageBlock.HorizontalAlignment = HorizontalAlignment.Left;
            messageBlock.VerticalAlignment = VerticalAlignment.Center;

            if (messageBoxButtonType != MessageBoxButtonType.KeepGoWithNoTipImage)
            {
                PrivotecIcon icon = new PrivotecIcon("DrawingGroup.About", BrushKeys.Gold7, BrushKeys.Gold7)
                {
                    SizePattern = IconSizePattern.Size16,
                    Margin = new Thickness(30, 0, 0, 0),

                };
                grid.Children.Add(icon);
                icon.HorizontalAlignment = HorizontalAlignment.Left;
                icon.VerticalAlignment = VerticalAlignment.Center;
            }
            else
            {
                // Without the icon the text moves left to margin 30 and widens to 240, taking over
                // the icon's space.
                messageBlock.Margin = new Thickness(30, 0, 10, 0);
                messageBlock.Width = 240;
            }

            DockPanel action_grid = new DockPanel() { LastChildFill = false };  // 按一个或者两个按钮的区域
            grid.Children.Add(action_grid);
            Grid.SetRow(action_grid, 2);


            // In a DockPanel the first child docked right takes the edge, so refuse_button sits
            // rightmost with accept_button to its left; LastChildFill is off so neither stretches.
            action_grid.Children.Add(refuse_button);  // 把按钮加进最内层的 grid
            action_grid.Children.Add(accept_button);
            DockPanel.SetDock(refuse_button, Dock.Right);
            DockPanel.SetDock(accept_button, Dock.Right);

            accept_button.Margin = new Thickness(5, 0, 5, 0);
            refuse_button.Margin = new Thickness(5, 0, 12, 0);

            accept_button.Focusable = true;
            accept_button.Focus();
            accept_button.Click += on_click_ok;



             
           refuse_button.Focusable = true;
            refuse_button.Click += on_click_close;
        }

        // 按 “取消” 或者 "不" 按钮
        void on_click_close(object sender, RoutedEventArgs e)
        {
            // The window is found from the clicked button, so the handler works in whichever
            // window hosts this control.
            var win = Window.GetWindow(sender as DependencyObject);
            try
            {
                // WPF throws InvalidOperationException when DialogResult is set on a window not
                // shown with ShowDialog; the catch logs that and closes the window anyway.
                win.DialogResult = false;
                win.Close();
            }
            catch (System.InvalidOperationException ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "MessageBoxControl.on_click_close", ex.ToString());
                win?.Close();
            }

        }

        // 按 “确定” 或者 "是" 按钮
        void on_click_ok(object sender, RoutedEventArgs e)
        {
            // Mirrors on_click_close but reports true to the caller.
            var win = Window.GetWindow(sender as DependencyObject);
            try
            {
                win.DialogResult = true;
                win.Close();
            }
            catch (System.InvalidOperationException ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "MessageBoxControl.on_click_ok", ex.ToString());
                win?.Close();
            }
        }
    }

    /// <summary>
    /// 页面消息提示框(是否保存方案)
    /// </summary>
    public class SchemeTipQuestion : MessageBoxControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SchemeTipQuestion(string cap) : base(cap, MessageBoxButtonType.YesOrNo) { }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SchemeTipQuestion() : base("是否保存编辑?", MessageBoxButtonType.YesOrNo) { }
    }

    /// <summary>
    /// 页面消息提示框(是否保存方案 带图标)
    /// </summary>
    public class SchemeTipImageQuestion : MessageBoxControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SchemeTipImageQuestion(string cap) : base(cap, MessageBoxButtonType.TipWidthImage) { }
    }
}
