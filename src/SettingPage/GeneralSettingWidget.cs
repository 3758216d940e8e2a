/*
 * Builds the general trade settings page: a vertical stack of check boxes, each tied to a
 * SettingManager key, followed by an AutoOpenClose control for choosing between three-key and
 * two-key ordering. Most boxes come from SettingHelpers.CreateSettingCheckBox. The position-list
 * split box is wired by hand, so toggling it also writes its key, sends a Cbas event and raises a
 * NotifyCommands notification. The double-click confirmation box is resynced from its stored value
 * when it becomes visible and when NotifyCommands reports TradeSettingsChanged for its key.
 * AutoOpenClose stores the chosen mode under ConfigureKeys.AutoOpenClose, broadcasts it through
 * TradeTypeChanged, and follows TradeTypeChanged raised elsewhere.
 */
using Flight.Sdk;
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
namespace Flight.FutureTrader.SettingPage
{
    public class GeneralSettingWidget : Controls.Widget
    {
        public GeneralSettingWidget()
        {
            // Uses the application's resource dictionary, so the brush and font keys set on this
            // widget and its children are looked up there.
            Resources = Application.Current.Resources;
            this.SetFontSizeKey(Hevo.UI.FontKeys.Small);
            InitMain();
            // stackMain is already filled here: field initializers ran before this constructor
            // body, and InitMain added every child.
            Content = stackMain;
            // The TradeSettingsChanged subscription lives only between Loaded and Unloaded, so a
            // widget taken out of the tree no longer holds a handler on the NotifyCommands
            // singleton.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void InitMain()
        {
            this.SetBackgroundKey(Hevo.UI.BrushKeys.F1);
            // Only this box, the first one added to the stack, has a zero top margin; every later
            // item sits 16 pixels below the previous one. Its key is a literal string rather than
            // a ConfigureKeys member.
            cbTradeVoice = Sdk.SettingHelpers.CreateSettingCheckBox("交易声音提示", new Thickness(0, 0, 0, 0), "Basic-SoundNotify");
            cbWinPos = Sdk.SettingHelpers.CreateSettingCheckBox("下单窗口位置记忆", new Thickness(0, 16, 0, 0), Sdk.ConfigureKeys.OrderWinPosition);
            cbClickMaxNum = Sdk.SettingHelpers.CreateSettingCheckBox("点击最大手数填单", new Thickness(0, 16, 0, 0), Sdk.ConfigureKeys.ClickMaxNum);
            cbOrder = Sdk.SettingHelpers.CreateSettingCheckBox("盘口点价下单", new Thickness(0, 16, 0, 0), Sdk.ConfigureKeys.PlaceAnOrder);
            cbEnOp = Sdk.SettingHelpers.CreateSettingCheckBox("双击持仓和挂单列表的操作确认", new Thickness(0, 16, 0, 0), Sdk.ConfigureKeys.DoubleCllickOp);
            cbSuccessWindowTip = Sdk.SettingHelpers.CreateSettingCheckBox("交易弹窗提示(右下角)", new Thickness(0, 16, 0, 0), Sdk.ConfigureKeys.SuccessWindowTip, "SuccessWindowTip");
            cbSwitchTrade = Sdk.SettingHelpers.CreateSettingCheckBox("切换期货/标准套利/期权交易弹窗确认", new Thickness(0, 16, 0, 0), Sdk.ConfigureKeys.SwitchTradeWarn);
            cbLinkCode = Sdk.SettingHelpers.CreateSettingCheckBox("行情交易合约联动", new Thickness(0, 16, 0, 0), Sdk.ConfigureKeys.LinkCode, "IsLinkCode");
            // Unlike the helper-made boxes, this one is wired to CbSeprateLis_Checked, which
            // raises the position-split notification in addition to saving the value.
            cbSeprateLis = new CheckBox()
            {
                Content = "持仓列表多空分列",
                Margin = new Thickness(0, 16, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            // A missing PositionDissection value reads as "true", so the split is on by default,
            // and any stored text other than "true" leaves the box unchecked. IsChecked is set
            // before the handlers are attached, so restoring the value does not write it back or
            // send a Cbas event.
            cbSeprateLis.IsChecked = Sdk.SettingManager.Instance.GetValue(Sdk.ConfigureKeys.PositionDissection, "true") == "true" ? true : false;
            // Checked and Unchecked share one handler, which branches on the box's current
            // IsChecked.
            cbSeprateLis.Checked += CbSeprateLis_Checked;
            cbSeprateLis.Unchecked += CbSeprateLis_Checked;
            stackMain.Children.Add(cbTradeVoice);
            stackMain.Children.Add(cbClickMaxNum);
            stackMain.Children.Add(cbEnOp);
            stackMain.Children.Add(cbSuccessWindowTip);
            // The trade-switch confirmation is offered only when TradeHelper reports option or
            // arbitrage support. Otherwise cbSwitchTrade is created but never added to the page.
            if (TradeHelper.SupportOption() || TradeHelper.SupportArbitrage())
                stackMain.Children.Add(cbSwitchTrade);
            stackMain.Children.Add(cbWinPos);
            stackMain.Children.Add(cbOrder);
            stackMain.Children.Add(cbSeprateLis);
            stackMain.Children.Add(cbLinkCode);
            // AutoOpenClose is the last row and manages its own setting, notifications and
            // subscriptions.
            stackMain.Children.Add(autoOpenClose);

            // Each time the double-click confirmation box becomes visible, it re-reads its stored
            // value and picks up changes made while it was hidden.
            cbEnOp.IsVisibleChanged += CheckBoxDoubleClick_IsVisibleChanged;
        }
        /// <summary>
        /// Writes PositionDissection as "true" or "false" and sends Cbas event 23 or 24 with the
        /// box label and two fixed strings. In either case it then raises
        /// InvokeOnSetPositionDissection, so subscribers learn the value changed.
        /// </summary>
        private void CbSeprateLis_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                SettingManager.Instance.SetValue(ConfigureKeys.PositionDissection, "true");
                CbasCenter.SendCbas(23, FKeyInput.InputCustom, FMouseInput.InputNil, new string[] { (sender as CheckBox).Content.ToString(), "勾选", "设置" });
            }
            else
            {
                SettingManager.Instance.SetValue(ConfigureKeys.PositionDissection, "false");
                CbasCenter.SendCbas(24, FKeyInput.InputCustom, FMouseInput.InputNil, new string[] { (sender as CheckBox).Content.ToString(), "不勾选", "设置" });
            }
            Ths.Sdk.NotifyCommands.Instance.InvokeOnSetPositionDissection();
        }
        /// <summary>
        /// Does nothing while AppManager reports IsEmbeding. Only becoming visible refreshes the
        /// box; becoming hidden changes nothing. A missing value counts as "true", as elsewhere on
        /// this page.
        /// </summary>
        private void CheckBoxDoubleClick_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AppManager.GetInstance().IsEmbeding)
                return;
            var checkbox = sender as CheckBox;
            if (checkbox.IsVisible)
            {
                checkbox.IsChecked = Sdk.SettingManager.Instance.GetValue(Sdk.ConfigureKeys.DoubleCllickOp, "true") == "true" ? true : false;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Ths.Sdk.NotifyCommands.Instance.TradeSettingsChanged += OnTradeSettingsChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Ths.Sdk.NotifyCommands.Instance.TradeSettingsChanged -= OnTradeSettingsChanged;
        }

