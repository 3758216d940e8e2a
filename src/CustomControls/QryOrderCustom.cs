/*
 * Hosts the order query table in a layout widget with the same layout as the other query widgets.
 * An account selector sits on top, a group picker set to the Collection group type sits at the top
 * right, and a QryOrderControl below exists only while a trade caller is present. Selector events
 * reach the table when it exists. Its layout is kept in QueryConfigsManager under
 * _widgetConfigKey, restored by SetOtherConfig, saved by GetOtherConfig and removed on Dispose.
 * This widget has no security linking and no bottom-bar toggle.
 */
using Flight.Base;
using Flight.TradeCenter;
using Hevo.Core;
using Hevo.Interface;
using Hevo.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Flight.FutureTrader.CustomControls
{
    public class QryOrderCustom : TradeCustomControl, IDiyMenuItemSettable
    {
        #region Fields
        private QryOrderControl _qryControl;

        /// <summary>
        /// Key of this widget's node in QueryConfigsManager; empty until restored from config or
        /// generated when the table is first built.
        /// </summary>
        private string _widgetConfigKey = string.Empty;

        private string _xmlNodeString = string.Empty;

        private List<DiyMenuItem> _menuItems = new List<DiyMenuItem>();

        private Grid mainGrid = new Grid();
        #endregion Fields

        #region Constructors
        public QryOrderCustom()
        {
            _accountControl = new MultiAccountsControl() { Height = 40, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(8, 0, 0, 0) };
            mainGrid.Children.Add(_accountControl);
            _accountControl.SelectorChanged += AccountControl_SelectorChanged;

            _groupControl = new TableGroupControl() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 8, 12, 0) };
            mainGrid.Children.Add(_groupControl);

            // Collection is the starting group type; the table later reads the group control's
            // current GroupType.
            _groupControl.InitAccount(_accountControl.SelectedGroup, MultiDataGroupType.Collection, null);
            _groupControl.AccountsGroupChanged += GroupControl_AccountsGroupChanged;
            _groupControl.VarietySelectionChanged += GroupControl_VarietySelectionChanged;

            Grid grid = this.SetLockAndUnloginMantle(mainGrid);
            this.Child = grid;

            this.Loaded += QryOrderCustom_Loaded;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Rebuilt on every read; assignments are ignored.
        /// </summary>
        public List<DiyMenuItem> MenuItems
        {
            get { InitMenuItems(); return _menuItems; }
            set { }
        }
        #endregion

        #region Methods

        private void GroupControl_VarietySelectionChanged(string obj)
        {
            _qryControl?.SetVariety(obj);
        }

        private void GroupControl_AccountsGroupChanged(MultiDataGroupType arg1, BrokerAccount arg2)
        {
            _qryControl?.SetGroupType(arg1, arg2);
        }

        private void AccountControl_SelectorChanged(MultiAccountsControl obj)
        {
            // Refills the group picker for the new group before the table switches accounts.
            _groupControl.UpdateItems(obj.SelectedGroup);
            _qryControl?.ChangeAccount(obj.SelectedGroup, obj.SelectedAccount);
        }

        private void QryOrderCustom_Loaded(object sender, RoutedEventArgs e)
        {
            // A widget loaded before any trader has logged in stays without a table until
            // RefreshUI reports a login.
            if (TradeCallerManager.GetTradeCallersCount() > 0 && _qryControl == null)
            {
                this.AddQryControl();
            }
        }

        private void AddQryControl()
        {
            // A key restored by SetOtherConfig before this point is reused, so the table binds to
            // the saved layout.
            if (string.IsNullOrEmpty(_widgetConfigKey))
            {
                _widgetConfigKey = $"diy-{Guid.NewGuid()}";
            }
            _qryControl = new QryOrderControl(_widgetConfigKey, _accountControl.SelectedGroup, _accountControl.SelectedAccount, _groupControl.GroupType, _groupControl) { Margin = new Thickness(0, 40, 0, 0), VerticalAlignment = VerticalAlignment.Stretch };
            mainGrid.Children.Add(_qryControl);
        }

        public override void Dispose()
        {
            base.Dispose();
            _qryControl?.Dispose();
            // Removes the widget's stored layout node along with the table.
            if (!string.IsNullOrEmpty(_widgetConfigKey))
            {
                QueryConfigsManager.Instance.RemoveWidgetNode(_widgetConfigKey);
            }
        }
        public override void RefreshUI(bool traderLogined)
        {
            // Only the change from logged out to logged in, or back, does anything; the key
            // survives logout so the next table gets the same layout.
            if (traderLogined && _qryControl == null)
            {
                this.AddQryControl();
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
            if (TradeCallerManager.GetTradeCallersCount() == 0) return;

            // The settings entry captures the account selected when the menu is built.
            DiyMenuItem item = new DiyMenuItem("交易设置", false, CustomHelper.DoTradeSetting(_accountControl.SelectedAccount));
            _menuItems.Add(item);
            _menuItems.Add(CustomHelper.CreateMultiAccountMenuItem());
        }

        public override string GetOtherConfig()
        {
            if (string.IsNullOrEmpty(_widgetConfigKey))
            {
                return null;
            }

            // Column widths are written into the node before its XML is read, so the saved text
            // holds the current widths.
            QueryConfigsManager.Instance.UpdateColumnWidth(_widgetConfigKey);
            string dataConfig = QueryConfigsManager.Instance.GetWidgetNodeXml(_widgetConfigKey);
            if (string.IsNullOrEmpty(dataConfig))
            {
                return null;
            }

            return _widgetConfigKey + "," + dataConfig;
        }

        public override void SetOtherConfig(string config)
        {
            if (string.IsNullOrEmpty(config))
            {
                return;
            }

            // Only a value that splits into exactly two parts is applied. A key already among
            // DiyWidgtConfigKeys is replaced by a fresh diy-GUID key holding the same XML, which
            // leaves the existing node alone.
            string[] np = config.Split(',');
            if (np.Length == 2)
            {
                if (QueryConfigsManager.Instance.DiyWidgtConfigKeys.Contains(np[0]))
                {
                    _widgetConfigKey = $"diy-{Guid.NewGuid()}";
                }
                else
                {
                    _widgetConfigKey = np[0];
                }
                _xmlNodeString = np[1];
                QueryConfigsManager.Instance.AddWidgetNodeFromXml(_widgetConfigKey, _xmlNodeString);
            }
        }
        #endregion Methods
    }
}
