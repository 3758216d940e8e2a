/*
 * Shows summed fund figures for the broker accounts chosen in the embedded multi-account selector.
 * Asset snapshots come from the asset data center, either pushed through OnAssetInfoChanged or
 * pulled when the selection changes or subscription starts. They are cached per account, added up
 * field by field over the selected accounts, and formatted into an AssetViewModel that is bound as
 * the DataContext. Which of the twenty numbered items are visible, and in what order, comes from a
 * per-user INI file. A trade lock pauses pushed refreshes until the unlock handler recomputes the
 * totals.
 */
using Flight.Base;
using Flight.FutureTrader.MultiTrade;
using Flight.Sdk.Business;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Hevo.Sdk.ModuleModel;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Flight.FutureTrader.CustomControls
{
    /// <summary>
    ///CustomAssetControl.xaml 的交互逻辑
    /// </summary>
    public partial class CustomAssetControl : UserControl, INewThemeColorChangedInterface
    {
        /// <summary>
        /// Latest snapshot per account. Entries are only added or replaced, never removed, so
        /// deselected accounts stay cached and are filtered out when totals are computed.
        /// </summary>
        private ConcurrentDictionary<BrokerAccount, AssetInfo> _assetDic = new ConcurrentDictionary<BrokerAccount, AssetInfo>();
        private AssetViewModel _assetViewModel;
        /// <summary>
        /// Maps item ID (1 to 20) to its label; these IDs are the keys used by the switch in
        /// AnalysisAssetInfo and by the comma-separated list saved in the settings file.
        /// </summary>
        private Dictionary<int, string> _dicAsset;
        protected MultiAccountsControl _accountControl;

        private readonly string _currencyText = Flight.Base.Currency.CNY.GetEnumDescription();
        public CustomAssetControl(MultiAccountsControl accountControl)
        {
            this.InitializeComponent();
            // Init runs before _accountControl is assigned, so building the view model must not
            // depend on the account selector.
            this.Init();
            this._accountControl = accountControl;
            this.plMultiAccountsControl.Children.Add(this._accountControl);
            // Subscribes at construction; StartSubscribeAssetInfo removes the handler before
            // adding it, so a later start does not double the subscription.
            DataCenterManger.AssestCenter.OnAssetInfoChanged += Instance_OnAssetInfoChanged;
            this.Loaded += CustomAssetControl_Loaded;
            this._accountControl.SelectorChanged += ControlAccount_SelectorChanged;
            TradeLockManager.LockTrade += TradeLockManager_LockTrade;
            TradeLockManager.UnlockTrade += TradeLockManager_UnlockTrade;
        }

        private void TradeLockManager_UnlockTrade()
        {
            // Recomputes from the cache before clearing the flag, so snapshots cached during the
            // lock are shown at once.
            this.UpdateAssetInfo(this._accountControl.GetSelectedAccounts());
            _stopRefresh = false;
        }

        /// <summary>
        /// While true, Instance_OnAssetInfoChanged still caches incoming snapshots but skips
        /// recalculating the display.
        /// </summary>
        private bool _stopRefresh;
        private void TradeLockManager_LockTrade()
        {
            _stopRefresh = true;
        }

        #region 界面逻辑
        private void Init()
        {
            InitAssetDic();
            InitViewModel();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so this runs only once, from Init in the
        /// constructor.
        /// </summary>
        private void InitAssetDic()
        {
            if (this._dicAsset == null)
            {
                this._dicAsset = new Dictionary<int, string>();
            }

            this._dicAsset.Add(1, "可用资金");
            this._dicAsset.Add(2, "资金使用率");
            this._dicAsset.Add(3, "盯市浮盈");
            this._dicAsset.Add(4, "平仓盈亏");
            this._dicAsset.Add(5, "期初权益");
            this._dicAsset.Add(6, "市值权益");
            this._dicAsset.Add(7, "保证金");
            this._dicAsset.Add(8, "挂单保证金");
            this._dicAsset.Add(9, "出入金");
            this._dicAsset.Add(10, "可取资金");
            this._dicAsset.Add(11, "静态权益");
            this._dicAsset.Add(12, "币种");
            this._dicAsset.Add(13, "期权市值");
            this._dicAsset.Add(14, "权利金");
            this._dicAsset.Add(15, "货币质入");
            this._dicAsset.Add(16, "货币质出");
            this._dicAsset.Add(17, "可质押金额");
            this._dicAsset.Add(18, "冻结资金");
            this._dicAsset.Add(19, "挂单手续费");
            this._dicAsset.Add(20, "手续费");
        }

        /// <summary>
        /// With saved settings, an item is visible only if its ID is in the saved list, and Sort is
        /// its position there (-1 for unlisted, hidden items). Without settings, or when isExit is
        /// true, IDs 1 to 10 are visible and unlisted items get Sort 100. Example: saved "3,1"
        /// gives item 3 Sort 0, item 1 Sort 1 and the rest -1, so the order becomes hidden items by
        /// ID, then 3, then 1, then the "more" entry.
        /// </summary>
        private void InitViewModel(bool isExit = false)
        {
            List<string> showIds = new List<string>();
            ObservableCollection<AssetItem> assetViewModel = new ObservableCollection<AssetItem>();
            if (this.GetShowIds(ref showIds) && !isExit)
            {
                foreach (int key in _dicAsset.Keys)
                {
                    AssetItem assetItem = new AssetItem() { ID = key, Text = _dicAsset[key], Number = "--",
                        NumberForegroundKey = Hevo.UI.BrushKeys.DataUnchanged, NumberForeground = Theme.Brushes[Hevo.UI.BrushKeys.DataUnchanged],
                        ItemVis = showIds.FindIndex(o => o.Equals(key.ToString())) > -1 ? Visibility.Visible : Visibility.Collapsed,
                        Sort = showIds.IndexOf(key.ToString()), DockPanelWidth = 170.0 };
                    assetViewModel.Add(assetItem);
                }
            }
            else
            {
                foreach (int key in _dicAsset.Keys)
                {
                    AssetItem assetItem = new AssetItem()
                    {
                        ID = key,
                        Text = _dicAsset[key],
                        Number = "--",
                        NumberForegroundKey = Hevo.UI.BrushKeys.DataUnchanged,
                        NumberForeground = Theme.Brushes[Hevo.UI.BrushKeys.DataUnchanged],
                        ItemVis = key <= 10 ? Visibility.Visible : Visibility.Collapsed,
                        Sort = showIds.IndexOf(key.ToString()) >= 0 ? showIds.IndexOf(key.ToString()) : 100,
                        DockPanelWidth = 170.0
                    };
                    assetViewModel.Add(assetItem);
                }
            }
            // The "more" entry is IsSpecial with ID 21, which has no case in AnalysisAssetInfo, so
            // its text is never overwritten. Sort 101 places it after every regular item, whose
            // Sort is at most 100.
            assetViewModel.Add(new AssetItem() { IsSpecial = true, ID = 21, Text = "更多>", Number = "",
                NumberForegroundKey = Hevo.UI.BrushKeys.DataUnchanged, NumberForeground = Theme.Brushes[Hevo.UI.BrushKeys.DataUnchanged],
                ItemVis = Visibility.Collapsed, ShowPop = Visibility.Collapsed, Sort = 101, DockPanelWidth = 170.0 });
            // OrderBy is stable, so items with equal Sort keep their ID order. The loop moves the
            // item that belongs at index i into place; positions before i are already final.
            List<AssetItem> listSort = assetViewModel.OrderBy(o => o.Sort).ToList();
            for (int i=0;i<listSort.Count;i++)
            {
                assetViewModel.Move(assetViewModel.IndexOf(listSort[i]), i);
            }
            // Every figure reads "--" until the first AnalysisAssetInfo call.
            this._assetViewModel = new AssetViewModel()
            {
                CurrentBalance = "--",
                TodayProfit = "--",
                TodayProfitPercent = "--",
                LineForeground = Theme.Brushes[Hevo.UI.BrushKeys.L1],
                LineForegroundKey = Hevo.UI.BrushKeys.L1,
                AccountForegroundKey = Hevo.UI.BrushKeys.DataUnchanged,
                AccountForeground = Theme.Brushes[Hevo.UI.BrushKeys.DataUnchanged],
                ProfitForegroundKey = Hevo.UI.BrushKeys.DataRise,
                ProfitForeground = Theme.Brushes[Hevo.UI.BrushKeys.DataRise],
                ListAssetViewModel = assetViewModel
            };
            this.DataContext = this._assetViewModel;
        }

        /// <summary>
        /// Reapplies the saved visibility and order to the existing items, so bindings keep the
        /// same objects. If the settings value is empty, items keep their current visibility and
        /// Sort and are only re-sorted.
        /// </summary>
        public void RefreshViewModel()
        {
            List<string> showIds = new List<string>();
            ObservableCollection<AssetItem> assetViewModel = this._assetViewModel.ListAssetViewModel;
            if (this.GetShowIds(ref showIds))
            {
                foreach (AssetItem item in assetViewModel)
                {
                    if (!item.IsSpecial)
                    {
                        item.ItemVis = showIds.FindIndex(o => o.Equals(item.ID.ToString())) > -1 ? Visibility.Visible : Visibility.Collapsed;
                        item.ShowPop = Visibility.Collapsed;
                        item.Sort = showIds.IndexOf(item.ID.ToString());
                    }
                }
            }
            List<AssetItem> listSort = assetViewModel.OrderBy(o => o.Sort).ToList();
            for (int i = 0; i < listSort.Count; i++)
            {
                assetViewModel.Move(assetViewModel.IndexOf(listSort[i]), i);
            }
            // The height left for the item grid is the control height minus the top summary panel
            // and one more unit. UserControl_SizeChanged uses the same formula.
            this._assetViewModel?.ChangeLayout(this.ActualWidth, this.ActualHeight - this.topAssetStackPanel.ActualHeight - 1);
        }

        /// <summary>
        /// Reads the comma-separated ID list from
        /// users\&lt;UserAccount&gt;\AssetPositionItemsSetting\AssetPositionItemsSetting.ini under
        /// the application base directory. It returns false and leaves listIds unchanged when the
        /// value is missing or empty.
        /// </summary>
        private bool GetShowIds(ref List<string> listIds)
        {
            string idStr = Hevo.Util.IniHelpers.GetPrivateProfileString("AssetPositionItems", "AssetPositionItemsID", "", System.AppDomain.CurrentDomain.BaseDirectory + "users\\" + UserManger.UserInfo.UserAccount + "\\AssetPositionItemsSetting\\AssetPositionItemsSetting.ini");
            if (!string.IsNullOrEmpty(idStr))
            {
                listIds = idStr.Split(',').ToList();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The local PreBalance is the static balance: prior balance plus deposits minus
        /// withdrawals. Today's profit is the current balance minus that value. Example: prior
        /// 100000, in 5000, out 0 and current 106000 give static 105000, a profit of "+1000.00" in
        /// the rise brush, and a percent of 1000/105000.
        /// </summary>
        private void AnalysisAssetInfo(AssetInfo assetInfo)//分析资金数据
        {
            if (assetInfo == null)
            {
                return;
            }
            double PreBalance = assetInfo.PreBalance + assetInfo.InBalance - assetInfo.OutBalance;
            this._assetViewModel.CurrentBalance = "￥" + assetInfo.CurrentBalance.ToString("f2");

            double diffBalance = assetInfo.CurrentBalance - PreBalance;
            // The sign picks both the brush and its key; the key is stored so that
            // HandleThemeColorChanged can look up the brush again.
            if (diffBalance > 0)
            {
                this._assetViewModel.ProfitForeground = Theme.Brushes[Hevo.UI.BrushKeys.DataRise];
                this._assetViewModel.ProfitForegroundKey = Hevo.UI.BrushKeys.DataRise;
                this._assetViewModel.TodayProfit = "+" + diffBalance.ToString("f2");
                this._assetViewModel.TodayProfitPercent = "+" + (diffBalance / PreBalance).FormatPercent();
            }
            else if (diffBalance < 0)
            {
                this._assetViewModel.ProfitForeground = Theme.Brushes[Hevo.UI.BrushKeys.DataFall];
                this._assetViewModel.ProfitForegroundKey = Hevo.UI.BrushKeys.DataFall;
                this._assetViewModel.TodayProfit = diffBalance.ToString("f2");
                this._assetViewModel.TodayProfitPercent = (diffBalance / PreBalance).FormatPercent();
            }
            else
            {
                this._assetViewModel.ProfitForeground = Theme.Brushes[Hevo.UI.BrushKeys.DataUnchanged];
                this._assetViewModel.ProfitForegroundKey = Hevo.UI.BrushKeys.DataUnchanged;
                this._assetViewModel.TodayProfit = diffBalance.ToString("f2");
                this._assetViewModel.TodayProfitPercent = 0d.FormatPercent();
            }

            // Each item's Number is written according to its ID; only items 3 and 4 are coloured
            // by sign. Item 2 is 1 - Available/CurrentBalance, so available 30000 of 120000 shows
            // 75%. Item 9 is net deposits, item 11 reuses the static balance above, and item 12 is
            // always the CNY description.
            foreach (AssetItem assetItem in this._assetViewModel.ListAssetViewModel)
            {
                switch (assetItem.ID)
                {
                    case 1:
                        assetItem.Number = assetInfo.Available.ToString("f2");
                        break;
                    case 2:
                        assetItem.Number = (1 - assetInfo.Available.Divide(assetInfo.CurrentBalance)).FormatPercent();
                        break;
                    case 3:
                        assetItem.NumberForeground = GetForeground(assetInfo.DropIncome);
                        assetItem.NumberForegroundKey = GetForegroundKey(assetInfo.DropIncome);
                        assetItem.Number = assetInfo.DropIncome.ToString("f2");
                        break;
                    case 4:
                        assetItem.NumberForeground = GetForeground(assetInfo.CloseProfit);
                        assetItem.NumberForegroundKey = GetForegroundKey(assetInfo.CloseProfit);
                        assetItem.Number = assetInfo.CloseProfit.ToString("f2");
                        break;
                    case 5:
                        assetItem.Number = assetInfo.PreBalance.ToString("f2");
                        break;
                    case 6:
                        assetItem.Number = assetInfo.MarketValue.ToString("f2");
                        break;
                    case 7:
                        assetItem.Number = assetInfo.Margin.ToString("f2");
                        break;
                    case 8:
                        assetItem.Number = assetInfo.FrozenMargin.ToString("f2");
                        break;
                    case 9:
                        assetItem.Number = (assetInfo.InBalance - assetInfo.OutBalance).ToString("f2");
                        break;
                    case 10:
                        assetItem.Number = assetInfo.Withdraw.ToString("f2");
                        break;
                    case 11:
                        assetItem.Number = PreBalance.ToString("f2");
                        break;
                    case 12:
                        assetItem.Number = this._currencyText;
                        break;
                    case 13:
                        assetItem.Number = assetInfo.OptionBalance.ToString("f2");
                        break;
                    case 14:
                        assetItem.Number = assetInfo.Premium.ToString("f2");
                        break;
                    case 15:
                        assetItem.Number = assetInfo.MortgageIn.ToString("f2");
                        break;
                    case 16:
                        assetItem.Number = assetInfo.MortgageOut.ToString("f2");
                        break;
                    case 17:
                        assetItem.Number = assetInfo.MortgageableFund.ToString("f2");
                        break;
                    case 18:
                        assetItem.Number = assetInfo.FrozenBalance.ToString("f2");
                        break;
                    case 19:
                        assetItem.Number = assetInfo.FrozenCommission.ToString("f2");
                        break;
                    case 20:
                        assetItem.Number = assetInfo.Commission.ToString("f2");
                        break;
                }
            }
        }

        /// <summary>
        /// This must agree with GetForegroundKey: the brush is shown now, and the key is used to
        /// look it up again after a theme change.
        /// </summary>
        Brush GetForeground(double number)
        {
            if (number > 0)
            {
                return Theme.Brushes[Hevo.UI.BrushKeys.DataRise];
            }
            else if (number < 0)
            {
                return Theme.Brushes[Hevo.UI.BrushKeys.DataFall];
            }
            else
            {
                return Theme.Brushes[Hevo.UI.BrushKeys.DataUnchanged];
            }
        }

        string GetForegroundKey(double number)
        {
            if (number > 0)
            {
                return Hevo.UI.BrushKeys.DataRise;
            }
            else if (number < 0)
            {
                return Hevo.UI.BrushKeys.DataFall;
            }
            else
            {
                return Hevo.UI.BrushKeys.DataUnchanged;
            }
        }

        /// <summary>
        /// Only detaches the push handler; cached snapshots and the values on screen stay as they
        /// are.
        /// </summary>
        public void StopSubscribeAssetInfo()
        {
            DataCenterManger.AssestCenter.OnAssetInfoChanged -= Instance_OnAssetInfoChanged;
        }

        /// <summary>
        /// Removing an event handler that is not subscribed does nothing, so remove-then-add leaves
        /// exactly one subscription however often this is called. It then re-lays out the items and
        /// pulls fresh data.
        /// </summary>
        public void StartSubscribeAssetInfo()
        {
            DataCenterManger.AssestCenter.OnAssetInfoChanged -= Instance_OnAssetInfoChanged;
            DataCenterManger.AssestCenter.OnAssetInfoChanged += Instance_OnAssetInfoChanged;
            RefreshViewModel();
            UpdateAssetInfo(this._accountControl);
        }

        /// <summary>
        /// Pulls the current snapshots of the selected accounts into the cache. Snapshots with a
        /// null BrokerAccount are skipped because they cannot serve as dictionary keys. Unlike
        /// pushed updates, this path ignores _stopRefresh.
        /// </summary>
        private void UpdateAssetInfo(MultiAccountsControl obj)
        {
            var accounts = obj.GetSelectedAccounts();
            foreach (var asset in DataCenterManger.AssestCenter.Get(accounts))
            {
                if (asset.BrokerAccount == null)
                    continue;
                _assetDic.AddOrUpdate(asset.BrokerAccount, asset, (key, value) => { return asset; });
            }
            UpdateAssetInfo(accounts);
        }

        /// <summary>
        /// Starts from a new AssetInfo and adds every numeric field of each cached snapshot whose
        /// account is in the list. The sum is then formatted for display.
        /// </summary>
        private void UpdateAssetInfo(List<BrokerAccount> accounts)
        {
            AssetInfo assetInfo = new AssetInfo();
            foreach (var item in _assetDic.Values)
            {
                if (accounts.Contains(item.BrokerAccount))
                {
                    assetInfo.Available += item.Available;
                    assetInfo.CloseProfit += item.CloseProfit;
                    assetInfo.Commission += item.Commission;
                    assetInfo.CurrentBalance += item.CurrentBalance;
                    assetInfo.DropIncome += item.DropIncome;
                    assetInfo.FrozenBalance += item.FrozenBalance;
                    assetInfo.FrozenCommission += item.FrozenCommission;
                    assetInfo.FrozenMargin += item.FrozenMargin;
                    assetInfo.InBalance += item.InBalance;
                    assetInfo.OutBalance += item.OutBalance;
                    assetInfo.Margin += item.Margin;
                    assetInfo.MarketValue += item.MarketValue;
                    assetInfo.MortgageableFund += item.MortgageableFund;
                    assetInfo.MortgageAvailable += item.MortgageAvailable;
                    assetInfo.MortgageIn += item.MortgageIn;
                    assetInfo.MortgageOut += item.MortgageOut;
                    assetInfo.OptionBalance += item.OptionBalance;
                    assetInfo.PreBalance += item.PreBalance;
                    assetInfo.Premium += item.Premium;
                    assetInfo.Withdraw += item.Withdraw;
                }
            }
            AnalysisAssetInfo(assetInfo);
        }
        #endregion

        #region 控件事件
        /// <summary>
        /// Shows totals from the data center at once, then asks it to query the new selection
        /// again, but only when the control is visible.
        /// </summary>
        void ControlAccount_SelectorChanged(MultiAccountsControl obj)
        {
            UpdateAssetInfo(obj);
            if (this.IsVisible)
            {
                this.Request("ChangeAccount");
            }
        }

        /// <summary>
        /// Layout needs ActualWidth and ActualHeight, which are set by the time Loaded fires.
        /// AddContextMenu assigns a new menu each time, so repeated loads do not stack menu items.
        /// </summary>
        void CustomAssetControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshViewModel();
            AddContextMenu();

        }

        private void AddContextMenu()
        {
            grid.ContextMenu = new ContextMenu();
            System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
            item.Header = "刷新";
            item.Click += Item_Click;
            grid.ContextMenu.Items.Add(item);
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            Request("CustomAssetControl Refresh");
        }

        /// <summary>
        /// Asks the data center to query each selected account again, tagged with the source text;
        /// the results come back through OnAssetInfoChanged.
        /// </summary>
        public void Request(string source)
        {
            foreach (var item in _accountControl.GetSelectedAccounts())
            {
                DataCenterManger.AssestCenter.Request(item, source, false);
            }
        }
        #endregion

        #region 基础事件
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this._assetViewModel?.ChangeLayout(this.ActualWidth, this.ActualHeight - this.topAssetStackPanel.ActualHeight - 1);
        }
        /// <summary>
        /// Only the special "more" entry opens the popup. Its height is the rows needed for the
        /// items that did not fit, times 26: ShowCount 12, VisCount 8 and ColumnNum 3 give
        /// ceil(4/3) = 2 rows, so 52.
        /// </summary>
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AssetItem assetItem = (sender as TextBlock).DataContext as AssetItem;
            if (assetItem != null && assetItem.IsSpecial)
            {
                this.moreItemsPop.Width = this.ActualWidth + 2;
                this.moreItemsPop.Height = (int)Math.Ceiling((double)(this._assetViewModel.ShowCount - this._assetViewModel.VisCount) / this._assetViewModel.ColumnNum) * 26;
                this.moreItemsPop.PlacementTarget = (sender as TextBlock);
                this.moreItemsPop.IsOpen = true;
            }
        }
        /// <summary>
        /// Clears the hover underline, only on the "more" entry.
        /// </summary>
        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            AssetItem assetItem = (sender as TextBlock).DataContext as AssetItem;
            if (assetItem != null && assetItem.IsSpecial)
            {
                (sender as TextBlock).TextDecorations = null;
            }
        }
        /// <summary>
        /// Gives the "more" entry a link-like hand cursor and underline.
        /// </summary>
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            AssetItem assetItem = (sender as TextBlock).DataContext as AssetItem;
            if (assetItem != null && assetItem.IsSpecial)
            {
                (sender as TextBlock).Cursor = Cursors.Hand;
                (sender as TextBlock).TextDecorations = TextDecorations.Underline;
            }
        }
        #endregion

        /// <summary>
        /// Push handler for a single account. Updates for accounts not currently selected are
        /// dropped. Selected ones are cached even while trading is locked, so an unlock can show
        /// the latest data.
        /// </summary>
        private void Instance_OnAssetInfoChanged(BrokerAccount account, AssetInfo assetInfo)
        {
            var accounts = _accountControl.GetSelectedAccounts();
            if (!accounts.Contains(account))
                return;

            _assetDic.AddOrUpdate(account, assetInfo, (key, value) =>
            {
                return assetInfo;
            });
            if (_stopRefresh)
                return;
            UpdateAssetInfo(accounts);
        }

        /// <summary>
        /// Hands the label table to the settings window. It returns true only when the dialog
        /// result is true; the caller uses that result to refresh every panel.
        /// </summary>
        public bool OpenConfigWindows()
        {
            AssetPositionSettingWindow configuration = new AssetPositionSettingWindow(this._dicAsset);
            configuration.Owner = this.GetOwnerWindow() as System.Windows.Window;
            configuration.ColumeIndex = 2;
            var result = configuration.ShowDialog();
            return result.HasValue && result.Value;
        }

        /// <summary>
        /// Looks up each brush again from the key stored next to it, so colours follow the new
        /// theme without recomputing any values.
        /// </summary>
        public void HandleThemeColorChanged()
        {
            this._assetViewModel.AccountForeground = Theme.Brushes[this._assetViewModel.AccountForegroundKey];
            this._assetViewModel.ProfitForeground = Theme.Brushes[this._assetViewModel.ProfitForegroundKey];
            this._assetViewModel.LineForeground = Theme.Brushes[this._assetViewModel.LineForegroundKey];
            this._assetViewModel.PopBorderBackground = Theme.Brushes[this._assetViewModel.PopBorderBackgroundKey];
            this._assetViewModel.PopBorderBorderBrush = Theme.Brushes[this._assetViewModel.PopBorderBorderBrushKey];
            foreach (AssetItem item in this._assetViewModel.ListAssetViewModel)
            { item.NumberForeground = Theme.Brushes[item.NumberForegroundKey]; }
        }

        /// <summary>
        /// Static events keep their subscribers reachable, so detaching from the data center and
        /// TradeLockManager here lets this control be released.
        /// </summary>
        public void Release()
        {
            this.StopSubscribeAssetInfo();
            TradeLockManager.LockTrade -= TradeLockManager_LockTrade;
            TradeLockManager.UnlockTrade -= TradeLockManager_UnlockTrade;
        }
    }
}
