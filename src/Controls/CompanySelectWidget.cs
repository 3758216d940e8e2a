/*
 * A WPF panel that lets the user pick a futures company and then one of that company's counters,
 * raising Confirm with the pair or Cancel. The constructor may first narrow the shared company
 * list to one company named in a local ini file, and then builds the layout and the company
 * buttons. Choosing a company button rebuilds the counter column through LoadCounter, and the
 * chosen company and counter are kept in SelectedCompany and SelectedCounter until Confirm. Two
 * tabs switch between trading companies and simulated-trading companies, and a link opens a search
 * mode that looks companies up remotely. Arrow and page keys move the company selection, and Enter
 * confirms.
 */
using Flight.Base;
using Flight.Company;
using Flight.FutureTrader.Windows;
using Flight.Sdk;
using Flight.TradeCore;
using Flight.TradeCore.Base;
using Flight.UIControl.Controls;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Flight.FutureTrader.Controls
{
    public class CompanySelectWidget : Widget
    {
        /// <summary>
        /// True while the search layout is shown; HandlePreviewKeyDown then ignores keys so that
        /// Enter reaches the search box instead of confirming.
        /// </summary>
        private bool searchMode;
        /// <summary>
        /// One link with two uses, chosen by its Tag: "Company" opens search mode and
        /// "SimulatadTrade" opens the simulated-trading introduction dialog. TagSelectedEvent_Click
        /// swaps the text and Tag together, so the two must stay in step.
        /// </summary>
        private TextBlock _txtMoreComp;
        /// <summary>
        /// 全网搜索中
        /// </summary>
        private Border waitTip;

        #region Layout变量
        private Grid gridMain = new Grid() { Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FCFCFC")) };
        /// <summary>
        /// FocusVisualStyle is null so no focus rectangle shows when the constructor and Show focus
        /// this grid to receive keyboard navigation.
        /// </summary>
        public Grid gridCompany = new Grid() { FocusVisualStyle = null };
        /// <summary>
        /// Holds one row per company category. InitCompany fills it, and it is hidden during search
        /// so that the search results take its place.
        /// </summary>
        private StackPanel stackCompany = new StackPanel() { Orientation = Orientation.Vertical, Name = "stackCompany", Margin = new Thickness(10, 0, 0, 0) };
        /// <summary>
        /// Holds the counter buttons of the current company; LoadCounter clears and refills it.
        /// </summary>
        private StackPanel stackCounter = new StackPanel() { Orientation = Orientation.Vertical, Name = "stackCounter" };

        private Label lblBack = new Label()
        {
            Content = "选择期货公司",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#637182")),
            Padding = new Thickness(10, 0, 0, 0),
            VerticalContentAlignment = VerticalAlignment.Center
        };

        private TextBlock _futuresCompany = new TextBlock()
        {
            Text = "期货公司",
            FontSize = 14,
            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#637182")),
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD")),
            Padding = new Thickness(13, 4, 13, 4),
            VerticalAlignment = VerticalAlignment.Center,
            Height = 26,
            Width = 84
        };

        /// <summary>
        /// Wraps the simulated-trading tab text so the red dot from AddRedPointWhenFirst can be
        /// laid over its top-right corner.
        /// </summary>
        private Grid gridSimulate = new Grid();

        private TextBlock _simulatedTrade = new TextBlock()
        {
            Text = "模拟交易",
            FontSize = 14,
            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#637182")),
            Padding = new Thickness(13, 4, 13, 4),
            VerticalAlignment = VerticalAlignment.Center,
            Height = 26,
            Width = 84,
        };

        private Button btnConfirm = new Button() { Content = "确认", Width = 78, Height = 26, Margin = new Thickness(0, 0, 10, 0) };
        private Button btnCancel = new Button() { Content = "取消", Width = 78, Height = 26 };

        private TextBox txtSearch = new TextBox()
        {
            Width = 160,
            Height = 22,
            IsEnabled = true,
            IsReadOnly = false
        };
        private Button btnSearch = new Button()
        {
            Content = "搜索",
            Width = 70,
            Height = 22
        };
        
        private StackPanel panelSearch = new StackPanel()
        {
            Orientation = Orientation.Horizontal
        };

        /// <summary>
        /// Search results area. It shares gridCompany column 0 with the company list and is shown
        /// only in search mode.
        /// </summary>
        private WrapPanel panelSearchCompany = new WrapPanel()
        {
            Margin = new Thickness(10, 0, 0, 0)
        };
        /// <summary>
        /// Reused message block for hints, empty input and no results. SetSearchCompany and
        /// SearchAndShow change its text and add it back after clearing the panel.
        /// </summary>
        private TextBlock tbSearchNull = new TextBlock()
        {
            Margin = new Thickness(10),
            Text = "暂无该期货公司！"
        };
        #endregion

        /// <summary>
        /// Company buttons in display order: category first, then name within the category.
        /// Keyboard navigation moves by index through this flat list, so it crosses from one
        /// category row to the next.
        /// </summary>
        private CompanyBtnCollection CompBtnCollection = new CompanyBtnCollection();
        private CounterBtnCollection CounterBtnCollection = new CounterBtnCollection();
        /// <summary>
        /// Raised only from btnConfirm_Click, and only after a company and a counter have both been
        /// chosen; the widget hides itself first.
        /// </summary>
        public event Action<ICompany, Counter> Confirm;
        public event Action Cancel;
        /// <summary>
        /// Picks the filter InitCompany uses: true lists trading companies, false lists
        /// simulated-trading companies.
        /// </summary>
        private bool _currentSelectIsTradeCompany = true;
        /// <summary>
        /// Set by AddSimulateMatch once a match account is found. InitCompany reads it, so the
        /// "MoNiContest" company only appears after the company list is rebuilt, for example by
        /// switching tabs.
        /// </summary>
        private bool _hasSimulateTrade = false;
        private Ellipse redPoint;
        /// <summary>
        /// Set by FilterForSpecialCommpany when the ini file names a single company. InitMainGrid
        /// then leaves out the simulated tab, the tab click handlers and the search link.
        /// </summary>
        private bool isSpecialCommpany = false;
        public CompanySelectWidget()
        {
            Height = 256;
            Width = 443;
            Background = new SolidColorBrush(Colors.White);
            // Must run before InitMainGrid, because the layout reads isSpecialCommpany, and before
            // InitCompany, because it can shrink the shared company list.
            FilterForSpecialCommpany();
            InitMainGrid();

            InitCompany();

            Content = gridMain;
            PreviewKeyDown += HandlePreviewKeyDown;
            gridCompany.Focusable = true;
            // Focus goes to the company grid so that arrow keys and Enter reach
            // HandlePreviewKeyDown at once.
            gridCompany.Focus();

            Loaded += CompanySelectWidget_Loaded;
            IsVisibleChanged += CompanySelectWidget_IsVisibleChanged;
        }

        async private void CompanySelectWidget_Loaded(object sender, RoutedEventArgs e)
        {
            // ConfigureAwait(false) lets the code after GetMatchAccount resume without capturing
            // the current synchronization context.
            await AddSimulateMatch(UserManger.UserInfo.UserID).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the simulated-trading service for this user's match account, passing an empty
        /// second argument. A zero ErrorNo with non-empty Data counts as having one. The red dot is
        /// added only when SimulateTrade also reports that the match is new.
        /// </summary>
        private async Task AddSimulateMatch(string userID)
        {
            var resMatch = await SimulateTrade.GetMatchAccount(userID, ""); 
            if(resMatch.ErrorNo == 0 && !string.IsNullOrEmpty(resMatch.Data))
            {
                _hasSimulateTrade = true;
                if(SimulateTrade.IsNewSimulateMatch())
                {
                    AddRedPointWhenFirst();       
                }
            }
        }

        /// <summary>
        /// Places a 7×7 dot in the rise colour at the top right of the simulated-trading tab.
        /// Clicking that tab collapses it.
        /// </summary>
        private void AddRedPointWhenFirst()
        {
            redPoint = new Ellipse()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
            redPoint.Height = 7;
            redPoint.Width = 7;
            redPoint.Margin = new Thickness(0, 4, 6, 0);
            redPoint.Fill = Theme.ResourceSolidColorBrush(BrushKeys.DataRise);
            redPoint.Stroke = Theme.ResourceSolidColorBrush(BrushKeys.DataRise);
            gridSimulate.Children.Add(redPoint);
        }

        /// <summary>
        /// Each time the widget becomes visible, search mode is turned off so it reopens on the
        /// normal company list. Nothing is reset while the app is embedded.
        /// </summary>
        private void CompanySelectWidget_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AppManager.GetInstance().IsEmbeding)
            {
                return;
            }
            //每次显示的时候复原为非搜索状态
            if ((bool)e.NewValue)
            {
                SetSearchCompany(false);
            }
        }

        /// <summary>
        /// Switches between the two tabs by comparing the clicked text with the tab captions. Each
        /// branch clears the old company buttons, recolours the tabs, sets the type flag, retargets
        /// the bottom link and rebuilds the list. It then marks the first company as current at
        /// index 0 and loads that company's counters. Clicks that do not come from a TextBlock are
        /// swallowed.
        /// </summary>
        private void TagSelectedEvent_Click(object sender, MouseButtonEventArgs e)
        {
            TextBlock tagBlock = e.Source as TextBlock;
            if (tagBlock == null)
            {
                e.Handled = true;
                return;
            }
            if (tagBlock.Text.Equals("期货公司"))
            {
                // The button list must be cleared before InitCompany, which appends to it;
                // otherwise index 0 and the keyboard indexes would still point at the previous
                // tab's buttons.
                CompBtnCollection.CompanyBtns.Clear();
                _simulatedTrade.Background = null;
                _futuresCompany.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD"));
                _currentSelectIsTradeCompany = true;
                _txtMoreComp.Text = "没有想要的公司？搜索更多...";
                _txtMoreComp.Tag = "Company";
                stackCompany.Children.Clear();
                InitCompany();
                // An empty list, for example no simulated companies, leaves the counters column as
                // it was.
                var company = CompBtnCollection.CompanyBtns.FirstOrDefault();
                if (company != null)
                {
                    CompBtnCollection.Current = company;
                    CompBtnCollection.SelectedIndex = 0;
                    CompBtnCollection.Current.IsSelected = true;
                    var target = company.Tag as ICompany;
                    if (target != null)
                    {
                        LoadCounter(target.CompanyID);
                    }
                }
            }
            else if (tagBlock.Text.Equals("模拟交易"))
            {
                CompBtnCollection.CompanyBtns.Clear();
                _futuresCompany.Background = null;
                _simulatedTrade.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD"));
                _currentSelectIsTradeCompany = false;
                _txtMoreComp.Text = "期货通模拟交易说明";
                _txtMoreComp.Tag = "SimulatadTrade";
                stackCompany.Children.Clear();
                InitCompany();
                var company = CompBtnCollection.CompanyBtns.FirstOrDefault();
                if (company != null)
                {
                    CompBtnCollection.Current = company;
                    CompBtnCollection.SelectedIndex = 0;
                    CompBtnCollection.Current.IsSelected = true;
                    var target = company.Tag as ICompany;
                    if (target != null)
                    {
                        LoadCounter(target.CompanyID);
                    }
                }
                // Records that the simulated tab was opened, and hides the new-match dot if one
                // was added.
                SimulateTrade.SimulateMatchClicked();
                if(redPoint != null)
                {
                    redPoint.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Builds the outer layout: a 4×5 grid whose fixed 25-pixel outer columns frame two star
        /// columns in a 2:3 ratio. Its rows are a 26-pixel header, a 26-pixel tab row, the company
        /// area and the button bar in a 7:1 ratio, and a 7-pixel bottom gap. It then fills
        /// gridCompany with the company list, the counter list, the search results panel and the
        /// waiting tip.
        /// </summary>
        private void InitMainGrid()
        {
            #region gridMain
            gridMain.AddColomns(new GridLength(25), new GridLength(2, GridUnitType.Star), new GridLength(3, GridUnitType.Star), new GridLength(25));
            gridMain.AddRows(new GridLength(26), new GridLength(26), new GridLength(7, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(7));

            StackPanel panelBack = new StackPanel() { Orientation = Orientation.Horizontal };
            var back = new PrivotecIcon("ArrowToLeftWithHandle") { Width = 14, Height = 10 };
            // The back arrow behaves like Cancel.
            back.MouseDown += btnCancel_Click;
            panelBack.Children.Add(back);
            panelBack.Children.Add(lblBack);

            StackPanel panelPageTag = new StackPanel() { Orientation = Orientation.Horizontal, Height = 26 };
            Border padding = new Border() { BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD")), BorderThickness = new Thickness(1) };
            padding.Child = _futuresCompany;
            Border simulatePadding = new Border() { BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD")), BorderThickness = new Thickness(1) };
            gridSimulate.Children.Add(_simulatedTrade);
            simulatePadding.Child = gridSimulate;
            if(!isSpecialCommpany)
            {
                _futuresCompany.MouseDown += TagSelectedEvent_Click;
                _simulatedTrade.MouseDown += TagSelectedEvent_Click;
            }
            panelPageTag.Children.Add(padding);
            if (!isSpecialCommpany)
            {
                panelPageTag.Children.Add(simulatePadding);
            }


            // The search bar sits in the same header cell as the back label. Its white background
            // covers that label while the bar is visible.
            panelSearch.Margin = new Thickness(20, 0, 0, 0);
            panelSearch.Background = new SolidColorBrush(Colors.White);
            txtSearch.Style = new Style();

            btnSearch.Margin = new Thickness(5, 0, 0, 0);
            btnSearch.SetValue(Button.StyleProperty, Theme.CurrentResources["BtnDefault"]);
            panelSearch.Children.Add(txtSearch);
            panelSearch.Children.Add(btnSearch);
            // Hidden until SetSearchCompany(true) shows it.
            panelSearch.Visibility = Visibility.Collapsed;
            //搜索公司
            txtSearch.KeyDown += TxtSearch_KeyDown;
            btnSearch.Click += BtnSearch_Click;

            DockPanel panelBtn = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Stretch, LastChildFill = false };

            _txtMoreComp = new TextBlock()
            {
                Tag = "Company",
                Text = "没有想要的公司？搜索更多...",
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            _txtMoreComp.Foreground = new SolidColorBrush(Colors.Blue);
            _txtMoreComp.Cursor = Cursors.Hand;
            _txtMoreComp.MouseEnter += TxtMoreComp_MouseEnter;
            _txtMoreComp.MouseLeave += TxtMoreComp_MouseLeave;
            _txtMoreComp.MouseDown += TxtMoreComp_MouseDown;
            if(!isSpecialCommpany)
            {
                 // In single-company mode the search link is left out, so search mode cannot be
                 // entered.
                 panelBtn.AddChild(_txtMoreComp, Dock.Left);
            }
            panelBtn.AddChild(btnCancel, Dock.Right);
            panelBtn.AddChild(btnConfirm, Dock.Right);
            btnConfirm.SetValue(Button.StyleProperty, Theme.CurrentResources["BtnDefault"]);
            btnCancel.SetValue(Button.StyleProperty, Theme.CurrentResources["BtnNormal"]);

            btnConfirm.Click += btnConfirm_Click;
            btnCancel.Click += btnCancel_Click;

            gridMain.AddChild(panelBack, 1, 0);
            // Because gridCompany defines only columns, its AddChild calls show that the first
            // number is the column and the second the row. Items placed in columns 1 and 2 here
            // span both star columns.
            gridMain.AddChild(panelSearch, 1, 0, 2, 1);
            gridMain.AddChild(panelPageTag, 1, 1, 2, 1);
            gridMain.AddChild(gridCompany, 1, 2, 2, 1);
            gridMain.AddChild(panelBtn, 1, 3, 2, 1);
            #endregion

            #region gridCompany
            // Column 0 (270 px) holds the company list and the search results, and the star column
            // 2 holds the counters. The Auto column 1 is left empty.
            gridCompany.AddColomns(new GridLength(270), GridLength.Auto, new GridLength(1, GridUnitType.Star));

            Border compBorder = new Border
            {
                BorderThickness = new Thickness(1, 1, 0, 1),
                BorderBrush = new SolidColorBrush(Colors.Gainsboro)
            };
            var compScroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Padding = new Thickness(5)
            };
            compScroll.Content = stackCompany;
            compBorder.Child = compScroll;

            Border counterBorder = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Colors.Gainsboro)
            };
            var counterScroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };
            counterScroll.Content = stackCounter;

            counterBorder.Child = counterScroll;

            gridCompany.AddChild(compBorder, 0, 0);
            gridCompany.AddChild(counterBorder, 2, 0);

            //搜索时的布局
            gridCompany.AddChild(panelSearchCompany, 0, 0);
            panelSearchCompany.Children.Add(tbSearchNull);
            panelSearchCompany.Visibility = Visibility.Collapsed;

            //搜索提示
            waitTip = new Border()
            {
                BorderThickness = new Thickness(0),
                Width = 151,
                Height = 31,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = 0.6,
                CornerRadius = new CornerRadius(4)
            };
            waitTip.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
            var waitSp = new TextBlock()
            {
                Text = "全网搜索中，请稍后...",
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            waitSp.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            waitTip.Child = waitSp;
            // Added with no column set, so it stays in column 0 and is centred over the search
            // results while a search runs.
            gridCompany.Children.Add(waitTip);
            waitTip.Visibility = Visibility.Collapsed;
            #endregion
        }

        /// <summary>
        /// 选择公司或搜索公司的布局切换
        /// </summary>
        /// <param name="isShow"></param>
        private void SetSearchCompany(bool isShow)
        {
            // Only the visibility of controls changes here; the company buttons and their
            // selection are kept for when search mode ends.
            searchMode = isShow;
            if (isShow)
            {
                // Focus is taken off the company grid so typing goes to the search box.
                gridCompany.Focusable = false;
                //显示搜索栏
                stackCompany.Visibility = Visibility.Collapsed;
                // The counters are cleared because no company is chosen in search mode yet.
                // Leaving search mode does not rebuild them.
                stackCounter.Children.Clear();
                panelSearch.Visibility = Visibility.Visible;

                panelSearchCompany.Children.Clear();
                panelSearchCompany.Visibility = Visibility.Visible;
                txtSearch.Text = string.Empty;
                tbSearchNull.Text = "请输入期货公司，如“示例”或“示例期货”";
                panelSearchCompany.Children.Add(tbSearchNull);
            }
            else
            {
                panelSearch.Visibility = Visibility.Collapsed;
                panelSearchCompany.Visibility = Visibility.Collapsed;
                stackCompany.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only Return starts a search. The text is trimmed and handled in the same way as the
        /// search button.
        /// </summary>
        private async void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            var txt = txtSearch.Text.Trim();
            await SearchAndShow(txt);
            e.Handled = true;
        }

        private async void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            var txt = txtSearch.Text.Trim();
            await SearchAndShow(txt);
        }

        /// <summary>
        /// Runs one search at a time. The disabled search button is the busy flag, and Return
        /// checks it too. Blank input only shows an error in the message block. The waiting tip
        /// stays up for at least two seconds in total. Each result becomes a button that carries
        /// the company in its Tag. Errors are logged and the button and tip are always restored.
        /// </summary>
        private async Task SearchAndShow(string txt)
        {
            if (!btnSearch.IsEnabled)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(txt))
            {
                tbSearchNull.Text = "输入不能为空！";
                return;
            }

            //搜索
            btnSearch.IsEnabled = false;

            try
            {
                waitTip.Visibility = Visibility.Visible;
                panelSearchCompany.Children.Clear();

                var dt = DateTime.Now;
                var companies = await SearchCompany.Search(txt, false);
                // Measures how long the lookup took so the extra wait below can be computed.
                double cost = (DateTime.Now - dt).TotalMilliseconds;

                // Sleeps on a thread-pool thread so the UI stays responsive. Example: a 500 ms
                // lookup adds 1500 ms; a lookup of 2000 ms or more adds nothing.
                await Task.Run(() =>
                {
                    if (cost < 2000)
                    {
                        System.Threading.Thread.Sleep(2000 - (int)cost);
                    }
                });

                waitTip.Visibility = Visibility.Collapsed;
                if (companies == null || companies.Count == 0)
                {
                    tbSearchNull.Text = "暂无该期货公司！";
                    panelSearchCompany.Children.Add(tbSearchNull);
                }
                else
                {

                    foreach (var c in companies)
                    {
                        CustomButton btnCompanyEx = new CustomButton()
                        {
                            Content = c.CompanyName,
                            Margin = new Thickness(10)
                        };

                        btnCompanyEx.Tag = c;
                        btnCompanyEx.Click += BtnCompanyEx_Click;
                        panelSearchCompany.Children.Add(btnCompanyEx);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
            }
            finally
            {
                waitTip.Visibility = Visibility.Collapsed;
                btnSearch.IsEnabled = true;
            }
        }

        /// <summary>
        /// Selection among search results. All result buttons are cleared and the clicked one is
        /// marked. The company is stored directly and the counter choice is reset until LoadCounter
        /// picks one. LoadCounter looks the ID up in CompanyCollection, so a result that is missing
        /// there leaves the counters column empty and Confirm does nothing.
        /// </summary>
        private void BtnCompanyEx_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in panelSearchCompany.Children)
            {
                (item as CustomButton).IsSelected = false;
            }
            var btn = sender as CustomButton;
            var companyTag = btn.Tag as ICompany;
            if (companyTag == null)
            {
                return;
            }
            btn.IsSelected = true;

            SelectedCompany = companyTag;
            SelectedCounter = null;
            stackCounter.Children.Clear();
            LoadCounter(companyTag.CompanyID);
        }

        private void TxtMoreComp_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).TextDecorations = null;
        }

        private void TxtMoreComp_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).TextDecorations = TextDecorations.Underline;
        }

        /// <summary>
        /// Acts on the link's current Tag. "Company" enters search mode; "SimulatadTrade" opens the
        /// introduction as a modal dialog owned by the window that contains the widget, and does
        /// nothing when no such window is found.
        /// </summary>
        private void TxtMoreComp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ///初始化搜索界面
            var tag = (sender as TextBlock).Tag.ToString();
            if (tag.Equals("Company"))
            {
                SetSearchCompany(true);
            }
            else if(tag.Equals("SimulatadTrade"))
            {
                BaseWindow window = BaseWindow.GetParentWindow(this);
                if(window != null)
                {
                    SimulatedTradeIntroduceWindow wnd = new SimulatedTradeIntroduceWindow(window);
                    wnd.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 初始化公司
        /// </summary>
        private void InitCompany()
        {
            // Lists companies of the current tab's type, sorted by name and then grouped by
            // Category. GroupBy keeps the sorted order within each group, so each row is
            // alphabetical, and the rows are ordered by category key.
            Predicate<ICompany> filter = x => x.CompanyType == CompanyType.TradeCompany;
            if (!_currentSelectIsTradeCompany)
            {
                filter = x => x.CompanyType == CompanyType.SimulatedTradeCompany;
            }
            var comps = CompanyCollection.Companies.FindAll(filter)
                .OrderBy(r => r.CompanyName)
                .GroupBy(r => r.Category)
                .OrderBy(r => r.Key);

            foreach (var group in comps)
            {
                // One row per category: a narrow grey label with the key, a 220-pixel wrapping
                // panel of buttons, then a thin divider.
                StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
                Label lbl = new Label()
                {
                    Content = group.Key,
                    Margin = new Thickness(0, 0, 15, 0),
                    Padding = new Thickness(0),
                    Width = 15,
                    FontSize = 13,
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9B9B9B")),
                    HorizontalContentAlignment = HorizontalAlignment.Center
                };
                WrapPanel wrapPanel = new WrapPanel() { Orientation = Orientation.Horizontal, Width = 220 };
                foreach (var company in group)
                {
                    // The "MoNiContest" entry is left out until a match account is known, and it
                    // is shown after a fire icon when it appears.
                    if(company.CompanyID == "MoNiContest")
                    {
                        if(!_hasSimulateTrade)
                        {
                            continue;
                        }
                        var icon = new PrivotecIcon("DrawingGroup.Fire", "PalleteBrush.Rise", "PalleteBrush.Rise")
                        {
                            Width = 14,
                            Height = 14,
                            Margin = new Thickness(2, 2, 2, 2),
                        };
                        wrapPanel.Children.Add(icon);
                    }
                    CustomButton btn = new CustomButton()
                    {
                        Content = company.CompanyName,
                        Margin = new Thickness(0, 0, 20, 0),
                        MaxWidth = 80,
                        Tag = company
                    };
                    // Added in display order, so index order follows the keyboard order described
                    // on CompBtnCollection.
                    CompBtnCollection.CompanyBtns.Add(btn);
                    btn.Click += OnCompanyClick;
                    btn.Selected += OnCompanySelected;
                    wrapPanel.Children.Add(btn);
                }

                Border border = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(33, 2, 12, 4),
                    Height = 1,
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E1E5E8")),
                    Opacity = 0.6
                };

                panel.Children.Add(lbl);
                panel.Children.Add(wrapPanel);
                stackCompany.Children.Add(panel);
                stackCompany.Children.Add(border);
            }
        }

        /// <summary>
        /// A click on an unselected company moves the highlight from the collection's current
        /// button to this one; clicking the already selected button does nothing. The company is
        /// stored through OnCompanySelected, which handles the button's Selected event.
        /// </summary>
        private void OnCompanyClick(object sender, RoutedEventArgs args)
        {
            var target = sender as CustomButton;
            if (target.IsSelected)
            {
                return;
            }
            CompBtnCollection.Current.IsSelected = false;
            target.IsSelected = true;
        }

        /// <summary>
        /// Makes the selected button's company the chosen one, records the button as current and
        /// loads its counters. Choosing "MoNiContest" also sends a usage event to CbasCenter.
        /// </summary>
        private void OnCompanySelected(object sender)
        {
            var target = sender as CustomButton;
            var comp = target.Tag as ICompany;
            if (comp == null)
            {
                return;
            }

            SelectedCompany = comp;
            CompBtnCollection.Current = target;
            LoadCounter(comp.CompanyID);

            //打点,公司选择
            if(comp.CompanyID == "MoNiContest")
            {
                Sdk.CbasCenter.SendCbas(128, Sdk.FInputDevice.MOUSE_BUTTON, Sdk.FUserInput.DOUBLE_CLK, "模拟大赛", "期货公司选择");
            }
        }

        /// <summary>
        /// Rebuilds the counter column for a company ID and pre-selects the counter with counterID,
        /// falling back to the first one. Example: counters with IDs 5 and 7 and counterID 7 select
        /// index 1; counterID 0 matches neither, so index 0 is chosen. An unknown company or a null
        /// CounterList returns early and leaves the old counters in place.
        /// </summary>
        private void LoadCounter(string companyID, int counterID = 0)
        {
            var comp = CompanyCollection.Companies.Where(r => r.CompanyID == companyID).FirstOrDefault();
            if (comp == null || comp.CounterList == null)
            {
                return;
            }
            int selectIndex = comp.CounterList.FindIndex(x => x.CounterID == counterID);

            // Both the button list and the panel are cleared, so indexes in CounterBtnCollection
            // match what is on screen.
            CounterBtnCollection.CounterBtns.Clear();
            stackCounter.Children.Clear();
            foreach (var counter in comp.CounterList)
            {
                CustomButton btn = new CustomButton()
                {
                    Content = counter.CounterName,
                    Height = 21,
                    CornerRadius = new CornerRadius(0),
                    Tag = counter
                };
                btn.Click += OnCounterClick;
                btn.Selected += OnCounterSelected;
                CounterBtnCollection.CounterBtns.Add(btn);
                stackCounter.Children.Add(btn);
            }

            // The index is handed to the collection, and the button it then reports as current is
            // marked selected.
            CounterBtnCollection.SelectedIndex = selectIndex < 0 ? 0 : selectIndex;
            CounterBtnCollection.Current.IsSelected = true;
        }

        /// <summary>
        /// Same pattern as OnCompanyClick, applied to counters.
        /// </summary>
        private void OnCounterClick(object sender, RoutedEventArgs args)
        {
            var target = sender as CustomButton;
            if (target.IsSelected)
            {
                return;
            }

            CounterBtnCollection.Current.IsSelected = false;
            target.IsSelected = true;
        }

        /// <summary>
        /// Stores the counter carried in the selected button's Tag as the chosen counter; buttons
        /// without a Counter tag are ignored.
        /// </summary>
        private void OnCounterSelected(object sender)
        {
            var target = sender as CustomButton;
            if (target == null)
            {
                return;
            }

            var comp = target.Tag as Counter;
            if (comp == null)
            {
                return;
            }

            CounterBtnCollection.Current = target;
            SelectedCounter = comp;
        }

        /// <summary>
        /// Enter reaches this method too, through HandlePreviewKeyDown with null arguments, which
        /// this method never reads.
        /// </summary>
        void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedCompany == null || SelectedCounter == null)
            {
                return;
            }
            Visibility = Visibility.Collapsed;
            if (Confirm != null)
            {
                Confirm(SelectedCompany, SelectedCounter);
            }
        }
        /// <summary>
        /// Reopens the widget with a preferred company and counter. The counter ID is used only
        /// when the company is found in the current button list. Example: Show("A", 3) with A at
        /// index 4 selects index 4 and counter 3; with A missing it selects index 0 and LoadCounter
        /// falls back to its first counter. Focus then returns to the company grid for keyboard
        /// use.
        /// </summary>
        public void Show(string companyID = "", int counterID = 0)
        {
            //处理公司
            int selectIndex = CompBtnCollection.CompanyBtns.FindIndex(x => (x.Tag as ICompany).CompanyID == companyID);

            // The previous company button is cleared first so that only one stays highlighted
            // after the index changes.
            CompBtnCollection.Current.IsSelected = false;
            CompBtnCollection.SelectedIndex = selectIndex < 0 ? 0 : selectIndex;
            CompBtnCollection.Current.IsSelected = true;

            LoadCounter(CompBtnCollection.CurrentCompany.CompanyID, selectIndex >= 0 ? counterID : 0);

            if (Visibility != System.Windows.Visibility.Visible)
            {
                Visibility = System.Windows.Visibility.Visible;
            }

            gridCompany.Focusable = true;
            gridCompany.Focus();
        }

        /// <summary>
        /// Chosen company and counter; both must be set before Confirm is raised.
        /// </summary>
        private ICompany SelectedCompany;
        private Counter SelectedCounter;
        /// <summary>
        /// Used by the Cancel button and the back arrow. It hides the widget and raises Cancel.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Visibility = Visibility.Collapsed;
            if (Cancel != null)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Keyboard control outside search mode. Enter confirms. Left/Up and Right/Down step one
        /// place through the flat company list and stop at either end. PageUp and PageDown jump to
        /// the first and last company. These keys are marked handled so the scroll viewers do not
        /// react to them as well.
        /// </summary>
        private void HandlePreviewKeyDown(object obj, KeyEventArgs e)
        {
            if (searchMode)
            {
                return;
            }
            if (e.Key == Key.Return)
            {
                btnConfirm_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.PageUp || e.Key == Key.PageDown)
            {
                switch (e.Key)
                {
                    case Key.Left:
                    case Key.Up://选中同一行的上一个
                        // Example: from index 0 this gives -1, which fails the bounds check, so
                        // the selection stays on the first company.
                        int preIdx = CompBtnCollection.SelectedIndex - 1;
                        if (preIdx >= 0 && preIdx < CompBtnCollection.CompanyBtns.Count)
                        {
                            CompBtnCollection.Current.IsSelected = false;
                            CompBtnCollection.CompanyBtns[preIdx].IsSelected = true;
                            CompBtnCollection.SelectedIndex = preIdx;
                        }
                        break;
                    case Key.Right:
                    case Key.Down://选中同一行的下一个
                        int nextIdx = CompBtnCollection.SelectedIndex + 1;
                        if (nextIdx >= 0 && nextIdx < CompBtnCollection.CompanyBtns.Count)
                        {
                            CompBtnCollection.Current.IsSelected = false;
                            CompBtnCollection.CompanyBtns[nextIdx].IsSelected = true;
                            CompBtnCollection.SelectedIndex = nextIdx;
                        }
                        break;
                    case Key.PageUp://选中公司最前面的
                        int firstIdx = 0;
                        CompBtnCollection.Current.IsSelected = false;
                        CompBtnCollection.CompanyBtns[firstIdx].IsSelected = true;
                        CompBtnCollection.SelectedIndex = firstIdx;
                        break;
                    case Key.PageDown://选中公司最后面的
                        int lastIdx = CompBtnCollection.CompanyBtns.Count - 1;
                        CompBtnCollection.Current.IsSelected = false;
                        CompBtnCollection.CompanyBtns[lastIdx].IsSelected = true;
                        CompBtnCollection.SelectedIndex = lastIdx;
                        break;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reads section "Commpany", key "CommpanyID" from users\FutureCommpany.ini under the base
        /// directory. A missing file or empty value changes nothing. Otherwise every company with a
        /// different ID is removed from the shared CompanyCollection.Companies, so other readers of
        /// that collection see the reduced list too. Errors are logged and the full list stays in
        /// place.
        /// </summary>
        private void FilterForSpecialCommpany()
        {
            try
            {
                var sFilePath = System.IO.Path.Combine(Helpers.BaseDirectory, "users\\FutureCommpany.ini");
                if (!System.IO.File.Exists(sFilePath))
                    return;

                var sStringBuilder = new System.Text.StringBuilder(1024);
                // The value is read into a 1024-character buffer, with an empty default when the
                // key is absent.
                WindowsApi.GetPrivateProfileString("Commpany", "CommpanyID", "", sStringBuilder, 1024, sFilePath);
                if (sStringBuilder.ToString().Length > 0)
                {
                    CompanyCollection.Companies.RemoveAll((item) => { return item.CompanyID != sStringBuilder.ToString(); });
                    isSpecialCommpany = true;
                    Logger.LogInfo("FilterForSpecialCommpany  移除不为" + sStringBuilder.ToString() + "的commpany");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
            }
        }
    }
}
