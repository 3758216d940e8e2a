/*
 * Records trade and condition-order traffic as PackageModel entries and shows them in a WPF
 * DataGrid that has a fixed number of rows and is scrolled by a separate scroll bar. Request
 * events add a package keyed by request ID, response events find that package and fill in its
 * delay and result, and push events add a complete package at once. Every change to the shared
 * list happens under _sync, and the FirstIndex setter copies one window of the filtered list into
 * reused DataTable rows. Selecting a row writes the request arguments and result as raw JSON, as
 * JSON with Chinese labels, and as a tree. Handlers attached in the constructor are detached in
 * Dispose.
 */
namespace Flight.FutureTrader.CapturePackage
{
    using Flight.Base;
    using Flight.FutureTrader.CapturePackage;
    using Flight.Sdk;
    using Flight.Sdk.CapturePackage;
    using Flight.Sdk.Condition;
    using Flight.TradeCenter;
    using Flight.TradeCore;
    using Hevo.Common;
    using Hevo.Sdk;
    using Hevo.UI.Controls;
    using Hevo.Util;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;

    public partial class CapturePackageControl : System.Windows.Controls.Border, IDisposable
    {
        /// <summary>
        /// Number of grid rows that fit the current height. DataGridSizeChanged sets it and trims
        /// _dtTablePackage to the same row count. It stays zero until the first resize.
        /// </summary>
        private int ViewRowCount;

        /// <summary>
        /// Index, in the filtered list, of the package shown in the top grid row. Setting it clamps
        /// the value and redraws the visible rows.
        /// </summary>
        private int FirstIndex
        {
            get
            {
                return _FirstIndex;
            }
            set
            {
                lock (_sync)
                {
                    // The filtered list is rebuilt on every set. The lock is reentrant, so callers
                    // that already hold _sync can set FirstIndex safely.
                    var allShowPackages = GetAllShowPackages();
                    // Clamp to the last full page: with 100 packages and 20 rows, 100 becomes 80
                    // and -5 becomes 0. With 5 packages and 20 rows, Min gives -15 and Max lifts
                    // it to 0.
                    _FirstIndex = Math.Max(0, Math.Min(value, allShowPackages.Count - ViewRowCount));
                    ShowDataToView(_FirstIndex, allShowPackages);
                }

            }
        }

        /// <summary>
        /// Filter choice copied from _cbFilter, not the grid selection. Values 1 to 4 pick one
        /// PackageType in GetAllShowPackages; any other value shows all packages.
        /// </summary>
        public int SelectedIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Pool of exactly ViewRowCount rows whose cells are overwritten on each redraw, so the
        /// grid never holds one row per package.
        /// </summary>
        DataTable _dtTablePackage = new DataTable();
        /// <summary>
        /// Package ID counter, raised atomically so the first ID is 1. Clear does not reset it, so
        /// IDs keep rising after a clear.
        /// </summary>
        private int _packID;
        private int _FirstIndex;
        /// <summary>
        /// Scroll state bound to L_Scroll; the scroll bar's ValueChanged handler turns its value
        /// into FirstIndex.
        /// </summary>
        MonitorScrollBarManger L_Manger = new MonitorScrollBarManger();
        /// <summary>
        /// Name is both the DataTable column name and the key AutoGeneratingColumn uses to find
        /// width and alignment. ID is not read in this control.
        /// </summary>
        readonly ColumnConfig[] columnConfigs = 
        {
            new ColumnConfig{ID=-1, Name="ID", Width=50, ColumnType=ColumnType.String, Horizontal = HorizontalAlignment.Center},
            new ColumnConfig{ID= 0, Name="时间", Width=130, ColumnType=ColumnType.String, Horizontal = HorizontalAlignment.Left},
            new ColumnConfig{ID= 1, Name="类型", Width=70, ColumnType=ColumnType.String, Horizontal = HorizontalAlignment.Center},
            new ColumnConfig{ID= 2, Name="业务", Width=110, ColumnType=ColumnType.String, Horizontal = HorizontalAlignment.Left},
            new ColumnConfig{ID= 3, Name="状态", Width=55, ColumnType=ColumnType.String, Horizontal = HorizontalAlignment.Center},
            new ColumnConfig{ID= 4, Name="耗时", Width=55, ColumnType=ColumnType.String, Horizontal = HorizontalAlignment.Center},
            new ColumnConfig{ID= 14, Name="账户", Width=100, ColumnType=ColumnType.String, Horizontal = HorizontalAlignment.Center},
            new ColumnConfig{ID= 25, Name="期商", Width=60, ColumnType=ColumnType.String, Horizontal = HorizontalAlignment.Right},
            new ColumnConfig{ID= 47, Name="地址", Width=150, ColumnType=ColumnType.String, Horizontal = HorizontalAlignment.Right},};

        /// <summary>
        /// Every captured package in arrival order, across all types. Guarded by _sync.
        /// </summary>
        List<PackageModel> _listAllPackage = new List<PackageModel>();
        readonly object _sync = new object();
        /// <summary>
        /// Last caller passed to StartTrade. Condition requests take broker name, address and
        /// account from its AdapterCfg.
        /// </summary>
        private TradeCaller _currentTradeCaller;
        /// <summary>
        /// When false, request events are dropped before a package is made, so they are never
        /// captured, not just hidden. Their later responses then find no package.
        /// </summary>
        private bool _isRequestChecked = true;
        /// <summary>
        /// When false, push events are dropped in AddPushPackage before a package is made.
        /// </summary>
        private bool _isPushChecked = true;

