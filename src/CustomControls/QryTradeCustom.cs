/*
 * Shows a trade query table below an account selector and a grouping control, and forwards their
 * changes to the table. The table is created when the control loads while trade callers exist, or
 * when RefreshUI reports a login, and it is discarded on logout. Its layout lives in a
 * QueryConfigsManager node named by a widget config key. That key can be restored through
 * SetOtherConfig, is saved as "key,xml" by GetOtherConfig, and is released in Dispose. The context
 * menu offers trade settings and a multi-account item.
 */
using Flight.TradeCenter;
using Flight.TradeCenter.CustomControls;
using Privotec.Interface;
using Privotec.Sdk;
using Privotec.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.CustomControls
{
    public class QryTradeCustom : TradeCustomControl, IDiyMenuItemSettable, IDiyConfig
    {
        private string _widgetConfigKey = string.Empty;

        private string _xmlNodeString = string.Empty;
        /// <summary>
        /// Reading this rebuilds the menu from the current account each time; the setter discards
        /// what it is given.
        /// </summary>
        public List<DiyMenuItem> MenuItems
        {
            get
            {
                InitMenuItems();
                return _menuItems;
            }
            set
            {

            }
        }
        private List<DiyMenuItem> _menuItems = new List<DiyMenuItem>();
        private QryTradeControl _qryControl;

        private Grid mainGrid = new Grid();
        public QryTradeCustom()
        {
            _accountControl = new MultiAccountsControl()
            {
                Height = 40,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(8, 0, 0, 0)
            };
            mainGrid.Children.Add(_accountControl);
            _accountControl.SelectorChanged += AccountControl_SelectorChanged;
            _groupControl = new TableGroupControl
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 8, 12, 0)
            };
            mainGrid.Children.Add(_groupControl);
            // Grouping starts as Detail for the selector's current group.
            _groupControl.InitAccount(_accountControl.SelectedGroup, MultiDataGroupType.Detail, null);
            _groupControl.AccountsGroupChanged += GroupControl_AccountsGroupChanged;
            _groupControl.VarietySelectionChanged += GroupControl_VarietySelectionChanged;
            // The wrapper returned by the base helper, not the grid itself, is shown as the child.
            var content = SetLockAndUnloginMantle(mainGrid);
            base.Child = content;
            Loaded += QryTradeCustom_Loaded;
        }


        private void GroupControl_VarietySelectionChanged(string obj)
        {
            // Null-conditional because the table exists only after login; earlier choices stay on
            // the grouping control and are read when the table is built.
            _qryControl?.SetVariety(obj);

        }

        private void AccountControl_SelectorChanged(MultiAccountsControl obj)
        {
            // Updates the grouping control's items for the new group first, then moves the table
            // to the same group and account.
            _groupControl.UpdateItems(obj.SelectedGroup, null);
            _qryControl?.ChangeAccount(obj.SelectedGroup, obj.SelectedAccount);
        }

        private void GroupControl_AccountsGroupChanged(MultiDataGroupType arg1, Flight.Base.BrokerAccount arg2)
        {
            _qryControl?.SetGroupType(arg1, arg2);

        }

        private void QryTradeCustom_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips creation when RefreshUI has already built the table.
            if (TradeCallerManager.GetTradeCallersCount() > 0 && _qryControl == null)
            {
                AddQryControl();
            }
        }

        private void AddQryControl()
        {
            // Generates a "diy-" plus GUID key only when none was restored, so configuration set
            // by SetOtherConfig beforehand is used by the new table.
            if (string.IsNullOrEmpty(_widgetConfigKey))
                _widgetConfigKey = string.Format("diy-{0}", System.Guid.NewGuid());
            // Offset by 40 from the top, the selector's height, so the two do not overlap.
            _qryControl = new QryTradeControl(_widgetConfigKey, _accountControl.SelectedGroup, _accountControl.SelectedAccount, _groupControl.GroupType, _groupControl)
            {
                Margin = new Thickness(0, 40, 0, 0),

                VerticalAlignment = VerticalAlignment.Stretch
            };

            mainGrid.Children.Add(_qryControl);
        }

        public override void Dispose()
        {
            base.Dispose();
            _qryControl?.Dispose();
            if (!string.IsNullOrEmpty(_widgetConfigKey))
            {
                QueryConfigsManager.Instance.RemoveWidgetNode(_widgetConfigKey, true);
            }
        }

        public override void RefreshUI(bool traderLogined)
        {
            if (traderLogined && _qryControl == null)
            {
                AddQryControl();
            }
            else if (!traderLogined && _qryControl != null)
            {
                // Removes, disposes and clears the table, so a later login creates a fresh one
                // under the same key.
                mainGrid.Children.Remove(_qryControl);
                _qryControl?.Dispose();
                _qryControl = null;
            }
        }

        /// <summary>
        /// 初始化右键菜单。
        /// </summary>
        private void InitMenuItems()
        {
            _menuItems.Clear();
            // Without trade callers the menu stays empty.
            if (TradeCallerManager.GetTradeCallersCount() == 0)
                return;

            var menuTradeSetting =
                new DiyMenuItem("交易设置", false, CustomHelper.DoTradeSetting(_accountControl.SelectedAccount));
            _menuItems.Add(menuTradeSetting);

            _menuItems.Add(CustomHelper.CreateMultiAccountMenuItem());
        }



        /// <summary>
        /// 获取持久化配置字符串。
        /// </summary>
        public override string GetOtherConfig()
        {
            if (string.IsNullOrEmpty(_widgetConfigKey))
                return null;
            // Updates column widths before reading the node, so the returned XML follows that
            // update.
            QueryConfigsManager.Instance.UpdateColumnWidth(_widgetConfigKey);
            string xmlNode = QueryConfigsManager.Instance.GetWidgetNodeXml(_widgetConfigKey);

            if (string.IsNullOrEmpty(xmlNode))
                return null;

            // Returns null when there is no key or no XML, otherwise the key, one comma and the
            // XML.
            return _widgetConfigKey + "," + xmlNode;
        }

        /// <summary>
        /// 根据持久化的字符串，恢复运行时参数。
        /// </summary>
        public override void SetOtherConfig(string config)
        {
            if (string.IsNullOrEmpty(config))
                return;
            var xmlConfig = config.Split(',');

            // Anything other than exactly two parts is ignored, leaving the current key in place.
            if (xmlConfig.Length == 2)
            {
                // A key the manager already lists gets a fresh replacement, so this widget never
                // shares a node with another.
                if (QueryConfigsManager.Instance.DiyWidgtConfigKeys.Contains(xmlConfig[0]))
                {
                    _widgetConfigKey = string.Format("diy-{0}", System.Guid.NewGuid());
                }
                else
                {
                    _widgetConfigKey = xmlConfig[0];
                }
                _xmlNodeString = xmlConfig[1];
                QueryConfigsManager.Instance.AddWidgetNodeFromXml(_widgetConfigKey, _xmlNodeString);
            }
        }
    }
}
