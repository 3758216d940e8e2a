/*
 * Hosts a mouse-order trading panel inside a trade control shell and keeps its quote subscription
 * in step with the selected security. The constructor builds the account selector and hands it to
 * the order control. It then wraps the grid with the unsupported-trade cover and the lock and
 * login mantle. Setting the security, or a refresh after login, runs SetCurrentCodeAsync, which
 * resolves a strategy code, resubscribes quotes under this control's own sub id and passes the
 * code to the order control. Logout and Dispose unsubscribe that id. AssetPositionSettingItem is a
 * bindable item whose widths grow when its text is longer than five characters.
 */
using Flight.Base;
using Flight.FutureTrader.CustomControls;
using Flight.Quote;
using Flight.TradeCenter;
using Hevo.Core;
using Hevo.Interface;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ths.Sdk;

namespace Flight.FutureTrader.CustomControls
{
    class CustomMouseOrderControl : TradeCustomControl, IDiyMenuItemSettable,ISecuritySettable
    {
        protected Grid gridMain = new Grid();
        private MouseOrderControl _mouseOrderControl;
        /// <summary>
        /// Filled lazily by the MenuItems getter and rebuilt on each RefreshUI; it stays empty
        /// while no trade caller is registered.
        /// </summary>
        private List<DiyMenuItem> menuItems = new List<DiyMenuItem>();
        /// <summary>
        /// One quote subscription id per control, taken in the constructor; every subscribe and
        /// unsubscribe in this class uses it, so a resubscribe replaces only this control's own
        /// set.
        /// </summary>
        private int _quoteSubId;

        public List<DiyMenuItem> MenuItems
        {
            get
            {
                // An empty list triggers a rebuild, so while no trade caller exists InitMenuItems
                // runs again on every read and the list stays empty.
                if (menuItems.Count == 0)
                {
                    InitMenuItems();
                }
                return menuItems;
            }
            // The list is read-only to callers: assigning it throws NotImplementedException.
            set { throw new NotImplementedException("不允许set MenuItems"); }
        }


        public CustomMouseOrderControl()
        {
            this._quoteSubId = QuoteManager.Instance.InstanceID;            //默认每个Control分配一个subid，减少订阅和退订的耗时

            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;

            this.SetBackgroundKey(BrushKeys.F1);
            this.SetResourceReference(Control.ForegroundProperty, BrushKeys.DataUnchanged);
            this.SetResourceReference(Control.FontSizeProperty, FontKeys.Normal);           //保留TradeSetting下的下拉框字体大小调整
            
            _accountControl = new MultiAccountsControl()
            {
                Margin = new Thickness(8, 13, 0, 0)
            };

            // The order control shares the account selector whose SelectedAccount the menu reads.
            _mouseOrderControl = new MouseOrderControl(_accountControl);
            gridMain.AddChildFLight(_mouseOrderControl);

            var unloginedPanel = GetUnLoginedPanel();

            var _panel = new Grid();
            _panel.Children.Add(gridMain);
            _panel.Children.Add(GetUnSupportTradePanel());
            // The returned grid layers the lock and not-logged-in covers over the trade panel and
            // becomes the control's only child.
            Grid tradePanel = SetLockAndUnloginMantle(_panel);
            this.Child = tradePanel;

            // The not-logged-in cover starts hidden when at least one trade caller is registered
            // at construction time.
            if (TradeCallerManager.GetTradeCallersCount() > 0)
            {
                unloginedPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                unloginedPanel.Visibility = Visibility.Visible;
            }
        }

        public override void RefreshUI(bool traderLogined)
        {
            InitMenuItems();
            if (traderLogined)
            {
                // Re-applies the current security so quotes are subscribed again after login, and
                // asset info subscription starts alongside it.
                SetCurrentCodeAsync(_security);
                _mouseOrderControl?.StartSubscribeAssetInfo();
            }
            else
            {
                if (QuoteManager.Instance != null)
                {
                    // On logout only the quote subscription is dropped; the current security is
                    // kept for the next login.
                    QuoteManager.Instance.QuoteRequestUnSub(_quoteSubId);
                }
            }
        }
        private void InitMenuItems()
        {
            menuItems.Clear();
            if (TradeCallerManager.GetTradeCallersCount() == 0)
                return;
            // The selected account is read when the item is built, not when it is clicked.
            menuItems.Add(new DiyMenuItem("交易设置", false, CustomHelper.DoMouseOrderSetting(_accountControl.SelectedAccount), null));
            menuItems.Add(CustomHelper.CreateMultiAccountMenuItem());
        }
        protected override void Dispose(bool isDisposing)
        {
            // Releases the order control and then this control's quote subscription;
            // QuoteManager.Instance is null-checked before use.
            base.Dispose(isDisposing);
            if(_mouseOrderControl != null)
            {
                _mouseOrderControl.Dispose();
            }

            if (QuoteManager.Instance != null)
            {
                QuoteManager.Instance.QuoteRequestUnSub(_quoteSubId);
            }
           
        }
        /// <summary>
        /// Custom layout config is delegated entirely to the order control, which the constructor
        /// always creates.
        /// </summary>
        public override string GetOtherConfig()
        {
            return _mouseOrderControl.GetDiyConfig();
        }
        public override void SetOtherConfig(string config)
        {
            _mouseOrderControl.SetDiyConfig(config);
        }