        /// <summary>
        /// JSON property names mapped to display labels for the Chinese view. A key is matched only
        /// with its surrounding quotes, so a string value equal to a key is also replaced.
        /// </summary>
        Dictionary<string, string> _dicKeyInstruction = new Dictionary<string, string>() {
            {"Symbol","合约"},
            {"Exchange","交易所"},
            {"ContractName","合约名称"},
            {"Lots","合约乘数"},
            {"PricStep","最小变动价位"},
            {"CreateDate","创建日"},
            {"OpenDate","上市日"},
            {"ExpireDate","到期日"},
            {"StartDelivDate","开始交割日"},
            {"EndDelivDate","结束交割日"},
            {"IsTrading","当前是否交易"},
            {"LongMarginRatio","多头保证金率"},
            {"ShortMarginRatio","空头保证金率"},
            {"MaxLimitOrderVolume","限价单最大下单量"},
            {"MinLimitOrderVolume","限价单最小下单量"},
            {"AccountID","资金账号"},
            {"CurrentBalance","当前总权益"},
            {"Available","可用资金"},
            {"Withdraw","可取资金"},
            {"Margin","保证金"},
            {"Currency","币种"},
            {"PreBalance","期初权益"},
            {"InBalance","转入金额"},
            {"OutBalance","转出金额"},
            {"FrozenMargin","挂单（冻结）保证金"},
            {"FrozenBalance","冻结资金"},
            {"Commission","手续费"},
            {"FrozenCommission","冻结手续费"},
            {"DropIncome","盯市浮盈"},
            {"CloseProfit","平仓盈亏"},
            {"Premium","权利金"},
            {"MortgageIn","质入金额"},
            {"MortgageOut","质出金额"},
            {"MortgageAvailable","质押余额"},
            {"MortgageableFund","可质押货币金额"},
            {"OptionBalance","期权市值权益"},
            {"MarketValue","市值权益"},
            {"PosSide","持仓方向"},
            {"Position","持仓总数量。今仓+昨仓"},
            {"Frozen","冻结总数量。今仓+昨仓"},
            {"TodayPositon","今日持仓"},
            {"TodayEnablePosition","今可用持仓"},
            {"OpenAvgPrice","开仓均价"},
            {"HoldAvgPrice","持仓均价"},
            {"DropIncomeFloat","浮动盈亏"},
            {"ProductClass","类别(期货/期权/TAS)"},
            {"TasPosition","TAS持仓数量"},
            {"TasPositionCost","TAS持仓成本"},
            {"ProfitUnit","盈利价差"},
            {"ProfitRatio","浮盈比例"},
            {"FundRatio","资金占比"},
            {"OrderID","委托编号"},
            {"OrderSide","买卖方向"},
            {"Offset","开平仓"},
            {"Quantity","委托数量"},
            {"Price","委托价格"},
            {"Filled","已成交数量"},
            {"OrderTime","委托时间"},
            {"Status","委托状态"},
            {"OrderType","委托类型"},
            {"Note","备注"},
            {"ComfirmID","主场单号"},
            {"ReportID","合同号"},
            {"HedgeFlag","投机套保类型"},
            {"SessionID","会话编号"},
            {"OrderSource","委托来源"},
            {"LongMarginRatioByMoney","多头保证金率(按金额)"},
            {"ShortMarginRatioByMoney","空头保证金率(按金额)"},
            {"LongMarginRatioByVolume","多头保证金费(按手数)"},
            {"ShortMarginRatioByVolume","空头保证金费(按手数)"},
            {"order_no","条件单编号"},
            {"investor_id","投资者代码"},
            {"instrument_id","合约代码"},
            {"exchange_id","交易所代码"},
            {"limit_price","价格/浮动价格"},
            {"order_price_type","价格类型"},
            {"volume_total_original","数量"},
            {"direction","买卖方向"},
            {"comb_offset_flag","组合开平仓标志"},
            {"condition_type","条件单类型"},
            {"condition","信号条件"},
            {"expire_date","到期日"},
            {"valid_period_count","有效期"},
            {"condition_status","条件单状态"},
            {"login_data","登录信息透传"},
            {"insert_time","创建日期"},
            {"modify_time","修改时间"},
            {"trigger_time","触发时间"},
            {"trigger_tips","触发原因"},
            {"end_time","结束时间"},
            {"message","（委托）错误信息"},
            {"source","委托来源"},
            {"pre_order_no","关联条件单编号"},
            {"trigger_price","触发价格"},
            {"ConditionID","编号"},
            {"BrokerAccount","投资者代码"},
            {"OrderPrice","委托价格"},
            {"ConditionType","条件单类型"},
            {"Condition","客户端条件"},
            {"ConditionAdded","附加条件"},
            {"PriceLimitUnit","价格保护"},
            {"CondiOrderStatus","状态"},
            {"CreateTime","创建时间"},
            {"ModifyTime","修改时间"},
            {"TriggerTime","触发时间"},
            {"OrderNo","委托结果"},
            {"ValidDays","有效（交易）日"},
            {"HasStopOrder","有附加止盈止损"},
            {"PreConditionID","关联编号"},
            {"StopID","编号"},
            {"TriggerPx","触发价格"},
            {"StopType","止盈止损类型"},
            {"StopOrderStatus","状态"},
            {"DynamicTrackUnit","动态追踪价差"},
            {"StopTriggerPriceType","止损止盈触发价类型"},
            {"StopBasePrice","限价止损止盈基准价"},
            {"PriceDifference","价差"},
            {"ExecutionID","成交编号"},
            {"ExecutionTime","成交时间"},
            {"Fee","手续费"},
            {"ConfirmID","主场单号"},
        };