        /// <summary>
        /// TradeSettingsChanged carries the key that changed, and only DoubleCllickOp is handled.
        /// string.Equals here is ordinal and case-sensitive, so a key that differs only in case is
        /// ignored.
        /// </summary>
        void OnTradeSettingsChanged(string arg1)
        {
            if (string.Equals(arg1, Sdk.ConfigureKeys.DoubleCllickOp))
                cbEnOp.IsChecked = Sdk.SettingManager.Instance.GetValue(Sdk.ConfigureKeys.DoubleCllickOp, "true") == "true" ? true : false;
        }

        /// <summary>
        /// Assigned in InitMain, which the constructor calls before anything reads them.
        /// </summary>
        CheckBox cbTradeVoice, cbWinPos, cbClickMaxNum, cbOrder;
        CheckBox cbEnOp;
        CheckBox cbSuccessWindowTip;
        CheckBox cbSwitchTrade, cbSeprateLis;
        CheckBox cbLinkCode;
        /// <summary>
        /// Field initializers run before the constructor body, so both objects exist by the time
        /// InitMain adds rows to stackMain.
        /// </summary>
        AutoOpenClose autoOpenClose = new AutoOpenClose();
        StackPanel stackMain = new StackPanel()
        {
            Orientation = Orientation.Vertical,
            Margin = new Thickness(24, 24, 0, 0),
        };
    }

