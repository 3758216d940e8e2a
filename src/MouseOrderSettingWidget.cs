/*
 * Builds the settings page for the order ladder. The constructor first fills two id-to-label
 * dictionaries and then builds the UI from them: two MouseOrderSettingControl lists (header
 * columns and key quote data), a spin box for the price step, two check boxes and a reset button.
 * The two lists load and store their selection through Get/Set delegates that read and write one
 * per-user INI file, with one section per list. The step, tips and number values go to
 * MouseOrderTradeManager.MouseOrderConfig and are saved with SaveChartConfigFile. Step changes and
 * reset also raise ExecMouseOrderConfigChangeEvent.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Hevo.Base;
using Hevo.CompositeControl;
using Hevo.Core;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 自定义占位页面设置
    /// </summary>
    public class MouseOrderSettingWidget : Widget
    {
        /// <summary>
        /// Header column ids 0 to 6 mapped to their labels. InitHeadDic fills it, and the header
        /// settings control is built from it.
        /// </summary>
        private Dictionary<int, string> _dicAsset;

        /// <summary>
        /// Keyed by each quote field's FieldID cast to int, so every entry ties a settings choice
        /// to a quote field. InitKeyValueDic fills it.
        /// </summary>
        private Dictionary<int, string> _dicKeyValue;

        /// <summary>
        /// Focusable so that the MouseDown handler can give the grid focus. A click on empty space
        /// then takes focus from the spin box, which fires its LostFocus save.
        /// </summary>
        private Grid _gridMain = new Grid { Focusable = true };

        private MouseOrderSettingControl _headSettingControl;

        private MouseOrderSettingControl _keyValueSettingControl;

        private NumberTextBoxSpin _numberTextBox;
        private CheckBox _ckTips;

        private CheckBox _ckNumbers;
        public MouseOrderSettingWidget()
        {
            // Both dictionaries must be filled before InitControl, because the settings controls
            // are constructed from them.
            InitHeadDic();
            InitKeyValueDic();
            InitControl();
            base.Content = _gridMain;
            _gridMain.MouseDown += _gridMain_MouseDown;
        }

        private void _gridMain_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _gridMain.Focus();
        }

        /// <summary>
        /// UI初始化
        /// </summary>
        private void InitControl()
        {
            this.SetBackgroundKey(BrushKeys.F1);
            // A fixed 470 by 490 scroll area holds all the settings. The reset bar is a separate
            // child of the grid, aligned to the bottom.
            ScrollViewerNonSpace mainPanel = new ScrollViewerNonSpace
            {
                Width = 470.0,
                Height = 490.0,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            StackPanel stackPanel = new StackPanel();
            mainPanel.Content = stackPanel;
            stackPanel.SetBackgroundKey(BrushKeys.F1);
            TextBlock textBlock1 = new TextBlock
            {
                Text = "表头设置",
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = 14.0,
                Margin = new Thickness(10.0, 10.0, 0.0, 0.0)
            };
            textBlock1.SetForegroundKey(BrushKeys.C1);
            // The string argument matches the INI section used by the header callbacks
            // ("MouseOrderSettingItems"). The values 4 and 450 are passed to the control as given.
            _headSettingControl = new MouseOrderSettingControl(_dicAsset, "MouseOrderSettingItems", 4, 450.0);
            // Storage for the header selection is supplied through these two delegates, and both
            // resolve to the per-user INI file built in the handlers below.
            _headSettingControl.GetPositionItemConfig += new System.Func<string>(HeadSettingControl_GetPositionItemConfig);
            _headSettingControl.SetPositionItemConfig += new System.Action<string>(HeadSettingControl_SetPositionItemConfig);

            TextBlock textBlock2 = new TextBlock
            {
                Text = "关键数据设置",
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = 14.0,
                Margin = new Thickness(10.0, 0.0, 0.0, 0.0)
            };
            textBlock2.SetForegroundKey(BrushKeys.C1);
            // Same control type for the key-data list, with section "KeyValueSettingItems" and 6
            // passed as given.
            _keyValueSettingControl = new MouseOrderSettingControl(_dicKeyValue, "KeyValueSettingItems", 6, 450.0);
            _keyValueSettingControl.GetPositionItemConfig += new System.Func<string>(KeyValueSettingControl_GetPositionItemConfig);
            _keyValueSettingControl.SetPositionItemConfig += new System.Action<string>(KeyValueSettingControl_SetPositionItemConfig);
            stackPanel.Children.Add(textBlock1);
            stackPanel.Children.Add(_headSettingControl);
            Border border1 = new Border
            {
                Height = 2.0,
                Width = 500.0,
                Margin = new Thickness(0.0, 0.0, 0.0, 5.0)
            };
            border1.SetBackgroundKey(BrushKeys.L2);
            stackPanel.Children.Add(border1);
            stackPanel.Children.Add(textBlock2);
            stackPanel.Children.Add(_keyValueSettingControl);
            StackPanel stackPanel1 = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5.0, 5.0, 0.0, 0.0)
            };
            TextBlock textBlock = new TextBlock
            {
                Text = "相邻价格的跳点差",
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = 13.0,
                Margin = new Thickness(5.0, 0.0, 0.0, 0.0)
            };
            textBlock.SetForegroundKey(BrushKeys.C2);
            _numberTextBox = new NumberTextBoxSpin();
            _numberTextBox.Margin = new Thickness(10.0, 0.0, 0.0, 0.0);
            _numberTextBox.LostFocus += NumberTextBox_LostFocus;
            // 999 and 1 are passed as the spin box limits before its text is loaded from the saved
            // MouseOrderSkip.
            _numberTextBox.SetMaxAndMin(999, 1);
            _numberTextBox.Text = MouseOrderTradeManager.MouseOrderConfig.MouseOrderSkip.ToString();
            Border border2 = new Border
            {
                Height = 2.0,
                Width = 500.0,
                Margin = new Thickness(0.0, 0.0, 0.0, 5.0)
            };
            border2.SetBackgroundKey(BrushKeys.L2);
            stackPanel.Children.Add(border2);
            stackPanel1.Children.Add(textBlock);
            stackPanel1.Children.Add(_numberTextBox);
            stackPanel.Children.Add(stackPanel1);



            StackPanel stackPanelTips = new StackPanel()
            {
                Orientation=Orientation.Horizontal,
                Margin=new Thickness(5,5,0,0)
            };
            TextBlock tbTips = new TextBlock
            {
                Text = "显示旋风下单操作提示",
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = 13.0,
                VerticalAlignment=VerticalAlignment.Center,
                Margin = new Thickness(5, 5, 0, 0)
            };
            tbTips.SetForegroundKey(BrushKeys.C2);
            _ckTips = new CheckBox()
            {
                Margin=new Thickness(5,5,0,0),
                VerticalAlignment=VerticalAlignment.Center
            };
            // The initial state comes from the loaded config. The handler is attached to Click,
            // which fires on user clicks, so setting IsChecked here does not trigger a save.
            _ckTips.IsChecked = MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowTips;
            _ckTips.Click += CkTips_Click;
            stackPanelTips.Children.Add(_ckTips);
            stackPanelTips.Children.Add(tbTips);


              TextBlock tbNumber = new TextBlock
            {
                Text = "数量信息显示在交易列",
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = 13.0,
                VerticalAlignment=VerticalAlignment.Center,
                Margin = new Thickness(5, 5, 0, 0)
            };
               
            tbNumber.SetForegroundKey(BrushKeys.C2);
            _ckNumbers = new CheckBox()
            {
                Margin=new Thickness(20,5,0,0),
                VerticalAlignment=VerticalAlignment.Center
            };
            _ckNumbers.IsChecked = MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowNumber;
            _ckNumbers.Click += _ckNumbers_Click;
            stackPanelTips.Children.Add(_ckNumbers);
            stackPanelTips.Children.Add(tbNumber);
            stackPanel.Children.Add(stackPanelTips);



            // Both panels sit in the grid's single cell. The bottom bar is added later, so it
            // draws above the scroll area wherever the two overlap.
            _gridMain.Children.Add(mainPanel);
            StackPanel stackPanel2 = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                Height = 35.0
            };
            stackPanel2.SetBackgroundKey(BrushKeys.F3);
            Button button1 = new Button
            {
                Content = "恢复默认",
                Width = 84.0,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(5.0, 3.0, 0.0, 0.0)
            };
            button1.Click += BtnReset_Click;
            stackPanel2.Children.Add(button1);
            _gridMain.Children.Add(stackPanel2);
        }

        private void _ckNumbers_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so comparing it with true maps both unchecked and
            // indeterminate to false. This handler only saves the flag and raises no config change
            // event; the tips handler below does the same.
            MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowNumber = (sender as CheckBox).IsChecked == true;
            MouseOrderTradeManager.SaveChartConfigFile();
        }

        private void CkTips_Click(object sender, RoutedEventArgs e)
        {
            MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowTips = (sender as CheckBox).IsChecked==true;
            MouseOrderTradeManager.SaveChartConfigFile();
        }

        /// <summary>
        /// 恢复默认配置
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // The two item lists are reset through their controls; what each one persists is
            // handled inside ResetConfig.
            _keyValueSettingControl?.ResetConfig();
            _headSettingControl?.ResetConfig();
            // The step is written to the text box first and then read back from it, so the box and
            // MouseOrderSkip both end at 1.
            _numberTextBox.Text = "1";
            _ckTips.IsChecked = true;
            MouseOrderTradeManager.MouseOrderConfig.MouseOrderSkip = System.Convert.ToInt32(_numberTextBox.Text);
            MouseOrderTradeManager.MouseOrderConfig.MouseOrderIsShowTips = true;
            // Saves first and then raises the change event with MouseOrderConfigType.None, the
            // same order NumberTextBox_LostFocus uses.
            MouseOrderTradeManager.SaveChartConfigFile();
            MouseOrderTradeManager.ExecMouseOrderConfigChangeEvent(MouseOrderConfigType.None);
        }

        /// <summary>
        /// 设置关键数据配置文件
        /// </summary>
        /// <param name="config"></param>
        private void KeyValueSettingControl_SetPositionItemConfig(string config)
        {
            // Builds BaseDirectory + users\<account>\MouseOrderItemsSetting and creates the folder
            // when it is absent, so the INI write has somewhere to put the file.
            string text = UserManger.UserInfo.UserAccount;
            string directoryPath = AppDomain.CurrentDomain.BaseDirectory + "users\\" + text + "\\MouseOrderItemsSetting";
            if (!System.IO.Directory.Exists(directoryPath))
            {
                System.IO.Directory.CreateDirectory(directoryPath);
            }

            // Writes the control's config string under key PositionItemsID in section
            // KeyValueSettingItems. The header handlers use the same file and key but a different
            // section, so the two lists share one file without overwriting each other.
            MouseOrderTradeManager.WritePrivateProfileString("KeyValueSettingItems", "PositionItemsID", config, $"{directoryPath}\\MouseOrderItemsSetting.ini");
            // Reports the change through CbasCenter with code 548. The header path uses 547.
            CbasCenter.SendCbas(548, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "修改盘口关键数据");
        }

        /// <summary>
        /// 获取关键数据配置文件
        /// </summary>
        /// <returns></returns>
        private string KeyValueSettingControl_GetPositionItemConfig()
        {
            // Reads the same file, section and key the setter writes, passing an empty string as
            // the default for a user who has saved nothing yet. It does not create the folder.
            return IniHelpers.GetPrivateProfileString("KeyValueSettingItems", "PositionItemsID", "", AppDomain.CurrentDomain.BaseDirectory + "users\\" + UserManger.UserInfo.UserAccount + "\\MouseOrderItemsSetting\\MouseOrderItemsSetting.ini");
        }

        /// <summary>
        /// 设置表头配置文件
        /// </summary>
        /// <param name="config"></param>
        private void HeadSettingControl_SetPositionItemConfig(string config)
        {
            string text = UserManger.UserInfo.UserAccount;
            string directoryPath = System.AppDomain.CurrentDomain.BaseDirectory + "users\\" + text + "\\MouseOrderItemsSetting";
            if (!System.IO.Directory.Exists(directoryPath))
            {
                System.IO.Directory.CreateDirectory(directoryPath);
            }

            // Same path building as the key-data setter, but under section MouseOrderSettingItems,
            // which matches the name given to the header control.
            MouseOrderTradeManager.WritePrivateProfileString("MouseOrderSettingItems", "PositionItemsID", config, $"{directoryPath}\\MouseOrderItemsSetting.ini");
            CbasCenter.SendCbas(547, FKeyInput.Mouse, FMouseInput.Left, "旋风下单", "修改表头");
        }

        /// <summary>
        /// 获取表头配置文件
        /// </summary>
        /// <returns></returns>
        private string HeadSettingControl_GetPositionItemConfig()
        {
            return IniHelpers.GetPrivateProfileString("MouseOrderSettingItems", "PositionItemsID", "", AppDomain.CurrentDomain.BaseDirectory + "users\\" + UserManger.UserInfo.UserAccount + "\\MouseOrderItemsSetting\\MouseOrderItemsSetting.ini");
        }

        /// <summary>
        /// 设置相邻价格的跳点差并且将该值保存到配置文件中,下次启动时可取得上次设置的结果.
        /// </summary>
        private void NumberTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            NumberTextBoxSpin numberTextBoxSpin = sender as NumberTextBoxSpin;
            // Convert.ToInt32 parses the box text, so "5" becomes a MouseOrderSkip of 5. The value
            // is saved and the change event raised on every loss of focus, even when the number is
            // unchanged. The sender cast holds because only _numberTextBox has this handler
            // attached.
            MouseOrderTradeManager.MouseOrderConfig.MouseOrderSkip = Convert.ToInt32(numberTextBoxSpin.Text);
            MouseOrderTradeManager.SaveChartConfigFile();
            MouseOrderTradeManager.ExecMouseOrderConfigChangeEvent(MouseOrderConfigType.None);
        }

        /// <summary>
        /// 初始化表头字典
        /// </summary>
        private void InitHeadDic()
        {
            // The null check guards only the creation of the dictionary. Entries are added
            // unconditionally, so calling this a second time throws ArgumentException on the
            // duplicate key 0.
            if (_dicAsset == null)
            {
                _dicAsset = new Dictionary<int, string>();
            }
            _dicAsset.Add(0, "挂单");
            _dicAsset.Add(1, "买入");
            _dicAsset.Add(2, "卖出");
            _dicAsset.Add(3, "价格");
            _dicAsset.Add(4, "数量");
            _dicAsset.Add(5, "价量分布");
            _dicAsset.Add(6, "上一笔成交");
        }

        /// <summary>
        /// 初始化关键数据字典
        /// </summary>
        private void InitKeyValueDic()
        {
            if (_dicKeyValue == null)
            {
                _dicKeyValue = new Dictionary<int, string>();
            }
            // Each key is the field's FieldID cast to int. Labels come from GetFieldDisplayName,
            // except rise_percentage and futures_rise_one_minutes, which use fixed text. Two
            // fields with the same FieldID would make Add throw.
            _dicKeyValue.Add((int)QuoteFields.rise_percentage.FieldID, "涨幅");
            _dicKeyValue.Add((int)QuoteFields.high.FieldID, QuoteFields.high.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.low.FieldID, QuoteFields.low.GetFieldDisplayName());
            // The key is index_futures_average's FieldID, while the label is average_price's
            // display name.
            _dicKeyValue.Add((int)QuoteFields.index_futures_average.FieldID, QuoteFields.average_price.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.volume_ratio.FieldID, QuoteFields.volume_ratio.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.pre_settlement.FieldID, QuoteFields.pre_settlement.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.position_increase_daily.FieldID, QuoteFields.position_increase_daily.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.pre_posistion.FieldID, QuoteFields.pre_posistion.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.position.FieldID, QuoteFields.position.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.amplitude.FieldID, QuoteFields.amplitude.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.open.FieldID, QuoteFields.open.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.TransactionVolume.FieldID, QuoteFields.TransactionVolume.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.transaction_amount.FieldID, QuoteFields.transaction_amount.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.out_volume.FieldID, QuoteFields.out_volume.GetFieldDisplayName());
            _dicKeyValue.Add((int)QuoteFields.in_volume.FieldID, QuoteFields.in_volume.GetFieldDisplayName());
            _dicKeyValue.Add((int)Hevo.Core.QuoteFields.prev_close.FieldID, Hevo.Core.QuoteFields.prev_close.GetFieldDisplayName());
            _dicKeyValue.Add((int)Hevo.Core.QuoteFields.futures_rise_one_minutes.FieldID, "涨速");
            _dicKeyValue.Add((int)QuoteFields.trade_lever.FieldID, QuoteFields.trade_lever.GetFieldDisplayName());

        }
    }
}