        /// <summary>
        /// InitDataGrid builds the columns and scroll bindings before any trade or condition
        /// handler is attached.
        /// </summary>
        public CapturePackageControl()
        {
            InitializeComponent();

            InitDataGrid();

            StartTrade(TradeCallerManager.Main);

            StartCondition();

            // On a main-trader switch, TraderBeforeChanged detaches the old caller and
            // MainTraderChanged attaches the new TradeCallerManager.Main.
            TradeCallerManager.MainTraderChanged += OnTraderChanged;
            TradeCallerManager.TraderBeforeChanged += OnTraderBeforeChanged;
        }

        private void OnTraderBeforeChanged(TradeCaller obj)
        {
            StopTrade(obj);
        }

        private void OnTraderChanged(string obj)
        {
            StartTrade(TradeCallerManager.Main);
        }

        /// <summary>
        /// Attaches the given caller exactly as StartTrade does, which also makes it the current
        /// caller for condition request details.
        /// </summary>
        public void AddWatchTrader(TradeCaller tradeCaller)
        {
            StartTrade(tradeCaller);
        }

        /// <summary>
        /// Detaching first stops a second call for the same caller from attaching every handler
        /// twice, since removing a handler that is not attached does nothing. A null caller returns
        /// after that and leaves _currentTradeCaller unchanged.
        /// </summary>
        public void StartTrade(TradeCaller tradeCaller)
        {
            StopTrade(tradeCaller);
            if (tradeCaller == null)
            {
                return;
            }

            _currentTradeCaller = tradeCaller;
            tradeCaller.Requested += OnTradeRequested;
            tradeCaller.Responsed += OnTradeResponsed;
            tradeCaller.OnOrderChanged += OnTradeOrderChanged;
            tradeCaller.OnTransactionChanged += OnTradeTradeChanged;
            tradeCaller.OnError += OnTradeError;
            tradeCaller.HasInited += OnHasInited;
            tradeCaller.OnBankBrokerChanged += OnBankBrokerChanged;
            tradeCaller.OnConnected += OnConnected;
            tradeCaller.OnDisConnected += OnDisConnected;
            tradeCaller.OnExecOrderChanged += OnExecOrderChanged;
            tradeCaller.Notify += OnNotify;

        }



        /// <summary>
        /// Removes the same eleven handlers that StartTrade adds; null is ignored.
        /// </summary>
        public void StopTrade(TradeCaller tradeCaller)
        {
            if (tradeCaller == null)
            {
                return;
            }

            tradeCaller.Requested -= OnTradeRequested;
            tradeCaller.Responsed -= OnTradeResponsed;
            tradeCaller.OnOrderChanged -= OnTradeOrderChanged;
            tradeCaller.OnTransactionChanged -= OnTradeTradeChanged;
            tradeCaller.OnError -= OnTradeError;
            tradeCaller.HasInited -= OnHasInited;
            tradeCaller.OnBankBrokerChanged -= OnBankBrokerChanged;
            tradeCaller.OnConnected -= OnConnected;
            tradeCaller.OnDisConnected -= OnDisConnected;
            tradeCaller.OnExecOrderChanged -= OnExecOrderChanged;
            tradeCaller.Notify -= OnNotify;

        }

        /// <summary>
        /// Removes before adding, as StartTrade does, so repeated calls never double the condition
        /// handlers.
        /// </summary>
        private void StartCondition()
        {
            StopCondition();
            StopOrderOp.StopOrderChanged += OnStopOrderChanged;
            StopOrderOp.TriggerPriceChanged += OnTriggerPriceChanged;
            CondiOrderOp.CondiOrderChanged += OnCondiOrderChanged;
            CondiOrderOp.OrderRelativeConditionCreated += OnOrderRelativeConditionCreated;
            CondiRequest.Inited += OnCondiRequestInited;
            CondiRequest.Requested += OnCondiRequested;
            CondiRequest.Responsed += OnCondiResponsed;
        }



        private void StopCondition()
        {
            StopOrderOp.StopOrderChanged -= OnStopOrderChanged;
            StopOrderOp.TriggerPriceChanged -= OnTriggerPriceChanged;
            CondiOrderOp.CondiOrderChanged -= OnCondiOrderChanged;
            CondiOrderOp.OrderRelativeConditionCreated -= OnOrderRelativeConditionCreated;
            CondiRequest.Inited -= OnCondiRequestInited;
            CondiRequest.Requested -= OnCondiRequested;
            CondiRequest.Responsed -= OnCondiResponsed;
        }

        /// <summary>
        /// Empties the list and resets the scroll state. Setting FirstIndex to 0 redraws against an
        /// empty filtered list, which blanks every grid row, and the detail panes and tree are
        /// cleared as well.
        /// </summary>
        public void Clear()
        {
            lock (_sync)
            {
                _listAllPackage.Clear();
                L_Manger.maximum = 0;
                L_Manger.value = 0;
                this.FirstIndex = 0;
                _tbRequestArg.Text = "";
                _tbResponseResult.Text = "";
                this._tbResponseInChinese.Text = "";
                _treeViewResult.ItemsSource = null;
                _treeViewResult.Items.Clear();
            }
        }