        #region ISecuritySettable
        private Security _security = null;
        public Security security
        {
            get
            {
                return _security;
            }
            set
            {
                // An equal security skips the resubscribe, so assigning the same security twice
                // does no work.
                if (_security == value)
                    return;

                _security = value;
                SetCurrentCodeAsync(_security);
            }
        }
        private void SubQuote(Code_F code)
        {
            // The previous set is dropped first, so a bad code ends with nothing subscribed under
            // this id.
            QuoteManager.Instance.QuoteRequestUnSub(_quoteSubId);

            if (code.IsBad)
                return;

            var subList = new List<Code_F>() { code };
            // For an option, the code's InstrumentId is added so both are requested in the same
            // call.
            if (code.ProductClass == ProductClass.OPTION)
                subList.Add(code.InstrumentId);

            // A TAS code also subscribes its display code with "TAS" removed, e.g. display code
            // ABTAS adds AB.
            if (code.IsTAS())
                subList.Add(code.DisplayCode.Replace("TAS", ""));

            QuoteManager.Instance.QuoteRequestSub(_quoteSubId, subList);                //一次性的订阅(主力/指数/合约/TAS)
        }

        private async Task SetCurrentCodeAsync(Security security)
        {
            // While the strategy code is being resolved, the security property may be set again.
            var strategyCode = await UpdateUnSupportCover(security);
            // A bad strategy code, or a security replaced meanwhile, leaves both the subscription
            // and the shown code unchanged.
            if (strategyCode.IsBad || security != _security)
                return;
            SubQuote(strategyCode);

            _mouseOrderControl.SetCode(strategyCode);
        }

        #endregion//ISecuritySettable
    }

    /// <summary>
    /// Each setter raises PropertyChanged with its own property name so bound views update.
    /// </summary>
    class AssetPositionSettingItem : System.ComponentModel.INotifyPropertyChanged
    {
        public int Id { get; set; }
        private string text;
        public string Text
        {
            get { return text; }
            set
            {
                text = value;  PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Text")); 
            }
        }
        private Visibility itemVis;
        public Visibility ItemVis
        {
            get { return itemVis; }
            set
            {
                itemVis = value;PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ItemVis")); 
            }
        }

        private double wapPanelWidth = 100;
        public double WapPanelWidth
        {
            get { return wapPanelWidth; }
            set
            {
                wapPanelWidth = value;PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("WapPanelWidth")); 
            }
        }

        private double dockPanelWidth;
        public double DockPanelWidth
        {
            get
            {
                return dockPanelWidth;
            }
            set
            {
                dockPanelWidth = value;PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("DockPanelWidth")); 
            }
        }

        private double buttonWidth = 90;
        public double ButtonWidth
        {
            get { return buttonWidth; }
            set
            {
                buttonWidth = value;PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ButtonWidth")); 
            }
        }
        /// <summary>
        /// Text is assigned before IsTwoColumn runs because that method reads its length. A
        /// two-column item uses panel width 205 and button width 185 instead of the defaults of 100
        /// and 90.
        /// </summary>
        public AssetPositionSettingItem(int id,string name,Visibility visibility=Visibility.Visible)
        {
            Id = id;
            Text = name;
            if (IsTwoColumn())
            {
                WapPanelWidth = 205;
                buttonWidth = 185;
            }
            ItemVis = visibility;
        }

        public void SetDockPanelWidth(int width)
        {
            if (IsTwoColumn())
            {
                // A two-column item spans twice the given width, e.g. 120 becomes 240.
                DockPanelWidth = width*2;
            }
            else
            {
                DockPanelWidth = width;
            }
        }

        public bool IsTwoColumn()
        {
            // Only a length over five counts as two columns: six characters gives true, exactly
            // five gives false.
            return Text.Length > 5 ? true : false;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

}
