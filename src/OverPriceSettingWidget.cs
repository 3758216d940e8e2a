/*
 * Provides the settings page for the base price used in over-pricing, plus a button that opens a
 * modal dialog for detailed parameters. The base-price combo box is loaded from SettingManager
 * before its SelectionChanged handler is attached. After that, each user change is saved,
 * broadcast through NotifyCommands and reported through CbasCenter. Refresh detaches that handler
 * while reloading so a reload does none of these. On Loaded, a one-time tip is placed under the
 * dialog button unless a stored flag says it was dismissed. Opening the dialog or clicking the
 * tip's close icon hides it and stores that flag.
 */
using System;
using Flight.Base;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privotec.UI;
using Privotec.UI.Controls;
using Privotec.CompositeControl;
using System.Windows.Input;
using Flight.Sdk;
using Jalsavan.Sdk;
using Flight.FutureTrader.SettingPage;
using System.Windows.Media.Animation;

namespace Flight.FutureTrader
{
    class OverPriceSettingWidget : Widget, ISettingPage
    {
        /// <summary>
        /// Holds the dialog from the latest button click; each click replaces it with a new window.
        /// </summary>
        private TradeWindow windowOverPriceParamSet; 

        private Grid gridMain = new Grid() { HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, VerticalAlignment = System.Windows.VerticalAlignment.Stretch, Margin = new Thickness(24, 24, 0, 0) };
        private DockPanel panelTop = new DockPanel()
        {
            LastChildFill = false,
            Margin = new Thickness(0, 0, 0, 8),
        };
        private TextBlock txtTop = new TextBlock() { Width = 100, VerticalAlignment = VerticalAlignment.Center };
        private ComboBox comboTop = new ComboBox()
        {
            Height = 24,
            Width = 160,
            VerticalContentAlignment = VerticalAlignment.Center,
        };

        /// <summary>
        /// Text of the currently selected base price, kept in sync by LoadComboBox and the
        /// selection handler.
        /// </summary>
        private string basePrice = "";
        private Button btnLocakContractOverPriceSet = new Button() { MinHeight = 24, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Center ,HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center};
        private TextBlock txtBottom = new TextBlock() 
        {
            Margin = new System.Windows.Thickness(0, 20, 0, 0),
        };
        /// <summary>
        /// Product class passed to the dialog's list source; it defaults to futures and can be set
        /// from outside before the button is clicked.
        /// </summary>
        public ProductClass Product = ProductClass.Future;
        public OverPriceSettingWidget()
        {
            this.Resources = Application.Current.Resources;
            // The combo box is filled and its handler attached before InitGrid places it in the
            // grid.
            InitiComboBox();
            InitGrid();
            this.Content = gridMain;
            // The tip needs the button's position, which only exists once the page is loaded and
            // laid out.
            this.Loaded += OnOverPriceLoaded;
        }

        private void InitGrid()
        {
            this.SetFontSizeKey(FontKeys.Small);
            this.SetBackgroundKey(BrushKeys.F1);

            this.SetForegroundKey(BrushKeys.DataUnchanged);

            // Two Auto rows for the base-price line and the dialog button, with the explanation
            // taking the remaining height.
            gridMain.AddRows(GridLength.Auto, GridLength.Auto, new GridLength(2, GridUnitType.Star));

            panelTop.AddChildFLight(txtTop, Dock.Left);
            panelTop.AddChildFLight(comboTop, Dock.Left);
            txtTop.Text = "超价的基准价";
            txtTop.SetForegroundKey(BrushKeys.DataUnchanged);
            gridMain.AddChildFLight(panelTop, 0, 0, 1, 1);
            
            btnLocakContractOverPriceSet.Content= "国内合约超价参数设置";
            btnLocakContractOverPriceSet.Click += ShowOverPriceSet;
            gridMain.AddChildFLight(btnLocakContractOverPriceSet, 1, 1, 1, 1);

            txtBottom.Text = "设置说明：超价是在基准价的基础上增减N个最小变动价位。";
            txtBottom.SetFontSizeKey(FontKeys.Smaller);
            txtBottom.SetForegroundKey(BrushKeys.Gray7);
            gridMain.AddChildFLight(txtBottom, 0, 2, 1, 1);
        }