        void InitDataGrid()
        {
            _dtGridRequest.AutoGeneratingColumn += (sender, e) =>
            {
                // Every DataTable column must have a config with the same Name, otherwise
                // ToArray()[0] throws IndexOutOfRangeException.
                var columnConfig = this.columnConfigs.Where(r => r.Name == e.PropertyName).ToArray()[0];

                DataGridColumnHeader dataGridColumnHeader = new DataGridColumnHeader { Content = e.PropertyName, Height = 23 };
                dataGridColumnHeader.SetValue(System.Windows.Controls.Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Center);
                DataGridTextColumn column = new DataGridTextColumn { Binding = new Binding(e.PropertyName), Header = dataGridColumnHeader };
                Style style = new Style(typeof(TextBlock));
                style.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(6, 2, 6, 2)));
                column.Width = columnConfig.Width;
                // Center, Stretch and any other value fall through to centred text.
                switch (columnConfig.Horizontal)
                {
                    case System.Windows.HorizontalAlignment.Left:
                        style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
                        break;
                    case System.Windows.HorizontalAlignment.Right:
                        style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                        break;
                    default:
                        style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                        break;
                }

                column.ElementStyle = style;
                e.Column = column;
            };

            _dtGridRequest.SizeChanged += DataGridSizeChanged;
            _dtGridRequest.SelectionChanged += OnDataGridSelectionChanged;
            // Up on the top row or Down on the last visible row scrolls the window by one package.
            // Marking the key handled stops the grid from also acting on it; elsewhere the grid
            // moves the selection as usual.
            _dtGridRequest.PreviewKeyDown += (sender, e) =>
            {

                if (e.Key == Key.Up)
                {
                    if (_dtGridRequest.SelectedIndex == 0)
                    {
                        L_Manger.prior(1);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Down)
                {
                    // ViewRowCount - 1 is the bottom row of the pool, not the last package.
                    if (_dtGridRequest.SelectedIndex == this.ViewRowCount - 1)
                    {
                        L_Manger.next(1);
                        e.Handled = true;
                    }
                }

            };
            // The grid's own scroll bar is hidden because it never holds more rows than fit;
            // paging is done through L_ScrollBar instead.
            _dtGridRequest.CanUserSortColumns = false;
            _dtGridRequest.IsReadOnly = true;
            _dtGridRequest.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            _dtGridRequest.SelectionMode = DataGridSelectionMode.Single;
            _dtGridRequest.ItemsSource = this._dtTablePackage.DefaultView;
            foreach (var columnConfig in columnConfigs)
            {
                // Columns are created from columnConfigs, so their names match the keys used in
                // ShowDataToView and AutoGeneratingColumn.
                _dtTablePackage.Columns.Add(columnConfig.Name);
            }


            // Properties are bound by name on L_Manger. Value is two-way, so dragging the bar
            // writes back into L_Manger.value.
            L_ScrollBar.DataContext = L_Manger;
            L_ScrollBar.Orientation = Orientation.Vertical;
            L_ScrollBar.SmallChange = 1;
            Binding L_Visibility = new Binding("visibility");
            L_ScrollBar.SetBinding(ScrollBar.VisibilityProperty, L_Visibility);
            Binding L_Value = new Binding("value") { Mode = BindingMode.TwoWay };
            L_ScrollBar.SetBinding(ScrollBar.ValueProperty, L_Value);
            Binding L_ViewSize = new Binding("viewport_size");
            L_ScrollBar.SetBinding(ScrollBar.ViewportSizeProperty, L_ViewSize);
            Binding L_Maximum = new Binding("maximum");
            L_ScrollBar.SetBinding(ScrollBar.MaximumProperty, L_Maximum);
            // Any value change, from the user or from code, sets FirstIndex. The cast truncates
            // fractions, and the setter clamps and redraws.
            L_ScrollBar.ValueChanged += (sender, e) =>
            {
                this.FirstIndex = (int)e.NewValue;
            };

        }

        /// <summary>
        /// Copies packs[CacheIndex] onward into the row pool and blanks rows past the end. With 12
        /// packs, CacheIndex 5 and 10 rows, rows 0-6 show packs 5-11 and rows 7-9 are blanked.
        /// Before the first resize there are no rows, so nothing is drawn. This relies on
        /// Rows.Count equalling ViewRowCount.
        /// </summary>
        void ShowDataToView(int CacheIndex, List<PackageModel> packs)
        {
            if (_dtTablePackage.Rows.Count <= 0)
            {
                return;
            }

            int total_count = packs.Count;
            for (int i = 0; i < this.ViewRowCount; i++)
            {
                var row = _dtTablePackage.Rows[i];
                if (i + CacheIndex < total_count)
                {
                    var pack = packs[i + CacheIndex];
                    // The ID cell is what GetCurrentSelectedPack parses to find the package behind
                    // a selected row.
                    row["ID"] = pack.ID.ToString();
                    row["时间"] = pack.Time.ToString();
                    row["类型"] = pack.Type.GetDescription();
                    row["业务"] = pack.BUName;

                    row["耗时"] = pack.ResponseDelay;

                    row["账户"] = pack.Account;
                    row["期商"] = pack.CompanyName;
                    row["地址"] = pack.Address;
                    // Set last, from whatever Result holds at redraw time, so a request shows "--"
                    // until its response arrives.
                    row["状态"] = GetRequestStatus(pack.Result);
                }
                else
                {
                    row["ID"] = "";
                    row["时间"] = "";
                    row["类型"] = "";
                    row["业务"] = "";
                    row["耗时"] = "";

                    row["账户"] = "";
                    row["期商"] = "";
                    row["地址"] = "";
                    row["状态"] = "";
                }
            }
        }