    /// <summary>
    /// A radio pair sets the order-entry mode. threeKey stores "false" and twoKey stores "true"
    /// under ConfigureKeys.AutoOpenClose, and each choice is broadcast as TradeType.None or
    /// TradeType.Basis. The help icon beside twoKey opens a popup describing two-key ordering.
    /// </summary>
    public class AutoOpenClose : UserControl, IDisposable
    {
        public AutoOpenClose()
        {
            // The comparison is case-insensitive and a missing value counts as "true", so two-key
            // is the default; any other stored text selects three-key. The radio is checked before
            // InitMain attaches the Checked handlers, so restoring the saved mode writes no
            // setting, raises no TradeTypeChanged and sends no Cbas event.
            if (string.Equals(Sdk.SettingManager.Instance.GetValue(Sdk.ConfigureKeys.AutoOpenClose, "true"), "true", StringComparison.OrdinalIgnoreCase))
            {
                twoKey.IsChecked = true;
            }
            else
            {
                threeKey.IsChecked = true;
            }

            InitMain();
            Content = gridMain;
            // The trade-type subscription lives only between Loaded and Unloaded, so a control
            // removed from the tree never holds a handler on the singleton.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps at most one subscription if Loaded is raised again.
            Ths.Sdk.NotifyCommands.Instance.TradeTypeChanged -= OnTradeTypeChanged;
            Ths.Sdk.NotifyCommands.Instance.TradeTypeChanged += OnTradeTypeChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Ths.Sdk.NotifyCommands.Instance.TradeTypeChanged -= OnTradeTypeChanged;
        }

        private void InitMain()
        {
            // Adds a fixed 45-pixel row and an auto-sized row to gridMain.
            gridMain.AddRows(new GridLength(45, GridUnitType.Pixel), new GridLength(1, GridUnitType.Auto));
            var textBlock = new TextBlock()
            {
                Text = "下单持仓方式：",
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            textBlock.SetForegroundKey(Hevo.UI.BrushKeys.DataUnchanged);
            var stackBtn = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };
            // Handlers are attached only now, after the constructor has applied the saved
            // selection.
            threeKey.Checked += OnThreekeyChecked;
            twoKey.Checked += OnTwokeyChecked;
            var twoKeyAsk = new Hevo.UI.Controls.HevoIcon("DrawingGroup.BlueAsk")
            {
                Width = 12,
                Margin = new Thickness(3, 0, 0, 5),
                VerticalAlignment = VerticalAlignment.Center,
            };
            twoKeyAsk.MouseLeftButtonUp += OnTwoKeyAskMouseUp;
            // twoKey and its help icon share dpTwoKey, which is also the help popup's
            // PlacementTarget.
            dpTwoKey.AddChildFLight(twoKey, Dock.Left);
            dpTwoKey.AddChildFLight(twoKeyAsk, Dock.Left);
            stackBtn.Children.Add(threeKey);
            stackBtn.Children.Add(dpTwoKey);
            gridMain.AddChildFLight(textBlock, 0, 0, 1, 1);
            gridMain.AddChildFLight(stackBtn, 0, 1, 1, 1);
        }

        /// <summary>
        /// Follows mode changes raised elsewhere; this class's own broadcasts pass fromSelf true
        /// and are ignored. None selects threeKey, Basis selects twoKey, and any other TradeType is
        /// ignored. Selecting a radio here runs its Checked handler, which saves the setting and
        /// rebroadcasts with fromSelf true.
        /// </summary>
        private void OnTradeTypeChanged(Base.TradeType tradeType, bool fromSelf)
        {
            if (fromSelf)
                return;
            if (tradeType == Base.TradeType.None)
            {
                // An already selected radio is left alone, so no Checked handler runs and nothing
                // is rebroadcast.
                if (threeKey.IsChecked == true)
                    return;
                threeKey.IsChecked = true;
            }
            else if (tradeType == Base.TradeType.Basis)
            {
                if (twoKey.IsChecked == true)
                    return;
                twoKey.IsChecked = true;
            }
        }

