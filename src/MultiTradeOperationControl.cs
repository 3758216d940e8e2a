/*
 * Shows an operate icon for one broker account; clicking it opens a context menu built from the
 * MenuSource list of operations. Each top-level entry is a MenuItem tagged with its operation, and
 * clicks are routed through a dictionary filled in the constructor to the matching handler. The
 * seat and gateway entries get submenus built from the account's company counter list and the
 * current counter's API list, checked radio-style. Before each opening, the mouse handler enables,
 * disables or hides entries according to the login state, the account's sequence and its company.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Flight.Base;
using Flight.TradeCenter;
using Flight.Sdk;
using Hevo.UI.Controls;
using Hevo.UI;
using Hevo.Sdk;
using Hevo.Sdk.ModuleModel;
using Hevo.Core.Extension;
using Flight.FutureTrader.MultiTrade;
using Flight.FutureTrader.Controls;

namespace Flight.FutureTrader
{
    public class MultiTradeOperationControl : Border
    {
        #region DependencyProperty

        public static readonly DependencyProperty CounterNameProperty = DependencyProperty.Register("CounterName", typeof(string), typeof(MultiTradeOperationControl), new PropertyMetadata(null));
        public static readonly DependencyProperty BrokerAccountProperty = DependencyProperty.Register("BrokerAccount", typeof(BrokerAccount), typeof(MultiTradeOperationControl), new PropertyMetadata(null));
        /// <summary>
        /// Only assigning a different list reference raises OnMenuSourceChanged; adding to or
        /// removing from the same list instance does not rebuild the menu.
        /// </summary>
        public static readonly DependencyProperty MenuSourceProperty = DependencyProperty.Register("MenuSource", typeof(List<MultiTradeOperation>), typeof(MultiTradeOperationControl), new PropertyMetadata(null, OnMenuSourceChanged));


        private bool _islogin
        {
            get
            {
                // Evaluated on every access rather than cached, so each click and handler sees the
                // current login state of the account's caller.
                return !TradeCallerManager.Get(BrokerAccount).IsBad();
            }
        }

        private bool _isMain
        {
            get
            {
                // A null account from the manager gives a null Sequence, which is not equal to 0,
                // so an unknown account counts as not main.
                return TradeAccountManager.GetAccount(BrokerAccount)?.Sequence == 0;
            }
        }

        public string CounterName
        {
            get
            {
                return (string)GetValue(CounterNameProperty);
            }
            set
            {
                SetValue(CounterNameProperty, value);
            }
        }

        public BrokerAccount BrokerAccount
        {
            get
            {
                return (BrokerAccount)GetValue(BrokerAccountProperty);
            }
            set
            {
                SetValue(BrokerAccountProperty, value);
            }
        }

        public List<MultiTradeOperation> MenuSource
        {
            get
            {
                return (List<MultiTradeOperation>)GetValue(MenuSourceProperty);
            }
            set
            {
                SetValue(MenuSourceProperty, value);
            }
        }

        private static void OnMenuSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var _view = d as MultiTradeOperationControl;

            _view?.UpdateOnMenuSourceChanged();
        }

        private void UpdateOnMenuSourceChanged()
        {
            // Setting MenuSource to null leaves the previously built items in the menu.
            if (this.MenuSource != null)
            {
                // The views set BrokerAccount before MenuSource: the seat and gateway entries read it.
                CreateMenu();
            }
        }
        #endregion
        /// <summary>
        /// The icon is both the control's only child and the menu's placement target.
        /// </summary>
        private HevoIcon _hevoIconOperate = new HevoIcon("DrawingGroup.Operate", BrushKeys.C3, BrushKeys.T3)
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,

        };

        private ContextMenu _menu = new ContextMenu();

        /// <summary>
        /// SwitchingSeat and SwitchingGateWay have no entry, so MenuItem_Click ignores their
        /// headers; their submenu items carry their own click handlers.
        /// </summary>
        Dictionary<MultiTradeOperation, Action<MenuItem>> _dicMeun = new Dictionary<MultiTradeOperation, Action<MenuItem>>();
        public MultiTradeOperationControl()
        {
            // Must run once, before any click; Dictionary.Add throws on a repeated key.
            CreateMenuAction();
            this.SetBackgroundKey(BrushKeys.Transparent);
            Cursor = Cursors.Hand;
            this.Height = 30;
            Child = _hevoIconOperate;
            // The handler opens the menu itself, because the ContextMenu is not assigned to this
            // control's ContextMenu property.
            PreviewMouseLeftButtonDown += _hevoIconOperate_PreviewMouseLeftButtonDown;

        }

        /// <summary>
        /// Handled on Preview so the states are applied before the menu is shown. Seat, gateway and
        /// password entries follow the login state on each click; other states are only ever
        /// switched to disabled or collapsed here and never restored.
        /// </summary>
        private void _hevoIconOperate_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Fetched once because both the login block and the company block below set its state.
            MenuItem menuPassword = FindMenuItem(MultiTradeOperation.UpdatePassword);

            // 登录后禁用的菜单
            {
                MenuItem menuChangeSeat = FindMenuItem(MultiTradeOperation.SwitchingSeat);
                MenuItem mentChangeGateWay = FindMenuItem(MultiTradeOperation.SwitchingGateWay);


                // FindMenuItem returns null when MenuSource did not include that operation, hence
                // each null check.
                if (menuChangeSeat != null)
                    menuChangeSeat.IsEnabled = !_islogin;

                if (mentChangeGateWay != null)
                    mentChangeGateWay.IsEnabled = !_islogin;

                if (menuPassword != null)
                    menuPassword.IsEnabled = !_islogin;
            }


            // Collapsing only lasts until CreateMenu builds fresh items on the next MenuSource
            // change.
            if (_isMain)
            {
                MenuItem menuTop = FindMenuItem(MultiTradeOperation.Topping);

                if (menuTop != null)
                    menuTop.Visibility = Visibility.Collapsed;
            }

            // 模拟账户禁用账单查询和保证金监控
            var _company = CompanyCollection.Companies.FirstOrDefault(r => r.CompanyID == BrokerAccount.CompanyID);
            MenuItem menuBill = FindMenuItem(MultiTradeOperation.BillAndPassword);
            MenuItem menuMonitor = FindMenuItem(MultiTradeOperation.ChinaMarginMarketMonitoring);

            if (_company != null && _company.CompanyID == "MoNiSDK")
            {
                if (menuBill != null && menuMonitor != null)
                {
                    menuBill.IsEnabled = false;
                    menuMonitor.IsEnabled = false;
                }

                if (menuPassword != null)
                    menuPassword.IsEnabled = false;
            }

            // Opened after all state changes so the menu appears already updated.
            if (!_menu.IsOpen)
                _menu.IsOpen = true;
        }


        private void CreateMenuAction()
        {
            _dicMeun.Add(MultiTradeOperation.BankTransfer, BankTransfer);
            _dicMeun.Add(MultiTradeOperation.BillAndPassword, BillAndPassword);
            _dicMeun.Add(MultiTradeOperation.ChinaMarginMarketMonitoring, ChinaMarginMarketMonitoring);
            _dicMeun.Add(MultiTradeOperation.Topping, UpToTop);
            _dicMeun.Add(MultiTradeOperation.UpdatePassword, UpdatePassword);
            _dicMeun.Add(MultiTradeOperation.RemoveTransactionGroup, RemoveTransactionGroup);
            _dicMeun.Add(MultiTradeOperation.RemoveAccount, RemoveAccount);
        }

        private void CreateMenu()
        {
            // Clearing first keeps a reassigned MenuSource from adding items a second time; items
            // appear in MenuSource order, and a duplicated operation gives two items, of which
            // FindMenuItem only finds the first.
            _menu.Items.Clear();

            MenuSource.ForEach(o =>
            {
                _menu.Items.Add(GetMenuItemByMultiTradeOperationEnum(o));
            });

            // Placement is re-applied on every rebuild; Bottom shows the 250-wide menu below the
            // icon.
            _menu.PlacementTarget = _hevoIconOperate;
            _menu.Placement = PlacementMode.Bottom;
            _menu.VerticalContentAlignment = VerticalAlignment.Center;
            _menu.Width = 250;
        }

        private MenuItem GetMenuItemByMultiTradeOperationEnum(MultiTradeOperation multiTradeOperationEnum)
        {
            MenuItem menu = new MenuItem();
            menu.Height = 32;
            // The header text comes from the enum value's description via the GetEnumDescription
            // extension.
            menu.Header = multiTradeOperationEnum.GetEnumDescription();

            // Both remove operations are drawn red; seat and gateway entries get their submenus
            // filled here from BrokerAccount.
            if (multiTradeOperationEnum == MultiTradeOperation.RemoveTransactionGroup || multiTradeOperationEnum == MultiTradeOperation.RemoveAccount)
            {
                menu.SetForegroundKey(BrushKeys.Red6);
            }
            else if (multiTradeOperationEnum == MultiTradeOperation.SwitchingSeat)
            {
                GetCounterMenuItems(menu);
            }
            else if (multiTradeOperationEnum == MultiTradeOperation.SwitchingGateWay)
            {
                GetNetWorkMenuItems(menu);
            }

            // FindMenuItem casts every top-level item's Tag to MultiTradeOperation, so top-level
            // items must all be created by this method.
            menu.Tag = multiTradeOperationEnum;

            menu.Click += MenuItem_Click;

            return menu;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;

            MultiTradeOperation multiTradeOperationEnum = (MultiTradeOperation)menu.Tag;

            // Submenu clicks bubble up as routed Click events to the parent entry, whose
            // SwitchingSeat or SwitchingGateWay tag is absent from the dictionary, so nothing
            // extra runs.
            if (_dicMeun.Keys.Contains(multiTradeOperationEnum))
            {
                _dicMeun[multiTradeOperationEnum]?.Invoke(menu);
            }
        }

        /// <summary>
        /// 获得柜台菜单
        /// </summary>
        /// <param name="menu"></param>
        private void GetCounterMenuItems(MenuItem menu)
        {
            var _company = CompanyCollection.Companies.FirstOrDefault(r => r.CompanyID == BrokerAccount.CompanyID);

            if (_company == null || _company.CounterList == null)
                return;

            foreach (Counter item in _company.CounterList)
            {
                // Counters for which TradeHelper.IsGuoMiCounter is true get no menu entry.
                if (TradeHelper.IsGuoMiCounter(item))
                    continue;
                MenuItem menutItem = new MenuItem();
                menutItem.Header = item.CounterName;
                menutItem.Tag = item;
                menu.Items.Add(menutItem);

                // Only the counter matching the account's current CounterID starts checked.
                if (item.CounterID.Equals(BrokerAccount.CounterID))
                    menutItem.IsChecked = true;
                else
                    menutItem.IsChecked = false;

                menutItem.Click += new System.Windows.RoutedEventHandler(MultiAccountMenu_Click);
            }

        }

        /// <summary>
        /// 获取网络菜单
        /// </summary>
        /// <param name="menu"></param>
        private void GetNetWorkMenuItems(MenuItem menu)
        {
            // This method is called again after a counter switch on the existing gateway entry, so
            // old API items must be removed first.
            menu.Items.Clear();

            var _company = CompanyCollection.Companies.FirstOrDefault(r => r.CompanyID == BrokerAccount.CompanyID);

            if (_company == null || _company.CounterList == null)
                return;

            // Reads BrokerAccount.CounterID when called, so after a counter switch the list
            // follows the new counter, as CounterID is updated before this rebuild.
            var _counter = _company.CounterList.Find(o => o.CounterID == BrokerAccount.CounterID);
            if (_counter == null || _counter.ApiInfos == null)
                return;
            foreach (ApiInfo item in _counter.ApiInfos)
            {
                MenuItem menutItem = new MenuItem();
                menutItem.Header = item.ApiName;
                menutItem.Tag = item;
                menu.Items.Add(menutItem);

                if (item.ApiID.Equals(BrokerAccount.ApiID))
                    menutItem.IsChecked = true;
                else
                    menutItem.IsChecked = false;

                menutItem.Click += MultiApiMenu_Click;
            }
        }

        #region Replace

        private MenuItem FindMenuItem(MultiTradeOperation nultiTradeOperationEnum)
        {
            MenuItem item = null;
            // Walks only top-level items and returns the first whose Tag matches, or null.
            foreach (MenuItem citem in _menu.Items)
            {
                if ((MultiTradeOperation)citem.Tag == nultiTradeOperationEnum)
                {
                    item = citem;
                    break;
                }
            }

            return item;
        }


        /// <summary>
        /// Radio behaviour: with gateway items A, B and C, passing B sets B checked and A and C
        /// unchecked.
        /// </summary>
        private void RidioCheckMenu(MenuItem parent, MenuItem child)
        {
            foreach (MenuItem item in parent.Items)
            {
                if (item == child)
                {
                    item.IsChecked = true;
                }
                else
                {
                    item.IsChecked = false;
                }
            }
        }
        #endregion

        #region 处理事件
        /// <summary>
        /// 多接口切换只能单选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MultiApiMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;

            // The check mark moves on the click itself, before the manager is asked to switch.
            RidioCheckMenu(FindMenuItem(MultiTradeOperation.SwitchingGateWay), menu);

            var _item = menu.Tag as ApiInfo;


            // ErrorNo 0 is taken as success; only then is the local account's ApiID set to match.
            if (TradeAccountManager.SetAccountApi(BrokerAccount, _item.ApiID).ErrorNo == 0)
            {
                BrokerAccount.ApiID = _item.ApiID;
            }

        }

        /// <summary>
        /// 多账户切换只能单选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MultiAccountMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;

            // A counter switch also selects that counter's first gateway, so a counter with none
            // is not switched to.
            if (!((menu.Tag as Counter).ApiInfos?.Count > 0))
                return;

            // The seat check mark moves before the counter switch is requested.
            RidioCheckMenu(FindMenuItem(MultiTradeOperation.SwitchingSeat), menu);

            Counter _item = menu.Tag as Counter;

            // CounterName is updated before the switch request is made.
            CounterName = _item.CounterName;

            // The counter's first API is chosen: for ApiInfos [X, Y] the account is switched to X.
            if (TradeAccountManager.SetAccountCounter(BrokerAccount, _item.CounterID, _item.ApiInfos[0].ApiID).ErrorNo == 0)
            {
                BrokerAccount.CounterID = _item.CounterID;
                BrokerAccount.ApiID = _item.ApiInfos[0].ApiID;

                // Rebuilds the gateway submenu for the new counter; its first API ends up checked
                // because ApiID was just set to it.
                GetNetWorkMenuItems(FindMenuItem(MultiTradeOperation.SwitchingGateWay));
            }

        }
        private void BankTransfer(MenuItem menu)
        {
            if (_islogin)
            {
                // At most one transfer window: an open one is brought forward instead of creating
                // another.
                TranferAccountWindow bankTranfer = AppManager.GetInstance().GetOpenedWin<TranferAccountWindow>();
                if (bankTranfer == null)
                {
                    // The action is reported through CbasControl only when a new window is opened,
                    // not when an existing one is activated.
                    CbasControl.SendActionAnywhere(87, plate: "Product.FutureTrade", mouseInput: Hevo.Cbas.CbasMouseInput.LeftButtonDown, content: new[] { "银期转账", "标题栏" });
                    bankTranfer = new TranferAccountWindow(this.GetOwnerWindow(), BrokerAccount);
                    bankTranfer.Show();
                }
                else
                {
                    bankTranfer.Activate();
                }
            }
            else
                MessageShow.ShowTip("请先登录再进行银期转账操作");
        }
        private void BillAndPassword(MenuItem menu)
        {
            if (_islogin)
            {
                // A new window is created on every click, unlike the transfer window.
                SettleQryAndMfyPwdWindow settleWindow = new SettleQryAndMfyPwdWindow(this.GetOwnerWindow(), BrokerAccount);
                settleWindow.Show();
            }
            else
                MessageShow.ShowTip("请先登录再进行账单查询及密码修改");
        }

        private void ChinaMarginMarketMonitoring(MenuItem menu)
        {
            if (_islogin)
            {
                // When a monitoring window is already open, nothing happens; it is not activated.
                if (AppManager.GetInstance().GetOpenedWin<CFMMCWindow>() == null)
                {
                    CFMMCWindow cFMMC = new CFMMCWindow(BrokerAccount, this.GetOwnerWindow());
                    cFMMC.Show();
                }
            }
            else
                MessageShow.ShowTip("请先登录再打开中国保证金市场监控中心");
        }
        private void UpToTop(MenuItem menu)
        {
            // Runs with no login check; on a main account the Topping entry is collapsed by the
            // mouse handler.
            TradeAccountManager.UpTop(BrokerAccount);
        }
        private void UpdatePassword(MenuItem menu)
        {
            ModifyPasswordWindow modifyPasswordWindow = new ModifyPasswordWindow(this.GetOwnerWindow());
            // Modal; the local account and the manager receive the new password only when the
            // dialog returns true.
            bool? dialogResult = modifyPasswordWindow.ShowDialog();
            if (dialogResult == true)
            {
                BrokerAccount.Password = modifyPasswordWindow.Password;

                TradeAccountManager.SetAccounPassword(BrokerAccount, modifyPasswordWindow.Password);
            }

        }

        private void RemoveTransactionGroup(MenuItem menu)
        {
            // Passing an empty group name is how the account is taken out of its group.
            TradeAccountManager.SetAccountGroup(BrokerAccount, "");

        }

        private void RemoveAccount(MenuItem menu)
        {
            // Removes the manager's stored instance for this account rather than the bound
            // BrokerAccount object.
            var _account = TradeAccountManager.GetAccount(BrokerAccount);
            if (_account != null)
            {
                TradeAccountManager.Remove(_account);
            }
            // Sent even when the manager had no matching account to remove.
            CbasCenter.SendCbas(4360, FKeyInput.LeftClick, FMouseInput.NONE, new[] { "交易组管理", "所有交易账户", "移除账户" });
        }
        #endregion
    }
}
