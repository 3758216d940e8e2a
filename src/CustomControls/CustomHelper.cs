/*
 * Static helpers shared by the trading widgets build menu entries, open or close tool windows,
 * pass account and settings requests to the host through ApiController, resize a widget's
 * container and build two overlay panels. The window openers toggle. Each looks up an already
 * opened window through AppManager and closes it if found, or creates and shows a new one if not.
 * The settings factories return Action closures that DiyMenuItem runs later, and each of them
 * calls DoTradeSetting with its own SettingType. The overlay builders return a Border that the
 * caller places and whose Visibility the caller controls from then on.
 */
namespace Flight.FutureTrader.CustomControls
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using Flight.API;
    using Flight.Base;
    using Flight.FutureTrader.MultiTrade;
    using Flight.Sdk;
    using Flight.TradeCenter;
    using Hevo.CompositeControl;
    using Hevo.Core;
    using Hevo.Interface;
    using Hevo.Sdk;
    using Hevo.UI;
    using Hevo.UI.Controls;
    using Hevo.UI.Theme;
    using Ths.Sdk;

    public class CustomHelper
    {
        /// <summary>
        /// Builds the unchecked group-management menu entry whose click runs
        /// DoOpenMultiAccountWindow; the query widgets add a new one each time they rebuild their
        /// menu list.
        /// </summary>
        public static DiyMenuItem CreateMultiAccountMenuItem()
        {
            return new DiyMenuItem("交易组（多账户）管理", false, DoOpenMultiAccountWindow);
        }

        public static void DoOpenMultiAccountWindow()
        {
            var win = AppManager.GetInstance().GetOpenedWin<MultiAccountWindow>();
            // A second call while the window is open closes it instead of opening another; the
            // usage event is sent only on the opening path.
            if (win == null)
            {
                CbasCenter.SendCbas(4356, FKeyInput.Current, FMouseInput.Normal, "自定义交易组件", "菜单", "交易组管理");

                win = new MultiAccountWindow();
                // ShowDialog is modal, so this call returns only after the user closes the window.
                win.ShowDialog();
            }
            else
            {
                win.Close();
            }
        }

        /// <summary>
        /// When the KeyBoardEmed setting for "0" reads anything but exactly "False", this toggles
        /// the floating keyboard-order window; otherwise it asks the host over ApiController to
        /// handle keyboard ordering. The volumn argument only reaches a newly created window.
        /// </summary>
        public static void OpenKeyBoardOrderWindow(int volumn)
        {
            if (!PersonConfigManage.Instance.GetValue("0","KeyBoardEmed").Equals("False"))
            {
            var win = AppManager.GetInstance().GetOpenedWin<KeyBoardOrderWindow>();
                if (win == null)
                {
                    // No window is created while KeyBoradTradeManager already holds a keyboard
                    // order control, so in that case the call does nothing.
                    if (KeyBoradTradeManager.KeyBoardOrderUserControl == null)
                    {
                        win = new KeyBoardOrderWindow(volumn);
                        win.Show();
                    }
                }
                else
                {
                    win.Close();
                }
            }
            else
            {
            //嵌入式的交易软件。委托行情指标的传参过来
                ApiController.Instance.SendAsync(MsgType.KeyBoard, "True");
            }
        }

        /// <summary>
        /// Toggles the mouse order window the same way. Opening also records a usage event and sets
        /// MouseWindowNew to "True" in the personal config; closing changes neither.
        /// </summary>
        public static void OpenMouseOrderWindow()
        {
            var win = AppManager.GetInstance().GetOpenedWin<MouseOrderWindow>();
            if (win == null)
            {
                win = new MouseOrderWindow();
                win.Show();

                // 埋点
                if (CompanyCollection.IsMoNi(TradeCallerManager.Main?.BrokerAccount))
                {
                    CbasCenter.SendCbas(569, FKeyInput.Current, FMouseInput.Menu, "模拟交易", "打开旋风下单");
                }
                else
                {
                    CbasCenter.SendCbas(569, FKeyInput.Current, FMouseInput.Menu, "实盘交易", "打开旋风下单");
                }

                PersonConfigManage.Instance.SetValue("0", "MouseWindowNew", "True");
            }
            else
            {
                win.Close();
            }
        }

        /// <summary>
        /// Asks the host to start the trader at its order-account settings; nothing is sent when no
        /// trade caller exists or the product type is not FObiz.
        /// </summary>
        public static void DoChangeAccountSetting()
        {
            if (TradeCallerManager.GetTradeCallersCount() == 0)
            {
                return;
            }

            if (!ApiController.Instance.productType.Equals(ProductType.FObiz))
            {
                return;
            }

            if (AppManager.GetInstance().Embed)
            {
                // When embedded, the embed-off message goes first and the start request follows
                // one second later. Both run on a thread-pool task, so the Sleep never blocks the
                // UI thread and this method returns before either message is sent.
                Task.Run(() =>
                {
                    AppManager.GetInstance().SendEmbedMessage(embed: false);
                    Thread.Sleep(1000);
                    ApiController.Instance.SendAsync(MsgType.StartTrader, StartType.SysSetOrderAccount.ToString());
                });
            }
            else
            {
                ApiController.Instance.SendAsync(MsgType.StartTrader, StartType.SysSetOrderAccount.ToString());
            }
        }

        /// <summary>
        /// This factory and the three below return closures for DiyMenuItem. Each captures the
        /// account given when the menu is built, so a later click opens settings for that account
        /// even if the selection has changed since.
        /// </summary>
        public static Action DoTradeSetting(BrokerAccount account)
        {
            return () =>
            {
                DoTradeSetting(account, SettingType.General);
            };
        }

        public static Action DoMouseOrderSetting(BrokerAccount account)
        {
            return () =>
            {
                DoTradeSetting(account, SettingType.MouseOrder);
            };
        }

        public static Action DoStopOrderSetting(BrokerAccount account)
        {
            return () =>
            {
                DoTradeSetting(account, SettingType.StopOrder);
            };
        }

        public static Action DoConditionSetting(BrokerAccount account)
        {
            return () =>
            {
                DoTradeSetting(account, SettingType.Condition);
            };
        }

        /// <summary>
        /// Opens the account's settings page at the given SettingType and hands GotoPage the layout
        /// window under the mouse cursor at that moment.
        /// </summary>
        public static void DoTradeSetting(BrokerAccount account, SettingType settingType)
        {
            var currentWin = LayoutWindowManager.GetWindowWithInCursor();
            var page = SettingPageWindow.GetInstance(account);
            page.GotoPage(currentWin, settingType);
        }

        /// <summary>
        /// Finds the DiyWidgetContainer that hosts element by walking up three parents: element's
        /// parent, that parent's TabControl, and the TabControl's parent. If any link is missing or
        /// of another type, nothing changes. A width or height of 0 or less, which are the
        /// defaults, leaves that size as it is, and the height goes to ContentHeight, not Height.
        /// For example, SetContainerSize(e, 0, 300) sets only ContentHeight, to 300.
        /// </summary>
        public static void SetContainerSize(FrameworkElement element, double width = 0, double height = 0)
        {
            var gridTabItem = element.Parent as FrameworkElement;
            if (gridTabItem != null)
            {
                var gridTab = gridTabItem.Parent as TabControl;
                if (gridTab != null)
                {
                    var container = gridTab.Parent as DiyWidgetContainer;
                    if (container != null)
                    {
                        if (width > 0)
                        {
                            container.Width = width;
                        }
                        if (height > 0)
                        {
                            container.ContentHeight = height;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The bubble a warning tip shows in, the size the module's input boxes use.
        /// </summary>
        public static UIElement GetTipPopupChild(TextBlock textBlock)
        {
            return PopUpTipslHelper.GetTipPopupChild(textBlock, 124, 20);
        }

        /// <summary>
        /// Builds a loading overlay that starts collapsed: a translucent Gray6 background with a
        /// centered icon above the text. The caller must set Visibility to show it.
        /// </summary>
        public static Border GetLoginBorder(string text, string iconKey = "DrawingGroup.Connect", IconSizePattern sizePattern = IconSizePattern.Size16, int fontSize = 13)
        {
            Border border = new Border();

            border.Visibility = Visibility.Collapsed;

            string brushKey = SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Gray6, 0.15);
            border.SetBackgroundKey(brushKey);

            StackPanel panel = new StackPanel();
            panel.VerticalAlignment = VerticalAlignment.Center;
            panel.HorizontalAlignment = HorizontalAlignment.Center;

            HevoIcon icon = new HevoIcon(iconKey, BrushKeys.C3, BrushKeys.C3);
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            icon.VerticalAlignment = VerticalAlignment.Center;
            icon.SizePattern = sizePattern;

            TextBlock textBlock = new TextBlock();
            textBlock.Margin = new Thickness(0, 10, 0, 0);
            textBlock.FontSize = fontSize;
            textBlock.Text = text;

            panel.Children.Add(icon);
            panel.Children.Add(textBlock);

            // One full turn per second, repeated forever; the rotation starts at once, even while
            // the border is still collapsed.
            DoubleAnimation animation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
            animation.RepeatBehavior = RepeatBehavior.Forever;

            RotateTransform rotateTransform = new RotateTransform();
            icon.RenderTransform = rotateTransform;
            // The relative origin (0.5, 0.5) makes the icon spin about its own center instead of
            // its top-left corner.
            icon.RenderTransformOrigin = new Point(0.5, 0.5);

            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);

            border.Child = panel;

            return border;
        }

        /// <summary>
        /// Builds the overlay for a running account analysis: a wrapped message and a stop button
        /// on the F1 brush at 80% opacity.
        /// </summary>
        public static Border GetAccountAnalyzeLayout()
        {
            StackPanel panel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                VerticalAlignment = VerticalAlignment.Center
            };

            TextBlock textBlock = new TextBlock()
            {
                Text = "账户分析计算过程中无法使用交易相关功能",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(20, 0, 20, 20),
            };

            textBlock.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            textBlock.SetResourceReference(TextBlock.FontSizeProperty, FontKeys.Bigger);

            textBlock.SetForegroundKey(BrushKeys.C2);

            Button button = new Button()
            {
                Height = 32,
                Width = 108,
                Padding = new Thickness(0),
                Content = "停止账户分析",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            button.Click += OnAccountAnalyzeBtnClick;

            panel.Children.Add(textBlock);
            panel.Children.Add(button);

            string brushKey = SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.F1, 0.8);
            Border border = new Border();
            border.SetBackgroundKey(brushKey);

            border.Child = panel;

            // Visibility reflects IsProcessing only at creation; nothing here updates it when an
            // analysis starts or ends later.
            if (AccountAnalyzeManager.Instance.IsProcessing)
            {
                border.Visibility = Visibility.Visible;
            }
            else
            {
                border.Visibility = Visibility.Collapsed;
            }

            return border;
        }

        private static void OnAccountAnalyzeBtnClick(object sender, RoutedEventArgs e)
        {
            // Does nothing when no ExitAccountAnalyze handler is set.
            AccountAnalyzeManager.Instance.ExitAccountAnalyze?.Invoke();
        }
    }
}
