/*
 * Hosts the dialog for creating cloud stop-loss, take-profit and guarantee orders, wrapping a
 * SetStopOrderWidget that holds the actual form. InitView builds a title bar with help and close
 * buttons, a three-tab strip, an optional multi-account selector and the widget, all layered in
 * one grid. Tab changes, account selector changes and cancel are forwarded to the widget. The
 * constructor runs InitView before InitStopType, because InitStopType writes the title TextBlock
 * that InitView creates. LoadData passes positions through to the widget, and Dispose releases the
 * account selector.
 */
using Flight.Base;
using Flight.Sdk.Condition;
using Flight.TradeCore;
using Privotec.CompositeControl;
using Privotec.Sdk;
using Privotec.UI;
using Privotec.UI.Controls;
using Privotec.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Flight.FutureTrader
{
    class SetStopOrderWindow : TradeWindow, IDisposable
    {
        private FlightTransparentButton _questionButton;

        public FlightSystemButton CloseButton = new FlightSystemButton()
        {
            ButtonType = FlightSystemButtonType.CloseButton,
        };

        /// <summary>
        /// Set by the constructor and InitStopType. Switching tabs later changes only the widget's
        /// type, not this field.
        /// </summary>
        public StopType StopType = StopType.Stop;
        private TextBlock tbTitle;
        private StackPanel panelTab;
        private Border borderName;
        private TextBlock tbName;
        private RadioButton tab1;
        private RadioButton tab2;
        private RadioButton tab3;
        private SetStopOrderWidget setStopOrderWidget;
        /// <summary>
        /// Starting selection passed to the widget and the account selector. Later selector changes
        /// are pushed to the widget, not written back here.
        /// </summary>
        protected BrokerAccount SelectedAccount;
        protected TradeGroup SelectedGroup;
        private MultiAccountsControl _accountControl;

        public SetStopOrderWindow(Window parentWin, StopType stopType = StopType.Stop, BrokerAccount account = null, TradeGroup group = null, bool multiAccount = false) : base(false)
        {
            SelectedAccount = account;
            SelectedGroup = group;
            HideCaptionBar();
            Owner = parentWin;
            Width = 595;
            Height = 470;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            StopType = stopType;
            InitView(stopType, multiAccount);
            InitStopType(stopType);
            EnableDragging();
        }

        private void InitView(StopType stopType, bool multiAccount = false)
        {
            FontSize = 13;
            DockPanel dock1 = new DockPanel() { LastChildFill = true };
            dock1.SetBackgroundKey(BrushKeys.F1);

            Grid gridTitle = new Grid() { Height = 28 };
            gridTitle.SetBackgroundKey(BrushKeys.F3);
            Grid gridMain = new Grid();
            gridMain.SetResourceReference(Control.ForegroundProperty, BrushKeys.C1);
            dock1.AddChildFLight(gridTitle, Dock.Top);
            dock1.Children.Add(gridMain);

            tbTitle = new TextBlock()
            {
                Text = "创建止盈止损",
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            tbTitle.SetForegroundKey(BrushKeys.C1);
            gridTitle.Children.Add(tbTitle);

            CloseButton.HorizontalAlignment = HorizontalAlignment.Right;
            CloseButton.Click += BtnCancel_Click;
            gridTitle.Children.Add(CloseButton);

            PrivotecIcon questionIcon = new PrivotecIcon("Geometry.Question")
            {
                Width = 13,
                Height = 13,
                Margin = new Thickness(0, 2, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The tooltip uses the default arguments of GetTipMessage, so it shows the generic
            // wording.
            _questionButton = new FlightTransparentButton()
            {
                Content = questionIcon,
                ToolTip = GetTipMessage(stopType: StopType.Stop),
                Visibility = Visibility.Visible,
                Width = 20,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 32, 0),
            };
            _questionButton.Click += QuestionButton_Click;
            gridTitle.Children.Add(_questionButton);

            panelTab = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 20, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top
            };
            // Z-index 2 lets the tab strip and the name border draw above the widget, which shares
            // the same grid cell and is added later.
            Panel.SetZIndex(panelTab, 2);
            // Only the tab whose type equals the constructor's stopType starts checked.
            tab1 = CreateTabBtn("云止损单", StopType == StopType.Stop);
            tab2 = CreateTabBtn("云止盈单", StopType == StopType.TakeProfit);
            tab3 = CreateTabBtn("云保本单", StopType == StopType.Guarantee);
            panelTab.Children.Add(tab1);
            panelTab.Children.Add(tab2);
            panelTab.Children.Add(tab3);

            borderName = new Border()
            {
                Width = 90,
                Height = 26,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 22, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Visibility = Visibility.Collapsed
            };
            borderName.SetBorderBrushKey(BrushKeys.L1);
            borderName.SetBackgroundKey(BrushKeys.F1);
            tbName = new TextBlock()
            {
                Text = "修改云损盈单",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            borderName.Child = tbName;
            Panel.SetZIndex(borderName, 2);

            gridMain.Children.Add(panelTab);
            gridMain.Children.Add(borderName);

            // Multi-account mode adds 18 to the height and places the account selector at the top.
            // It pushes the tabs from 20 to 38, the name border from 22 to 40, and the widget's
            // top margin from 50 to 68.
            if (multiAccount)
            {
                Height += 18;
                _accountControl = new MultiAccountsControl
                {
                    Height = 30,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(8, 8, 0, 5)
                };
                gridMain.Children.Add(_accountControl);
                _accountControl.SetSelectGroupOrAccount(SelectedGroup, SelectedAccount);
                _accountControl.SelectorChanged += AccountControl_SelectorChanged;
                panelTab.Margin = new Thickness(0, 38, 0, 0);
                borderName.Margin = new Thickness(0, 40, 0, 0);
            }

            setStopOrderWidget = new SetStopOrderWidget(this, stopType, SelectedAccount, SelectedGroup);
            setStopOrderWidget.Margin = new Thickness(11, multiAccount ? 68 : 50, 11, 0);
            gridMain.Children.Add(setStopOrderWidget);

            Content = dock1;

            // The third tab depends on the current account: the first account chosen in the
            // selector when one exists, otherwise the constructor's account. The tab is shown only
            // when TradeHelper.SupportCondiOrder accepts that account.
            var curAccount = _accountControl == null ? SelectedAccount :
                _accountControl.GetSelectedAccounts().FirstOrDefault();
            tab3.Visibility = TradeHelper.SupportCondiOrder(curAccount) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Forwards the selector's current account and group to the widget so new orders target
        /// them.
        /// </summary>
        private void AccountControl_SelectorChanged(MultiAccountsControl obj)
        {
            setStopOrderWidget.SelectedAccount = obj.SelectedAccount;
            setStopOrderWidget.SelectedGroup = obj.SelectedGroup;
        }

        private void QuestionButton_Click(object sender, RoutedEventArgs e)
        {
            var win = new CefBrowserWindow("https://help.example/special/phone/stop-order-guide.shtml?devicetype=pc", "止盈止损使用说明");
            win.EnableEscapeQuit();
            win.SetTitleContent("止盈止损使用说明");
            win.Show();
        }

        /// <summary>
        /// Builds the three numbered help lines around one type word. With isModify false the
        /// generic word is used and stopType is ignored; with true the enum description is used.
        /// </summary>
        private string GetTipMessage(bool isModify = false, StopType stopType = StopType.Stop)
        {
            var typeDesc = isModify ? stopType.GetEnumDescription() : "损盈";
            return "1、" + typeDesc + "单不保证成交，50 % 的概率成交在对价，可能会存在1个或者多个点差。\n" +
                   "2、" + typeDesc + "单触发后，如果持仓数量不足，交易柜台会拒绝相应交易请求。\n" +
                   "3、" + typeDesc + "单在云端运行，不受软件开启或者关闭影响，同时会自动确认结算单。";
        }

        /// <summary>
        /// The -1 left margin overlaps adjacent tab borders, and tabs sharing one parent panel are
        /// mutually exclusive as WPF radio buttons. Checked is attached after the initializer sets
        /// IsChecked, so the initially checked tab does not call BtnStop_Click while
        /// setStopOrderWidget is still null.
        /// </summary>
        private RadioButton CreateTabBtn(string name, bool isChecked = false)
        {
            RadioButton btn = new RadioButton()
            {
                Width = 90,
                Height = 26,
                Content = name,
                Margin = new Thickness(-1, 0, 0, 0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                IsChecked = isChecked,
            };
            btn.SetValue(StyleProperty, Application.Current.Resources["TabRadioButton"]);
            btn.Checked += BtnStop_Click;
            return btn;
        }

        /// <summary>
        /// Resets both title texts to the create caption, replacing the per-type text set by
        /// InitStopType; the window Title is left as it was. It then hands the positions to the
        /// widget.
        /// </summary>
        public void LoadData(List<PositionInfo> positions, PositionInfo currentPos)
        {
            tbName.Text = "创建止盈止损";
            tbTitle.Text = "创建止盈止损";
            setStopOrderWidget.LoadData(positions, currentPos);
        }

        /// <summary>
        /// A stop type matching none of the three branches leaves tbTitle at its create caption,
        /// which then becomes the window Title.
        /// </summary>
        private void InitStopType(StopType stopType)
        {
            StopType = stopType;
            if (StopType == StopType.Stop)//止损单
            {
                tbTitle.Text = "云止损单";
            }
            else if (StopType == StopType.TakeProfit) //止盈单
            {
                tbTitle.Text = "云止盈单";
            }
            else if (StopType == StopType.Guarantee) //保本单
            {
                tbTitle.Text = "云保本单";
            }
            Title = tbTitle.Text;
        }

        /// <summary>
        /// Identifies the tab by its caption text, so these strings must match those passed to
        /// CreateTabBtn. Only the widget's type changes; the StopType field and the title stay as
        /// they were.
        /// </summary>
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            if (rb.Content.ToString() == "云止损单")
            {
                setStopOrderWidget.ChangeStopType(StopType.Stop);
            }
            else if (rb.Content.ToString() == "云止盈单")
            {
                setStopOrderWidget.ChangeStopType(StopType.TakeProfit);
            }
            else if (rb.Content.ToString() == "云保本单")
            {
                setStopOrderWidget.ChangeStopType(StopType.Guarantee);
            }
        }

        /// <summary>
        /// The header close button lands here, and closing is delegated to the widget's Close with
        /// false.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            setStopOrderWidget.Close(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The account selector is the only resource released. It is null unless the window was
        /// built in multi-account mode, hence the null-conditional call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _accountControl?.Dispose();
        }
    }
}
