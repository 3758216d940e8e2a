/*
 * Wraps CustomAssetControl in a trade custom control, wiring in the account selector, the lock and
 * logged-out overlays, and the panel menu. The number of trade callers at construction, and then
 * every RefreshUI call, decides whether asset subscription runs. The static SyncControlStatus
 * action passes a saved settings change to every live instance's RefreshViewModel.
 */
using Flight.TradeCenter;
using Hevo.Sdk.ModuleModel;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.CustomControls
{
    public class CustomAssetProxyControl : TradeCustomControl, Hevo.Interface.IDiyMenuItemSettable
    {
        protected Grid gridMain = new Grid();
        private CustomAssetControl assertControl;
        private List<Hevo.Interface.DiyMenuItem> menuItems = new List<Hevo.Interface.DiyMenuItem>();
        /// <summary>
        /// Built on first read when empty and rebuilt on every RefreshUI; assigning to it throws.
        /// </summary>
        public List<Hevo.Interface.DiyMenuItem> MenuItems
        {
            get
            {
                if (menuItems.Count == 0)
                {
                    InitMenuItems();
                }
                return menuItems;
            }
            set
            {
                throw new NotImplementedException("不允许set MenuItems");
            }
        }

        public CustomAssetProxyControl()
        {
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            this.SetBackgroundKey(Hevo.UI.BrushKeys.F1);
            this.SetResourceReference(Control.ForegroundProperty, BrushKeys.DataUnchanged);
            this.SetResourceReference(Control.FontSizeProperty, FontKeys.Normal);

            // The same selector is shared by the asset control and the trade-setting menu entry.
            _accountControl = new MultiAccountsControl() { Margin = new Thickness(8, 13, 0, 0) };
            assertControl = new CustomAssetControl(_accountControl);
            // Static subscription, so saving settings in one panel reorders the items in all
            // panels; Dispose removes it.
            SyncControlStatus += this.assertControl.RefreshViewModel;

            gridMain.AddChildFLight(assertControl, 0, 0);

            var unLogined = new Grid();
            var loginZone = GetUnLoginedPanel();
            var gridMain2 = SetLockAndUnloginMantle(gridMain);

            this.Child = gridMain2;

            // Starts asset subscription only when a trader is already logged in; later changes
            // arrive through RefreshUI.
            if (TradeCallerManager.GetTradeCallersCount() > 0)
            {
                loginZone.Visibility = Visibility.Collapsed;
                this.assertControl.StartSubscribeAssetInfo();
            }
            else
            {
                loginZone.Visibility = Visibility.Visible;
                this.assertControl.StopSubscribeAssetInfo();
            }
        }

        /// <summary>
        /// Static multicast delegate holding one RefreshViewModel per live instance.
        /// </summary>
        public static Action SyncControlStatus;

        public override void RefreshUI(bool traderLogined)
        {
            InitMenuItems();
            if (traderLogined)
            {
                this.assertControl.StartSubscribeAssetInfo();
            }
            else
            {
                this.assertControl.StopSubscribeAssetInfo();
            }
        }

        /// <summary>
        /// With no trade callers the list stays empty. The selected account is read when the list
        /// is built, which is why RefreshUI rebuilds it.
        /// </summary>
        private void InitMenuItems()
        { 
            menuItems.Clear();
            if (TradeCallerManager.GetTradeCallersCount() == 0)
                return;
            menuItems.Add(new Hevo.Interface.DiyMenuItem("账户数据设置", false, OpenSettingWindowMouseDown));
            menuItems.Add(new Hevo.Interface.DiyMenuItem("交易设置", false, CustomHelper.DoTradeSetting(this._accountControl.SelectedAccount)));
            menuItems.Add(CustomHelper.CreateMultiAccountMenuItem());
        }

        /// <summary>
        /// Panels refresh only when the dialog was confirmed.
        /// </summary>
        private void OpenSettingWindowMouseDown()
        {
            if(assertControl.OpenConfigWindows())
            {
                SyncControlStatus?.Invoke();
            } 
        }

        /// <summary>
        /// Removes this instance from the static SyncControlStatus and releases the asset control,
        /// so neither keeps it reachable.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (this.assertControl != null)
            {
                SyncControlStatus -= this.assertControl.RefreshViewModel;
                this.assertControl.Release();
            }
        }

        /// <summary>
        /// No extra configuration is stored for this panel.
        /// </summary>
        public override string GetOtherConfig()
        {
            return string.Empty;
        }

        public override void SetOtherConfig(string config)
        {
        }
    }
}
