/*
 * Builds the title bar of the futures trading window: account name, balance, available funds and
 * fund usage rate on the left, and window and tool buttons on the right. Asset updates for the
 * main broker account arrive through DataCenterManger.AssestCenter and are marshalled to the UI
 * thread, where they are formatted, optionally masked, and coloured against a risk limit. Hotkey
 * events from NotifyCommands and ConsoleEvents drive the same actions as the buttons, and each one
 * also sends a Cbas action. In add-in mode, embedding into the host runs in two steps: SetEmbed
 * sends a request and marks IsEmbeding, and Provider_OnReceivePrivotecMsg applies the host's
 * answer and clears the mark. ManualDispose must be called to detach the widget from the shared
 * event sources it subscribes to in its constructor.
 */
namespace Flight.FutureTrader
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Flight.API;
    using Flight.Base;
    using Flight.Sdk;
    using Flight.TradeCenter;
    using Flight.TradeCenter.DataCenter;
    using Privotec.CompositeControl;
    using Privotec.Cbas;
    using Privotec.Interface;
    using Privotec.Sdk;
    using Privotec.UI;
    using Privotec.UI.Controls;
    using Flight.FutureTrader.Controls;
    using Flight.FutureTrader.CustomControls;
    using Flight.FutureTrader.AccountAnalyze;
    using Flight.Sdk.Business.AccountAnalyze;
    using Flight.Sdk.Condition;
    using Privotec.Util;
    using Jalsavan.Sdk;

    /// <summary>
    /// Implements IManualDispose so owners can detach its event subscriptions, and
    /// INewThemeColorChangedInterface so the usage-rate colour can be reapplied after a theme
    /// switch.
    /// </summary>
    public class TitleBarWidget : Controls.Widget, IManualDispose, INewThemeColorChangedInterface
    {
        /// <summary>
        /// Current balance rounded down with Math.Floor, kept so the label can be restored after
        /// masking; for example 100234.87 becomes 100234.
        /// </summary>
        private double _totalProfit;

        /// <summary>
        /// Available funds rounded down in the same way, kept for restoring the label after
        /// unmasking.
        /// </summary>
        private double _available;

        /// <summary>
        /// Usage rate already formatted as a percentage string; it stays null until the first asset
        /// update, and UpdateUserRateLableColor does nothing while it is null.
        /// </summary>
        private string _usageRate;

        /// <summary>
        /// Separator between the balance and available labels; UpdateTitleInfoView shows or hides
        /// it with the layout.
        /// </summary>
        private Label lblBalanceSeperator;

        /// <summary>
        /// Separator between the available and usage-rate labels, hidden in the QuoteTrade and
        /// TradeOnly layouts.
        /// </summary>
        private Label lblAvailableSeperator;

        /// <summary>
        /// Order-type menu under the quick-order button, created on the first click in
        /// OpenTradeWindow and reused afterwards.
        /// </summary>
        private ContextMenu _expandMenu;

        /// <summary>
        /// Icon of the entry assembly's executable, extracted once per process and shared by every
        /// instance; CreateIconImageSource turns it into a WPF image source.
        /// </summary>
        private static System.Drawing.Icon AppIcon { get; } = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);

        /// <summary>
        /// When false, the three money labels show asterisks instead of values; asset updates still
        /// refresh the cached values but leave the masked text alone.
        /// </summary>
        public bool IsAssetCanSee { get; set; } = true;

        /// <summary>
        /// Balance label; it is the only money label that UpdateTitleInfoView never hides, so every
        /// layout shows it.
        /// </summary>
        private Label lblBalance = new Label()
        {
            Margin = new Thickness(10, 0, 0, 0),
            Padding = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            FontSize = 14,
        };

        private Label lblAvailable = new Label()
        {
            FontSize = 14,
            Padding = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };

        /// <summary>
        /// Usage-rate label; its visibility is set both by the layout and by the width check in
        /// TradeBarWidget_SizeChanged, and its foreground carries the risk colour.
        /// </summary>
        private Label lblUserRate = new Label()
        {
            FontSize = 14,
            Padding = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };

        /// <summary>
        /// Wraps txtNameInfo; the label is what gets hidden by layout and narrowed to 60 when the
        /// trade window is minimized.
        /// </summary>
        private Label lblNameInfo = new Label()
        {
            FontWeight = FontWeights.ExtraBold,
            Padding = new Thickness(0),
            Margin = new Thickness(7, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };

        private TextBlock txtNameInfo = new TextBlock()
        {
            FontWeight = FontWeights.ExtraBold,
            Padding = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center
        };

        /// <summary>
        /// Clickable holder for the show/hide eye icon; OnIconSeeMouseDown swaps its content
        /// between icon_see and icon_unsee.
        /// </summary>
        private Label lblIconSee = new Label()
        {
            Height = 24,
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };

        /// <summary>
        /// Eye icon shown while values are visible; its tooltip offers to hide them.
        /// </summary>
        private PrivotecIcon icon_see = new PrivotecIcon("DrawingGroup.TradeCanSee") { ToolTip = "隐藏资金信息", Width = 16, Height = 16 };

        /// <summary>
        /// Icon shown while values are masked; its tooltip offers to show them.
        /// </summary>
        private PrivotecIcon icon_unsee = new PrivotecIcon("DrawingGroup.TradeCannotSee") { ToolTip = "显示资金信息", Width = 16, Height = 16 };

        public TitleBarWidget()
        {
            // Resource references keep the background and border in step with theme changes
            // without extra code.
            SetResourceReference(BackgroundProperty, BrushKeys.F3);
            SetResourceReference(BorderBrushProperty, BrushKeys.L2);
            // With LastChildFill off nothing stretches; Right-docked children are laid out from
            // the right edge inward in the order they are added, so _gp ends up at the far right.
            var dockPanel = new DockPanel() { LastChildFill = false, HorizontalAlignment = HorizontalAlignment.Stretch };
            // The TextBlock inside the label holds the account title text set further down.
            lblNameInfo.Content = txtNameInfo;
            dockPanel.AddChildFLight(lblNameInfo, Dock.Left);
            _gp.CloseModule = true;
            _gp.CloseButton.Click += CloseButton_Click;
            // The group's own minimize and maximize buttons are hidden; the standalone
            // _minimizeButton added below takes the minimize role.
            _gp.MaximizeButton.Visibility = Visibility.Collapsed;
            _gp.MinimizeButton.Visibility = Visibility.Collapsed;
            dockPanel.AddChildFLight(_gp, Dock.Right);

            _embedButton = new FlightTransparentButton
            {
                Content = new PrivotecIcon("DrawingGroup.Embed")
                {
                    Width = 16,
                },
                Visibility = Visibility.Collapsed,
                Width = 24,
            };
            // Wrapped in a lambda because EmbedButton_Click takes no event arguments and is also
            // called by the embed hotkey.
            _embedButton.Click += (sender, e) => EmbedButton_Click();
            dockPanel.AddChildFLight(_embedButton, Dock.Right);
            _minimizeButton.Click += MinimizeButton_Click;
            dockPanel.AddChildFLight(_minimizeButton, Dock.Right);
            // Separates the window buttons from the tool buttons that follow.
            dockPanel.AddChildFLight(CreateSeparator(), Dock.Right);

            _settingbutton = new FlightTransparentButton
            {
                Content = new PrivotecIcon("DrawingGroup.Settings"),
                Width = 24,
            };
            _settingbutton.Click += ShowSetPage;
            dockPanel.AddChildFLight(_settingbutton, Dock.Right);

            _btnAccount = GetAccountButton();
            dockPanel.AddChildFLight(_btnAccount, Dock.Right);

            _btnLayout = new FlightTransparentButton()
            {
                Content = new PrivotecIcon("DrawingGroup.TradingLayout")
                {
                    Width = 16,
                },
                Width = 24,
            };
            // Init_menu fills layout_menu before it is attached to the layout button, so the menu
            // always has its four entries when opened.
            this.Init_menu();
            this.layout_menu.PlacementTarget = this._btnLayout;
            this.layout_menu.Placement = PlacementMode.Bottom;
            this._btnLayout.Click += (sender, e) =>
            {
                CbasCenter.SendCbas(3, FKeyInput.KeyDown, FMouseInput.None, "布局", "标题栏");
                this.layout_menu.IsOpen = true;
            };
            dockPanel.AddChildFLight(_btnLayout, Dock.Right);

            // The quick-order button shows a red point and the mouse-order menu item a "new" tip
            // until the saved MouseWindowNew value is "True", which _mouseBoradOrderMenuItem_Click
            // writes.
            _isFirst = PersonConfigManage.Instance.GetValue("0", "MouseWindowNew").Equals("True") ? false : true;

            _keyBoardOrderButton = new FlightTransparentButton()
            {
                Content = new PrivotecIcon("DrawingGroup.TradeAll")
                {
                    Width = 14,
                    Margin = new Thickness(0, 0, 2, 0),
                },
                Width = 24,
                ToolTip = "快捷下单"
            };
            if (_isFirst)
            {
                _keyBoardOrderButton.RedPointVisibility = Visibility.Visible;
            }
            _keyBoardOrderButton.Click += this.OpenTradeWindow;
            dockPanel.AddChildFLight(_keyBoardOrderButton, Dock.Right);
            dockPanel.AddChildFLight(CreateSeparator(), Dock.Right);

            _refreshbutton = new FlightTransparentButton
            {
                Content = new PrivotecIcon("DrawingGroup.Refresh") { Width = 16 },
                Width = 24,
            };
            _refreshbutton.Click += this.RefreshBarData;
            dockPanel.AddChildFLight(_refreshbutton, Dock.Right);
            // Must run after the embed, settings, layout and refresh buttons exist, because it
            // writes their tooltips; at this point the order menu items are still the
            // field-initialised placeholders.
            UpdateExpendMenuGestureText();
            // Refreshes the asset data each time the bar becomes visible again.
            IsVisibleChanged += OnBarVisibleChanged;
            dockPanel.AddChildFLight(lblBalance, Dock.Left);

            // 权益与可用资金Separator
            lblBalanceSeperator = CreateSeparator();
            dockPanel.AddChildFLight(lblBalanceSeperator, Dock.Left);

            dockPanel.AddChildFLight(lblAvailable, Dock.Left);
            // 可用资金与资金使用率
            lblAvailableSeperator = CreateSeparator();
            dockPanel.AddChildFLight(lblAvailableSeperator, Dock.Left);

            dockPanel.AddChildFLight(lblUserRate, Dock.Left);
            lblIconSee.Content = icon_see;
            lblIconSee.MouseLeftButtonDown += OnIconSeeMouseDown;
            dockPanel.AddChildFLight(lblIconSee, Dock.Left);

            // Left-button presses on the bar drag the trade window; see OnMouseDown.
            MouseDown += OnMouseDown;

            // BarLoaded removes itself after its first run, so window hooks and embed state are
            // set up only once.
            Loaded += BarLoaded;
            SizeChanged += TradeBarWidget_SizeChanged;
            Content = dockPanel;
            // Keeps tooltip hotkey text in step with the user's hotkey settings; ManualDispose
            // removes this subscription.
            ConsoleEvents.ChangeHotKeyExplain += UpdateHotKeytoText;
            // When CompanyCollection.IsMoNi reports true for the main broker account, the title
            // also includes the counter name before the account number.
            if (CompanyCollection.IsMoNi(TradeCallerManager.Main?.BrokerAccount))
            {
                txtNameInfo.Text = $"示例期货终端({UserManger.Current.Counter.CounterName}-{TradeCallerManager.Main.AdapterCfg.BrokerAccount})";
            }
            else
            {
                txtNameInfo.Text = $"示例期货终端({TradeCallerManager.Main.AdapterCfg.BrokerAccount})";
            }

            // Applies the persisted layout index right away so the labels match the layout before
            // any asset data arrives.
            UpdateTitleInfoView((TradeLayoutType)UserManger.Current.TraderLayoutIndex);

            // The handler filters to the main broker account, so updates for other accounts are
            // ignored.
            DataCenterManger.AssestCenter.OnAssetInfoChanged += Instance_OnAssetInfoChanged;

            // Hotkey actions routed to this bar; TitleBarShortCut ignores them while the bar is
            // not visible.
            NotifyCommands.Instance.TradeShortCut += this.TitleBarShortCut;

            // 每次重新开启交易界面时，设置之前的资金使用率
            NotifyCommands.Instance.RiskRateChanged += this.RiskRateChanged;

            // 账户分析标签（主要是红点提示）
            this.InitAccountAnalyzeSwitch();
        }

        /// <summary>
        /// Builds the quick-order menu with keyboard and mouse order entries; the new items replace
        /// the placeholder fields, so the gesture texts are written again at the end to land on the
        /// items actually shown.
        /// </summary>
        private ContextMenu CreateMenu()
        {
            var menu = new ContextMenu();
            this._keyBoradOrderMenuItem = new NewMenuItem()
            {
                Header = "键盘下单"
            };
            menu.Items.Add(this._keyBoradOrderMenuItem);
            this._keyBoradOrderMenuItem.Click += this._keyBoradOrderMenuItem_Click;
            this._mousOrderMenuItem = new NewMenuItem();
            // The "new" tip appears only while the mouse-order window has never been opened, as
            // tracked by _isFirst.
            if (this._isFirst)
            {
                this._mousOrderMenuItem.ShowNewTips = Visibility.Visible;
            }
            this._mousOrderMenuItem.Header = "旋风下单";
            menu.Items.Add(this._mousOrderMenuItem);
            this._mousOrderMenuItem.Click += this._mouseBoradOrderMenuItem_Click;
            // Without this call the menu items would have no hotkey text, since the earlier call
            // in the constructor wrote it to the discarded placeholders.
            this.UpdateExpendMenuGestureText();
            return menu;
        }

        /// <summary>
        /// Hides the "new" tip and, on first use, saves MouseWindowNew so the tip and red point no
        /// longer appear when the bar is next created; _isFirst itself is not reset in this
        /// session.
        /// </summary>
        private void _mouseBoradOrderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this._mousOrderMenuItem.ShowNewTips = Visibility.Hidden;
            if (this._isFirst)
            {
                PersonConfigManage.Instance.SetValue("0", "MouseWindowNew", "True");
            }

            CustomHelper.OpenMouseOrderWindow();
        }

        private void _keyBoradOrderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the keyboard order window, passing 1 as its argument.
            CustomHelper.OpenKeyBoardOrderWindow(1);
        }

        /// <summary>
        /// Only hotkeys that appear in a tooltip or menu gesture trigger a refresh; changes to any
        /// other hotkey are ignored.
        /// </summary>
        private void UpdateHotKeytoText(HotkeyEnum hotkeyEnum)
        {
            switch (hotkeyEnum)
            {
                case HotkeyEnum.OpenTrade:
                case HotkeyEnum.TurnOnOrOffMouseOrderWindow:
                case HotkeyEnum.BankTransfer:
                case HotkeyEnum.EmbedIntoQuote:
                case HotkeyEnum.ShowTradingLayout:
                case HotkeyEnum.RefreshData:
                case HotkeyEnum.OpenSetting:
                    this.UpdateExpendMenuGestureText();
                    break;
            }
        }

        /// <summary>
        /// For each action, finds the single enabled global hotkey entry of that kind and appends
        /// its key text to the tooltip or menu gesture; a missing entry gives null, which the
        /// string interpolation renders as nothing.
        /// </summary>
        private void UpdateExpendMenuGestureText()
        {
            // SingleOrDefault throws if more than one enabled entry exists for the same hotkey, so
            // the hotkey list is expected to hold at most one enabled entry per action.
            String embed = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable)?.SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.EmbedIntoQuote)?.GlobalHotKeyValue;
            // The placeholder value stored for an unbound hotkey is swapped for an empty string so
            // the tooltip shows no key text.
            embed = embed == "无" ? string.Empty : embed;
            _embedButton.ToolTip = $"嵌入行情端显示{embed}";
            String setting = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable)?.SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.OpenSetting)?.GlobalHotKeyValue;
            setting = setting == "无" ? string.Empty : setting;
            _settingbutton.ToolTip = $"设置{setting}";
            // Despite the variable name, this reads the ShowTradingLayout hotkey and writes the
            // layout button tooltip; the next one reads RefreshData for the refresh button.
            String refresh = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable)?.SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.ShowTradingLayout)?.GlobalHotKeyValue;
            refresh = refresh == "无" ? string.Empty : refresh;
            _btnLayout.ToolTip = $"布局{refresh}";
            String changeLayout = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable)?.SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.RefreshData)?.GlobalHotKeyValue;
            changeLayout = changeLayout == "无" ? string.Empty : changeLayout;
            _refreshbutton.ToolTip = $"刷新{changeLayout}";
            string keyBoardOrder = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable)?.SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.OpenTrade)?.GlobalHotKeyValue;
            keyBoardOrder = keyBoardOrder == "无" ? string.Empty : keyBoardOrder;
            // These gesture texts end up on the current menu items, which are the placeholders
            // until CreateMenu has run.
            this._keyBoradOrderMenuItem.InputGestureText = keyBoardOrder;
            string mouseBoradOrder = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable)?.SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.TurnOnOrOffMouseOrderWindow)?.GlobalHotKeyValue;
            mouseBoradOrder = mouseBoradOrder == "无" ? string.Empty : mouseBoradOrder;
            this._mousOrderMenuItem.InputGestureText = mouseBoradOrder;
        }

        /// <summary>
        /// In add-in mode closing is delegated to the host by an asynchronous command, and the
        /// local app is not closed here; otherwise every window is closed through AppManager.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (ApiController.Instance.productType == ProductType.AddIn)
            {
                ApiController.Instance.SendAsync(MsgType.PrivotecToHqCmd, "ShowExitWindow");
                return;
            }
            AppManager.GetInstance().CloseAll();
        }

        /// <summary>
        /// Runs the action of a hotkey through the same code paths as the buttons, then sends a
        /// Cbas action for it; nothing happens while the bar is hidden.
        /// </summary>
        private void TitleBarShortCut(HotkeyEnum cutType)
        {
            if (!this.IsVisible)
            {
                return;
            }
            switch (cutType)
            {
                case HotkeyEnum.BankTransfer:
                    ShowCapitalWindow(null, null);
                    return;
                case HotkeyEnum.EmbedIntoQuote:
                    // Pressing the embed hotkey again while a request is waiting for the host's
                    // answer is ignored, so requests are not stacked.
                    if (AppManager.GetInstance().IsEmbeding)
                    {
                        return;
                    }
                    EmbedButton_Click();
                    CbasControl.SendActionAnywhere(81, "Product.FutureTrade", new CbasKeyInput { Shift_press = true, Key_value = 65 }, CbasMouseInput.LeftButtonDown, CbasBurying.Default, null, "嵌入", "标题栏");
                    return;
                case HotkeyEnum.ShowTradingLayout:
                    // The layout menu cannot be opened while embedded, matching the hidden layout
                    // button in that state.
                    if (AppManager.GetInstance().Embed)
                    {
                        return;
                    }
                    this.LayoutForShortCuts();
                    CbasControl.SendActionAnywhere(82, "Product.FutureTrade", new CbasKeyInput { Shift_press = true, Key_value = 66 }, CbasMouseInput.LeftButtonDown, CbasBurying.Default, null, "布局", "标题栏");
                    return;
                case HotkeyEnum.RefreshData:
                    this.RefreshBarDataForShortCuts();
                    CbasControl.SendActionAnywhere(83, "Product.FutureTrade", new CbasKeyInput { Shift_press = true, Key_value = 67 }, CbasMouseInput.LeftButtonDown, CbasBurying.Default, null, "刷新", "标题栏");
                    return;
                case HotkeyEnum.OpenSetting:
                    this.ShowSetPageForShortCuts();
                    CbasControl.SendActionAnywhere(84, "Product.FutureTrade", new CbasKeyInput { Shift_press = true, Key_value = 68 }, CbasMouseInput.LeftButtonDown, CbasBurying.Default, null, "设置", "标题栏");
                    return;
                case HotkeyEnum.CloseQuote:
                    // While embedded the close button is collapsed, so the close hotkey does
                    // nothing.
                    if (AppManager.GetInstance().Embed)
                    {
                        return;
                    }
                    // A PreviewMouseDown followed by a ButtonBase.Click event is raised on the
                    // close button, mimicking a real click so its Click handlers, including
                    // CloseButton_Click, run.
                    MouseButtonEventArgs mouseButtonEventDown = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
                    {
                        RoutedEvent = Mouse.PreviewMouseDownEvent,
                    };
                    RoutedEventArgs mouseButtonEventUp = new RoutedEventArgs()
                    {
                        RoutedEvent = ButtonBase.ClickEvent,
                    };
                    this._gp.CloseButton?.RaiseEvent(mouseButtonEventDown);
                    this._gp.CloseButton?.RaiseEvent(mouseButtonEventUp);
                    CbasControl.SendActionAnywhere(85, "Product.FutureTrade", new CbasKeyInput { Key_value = 32 }, CbasMouseInput.LeftButtonDown, CbasBurying.Default, null, "关闭交易界面", "标题栏");
                    return;
            }
        }

        /// <summary>
        /// Asset events for other accounts, or any event while no main trade caller exists, are
        /// dropped before touching the UI.
        /// </summary>
        private void Instance_OnAssetInfoChanged(BrokerAccount account, AssetInfo asset)
        {
            if (TradeCallerManager.Main == null || account != TradeCallerManager.Main.BrokerAccount)
            {
                return;
            }
            // The update is queued on the widget's dispatcher so label and brush changes happen on
            // the UI thread.
            this.Dispatcher.InvokeAsync(() =>
            {
                this.UpdateTitleBarAccountInfo(asset);
            });
        }

        /// <summary>
        /// If the main window is minimized it is restored first: the trade window is hidden, then
        /// after a 500 ms delay the main window returns to Normal, and only then is the embed flag
        /// flipped and sent on.
        /// </summary>
        private async void EmbedButton_Click()
        {
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                if (this.tradeMainWindow != null)
                {
                    this.tradeMainWindow.Visibility = Visibility.Hidden;
                }
                await Task.Delay(500);
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }
            // Toggles the requested embed state; the host's reply in Provider_OnReceivePrivotecMsg
            // sets the final value.
            AppManager.GetInstance().Embed = !AppManager.GetInstance().Embed;
            SetEmbed();
        }

        /// <summary>
        /// Only acts in add-in mode. Entering embed mode forces the Full layout and persists it,
        /// then removes the main widget from the trade window before asking the host to embed or
        /// restore.
        /// </summary>
        public void SetEmbed()
        {
            if (ApiController.Instance.productType != ProductType.AddIn)
            {
                return;
            }
            var embed = AppManager.GetInstance().Embed;
            if (embed)
            {
                // Only writes and refreshes the layout when it differs, so an already Full layout
                // causes no extra update.
                if (UserManger.Current.TraderLayoutIndex != (int)TradeLayoutType.Full)
                {
                    UserManger.Current.TraderLayoutIndex = (int)TradeLayoutType.Full;
                    this.UpdateTitleInfoView(TradeLayoutType.Full);
                }
            }
            // IsEmbeding stays true until the host answers in Provider_OnReceivePrivotecMsg. While
            // it is set, the embed hotkey and the visibility refresh are suppressed.
            AppManager.GetInstance().IsEmbeding = true;
            // The widget is removed only when embedding; when restoring, it is added back later in
            // the host's reply handling.
            if (embed)
            {
                (AppManager.GetInstance().TradeMainWindow as TradeMainWindow)?.RemoveTradeMainWidget();
            }
            AppManager.GetInstance().SendEmbedMessage(embed);
        }

        /// <summary>
        /// Outside add-in mode the button toggles the trade window between minimized and normal,
        /// closing the layout menu when minimizing; in add-in mode it hides the window instead. The
        /// guide window is shown in every case.
        /// </summary>
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.tradeMainWindow != null)
            {
                if (ApiController.Instance.productType != ProductType.AddIn)
                {
                    if (this.tradeMainWindow.WindowState != WindowState.Minimized)
                    {
                        this.tradeMainWindow.WindowState = WindowState.Minimized;
                        if (this.layout_menu.IsOpen)
                        {
                            this.layout_menu.IsOpen = false;
                        }
                    }
                    else
                    {
                        this.tradeMainWindow.WindowState = WindowState.Normal;
                    }
                }
                else
                {
                    this.tradeMainWindow.Visibility = Visibility.Hidden;
                }
            }
            BSMarkGuideWindow.ShowWindow();
        }

        private void TradeBarWidget_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Below 600 pixels the usage rate is dropped to make room; this check runs on every
            // resize and sets the label regardless of the layout rules in UpdateTitleInfoView, so
            // whichever runs last decides.
            if (this.ActualWidth < 600)
            {
                lblUserRate.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblUserRate.Visibility = Visibility.Visible;
            }
            // The tip is repositioned after a resize because its margin is computed from the
            // settings button's position.
            this.ShowAutoStopTip();
        }

        private void BarLoaded(object obj, EventArgs e)
        {
            // The trade window may not exist yet, in which case minimize-state handling is never
            // hooked for this bar.
            var tradeMainWindow = AppManager.GetInstance().TradeMainWindow;
            if (tradeMainWindow != null)
            {
                tradeMainWindow.StateChanged += OnWindowStateChanged;
            }
            Loaded -= BarLoaded;
            // The embed button exists only in add-in mode. If embed was already on, a default
            // start sends the embed request, while other start types only force the Full layout
            // without contacting the host.
            if (ApiController.Instance.productType == ProductType.AddIn)
            {
                _embedButton.Visibility = Visibility.Visible;
                if (AppManager.GetInstance().Embed)
                {
                    if (UserManger.Current.CurrentStartType == StartType.Default)
                    {
                        this.SetEmbed();
                    }
                    else
                    {
                        if (UserManger.Current.TraderLayoutIndex != (int)TradeLayoutType.Full)
                        {
                            UserManger.Current.TraderLayoutIndex = (int)TradeLayoutType.Full;
                            this.UpdateTitleInfoView(TradeLayoutType.Full);
                        }
                    }
                }
            }
            this.ShowAutoStopTip();
        }

        /// <summary>
        /// Handles host messages while the main trade caller is valid; only message type 300 is
        /// processed. "True" means the trade view is now embedded, any other text means it was
        /// restored, and both branches clear IsEmbeding at the end.
        /// </summary>
        public void Provider_OnReceivePrivotecMsg(MsgType msgType, string msg)
        {
            if (!TradeCallerManager.Main.IsValid)
            {
                return;
            }
            if ((int)msgType == 300)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The embed hotkey text is read once so both branches can put it into the
                    // embed button tooltip.
                    var embedShortkeyName = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable)?.SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.EmbedIntoQuote)?.GlobalHotKeyValue;
                    if (msg.Equals("True"))
                    {
                        // While embedded the host's main window becomes the parent for dialogs
                        // opened from the bar.
                        AppManager.GetInstance().ParentWindow = Application.Current.MainWindow;
                        if (!AppManager.GetInstance().Embed)
                        {
                            AppManager.GetInstance().Embed = true;
                        }

                        // Focus is given back to the first text box in the trade widget that still
                        // reports focus, which keeps typing going to the same field after
                        // embedding.
                        IEnumerable<TextBox> textBox = Flight.Sdk.FlightHelpers.Find_logic_children<TextBox>(AppManager.GetInstance().TradeMainWidget)?.Where(r => r.IsFocused);
                        if (textBox != null && textBox.Any())
                        {
                            textBox.First().Focus();
                        }
                        // Window buttons and the layout button are hidden while embedded, since
                        // the host window owns those roles.
                        this._gp.Visibility = Visibility.Collapsed;
                        this._minimizeButton.Visibility = Visibility.Collapsed;
                        this._btnLayout.Visibility = Visibility.Collapsed;
                        this._embedButton.ToolTip = $"还原显示{embedShortkeyName}";
                    }
                    else
                    {
                        if (AppManager.GetInstance().Embed)
                        {
                            AppManager.GetInstance().Embed = false;
                        }
                        if (AppManager.GetInstance().TradeMainWindow != null)
                        {
                            (AppManager.GetInstance().TradeMainWindow as TradeMainWindow)?.AddTradeMainWidget();
                            AppManager.GetInstance().TradeMainWindow.UpdateLayout();
                            AppManager.GetInstance().ParentWindow = AppManager.GetInstance().TradeMainWindow;
                            // Raising the height by one and lowering it again makes the window go
                            // through a resize pass after the widget is reattached.
                            AppManager.GetInstance().TradeMainWindow.Height += 1;
                            AppManager.GetInstance().TradeMainWindow.Height -= 1;
                        }

                        this._gp.Visibility = Visibility.Visible;
                        this._minimizeButton.Visibility = Visibility.Visible;
                        this._btnLayout.Visibility = Visibility.Visible;
                        this._embedButton.ToolTip = $"嵌入行情端显示{embedShortkeyName}";
                    }
                    // The parent window chosen above is activated, so the trade view ends up in
                    // front in both cases.
                    AppManager.GetInstance().ParentWindow?.Activate();
                    AppManager.GetInstance().IsEmbeding = false;
                }));
            }
        }

        /// <summary>
        /// When the trade window is minimized, the button group moves to the left, the title label
        /// shrinks to 60, and the minimize button shows the restore icon; restoring reverses all
        /// three, with NaN returning the label to automatic width.
        /// </summary>
        private void OnWindowStateChanged(object obj, EventArgs e)
        {
            TradeWindow tradeMainWindow = AppManager.GetInstance().TradeMainWindow as TradeWindow;
            if (tradeMainWindow != null)
            {
                if (tradeMainWindow.WindowState == WindowState.Minimized)
                {
                    DockPanel.SetDock(_gp, Dock.Left);
                    lblNameInfo.Width = 60;
                    this._gp.MinimizeButton.SetContentIcon(FlightSystemButton.RestoreIconKey);
                }
                else
                {
                    DockPanel.SetDock(_gp, Dock.Right);
                    lblNameInfo.Width = double.NaN;
                    this._gp.MinimizeButton.SetContentIcon(FlightSystemButton.MinimizeIconKey);
                }
            }
        }

        private static ImageSource CreateIconImageSource()
        {
            // Converts the shared icon handle into a bitmap source at its native size.
            return Imaging.CreateBitmapSourceFromHIcon(AppIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Each layout menu item carries its TradeLayoutType in Tag; OnChangeTradeLayout and the
        /// menu's Opened handler read it back.
        /// </summary>
        private MenuItem MakeMenu(TradeLayoutType layoutType)
        {
            MenuItem menuItem = new MenuItem()
            {
                Focusable = false,
                Height = 30,
                Tag = layoutType
            };
            menuItem.Click += this.OnChangeTradeLayout;
            return menuItem;
        }

        /// <summary>
        /// Persists the chosen layout as an index and updates label visibility; clicks from
        /// anything other than a MenuItem are ignored.
        /// </summary>
        private void OnChangeTradeLayout(object obj, EventArgs e)
        {
            if (!(obj is MenuItem menuItem))
            {
                return;
            }
            TradeLayoutType tag = (TradeLayoutType)menuItem.Tag;
            UserManger.Current.TraderLayoutIndex = (int)tag;
            this.UpdateTitleInfoView(tag);
        }

        /// <summary>
        /// QuoteTrade hides the title and usage rate but keeps balance and available funds;
        /// TradeOnly keeps only the balance; every other layout shows everything. The balance label
        /// and eye icon are visible in all three cases.
        /// </summary>
        private void UpdateTitleInfoView(TradeLayoutType layoutType)
        {
            if (layoutType == TradeLayoutType.QuoteTrade)
            {
                this.lblNameInfo.Visibility = Visibility.Collapsed;
                this.lblAvailable.Visibility = Visibility.Visible;
                this.lblUserRate.Visibility = Visibility.Collapsed;
                this.lblAvailableSeperator.Visibility = Visibility.Collapsed;
                this.lblBalanceSeperator.Visibility = Visibility.Visible;
                return;
            }
            if (layoutType == TradeLayoutType.TradeOnly)
            {
                this.lblUserRate.Visibility = Visibility.Collapsed;
                this.lblNameInfo.Visibility = Visibility.Collapsed;
                this.lblAvailable.Visibility = Visibility.Collapsed;
                this.lblAvailableSeperator.Visibility = Visibility.Collapsed;
                this.lblBalanceSeperator.Visibility = Visibility.Collapsed;
                return;
            }
            this.lblUserRate.Visibility = Visibility.Visible;
            this.lblNameInfo.Visibility = Visibility.Visible;
            this.lblAvailable.Visibility = Visibility.Visible;
            this.lblAvailableSeperator.Visibility = Visibility.Visible;
            this.lblBalanceSeperator.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds the four layout entries in a fixed order, each with an icon and a caption as its
        /// header.
        /// </summary>
        private void Init_menu()
        {
            MenuItem defaultMenu = this.MakeMenu(TradeLayoutType.Default);
            MenuItem quoteTradeMenu = this.MakeMenu(TradeLayoutType.QuoteTrade);
            MenuItem fullMenu = this.MakeMenu(TradeLayoutType.Full);
            MenuItem tradeMenu = this.MakeMenu(TradeLayoutType.TradeOnly);

            DockPanel defaultMenuItem = this.MakeUserMenuItem("默认", "DrawingGroup.Trader.layout.default");
            DockPanel quoteTradeMenuItem = this.MakeUserMenuItem("盘口+下单", "DrawingGroup.Trader.layout.briefandtrade");
            DockPanel fullMenuItem = this.MakeUserMenuItem("盘口+下单+持仓", "DrawingGroup.Trader.layout.full");
            DockPanel tradeOnlyMenu = this.MakeUserMenuItem("仅下单", "DrawingGroup.Trader.layout.onlytrade");

            defaultMenu.Header = defaultMenuItem;
            quoteTradeMenu.Header = quoteTradeMenuItem;
            fullMenu.Header = fullMenuItem;
            tradeMenu.Header = tradeOnlyMenu;

            this.layout_menu.Items.Add(defaultMenu);
            this.layout_menu.Items.Add(quoteTradeMenu);
            this.layout_menu.Items.Add(fullMenu);
            this.layout_menu.Items.Add(tradeMenu);

            // Each time the menu opens, exactly the entry whose Tag matches the saved layout index
            // is checked and all others are cleared, so the check mark follows changes made
            // elsewhere, such as the forced Full layout when embedding.
            this.layout_menu.Opened += (sender, e) =>
            {
                int index = UserManger.Current.TraderLayoutIndex;
                foreach (MenuItem item in this.layout_menu.Items)
                {
                    if (item != null && ((item.Tag is TradeLayoutType) && (int)item.Tag == index))
                    {
                        item.IsChecked = true;
                    }
                    else if (item != null)
                    {
                        item.IsChecked = false;
                    }
                }
            };
        }

        /// <summary>
        /// Clears the window content when it has a caption bar, then unhooks itself from Loaded so
        /// it runs once.
        /// </summary>
        private void WindowTipClosed(object obj, EventArgs e)
        {
            TradeWindow tradeWindow = obj as TradeWindow;
            if (tradeWindow.CaptionBar != null)
            {
                tradeWindow.Content = null;
            }
            tradeWindow.Loaded -= this.WindowTipClosed;
        }

        /// <summary>
        /// Sets the transfer window's caption and title and hides its maximize and minimize
        /// buttons, then unhooks itself from Loaded so it runs once.
        /// </summary>
        private void WindowTipLoaded(object obj, EventArgs e)
        {
            TradeWindow tradeWindow = obj as TradeWindow;
            if (tradeWindow.CaptionBar != null)
            {
                tradeWindow.SetTitleContent("国内期货账户转账");
                tradeWindow.Title = "国内期货账户转账";
                tradeWindow.MaximizeButton.Visibility = Visibility.Collapsed;
                tradeWindow.MinimizeButton.Visibility = Visibility.Collapsed;
            }
            tradeWindow.Loaded -= this.WindowTipLoaded;
        }

        /// <summary>
        /// Only one transfer window is kept: an already open one is activated; otherwise a new one
        /// is created for the main broker account, owned by the current parent window, and a Cbas
        /// action is sent.
        /// </summary>
        private void ShowCapitalWindow(object obj, EventArgs e)
        {
            var capitalWindow = AppManager.GetInstance().GetOpenedWin<TranferAccountWindow>();
            if (capitalWindow == null)
            {
                CbasControl.SendActionAnywhere(87, "Product.FutureTrade", CbasKeyInput.NoneKey, CbasMouseInput.LeftButtonDown, CbasBurying.Default, null, "银期转账", "标题栏");
                capitalWindow = new TranferAccountWindow(AppManager.GetInstance().ParentWindow, TradeCallerManager.Main?.BrokerAccount);
                capitalWindow.Show();
            }
            else
            {
                capitalWindow.Activate();
            }
        }

        /// <summary>
        /// Clicking clears the button's red point even when the mouse-order item has not been used
        /// yet.
        /// </summary>
        private void OpenTradeWindow(object obj, System.EventArgs e)
        {
            this._keyBoardOrderButton.RedPointVisibility = Visibility.Hidden;
            if (this._expandMenu == null)
            {
                this._expandMenu = this.CreateMenu();
            }
            this._expandMenu.PlacementTarget = this._keyBoardOrderButton;
            this._expandMenu.Placement = PlacementMode.Bottom;
            this._expandMenu.IsOpen = true;
        }

        /// <summary>
        /// Asks the asset center for fresh data tagged "RefreshBar"; the new values reach the
        /// labels through OnAssetInfoChanged, and the Cbas action is sent after the request
        /// finishes.
        /// </summary>
        private async void RefreshBarData(object obj, System.EventArgs e)
        {
            await DataCenterManger.AssestCenter.Request(TradeCallerManager.Main?.BrokerAccount, "RefreshBar", false);
            CbasControl.SendActionAnywhere(6, "Product.FutureTrade", CbasKeyInput.NoneKey, CbasMouseInput.LeftButtonDown, CbasBurying.Default, null, "刷新", "标题栏");
        }

        /// <summary>
        /// Account button whose click builds the account menu.
        /// </summary>
        private FlightTransparentButton GetAccountButton()
        {
            var accountIcon = new PrivotecIcon("DrawingGroup.TradeAccount")
            {
                Width = 16,
            };
            var button = new FlightTransparentButton()
            {
                Content = accountIcon,
                Width = 24,
                ToolTip = "账户"
            };
            button.Click += this.OnBtnAccountClick;
            return button;
        }

        /// <summary>
        /// The menu is rebuilt on each click. The analysis item appears only once the async switch
        /// check has enabled it, and its NEW badge is shown a single time because the flag is saved
        /// as "false" as soon as the badge is built.
        /// </summary>
        private void OnBtnAccountClick(object sender, RoutedEventArgs e)
        {
            var menu = new ContextMenu();

            (sender as FlightTransparentButton).RedPointVisibility = Visibility.Collapsed;

            // 账户分析
            var menuitemAccount = new MenuItem();
            string accountRed = AccountAnalyzeConfig.Instance.GetValue("SHOWREDPOINT");
            var textblock = new TextBlock { Text = "账户分析"};
            if (_hasAccountAnalyze)
            {
                if (accountRed == "true")
                {
                    var stackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    var border = new Border()
                    {
                        CornerRadius = new CornerRadius(1),
                        Margin = new Thickness(5, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                    };
                    border.SetBackgroundKey(BrushKeys.Red6);
                    var newTB = new TextBlock()
                    {
                        Text = "NEW",
                        FontSize = 10,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                    };
                    newTB.SetForegroundKey(BrushKeys.Gray10);
                    border.Child = newTB;
                    stackPanel.Children.Add(textblock);
                    stackPanel.Children.Add(border);
                    menuitemAccount.Header = stackPanel;
                    AccountAnalyzeConfig.Instance.SetValue("SHOWREDPOINT", "false");
                }
                else
                {
                    menuitemAccount.Header = textblock;
                }
                menuitemAccount.Click += this.OpenAccountAnalyze;
                menu.Items.Add(menuitemAccount);
            }

            // The bank transfer item is always present, whatever the analysis state.
            var menuitemTranfer = new MenuItem { Header = "银期转账" };
            menuitemTranfer.Click += ShowCapitalWindow;
            menu.Items.Add(menuitemTranfer);
            menu.PlacementTarget = sender as FlightTransparentButton;
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Asks the server whether account analysis is enabled for the main account; when it is,
        /// the account button shows a red point until the menu is first opened, but only if the
        /// saved flag is still "true".
        /// </summary>
        private async Task InitAccountAnalyzeSwitch()
        {
            if (await AccountAnalyzeWebHelper.HandleAccountAnalyzeSwitch(TradeCallerManager.Main.BrokerAccount))
            {
                _hasAccountAnalyze = true;
                if (AccountAnalyzeConfig.Instance.GetValue("SHOWREDPOINT") == "true")
                {
                    _btnAccount.RedPointVisibility = Visibility.Visible;
                }
            }
        }

        private void OpenAccountAnalyze(object sender, RoutedEventArgs e)
        {
            // Opens the account analysis window for the main broker account, then sends the Cbas
            // action.
            AccountAnalyzeWindow.ShowAccountAnalyzeWindow(TradeCallerManager.Main.BrokerAccount, null);

            CbasCenter.SendCbas(119, FKeyInput.KeyDown, FMouseInput.None, "账户分析", "点击");
        }

        private void ShowSetPage(object obj, System.EventArgs e)
        {
            // Opens the basic settings page and dismisses the auto stop tip, which also stops it
            // from appearing again.
            SettingPageWindow.GetInstance(TradeCallerManager.Main.BrokerAccount).GotoPage(null, SettingType.Basic);
            this.CloseAutoStopTip();

            CbasControl.SendActionAnywhere(4, "Product.FutureTrade", CbasKeyInput.NoneKey, CbasMouseInput.LeftButtonDown, CbasBurying.Default, null, "设置", "标题栏");
        }

        /// <summary>
        /// Builds a menu header from an icon resource key; hover changes are turned off so the icon
        /// stays the same when the item is highlighted.
        /// </summary>
        private DockPanel MakeUserMenuItem(string header, string PrivotecIconKey)
        {
            PrivotecIcon icon = new PrivotecIcon(PrivotecIconKey) { IsEnableHoverChange = false };
            return this.MakeUserMenuItem(header, icon);
        }

        /// <summary>
        /// Lays out the icon followed by the caption in a horizontal row inside a DockPanel.
        /// </summary>
        private DockPanel MakeUserMenuItem(string header, FrameworkElement icon)
        {
            DockPanel dockPanel = new DockPanel()
            {
                VerticalAlignment = VerticalAlignment.Center,
                LastChildFill = true
            };
            StackPanel headerPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            Label itemLabel = new Label()
            {
                Content = new TextBlock() { Text = header },
                Padding = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center
            };
            headerPanel.Children.Add(icon);
            headerPanel.Children.Add(itemLabel);
            dockPanel.Children.Add(headerPanel);
            return dockPanel;
        }

        /// <summary>
        /// Read from AppManager on each access, so it reflects the current trade window or null
        /// when there is none.
        /// </summary>
        private Privotec.CompositeControl.TradeWindow tradeMainWindow
        {
            get
            {
                return AppManager.GetInstance().TradeMainWindow as Privotec.CompositeControl.TradeWindow;
            }
        }

        /// <summary>
        /// Drags the trade window by the title bar, except in add-in mode while embedded, where the
        /// host owns the position.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ApiController.Instance.productType == ProductType.AddIn && AppManager.GetInstance().Embed)
            {
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (this.tradeMainWindow == null)
                {
                    return;
                }
                // ResizeMode is saved, set to NoResize for the drag, and restored afterwards;
                // DragMove returns only when the mouse button is released, so the restore runs
                // after the drag ends.
                System.Windows.ResizeMode resizeMode = this.tradeMainWindow.ResizeMode;
                if (this.tradeMainWindow.ResizeMode != ResizeMode.NoResize)
                {
                    this.tradeMainWindow.ResizeMode = ResizeMode.NoResize;
                }
                this.tradeMainWindow.UpdateLayout();
                this.tradeMainWindow.DragMove();
                if (this.tradeMainWindow.ResizeMode != resizeMode)
                {
                    this.tradeMainWindow.ResizeMode = resizeMode;
                }
                this.tradeMainWindow.UpdateLayout();
            }
        }

        /// <summary>
        /// Vertical divider one pixel wide and 16 high, drawn at half opacity with the theme's
        /// neutral data brush.
        /// </summary>
        private Label CreateSeparator()
        {
            var separator = new Label()
            {
                Width = 1,
                Height = 16,
                Margin = new Thickness(7.0, 0.0, 7.0, 2.0),
            };
            separator.SetResourceReference(BackgroundProperty, BrushKeys.DataUnchanged);
            separator.Opacity = 0.5;
            return separator;
        }

        /// <summary>
        /// Requests fresh asset data whenever the bar becomes visible, unless an embed request is
        /// waiting for the host's answer, when visibility changes are part of the switch.
        /// </summary>
        private void OnBarVisibleChanged(object obj, DependencyPropertyChangedEventArgs e)
        {
            if (AppManager.GetInstance().IsEmbeding)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                DataCenterManger.AssestCenter.Request(TradeCallerManager.Main?.BrokerAccount, "OnBarVisibleChanged", false);
            }
        }

        /// <summary>
        /// Detaches from the four shared event sources subscribed in the constructor; without this
        /// they keep calling into the widget.
        /// </summary>
        public void ManualDispose()
        {
            DataCenterManger.AssestCenter.OnAssetInfoChanged -= Instance_OnAssetInfoChanged;
            ConsoleEvents.ChangeHotKeyExplain -= this.UpdateHotKeytoText;
            NotifyCommands.Instance.TradeShortCut -= this.TitleBarShortCut;
            NotifyCommands.Instance.RiskRateChanged -= this.RiskRateChanged;
        }

        private void ShowSetPageForShortCuts()
        {
            ShowSetPage(null, null);
        }

        /// <summary>
        /// Same asset request as the refresh button, but with its own source tag and without a Cbas
        /// action, which TitleBarShortCut sends itself.
        /// </summary>
        private async void RefreshBarDataForShortCuts()
        {
            await DataCenterManger.AssestCenter.Request(TradeCallerManager.Main?.BrokerAccount, "RefreshBarFromShortCuts", false);
        }

        private void LayoutForShortCuts()
        {
            this.layout_menu.IsOpen = true;
        }

        /// <summary>
        /// Shows the auto stop tip only when the main account has the loss-cut or take-profit
        /// condition entry and the title-bar tip setting is still "true"; the tip is built once and
        /// reused.
        /// </summary>
        private void ShowAutoStopTip()
        {
            List<ConditionEntry> list;
            if (ConditionHelper.CondiOrderEntryList.TryGetValue(TradeCallerManager.Main.BrokerAccount, out list) &&
                (list.Contains(ConditionEntry.OliveLosscut) || list.Contains(ConditionEntry.OliveTakeProfit)))
            {
                if (SettingManager.Instance.GetValue("AutoStopTipShowTitleBar", "true", true) != "true")
                {
                    return;
                }

                if (this._gridAutoStopTip == null)
                {
                    var sp = new StackPanel() { Orientation = Orientation.Horizontal };
                    var tb = new TextBlock() { Text = "自动止损止盈功能上线了" };
                    tb.SetForegroundKey(BrushKeys.Gray9);
                    tb.SetFontSizeKey(FontKeys.Small);
                    var close = new PrivotecIcon("DrawingGroup.CloseBtn") { SizePattern = IconSizePattern.Icon12px, Cursor = Cursors.Hand, Margin = new Thickness(5, 0, 0, 0) };
                    close.MouseLeftButtonDown += this.OnLeftButtonDown;
                    sp.Children.Add(tb);
                    sp.Children.Add(close);
                    // The tip container is given a width of 190, the figure the margin calculation
                    // below relies on.
                    this._gridAutoStopTip = new HornTipContainer(sp, 190, new Thickness(155, 0, 0, 0)) { Visibility = Visibility.Collapsed };
                    // The tip is added to the parent Grid rather than the bar, so it can draw
                    // below the bar; the maximum Z index keeps it above the other children.
                    var grid = this.Parent as Grid;
                    int rowCount = grid.RowDefinitions.Count;
                    int rowIndex = grid.RowDefinitions.Count;
                    grid.AddChild(this._gridAutoStopTip, 0, rowIndex, 0, rowCount);
                    Panel.SetZIndex(this._gridAutoStopTip, Int32.MaxValue);
                }

                // Positioning is queued at ApplicationIdle so layout has finished and the settings
                // button's position relative to the grid is known.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var grid = this.Parent as Grid;
                    var distanceToTitleBar = this._settingbutton.TranslatePoint(new System.Windows.Point(0, 0), grid);
                    this._gridAutoStopTip.Visibility = Visibility.Visible;
                    // The left margin is the button's X minus 150 (190 minus 25 minus 15); for a
                    // button at X = 800 the tip starts at 650 and sits 30 below the grid top.
                    this._gridAutoStopTip.Margin = new Thickness(distanceToTitleBar.X - (190 - 25 - 15), 30, 0, 0);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        private void OnLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.CloseAutoStopTip();
        }

        /// <summary>
        /// Hides the tip and saves the setting as "false", so later ShowAutoStopTip calls return
        /// early; it does nothing if the tip was never created.
        /// </summary>
        private void CloseAutoStopTip()
        {
            if (this._gridAutoStopTip == null)
            {
                return;
            }
            this._gridAutoStopTip.Visibility = Visibility.Collapsed;
            SettingManager.Instance.SetValue("AutoStopTipShowTitleBar", "false");
        }

        /// <summary>
        /// Computes usage as one minus available over balance; with 25000 available out of 100000
        /// this gives 0.75, formatted by "P" as 75.00 with a culture-dependent percent sign. The
        /// asset is cached so a change of risk settings can recompute everything.
        /// </summary>
        private void UpdateTitleBarAccountInfo(AssetInfo asset)
        {
            assetInfo = asset;
            var userRate = 1 - Flight.Base.Extension.Divide(asset.Available, asset.CurrentBalance);
            _totalProfit = Math.Floor(asset.CurrentBalance); 
            _available = Math.Floor(asset.Available); 
            _usageRate = userRate.ToString("P");
            if (IsAssetCanSee)
            {
                lblBalance.Content = $"权益: {_totalProfit}";
                lblAvailable.Content = $"可用资金: {_available}";
                lblUserRate.Content = $"资金使用率: {_usageRate}";
            }
            UpdateUserRateLableColor();
        }

        /// <summary>
        /// Last asset received for the main account; RiskRateChanged uses it to recompute the
        /// labels and colour.
        /// </summary>
        AssetInfo assetInfo;

        /// <summary>
        /// Stores the pushed risk settings, which then take precedence over the saved values, and
        /// recolours straight away when asset data is already known.
        /// </summary>
        private void RiskRateChanged(bool tipRiskRate, string riskvalue)
        {
            this._tipRiskRate = tipRiskRate;
            this._riskvalue = riskvalue;
            if (assetInfo != null)
            {
                UpdateTitleBarAccountInfo(assetInfo);
            }
        }
        /// <summary>
        /// 主题色切换事件
        /// </summary>
        public void HandleThemeColorChanged()
        {
            // The foreground is set from Theme.Brushes at the time of assignment rather than by
            // resource reference, so it must be reapplied when the theme changes.
            UpdateUserRateLableColor();
        }

        /// <summary>
        /// Toggles masking and swaps the eye icon; the cached rounded values are written back when
        /// unmasking, so no new request is needed.
        /// </summary>
        private void OnIconSeeMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Label)) { return; }
            IsAssetCanSee = !IsAssetCanSee;
            lblIconSee.Content = IsAssetCanSee == true ? icon_see : icon_unsee;
            if (IsAssetCanSee)
            {
                lblBalance.Content = $"权益: {_totalProfit}";
                lblAvailable.Content = $"可用资金: {_available}";
                lblUserRate.Content = $"资金使用率: {_usageRate}";
            }
            else
            {
                lblBalance.Content = $"权益: {"*****"}";
                lblAvailable.Content = $"可用资金: {"*****"}";
                lblUserRate.Content = $"资金使用率: {"****"}";
            };
            UpdateUserRateLableColor();
        }

        /// <summary>
        /// Null until it is pushed by RiskRateChanged or loaded once from settings in
        /// UpdateUserRateLableColor.
        /// </summary>
        bool? _tipRiskRate = null;

        /// <summary>
        /// Risk limit as text, compared in the same percent units as the formatted usage rate.
        /// </summary>
        string _riskvalue = null;

        /// <summary>
        /// Colours the usage rate red when the warning is enabled and the rate reaches the limit;
        /// for example 75.00 against a limit of 80 stays on the normal brush, while 82.50 turns
        /// red.
        /// </summary>
        private void UpdateUserRateLableColor()
        {
            if (_usageRate == null)
            {
                return;
            }

            // Values pushed by RiskRateChanged are kept; settings are read only to fill values
            // that are still null.
            if (_tipRiskRate == null)
            {
                _tipRiskRate = SettingManager.Instance.GetValue("Security-TipRiskRate", "true", true) == "true";
            }
            if (_riskvalue == null)
            {
                _riskvalue = SettingManager.Instance.GetValue("Security-RiskRateLimit", "true", true);
            }

            if (_tipRiskRate.Value)
            {
                // The percent sign is stripped and the rest parsed as a number; if either the rate
                // or the limit fails to parse, the normal brush is used.
                if (double.TryParse(_usageRate.Replace("%", ""), out double userRate) && double.TryParse(_riskvalue, out double value) && userRate >= value)
                {
                    lblUserRate.Foreground = Theme.Brushes[BrushKeys.Red6];
                }
                else
                {
                    lblUserRate.Foreground = Theme.Brushes[BrushKeys.C2];
                }
            }
            else
            {
                lblUserRate.Foreground = Theme.Brushes[BrushKeys.C2];
            }
        }

        // 账户是否开通账户分析
        private bool _hasAccountAnalyze;

        private Privotec.UI.Controls.FlightTransparentButton _embedButton;

        private FlightTransparentButton _btnLayout;

        private FlightTransparentButton _settingbutton;

        private FlightTransparentButton _refreshbutton;

        private FlightTransparentButton _keyBoardOrderButton;

        private FlightTransparentButton _btnAccount;

        /// <summary>
        /// Standalone minimize button that replaces the group's hidden one and runs
        /// MinimizeButton_Click.
        /// </summary>
        private FlightSystemButton _minimizeButton = new FlightSystemButton() { ButtonType = FlightSystemButtonType.Minimize };

        /// <summary>
        /// System button group holding the close button, the only visible button in it; it is moved
        /// left when the trade window is minimized and hidden while embedded.
        /// </summary>
        private FlightSystemButtonGroup _gp = new FlightSystemButtonGroup();

        /// <summary>
        /// Placeholder so the gesture text can be set before CreateMenu creates the real item.
        /// </summary>
        private MenuItem _keyBoradOrderMenuItem = new MenuItem();

        private NewMenuItem _mousOrderMenuItem = new NewMenuItem();

        private Grid _gridAutoStopTip;

        /// <summary>
        /// Layout menu filled by Init_menu, opened from the layout button or the layout hotkey.
        /// </summary>
        private ContextMenu layout_menu = new ContextMenu();

        // 是否是第一次显示
        private bool _isFirst;
    }
}
