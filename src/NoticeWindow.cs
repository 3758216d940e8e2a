/*
 * Builds a fixed-size notice dialog entirely in code. The constructor styles the window and lists
 * each cached notice of the main account's broker as a bold date over its wrapped text. A close
 * button is docked under the scrolling list.
 */
using System.Windows;
using System.Windows.Controls;
using Flight.TradeCenter;
using Hevo.CompositeControl;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Shows the broker notices of the main account's broker kept in the notice cache, newest
    /// trade day first, over the owner window.
    /// </summary>
    public class NoticeWindow : TradeWindow
    {
        public NoticeWindow(Window owner, NoticeInfo noticeInfo) : base(false)
        {
            Owner = owner;
            Width = 520;
            Height = 420;
            // With no owner there is nothing for CenterOwner to centre on, so the screen is used
            // instead.
            WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            SetTitleContent("期货公司公告");
            HideMaxAndMinBtn();
            EnableEscapeQuit();
            SetBackgroundKey(BrushKeys.F1);

            StackPanel noticePanel = new StackPanel { Margin = new Thickness(12, 12, 12, 0) };
            // With no main caller or adapter config the broker name is null; the lookup then
            // matches only a cached broker with no name, and otherwise the list stays empty.
            foreach (Notice notice in noticeInfo.GetBrokerNotices(TradeCallerManager.Main?.AdapterCfg?.BrokerName))
            {
                noticePanel.Children.Add(new TextBlock { Text = notice.NoticeDate, FontWeight = FontWeights.Bold });
                noticePanel.Children.Add(new TextBlock { Text = notice.Content, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 12) });
            }

            Controls.OkButton okButton = new Controls.OkButton(true) { Content = "我知道了", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(12) };
            okButton.Click += (sender, e) => Close();

            DockPanel dockPanel = new DockPanel();
            // The button goes in before the ScrollViewer because a DockPanel stretches its last
            // child over the space left, so the list fills the area above the button and scrolls
            // once the notices outgrow the window.
            DockPanel.SetDock(okButton, Dock.Bottom);
            dockPanel.Children.Add(okButton);
            dockPanel.Children.Add(new ScrollViewer { Content = noticePanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = dockPanel;
        }
    }
}
