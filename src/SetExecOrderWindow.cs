/*
 * Shows a small dialog for exercising or abandoning an option position, then sends the matching
 * exec orders. The constructor stores the position and its moneyness, then InitView builds the
 * whole layout in code and keeps references to the action combo box and volume box. BtnGo_Click
 * reads those two controls, checks the volume, asks for confirmation when exercising an
 * out-of-the-money option, then calls Sumbit and closes. Sumbit turns the chosen volume into one
 * or two SendExecOrderArg values and sends them one after another through TradeCallerManager.Main.
 */
using System;
using System.Collections.Generic;
using Flight.TradeCenter;
using System.Windows;
using System.Windows.Controls;
using Flight.FutureTrader.Controls;
using Flight.Base;
using Flight.TradeCore;
using Privotec.CompositeControl;
using Privotec.UI;
using Privotec.UI.Controls;
using OkButton = Flight.FutureTrader.Controls.OkButton;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 行权操作对话框
    /// </summary>
    class SetExecOrderWindow : TradeWindow
    {
        /// <summary>
        /// Volume entry box. It starts with the free quantity computed in InitView and is parsed
        /// again in BtnGo_Click.
        /// </summary>
        private FlightNumberTextBoxSpin _inputVolume;
        /// <summary>
        /// Index 0 means exercise and index 1 means abandon. BtnGo_Click maps the selected index to
        /// an ActionType.
        /// </summary>
        private ComboBox cboActionType;

        #region 字段

        /// <summary>
        /// Position being acted on. Its Symbol, Exchange, PosSide, Position, Frozen and
        /// TodayEnablePosition feed both the labels and the order split in Sumbit.
        /// </summary>
        private PositionInfo _position;
        /// <summary>
        /// Moneyness of the option. It controls whether the tip row is shown and whether exercising
        /// needs an extra confirmation.
        /// </summary>
        private OptionMoneyType _moneyType;

        public FlightSystemButton closeButton = new FlightSystemButton()
        {
            ButtonType = FlightSystemButtonType.CloseButton,
        };
        #endregion

        #region 构造

        public SetExecOrderWindow(Window parentWin, PositionInfo position, OptionMoneyType moneyType) : base(false)
        {
            HideCaptionBar();

            Width = 422;
            Height = 239;
            Owner = parentWin;

            // With no recorded parent size the dialog centres on the screen. Otherwise it centres
            // inside ParentSize: a width of 1000 gives Left = (1000 - 422) / 2 = 289, and Math.Max
            // clamps a parent smaller than the dialog to 0 instead of a negative offset.
            if (UserManger.Current.ParentSize == Size.Empty)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                Left = Math.Max((UserManger.Current.ParentSize.Width - Width) / 2, 0);
                Top = Math.Max((UserManger.Current.ParentSize.Height - Height) / 2, 0);
                Left = Left < 0 ? 0 : Left;
                Top = Top < 0 ? 10 : Top;
            }

            // Both fields must be set before InitView, because InitView reads them to fill the
            // labels, the volume and the tip row.
            _position = position;
            _moneyType = moneyType;
            InitView();

            EnableDragging();
        }

        /// <summary>
        /// Builds the visual tree. It is a two-row grid with a 30-pixel header holding the title
        /// and close button, and a body holding the form, the tip row and the two action buttons.
        /// It assigns cboActionType and _inputVolume, which BtnGo_Click depends on.
        /// </summary>
        private void InitView()
        {
            Grid mainPanel = new Grid();
            mainPanel.AddRows(new GridLength(30, GridUnitType.Pixel), new GridLength(1, GridUnitType.Star));
            mainPanel.SetBackgroundKey(BrushKeys.F1);
            mainPanel.SetResourceReference(Control.ForegroundProperty, BrushKeys.C1);
    
            {
                DockPanel headerPanel = new DockPanel() { Height = 30, LastChildFill = false };
                headerPanel.SetBackgroundKey(BrushKeys.F3);

                Label lb = new Label()
                {
                    Content = "行权",
                    FontWeight = FontWeights.ExtraBold,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                headerPanel.AddChildFLight(lb, Dock.Left);
                headerPanel.AddChildFLight(closeButton, Dock.Right);

                // The header close button goes through CloseButton_Click, which closes without
                // setting DialogResult, unlike Cancel and Execute.
                closeButton.Click += CloseButton_Click;

                mainPanel.AddChildFLight(headerPanel, 0, 0);
            }

            DockPanel rootPanel = new DockPanel() { Margin = new Thickness(20)};

            {
                Border bd = new Border()
                {
                    BorderThickness = new Thickness(1),
                    Height = 122,
                };
                bd.SetBorderBrushKey(BrushKeys.L1);
                bd.SetBackgroundKey(BrushKeys.F1);

                {
                    DockPanel dp1 = new DockPanel();

                    {
                        Grid g = new Grid() { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0,5,0,0) };
                        // Three columns: caption (100), input (168) and limit hint (70). The three
                        // rows hold action type, symbol and volume.
                        g.AddColumns(new GridLength(100), new GridLength(168), new GridLength(70));
                        g.AddRows(new GridLength(30), new GridLength(30), new GridLength(20));

                        TextBlock tbActionType = new TextBlock()
                        {
                            Text = "行权类型",
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Left,
                        };
                        g.AddChildFLight(tbActionType, 0, 0);

                        cboActionType = new ComboBox()
                        {
                            Width = 72,
                            Height = 24,
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalContentAlignment = VerticalAlignment.Center,
                        };
                        cboActionType.ItemsSource = new List<string> { "行权", "放弃" };
                        cboActionType.SelectedIndex = 0;
                        g.AddChildFLight(cboActionType, 0, 1);

                        TextBlock tbSymbol = new TextBlock()
                        {
                            Text = "合约",
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Left,
                        };
                        g.AddChildFLight(tbSymbol, 1, 0);
                        Label lbSymbol = new Label()
                        {
                            Width = 140,
                            Height =24,
                            Padding = new Thickness(7, 0, 0, 0),
                            BorderThickness = new Thickness(1),
                            VerticalAlignment = VerticalAlignment.Center,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Left,
                        };
                        lbSymbol.SetBackgroundKey(BrushKeys.F1);
                        lbSymbol.SetBorderBrushKey(BrushKeys.Red4);
                        lbSymbol.Content = _position == null ? "" : _position.Symbol;
                        g.AddChildFLight(lbSymbol, 1, 1);

                        // Free quantity is Position minus Frozen, floored at zero. For example, 5
                        // held with 2 frozen gives 3, and 2 held with 3 frozen gives 0. It serves
                        // as both the default volume and the "≤" hint.
                        int maxVol = Math.Max(0, _position.Position - _position.Frozen);

                        TextBlock tbVol = new TextBlock()
                        {
                            Text = "手数",
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Left,
                        };
                        g.AddChildFLight(tbVol, 2, 0);
                        _inputVolume = new FlightNumberTextBoxSpin()
                        {
                            Text = maxVol.ToString(),
                            Width = 70,
                            Height = 24,
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Left,
                        };
                        _inputVolume.IsShowPopup = false;
                        g.AddChildFLight(_inputVolume, 2, 1);

                        TextBlock tbVolLimit = new TextBlock() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                        tbVolLimit.Text = "≤" + maxVol;
                        g.AddChildFLight(tbVolLimit, 2, 2);

                        dp1.AddChildFLight(g, Dock.Top);
                    }

                    //提示
                    DockPanel dpTip = new DockPanel();

                    // The tip row is filled only for out-of-the-money options. Otherwise dpTip
                    // stays empty but is still docked at the bottom.
                    if (_moneyType == OptionMoneyType.OutofTheMoney)
                    {
                        PrivotecIcon icon = new PrivotecIcon("DrawingGroup.About", BrushKeys.Gold7, BrushKeys.Gold7)
                        {
                            Width = 14,
                            Margin = new Thickness(20, 0, 8, 0),
                            VerticalAlignment = VerticalAlignment.Center,
                        };
                        TextBlock tbTip = new TextBlock
                        {
                            Text = "此期权当前处于虚值状态.",
                            FontSize = 12,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center
                        };

                        dpTip.AddChildFLight(icon, Dock.Left);
                        dpTip.AddChildFLight(tbTip, Dock.Left);
                    }
                    
                    dp1.AddChildFLight(dpTip, Dock.Bottom);

                    bd.Child = dp1;
                }

                rootPanel.AddChildFLight(bd, Dock.Top);
            }

            {
                DockPanel dp1 = new DockPanel() { Height = 30, LastChildFill = false, VerticalAlignment = VerticalAlignment.Bottom };

                // Both buttons dock right and Cancel is added first, so Cancel sits rightmost and
                // Execute sits to its left. Execute's 8-pixel right margin separates the two.
                var btnGo = new OkButton{ Content = "执行", Width = 80, Height = 28, Margin = new Thickness(0, 0, 8, 0) };
                DockPanel.SetDock(btnGo, Dock.Right);
                btnGo.Click += BtnGo_Click;

                var btnCancel = new DialogButton{ Content = "取消", Width = 80, Height = 28 };
                DockPanel.SetDock(btnCancel, Dock.Right);
                btnCancel.Click += BtnCancel_Click;


                dp1.Children.Add(btnCancel);
                dp1.Children.Add(btnGo);
                rootPanel.AddChildFLight(dp1, Dock.Bottom);
            }


            mainPanel.AddChildFLight(rootPanel, 0, 1);

            Content = mainPanel;

            // Puts the caret in the volume box so the user can type a quantity right away.
            _inputVolume.Focus();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        /// <summary>
        /// Sets DialogResult and then closes. Any exception, such as the InvalidOperationException
        /// WPF raises when DialogResult is set on a window not opened with ShowDialog, is logged
        /// rather than propagated.
        /// </summary>
        private void Close(bool? dialogResult)
        {
            try
            {
                DialogResult = dialogResult;
                Close();
            }
            catch (Exception ex)
            {
                Privotec.Util.APMLogger.AddTradeExceptionAndLocal(ex, "SetExecOrderWindow.Close", ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Validates the volume as a positive integer; it is not compared with the free quantity
        /// here. It then picks the action, confirms an out-of-the-money exercise, submits, and
        /// closes with true.
        /// </summary>
        private void BtnGo_Click(object sender, RoutedEventArgs e)
        {
            int volume;
            if (int.TryParse(_inputVolume.Text, out volume) == false || volume <= 0)
            {
                MessageShow.ShowTip("手数输入错误", this);
                return;
            }

            // Index 0 gives Local (exercise); any other index gives Abandon.
            ActionType actionType = cboActionType.SelectedIndex == 0 ? Flight.TradeCore.ActionType.Local : Flight.TradeCore.ActionType.Abandon;
            if (actionType == Flight.TradeCore.ActionType.Local)
            {
                // Only exercising an out-of-the-money option needs confirmation, and abandoning
                // skips it. If the user declines, the dialog stays open with its inputs intact.
                if (_moneyType == OptionMoneyType.OutofTheMoney)
                {
                    var isOk = MessageShow.ShowWarn("确定要对该虚值期权执行行权操作？", null, null, MessageBoxButtonType.TipWidthImage);
                    if (!isOk)
                    {
                        return;
                    }
                }
            }

            // Sumbit is async void and is not awaited. It runs up to its first await, so the
            // window closes once the first SendExecOrder call has started, and later sends and
            // error tips happen after closing.
            Sumbit(actionType, volume);
            Close(true);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 提交行权指作
        /// </summary>
        private async void Sumbit(ActionType actionType, int vol)
        {
            List<SendExecOrderArg> list = new List<SendExecOrderArg>();

            // For the exchanges SHF and SHE, today's and older position are sent as separate
            // orders with CloseToday and Close offsets. Every other exchange gets a single Close
            // order for the whole volume.
            if (_position.Exchange == Exchange_F.SHF || _position.Exchange == Exchange_F.SHE)
            {
                // When the volume fits within TodayEnablePosition, one CloseToday order covers it.
                if (vol <= _position.TodayEnablePosition)
                {
                    var arg = new SendExecOrderArg()
                    {
                        ActionType = actionType,
                        Symbol = _position.Symbol,
                        Exchange = _position.Exchange,
                        PosSide = _position.PosSide,
                        Quantity = vol,
                        Offset = Offset.CloseToday,
                        HedgeFlag = HedgeFlag.Speculation,
                        AutoClose = false,
                    };
                    list.Add(arg);
                }
                else
                {
                    var arg1 = new SendExecOrderArg()
                    {
                        ActionType = actionType,
                        Symbol = _position.Symbol,
                        Exchange = _position.Exchange,
                        PosSide = _position.PosSide,
                        Quantity = _position.TodayEnablePosition,
                        Offset = Offset.CloseToday,
                        HedgeFlag = HedgeFlag.Speculation,
                        AutoClose = false,
                    };

                    // The Close part is the smaller of the older free position and the leftover
                    // volume. With Position 10, Frozen 2, TodayEnablePosition 3 and volume 6, arg1
                    // closes 3 today and num2 = min(10 - 2 - 3, 6 - 3) = 3.
                    var num2 = Math.Min(_position.Position - _position.Frozen - _position.TodayEnablePosition, vol - _position.TodayEnablePosition);
                    var arg2 = new SendExecOrderArg()
                    {
                        ActionType = actionType,
                        Symbol = _position.Symbol,
                        Exchange = _position.Exchange,
                        PosSide = _position.PosSide,
                        Quantity = num2,
                        Offset = Offset.Close,
                        HedgeFlag = HedgeFlag.Speculation,
                        AutoClose = false,
                    };

                    // When TodayEnablePosition is 0 the CloseToday order is dropped, and arg2
                    // alone carries min(Position - Frozen, volume). For example, 10 held, 2 frozen
                    // and volume 6 gives 6. arg2 is added in either case.
                    if (arg1.Quantity > 0)
                    {
                        list.Add(arg1);
                    }
                    list.Add(arg2);
                }
            }
            else
            {
                var arg = new SendExecOrderArg()
                {
                    ActionType = actionType,
                    Symbol = _position.Symbol,
                    Exchange = _position.Exchange,
                    PosSide = _position.PosSide,
                    Quantity = vol,
                    Offset = Offset.Close,
                    HedgeFlag = HedgeFlag.Speculation,
                    AutoClose = false,
                };
                list.Add(arg);
            }



            // Orders are sent in list order, each awaited before the next. The first error shows a
            // tip for the main broker account and stops the loop; orders already sent are left as
            // they are.
            foreach (var arg in list)
            {
                var result = await TradeCallerManager.Main.SendExecOrder(arg);
                if (result.IsError)
                {
                    MessageTip.SetError("行权失败", result.ErrorMsg, TradeCallerManager.Main?.BrokerAccount);
                    return;
                }
            }
        }
    }
}
