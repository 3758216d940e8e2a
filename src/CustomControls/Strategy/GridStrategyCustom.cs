/*
 * Hosts the grid-strategy page inside a trading panel and keeps it tied to the panel's current
 * security and login state. The page is built only once a trade caller exists, either in the
 * constructor or later through RefreshUI, and it is torn down again on logout. A security assigned
 * through the property is resolved asynchronously into a Code_F and pushed to the page, and stale
 * results are dropped. While the page reports the running state, the panel blocks its own removal,
 * blocks closing of non-primary windows and freezes security changes in its parent container.
 */
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.Sdk.Extension;
using Flight.TradeCenter.Strategy;

using Hevo.Core;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.Sdk.ModuleModel;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ths.Sdk;

namespace Flight.FutureTrader.CustomControls.Strategy
{
    /// <summary>
    /// 全新网格策略自定义控件
    /// </summary>
    public class GridStrategyCustom : TradeCustomControl, IDiyMenuItemSettable, ISecuritySettable
    {
        /// <summary>
        /// 右键菜单
        /// </summary>
        public List<DiyMenuItem> MenuItems
        {
            // The list is rebuilt on every read, so callers always get fresh items, and the setter
            // ignores assignments.
            get
            {
                InitMenuItems();
                return _menuItems;
            }
            set { }
        }

        /// <summary>
        /// 当前交易品种
        /// </summary>
        public Hevo.Core.Security security
        {
            get { return _security; }
            set
            {
                // Reassigning the same security does nothing, so no redundant lookup is started.
                if (_security == value)
                    return;

                _security = value;
                // Not awaited; the page code is applied when the lookup finishes, unless a later
                // assignment has replaced the security meanwhile.
                SetCurrentCodeAsync(_security);
            }
        }

        /// <summary>
        /// 网格策略当前交易品种
        /// </summary>
        private Code_F _currentCode = Code_F._badValue;

        /// <summary>
        /// 网格策略详情交易品种
        /// </summary>
        private Hevo.Core.Security _security;

        /// <summary>
        /// 交易策略容器
        /// </summary>
        private Grid _gridMain;

        /// <summary>
        /// 网格策略页面
        /// </summary>
        private GridStrategyPage _strategyPage;

        /// <summary>
        /// 不支持交易品种遮罩
        /// </summary>
        private Border _disableBorder = new Border() { Visibility = Visibility.Collapsed };

        private List<DiyMenuItem> _menuItems = new List<DiyMenuItem>();

        public GridStrategyCustom()
        {
            _accountControl = new MultiAccountsControl
            {
                Margin = new Thickness(8, 0, 0, 0),
                Height = 40
            };

            _gridMain = new Grid();
            _gridMain.SetBackgroundKey(BrushKeys.F1);

            // The mask starts collapsed and is collapsed again by AddContentControl and by
            // RefreshUI on logout.
            CreateMatte(_disableBorder, null, "模拟交易已支持，实盘即将上线");
            _gridMain.Children.Add(_disableBorder);

            // With no trade caller yet, the page is left out here and is added later by
            // RefreshUI(true).
            if (TradeCenter.TradeCallerManager.GetTradeCallersCount() > 0)
            {
                AddContentControl(_gridMain);
            }

            // The layers nest from the inside out: the strategy grid with the logged-out panel,
            // then that grid with the trade-lock panel on top.
            Grid _gridTemp = new Grid();
            _gridTemp.Children.Add(_gridMain);
            _gridTemp.Children.Add(GetUnLoginedPanel());

            this.SetLockGridEffect(_gridMain, _gridTemp);

            Grid _gridTemp2 = new Grid();
            _gridTemp2.Children.Add(_gridTemp);
            _gridTemp2.Children.Add(GetTradeLockPanel());

            this.Child = _gridTemp2;
        }

        private void AddContentControl(Grid grid)
        {
            _strategyPage = new GridStrategyPage(_accountControl);
            // Passes the current _security, so the result is applied to this new page unless the
            // security changes while the lookup is pending.
            SetCurrentCodeAsync(security);
            grid.Children.Add(_strategyPage);
            grid.Children.Add(GetUnSupportTradePanel());

            _strategyPage.StrategyStateChanged += StrategyPage_StrategyStateChanged;
            _strategyPage.LayoutChanged += StrategyPage_LayoutChanged;
            _disableBorder.Visibility = Visibility.Collapsed;
        }

        private void StrategyPage_LayoutChanged(double height)
        {
            CustomHelper.SetContainerSize(this, 0, height);
        }

