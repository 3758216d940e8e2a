/*
 * Hosts the conditional-order query table in a layout widget, below an account selector and with a
 * group and variety picker at the top right. The table exists only while at least one trade caller
 * is present. It is created on Loaded or on login through RefreshUI, and on logout it is removed
 * and disposed while the selectors stay. Selector events reach the table when it exists, and a
 * security set from outside becomes its linked symbol. Its column layout lives in
 * QueryConfigsManager under _widgetConfigKey: SetOtherConfig restores it, GetOtherConfig saves it
 * and Dispose removes it.
 */
using Flight.Base;
using Flight.TradeCenter;
using Hevo.Interface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Hevo.Sdk;
using Hevo.UI;
using Ths.Sdk;
using Hevo.Core;
using Flight.FutureTrader.MultiTrade;
using Hevo.UI.Controls;

namespace Flight.FutureTrader.CustomControls
{
    public class QryCondOrderCustom : TradeCustomControl, IDiyMenuItemSettable, ISecuritySettable
    {
        #region Fields
        private Hevo.Core.Security _security;

        private QryCondOrderControl _qryControl;

        private DiyMenuItem menuBottomBtn;

        /// <summary>
        /// Key of this widget's node in QueryConfigsManager; it stays empty until SetOtherConfig
        /// restores a key or AddQryControl creates a diy-GUID one.
        /// </summary>
        private string _widgetConfigKey = string.Empty;

        private string _xmlNodeString = string.Empty;

        private List<DiyMenuItem> _menuItems = new List<DiyMenuItem>();

        private Grid mainGrid = new Grid();

        /// <summary>
        /// Kept outside the table, so a table rebuilt after a new login shows the same bottom-bar
        /// state.
        /// </summary>
        private bool visibleBottomBtn = true;
        #endregion Fields

        #region Constructors
        public QryCondOrderCustom()
        {
            // The selector is 40 high and pinned to the top; the table added later has a top
            // margin of 40, so it sits just below.
            _accountControl = new MultiAccountsControl() { Height = 40, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(8, 0, 0, 0) };
            mainGrid.Children.Add(_accountControl);
            _accountControl.SelectorChanged += AccountControl_SelectorChanged;

            _groupControl = new TableGroupControl() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 8, 12, 0) };
            mainGrid.Children.Add(_groupControl);

            // The group type starts as Detail; the table later takes the group control's current
            // GroupType.
            _groupControl.InitAccount(_accountControl.SelectedGroup, MultiDataGroupType.Detail, null);
            _groupControl.AccountsGroupChanged += GroupControl_AccountsGroupChanged;
            _groupControl.VarietySelectionChanged += GroupControl_VarietySelectionChanged;

            Grid grid = this.SetLockAndUnloginMantle(mainGrid);
            this.Child = grid;

            this.Loaded += QryCondOrderCustom_Loaded;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Rebuilt on every read so the entries follow the current trade callers and selected
        /// account; assignments are ignored.
        /// </summary>
        public List<DiyMenuItem> MenuItems
        {
            get { InitMenuItems(); return _menuItems; }
            set { }
        }

        public Hevo.Core.Security security
        {
            get
            {
                return _security;
            }
            set
            {
                // Setting the same security again does nothing; a new one starts UpdateCurrentCode
                // without awaiting it.
                if (_security == value) return;
                _security = value;
                this.UpdateCurrentCode(value);
            }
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
            _groupControl.UpdateItems(obj.SelectedGroup);
            _qryControl?.ChangeAccount(obj.SelectedGroup, obj.SelectedAccount);
        }

        /// <summary>
        /// Uses the key restored by SetOtherConfig if it ran first, or else generates one. A key
        /// set later does not reach a table that is already built.
        /// </summary>
        private void AddQryControl()
        {
            if (string.IsNullOrEmpty(_widgetConfigKey))
            {
                _widgetConfigKey = $"diy-{Guid.NewGuid()}";
            }
            _qryControl = new QryCondOrderControl(_widgetConfigKey, _accountControl.SelectedGroup, _accountControl.SelectedAccount, _groupControl.GroupType, _groupControl) { Margin = new Thickness(0, 40, 0, 0), VerticalAlignment = VerticalAlignment.Stretch };
            mainGrid.Children.Add(_qryControl);

            _qryControl.VisibleBtnBar(visibleBottomBtn);
        }
        /// <summary>
        /// Besides disposing the table, this removes the widget's node from QueryConfigsManager, so
        /// the stored layout goes with the widget.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            _qryControl?.Dispose();
            if (!string.IsNullOrEmpty(_widgetConfigKey))
            {
                QueryConfigsManager.Instance.RemoveWidgetNode(_widgetConfigKey);
            }
        }
        public override void RefreshUI(bool traderLogined)
        {
            // Only a change of state acts: logging in with a table present, or out with none, does
            // nothing. The key is kept on logout, so the next login reuses the same stored layout.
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
            // With no trade caller the menu stays empty.
            if (TradeCallerManager.GetTradeCallersCount() == 0) return;

            DiyMenuItem item = new DiyMenuItem("条件单设置", false, CustomHelper.DoConditionSetting(_accountControl.SelectedAccount));
            _menuItems.Add(item);

            _menuItems.Add(CustomHelper.CreateMultiAccountMenuItem());

            menuBottomBtn = new DiyMenuItem("底部按钮", visibleBottomBtn, HiddenBottomBtn);
            _menuItems.Add(menuBottomBtn);
        }

        void HiddenBottomBtn()
        {
            // Flips the flag, applies it to the table and keeps the menu check mark in step.
            visibleBottomBtn = !visibleBottomBtn;
            _qryControl.VisibleBtnBar(visibleBottomBtn);
            menuBottomBtn.IsChecked = visibleBottomBtn;
        }

        private async Task UpdateCurrentCode(Hevo.Core.Security security)
        {
            // The table is checked before the await; the symbol is written once GetCode completes.
            if (_qryControl != null)
            {
                var code_F = await this.GetCode(security);
                _qryControl.CurrentLinkSymbol = code_F.InstrumentId;
            }
        }
       
        private void QryCondOrderCustom_Loaded(object sender, RoutedEventArgs e)
        {
            if (TradeCallerManager.GetTradeCallersCount() > 0 && _qryControl == null)
            {
                this.AddQryControl();
            }
        }

        /// <summary>
        /// Returns "key,xml" for saving, or null when there is no key or no stored node.
        /// </summary>
        public override string GetOtherConfig()
        {
            if (string.IsNullOrEmpty(_widgetConfigKey))
            {
                return null;
            }

            // Pushes the current column widths into the node first, so the XML read next holds
            // them.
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

            // Only a value that splits into exactly two parts is applied; anything else leaves the
            // widget as it was. For example, "diy-a,<n/>" restores key diy-a with that XML. If
            // diy-a is already among DiyWidgtConfigKeys, a fresh diy-GUID key gets the XML
            // instead, and the node under diy-a is left alone.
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
        #endregion
    }
}
