/*
 * Shows the trade log for the accounts chosen in an account selector at the top of the panel. The
 * log control exists only while a trade caller is available. It is created in the constructor or
 * by RefreshUI on login, and removed and disposed on logout. Account changes are forwarded to the
 * log control, and the context menu offers a clear action only when trade callers exist.
 */
using System.Collections.Generic;
using Hevo.Interface;
using System.Windows;
using System.Windows.Controls;
using Flight.FutureTrader.Controls;
using Hevo.UI;
using Hevo.UI.Controls;

namespace Flight.FutureTrader.CustomControls
{
    /// <summary>
    /// 交易日志自定义页面
    /// </summary>
    public class TradeLogCustom : TradeCustomControl, IDiyMenuItemSettable
    {
        /// <summary>
        /// 右键菜单
        /// </summary>
        public List<DiyMenuItem> MenuItems
        {
            // The list is rebuilt on every read to reflect the current login state, and the setter
            // ignores assignments.
            get
            {
                InitMenuItems();
                return _menuItems;
            }
            set { }
        }

        /// <summary>
        /// 交易日志控件
        /// </summary>
        private TradeLogControl _qryControl;

        private List<DiyMenuItem> _menuItems = new List<DiyMenuItem>();
        private Grid mainGrid = new Grid();

        public TradeLogCustom()
        {
            _accountControl = new MultiAccountsControl
            {
                Height = 40,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(8, 0, 0, 0)
            };
            mainGrid.Children.Add(_accountControl);
            // A null-conditional call in the handler makes account changes harmless while no log
            // control exists.
            _accountControl.SelectorChanged += AccountControl_SelectorChanged;

            if (TradeCenter.TradeCallerManager.GetTradeCallersCount() > 0)
            {
                AddQryControl();
            }

            this.Child = SetLockAndUnloginMantle(mainGrid);
        }

        /// <summary>
        /// 切换账户数据
        /// </summary>
        /// <param name="obj"></param>
        private void AccountControl_SelectorChanged(MultiAccountsControl obj)
        {
            _qryControl?.ChangeAccount(obj.GetSelectedAccounts());
        }

        private void AddQryControl()
        {
            // The log starts with the accounts already selected. Its top margin of 30 leaves room
            // for the 40-high selector laid over it.
            _qryControl = new TradeLogControl(_accountControl.GetSelectedAccounts(), false)
            {
                Margin = new Thickness(0, 30, 0, 0),
                VerticalAlignment = VerticalAlignment.Stretch
            };
            mainGrid.Children.Add(_qryControl);
        }

        public override void Dispose()
        {
            base.Dispose();
            _qryControl?.Dispose();
        }

        public override void RefreshUI(bool traderLogined)
        {
            // Login creates the log control only if none exists, and logout removes and disposes
            // it and nulls the field so the next login builds a fresh one.
            if (traderLogined && _qryControl == null)
            {
                AddQryControl();
            }
            else if (!traderLogined && _qryControl != null)
            {
                mainGrid.Children.Remove(_qryControl);
                _qryControl?.Dispose();
                _qryControl = null;
            }
        }
        private void InitMenuItems()
        {
            _menuItems.Clear();
            // With no trade callers the menu stays empty, so the clear action is not offered.
            if (TradeCenter.TradeCallerManager.GetTradeCallersCount() == 0)
            {
                return;
            }
            var clearTrade = new DiyMenuItem("清除交易记录", false, () =>
             {
                 _qryControl.ClearLog();
             });
            _menuItems.Add(clearTrade);
        }

        public override string GetOtherConfig()
        {
            return string.Empty;
        }

        public override void SetOtherConfig(string config)
        {
        }
    }
}
