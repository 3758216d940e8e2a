/*
 * Builds a two-row grid: a 24-pixel top bar of radio buttons, one per product class, above a
 * TraderOperationBoard that fills the rest. The arbitrage and option buttons are created only when
 * TradeHelper reports support for them. Each button carries its ProductClass in Tag. A confirmed
 * click, or a main-code change that maps to a different class, goes through SetProductClass, which
 * keeps the buttons and UserManger.Current.ProductClass in step and raises ProductClassChanged.
 * The constructor subscribes to MainCodeChanged, and ManualDispose must be called to remove that
 * subscription.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Privotec.UI;
using Privotec.UI.Controls;
using Jalsavan.Sdk;

namespace Flight.FutureTrader
{
    public class TraderOperationBoardWidget : Widget, IManualDispose
    {
        Grid MainGrid = new Grid();
        DockPanel headPanel = new DockPanel()
        {
            LastChildFill = false,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        TextBlock lblTitle = new TextBlock()
        {
            Padding = new Thickness(7, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center
        };

        RadioButton btnFuture;
        /// <summary>
        /// Stays null when TradeHelper.SupportOption returns false, so every use checks for null
        /// first.
        /// </summary>
        RadioButton btnOption;
        /// <summary>
        /// Stays null when TradeHelper.SupportArbitrage returns false; GetRadioButtonBar also uses
        /// this null to choose the option button's column.
        /// </summary>
        RadioButton btnArbitrage;
        /// <summary>
        /// Created in the constructor; OnProductClassChanged reads the default code for each class
        /// from it.
        /// </summary>
        public TraderOperationBoard ThreeKeyBoard;

        /// <summary>
        /// The product class chosen on the bar; the widget keeps it in UserManger.Current.ProductClass.
        /// </summary>
        public static ProductClass CurrentProductClass => UserManger.Current.ProductClass;

        public TraderOperationBoardWidget()
        {
            // Future is only the starting value: GetRadioButtonBar, called below, overwrites it
            // when a button matches TradeHelper.GetDefaultProductClass().
            UserManger.Current.ProductClass = ProductClass.future;
            this.SetForegroundKey(BrushKeys.DataUnchanged);
            this.Content = MainGrid;

            // Row 0 holds the button bar and row 1 the board, judging by the later AddChildFLight
            // calls that pass the row second.
            MainGrid.AddRows(new GridLength(24, GridUnitType.Pixel), new GridLength(1, GridUnitType.Star));
            Border topBar = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1)
            };
            topBar.SetBorderBrushKey(BrushKeys.L2);
            headPanel.SetBackgroundKey(BrushKeys.F1);

            lblTitle.Text = "三键下单";
            lblTitle.SetForegroundKey(BrushKeys.T1);

            headPanel.AddChildFLight(lblTitle, Dock.Left);
            topBar.Child = GetRadioButtonBar();
            MainGrid.AddChildFLight(topBar, 0, 0);

            NotifyCommands.Instance.MainCodeChanged += Instance_MainCodeChanged;
            this.ThreeKeyBoard = new TraderOperationBoard();
            MainGrid.AddChildFLight(ThreeKeyBoard, 0, 1);
        }

        UIElement GetRadioButtonBar()
        {
            Grid topBtnBar = new Grid();
            btnFuture = GetRadioButton("期货下单", ProductClass.future);
            btnFuture.BorderThickness = new Thickness(0, 0, 1, 0);
            btnFuture.SetBorderBrushKey(BrushKeys.L1);
            // Two equal columns hold future and one other button. With both arbitrage and option,
            // a third column is added below. With neither, column 1 stays empty.
            topBtnBar.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            topBtnBar.AddChild(btnFuture, 0, 0);

            if (TradeHelper.SupportArbitrage())
            {
                btnArbitrage = GetRadioButton("标准套利下单", ProductClass.arbitrage);
                btnArbitrage.BorderThickness = new Thickness(0, 0, 1, 0);
                topBtnBar.AddChild(btnArbitrage, 1, 0);
            }

            if (TradeHelper.SupportOption())
            {
                btnOption = GetRadioButton("期权下单", ProductClass.option);

                if (btnArbitrage == null)
                {
                    topBtnBar.AddChild(btnOption, 1, 0);
                }
                else
                {
                    topBtnBar.AddColumn(new GridLength(1, GridUnitType.Star));
                    topBtnBar.AddChild(btnOption, 2, 0);
                }
            }

            return topBtnBar;
        }

        void SetProductClass(ProductClass productClass)
        {
            // The matching button may not exist; if SupportOption or SupportArbitrage
            // returned false, btnOption or btnArbitrage is null here and is skipped.
            if (productClass == ProductClass.option)
            {
                if (btnOption != null)
                    btnOption.IsChecked = true;
            }
            else if (productClass == ProductClass.arbitrage)
            {
                if (btnArbitrage != null)
                    btnArbitrage.IsChecked = true;
            }
            else
            {
                // Also covers any class other than option or arbitrage.
                btnFuture.IsChecked = true;
            }
            UserManger.Current.ProductClass = productClass;
            // The lock event is raised with false before the flag is cleared.
            if (UserManger.Current.IsMainCodeLocked)
            {
                NotifyCommands.Instance.InvokeOnLockCodeEvent(false);
                UserManger.Current.IsMainCodeLocked = false;
            }
            ConfigureKeys.SetBasicSettingssProduct(productClass);
            SettingPage.SettingPageKeys.SetProduct(productClass);

            // Raised last, so listeners see the stored class and the updated settings keys.
            NotifyCommands.Instance.InvokeProductClassChanged(productClass);
        }

        void Instance_MainCodeChanged(MainCodeArgs mainCodeArgs)
        {
            ProductClass expectedPClass = TradeHelper.GetDefaultProductClass(mainCodeArgs.newCode);
            // When the new code maps to the current class, nothing is called, so no unlock or
            // change event fires.
            if (expectedPClass != UserManger.Current.ProductClass)
            {
                // Invoke runs SetProductClass synchronously on the UI thread before the handler
                // returns.
                this.Dispatcher.Invoke(() =>
                {
                    SetProductClass(expectedPClass);
                });
            }
        }

        RadioButton GetRadioButton(string content, ProductClass productClass)
        {
            RadioButton tempRadioButton = new RadioButton();
            tempRadioButton.Style = Application.Current.Resources["ProductClassButtonStyle"] as Style;
            tempRadioButton.Content = content;
            tempRadioButton.Tag = productClass;

            // Only the button matching the parameterless default is pre-checked, and its class is
            // stored.
            if (TradeHelper.GetDefaultProductClass() == productClass)
            {
                tempRadioButton.IsChecked = true;
                UserManger.Current.ProductClass = productClass;
            }

            // A preview handler runs before the button toggles itself, so setting e.Handled can
            // cancel a declined switch.
            tempRadioButton.PreviewMouseLeftButtonUp += OnProductClassChanged;
            return tempRadioButton;
        }

        void OnProductClassChanged(object sender, RoutedEventArgs e)
        {
            RadioButton tempRadioButton = sender as RadioButton;
            // A click on the already active button does nothing.
            if (tempRadioButton.IsChecked.Value)
            {
                return;
            }
            ProductClass productClass = (ProductClass)tempRadioButton.Tag;
            // The confirmation is shown only while SwitchTradeWarn is "true", which is also the
            // default. Declining marks the event handled, so the button stays unchecked.
            if (SettingManager.Instance.GetValue(ConfigureKeys.SwitchTradeWarn,"true",true) == "true"
                && !MessageShow.ShowWarn("确定切换到" + productClass.GetEnumDescription() + "下单？"))
            {
                e.Handled = true;
                return;
            }

            tempRadioButton.IsChecked = true;
            SetProductClass(productClass);

            Code_F defaultcode;

            // Each class switches the application to its own default code from ThreeKeyBoard, for
            // example option to DefaultOptionCode.
            if (productClass == ProductClass.option)
                defaultcode = ThreeKeyBoard.DefaultOptionCode;
            else if (productClass == ProductClass.arbitrage)
                defaultcode = ThreeKeyBoard.DefaultArbitrageode;
            else
                defaultcode = ThreeKeyBoard.DefaultFutureCode;

            MainCodeArgs mcargs = new MainCodeArgs() { newCode = defaultcode };
            UserManger.Current.SetApplicationCode(mcargs);

            CbasCenter.SendCbas(112, FKeyInput.Mouse, FMouseInput.Left, new string[] { "切换至" + productClass.GetEnumDescription() + "下单", "三键下单" });
        }

        public void ManualDispose()
        {
            // Without this, the NotifyCommands singleton keeps a reference to the widget and keeps
            // calling the handler.
            NotifyCommands.Instance.MainCodeChanged -= Instance_MainCodeChanged;
        }
    }
}
