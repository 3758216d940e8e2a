using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.Sdk;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Hevo.CompositeControl;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 云条件单设置窗口: creates a conditional order, modifies one, or re-activates a finished one
    /// (creates it again as edited), through the condition service (CondiOrderOp). The order is
    /// sent when its condition is met: a price condition (最新价 &gt;= or &lt;= a price), a time
    /// condition (a time of day), or both. Opened with Show() and toggled through
    /// AppManager.GetOpenedWin; it closes itself once the service has accepted the order.
    /// </summary>
    internal class SetCondOrderWindow : TradeWindow
    {
        /// <summary>
        /// The price types a conditional order is sent at; 指定价 sends a limit order at the price
        /// entered beside it.
        /// </summary>
        private static readonly List<KeyValuePair<string, OrderType>> OrderTypeItems = new List<KeyValuePair<string, OrderType>>
        {
            new KeyValuePair<string, OrderType>("对手价", OrderType.Cpt),
            new KeyValuePair<string, OrderType>("排队价", OrderType.Queue),
            new KeyValuePair<string, OrderType>("最新价", OrderType.Last),
            new KeyValuePair<string, OrderType>("市价", OrderType.Market),
            new KeyValuePair<string, OrderType>(LimitPriceText, OrderType.Limit)
        };

        private const string LimitPriceText = "指定价";
        private const string ReverseText = "反手";

        /// <summary>
        /// 开平; 反手 (a reversing order) is listed after them.
        /// </summary>
        private static readonly List<KeyValuePair<string, Offset>> OffsetItems = new List<KeyValuePair<string, Offset>>
        {
            new KeyValuePair<string, Offset>("开仓", Offset.Open),
            new KeyValuePair<string, Offset>("平仓", Offset.Close),
            new KeyValuePair<string, Offset>("平今", Offset.CloseToday),
            new KeyValuePair<string, Offset>("平昨", Offset.CloseYesterday)
        };

        /// <summary>
        /// The condition types a new order can have.
        /// </summary>
        private static readonly List<ConditionType> ConditionTypeItems = new List<ConditionType>
        {
            ConditionType.PriceCondition, ConditionType.DelayType, ConditionType.PriceAndTimeAddCondition
        };

        private readonly SetCondOrderType _setType;
        /// <summary>
        /// The condition types listed; an edited order of another type adds its own.
        /// </summary>
        private readonly List<ConditionType> _conditionTypes = new List<ConditionType>(ConditionTypeItems);
        /// <summary>
        /// The price types listed; an edited order sent at another type adds its own.
        /// </summary>
        private readonly List<KeyValuePair<string, OrderType>> _orderTypes = new List<KeyValuePair<string, OrderType>>(OrderTypeItems);
        /// <summary>
        /// The validities listed; an edited order valid for another number of days adds its own.
        /// </summary>
        private readonly List<string> _validDays = CondiOrderData.GetValidDaysItems();
        /// <summary>
        /// The order being modified or re-activated; null when creating.
        /// </summary>
        private readonly CondiOrderInfo _orderInfo;
        private BrokerAccount _account;
        private TradeGroup _group;
        private MultiAccountsControl _accountControl;

        private readonly TextBox _txtSymbol = new TextBox { Height = 22, VerticalContentAlignment = VerticalAlignment.Center };
        private readonly ComboBox _cboConditionType = new ComboBox { Height = 22 };
        private readonly ComboBox _cboCompare = new ComboBox { Width = 60, Height = 22, ItemsSource = new[] { ">=", "<=" }, SelectedIndex = 0 };
        private readonly NumberTextBoxSpin _txtConditionPrice = new NumberTextBoxSpin { IsDecimal = true, Width = 100, Height = 22, Margin = new Thickness(6, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center };
        private readonly TimeSpanPicker _timePicker = new TimeSpanPicker { Width = 100, Height = 22, HorizontalAlignment = HorizontalAlignment.Left };
        private readonly ComboBox _cboSide = new ComboBox { Width = 60, Height = 22, HorizontalAlignment = HorizontalAlignment.Left, ItemsSource = new[] { "买", "卖" }, SelectedIndex = 0 };
        private readonly ComboBox _cboOffset = new ComboBox { Width = 60, Height = 22, HorizontalAlignment = HorizontalAlignment.Left, ItemsSource = OffsetItems.Select(x => x.Key).Concat(new[] { ReverseText }).ToList(), SelectedIndex = 0 };
        private readonly NumberTextBoxSpin _txtVolume = new NumberTextBoxSpin { Width = 100, Height = 22, HorizontalAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Center, Text = "1" };
        private readonly ComboBox _cboOrderType = new ComboBox { Width = 80, Height = 22 };
        private readonly NumberTextBoxSpin _txtOrderPrice = new NumberTextBoxSpin { IsDecimal = true, Width = 100, Height = 22, Margin = new Thickness(6, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center };
        private readonly NumberTextBoxSpin _txtPriceLimit = new NumberTextBoxSpin { Width = 100, Height = 22, HorizontalAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Center, Text = "0" };
        private readonly ComboBox _cboValidDays = new ComboBox { Width = 100, Height = 22, HorizontalAlignment = HorizontalAlignment.Left };
        private readonly Button _btnOK = new Button { Content = "确定", Width = 70, Height = 24, Margin = new Thickness(0, 0, 10, 0) };
        private FrameworkElement _priceConditionRow;
        private FrameworkElement _timeConditionRow;

        /// <summary>
        /// 修改 or 重新激活 an existing order. A copy whose account is empty and whose
        /// ParentOrderID is set stands for a trade group's order: modifying it modifies every
        /// running order of that parent.
        /// </summary>
        /// <param name="owner">The window that owns this one.</param>
        /// <param name="orderInfo">The order as it is now; it is not changed.</param>
        /// <param name="setType">Modify or ReActive.</param>
        /// <param name="storage">Passed as the callers' custom-widget flag; nothing here depends on it.</param>
        public SetCondOrderWindow(Window owner, CondiOrderInfo orderInfo, SetCondOrderType setType, bool storage) : base(false)
        {
            _setType = setType;
            _orderInfo = orderInfo;
            _account = orderInfo.BrokerAccount;
            InitWindow(owner);
            InitView(orderInfo.Symbol, false);
            LoadOrder(orderInfo);
        }

        /// <summary>
        /// 新建条件单 for an account or, when a group is given, for every logged-in account of the
        /// trade group, each with its share of the lots.
        /// </summary>
        /// <param name="owner">The window that owns this one.</param>
        /// <param name="symbol">The contract to start with; may be empty.</param>
        /// <param name="account">The account the order is for.</param>
        /// <param name="group">The trade group the order is for; it takes precedence over the account.</param>
        /// <param name="multiAccount">Shows the account and trade-group selector.</param>
        public SetCondOrderWindow(Window owner, string symbol, BrokerAccount account, TradeGroup group, bool multiAccount) : base(false)
        {
            _setType = SetCondOrderType.Create;
            _account = account;
            _group = group;
            InitWindow(owner);
            InitView(symbol, multiAccount);
            LoadDefaults();
        }

        #region 界面

        private void InitWindow(Window owner)
        {
            Owner = owner;
            Width = 380;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SetTitleContent(_setType.GetEnumDescription() + "条件单");
            HideMaxAndMinBtn();
            EnableEscapeQuit();
            SetBackgroundKey(BrushKeys.F1);
        }

        /// <summary>
        /// One labelled row per field, top to bottom: account, contract, condition type, price
        /// condition, time condition, side, offset, lots, order price type, price protection,
        /// validity, then 确定 and 取消.
        /// </summary>
        private void InitView(string symbol, bool multiAccount)
        {
            var layout = new StackPanel { Orientation = Orientation.Vertical, Margin = new Thickness(20, 10, 20, 10) };

            if (multiAccount)
            {
                _accountControl = new MultiAccountsControl { Height = 30 };
                _accountControl.SetSelectGroupOrAccount(_group, _account);
                _accountControl.SelectorChanged += AccountControl_SelectorChanged;
                layout.Children.Add(CreateRow("账户", _accountControl));
            }
            else
            {
                string accountName = _group != null ? _group.GroupName : TradeAccountManager.GetAccountName(_account);
                // A trade group's order is shown under the group's name.
                if (_orderInfo != null && string.IsNullOrEmpty(_orderInfo.BrokerAccount?.AccountID))
                {
                    string groupID = MultiCondiOrderManager.GetParentOrderByID(_orderInfo.ParentOrderID)?.GroupID;
                    accountName = TradeGroupManager.Groups.Find(x => x.GroupID == groupID)?.GroupName;
                }
                layout.Children.Add(CreateRow("账户", CreateText(accountName)));
            }

            // Only a new order can choose its contract.
            _txtSymbol.Text = symbol;
            layout.Children.Add(CreateRow("合约", _setType == SetCondOrderType.Create ? (FrameworkElement)_txtSymbol : CreateText(symbol)));

            _cboConditionType.ItemsSource = _conditionTypes.Select(x => x.GetEnumDescription()).ToList();
            _cboConditionType.SelectionChanged += (sender, e) => UpdateConditionRows();
            layout.Children.Add(CreateRow("条件类型", _cboConditionType));

            var pricePanel = new StackPanel { Orientation = Orientation.Horizontal };
            var lastPriceText = CreateText("最新价");
            lastPriceText.Margin = new Thickness(0, 0, 6, 0);
            pricePanel.Children.Add(lastPriceText);
            pricePanel.Children.Add(_cboCompare);
            pricePanel.Children.Add(_txtConditionPrice);
            _priceConditionRow = CreateRow("价格条件", pricePanel);
            layout.Children.Add(_priceConditionRow);

            _timeConditionRow = CreateRow("时间条件", _timePicker);
            layout.Children.Add(_timeConditionRow);

            layout.Children.Add(CreateRow("买卖", _cboSide));
            layout.Children.Add(CreateRow("开平", _cboOffset));
            layout.Children.Add(CreateRow("手数", _txtVolume));

            var orderTypePanel = new StackPanel { Orientation = Orientation.Horizontal };
            _cboOrderType.ItemsSource = _orderTypes.Select(x => x.Key).ToList();
            orderTypePanel.Children.Add(_cboOrderType);
            orderTypePanel.Children.Add(_txtOrderPrice);
            _cboOrderType.SelectionChanged += (sender, e) => _txtOrderPrice.IsEnabled = (string)_cboOrderType.SelectedItem == LimitPriceText;
            layout.Children.Add(CreateRow("下单方式", orderTypePanel));

            layout.Children.Add(CreateRow("价格保护", _txtPriceLimit));
            _cboValidDays.ItemsSource = _validDays;
            layout.Children.Add(CreateRow("有效期", _cboValidDays));

            var buttonPanel = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 12, 0, 0) };
            var btnCancel = new Button { Content = "取消", Width = 70, Height = 24 };
            btnCancel.Click += (sender, e) => Close();
            _btnOK.Click += BtnOK_Click;
            buttonPanel.AddChildFLight(btnCancel, Dock.Right);
            buttonPanel.AddChildFLight(_btnOK, Dock.Right);
            layout.Children.Add(buttonPanel);

            Content = layout;
        }

        private static FrameworkElement CreateRow(string name, FrameworkElement field)
        {
            var row = new DockPanel { LastChildFill = true, Margin = new Thickness(0, 4, 0, 4) };
            var label = CreateText(name);
            label.Width = 70;
            row.AddChildFLight(label, Dock.Left);
            row.Children.Add(field);
            return row;
        }

        private static TextBlock CreateText(string text)
        {
            var textBlock = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center };
            textBlock.SetForegroundKey(BrushKeys.C1);
            return textBlock;
        }

        /// <summary>
        /// Shows the price and time rows the chosen condition type has.
        /// </summary>
        private void UpdateConditionRows()
        {
            ConditionType conditionType = SelectedConditionType();
            _priceConditionRow.Visibility = SetCondOrderRules.PriceConditionField(conditionType) != null ? Visibility.Visible : Visibility.Collapsed;
            _timeConditionRow.Visibility = SetCondOrderRules.HasTimeCondition(conditionType) ? Visibility.Visible : Visibility.Collapsed;
        }

        private ConditionType SelectedConditionType()
        {
            int index = _cboConditionType.SelectedIndex;
            return index < 0 ? ConditionType.PriceCondition : _conditionTypes[index];
        }

        /// <summary>
        /// A new order starts with the settings of 条件单设置: the order price type, the price
        /// protection (when switched on) and the validity.
        /// </summary>
        private void LoadDefaults()
        {
            _cboConditionType.SelectedIndex = 0;
            string orderType = SettingManager.Instance.GetValue(ConfigureKeys.CondiDefaultOrderType, _orderTypes[0].Key, true);
            int orderTypeIndex = _orderTypes.FindIndex(x => x.Key == orderType);
            _cboOrderType.SelectedIndex = orderTypeIndex < 0 ? 0 : orderTypeIndex;
            _txtOrderPrice.IsEnabled = (string)_cboOrderType.SelectedItem == LimitPriceText;
            if (SettingManager.Instance.GetValueByAttributeName(ConfigureKeys.CondiPriceLimit, "value") == "true")
            {
                _txtPriceLimit.Text = SettingManager.Instance.GetValueByAttributeName(ConfigureKeys.CondiPriceLimit, "priceUnit");
            }
            _cboValidDays.SelectedItem = SettingManager.Instance.GetValue(ConfigureKeys.CondiExpire, _validDays.Last(), true);
            if (_cboValidDays.SelectedIndex < 0)
            {
                _cboValidDays.SelectedIndex = _cboValidDays.Items.Count - 1;
            }
            UpdateConditionRows();
        }

        /// <summary>
        /// Fills the fields from an existing order. An order of a condition type a new order
        /// cannot have (e.g. a chart line's 手动) keeps its type, listed after the others.
        /// </summary>
        private void LoadOrder(CondiOrderInfo order)
        {
            if (!_conditionTypes.Contains(order.ConditionType))
            {
                _conditionTypes.Add(order.ConditionType);
            }
            _cboConditionType.ItemsSource = _conditionTypes.Select(x => x.GetEnumDescription()).ToList();
            _cboConditionType.SelectedIndex = _conditionTypes.IndexOf(order.ConditionType);

            string priceField = SetCondOrderRules.PriceConditionField(order.ConditionType);
            string priceCondition = priceField == nameof(CondiOrderInfo.ConditionAdded) ? order.ConditionAdded : order.Condition;
            if (priceField != null && SetCondOrderRules.TryParsePriceCondition(priceCondition, out string compare, out double price))
            {
                _cboCompare.SelectedItem = compare;
                _txtConditionPrice.Text = price.ToString();
            }
            if (SetCondOrderRules.HasTimeCondition(order.ConditionType) && TimeSpan.TryParse(order.Condition, out TimeSpan time))
            {
                _timePicker.TimeSpan = time;
            }

            _cboSide.SelectedIndex = order.OrderSide == OrderSide.Sell ? 1 : 0;
            _cboOffset.SelectedItem = order.IsReverse ? ReverseText : OffsetItems.Find(x => x.Value == order.Offset).Key;
            _txtVolume.Text = order.Volume.ToString();
            if (!_orderTypes.Exists(x => x.Value == order.OrderType))
            {
                _orderTypes.Add(new KeyValuePair<string, OrderType>(CondiOrderData.GetOrderType(order.OrderType), order.OrderType));
                _cboOrderType.ItemsSource = _orderTypes.Select(x => x.Key).ToList();
            }
            _cboOrderType.SelectedIndex = _orderTypes.FindIndex(x => x.Value == order.OrderType);
            _txtOrderPrice.IsEnabled = (string)_cboOrderType.SelectedItem == LimitPriceText;
            if (order.OrderType == OrderType.Limit)
            {
                _txtOrderPrice.Text = order.OrderPrice.ToString();
            }
            _txtPriceLimit.Text = order.PriceLimitUnit.ToString();
            string validDay = CondiOrderData.GetValidDay(order.ValidDays);
            if (!_validDays.Contains(validDay))
            {
                _validDays.Add(validDay);
                _cboValidDays.ItemsSource = null;
                _cboValidDays.ItemsSource = _validDays;
            }
            _cboValidDays.SelectedItem = validDay;
            UpdateConditionRows();
        }

        private void AccountControl_SelectorChanged(MultiAccountsControl obj)
        {
            _account = obj.SelectedAccount;
            _group = obj.SelectedGroup;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_accountControl != null)
            {
                _accountControl.SelectorChanged -= AccountControl_SelectorChanged;
                _accountControl.Dispose();
            }
            base.OnClosed(e);
        }

        #endregion

        #region 提交

        private async void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // A modified order keeps everything the window does not show (its id, account,
            // attached stop orders); a new or re-activated one starts from the fields alone.
            CondiOrderInfo order = _setType == SetCondOrderType.Modify ? _orderInfo.DeepCopy() : new CondiOrderInfo();
            ResultInfo check = ReadOrder(order);
            if (check.IsError)
            {
                MessageShow.ShowTip(check.ErrorMsg, this);
                return;
            }

            _btnOK.IsEnabled = false;
            ResultInfo result = _setType == SetCondOrderType.Modify ? await ModifyOrder(order) : await CreateOrder(order);
            _btnOK.IsEnabled = true;
            // No result: the user declined the risk-rate warning, so the window stays as it is.
            if (result == null)
            {
                return;
            }
            if (result.IsError)
            {
                MessageShow.ShowTip(_setType.GetEnumDescription() + "条件单失败：" + result.ErrorMsg, this);
                return;
            }
            if (_setType != SetCondOrderType.Modify)
            {
                NotifyCommands.Instance.InvokeOnCondiOrderCreated();
            }
            Close();
        }

        /// <summary>
        /// Writes the fields into the order; an error names the first field that is not valid.
        /// </summary>
        private ResultInfo ReadOrder(CondiOrderInfo order)
        {
            var code = new Code_F(_setType == SetCondOrderType.Create ? _txtSymbol.Text.Trim() : _orderInfo.Symbol);
            if (code.IsBad)
            {
                return new ResultInfo(-1, "请输入合约");
            }
            if (!QuerySupport.VarietyInfos.ContainsKey(code.GetVarietyCode()))
            {
                return new ResultInfo(-1, "条件单不支持的合约品种");
            }
            if (code.IsTAS())
            {
                return new ResultInfo(-1, "条件单暂不支持TAS合约");
            }

            ConditionType conditionType = SelectedConditionType();
            string priceCondition = null;
            string priceField = SetCondOrderRules.PriceConditionField(conditionType);
            if (priceField != null)
            {
                ResultInfo priceCheck = TextBoxContentValidateHelper.GetPriceValidateRule(() => code)(_txtConditionPrice.Text);
                if (priceCheck.IsError)
                {
                    return new ResultInfo(-1, "价格条件：" + priceCheck.ErrorMsg);
                }
                if (!double.TryParse(_txtConditionPrice.Text, out double conditionPrice))
                {
                    return new ResultInfo(-1, "价格条件：请输入价格");
                }
                priceCondition = SetCondOrderRules.BuildPriceCondition((string)_cboCompare.SelectedItem, conditionPrice);
            }
            string timeCondition = SetCondOrderRules.HasTimeCondition(conditionType) ? _timePicker.TimeSpan.ToString(@"hh\:mm\:ss") : null;

            ResultInfo volumeCheck = TextBoxContentValidateHelper.GetNotNullableIntValidateRule()(_txtVolume.Text);
            if (volumeCheck.IsError)
            {
                return volumeCheck;
            }
            if (!int.TryParse(_txtVolume.Text, out int volume))
            {
                return new ResultInfo(-1, "手数输入错误");
            }

            OrderType orderType = _orderTypes[Math.Max(_cboOrderType.SelectedIndex, 0)].Value;
            double orderPrice = 0;
            if (orderType == OrderType.Limit)
            {
                ResultInfo orderPriceCheck = TextBoxContentValidateHelper.GetPriceValidateRule(() => code)(_txtOrderPrice.Text);
                if (orderPriceCheck.IsError)
                {
                    return new ResultInfo(-1, LimitPriceText + "：" + orderPriceCheck.ErrorMsg);
                }
                if (!double.TryParse(_txtOrderPrice.Text, out orderPrice))
                {
                    return new ResultInfo(-1, LimitPriceText + "：请输入价格");
                }
            }
            if (!int.TryParse(_txtPriceLimit.Text, out int priceLimit))
            {
                return new ResultInfo(-1, "请输入价格保护跳点");
            }

            order.Symbol = code.InstrumentId;
            order.Exchange = code.Exchange;
            order.ConditionType = conditionType;
            // Price and time: the time in Condition, the price in ConditionAdded. A type the
            // window cannot create keeps a ConditionAdded it does not show.
            order.Condition = SetCondOrderRules.HasTimeCondition(conditionType) ? timeCondition : priceCondition;
            if (priceField == nameof(CondiOrderInfo.ConditionAdded))
            {
                order.ConditionAdded = priceCondition;
            }
            else if (ConditionTypeItems.Contains(conditionType))
            {
                order.ConditionAdded = null;
            }
            order.OrderSide = _cboSide.SelectedIndex == 1 ? OrderSide.Sell : OrderSide.Buy;
            // A reversing order closes the position and opens the other side.
            order.IsReverse = (string)_cboOffset.SelectedItem == ReverseText;
            order.Offset = order.IsReverse ? Offset.Close : OffsetItems.Find(x => x.Key == (string)_cboOffset.SelectedItem).Value;
            order.Volume = volume;
            order.OrderType = orderType;
            order.OrderPrice = orderPrice;
            order.PriceLimitUnit = priceLimit;
            order.ValidDays = CondiOrderData.GetValidDay((string)_cboValidDays.SelectedItem);
            return new ResultInfo(0, "ok");
        }

        /// <summary>
        /// Creates the order for the account, or for each logged-in account of the trade group
        /// under one parent order, each with the group's share of the lots (accounts whose share
        /// is 0 are left out). An opening order gets the automatic stop orders of the stop-loss
        /// settings; a re-activated one gets the stop orders it had. Stops at the first error;
        /// null when the user declines the risk-rate warning.
        /// </summary>
        private async Task<ResultInfo> CreateOrder(CondiOrderInfo order)
        {
            var accounts = new List<BrokerAccount>();
            Hevo.Core.CondiParentOrder parentOrder = null;
            if (_setType == SetCondOrderType.ReActive)
            {
                accounts.Add(_orderInfo.BrokerAccount);
            }
            else if (_group != null)
            {
                accounts.AddRange(TradeAccountManager.GetAccounts(_group, true).Select(x => x.BrokerAccount));
                parentOrder = new Hevo.Core.CondiParentOrder { GroupID = _group.GroupID };
            }
            else if (_account != null)
            {
                accounts.Add(_account);
            }
            if (accounts.Count == 0)
            {
                return new ResultInfo(-1, "请选择已登录的交易账户");
            }

            ResultInfo result = new ResultInfo(-1, "交易组中没有可下单的账户");
            foreach (BrokerAccount account in accounts)
            {
                CondiOrderInfo accountOrder = order.DeepCopy();
                if (parentOrder != null)
                {
                    accountOrder.Volume = TradeGroupManager.GetOrderQuantity(_group.GroupID, order.Volume, account);
                    if (accountOrder.Volume <= 0)
                    {
                        continue;
                    }
                }
                if (!await TradeHelper.CheckRiskRate(accountOrder, account, this))
                {
                    return null;
                }

                if (accountOrder.IsReverse)
                {
                    result = await CondiOrderOp.CreateReversingTrade(account, accountOrder);
                }
                else
                {
                    List<StopOrderInfo> stopOrders = null;
                    if (_setType == SetCondOrderType.ReActive)
                    {
                        stopOrders = _orderInfo.StopOrders;
                    }
                    else if (accountOrder.Offset == Offset.Open)
                    {
                        stopOrders = StopLossOpenOperate.GetAttachStopOrders(account, accountOrder.Symbol, accountOrder.OrderSide);
                    }
                    result = await CondiOrderOp.CreatePlus(account, accountOrder, stopOrders, parentOrder);
                }
                if (result.IsError)
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Modifies the order, keeping its stop orders; for a trade group's order each running
        /// order of the parent is modified with the group's share of the lots. Stops at the
        /// first error.
        /// </summary>
        private async Task<ResultInfo> ModifyOrder(CondiOrderInfo order)
        {
            if (!string.IsNullOrEmpty(_orderInfo.BrokerAccount?.AccountID) || string.IsNullOrEmpty(_orderInfo.ParentOrderID))
            {
                return await CondiOrderOp.Modify(_orderInfo.BrokerAccount, order);
            }

            Hevo.Core.CondiParentOrder parentOrder = MultiCondiOrderManager.GetParentOrderByID(_orderInfo.ParentOrderID);
            List<CondiOrderInfo> groupOrders = SetCondOrderRules.GetGroupOrders(_orderInfo.ParentOrderID);
            if (parentOrder == null || groupOrders.Count == 0)
            {
                return new ResultInfo(-1, "该交易组条件单已不存在");
            }
            ResultInfo result = new ResultInfo();
            foreach (CondiOrderInfo groupOrder in groupOrders)
            {
                CondiOrderInfo accountOrder = order.DeepCopy();
                accountOrder.ConditionID = groupOrder.ConditionID;
                accountOrder.BrokerAccount = groupOrder.BrokerAccount;
                accountOrder.ParentOrderID = groupOrder.ParentOrderID;
                accountOrder.StopOrders = groupOrder.StopOrders;
                accountOrder.Volume = TradeGroupManager.GetOrderQuantity(parentOrder.GroupID, order.Volume, groupOrder.BrokerAccount);
                result = await CondiOrderOp.Modify(groupOrder.BrokerAccount, accountOrder);
                if (result.IsError)
                {
                    return result;
                }
            }
            return result;
        }

        #endregion
    }

    /// <summary>
    /// 条件规则 of SetCondOrderWindow: how a conditional order keeps its conditions, and which
    /// orders a trade group's order stands for; kept apart from the window so that they need no WPF.
    /// </summary>
    internal static class SetCondOrderRules
    {
        /// <summary>
        /// The condition text of a price condition, e.g. "&gt;=" and 3500 give "&gt;=3500".
        /// </summary>
        internal static string BuildPriceCondition(string compare, double price)
        {
            return compare + price;
        }

        /// <summary>
        /// Splits a price condition such as "&gt;=3500" (spaces allowed) into its comparison and
        /// price; false when the text is no such condition.
        /// </summary>
        internal static bool TryParsePriceCondition(string condition, out string compare, out double price)
        {
            compare = null;
            price = 0;
            if (string.IsNullOrWhiteSpace(condition))
            {
                return false;
            }
            string text = condition.Replace(" ", "");
            compare = text.StartsWith(">=", StringComparison.Ordinal) ? ">=" : text.StartsWith("<=", StringComparison.Ordinal) ? "<=" : null;
            return compare != null && double.TryParse(text.Substring(2), out price);
        }

        /// <summary>
        /// Where a condition type keeps its price condition: in Condition for the price types
        /// (价格条件, the chart's 手动 line), in ConditionAdded for the type that also has a time
        /// (价格+时间); null for the time condition.
        /// </summary>
        internal static string PriceConditionField(ConditionType conditionType)
        {
            switch (conditionType)
            {
                case ConditionType.PriceCondition:
                case ConditionType.Manual:
                    return nameof(CondiOrderInfo.Condition);
                case ConditionType.PriceAndTimeAddCondition:
                    return nameof(CondiOrderInfo.ConditionAdded);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Whether a condition type has a time, kept in Condition.
        /// </summary>
        internal static bool HasTimeCondition(ConditionType conditionType)
        {
            return conditionType == ConditionType.DelayType || conditionType == ConditionType.PriceAndTimeAddCondition;
        }

        /// <summary>
        /// The running orders of a trade group's conditional order, one per account.
        /// </summary>
        internal static List<CondiOrderInfo> GetGroupOrders(string parentOrderID)
        {
            var orders = new List<CondiOrderInfo>();
            Hevo.Core.CondiParentOrder parentOrder = MultiCondiOrderManager.GetParentOrderByID(parentOrderID);
            if (parentOrder == null)
            {
                return orders;
            }
            foreach (BrokerAccount account in CondiRequest.InitedAccounts)
            {
                orders.AddRange(CondiOrderOp.GetValidOrder(account).FindAll(x => parentOrder.ChildOrderIDs.ContainsValue(x.ConditionID)));
            }
            return orders;
        }
    }
}
