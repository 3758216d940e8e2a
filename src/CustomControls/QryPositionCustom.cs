/*
 * Hosts the position query table in a layout widget. An account selector sits on top, a group
 * picker set to Detail sits at the top right, and a QryPositionControl below exists only while a
 * trade caller is present. The security link runs both ways. A security set from outside becomes
 * the table's linked symbol, and selecting a position hands its symbol to UpdateParentSecurity. A
 * bottom-bar toggle in the menu shows or hides the table's button bar. The layout is kept in
 * QueryConfigsManager under _widgetConfigKey, restored by SetOtherConfig, saved by GetOtherConfig
 * and removed on Dispose.
 */
using Flight.Base;
using Flight.TradeCenter;
using Hevo.Core;
using Hevo.Interface;
using Hevo.Sdk;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ths.Sdk;

namespace Flight.FutureTrader.CustomControls
{
    public class QryPositionCustom : TradeCustomControl, IDiyMenuItemSettable, ISecuritySettable
    {
        #region Fields

        private Hevo.Core.Security _security;

        private DiyMenuItem menuBottomBtn;

        private QryPositionControl _qryControl;

        /// <summary>
        /// Key of this widget's node in QueryConfigsManager; empty until restored from config or
        /// generated in AddQryControl.
        /// </summary>
        private string _widgetConfigKey = string.Empty;

        private string _xmlNodeString = string.Empty;

        private List<DiyMenuItem> _menuItems = new List<DiyMenuItem>();

        /// <summary>
        /// Stored outside the table, so a table rebuilt after a new login keeps the chosen
        /// bottom-bar state.
        /// </summary>
        private bool visibleBottomBtn = true;

        private Grid mainGrid = new Grid();

        #endregion Fields

        #region Constructors
        public QryPositionCustom()
        {
            // The selector is 40 high at the top; the table's top margin of 40 places it just
            // below.
            _accountControl = new MultiAccountsControl() { Height = 40, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(8, 0, 0, 0) };
            mainGrid.Children.Add(_accountControl);
            _accountControl.SelectorChanged += AccountControl_SelectorChanged;

            _groupControl = new TableGroupControl() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 8, 12, 0) };
            mainGrid.Children.Add(_groupControl);

            _groupControl.InitAccount(_accountControl.SelectedGroup, MultiDataGroupType.Detail, null);
            _groupControl.AccountsGroupChanged += GroupControl_AccountsGroupChanged;
            _groupControl.VarietySelectionChanged += GroupControl_VarietySelectionChanged;

            Grid grid = this.SetLockAndUnloginMantle(mainGrid);
            this.Child = grid;

            this.Loaded += QryPositionCustom_Loaded;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Rebuilt on every read, so the settings entry captures the account selected at that
        /// moment; assignments are ignored.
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
                // An equal security is ignored; a new one starts UpdateCurrentCode without
                // awaiting it.
                if (_security == value) return;
                _security = value;
                this.UpdateCurrentCode(value);
            }
        }
        #endregion Properties

        #region Methods

        private void GroupControl_VarietySelectionChanged(string obj)
        {
            _qryControl?.SetVariety(obj);
        }

        private void AccountControl_SelectorChanged(MultiAccountsControl obj)
        {
            _groupControl.UpdateItems(obj.SelectedGroup);
            _qryControl?.ChangeAccount(obj.SelectedGroup, obj.SelectedAccount);
        }

        private void GroupControl_AccountsGroupChanged(MultiDataGroupType arg1, BrokerAccount arg2)
        {
            _qryControl?.SetGroupType(arg1, arg2);
        }

        private void QryPositionCustom_Loaded(object sender, RoutedEventArgs e)
        {
            // The table is built only when a trade caller exists and none is built yet.
            if (TradeCallerManager.GetTradeCallersCount() > 0 && _qryControl == null)
            {
                this.AddQryControl();
            }
        }

        private void AddQryControl()
        {
            // Reuses the key from SetOtherConfig when it ran before this, or else generates one.
            if (string.IsNullOrEmpty(_widgetConfigKey))
            {
                _widgetConfigKey = $"diy-{Guid.NewGuid()}";
            }
            _qryControl = new QryPositionControl(_widgetConfigKey, _accountControl.SelectedGroup, _accountControl.SelectedAccount, _groupControl.GroupType, _groupControl) { Margin = new Thickness(0, 40, 0, 0), VerticalAlignment = VerticalAlignment.Stretch };
            mainGrid.Children.Add(_qryControl);

            _qryControl.VisibleBtnBar(visibleBottomBtn);
            // Subscribed for each new table and removed again in RefreshUI before that table is
            // disposed.
            _qryControl.PositionSelectionChanged += PositionSelectionChanged;
        }

        private void PositionSelectionChanged(PositionInfo obj)
        {
            // The selected position's symbol becomes a Code_F that is passed to
            // UpdateParentSecurity.
            var code_F = new Code_F(obj.Symbol);
            UpdateParentSecurity(code_F);
        }

        private async Task UpdateCurrentCode(Hevo.Core.Security security)
        {
            // Nothing happens while there is no table; otherwise the symbol is written once
            // GetCode completes.
            if (_qryControl != null)
            {
                var code_F = await this.GetCode(security);
                _qryControl.CurrentLinkSymbol = code_F.InstrumentId;
            }
        }

        /// <summary>
        /// Removes this widget's stored layout node after disposing the table.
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
            // Only the change between logged out and logged in acts; the key survives logout for
            // the next table.
            if (traderLogined && _qryControl == null)
            {
                this.AddQryControl();
            }
            else if (!traderLogined && _qryControl != null)
            {
                mainGrid.Children.Remove(_qryControl);
                // Unsubscribing before disposal leaves the discarded table with no handler
                // pointing back at this widget.
                _qryControl.PositionSelectionChanged -= PositionSelectionChanged;
                _qryControl?.Dispose();
                _qryControl = null;
            }
        }

        private void InitMenuItems()
        {
            _menuItems.Clear();
            if (TradeCallerManager.GetTradeCallersCount() == 0) return;

            DiyMenuItem item = new DiyMenuItem("交易设置", false, CustomHelper.DoTradeSetting(_accountControl.SelectedAccount));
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

        public override string GetOtherConfig()
        {
            if (string.IsNullOrEmpty(_widgetConfigKey))
            {
                return null;
            }

            // Column widths go into the node first, so the XML read next holds them; the result is
            // "key,xml" or null.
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

            // Only a value with exactly two comma-separated parts is applied. For example,
            // "diy-a,<n/>" restores key diy-a with that XML, unless diy-a is already among
            // DiyWidgtConfigKeys, in which case a fresh diy-GUID key gets the XML.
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
