/*
 * Shows the futures, option or index positions of one broker account or a trading group in a WPF
 * DataGrid, and turns clicks, double clicks and a right-click menu into close, reverse, stop,
 * condition, exercise and quote actions. Full position lists from PositionCenter go through
 * UpdatePositionView, GetDisplayPosition and UpdateTable, which rebuild the DataTable behind the
 * grid and append a total row. Profit pushes instead patch _positionInfos in place, are batched
 * per symbol in _positionProfitCache, and are written into the existing rows on the dispatcher.
 * _objLock guards _positionInfos and the table between these two paths. Close actions resolve a
 * price and then go through SingleOrMultiClosePosition, which either sends orders for one account
 * or fans out over every group account holding the symbol. Init subscribes to several global
 * events and Dispose removes each of them, so a discarded control must be disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.Controls.Condition;
using Flight.FutureTrader.MultiTrade;
using Flight.FutureTrader.Query;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;

using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;

using Ths.Sdk;

namespace Flight.FutureTrader
{


    /// <summary>
    /// The selected account, group, grouping mode and account list read throughout are not declared
    /// here; they are inherited state that ChangeAccount and SetGroupType pass on to the base
    /// before this class re-renders.
    /// </summary>
    internal class QryPositionControl : QryMultiAccountControl, IDisposable
    {
        #region fields

        /// <summary>
        /// Not readonly because InitDataGrid passes it by ref to QueryStyle.GenerateDataGrid, which
        /// builds the grid's columns from columnConfigs.
        /// </summary>
        private DataGrid dataGrid = new DataGrid { Name = nameof(QryPositionControl) };
        /// <summary>
        /// Holds one column per entry in columnConfigs, each named after the entry and typed
        /// RowValue. UpdateTable rebuilds every row from position data, and
        /// UpdatePositionProfitTable edits the existing rows in place.
        /// </summary>
        private readonly DataTable dataTable = new DataTable();
        /// <summary>
        /// LastChildFill is off so each button stays at its docked edge instead of the last one
        /// stretching across the bar.
        /// </summary>
        private DockPanel bar = new DockPanel { LastChildFill = false, Height = 38 };
        private OperateButton btnCondOrder;

        /// <summary>
        /// The Tag holds the fraction of the available volume that OnCloseBtnClick closes: with 10
        /// available and 0 frozen, (int)(10 * 0.30) gives 3 lots. The button is not focusable, so
        /// clicking it does not take focus from the grid, whose LostFocus handler would clear the
        /// selected row.
        /// </summary>
        public OperateButton btnClose30 = new OperateButton()
        {
            Content = "平30%",
            Focusable = false,
            Tag = 0.30,
            Margin = new Thickness(4, 0, 4, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        /// <summary>
        /// Same as btnClose30 with a fraction of 0.50, so 7 available lots close (int)(3.5) = 3.
        /// </summary>
        public OperateButton btnClose50 = new OperateButton()
        {
            Content = "平50%",
            Focusable = false,
            Tag = 0.50,
            Margin = new Thickness(4, 0, 4, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        /// <summary>
        /// A fraction of 1.0 closes the whole available volume, that is Position minus Frozen.
        /// </summary>
        public OperateButton btnClose100 = new OperateButton()
        {
            Content = "平100%",
            Focusable = false,
            Tag = 1.0,
            Margin = new Thickness(4, 0, 4, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        private OperateButton btnStopOrder;
        private OperateButton btnExecOrder;

        /// <summary>
        /// Collapsed in Detail grouping by SetGroupType and for index products by
        /// ChangeOperateButton. OnBackHandClick reads the order type from settings, not from this
        /// Tag.
        /// </summary>
        public OperateButton btnBackHand = new OperateButton
        {
            Content = "反手",
            Focusable = false,
            Tag = 1.0,
            Margin = new System.Windows.Thickness(4, 0, 4, 0),
            VerticalAlignment = VerticalAlignment.Center
        };

        /// <summary>
        /// Set by GridData_SelectionChanged and read by almost every action, which turns it into a
        /// PositionInfo through PosViewConvert.ToPositionInfo. It is null when nothing is selected.
        /// </summary>
        private DataRow _rowSelected;
        /// <summary>
        /// Sort state is loaded from the saved widget config in Init, applied in
        /// DataGrid_AutoGeneratedColumns, changed in GridData_Sorting, and reapplied by UpdateTable
        /// after each rebuild.
        /// </summary>
        bool sortDirectionAscending = true;
        DataGridColumn sortedColumn;
        /// <summary>
        /// Stored as text because it is read from and written to the config store. It holds a
        /// ColumnConfig.ID and is parsed back with int.TryParse.
        /// </summary>
        private string sortedColumnID;
        /// <summary>
        /// Config key for column layout and sort state. It also drives IsDiyWidget, which changes
        /// the parent window used for dialogs and several behaviours.
        /// </summary>
        private readonly string widgetConfigKey;


        /// <summary>
        /// IDs run 0 to 33 in array order. Name is both the DataTable column name and the key
        /// BuildDataRow looks up in the position dictionaries, so renaming an entry also means
        /// changing ChangeColumn's lists and every row["..."] lookup in this file.
        /// QueryConfigsManager can overwrite widths, visibility and order from saved settings.
        /// </summary>
        private readonly ColumnConfig[] columnConfigs = new ColumnConfig[]
            {
                new ColumnConfig() {ID = 0, Name = "品种", Width = 60, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left},
                new ColumnConfig() {ID = 1, Name = "标的", Width = 60, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed, Horizontal = HorizontalAlignment.Left},
                new ColumnConfig() {ID = 2, Name = "合约号", Width = 70, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left, ColumnStyle = ColumnStyleType.TextLink},
                new ColumnConfig() {ID = 3, Name = "交易所", Width = 60, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed, Horizontal = HorizontalAlignment.Left},
                new ColumnConfig() {ID = 4, Name = "多空", Width = 45, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Center},
                new ColumnConfig() {ID = 5, Name = "买卖", Width = 45, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed, Horizontal = HorizontalAlignment.Center},
                new ColumnConfig() {ID = 6, Name = "相对结算价", Width = 80, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed},
                new ColumnConfig() {ID = 7, Name = "相对收盘价", Width = 80, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed},
                new ColumnConfig() {ID = 8, Name = "总仓", Width = 40, ColumnType = ColumnType.Number},
                new ColumnConfig() {ID = 9, Name = "可用", Width = 40, ColumnType = ColumnType.Number},
                new ColumnConfig() {ID = 10, Name = "今仓", Width = 40, ColumnType = ColumnType.Number},
                new ColumnConfig() {ID = 11, Name = "今可用", Width = 50, ColumnType = ColumnType.Number},
                new ColumnConfig() {ID = 12, Name = "开仓均价", Width = 75, ColumnType = ColumnType.Preceise},
                new ColumnConfig() {ID = 13, Name = "盈利价差", Width = 75, ColumnType = ColumnType.Preceise, ColorType = ColumnColorType.RiseByZero},
                new ColumnConfig() {ID = 14, Name = "逐笔浮盈", Width = 75, ColumnType = ColumnType.Preceise, ColorType = ColumnColorType.RiseByZero},
                new ColumnConfig() {ID = 15, Name = "浮盈比例", Width = 75, ColumnType = ColumnType.Percentage, ColorType = ColumnColorType.RiseByZero},
                new ColumnConfig() {ID = 16, Name = "盈亏", Width = 75, ColumnType = ColumnType.Preceise, Visibility = Visibility.Collapsed, ColorType = ColumnColorType.RiseByZero},
                new ColumnConfig() {ID = 17, Name = "市值", Width = 95, ColumnType = ColumnType.Preceise, Visibility = Visibility.Collapsed},
                new ColumnConfig() {ID = 18, Name = "价值", Width = 95, ColumnType = ColumnType.Preceise},
                new ColumnConfig() {ID = 19, Name = "保证金", Width = 95, ColumnType = ColumnType.Preceise},
                new ColumnConfig() {ID = 20, Name = "资金占比", Width = 65, ColumnType = ColumnType.Percentage},
                new ColumnConfig() {ID = 21, Name = "持仓均价", Width = 65, ColumnType = ColumnType.Preceise},
                new ColumnConfig() {ID = 22, Name = "盯市浮盈", Width = 65, ColumnType = ColumnType.Preceise, ColorType = ColumnColorType.RiseByZero},
                new ColumnConfig() {ID = 23, Name = "TAS仓位", Width = 65, ColumnType = ColumnType.Number},
                new ColumnConfig() {ID = 24, Name = "TAS成本", Width = 75, ColumnType = ColumnType.Preceise},
                new ColumnConfig() {ID = 25, Name = "交易类型", Width = 60, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left},
                new ColumnConfig() {ID = 26, Name = "账户", Width = 146, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left,SequenceNumber=0, Visibility = Visibility.Collapsed,ColumnStyle=ColumnStyleType.ShowTip},
                new ColumnConfig() {ID = 27, Name = "期商账号", Width = 1, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed},
                new ColumnConfig() {ID = 28, Name = "账户编号", Width = 1, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed},
                new ColumnConfig() {ID = 29, Name = "份数", Width = 40, ColumnType = ColumnType.Number,SequenceNumber=3, Visibility = Visibility.Collapsed},
                new ColumnConfig() {ID = 30, Name = "入市价差", Width = 75, ColumnType = ColumnType.Preceise, SequenceNumber=5, Visibility = Visibility.Collapsed},
                new ColumnConfig() {ID = 31, Name = "实时盈亏", Width = 75, ColumnType = ColumnType.Preceise, SequenceNumber=6, Visibility = Visibility.Collapsed, ColorType = ColumnColorType.RiseByZero},
                new ColumnConfig() {ID = 32, Name = "缺省字段", Width = 1, ColumnType = ColumnType.String, Visibility = Visibility.Collapsed},
                new ColumnConfig() {ID = 33, Name = "投保", Width = 45, ColumnType = ColumnType.String, Horizontal = HorizontalAlignment.Left}
            };
        /// <summary>
        /// Only positions of this class are shown, cleared, totalled or updated. It starts as
        /// Future, and LinkProductClass switches it only when the default differs.
        /// </summary>
        private ProductClass productClass = ProductClass.Future;
        /// <summary>
        /// Taken by UpdatePositionView, the profit push handler, UpdatePositionProfitTable and
        /// MultiClosePosition, so the list is never replaced or patched while another path iterates
        /// it.
        /// </summary>
        private readonly object _objLock = new object();
        /// <summary>
        /// The full list for every account shown before display filtering. In group mode it is
        /// merged per account; otherwise the caller's list itself is stored here.
        /// </summary>
        private List<PositionInfo> _positionInfos = new List<PositionInfo>();
        /// <summary>
        /// Latest profit list per symbol, waiting to be written into the grid. Its count also tells
        /// the push handler whether a flush is already scheduled.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<PositionInfo>> _positionProfitCache = new ConcurrentDictionary<string, List<PositionInfo>>();
        /// <summary>
        /// Overlay with a wait message, shown while an account is being cleared.
        /// </summary>
        private Grid waitingGrid;
        /// <summary>
        /// Set by LinkMainCode. When it is true, selecting a row publishes the symbol as the
        /// application's main code.
        /// </summary>
        private bool _linkMainCode;
        /// <summary>
        /// False until the control first becomes visible, so the first showing only renders cached
        /// data and later showings also request a fresh query.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// While it is true, profit pushes are dropped. It is set only for custom widgets during a
        /// trade lock.
        /// </summary>
        private bool _stopProfitUpdate;

        public string CurrentLinkSymbol { get; set; }

        /// <summary>
        /// True for every widget key other than the standard position widget. Such widgets use
        /// their own window as the dialog owner, skip the symbol click-through, and pause profit
        /// updates during trade locks.
        /// </summary>
        private bool IsDiyWidget => widgetConfigKey != QueryConfigsManager.QueryWidgetName.PositionWidget.ToString();

        #endregion

        # region Constructor
        /// <summary>
        /// Init must run before SetDataGrid because Init creates the grid columns and the backing
        /// table that the base class is then given.
        /// </summary>
        public QryPositionControl(string configKey, TradeGroup group = null, BrokerAccount account = null, MultiDataGroupType groupType = MultiDataGroupType.Detail, TableGroupControl groupControl = null)
          : base(group, account, groupType, groupControl)
        {
            // Assigned first because Init reads the saved column config under this key.
            widgetConfigKey = configKey;

            Init();
            SetDataGrid(dataGrid, columnConfigs);
        }


        public void Init()
        {
            this.SetBackgroundKey(BrushKeys.F1);
            // Overwrites columnConfigs and the sort fields with saved values before InitDataGrid
            // generates columns from them. Reversing these two calls would build the grid with the
            // defaults.
            QueryConfigsManager.Instance.UpdateDataGridColumnConfigs(QueryConfigsManager.QueryWidgetName.PositionWidget, widgetConfigKey, columnConfigs, ref sortedColumnID, ref sortDirectionAscending);
            InitDataGrid();

            bar.SetBackgroundKey(BrushKeys.F1);
            btnStopOrder = new OperateButton
            {
                Content = "损盈",
                Focusable = false,
                Margin = new Thickness(4, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            bar.AddChildFLight(btnStopOrder, Dock.Right);
            btnStopOrder.Click += BtnStopOrder_Click;
            // The same rule is re-evaluated in ChangeAccount. ChangeOperateButton applies a
            // stricter rule that also requires futures.
            btnStopOrder.Visibility = ShowConditionEntry() || TradeHelper.CanUseStopOrder(SelectedAccount) ? Visibility.Visible : Visibility.Collapsed;
            btnCondOrder = new OperateButton
            {
                Content = "新建条件单",
                Focusable = false,
                Margin = new Thickness(4, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            bar.AddChildFLight(btnCondOrder, Dock.Left);
            btnCondOrder.Click += BtnCondOrder_Click;
            btnCondOrder.Visibility = ShowConditionEntry() ? Visibility.Visible : Visibility.Collapsed;

            btnExecOrder = new OperateButton
            {
                Content = "行权",
                Focusable = false,
                Margin = new Thickness(4, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            bar.AddChildFLight(btnExecOrder, Dock.Right);
            btnExecOrder.Click += ExecOrder_Click;
            // Starts hidden; ChangeOperateButton shows it only for options.
            btnExecOrder.Visibility = Visibility.Collapsed;

            bar.AddChildFLight(btnBackHand, Dock.Right);
            btnBackHand.Click += OnBackHandClick;
            // Buttons docked Right are placed from the right edge inward in the order added, so
            // from left to right the bar reads 30%, 50%, 100%, reverse, exercise, stop.
            BindButtomCommand(bar, btnClose100);
            BindButtomCommand(bar, btnClose50);
            BindButtomCommand(bar, btnClose30);

            DockPanel container = new DockPanel()
            {
                LastChildFill = true,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            // The bar is docked before the grid so that the grid, as the last child of a
            // LastChildFill panel, takes the remaining height.
            container.AddChild(bar, Dock.Bottom);
            container.Children.Add(dataGrid);
            DockPanel.SetDock(dataGrid, Dock.Top);

            // The overlay shares the body Grid cell with the content and is added after it, so
            // when visible it sits on top of the grid and bar.
            waitingGrid = new Grid();
            var border = new Border()
            {
                BorderThickness = new Thickness(0),
                Width = 131,
                Height = 31,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = 0.6,
                CornerRadius = new CornerRadius(4)
            };
            border.SetBorderBrushKey(BrushKeys.L1);
            border.SetBackgroundKey(BrushKeys.F1);

            var waitText = new TextBlock
            {
                Text = "账户清仓中，请稍后...",
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            border.Child = waitText;
            waitingGrid.Children.Add(border);
            waitingGrid.Visibility = Visibility.Collapsed;

            Grid body = new Grid();
            body.Children.Add(container);
            body.Children.Add(waitingGrid);

            this.Content = body;

            // Each subscription here has a matching removal in Dispose; without it the global
            // PositionCenter and NotifyCommands events would keep this control alive.
            this.IsVisibleChanged += OnVisibleChanged;
            NotifyCommands.Instance.OnTextChangedLostFocus += OnTextChangedLostFocus;
            NotifyCommands.Instance.OnSetPositionDissection += OnSetPositionDissection;
            DataCenterManger.PositionCenter.PositionProfitUpdated += Instance_PositionProfitUpdated;
            DataCenterManger.PositionCenter.PositionUpdatedNotify += Instance_PositionUpdatedNotify;
            TradeLockManager.LockTrade += TradeLockManager_LockTrade;
            TradeLockManager.UnlockTrade += TradeLockManager_UnlockTrade;
        }

        /// <summary>
        /// Only custom widgets paused profit updates in TradeLockManager_LockTrade, so only they
        /// reload the full list from PositionCenter before accepting pushes again.
        /// </summary>
        private void TradeLockManager_UnlockTrade()
        {
            if (IsDiyWidget)
            {
                var psotionInfos = DataCenterManger.PositionCenter.Get(GetAccounts());
                UpdatePositionView(psotionInfos);
                _stopProfitUpdate = false;
            }
        }

        private void TradeLockManager_LockTrade()
        {
            // The standard widget always resets the flag to false, so a lock never pauses it.
            _stopProfitUpdate = IsDiyWidget;
        }

        /// <summary>
        /// Removing before adding keeps the handler from being attached twice when this is called
        /// more than once.
        /// </summary>
        public void LinkMainCode()
        {
            _linkMainCode = true;
            NotifyCommands.Instance.MainCodeChanged -= Current_MainCodeChanged;
            NotifyCommands.Instance.MainCodeChanged += Current_MainCodeChanged;
        }

        /// <summary>
        /// The early return for Future relies on productClass already starting as Future, so only
        /// other defaults need the columns, buttons and request switched.
        /// </summary>
        public void LinkProductClass()
        {
            NotifyCommands.Instance.ProductClassChanged -= Instance_ProductClassChanged;
            NotifyCommands.Instance.ProductClassChanged += Instance_ProductClassChanged;

            var productClass = TradeHelper.GetDefaultProductClass();
            if (productClass != ProductClass.Future)
            {
                Instance_ProductClassChanged(productClass);
            }
        }

        #endregion
        /// <summary>
        /// Standard dispose pattern; there is no finalizer, so SuppressFinalize has no effect on
        /// cleanup beyond the pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the table and removes every handler regardless of the disposing argument.
        /// Removing a handler that was never added, such as MainCodeChanged when LinkMainCode was
        /// not called, does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            dataTable.Dispose();
            NotifyCommands.Instance.MainCodeChanged -= Current_MainCodeChanged;
            NotifyCommands.Instance.OnTextChangedLostFocus -= OnTextChangedLostFocus;
            NotifyCommands.Instance.OnSetPositionDissection -= OnSetPositionDissection;
            NotifyCommands.Instance.ProductClassChanged -= Instance_ProductClassChanged;
            DataCenterManger.PositionCenter.PositionProfitUpdated -= Instance_PositionProfitUpdated;
            DataCenterManger.PositionCenter.PositionUpdatedNotify -= Instance_PositionUpdatedNotify;
            TradeLockManager.LockTrade -= TradeLockManager_LockTrade;
            TradeLockManager.UnlockTrade -= TradeLockManager_UnlockTrade;
        }


        /// <summary>
        /// Button visibility depends on the account's abilities, so it is recomputed before any
        /// reload. A hidden control skips the reload and refreshes later through OnVisibleChanged.
        /// </summary>
        public void ChangeAccount(TradeGroup group, BrokerAccount account)
        {
            base.ChangeAccount(group, account);
            btnStopOrder.Visibility = ShowConditionEntry() || TradeHelper.CanUseStopOrder(SelectedAccount) ? Visibility.Visible : Visibility.Collapsed;
            btnCondOrder.Visibility = ShowConditionEntry() ? Visibility.Visible : Visibility.Collapsed;

            if (IsVisible)
            {
                var psotionInfos = DataCenterManger.PositionCenter.Get(GetAccounts());
                UpdatePositionView(psotionInfos);
                Request(nameof(ChangeAccount));
            }
        }

        public void SetGroupType(MultiDataGroupType groupType, BrokerAccount account)
        {
            base.SetGroupType(groupType, account);
            // Detail grouping shows aggregated rows without one account to reverse, so the reverse
            // button is hidden there.
            btnBackHand.Visibility = groupType == MultiDataGroupType.Detail ? Visibility.Collapsed : Visibility.Visible;
            if (IsLoaded)
            {
                // Re-renders from the cached list without a new query, since only the grouping
                // changed.
                UpdatePositionView(_positionInfos);
            }
        }

        /// <summary>
        /// The variety filter itself is read from GroupControl.VarietyCode inside
        /// GetDisplayPosition, so this re-renders the cached list and does not store the argument.
        /// </summary>
        public override void SetVariety(string varietyCode)
        {
            if (IsLoaded)
            {
                UpdatePositionView(_positionInfos);
            }
        }
        /// <summary>
        /// Works only when the control turns visible and the app is not embedding. Each showing
        /// renders the cached PositionCenter data, and every showing after the first also sends a
        /// query.
        /// </summary>
        private void OnVisibleChanged(object obj, DependencyPropertyChangedEventArgs e)
        {
            if (AppManager.GetInstance().IsEmbeding)
                return;
            if (!(Boolean)e.NewValue)
                return;
            var positions = DataCenterManger.PositionCenter.Get(GetAccounts());
            UpdatePositionView(positions);
            if(_isLoaded)
                Request("OnVisible");
            else
                _isLoaded = true;
        }

        /// <summary>
        /// Reached from the global ProductClassChanged event and from LinkProductClass. Buttons and
        /// columns switch before the query so the fresh data lands in the right layout.
        /// </summary>
        private void Instance_ProductClassChanged(ProductClass obj)
        {
            productClass = obj;
            ChangeOperateButton(obj);
            ChangeColumn(obj);

            // Queries only the main trader's account, unlike Request, which loops over every shown
            // account. The last argument is true only for index products.
            DataCenterManger.PositionCenter.Request(TradeCallerManager.Main.BrokerAccount, "QryPositionWidget ProductClassChanged", productClass == ProductClass.Index);

        }

        /// <summary>
        /// Ignores pushes for accounts this control does not show.
        /// </summary>
        private void Instance_PositionUpdatedNotify(BrokerAccount account, List<PositionInfo> obj)
        {
            var accounts = GetAccounts();
            if (accounts.Contains(account))
            {
                // Position pushes may arrive off the UI thread, and the visibility and the table
                // bound to the grid belong to it, so both are handled on the dispatcher.
                Dispatcher.InvokeAsync(() =>
                {
                    // Checked on the dispatcher rather than before dispatching; a hidden control
                    // misses the push and catches up in OnVisibleChanged.
                    if (!IsVisible)
                        return;

                    // Passing the account lets UpdatePositionView replace only that account's
                    // entries in group mode.
                    UpdatePositionView(obj, account);
                });
            }
        }

        /// <summary>
        /// True when the selected account supports condition orders or a group is selected. A
        /// custom widget also shows the entry when more than one trading account is logged in.
        /// </summary>
        public bool ShowConditionEntry()
        {
            //如果是分账户处理，还需要多个账户
            if (TradeHelper.SupportCondiOrder(SelectedAccount) || SelectedGroup != null)
            {
                return true;
            }

            if(IsDiyWidget)
            { 
                // 如果是小组，也需要显示
                if (TradeAccountManager.GetAccounts().Count > 1)
                {
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// 隐藏操作栏
        /// </summary>
        public void VisibleBtnBar(bool visible = true)
        {
            // Toggles only the bottom bar; the grid and its right-click menu stay usable.
            this.bar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Stricter than the rules in Init and ChangeAccount: the condition and stop buttons appear
        /// only for futures, exercise only for options, and the close and reverse buttons are
        /// hidden for index products.
        /// </summary>
        private void ChangeOperateButton(ProductClass obj)
        {
            // Despite its name this value controls the condition-order button, and the next one
            // controls the stop button.
            var stopOrderVisibility = obj == ProductClass.Future && (TradeHelper.SupportCondiOrder(SelectedAccount) || SelectedGroup != null);
            if (btnCondOrder != null)
            {
                btnCondOrder.Visibility = stopOrderVisibility ? Visibility.Visible : Visibility.Collapsed;
            }

            var stopVis = obj == ProductClass.Future && (TradeHelper.CanUseStopOrder(SelectedAccount) || SelectedGroup != null);
            if (btnStopOrder != null)
            {
                btnStopOrder.Visibility = stopVis ? Visibility.Visible : Visibility.Collapsed;
            }

            Visibility execOrderVisibility = Visibility.Collapsed;
            if (obj == ProductClass.Option)
            {
                execOrderVisibility = Visibility.Visible;
            }
            btnExecOrder.Visibility = execOrderVisibility;

            Visibility fastCloseVisiability = obj == ProductClass.Index ? Visibility.Collapsed : Visibility.Visible;
            btnClose100.Visibility =
            btnClose50.Visibility =
            btnClose30.Visibility = fastCloseVisiability;
            btnBackHand.Visibility = fastCloseVisiability;
        }



        /// <summary>
        /// Each product class has a list of column names to show, and every other column in
        /// columnConfigs is collapsed. The contract column's width becomes 70, 100 for options or
        /// 120 for index products.
        /// </summary>
        private void ChangeColumn(ProductClass productClass)
        {
            var contianList = new List<string>();
            if (productClass == ProductClass.Option)
            {
                contianList.AddRange(new List<string>() { "标的", "买卖", "相对结算价", "相对收盘价","合约号", "盈亏", "市值", "总仓", "可用", "今仓", "今可用",
                    "开仓均价", "保证金", "交易类型", "投保"});
            }
            else if (productClass == ProductClass.Index)
            {
                contianList.AddRange(new List<string>() { "合约号", "多空", "份数", "可用","入市价差","实时盈亏", "保证金","投保" });

            }
            else
            {
                contianList.AddRange(new List<string>() { "品种", "合约号", "多空", "总仓", "可用", "今仓", "今可用", "开仓均价", "盈利价差", "逐笔浮盈", "浮盈比例",
                "价值", "保证金", "资金占比", "持仓均价", "盯市浮盈", "交易类型","投保"});
            }
            // Names are copied from columnConfigs, so a name in the lists above that matches no
            // config entry is ignored.
            var configNameList = columnConfigs.Select(r => r.Name).ToList();
            foreach (var name in configNameList)
            {
                if (contianList.Contains(name))
                {
                    QueryStyle.ChangeColumnVisiable(dataGrid, columnConfigs, name, Visibility.Visible);
                }
                else
                {
                    QueryStyle.ChangeColumnVisiable(dataGrid, columnConfigs, name, Visibility.Collapsed);
                }
            }

            int width = 70;
            if (productClass == ProductClass.Option)
            {
                width = 100;
            }
            else if (productClass == ProductClass.Index)
            {
                width = 120;
            }
            ChangeColumnWidth("合约号", width);
        }

        /// <summary>
        /// Updates every matching config entry but only the first grid column whose header text
        /// equals the name. Header.ToString() assumes every column has a header.
        /// </summary>
        private void ChangeColumnWidth(string name, int width)
        {
            foreach (var item in columnConfigs)
            {
                if (item.Name == name)
                {
                    item.Width = width;
                }
            }

            foreach (var item in dataGrid.Columns)
            {
                if (item.Header.ToString() == name)
                {
                    item.Width = width;
                    return;
                }
            }
        }

        /// <summary>
        /// A selected row outside Detail mode belongs to one account, so the window opens for that
        /// account with no group. Otherwise it opens for the control's account or group.
        /// </summary>
        private void BtnCondOrder_Click(object sender, RoutedEventArgs e)
        {
            var selected = PosViewConvert.ToPositionInfo(_rowSelected);
            if (selected == null || DataGroupType == MultiDataGroupType.Detail)
            {
                ConditionInteractHelper.ShowConditionWindow(CurrentLinkSymbol, SelectedAccount, SelectedGroup, IsDiyWidget);
            }
            else
            {
                ConditionInteractHelper.ShowConditionWindow(CurrentLinkSymbol, selected.BrokerAccount, null, IsDiyWidget);
            }
        }

        private void BtnStopOrder_Click(object sender, RoutedEventArgs e)
        {
            // Reports the click through CbasCenter before opening the window.
            CbasCenter.SendCbas(21, FKeyInput.leftButton, FMouseInput.noScroll, "盈损", "列表");
            SetStopOrder(StopType.StopLoss);
        }

        /// <summary>
        /// Detaching and reattaching the same view makes the grid regenerate its columns, which
        /// raises DataGrid_AutoGeneratedColumns again and reapplies the sort.
        /// </summary>
        private void OnSetPositionDissection()
        {
            dataGrid.ItemsSource = null;
            dataGrid.ItemsSource = dataTable.DefaultView;
        }

        /// <summary>
        /// Clears the selection only for the visible control when a text field elsewhere loses
        /// focus, so no stale row stays targeted by the close buttons.
        /// </summary>
        private void OnTextChangedLostFocus()
        {
            if (!IsVisible)
                return;


            if (dataGrid.SelectedIndex >= 0)
            {
                dataGrid.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Events raised by this control's own selection carry IsQryPosSet and are skipped, which
        /// keeps GridData_SelectionChanged and this handler from calling each other in a loop.
        /// </summary>
        private void Current_MainCodeChanged(MainCodeArgs args)
        {
            if(args.IsQryPosSet || !args.IsNeedSendParent)
                return;

            var code = args.newCode;
            var rowList = dataTable.Rows
               .Cast<DataRow>()
               .Where(row => row["合约号"].ToString().Equals(code.InstrumentId));
            // A row is selected only when exactly one row holds the contract. A long and a short
            // row for the same contract give two matches, so nothing is selected, but
            // CurrentLinkSymbol is still updated.
            if (rowList.Count() == 1)
            {
                dataGrid.SelectedIndex = dataTable.Rows.IndexOf(rowList.ElementAt(0));
            }

            CurrentLinkSymbol = code.InstrumentId;
        }

        /// <summary>
        /// Docks the button on the right and routes its click to OnCloseBtnClick, which reads the
        /// close fraction from the button's Tag.
        /// </summary>
        private void BindButtomCommand(DockPanel bar, Button button)
        {
            bar.AddChildFLight(button, Dock.Right);
            button.Click += OnCloseBtnClick;
        }

        #region DataGrid
        public void InitDataGrid()
        {
            // The map from "账户" to "期商账号" is passed to GenerateDataGrid as given.
            var attachAttr = new Dictionary<string, string> { { "账户", "期商账号" } };
            QueryStyle.GenerateDataGrid(widgetConfigKey, columnConfigs, ref dataGrid, true, attachAttr);

            dataGrid.MouseRightButtonDown += MouseRightClickHandle;
            dataGrid.PreviewMouseDown += GridData_PreviewMouseDown;
            dataGrid.PreviewMouseDoubleClick += OnPingCangOrder;
            dataGrid.SelectionChanged += GridData_SelectionChanged;
            dataGrid.Sorting += GridData_Sorting;
            dataGrid.AutoGeneratedColumns += DataGrid_AutoGeneratedColumns;
            dataGrid.ColumnReordered += DataGrid_ColumnReordered;
            // Clearing the selection when the grid loses focus also sets _rowSelected to null
            // through GridData_SelectionChanged, so actions after a focus change report that no
            // position is selected.
            dataGrid.LostFocus += (sender, e) =>
            {
                if (dataGrid.Items.Count > 0)
                {
                    if (dataGrid.SelectedIndex >= 0)
                    {
                        dataGrid.SelectedIndex = -1;
                    }
                }
            };
            // Table columns are added after the grid is generated and before the view is bound, so
            // auto-generation sees every column, each with the same name as its config.
            foreach (var item in columnConfigs)
            {
                dataTable.Columns.Add(new DataColumn(item.Name, typeof(RowValue)));
            }
            dataGrid.ItemsSource = dataTable.DefaultView;
        }

        /// <summary>
        /// Each header's Tag carries its ColumnConfig; the new display index is saved against the
        /// config's old SequenceNumber and ID.
        /// </summary>
        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // 当拖动列的时候，列会重排，但SequenceNumber不会重排，这里需要修改一下
            DataGridColumn column = e.Column;
            if ((column.Header as DataGridColumnHeader).Tag is ColumnConfig tagConfig)
            {
                var id = tagConfig.ID;
                QueryConfigsManager.Instance.UpdateColumnSequenceNumber(widgetConfigKey, columnConfigs, column.DisplayIndex, tagConfig.SequenceNumber, id);
            }
        }

        /// <summary>
        /// Runs after every regeneration. A saved sort column is found by ID, its direction
        /// restored and the table sorted, which also records it in this.sortedColumn for later
        /// rebuilds. The columns are then registered with the config manager whether or not a sort
        /// was restored.
        /// </summary>
        private void DataGrid_AutoGeneratedColumns(object sender, EventArgs e)
        {
            if (int.TryParse(sortedColumnID, out int ID))
            {
                DataGridColumn sortedColumn = dataGrid.Columns.FirstOrDefault(x => ((x.Header as DataGridColumnHeader).Tag as ColumnConfig).ID == ID);
                if (sortedColumn != null)
                {
                    if (this.sortDirectionAscending)
                    {
                        sortedColumn.SortDirection = ListSortDirection.Ascending;
                    }
                    else
                    {
                        sortedColumn.SortDirection = ListSortDirection.Descending;
                    }
                    QueryStyle.SortDataTable(dataTable, sortedColumn, ref this.sortedColumn, columnConfigs);
                }

            }

            QueryConfigsManager.Instance.AddDataGridInDictionary(widgetConfigKey, dataGrid.Columns);
        }

        /// <summary>
        /// Rows are matched back to positions by contract and side, not by index, because the table
        /// is sorted and may end with a total row. A total row has no matching contract, so Find
        /// returns null and nothing is published.
        /// </summary>
        private void GridData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = dataGrid.SelectedIndex;
            _rowSelected = (dataGrid.SelectedItem as DataRowView)?.Row;
            if (index < 0 || index > _positionInfos.Count - 1 || _rowSelected == null)
                return;

            var symbol = _rowSelected["合约号"].ToString();
            // Options hold direction in "买卖" and other classes in "多空", matching the columns
            // ChangeColumn shows.
            var side = PosViewConvert.GetPosSide(productClass == ProductClass.Option ? _rowSelected["买卖"].ToString() : _rowSelected["多空"].ToString());
            var position = _positionInfos.Find(x => x.Symbol == symbol && x.PosSide == side);

            if (position == null)
                return;

            CurrentLinkSymbol = position.Symbol;
            PositionSelectionChanged?.Invoke(position);

            // IsQryPosSet marks the event so Current_MainCodeChanged ignores it when it comes
            // back.
            if (_linkMainCode)
            {
                var args = new MainCodeArgs
                {
                    newCode = new Code_F(symbol),
                    newPositionInfo = position
                };
                args.IsQryPosSet = true;
                UserManger.Current.SetApplicationCode(args);
            }
        }


        /// <summary>
        /// Raised with the position matched to the newly selected row; it is not raised for the
        /// total row or for rows with no match.
        /// </summary>
        public event Action<PositionInfo> PositionSelectionChanged;

        /// <summary>
        /// Only the standard widget does this. A click on any TextBlock whose text equals a held
        /// symbol, normally the contract link cell, sets the application code with ForceSkip.
        /// </summary>
        private void GridData_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsDiyWidget)
                return;

            Point pt = e.GetPosition(dataGrid);
            IInputElement input = dataGrid.InputHitTest(pt);
            if (input != null && input is DependencyObject)
            {
                if (!(input is TextBlock text))
                    return;

                var symbol = text.Text;
                if (!string.IsNullOrWhiteSpace(symbol))
                {
                    if (_positionInfos != null)
                    {
                        if (_positionInfos.Select(x => x.Symbol).Contains(symbol))
                        {
                            var args = new MainCodeArgs
                            {
                                newCode = new Code_F(symbol),
                                ForceSkip= true
                            };
                            UserManger.Current.SetApplicationCode(args);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The default sort is replaced. A column that is unsorted or ascending becomes descending,
        /// so the first click on a column sorts it descending, and the choice is saved under the
        /// widget key.
        /// </summary>
        private void GridData_Sorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;

            DataGridColumn column = e.Column;
            column.SortDirection = column.SortDirection != ListSortDirection.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            this.sortDirectionAscending = column.SortDirection == ListSortDirection.Ascending;
            QueryStyle.SortDataTable(dataTable, e.Column, ref this.sortedColumn, columnConfigs);
            int sortedColumnID = ((column.Header as DataGridColumnHeader).Tag as ColumnConfig).ID;
            this.sortedColumnID = sortedColumnID.ToString();
            var dictionary = new Dictionary<string, string>();
            dictionary.Add(QueryDataGridConfigsXmlKeys.WidgetSortDirectionAscendingAttribute, this.sortDirectionAscending.ToString());
            dictionary.Add(QueryDataGridConfigsXmlKeys.WidgetSortColumnIDAttribute, this.sortedColumnID);
            QueryConfigsManager.Instance.SetValue(QueryConfigsManager.QueryWidgetName.PositionWidget, widgetConfigKey, QueryConfigsManager.ConfigNodeName.WidgetConfigNode, dictionary, sortedColumnID.ToString(),
              columnConfigs);
        }

        /// <summary>
        /// Without a group, or for a full reload with no account, the given list replaces the
        /// cache. In group mode a push for one account first removes that account's entries and
        /// then adds the new ones, so other accounts' positions remain.
        /// </summary>
        private void UpdatePositionView(List<PositionInfo> positions, BrokerAccount account = null)
        {
            try
            {
                lock (_objLock)
                {
                    if (SelectedGroup == null || account == null)
                    {
                        _positionInfos = positions;
                    }
                    else
                    {
                        _positionInfos.RemoveAll(x => x.BrokerAccount == account);

                        _positionInfos.AddRange(positions);
                    }

                    // The group's variety picker is fed symbols from every account before any
                    // display filtering.
                    if (SelectedGroup is not null)
                        GroupControl?.UpdateVarietyList(_positionInfos.Select(x => x.Symbol).ToList());

                    var list = GetDisplayPosition(_positionInfos);

                    UpdateTable(list);
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, leaving the grid as it was.
                Hevo.Util.LogHelper.Trade.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Detail grouping of a group combines positions through GetPositionCollection. Specified
        /// grouping keeps only the selected account's positions. For groups, a chosen variety code
        /// then keeps only symbols of that variety.
        /// </summary>
        private List<PositionInfo> GetDisplayPosition(List<PositionInfo> positions)
        {
            List<PositionInfo> list = positions;
            if (DataGroupType == MultiDataGroupType.Detail && SelectedGroup is not null)
            {
                list = positions.GetPositionCollection();
            }
            else if (DataGroupType == MultiDataGroupType.Specified && SelectedAccount != null)
            {
                list = list.FindAll(x => x.BrokerAccount == SelectedAccount);
            }

            if (SelectedGroup is not null)
            {
                if (!string.IsNullOrEmpty(GroupControl?.VarietyCode))
                {
                    list = list.FindAll(x => new Code_F(x.Symbol).GetVarietyCode() == GroupControl?.VarietyCode);
                }
            }
            return list;
        }

        /// <summary>
        /// 更新表格的样式
        /// </summary>
        private void UpdateTable(List<PositionInfo> positions)
        {
            // Class filtering happens here, after grouping, so the cache keeps every class and
            // switching class needs no new query to re-render.
            var displayPositions = positions.FindAll(x => x.ProductClass == productClass);
            List<Dictionary<string, object>> dicts = new List<Dictionary<string, object>>();
            displayPositions.ForEach(x => dicts.Add(PosViewConvert.BuildPosDict(x)));

            // BeginLoadData suspends notifications, index maintenance and constraints while every
            // row is replaced; EndLoadData restores them.
            dataTable.BeginLoadData();
            if (dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                dataTable.Rows.Clear();
            }
            foreach (var dict in dicts)
            {
                // Update table.
                var newRow = dataTable.Rows.Add(new object[] { });
                // BuildDataRow fills the new row's cells by column name from the position
                // dictionary.
                PosViewConvert.BuildDataRow(columnConfigs, newRow, dict);
            }
             // The total row is added before sorting, so the sort runs over the data rows and the
             // total together.
             UpdateTotalRow(displayPositions);
             if (sortedColumn != null && dataTable.Rows.Count > 0)
             {
                 QueryStyle.SortDataTable(dataTable, sortedColumn, ref sortedColumn, columnConfigs);
             }
             dataTable.EndLoadData();
        }

        /// <summary>
        /// No total is shown for zero or one position. With two or more, the last row is reused
        /// when its contract cell is empty; otherwise a new row is appended.
        /// </summary>
        private void UpdateTotalRow(List<PositionInfo> positions)
        {
            if (dataTable.Rows.Count <= 1 || positions.Count <= 1)
                return;

            var totalRow = dataTable.Rows[dataTable.Rows.Count - 1];
            if (!string.IsNullOrEmpty(totalRow["合约号"].ToString()))
            {
                totalRow = dataTable.NewRow();
                dataTable.Rows.Add(totalRow);
            }


            // Sums over the given positions: floating profits of 100 and -40 put 60 in "逐笔浮盈",
            // "盈亏" and "实时盈亏", while "份数" gets the summed Position.
            var total = new Dictionary<string, object>
            {
                { "逐笔浮盈", positions.Sum(x => x.DropIncomeFloat) },
                { "价值", positions.Sum(x => x.MarketValue) },
                { "盯市浮盈", positions.Sum(x => x.DropIncome) },
                { "盈亏", positions.Sum(x => x.DropIncomeFloat) },
                { "市值", positions.Sum(x => x.MarketValue) },
                { "实时盈亏", positions.Sum(x => x.DropIncomeFloat) },
                { "份数", positions.Sum(x => x.Position) }
            };

            PosViewConvert.BuildDataRow(columnConfigs, totalRow, total);
        }

        /// <summary>
        /// Pushes are dropped when nothing is cached, when profit updates are paused, or when none
        /// of the infos belong to a shown account. Matching entries in _positionInfos are replaced
        /// by contract, side and account under the lock.
        /// </summary>
        private void Instance_PositionProfitUpdated(string symbol, List<PositionInfo> infos)
        {
            if (_positionInfos == null || _positionInfos.Count == 0)
                return;
            if (_stopProfitUpdate)
                return;

            var brokerAccounts = this.GetAccounts();

            var idList = infos.FindAll(x => brokerAccounts.Contains(x.BrokerAccount));
            if (idList.Count == 0)
                return;

            lock (_objLock)
            {
                for (int i = 0; i < _positionInfos.Count; i++)
                {
                    var position = _positionInfos[i];
                    if (position.Symbol != symbol)
                        continue;

                    var info = infos.Find(x => x.PosSide == position.PosSide && x.BrokerAccount == position.BrokerAccount);
                    if (info != null)
                    {
                        _positionInfos[i] = info;
                    }
                }

                // Only the latest list per symbol is kept, since each push carries the full state
                // for that symbol.
                _positionProfitCache.AddOrUpdate(symbol, infos, (x, y) => infos);
                // A second cached symbol means a flush is already queued and will write it too.
                // For example, pushes for three symbols before the dispatcher runs queue one
                // flush, which updates all three and clears the cache.
                if (_positionProfitCache.Count > 1)
                    return;
            }
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    UpdatePositionProfitTable(brokerAccounts);
                }
                catch (Exception e)
                {
                    Hevo.Util.LogHelper.Trade.LogError(e.ToString());
                    // If patching rows fails, the whole table is rebuilt from PositionCenter so
                    // the grid does not stay partly updated.
                    UpdatePositionView(DataCenterManger.PositionCenter.Get(this.GetAccounts()));

                }
            });
        }

        /// <summary>
        /// 更新收益字段
        /// </summary>
        /// <param name="brokerAccounts"></param>
        private void UpdatePositionProfitTable(List<BrokerAccount> brokerAccounts)
        {
            if (_positionProfitCache.Count == 0)
                return;

            lock (_objLock)
            {
                dataTable.BeginLoadData();

                for (var i = 0; i < dataTable.Rows.Count; i++)
                {
                    var row = dataTable.Rows[i];
                    var symbol = row["合约号"].ToString();
                    List<PositionInfo> infos;
                    if (!string.IsNullOrWhiteSpace(symbol) && _positionProfitCache.TryGetValue(symbol, out infos))
                    {
                        // Option rows hold direction in "买卖", others in "多空"; the side is read
                        // from whichever column is shown.
                        var side = PosViewConvert.GetPosSide(productClass == ProductClass.Option ? row["买卖"].ToString() : row["多空"].ToString());
                        var items = infos.FindAll(c => c.PosSide == side);
                        if (items.Count == 0)
                            continue;


                        var pos = new Dictionary<string, object>();
                        // In Detail mode a row stands for all selected accounts, so their infos
                        // for the side are combined and the first result used. Otherwise the info
                        // must match the row's "账户编号" cell, and a row with no match keeps its old
                        // values.
                        if (this.DataGroupType == MultiDataGroupType.Detail)
                        {
                            var foundPosition = items.FindAll(c => brokerAccounts.Contains(c.BrokerAccount))
                                .GetPositionCollection().FirstOrDefault();
                            pos = PosViewConvert.BuildPosProfitDict(foundPosition);
                        }
                        else
                        {
                            var foundPosition = items.Find(c => c.BrokerAccount.GetUniqueAccountID() == row["账户编号"].ToString());
                            if (foundPosition == null)
                                continue;
                            pos = PosViewConvert.BuildPosProfitDict(foundPosition);
                        }


                        row.BeginEdit();
                        PosViewConvert.BuildDataRow(columnConfigs, row, pos);

                        row.EndEdit();
                    }
                }

                dataTable.EndLoadData();

                // The total is recomputed from the patched cache with the same class and display
                // filters as UpdateTable, so it agrees with the rows.
                var infos2 = _positionInfos.FindAll(x => x.ProductClass == productClass);
                UpdateTotalRow(GetDisplayPosition(infos2));
                // Cleared under the lock, so the next push finds an empty cache and queues a fresh
                // flush.
                _positionProfitCache.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Double-click fast close runs only when its setting is "true". It closes the whole
        /// available volume of the clicked row with the configured default close price type, after
        /// confirmation when DoubleCllickOp is on.
        /// </summary>
        private void OnPingCangOrder(object o, MouseButtonEventArgs e)
        {
            if (SettingManager.Instance.GetValue(ConfigureKeys.ThreeKeyDoubleClickFastClose, "true") != "true")
                return;
            Point pt = e.GetPosition(dataGrid);
            IInputElement input = dataGrid.InputHitTest(pt);
            if (input != null && input is DependencyObject)
            {
                // Walks up from the hit element to its DataGridRow; clicks on headers or empty
                // space find no row and do nothing.
                var row = FlightHelpers.get_nearest_parent_with_type<DataGridRow>(input as FrameworkElement);

                if (row == null)
                    return;


                DataRow dataRow = (row.Item as DataRowView).Row;

                //3键快平

                if (dataRow == null)
                    return;

                var position = PosViewConvert.ToPositionInfo(dataRow);
                if (position == null)
                    return;


                //需要确认操作的开关
                if (Flight.Sdk.SettingManager.Instance.GetValue(Flight.Sdk.ConfigureKeys.DoubleCllickOp, "true") == "true")
                {
                    // Shows the first character of the side's description in the question; a
                    // declined dialog cancels the close.
                    var result = MessageShow.ShowWarn($"要对{position.Symbol}的{position.PosSide.GetDescription().First()}持仓进行全部平仓操作吗？", GetParentWindow(), null, MessageBoxButtonType.TipWidthImage);
                    if (!result)
                        return;
                }

                var orderType = SettingHelpers.GetPriceOrderType(ConfigureKeys.DefaultCloseOrderPrice);

                ClosePosition(position, 1, orderType);
            }


        }

        /// <summary>
        /// Works on the row kept in _rowSelected. With the over-price type, a limit order is sent
        /// at the computed over price; any other type is passed to SendBackHandOrder as is.
        /// </summary>
        private void OnBackHandClick(object obj, EventArgs e)
        {
            CbasCenter.SendCbas(20, FKeyInput.leftButton, FMouseInput.noScroll, "反手", "列表");
            if (dataGrid.SelectedIndex == -1)
            {
                MessageShow.ShowTip("请选择具体合约持仓再继续操作!", GetParentWindow());
                return;
            }
            PositionInfo position = PosViewConvert.ToPositionInfo(_rowSelected);
            if (position == null)
                return;

            var closeType = Sdk.SettingHelpers.GetPriceOrderType(ConfigureKeys.BackhandOrderType);
            if (closeType == OrderType.OverPrice)
            {
                if (!GetOverPrice(position, out double price))
                    return;
                this.SendBackHandOrder(position, OrderType.LimitPrice, price);
            }
            else
            {
                this.SendBackHandOrder(position, closeType);
            }
        }

        /// <summary>
        /// Only buttons whose Tag is a double are reported and acted on, and the Tag becomes the
        /// close fraction.
        /// </summary>
        private void OnCloseBtnClick(object obj, EventArgs e)
        {
            var btn = obj as Button;
            if (btn.Tag != null && btn.Tag is double)
            {
                CbasCenter.SendCbas(19, FKeyInput.leftButton, FMouseInput.noScroll, btn.Content.ToString(), "列表");
            }
            if (dataGrid.SelectedIndex == -1)
            {
                MessageShow.ShowTip("请选择具体合约持仓再继续操作!", GetParentWindow());
                return;
            }
            PositionInfo position = PosViewConvert.ToPositionInfo(_rowSelected);
            if (position == null)
                return;
            if (btn.Tag != null && btn.Tag is double)
            {
                var rateVal = System.Convert.ToDouble(btn.Tag);

                // The price type comes from the ratio close setting, and ClosePosition resolves
                // the price from it.
                ClosePosition(position, rateVal, Sdk.SettingHelpers.GetPriceOrderType(ConfigureKeys.RatioPingCang));
            }
        }


        /// <summary>
        /// The menu is rebuilt on every right-click, so its items follow the current account,
        /// grouping mode and product class.
        /// </summary>
        private void MouseRightClickHandle(object ob, MouseButtonEventArgs e)
        {
            DataGrid grid = ob as DataGrid;
            grid.ContextMenu = new ContextMenu();

            if (TradeHelper.SupportCondiOrder(SelectedAccount) || SelectedGroup != null)
            {
                MenuItem mnuOrderCondition = new MenuItem();
                mnuOrderCondition.Header = "新建条件单";
                mnuOrderCondition.Click += BtnCondOrder_Click;
                grid.ContextMenu.Items.Add(mnuOrderCondition);
            }


            MenuItem mnuClosePosition = new MenuItem();
            mnuClosePosition.Header = "平仓";
            MenuItem mnuAgainstOffer = new MenuItem();
            mnuAgainstOffer.Header = "对价平仓";
            mnuAgainstOffer.Click += this.AgainstOffer_Click;
            MenuItem mnuOverPriceOffer = new MenuItem();
            mnuOverPriceOffer.Header = "超价平仓";
            mnuOverPriceOffer.Click += this.OverPriceOffer_Click;
            MenuItem mnuMarketPriceOffer = new MenuItem();
            mnuMarketPriceOffer.Header = "市价平仓";
            mnuMarketPriceOffer.Click += this.MarketPriceOffer_Click;
            MenuItem mnuSpecifiedPriceOffer = new MenuItem();
            mnuSpecifiedPriceOffer.Header = "指定价平仓";
            mnuSpecifiedPriceOffer.Click += this.SpecifiedPriceOffer_Click;
            MenuItem mnuOldShangHaiOffer = new MenuItem();
            mnuOldShangHaiOffer.Header = "平上海老仓";
            mnuOldShangHaiOffer.Click += this.OldShangHaiOffer_Click;
            mnuClosePosition.Items.Add(mnuAgainstOffer);
            mnuClosePosition.Items.Add(mnuOverPriceOffer);
            mnuClosePosition.Items.Add(mnuMarketPriceOffer);
            mnuClosePosition.Items.Add(mnuSpecifiedPriceOffer);
            mnuClosePosition.Items.Add(mnuOldShangHaiOffer);

            MenuItem mnuBackHand = new MenuItem();
            mnuBackHand.Header = "反手";
            MenuItem mnuBack = new MenuItem();
            mnuBack.Header = "反手";
            mnuBack.Click += this.BackHand_Click;
            MenuItem mnuOverPriceBackHand = new MenuItem();
            mnuOverPriceBackHand.Header = "超价反手";
            mnuOverPriceBackHand.Click += this.OverPriceBackHand_Click;
            MenuItem mnuMarkertPriceBackHand = new MenuItem();
            mnuMarkertPriceBackHand.Header = "市价反手";
            mnuMarkertPriceBackHand.Click += this.MarkertPriceBackHand_Click;
            mnuBackHand.Items.Add(mnuBack);
            mnuBackHand.Items.Add(mnuOverPriceBackHand);
            mnuBackHand.Items.Add(mnuMarkertPriceBackHand);


            MenuItem mnuClear = new MenuItem();
            mnuClear.Header = "撤平仓单+账户清仓";
            mnuClear.Click += this.ClearAccount_Click;

            grid.ContextMenu.Items.Add(mnuClosePosition);
            // Reverse is left out in Detail mode because aggregated rows have no single account.
            if(DataGroupType != MultiDataGroupType.Detail)
            grid.ContextMenu.Items.Add(mnuBackHand);
            grid.ContextMenu.Items.Add(mnuClear);

            LoadConditionItem(grid.ContextMenu);

            MenuItem mnuRefresh = new MenuItem();
            mnuRefresh.Header = "刷新";
            mnuRefresh.Click += this.Refresh_Click;
            grid.ContextMenu.Items.Add(mnuRefresh);
        }


        /// <summary>
        /// Stop items appear only for futures when the account allows stop orders or a group is
        /// selected; the break-even item also needs condition-order support. Option positions get
        /// exercise, plus quote items for a selected account that CompanyCollection.IsMoNi does not
        /// flag.
        /// </summary>
        private void LoadConditionItem(ContextMenu menu)
        {
            if (TradeHelper.CanUseStopOrder(SelectedAccount) || SelectedGroup != null)
            {
                if (productClass == ProductClass.Future)
                {
                    MenuItem mnuStopLossProfit = new MenuItem();
                    mnuStopLossProfit.Header = "止损止盈";
                    MenuItem mnuStopLoss = new MenuItem();
                    mnuStopLoss.Header = "设置止损单";
                    mnuStopLoss.Click += SetStopLoss_Click;

                    MenuItem mnuStopProfit = new MenuItem();
                    mnuStopProfit.Header = "设置止盈单";
                    mnuStopProfit.Click += SetStopProfit_Click;

                    mnuStopLossProfit.Items.Add(mnuStopLoss);
                    mnuStopLossProfit.Items.Add(mnuStopProfit);
                    if (TradeHelper.SupportCondiOrder(SelectedAccount) || SelectedGroup != null)
                    {
                        MenuItem mnuBreakEvent = new MenuItem();
                        mnuBreakEvent.Header = "设置保本单";
                        mnuBreakEvent.Click += SetBreakEvent_Click;
                        mnuStopLossProfit.Items.Add(mnuBreakEvent);
                    }
                    menu.Items.Add(mnuStopLossProfit);
                }
            }
            if (productClass == ProductClass.Option)
            {
                MenuItem mnuExecOrder = new MenuItem() { Header = "行权" };
                mnuExecOrder.Click += ExecOrder_Click;
                menu.Items.Add(mnuExecOrder);

                if (SelectedAccount != null && !CompanyCollection.IsMoNi(SelectedAccount))
                {
                    MenuItem mnuReqForQuote = new MenuItem();
                    mnuReqForQuote.Header = "询价";
                    MenuItem mnuReqQuote = new MenuItem() { Header = "询价" };
                    mnuReqQuote.Click += ReqForQuote_Click;

                    MenuItem mnuQryForQuote = new MenuItem() { Header = "询价记录" };
                    mnuQryForQuote.Click += QryForQuote_Click;

                    mnuReqForQuote.Items.Add(mnuReqQuote);
                    mnuReqForQuote.Items.Add(mnuQryForQuote);
                    menu.Items.Add(mnuReqForQuote);
                }
            }
        }

        /// <summary>
        /// Acts as a toggle: opens the quote record window if none is open, otherwise closes the
        /// open one.
        /// </summary>
        private void QryForQuote_Click(object sender, RoutedEventArgs e)
        {
            var window = AppManager.GetInstance().GetOpenedWin<QryForQuoteWindow>();
            if (window == null)
            {
                window = new QryForQuoteWindow(AppManager.GetInstance().ParentWindow, "");
                window.Show();
            }
            else
            {
                window.Close();
            }
        }

        /// <summary>
        /// Uses the selected row only for symbol and exchange. The request goes through the first
        /// shown account's trader, and a failure is written to the log panel for that account.
        /// </summary>
        private async void ReqForQuote_Click(object sender, RoutedEventArgs e)
        {
            var position = PosViewConvert.ToPositionInfo(_rowSelected);
            if (position == null)
            {
                MessageShow.ShowTip("请选择具体合约持仓再继续操作!", GetParentWindow());
                return;
            }

            //*期权询价发送错误弹窗去掉，直接记日志
            var symbolInfo = new SymbolInfo()
            {
                Symbol = position.Symbol,
                Exchange = position.Exchange
            };

            var trader = TradeCallerManager.Get(GetAccounts().FirstOrDefault());
            if (trader == null)
                return;

            var result = await trader.SendForQuote(symbolInfo);
            if (result.IsError)
            {
                NotifyCommands.Instance.InvokePrintLogMessage(result.ErrorMsg, trader.BrokerAccount);
            }
        }

        /// <summary>
        /// Refuses short positions and aggregated group rows. The option counts as out of the money
        /// unless a quote for the underlying contract exists, in which case its last price decides.
        /// </summary>
        private void ExecOrder_Click(object sender, RoutedEventArgs e)
        {
            var position = PosViewConvert.ToPositionInfo(_rowSelected);
            if (position == null)
            {
                MessageShow.ShowTip("请选择具体合约持仓再继续操作!", GetParentWindow());
                return;
            }
            if (position.PosSide == PosSide.Short)
            {
                MessageShow.ShowTip("卖方期权不能行权或弃权", GetParentWindow());
                return;
            }
            if (SelectedGroup != null && DataGroupType == MultiDataGroupType.Detail)
            {
                MessageShow.ShowTip("请在非汇总模式下执行行权操作", GetParentWindow());
                return;
            }
            var optionMoneyType = OptionMoneyType.OutofTheMoney;
            var symbol = new Code_F(position.Symbol);

            if (QuoteManager.Instance.GetQuoteInfo(symbol.TargetContract.InstrumentId, out QuoteInfo quoteInfo))
            {
                optionMoneyType = TradeHelper.GetOptionMoneyType(symbol, quoteInfo.LastPrice);
            }

            new SetExecOrderWindow(AppManager.GetInstance().ParentWindow, position, optionMoneyType).ShowDialog();
        }

        private void AgainstOffer_Click(object ob, EventArgs e)
        {
            PositionInfo position = PosViewConvert.ToPositionInfo(_rowSelected);

            // A fraction of 1 closes the whole available volume; ClosePosition handles a null
            // position with a tip.
            ClosePosition(position, 1, OrderType.OpponentPrice);
            CbasCenter.SendCbas(36, FKeyInput.leftButton, FMouseInput.noScroll, "对价平仓", "菜单", "持仓");

        }

        private void OverPriceOffer_Click(object ob, EventArgs e)
        {
            PositionInfo position = PosViewConvert.ToPositionInfo(_rowSelected);
            if (!GetOverPrice(position, out double price))
                return;

            // The over price is computed first, so the order goes out as a limit order at that
            // price.
            ClosePosition(position, 1, OrderType.LimitPrice, price);
            CbasCenter.SendCbas(37, FKeyInput.leftButton, FMouseInput.noScroll, "超价平仓", "菜单", "持仓");
        }

        private void MarketPriceOffer_Click(object ob, EventArgs e)
        {
            PositionInfo position = PosViewConvert.ToPositionInfo(_rowSelected);

            ClosePosition(position, 1, OrderType.MarketPrice);

            CbasCenter.SendCbas(38, FKeyInput.leftButton, FMouseInput.noScroll, "市价平仓", "菜单", "持仓");

        }

        private void SpecifiedPriceOffer_Click(object ob, EventArgs e)
        {
            PositionInfo position = PosViewConvert.ToPositionInfo(_rowSelected);
            // The price comes from a dialog in OpenSepcifiedPriceSet rather than from a quote.
            OpenSepcifiedPriceSet(position);
            CbasCenter.SendCbas(38, FKeyInput.leftButton, FMouseInput.noScroll, "指定价平仓", "菜单", "持仓");
        }

        private void OldShangHaiOffer_Click(object ob, EventArgs e)
        {
            PositionInfo position = PosViewConvert.ToPositionInfo(_rowSelected);

            // Closes yesterday's volume on the Shanghai exchanges at the opponent price; other
            // exchanges get a tip.
            CloseSHFEPosition(position, OrderType.OpponentPrice);
            CbasCenter.SendCbas(39, FKeyInput.leftButton, FMouseInput.noScroll, "平上海老仓", "菜单", "持仓");
        }

        private void BackHand_Click(object ob, EventArgs e)
        {
            PositionInfo position = PosViewConvert.ToPositionInfo(_rowSelected);
            var backhandType = Sdk.SettingHelpers.GetPriceOrderType(ConfigureKeys.BackhandOrderType);
            if (backhandType == OrderType.OverPrice)
            {
                if (!GetOverPrice(position, out double price))
                    return;
                this.SendBackHandOrder(position, OrderType.LimitPrice, price);
            }
            else
            {
                this.SendBackHandOrder(position, backhandType);
            }

            // Reads position.Symbol after sending; a null position has already been reported
            // by SendBackHandOrder.
            if (position == null)
                return;
            var symbol = new Code_F(position.Symbol);
            CbasCenter.SendCbas(40, FKeyInput.leftButton, FMouseInput.noScroll, "反手", StopLossOpenOperate.GetAutoStopCbasContent(SelectedAccount, symbol), "菜单", "持仓");

        }

        private void OverPriceBackHand_Click(object ob, EventArgs e)
        {
            PositionInfo position = PosViewConvert.ToPositionInfo(_rowSelected);
            if (!GetOverPrice(position, out double price))
                return;

            this.SendBackHandOrder(position, OrderType.LimitPrice, price);
            CbasCenter.SendCbas(41, FKeyInput.leftButton, FMouseInput.noScroll, "超价反手", "菜单", "持仓");
        }

        private void MarkertPriceBackHand_Click(object ob, EventArgs e)
        {
            PositionInfo position = PosViewConvert.ToPositionInfo(_rowSelected);

            this.SendBackHandOrder(position, OrderType.MarketPrice);

            CbasCenter.SendCbas(48, FKeyInput.leftButton, FMouseInput.noScroll, "市价反手", "菜单", "持仓");
        }

        /// <summary>
        /// Emptying the table and the cache before the query leaves the grid blank until fresh data
        /// arrives, rather than showing stale rows.
        /// </summary>
        private void Refresh_Click(object ob, EventArgs e)
        {
            //按钮点击刷新时，先释放界面
            if (dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                dataTable.Rows.Clear();
                this._positionInfos = new List<PositionInfo>();
            }

            this.Request("Refresh");
            CbasCenter.SendCbas(52, FKeyInput.leftButton, FMouseInput.noScroll, "刷新", "菜单", "持仓");

        }

        /// <summary>
        /// Sends one query per shown account. The last argument is true only when index products
        /// are shown.
        /// </summary>
        public override void Request(string source)
        {
            var isOption = productClass == ProductClass.Index;
            foreach (var account in GetAccounts())
            {
                DataCenterManger.PositionCenter.Request(account, source, isOption);
            }
        }

        /// <summary>
        /// Each ClearAccount call is started without awaiting, so every account's cancel,
        /// one-second wait and close run at the same time rather than one after another.
        /// </summary>
        private void ClearAccount_Click(object ob, EventArgs e)
        {
            bool result = false;
            result = MessageShow.ShowWarn("确定执行账户清仓操作吗？", GetParentWindow(), null, MessageBoxButtonType.TipWidthImage);
            if (!result)
                return;
            waitingGrid.Visibility = Visibility.Visible;
            try
            {
                foreach (var account in GetAccounts())
                {
                    _ = ClearAccount(account);
                }
            }
            catch (Exception ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, $"{nameof(QryPositionControl)}.{nameof(ClearAccount_Click)}", ex.ToString());

                MessageShow.ShowTip(ex.Message, GetParentWindow());
            }
            finally
            {
                waitingGrid.Visibility = Visibility.Collapsed;
            }

            CbasCenter.SendCbas(49, FKeyInput.leftButton, FMouseInput.noScroll, "账户清仓", "菜单", "持仓");
        }

        /// <summary>
        /// Cancels this account's open orders of the shown class, waits one second for the cancels
        /// to settle, then closes every position of that class with the account-clear order type.
        /// </summary>
        private async Task ClearAccount(BrokerAccount account)
        {
            var orders = DataCenterManger.OrderCenter.Get(account).FindAll(x => x.ProductClass == productClass && x.IsOpen());
            if (orders.Count > 0)
            {
                await CancelOrders(orders);
                await Task.Delay(1000);
            }

            var positions = DataCenterManger.PositionCenter.Get(account);
            var closeType = Sdk.SettingHelpers.GetPriceOrderType(ConfigureKeys.AccountClearOrderType);

            ClearPosition(positions.FindAll(x => x.ProductClass == productClass), closeType);
        }

        private void SetStopProfit_Click(object ob, EventArgs e)
        {
            //止盈止损 设置止盈
            SetStopOrder(StopType.StopProfit);
            CbasCenter.SendCbas(51, FKeyInput.leftButton, FMouseInput.noScroll, "设置止盈单", "菜单", "持仓");

        }

        private void SetStopLoss_Click(object ob, EventArgs e)
        {
            //止盈止损 设置止损
            SetStopOrder(StopType.StopLoss);
            CbasCenter.SendCbas(50, FKeyInput.leftButton, FMouseInput.noScroll, "设置止损单", "菜单", "持仓");

        }


        private void SetBreakEvent_Click(object ob, EventArgs e)
        {
            SetStopOrder(StopType.BreakEven);
            CbasCenter.SendCbas(50, FKeyInput.leftButton, FMouseInput.noScroll, "设置保本单", "菜单", "持仓");

        }

        /// <summary>
        /// The stop-order sign-up must succeed first. Only futures positions are offered. A
        /// selected row outside Detail mode opens the window for that row's account; otherwise for
        /// the control's account or group.
        /// </summary>
        private async void SetStopOrder(StopType stopType = StopType.StopLoss)
        {
            var set = await StopOrderSign.Process();
            if (set.IsError)
            {
                MessageShow.ShowTip(set.ErrorMsg, GetParentWindow());
                return;
            }
            var positionList = _positionInfos.FindAll(c => c.ProductClass == ProductClass.Future);
            if (positionList.Count == 0)
            {
                MessageShow.ShowTip("期货持仓为空，不能设置止盈止损", GetParentWindow());
                return;
            }
            var selectPos = PosViewConvert.ToPositionInfo(this._rowSelected);
            SetStopOrderWindow setWindow;
            if (selectPos != null && this.DataGroupType != MultiDataGroupType.Detail)
            {
                setWindow = new SetStopOrderWindow(AppManager.GetInstance().ParentWindow, stopType, selectPos.BrokerAccount, null, IsDiyWidget);
            }
            else
            {
                setWindow = new SetStopOrderWindow(AppManager.GetInstance().ParentWindow, stopType, SelectedAccount, SelectedGroup, IsDiyWidget);
            }
            setWindow.LoadData(positionList, selectPos);
            setWindow.ShowDialog();
        }

        /// <summary>
        /// Cancels one order at a time, skipping orders whose account has no trader. Failures raise
        /// an error tip, and the result counts only successful cancels.
        /// </summary>
        private async Task<int> CancelOrders(List<OrderInfo> orders)
        {
            if (orders == null)
                return 0;

            int count = 0;
            foreach (var item in orders)
            {
                var arg = new CancelOrderArg();
                arg.OrderID = item.OrderID;
                arg.Symbol = item.Symbol;
                arg.Exchange = item.Exchange;

                var caller = TradeCallerManager.Get(item.BrokerAccount);
                if (caller != null)
                {
                    var result = await caller.CancelOrder(arg);
                    if (result.IsError)
                    {
                        Hevo.CompositeControl.MessageTip.SetError("撤单失败", result.ErrorMsg, item.BrokerAccount);
                    }
                    else
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Closes each position fully, with tips off so an empty position shows no dialog. The sell
        /// side closes longs and the buy side closes shorts. A missing quote is logged and shown as
        /// an error, and the loop goes on with the next position.
        /// </summary>
        private void ClearPosition(List<PositionInfo> positionList, OrderType orderType)
        {
            if (positionList == null || positionList.Count == 0)
                return;

            foreach (var item in positionList)
            {
                var OrpenSide = item.PosSide == PosSide.Long ? OrderSide.Sell : OrderSide.Buy;
                double price;
                if (orderType == OrderType.OverPrice)
                {
                    if (GetOverPrice(item, out price))
                    {
                        // The send task is not awaited, so positions are submitted back to back
                        // without waiting for replies.
                        var ret = SingleOrMultiClosePosition(item, 1, price, PositionRightType.ModifyPrice, false);
                    }
                }
                else
                {
                    if (QuoteManager.Instance.GetOrderQuote(item.Symbol, orderType, OrpenSide, out price))
                    {
                        var ret = SingleOrMultiClosePosition(item, 1, price, PositionRightType.ModifyPrice, false);
                    }
                    else
                    {
                        var info = item.Symbol + orderType.GetDescription() + "行情获取失败";

                        NotifyCommands.Instance.InvokePrintLogMessage("平仓失败：" + info, item.BrokerAccount);
                        Hevo.CompositeControl.MessageTip.SetError("平仓失败", info, item.BrokerAccount);
                    }
                }
            }
        }

        /// <summary>
        /// A null position means the selection was lost to a refresh. Otherwise the over price for
        /// the contract and side is computed, and any error is shown and false returned.
        /// </summary>
        private bool GetOverPrice(PositionInfo position, out double price)
        {
            price = 0d;
            if (position == null)
            {
                MessageShow.ShowTip("持仓已刷新，请重新选择", GetParentWindow());
                return false;
            }

            ResultInfo result = TradeHelper.TryGetOverPrice(new Code_F(position.Symbol), position.PosSide, out price);
            if (result.IsError)
            {
                MessageShow.ShowTip(result.ErrorMsg, GetParentWindow());
                return false;
            }

            return true;
        }

        /// <summary>
        /// The dialog starts from the last price with the day's price limits and states the
        /// closable volume: 10 held with 3 frozen gives 7 lots. Any exception, including a missing
        /// quote, shows the refresh tip.
        /// </summary>
        private void OpenSepcifiedPriceSet(PositionInfo position)
        {
            if (position == null)
            {
                MessageShow.ShowTip("未选择指定持仓", GetParentWindow());
                return;
            }
            try
            {
                var volume = position.Position - position.Frozen;
                QuoteManager.Instance.GetQuoteInfo(position.Symbol, out QuoteInfo info);

                var price_Set = new TwoBtnPriceSetWidget(string.Format("对{0}的{1}头持仓，平掉{2}手", position.Symbol, position.PosSide == PosSide.Long ? "多" : "空", volume), info.LastPrice, info.LowerLimitPx, info.UpperLimitPx, position.Symbol, null);

                var window = new TradeWindow(false)
                {
                    Width = 304,
                    Height = 194,
                    Content = price_Set,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ResizeMode = ResizeMode.NoResize,
                    Title = "指定价平仓设置",
                    Owner = AppManager.GetInstance().ParentWindow
                };

                window.SetTitleContent("指定价平仓设置");
                var result = window.ShowDialog();

                if (result == true)
                {
                    ClosePosition(position, 1, OrderType.LimitPrice, price_Set.SettedPrice);
                }
            }
            catch
            {
                MessageShow.ShowTip("持仓已刷新，请重新选择", GetParentWindow());
            }


        }

        /// <summary>
        /// NaN means no price was given, so one is resolved from the order type: the over price, or
        /// a quote on the closing side. A failed lookup stops the close with a tip.
        /// </summary>
        private void ClosePosition(PositionInfo position, double percent, OrderType orderType, double price = double.NaN)
        {
            if (position == null)
            {
                MessageShow.ShowTip("持仓未选中或已刷新，请重新选择", GetParentWindow());
                return;
            }
            var orderSide = position.PosSide == PosSide.Long ? OrderSide.Sell : OrderSide.Buy;
            if (double.IsNaN(price))
            {
                if (orderType == OrderType.OverPrice)
                {
                    if (!GetOverPrice(position, out price))
                        return;
                }
                else if (!QuoteManager.Instance.GetOrderQuote(position.Symbol, orderType, orderSide, out price))
                {
                    MessageShow.ShowTip(position.Symbol + orderType.GetDescription() + "行情获取失败", GetParentWindow());
                    return;
                }
            }

            _ = SingleOrMultiClosePosition(position, percent, price);
        }

        private void CloseSHFEPosition(PositionInfo position, OrderType orderType, double price = double.NaN)
        {
            if (position == null)
            {
                MessageShow.ShowTip("持仓已刷新，请重新选择", GetParentWindow());
                return;
            }
            // Only SHFE and INE contracts can close yesterday's positions separately.
            if (position.Exchange != Exchange_F.SHFE && position.Exchange != Exchange_F.INE)
            {
                MessageShow.ShowTip("非上海市场合约，\r\n不能进行平上海老仓操作", GetParentWindow());
                return;
            }
            var orderSide = position.PosSide == PosSide.Long ? OrderSide.Sell : OrderSide.Buy;
            if (double.IsNaN(price) && !QuoteManager.Instance.GetOrderQuote(position.Symbol, orderType, orderSide, out price))
            {
                MessageShow.ShowTip(position.Symbol + orderType.GetDescription() + "行情获取失败", GetParentWindow());
                return;
            }

            _ = SingleOrMultiClosePosition(position, 1, price, PositionRightType.OldShangHaiClose);
        }

        /// <summary>
        /// An empty AccountID marks an aggregated row, which cannot be reversed. When confirmation
        /// is on, the dialog can change the volume; a volume of zero or less is rejected before the
        /// dialog's result is checked.
        /// </summary>
        private async Task SendBackHandOrder(PositionInfo position, OrderType orderType, double price = double.NaN)
        {
            if (position == null)
            {
                MessageShow.ShowTip("持仓已刷新，请重新选择", GetParentWindow());
                return;
            }
            if (string.IsNullOrEmpty(position.BrokerAccount.AccountID))
            {
                MessageShow.ShowTip("汇总模式下暂不支持反手，请选择指定账号操作", GetParentWindow());
                return;
            }
            int volume = position.Position - position.Frozen;
            if (Sdk.SettingManager.Instance.GetValue(Sdk.ConfigureKeys.BackHandConfirm, "true") == "true")
            {
                var widget = new BackHandWindow(position.BrokerAccount, position.Symbol, volume, position.PosSide)
                {
                    Owner = GetParentWindow(),
                    Title = "设置"
                };
                var result = widget.ShowDialog();
                volume = widget.Volume;
                //反手数量不能小于0
                if (volume <= 0)
                {
                    MessageShow.ShowTip("反手数量必须大于0!", GetParentWindow());
                    return;
                }
                if (result == false)
                {
                    return;
                }
            }
            var ret = await BackHandOperate.SendBackHandOrder(position.BrokerAccount, position, volume, orderType, price);
            if (ret.IsError)
            {
                MessageShow.ShowTip(ret.ErrorMsg, GetParentWindow());
            }
        }

        /// <summary>
        /// A non-empty unique account ID means the position belongs to one account, whose orders
        /// are sent in turn and stop at the first error. Otherwise the row is an aggregate and
        /// every group account holding the contract and side is closed.
        /// </summary>
        private async Task SingleOrMultiClosePosition(PositionInfo position, double percentOrVolume, double price, PositionRightType rightType = PositionRightType.ModifyPrice, bool showTip = true)
        {
            if (!string.IsNullOrEmpty(position.BrokerAccount.GetUniqueAccountID()))
            {
                //单账户单合约
                var sendOrderArgs = GetCloseOrderArgs(rightType, position, price, percentOrVolume, showTip);
                if (sendOrderArgs == null || sendOrderArgs.Count == 0)
                    return;
                var trader = TradeCallerManager.Get(position.BrokerAccount);
                if (trader == null)
                {
                    Hevo.CompositeControl.MessageTip.SetError("平仓委托失败", "交易账号已退出", position.BrokerAccount);
                    return;
                }
                foreach (var arg in sendOrderArgs)
                {
                    var ret = await trader.SendOrder(arg);
                    if (ret.IsError)
                    {
                        Hevo.CompositeControl.MessageTip.SetError("平仓委托失败 ", ret.ErrorMsg, trader.BrokerAccount);
                        return;
                    }
                }
            }
            else
            {
                //单个品种，多个账户的平仓
                try
                {
                    await MultiClosePosition(position.Symbol, position.PosSide, price, percentOrVolume, rightType);
                }
                catch (Exception e)
                {
                    LogHelper.Trade.LogError(e.ToString());
                }
            }
        }


        /// <summary>
        /// Matching positions are copied under the lock, then all orders are submitted before any
        /// reply is awaited. Close-today orders share one parent order and all others share a
        /// second, both tagged with the group ID. Without a group nothing is sent.
        /// </summary>
        private async Task MultiClosePosition(string symbol, PosSide side, double price, double percent, PositionRightType rightType = PositionRightType.ModifyPrice)
        {
            List<PositionInfo> posinfoList;
            lock (_objLock)
            {
                posinfoList = _positionInfos.FindAll(c => c.Symbol == symbol && c.PosSide == side);
            }
            if (SelectedGroup == null)
            {
                return;
            }
            var normalParent = new ParentOrder() { GroupID = SelectedGroup.GroupID };
            var closeParent = new ParentOrder { GroupID = SelectedGroup.GroupID };

            var taskList = new List<Dictionary<BrokerAccount, Task<ResultInfo<string>>>>();

            foreach (var item in posinfoList)
            {
                var caller = TradeCallerManager.Get(item.BrokerAccount);
                if (caller is null)
                {
                    Hevo.CompositeControl.MessageTip.SetError("平仓失败", "交易账号已退出", item.BrokerAccount);
                    continue;
                }

                var sendOrderArgs = GetCloseOrderArgs(rightType, item, price, percent, false);
                if (sendOrderArgs is null || sendOrderArgs.Count == 0)
                    continue;

                foreach (var arg in sendOrderArgs)
                {
                    var task = caller.MultiSendOrder(arg, arg.Offset == Offset.CloseToday ? closeParent : normalParent);

                    var dic = new Dictionary<BrokerAccount, Task<ResultInfo<string>>> { { caller.BrokerAccount, task } };
                    taskList.Add(dic);
                }
            }

            foreach (var item in taskList)
            {
                var dic = item.First();
                ResultInfo<string> closePositionResult = await dic.Value;
                if (closePositionResult.ErrorNo != 0)
                {
                    LogHelper.Trade.LogError($"MultiAccount ClosePosition Error: {dic.Key.AccountID}，{closePositionResult.ErrorMsg}");
                    Hevo.CompositeControl.MessageTip.SetError("平仓失败", closePositionResult.ErrorMsg, dic.Key);
                }
            }
        }


        /// <summary>
        /// The right type picks how volume and offsets are built. For a reverse the number is a
        /// volume, truncated to int; otherwise it is a fraction of the available volume.
        /// </summary>
        public List<SendOrderArg> GetCloseOrderArgs(PositionRightType rightType, PositionInfo position, double price, double percentOrVolume, bool showTip)
        {
            var sendOrderArgs = new List<SendOrderArg>();
            switch (rightType)
            {
                case PositionRightType.OldShangHaiClose:
                    sendOrderArgs = this.GetCloseSHFEOldArgs(position, price, showTip);
                    break;
                case PositionRightType.BackHand:
                    sendOrderArgs = this.GetBackHandArgs(position, price, (int)percentOrVolume);
                    break;
                default:
                    sendOrderArgs = this.GetCloseEnableArgs(position, price, percentOrVolume, showTip);
                    break;
            }
            return sendOrderArgs;
        }

        private List<SendOrderArg> GetCloseEnableArgs(PositionInfo position, double price, double percent, bool showTip)
        {
            // The cast truncates: 7 available at 0.30 gives (int)2.1 = 2 lots, and 3 at 0.30 gives
            // 0. With tips off, a zero volume still goes on to TradeHelper.CloseOrderArgs.
            var volume = (int)((position.Position - position.Frozen) * percent);
            if (volume <= 0 && showTip)
            {
                MessageShow.ShowTip("平仓可用数量必须大于0!", GetParentWindow());
                return null;
            }

            return TradeHelper.CloseOrderArgs(position, volume, price);
        }

        private List<SendOrderArg> GetCloseSHFEOldArgs(PositionInfo position, double price, bool showTip)
        {
            // Yesterday's closable volume is what remains after frozen and today's available lots:
            // 10 held, 2 frozen and 5 today gives 3.
            var volume = position.Position - position.Frozen - position.TodayEnablePosition;
            if (volume <= 0 && showTip)
            {
                MessageShow.ShowTip("昨仓可用数量必须大于0!", GetParentWindow());
                return null;
            }

            var orderSide = position.PosSide == PosSide.Long ? OrderSide.Sell : OrderSide.Buy;

            var sendOrderArg = new SendOrderArg()
            {
                Symbol = position.Symbol,
                Exchange = position.Exchange,
                Offset = Offset.CloseYesterday,
                OrderSide = orderSide,
                OrderType = OrderType.LimitPrice,
                Price = price,
                Quantity = volume
            };

            return new List<SendOrderArg> { sendOrderArg };
        }

        private List<SendOrderArg> GetBackHandArgs(PositionInfo position, double price, int volume)
        {
            // The volume is rescaled through the account's trading group; an unknown account or a
            // result of zero or less yields no orders.
            var account = TradeAccountManager.GetAccount(position.BrokerAccount);
            if (account == null)
                return null;

            var volumeNew = TradeGroupManager.GetOrderQuantity(TradeGroupManager.Groups.Find(x => x.GroupID == account.GroupID), volume, account);
            if (volumeNew <= 0)
                return null;

            return TradeHelper.CloseOrderArgs(position, volumeNew, price);
        }

        /// <summary>
        /// Custom widgets may live in their own window, so dialogs are owned by the window hosting
        /// this control; the standard widget uses the application's main window.
        /// </summary>
        private Window GetParentWindow()
        {
            if (IsDiyWidget)
            {
                return Window.GetWindow(this);
            }
            else
            {
                return AppManager.GetInstance().ParentWindow;
            }
        }
    }
}
