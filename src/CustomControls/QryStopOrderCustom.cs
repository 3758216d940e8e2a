/*
 * Shows a stop-order query table below an account selector and a grouping control, and passes
 * selector, grouping and variety changes on to the table. The table is built only while trade
 * callers exist: when the control loads, or when RefreshUI reports a login. It is removed and
 * disposed on logout. A widget config key links the table to a node held by QueryConfigsManager.
 * SetOtherConfig can set that key before the table exists, GetOtherConfig saves it as "key,xml",
 * and Dispose removes the node.
 */
using Flight.Base.ViewModel;
using Flight.Sdk.Biz;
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
    public class QryStopOrderCustom : TradeCustomControl, IDiyMenuItemSettable, IDiyConfig
    {
        private string _widgetConfigKey = string.Empty;

        private string _xmlNodeString = string.Empty;
        /// <summary>
        /// The getter rebuilds the list on every read, so the menu uses the account selected at
        /// that moment; assignments through the setter are ignored.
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
        private QryStopOrderControl _qryControl;

        private Grid mainGrid = new Grid();
        public QryStopOrderCustom()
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
            _groupControl.InitAccount(_accountControl.SelectedGroup, MultiDataGroupType.Detail, null);
            _groupControl.AccountsGroupChanged += GroupControl_AccountsGroupChanged;
            _groupControl.VarietySelectionChanged += GroupControl_VarietySelectionChanged;
            // The base helper wraps the grid, and that wrapper, not the grid, becomes the visible
            // child.
            var content = SetLockAndUnloginMantle(mainGrid);
            base.Child = content;
            Loaded += QryStopOrderCustom_Loaded;
        }

        /// <summary>
        /// The table is absent until login, so changes before then reach only the selector and
        /// grouping control; a new table reads their current state in AddQryControl.
        /// </summary>
        private void GroupControl_VarietySelectionChanged(string obj)
        {
            _qryControl?.SetVariety(obj);
        }

        private void GroupControl_AccountsGroupChanged(MultiDataGroupType arg1, Flight.Base.BrokerAccount arg2)
        {
            _qryControl?.SetGroupType(arg1, arg2);
        }

        private void AccountControl_SelectorChanged(MultiAccountsControl obj)
        {
            // The grouping control is switched to the new group before the table, so both show the
            // same group.
            _groupControl.UpdateItems(obj.SelectedGroup, null);
            _qryControl?.ChangeAccount(obj.SelectedGroup, obj.SelectedAccount);
        }

        private void QryStopOrderCustom_Loaded(object sender, RoutedEventArgs e)
        {
            // The null check stops a table already built by RefreshUI from being added twice.
            if (TradeCallerManager.GetTradeCallersCount() > 0 && _qryControl == null)
            {
                AddQryControl();
            }
        }

        private void AddQryControl()
        {
            // A key restored by SetOtherConfig is kept and only an empty key gets a new "diy-"
            // plus GUID value, so SetOtherConfig must run first for a saved layout to apply.
            if (string.IsNullOrEmpty(_widgetConfigKey))
                _widgetConfigKey = string.Format("diy-{0}", System.Guid.NewGuid());
            // The top margin of 40 equals the selector's height, so the table starts just below
            // it.
            _qryControl = new QryStopOrderControl(_widgetConfigKey, _accountControl.SelectedGroup, _accountControl.SelectedAccount, _groupControl.GroupType, _groupControl)
            {
                Margin = new Thickness(0, 40, 0, 0),

                VerticalAlignment = VerticalAlignment.Stretch
            };

            mainGrid.Children.Add(_qryControl);
            // Reapplies the stored bar visibility, so a table rebuilt after re-login keeps the
            // choice made in the menu.
            _qryControl.VisibleBtnBar(visibleBottomBtn);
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
                // The table leaves the grid before it is disposed, and the field is cleared so the
                // next login builds a fresh one.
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
            if (TradeCallerManager.GetTradeCallersCount() == 0)
                return;

            var menuTradeSetting =
                new DiyMenuItem("损盈单设置", false, CustomHelper.DoStopOrderSetting(_accountControl.SelectedAccount));
            _menuItems.Add(menuTradeSetting);

            _menuItems.Add(CustomHelper.CreateMultiAccountMenuItem());

            // Kept in a field so HiddenBottomBtn can update its check mark.
            menuBottomBtn = new DiyMenuItem("底部按钮", visibleBottomBtn, HiddenBottomBtn);
            _menuItems.Add(menuBottomBtn);
        }

        private bool visibleBottomBtn = true;
        private DiyMenuItem menuBottomBtn;
        private void HiddenBottomBtn()
        {
            // Flips the flag, applies it to the table and mirrors it on the menu item; for
            // example, a visible bar becomes hidden and its item unchecked.
            visibleBottomBtn = !visibleBottomBtn;
            _qryControl.VisibleBtnBar(visibleBottomBtn);
            menuBottomBtn.IsChecked = visibleBottomBtn;
        }
        /// <summary>
        /// 获取持久化配置字符串。
        /// </summary>
        public override string GetOtherConfig()
        {
            if (string.IsNullOrEmpty(_widgetConfigKey))
                return null;
            // Column widths are updated before the XML is read, so the saved text includes that
            // update.
            QueryConfigsManager.Instance.UpdateColumnWidth(_widgetConfigKey);
            string xmlNode = QueryConfigsManager.Instance.GetWidgetNodeXml(_widgetConfigKey);

            if (string.IsNullOrEmpty(xmlNode))
                return null;

            return _widgetConfigKey + "," + xmlNode;
        }

        /// <summary>
        /// 根据持久化的字符串，恢复运行时参数。
        /// </summary>
        public override void SetOtherConfig(string config)
        {
            if (string.IsNullOrEmpty(config))
                return;
            // Only a split into exactly two parts is restored; any other result leaves the key and
            // the manager unchanged.
            var xmlConfig = config.Split(',');

            if (xmlConfig.Length == 2)
            {
                // A key the manager already holds is replaced with a new one, so the restored XML
                // goes to a node no other widget uses.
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