        /// <summary>
        /// Only a ResultInfo gives "OK" or "Error". Null and any other payload, such as a push's
        /// OrderInfo, give "--".
        /// </summary>
        private string GetRequestStatus(object result)
        {
            string status;
            if (result != null && result is ResultInfo)
            {
                status = (result as ResultInfo).IsError ? "Error" : "OK";
            }
            else
            {
                status = "--";
            }

            return status;
        }

        /// <summary>
        /// Interlocked keeps IDs unique even for a caller not holding _sync.
        /// </summary>
        PackageModel MakeNewPackage()
        {
            PackageModel package = new PackageModel();
            int packID = Interlocked.Increment(ref _packID);
            package.ID = packID;
            return package;
        }

        /// <summary>
        /// Returns a new list on each call, so callers can index it while new packages go only into
        /// _listAllPackage. Each call scans the full list.
        /// </summary>
        private List<PackageModel> GetAllShowPackages()
        {
            List<PackageModel> allShowPackages = new List<PackageModel>();
            if (this.SelectedIndex == 1)
            {
                allShowPackages.AddRange(_listAllPackage.FindAll(r => r.Type == PackageType.TradeRequest));
            }
            else if (this.SelectedIndex == 2)
            {
                allShowPackages.AddRange(_listAllPackage.FindAll(r => r.Type == PackageType.TradePush));
            }
            else if (this.SelectedIndex == 3)
            {
                allShowPackages.AddRange(_listAllPackage.FindAll(r => r.Type == PackageType.CondiRequest));
            }
            else if (this.SelectedIndex == 4)
            {
                allShowPackages.AddRange(_listAllPackage.FindAll(r => r.Type == PackageType.CondiPush));
            }
            else
            {
                allShowPackages.AddRange(_listAllPackage);
            }

            return allShowPackages;
        }

        /// <summary>
        /// Blank pool rows hold "" in the ID cell, fail TryParse and give null. The lookup searches
        /// the full list, not just the filtered view.
        /// </summary>
        PackageModel GetCurrentSelectedPack()
        {
            if (_dtGridRequest.SelectedIndex < 0)
            {
                return null;
            }

            DataRow row = (_dtGridRequest.SelectedItem as DataRowView)?.Row;
            int SelectedOriderId;
            if (null == row || !int.TryParse(row["ID"].ToString(), out SelectedOriderId))
            {
                return null;
            }

            return _listAllPackage.Find(r => r.ID == SelectedOriderId);

        }

        /// <summary>
        /// Returns null when there is no result. If the serialized result parses to a JObject and
        /// Result is a completed Task, only that object's "Result" property is shown; otherwise the
        /// whole object is shown. When jobj is null, the serialized text is returned unchanged.
        /// </summary>
        string GetPackJsonString(PackageModel pack)
        {
            if (pack == null || pack.Result == null)
                return null;

            var strJson = JsonHelper.SerializeObjectByModel(pack.Result);
            JObject jobj = JsonHelper.GetJObjectByString(strJson);
            if (jobj != null)
            {
                Task task = pack.Result as Task;
                if (task != null && task.Status == TaskStatus.RanToCompletion)
                {
                    strJson = jobj["Result"].ToString();
                }
                else
                {
                    strJson = jobj.ToString();
                }
            }

            return strJson;
        }


        /// <summary>
        /// Applies one quoted-key regex per dictionary entry. For example, "Price":10 becomes
        /// "委托价格":10, while "OrderPrice" is left to its own entry because the pattern includes the
        /// quotes.
        /// </summary>
        private string GetPackChineseJsonString(string jsonStr)
        {
            foreach (var keydic in _dicKeyInstruction)
            {
                Regex r = new Regex("\"" + keydic.Key + "\"");
                jsonStr = r.Replace(jsonStr, "\"" + keydic.Value + "\"");
            }

            return jsonStr;
        }

        /// <summary>
        /// Push packages get no RequestID, so OnResponsed never matches them, and account, broker
        /// and address stay blank. Trade pushes use the default TradePush type; condition handlers
        /// pass CondiPush.
        /// </summary>
        void AddPushPackage(BusinessType businessType, object result = null, PackageType packageType = PackageType.TradePush)
        {
            if (!_isPushChecked)
            {
                return;
            }

            lock (_sync)
            {
                PackageModel package = MakeNewPackage();

                package.Time = DateTime.Now;
                package.Type = packageType;
                package.BUName = businessType.GetDescription();
                package.Result = result;

                AddPackage(package);
            }
        }