        private void InitiComboBox()
        {
            comboTop.Items.Add("对手价");
            comboTop.Items.Add("最新价");
            comboTop.Items.Add("排队价");
            LoadComboBox();
            // The handler is attached after LoadComboBox, so the initial selection is not saved,
            // broadcast or reported.
            comboTop.SelectionChanged += TopCombo_SelectionChanged;
        }

        private void OnOverPriceLoaded(object sender, RoutedEventArgs e)
        {
            InitTip();
        }
        #region 超价设置

        private void LoadComboBox()
        {
            // For example, a stored "最新价" selects the second item.
            var value = SettingManager.Instance.GetValue(SettingPageKeys.BasicPrice, "true", true);
            // This selects the first item. If no item matches the saved value, the loop below
            // leaves that in place.
            comboTop.SelectedIndex = 0;
            foreach (var t in comboTop.Items)
            {
                if (t.ToString() == value)
                {
                    comboTop.SelectedItem = t;
                }
            }

            // SelectedItem cannot be null here, since the box always holds three items and index 0
            // was selected first.
            basePrice = comboTop.SelectedItem.ToString();
        }

        private void TopCombo_SelectionChanged(object ob, EventArgs e)
        {
            // Order matters: basePrice is updated and persisted before listeners are notified, so
            // anything reacting to ConfigureKeys.BasicPrice can read the new value.
            basePrice = comboTop.SelectedItem.ToString();
            SettingManager.Instance.SetValue(SettingPageKeys.BasicPrice, basePrice);
            NotifyCommands.Instance.InvokeTradeSettingsChanged(ConfigureKeys.BasicPrice);
            // Reports the change as label, chosen value and action.
            CbasCenter.SendCbas(25, FKeyInput.FKey_Question, FMouseInput.Default, new string[] { "超价的基准价", basePrice, "设置" });
        }
        #endregion