        /// <summary>
        /// Checking one radio clears the other through the shared GroupName, so only the newly
        /// checked button's handler runs. The setting is saved before TradeTypeChanged is raised,
        /// so any handler that reads AutoOpenClose already sees the new value.
        /// </summary>
        private void OnThreekeyChecked(object sender, RoutedEventArgs e)
        {
            Sdk.SettingManager.Instance.SetValue(Sdk.ConfigureKeys.AutoOpenClose, "false");
            Ths.Sdk.NotifyCommands.Instance.InvokeTradeTypeChanged(Base.TradeType.None, true);
            Sdk.CbasCenter.SendCbas(97, FKeyInput.InputCustom, FMouseInput.InputNil, new string[] { "下单方式切换为三键下单" });
        }

        private void OnTwokeyChecked(object sender, RoutedEventArgs e)
        {
            Sdk.SettingManager.Instance.SetValue(Sdk.ConfigureKeys.AutoOpenClose, "true");
            Ths.Sdk.NotifyCommands.Instance.InvokeTradeTypeChanged(Base.TradeType.Basis, true);
            Sdk.CbasCenter.SendCbas(97, FKeyInput.InputCustom, FMouseInput.InputNil, new string[] { "下单方式切换为两键下单" });
        }

        /// <summary>
        /// Only one popup exists at a time: a click while popupTwoKey is set is ignored. StaysOpen
        /// false closes the popup on an outside click, and the Closed handler clears the field, so
        /// the next click builds a new popup with fresh content.
        /// </summary>
        private void OnTwoKeyAskMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (popupTwoKey != null)
                return;
            popupTwoKey = new Popup()
            {
                Width = 317,
                Height = 181,
                Placement = PlacementMode.Mouse,
                PlacementTarget = dpTwoKey,
                StaysOpen = false,
            };
            popupTwoKey.Child = MakeTwoKeyAskContent();
            popupTwoKey.Closed += (sender1, e1) =>
            {
                if (popupTwoKey == null)
                    return;
                if (popupTwoKey.IsOpen)
                    popupTwoKey.IsOpen = false;
                popupTwoKey = null;
            };
            popupTwoKey.IsOpen = true;
        }

        /// <summary>
        /// Builds the popup body: a bordered panel with sample buy and sell buttons on top and the
        /// two-key rules below, each docked to Top in the order added.
        /// </summary>
        private UIElement MakeTwoKeyAskContent()
        {
            var border = new Border()
            {
                BorderThickness = new Thickness(1),
            };
            border.SetBorderBrushKey(Hevo.UI.BrushKeys.L1);
            border.SetBackgroundKey(Hevo.UI.BrushKeys.F1);

            var leftPanel = new DockPanel()
            {
                Margin = new Thickness(16, 12, 0, 0),
            };

            var btnPanel = new DockPanel()
            {
                LastChildFill = false,
            };
            var buyBorder = MakeTradeButton(Controls.TradeButtonType.Buy);
            buyBorder.Height = 60;
            buyBorder.Width = 100;
            var sellBoder = MakeTradeButton(Controls.TradeButtonType.Sell);
            sellBoder.Height = 60;
            sellBoder.Width = 100;
            sellBoder.Margin = new Thickness(20, 0, 0, 0);
            btnPanel.AddChildFLight(buyBorder, Dock.Left);
            btnPanel.AddChildFLight(sellBoder, Dock.Left);

            var textBox = new TextBlock()
            {
                Text = "两键下单，禁止双向持仓，自动分配开仓/平仓",
                Margin = new Thickness(0, 13, 0, 0),
            };
            textBox.SetResourceReference(FontSizeProperty, Hevo.UI.FontKeys.Normal);
            textBox.SetForegroundKey(Hevo.UI.BrushKeys.C1);
            var tip1 = new TextBlock()
            {
                Text = "1.有多头持仓时，点卖出按钮自动平仓。",
                Margin = new Thickness(0, 9, 0, 5),
            };
            var tip2 = new TextBlock()
            {
                Text = "2.有空头持仓时，点买入按钮自动平仓",
                Margin = new Thickness(0, 0, 0, 5),
            };
            var tip3 = new TextBlock()
            {
                Text = "3.有挂单时再次下单，自动撤掉原有挂单",
                Margin = new Thickness(0, 0, 0, 5),
            };
            tip1.SetForegroundKey(Hevo.UI.BrushKeys.C2);
            tip2.SetForegroundKey(Hevo.UI.BrushKeys.C2);
            tip3.SetForegroundKey(Hevo.UI.BrushKeys.C2);

            leftPanel.AddChildFLight(btnPanel, Dock.Top);
            leftPanel.AddChildFLight(textBox, Dock.Top);
            leftPanel.AddChildFLight(tip1, Dock.Top);
            leftPanel.AddChildFLight(tip2, Dock.Top);
            leftPanel.AddChildFLight(tip3, Dock.Top);
            border.Child = leftPanel;
            return border;
        }