        private void ParentContainer_Removing(object sender, CancelEventArgs e)
        {
            // Removal of the container is vetoed only while the page reports the running state,
            // and the user is told why.
            if (_strategyPage != null && _strategyPage.StrategyState == StrategyState.Runing)
            {
                MessageShow.ShowTip("网格策略正在运行，请先停止网格策略", this.GetOwnerWindow());
                e.Cancel = true;
            }
        }

        private void GridStrategyCustom_WindowBeforeClosing(object sender, CancelEventArgs e)
        {
            var window = sender as LayoutWindow;
            if (window == null)
                return;
            // This handler is attached only while the strategy runs, so any non-primary window
            // hosting the panel refuses to close during a run, while the primary window is left
            // alone.
            if (window.IsPrimary == false)
            {
                e.Cancel = true;
                MessageShow.ShowTip("网格策略正在运行，请先停止网格策略", this.GetOwnerWindow());
            }
        }

        private void StrategyPage_StrategyStateChanged(StrategyState obj)
        {
            // Subscribing on the running state and unsubscribing on any other state keeps the
            // close and remove vetoes active only during a run.
            if (obj == StrategyState.Runing)
            {
                GetParentContainer().Removing += ParentContainer_Removing;
                this.GetOwnerWindow().WindowBeforeClosing += GridStrategyCustom_WindowBeforeClosing;
            }
            else
            {
                GetParentContainer().Removing -= ParentContainer_Removing;
                this.GetOwnerWindow().WindowBeforeClosing -= GridStrategyCustom_WindowBeforeClosing;
            }

            // Security switching in the parent container is disabled for exactly as long as the
            // strategy runs.
            LockSecurity(obj == StrategyState.Runing);
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            // The page handlers are removed before it is disposed, so a late state or layout event
            // cannot reach this disposed control.
            if (_strategyPage != null)
            {
                _strategyPage.StrategyStateChanged -= StrategyPage_StrategyStateChanged;
                _strategyPage.LayoutChanged -= StrategyPage_LayoutChanged;
                _strategyPage.Dispose();
            }
            if(_accountControl!=null)
            {
                _accountControl.Dispose();
            }
        }

        /// <summary>
        /// 设置策略代码
        /// </summary>
        /// <param name="security">交易品种</param>
        private async Task SetCurrentCodeAsync(Hevo.Core.Security security)
        {
            // UpdateUnSupportCover turns the security into a Code_F. Because other assignments can
            // happen during the await, the result is compared against the latest _security before
            // use. For example, if A is assigned and then B, a late result for A is discarded.
            Code_F code = await UpdateUnSupportCover(security);
            if (_security != security)
                return;

            _currentCode = code;

            // The code is still cached when no page exists, so a page built later can be given it.
            if (_strategyPage != null)
                _strategyPage.Code = code;
        }

        /// <summary>
        /// 根据用户登录状态刷新遮罩和控件
        /// </summary>
        /// <param name="traderLogined"></param>
        public override void RefreshUI(bool traderLogined)
        {
            // Logging in builds the page only once, and logging out disposes it and nulls the
            // field so the next login builds a new one.
            if (traderLogined && _strategyPage == null)
            {
                AddContentControl(_gridMain);
            }
            else if (!traderLogined)
            {
                if (_strategyPage != null)
                {
                    if (_gridMain != null)
                    {
                        _gridMain.Children.Remove(_strategyPage);
                        _gridMain.Children.Remove(GetUnSupportTradePanel());
                    }
                    _strategyPage?.Dispose();
                    _strategyPage = null;
                }
                _disableBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 初始化右键菜单
        /// </summary>
        private void InitMenuItems()
        {
            _menuItems.Clear();

            var settingMenu = new DiyMenuItem("网格策略设置", false, GridStrategySetting);
            _menuItems.Add(settingMenu);
        }

        /// <summary>
        /// 网格策略设置
        /// </summary>
        private void GridStrategySetting()
        {
            // Sends a tracking event for the settings click before the dialog opens.
            CbasCenter.SendCbas(260, FKeyInput.KeyClick, FMouseInput.Left, "自定义", "策略", "网格策略", "设置");
            GridStrategySettingWindow settingWindow = new GridStrategySettingWindow();
            settingWindow.Owner = this.GetOwnerWindow();
            // Shown as a modal dialog, so this call blocks until the settings window closes.
            settingWindow.ShowDialog();
        }

        internal void LockSecurity(bool isLock)
        {
            // Inverted on purpose: locking the security means it can no longer be changed.
            GetParentContainer().IsSecurityChangeable = !isLock;
        }

        /// <summary>
        /// The control has no extra configuration, so it saves an empty string and ignores anything
        /// it is given.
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