        private void ShowOverPriceSet(object obj, System.EventArgs e)
        {
            // Opening the dialog counts as seeing the tip, so the tip is hidden and its flag
            // stored first.
            CloseOverPriceTip();
            windowOverPriceParamSet = new TradeWindow(false)
            {
                Width = 650,
                Height = 600,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            // Owning the dialog with this page's window keeps it above that window while
            // ShowDialog blocks.
            windowOverPriceParamSet.Owner = Window.GetWindow(this);
            var widget = new OverPriceParamSetWidget();
            widget.UpdateListSource(Product);
            windowOverPriceParamSet.Content = widget;
            windowOverPriceParamSet.Loaded += WindowDefaultSuccessLoaded;
            // Marking the preview event handled stops double-clicks from being routed further
            // inside the dialog.
            windowOverPriceParamSet.PreviewMouseDoubleClick += (object sender, MouseButtonEventArgs arg) => { arg.Handled = true; };
            // A true dialog result is reported as a save and anything else as a cancel; the event
            // after this branch is sent in both cases.
            if (windowOverPriceParamSet.ShowDialog().Value)
            {
                CbasCenter.SendCbas(23, FKeyInput.FKey_Question, FMouseInput.Default, new string[] { "超价参数", "设置", "保存" });
            }
            else
            {
                CbasCenter.SendCbas(23, FKeyInput.FKey_Question, FMouseInput.Default, new string[] { "超价参数", "设置", "取消" });
            }
            CbasCenter.SendCbas(34, FKeyInput.FKey_Question, FMouseInput.Default, new string[] { "国内合约超价参数设置", "设置" });
        }

        private void WindowDefaultSuccessLoaded(object obj, System.EventArgs e)
        {
            var window = obj as TradeWindow;
            // The title is set and the maximize and minimize buttons hidden only when the window
            // has content.
            if (window.Content != null)
            {
                window.SetTitleContent("超价参数设置");
                window.Title = "超价参数设置";
                window.MaximizeButton.Visibility = Visibility.Collapsed;
                window.MinimizeButton.Visibility = Visibility.Collapsed;
            }
        }

        public void Refresh()
        {
            // Detaching the handler keeps the SelectedIndex and SelectedItem changes in
            // LoadComboBox from being written back, broadcast and reported as if the user had
            // chosen them.
            comboTop.SelectionChanged -= TopCombo_SelectionChanged;
            LoadComboBox();
            comboTop.SelectionChanged += TopCombo_SelectionChanged;
        }

        #region 超信设置提示

        /// <summary>
        /// Stays null until InitTip first builds the tip; after that it is reused, so repeated
        /// Loaded events add no second tip.
        /// </summary>
        private Grid _gridTip = null;

        void InitTip()
        {
            // The tip shows only while the stored flag is exactly "true"; CloseOverPriceTip writes
            // "false".
            if(SettingManager.Instance.GetValue("OverPriceTip", "true", true) == "true")
            {
                if (_gridTip == null)
                {
                    StackPanel panel = new StackPanel
                    {
                        Orientation = System.Windows.Controls.Orientation.Horizontal,
                    };
                    TextBlock tb = new TextBlock
                    {
                        Text = "超价设置规则更新，请前往查看",
                    };
                    tb.SetForegroundKey(BrushKeys.Gray9);
                    tb.SetFontSizeKey(FontKeys.Small);
                    PrivotecIcon icon = new PrivotecIcon("DrawingGroup.CloseBtn")
                    {
                        SizePattern = IconSizePattern.Fixed12,
                        Cursor = Cursors.Hand,
                        Margin = new Thickness(5, 0, 0, 0)
                    };
                    icon.MouseLeftButtonDown += OnLeftButtonDown;
                    panel.Children.Add(tb);
                    panel.Children.Add(icon);

                    // The container starts collapsed and becomes visible only once its position
                    // has been computed.
                    _gridTip = new HornTipContainer(panel, 230, new Thickness(5, 0, 0, 0))
                    {
                        Visibility = System.Windows.Visibility.Collapsed
                    };
                    int endRow = gridMain.RowDefinitions.Count;
                    int startRow = gridMain.RowDefinitions.Count;

                    gridMain.AddChild(_gridTip, 0, startRow, 0, endRow);

                    // The maximum Z-index draws the tip above every other child of gridMain.
                    Panel.SetZIndex(_gridTip, Int32.MaxValue);

                    // Deferred to ApplicationIdle so layout has run and TranslatePoint returns the
                    // button's real offset within gridMain.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //获取设置按钮的坐标
                        var Ponit = btnLocakContractOverPriceSet.TranslatePoint(new Point(0, 0), gridMain);

                        _gridTip.Visibility = Visibility.Visible;
                        // Places the tip 30 units below the button's top-left corner; a button at
                        // (0, 40) gives a margin of (0, 70, 0, 0).
                        _gridTip.Margin = new Thickness(Ponit.X, Ponit.Y + 30, 0, 0);

                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
                }
            }            
        }

        void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseOverPriceTip();
        }

        void CloseOverPriceTip()
        {
            // The flag is written only if the tip was built, so closing before any tip exists
            // keeps it pending for a later load.
            if(_gridTip != null)
            {
                _gridTip.Visibility = Visibility.Collapsed;
                //记录不再弹
                SettingManager.Instance.SetValue("OverPriceTip", "false");
            }
        }
        #endregion
    }

    /// <summary>
    /// Plain holder pairing a kind string with a type string; both stay null until set.
    /// </summary>
    class KindTypeConverterItem
    {
        private string _kind;
        /// <summary>
        /// 品种
        /// </summary>
        public string Kind { get { return _kind; } set { _kind = value; } }

        private string _type;
        /// <summary>
        /// 类别
        /// </summary>
        public string Type { get { return _type; } set { _type = value; } }

        public KindTypeConverterItem() : base()
        { }

    }
}