        /// <summary>
        /// Callers hold _sync. GoToBottom is read before maximum grows, so a view already at the
        /// end follows new packages: value 50 with maximum 50 becomes maximum 51, then value 51 is
        /// posted to the UI thread and FirstIndex is clamped to 51 - ViewRowCount. A view scrolled
        /// away is not redrawn here.
        /// </summary>
        void AddPackage(PackageModel package)
        {
            _listAllPackage.Add(package);
            bool GoToBottom = (int)L_Manger.value == (int)L_Manger.maximum;
            L_Manger.maximum = GetAllShowPackages().Count;
            // The posted action runs later on the UI thread, outside this lock; the FirstIndex
            // setter takes _sync again there.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                if (GoToBottom)
                {
                    if (this.FirstIndex == L_Manger.maximum)
                    {
                        this.FirstIndex = (int)L_Manger.maximum;
                    }
                    L_Manger.value = L_Manger.maximum;
                }

            }));
        }

        /// <summary>
        /// Matches by RequestID across trade and condition requests. A response with no captured
        /// request, for example one sent while request capture was off, is ignored. Response
        /// capture is not gated by either checkbox.
        /// </summary>
        void OnResponsed(ResponseArg responseArg)
        {
            if (responseArg == null)
                return;


            lock (_sync)
            {
                // Where is lazy, so Any, Count and First each rescan the list. All of them run
                // under the lock, so the result is consistent.
                var selectPacks = _listAllPackage.Where(r => r.RequestID == responseArg.ID);
                if (selectPacks == null || !selectPacks.Any())
                    return;

                // Two captured requests with the same ID from any source make this throw on the
                // thread that raised the response.
                if (selectPacks.Count() > 1)
                {
                    throw new Exception("存在重复id的请求");
                }

                var pres = selectPacks.First();
                // Delay is measured from the capture time of the request: a request stored at
                // 10:00:00.000 and answered at 10:00:00.250 shows "250ms".
                pres.ResponseDelay = string.Format("{0}ms", (ulong)(DateTime.Now - pres.Time).TotalMilliseconds);
                pres.Result = responseArg.Result;

                // Same follow-the-end rule as AddPackage, but here this branch runs directly on
                // the calling thread while holding the lock.
                bool GoToBottom = (int)L_Manger.value == (int)L_Manger.maximum;
                L_Manger.maximum = GetAllShowPackages().Count;
                if (GoToBottom)
                {
                    if (this.FirstIndex == L_Manger.maximum)
                    {
                        this.FirstIndex = (int)L_Manger.maximum;
                    }
                    L_Manger.value = L_Manger.maximum;
                }
                else
                {
                    // When the user has scrolled away, FirstIndex is set past the end so the
                    // setter clamps it to the last full page and redraws; like AddPackage this
                    // is posted to the UI thread.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.FirstIndex = (int)this.L_Manger.maximum;
                    }));
                }
            }
        }

        /// <summary>
        /// Only the first element of the argument list is checked, against three types in turn. The
        /// matching password and account fields are overwritten in place on the objects held by the
        /// package, so they stay blank for every later display.
        /// </summary>
        private void ProcessPrivateRequestArgs(object RequestArg)
        {
            List<object> args = RequestArg as List<object>;
            if (args != null && args.Any())
            {
                BankBrokerTransferArg transfer = args[0] as BankBrokerTransferArg;
                if (transfer != null)
                {
                    transfer.BankPassword = "";
                    transfer.FundPassword = "";
                    transfer.BankAccount = "";
                }
            }

            var argList2 = RequestArg as List<Object>;
            if (argList2 != null && argList2.Any())
            {
                GetBankBalanceArg pass = argList2[0] as GetBankBalanceArg;
                if (pass != null)
                {
                    pass.BankPassword = "";
                    pass.FundPassword = "";
                    pass.BankAccount = "";
                }
            }

            var argList3 = RequestArg as List<Object>;
            if (argList3 != null && argList3.Any())
            {
                CondiQueryReq argInfo = argList3[0] as CondiQueryReq;
                if (argInfo != null && argInfo.login_data != null)
                {
                    argInfo.login_data.trade_password = "";
                }
            }
        }

        /// <summary>
        /// Blanks BankAccount on every item of a TransferSerial or ContractBank result list, in
        /// place. Any other result type is left untouched.
        /// </summary>
        private void ProcessPrivateResponse(object response)
        {
            ResultInfo<List<TransferSerial>> resultSerial = response as ResultInfo<List<TransferSerial>>;
            if (resultSerial != null && resultSerial.Data != null)
            {
                List<TransferSerial> transfer = resultSerial.Data;

                if (transfer != null && transfer.Any())
                {
                    transfer.ForEach(r => r.BankAccount = "");
                }
            }

            ResultInfo<List<ContractBank>> resultContractBank = response as ResultInfo<List<ContractBank>>;
            if (resultContractBank != null && resultContractBank.Data != null)
            {
                List<ContractBank> transfer = resultContractBank.Data;

                if (transfer != null && transfer.Any())
                {
                    transfer.ForEach(r => r.BankAccount = "");
                }
            }
        }

        #region 期货事件
        //Response事件
        void OnTradeResponsed(ResponseArg responseArg)
        {
            // Trade and condition responses share OnResponsed, so matching and delay work the same
            // for both.
            OnResponsed(responseArg);
        }
        //Request事件
        void OnTradeRequested(RequestArg requestArg)
        {
            // Request capture is checked before the null check and the lock, so a dropped request
            // costs no locking.
            if (!_isRequestChecked)
            {
                return;
            }
            if (requestArg == null)
            {
                return;
            }
            lock (_sync)
            {
                var businessType = requestArg.Type;

                // The direct cast throws InvalidCastException if Args is a non-null object that is
                // not a List<Object>; null passes through.
                PackageModel package = MakeNewPackage();

                package.RequestID = requestArg.ID;
                package.Time = DateTime.Now;
                package.Type = PackageType.TradeRequest;
                package.BUName = businessType.GetDescription();
                package.RequestArg = (List<Object>)requestArg.Args;
                package.CompanyName = requestArg.BrokerName;
                package.Address = requestArg.Address;
                package.Account = requestArg.BrokerAccount;

                AddPackage(package);
            }
        }


        /// <summary>
        /// Each trade push handler forwards only a business type and the event payload, which
        /// becomes the package Result.
        /// </summary>
        void OnNotify(BrokerAccount account, TradeMsg obj)
        {
            this.AddPushPackage(BusinessType.Notify, obj);
        }

        void OnExecOrderChanged(BrokerAccount account, ExecOrderInfo obj)
        {
            this.AddPushPackage(BusinessType.OnExecOrderChanged, obj);
        }
        void OnConnected(BrokerAccount account, string obj)
        {
            this.AddPushPackage(BusinessType.OnConnected, obj);
        }
        void OnDisConnected(BrokerAccount account, string obj)
        {
            this.AddPushPackage(BusinessType.OnDisConnected, obj);
        }

        void OnBankBrokerChanged(BrokerAccount account)
        {
            // This event carries no payload, so Result stays null and selecting the row shows no
            // response text.
            this.AddPushPackage(BusinessType.BankBrokerChangedEvent);
        }


        void OnHasInited(BrokerAccount account, bool obj)
        {
            this.AddPushPackage(BusinessType.HasInitedChangedEvent, obj);
        }
        void OnTradeError(BrokerAccount account, TradeErrorType arg1, string arg2)
        {
            // An anonymous object makes the error type and message serialize as named JSON fields.
            this.AddPushPackage(BusinessType.ErrorEvent, new { TradeErrorType = arg1, ErrorMessage = arg2 });
        }
        void OnTradeTradeChanged(BrokerAccount account, TransactionInfo obj)
        {
            this.AddPushPackage(BusinessType.OnTransactionChanged, obj);
        }
        void OnTradeOrderChanged(BrokerAccount account, OrderInfo obj)
        {
            this.AddPushPackage(BusinessType.OnOrderChanged, obj);
        }
        #endregion
        #region 条件单事件
        /// <summary>
        /// Condition pushes are tagged CondiPush so that filter index 4 shows them.
        /// </summary>
        void OnStopOrderChanged(BrokerAccount account, StopOrderInfo obj)
        {
            this.AddPushPackage(BusinessType.OnStopOrderChanged, obj, PackageType.CondiPush);
        }
        void OnTriggerPriceChanged(BrokerAccount account, string arg1, double arg2)
        {
            // StopID and TriggerPx match keys in _dicKeyInstruction, so the Chinese view labels
            // both fields.
            this.AddPushPackage(BusinessType.OnTriggerPriceChanged, new { StopID = arg1, TriggerPx = arg2 }, PackageType.CondiPush);
        }
        void OnCondiOrderChanged(BrokerAccount account, CondiOrderInfo obj)
        {
            this.AddPushPackage(BusinessType.OnCondiOrderChanged, obj, PackageType.CondiPush);
        }
        void OnOrderRelativeConditionCreated(BrokerAccount arg1, CondiRelativeOrderInfo arg2)
        {
            this.AddPushPackage(BusinessType.OnOrderRelativeConditionCreated, arg2, PackageType.CondiPush);
        }

        //推送包
        void OnCondiRequestInited(BrokerAccount account, bool obj)
        {
            // The Inited event of CondiRequest is captured as a push, not as a request.
            this.AddPushPackage(BusinessType.OnInited, obj, PackageType.CondiPush);
        }
        void OnCondiResponsed(ResponseArg responseArg)
        {
            OnResponsed(responseArg);
        }
        /// <summary>
        /// Unlike trade requests, broker name, address and account come from _currentTradeCaller.
        /// They are null when no caller has been started or it has no AdapterCfg.
        /// </summary>
        void OnCondiRequested(RequestArg requestArg)
        {
            if (!_isRequestChecked)
            {
                return;
            }
            if (requestArg == null)
            {
                return;
            }
            lock (_sync)
            {
                PackageModel package = MakeNewPackage();

                package.RequestID = requestArg.ID;
                package.Time = DateTime.Now;
                package.Type = PackageType.CondiRequest;
                package.BUName = requestArg.Type.GetDescription();
                package.RequestArg = (List<Object>)requestArg.Args;
                package.CompanyName = _currentTradeCaller?.AdapterCfg?.BrokerName;
                package.Address = _currentTradeCaller?.AdapterCfg?.Address;
                package.Account = _currentTradeCaller?.AdapterCfg?.BrokerAccount;

                AddPackage(package);
            }
        }
        #endregion

        #region 界面事件
        /// <summary>
        /// Row height falls back to 23 until a DataGridRow exists, and 23 is also taken off for the
        /// header. For example, a height of 300 gives (300 - 23) / 23 = 12.04, so 12 rows. Rows are
        /// added or removed from the end to match, but nothing is redrawn here, so new rows stay
        /// empty until FirstIndex is next set.
        /// </summary>
        void DataGridSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            double RowHeight = 23;
            double dgHeight = e.NewSize.Height - 23;
            DataGridRow firstRow = Helpers.GetFirstVisualChild<DataGridRow>(this);
            if (firstRow != null)
            {
                RowHeight = firstRow.ActualHeight;
            }
            ViewRowCount = (int)(dgHeight / RowHeight);


            while (_dtTablePackage.Rows.Count < ViewRowCount)
            {
                _dtTablePackage.Rows.Add();
            }

            while (_dtTablePackage.Rows.Count > ViewRowCount)
            {
                _dtTablePackage.Rows.RemoveAt(_dtTablePackage.Rows.Count - 1);
            }

            L_Manger.viewport_size = this.ViewRowCount;
        }

        /// <summary>
        /// Clears all detail panes first, so choosing a blank row leaves them empty.
        /// </summary>
        void OnDataGridSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            _tbResponseResult.Text = null;
            _tbRequestArg.Text = null;
            this._tbResponseInChinese.Text = null;
            _treeViewResult.ItemsSource = null;
            _treeViewResult.Items.Clear();
            PackageModel currSelectedPack = this.GetCurrentSelectedPack();


            if (currSelectedPack == null)
            {
                return;
            }

            // Private response fields are blanked before serializing, so the JSON and the tree
            // show them empty.
            if (currSelectedPack.Result != null)
            {
                this.ProcessPrivateResponse(currSelectedPack.Result);
                string jsonStr = this.GetPackJsonString(currSelectedPack);
                // For CaptureControlSetting packages, the raw and Chinese tabs are hidden and the
                // viewer tab is selected, so only the tree is filled.
                if (currSelectedPack.BUName == BusinessType.CaptureControlSetting.GetDescription())
                {
                    this.tabItemRow.Visibility = Visibility.Collapsed;
                    this.tabItemChinese.Visibility = Visibility.Collapsed;
                    this.tabItemViewer.IsSelected = true;

                }
                else
                {
                    this.tabItemRow.Visibility = Visibility.Visible;
                    this.tabItemChinese.Visibility = Visibility.Visible;
                    this._tbResponseResult.Text = jsonStr;
                    string jsonStrChinese = this.GetPackChineseJsonString(jsonStr);
                    this._tbResponseInChinese.Text = jsonStrChinese;
                }

                // The tree gets a single root token, which is the whole result.
                JToken jObject = JToken.Parse(jsonStr);
                List<JToken> viewObject = new List<JToken>();
                viewObject.Add(jObject);
                _treeViewResult.ItemsSource = null;
                _treeViewResult.Items.Clear();
                _treeViewResult.ItemsSource = viewObject;
            }

            if (currSelectedPack.RequestArg != null)
            {
                // Arguments are blanked before being serialized into the request pane.
                this.ProcessPrivateRequestArgs(currSelectedPack.RequestArg);
                _tbRequestArg.Text = JsonHelper.SerializeObjectByModel(currSelectedPack.RequestArg); ;
            }
        }

        /// <summary>
        /// Detaches the manager events first, so a trader change during disposal cannot attach Main
        /// again. Then the Main and condition handlers are removed.
        /// </summary>
        public void Dispose()
        {
            TradeCallerManager.MainTraderChanged -= OnTraderChanged;
            TradeCallerManager.TraderBeforeChanged -= OnTraderBeforeChanged;
            StopTrade(TradeCallerManager.Main);
            StopCondition();
        }
        private void _btnClear_Click(object sender, RoutedEventArgs e)
        {
            this.Clear();
        }

        /// <summary>
        /// The button label holds the state. Only the trade handlers on Main are detached or
        /// attached; condition events keep being captured either way.
        /// </summary>
        private void _btnStopOpen_Click(object sender, RoutedEventArgs e)
        {
            if (_btnStopOpen.Content.ToString() == "停止")
            {
                _btnStopOpen.Content = "开启";
                StopTrade(TradeCallerManager.Main);
            }
            else
            {
                _btnStopOpen.Content = "停止";
                StartTrade(TradeCallerManager.Main);
            }
        }

        /// <summary>
        /// Each wheel notch moves three packages whatever the size of Delta. The event is handled
        /// except when L_Manger.value equals actual_maximum, and only then does it bubble on.
        /// </summary>
        private void _dpRequest_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                L_Manger.prior(3);
            }
            else if (e.Delta < 0)
            {
                L_Manger.next(3);
            }

            if (L_Manger.value != L_Manger.actual_maximum)
                e.Handled = true;
        }

        /// <summary>
        /// SelectedIndex must be set before GetAllShowPackages and the FirstIndex setter, since
        /// both read it. After a filter change the view jumps to the end of the new filtered list.
        /// </summary>
        private void _cbFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SelectedIndex = this._cbFilter.SelectedIndex;

            List<PackageModel> allShowPackages = GetAllShowPackages();
            this.L_Manger.maximum = allShowPackages.Count;
            if (this.FirstIndex == this.L_Manger.maximum)
            {
                this.FirstIndex = (int)this.L_Manger.maximum;
            }
            L_Manger.value = L_Manger.maximum;
        }

        /// <summary>
        /// IsChecked.Value assumes the box is not in the indeterminate null state.
        /// </summary>
        private void _cbRequest_Checked(object sender, RoutedEventArgs e)
        {
            _isRequestChecked = this._cbRequest.IsChecked.Value;
        }


        private void _cbPush_Checked(object sender, RoutedEventArgs e)
        {
            _isPushChecked = this._cbPush.IsChecked.Value;
        }
        #endregion
    }

}