        /// <summary>
        /// Draws a non-interactive look-alike of a trade button with a price label, a one-pixel
        /// divider and a caption. Buy uses red brushes and Sell green, with the background at 0.2
        /// opacity of the border colour. Any other TradeButtonType gets a plain border with no
        /// colours or caption.
        /// </summary>
        private Border MakeTradeButton(Controls.TradeButtonType tradeButtonType)
        {
            Border border = new Border() { BorderThickness = new Thickness(1) };
            border.CornerRadius = new CornerRadius(2);
            StackPanel stack = new StackPanel() { Orientation = Orientation.Vertical };
            border.Child = stack;

            ContentControl priceControl = new Label()
            {
                Content = "*****",
                Height = 30,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            stack.Children.Add(priceControl);

            ContentControl lineControl = new Label()
            {
                Height = 1,
                Margin = new Thickness(5, 0, 5, 0),
            };
            stack.Children.Add(lineControl);

            var tbx = new TextBlock()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeights.Bold,
                FontSize = 16,
            };
            tbx.SetResourceReference(ForegroundProperty, Hevo.UI.BrushKeys.C1);
            stack.Children.Add(tbx);

            if (tradeButtonType == Controls.TradeButtonType.Buy)
            {
                border.SetBorderBrushKey(Hevo.UI.BrushKeys.Red4);
                priceControl.SetForegroundKey(Hevo.UI.BrushKeys.DataRise);
                lineControl.SetBackgroundKey(Hevo.UI.BrushKeys.Red4);
                tbx.Text = "买入";
                border.Background = Hevo.UI.Theme.SolidColorBrushes.MakeOpacityBrush(Hevo.UI.BrushKeys.Red4, 0.2);
            }
            else if (tradeButtonType == Controls.TradeButtonType.Sell)
            {
                border.SetBorderBrushKey(Hevo.UI.BrushKeys.Green4);
                priceControl.SetForegroundKey(Hevo.UI.BrushKeys.DataFall);
                lineControl.SetBackgroundKey(Hevo.UI.BrushKeys.Green4);
                tbx.Text = "卖出";
                border.Background = Hevo.UI.Theme.SolidColorBrushes.MakeOpacityBrush(Hevo.UI.BrushKeys.Green4, 0.2);
            }
            return border;
        }

        /// <summary>
        /// Performs the same unsubscription as OnUnloaded, for a control that is discarded without
        /// being unloaded.
        /// </summary>
        public void Dispose()
        {
            Ths.Sdk.NotifyCommands.Instance.TradeTypeChanged -= OnTradeTypeChanged;
        }

        /// <summary>
        /// Non-null only from the click that opens a popup until that popup's Closed handler runs.
        /// </summary>
        Popup popupTwoKey;
        Grid gridMain = new Grid();
        /// <summary>
        /// Both radios share GroupName "AutoOpenClose", so checking one clears the other.
        /// </summary>
        RadioButton threeKey = new RadioButton()
        {
            GroupName = "AutoOpenClose",
            Content = "三键下单，可双向持仓",
            Margin = new Thickness(5, 0, 5, 5),
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        RadioButton twoKey = new RadioButton()
        {
            GroupName = "AutoOpenClose",
            Content = "两键下单，自动开平仓",
            Margin = new Thickness(5, 0, 5, 5),
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        DockPanel dpTwoKey = new DockPanel()
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        };
    }
}
