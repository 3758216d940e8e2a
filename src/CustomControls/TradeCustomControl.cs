/*
 * Provides a base for trade widgets that stack shared overlays over a subclass's content: a
 * not-logged-in cover, a trade-lock cover, an unsupported-contract cover and an account-analysis
 * skeleton. The constructor builds these borders and subscribes to static trade managers. Their
 * events toggle the covers through the dispatcher and, on login, call RefreshUI and reapply the
 * last saved account or group. Subclasses pass their grid to SetLockAndUnloginMantle, which layers
 * the covers and ties blur effects to their visibility. GetConfig and SetConfig persist the
 * selection as a prefix joined to the subclass's own settings by "&&&", and Dispose detaches the
 * static handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using Flight.Base;
using Flight.FutureTrader.MultiTrade;
using Flight.Sdk;
using Flight.TradeCenter;
using Privotec.CompositeControl;
using Privotec.Interface;
using Privotec.Sdk;
using Privotec.UI;
using Privotec.UI.Controls;
using Privotec.UI.Theme;
using Privotec.Util;
using Ths.Sdk;
using Privotec.Core;
using System.Windows.Documents;
using Flight.FutureTrader.Controls;
using static Privotec.UI.FontKeys;

namespace Flight.FutureTrader.CustomControls
{
    /// <summary>
    /// Subclasses supply RefreshUI, GetOtherConfig and SetOtherConfig. They must set
    /// _accountControl, and optionally _groupControl, before Loaded fires so the selector event can
    /// be hooked.
    /// </summary>
    public abstract class TradeCustomControl : Border, IDisposable, INewThemeColorChangedInterface, IDiyConfig, ITradeAccountContainer
    {
        #region 成员变量

        /// <summary>
        /// Invoked only with true, on the dispatcher, from SetLastSelectControl after a login, just
        /// before the saved selection is pushed back into the account selector.
        /// </summary>
        public abstract void RefreshUI(bool traderLogined);

        /// <summary>
        /// Selection read from saved config by SetConfig. It is reapplied after login, and
        /// GetConfig writes it back unchanged while the not-logged-in cover is visible, so saving
        /// before a login keeps it.
        /// </summary>
        private BrokerAccount _lastSelectAccount;

        private TradeGroup _lastSelectGroup;

        /// <summary>
        /// Raw text found after "&amp;&amp;|" in the saved selection part. GetConfig writes it back
        /// only when a saved group is reused.
        /// </summary>
        private string _lastTableQryType;

        //还没有登录的笼罩
        private Border borderUnLogined = new Border();
        //交易锁
        private Border borderTradeLock = new Border();
        //不支持交易的合约
        private Border borderUnSupportTrade = new Border();
        //账号分析骨架屏
        private Border borderAccountAnalyze;

        /// <summary>
        /// Loaded can fire again each time the control re-enters the visual tree; this flag keeps
        /// SelectorChanged from being subscribed more than once.
        /// </summary>
        private bool _isLoaded = false;

        protected MultiAccountsControl _accountControl;

        protected TableGroupControl _groupControl;

        #endregion

        #region 构造函数

        protected TradeCustomControl()
        {
            // Shares the application's resource dictionary so the brush and font keys set on the
            // overlays resolve. The panels are built before any handler is attached, so the
            // borders exist when the first manager event arrives.
            Resources = Application.Current.Resources;
            InitUnLoginedPanel();
            InitUnSupportPanel();
            InitTradeLockPanel();
            InitAccountAnalyzePanel();
            // The static manager subscriptions below keep this control reachable from those
            // managers until Dispose(bool) removes them.
            Loaded += OnCustomLoaded;
            //监听跟单交易账户切换
            TradeCallerManager.TraderChanged += Trader_TraderChanged;
            //添加交易锁监听
            TradeLockManager.LockTrade += LockTrade;
            TradeLockManager.UnlockTrade += UnLockTrade;
            AccountAnalyzeManager.Instance.IsProcessingChanged += OnProcessingChanged;
        }

        private void OnCustomLoaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;
            if (_accountControl != null)
            {
                // Each account or group change in the selector is forwarded to the hosting
                // container through UpdateParentTradeAccount.
                _accountControl.SelectorChanged += AccountControl_SelectorChanged;
            }
        }

        /// <summary>
        /// Walks exactly three levels up: this control's parent, that parent's TabControl, and the
        /// TabControl's DiyWidgetContainer. Any other layout yields null, which callers treat as
        /// having no container.
        /// </summary>
        protected DiyWidgetContainer GetParentContainer()
        {
            if (this.Parent is FrameworkElement parent && parent.Parent is TabControl tabControl
                && tabControl.Parent is DiyWidgetContainer diyParent)
            {
                return diyParent;
            }

            return null;
        }

        private void AccountControl_SelectorChanged(MultiAccountsControl obj)
        {
            UpdateParentTradeAccount(obj.SelectedAccount, obj.SelectedGroup);
        }

        public void SetTradeAccount(BrokerAccount account, string tradeGroupID)
        {
            // When no group has that ID, for example when a plain account is chosen, group is null
            // and the selector receives only the account.
            TradeGroup group = TradeGroupManager.Groups.Find(x => x.GroupID == tradeGroupID);
            _accountControl?.SetSelectGroupOrAccount(group, account);
        }

        #endregion

        #region 标准出入库

        //锁定标准窗口
        public void SetLockGridEffect(UIElement gridMain, UIElement gridUnLogined)
        {
            // Applies the starting blur for whichever cover is already visible, because the change
            // handlers attached below fire only on later changes. The unlogined cover blurs the
            // main grid, and the lock cover blurs the inner grid holding content, skeleton and
            // unlogined cover.
            if (borderUnLogined.Visibility == Visibility.Visible)
            {
                gridMain.Effect = new BlurEffect { Radius = 10 };
            }
            if (borderTradeLock.Visibility == Visibility.Visible)
            {
                gridUnLogined.Effect = new BlurEffect { Radius = 10 };
            }

            // The element to blur travels in Tag, so each change handler finds its target from the
            // sender alone.
            borderTradeLock.Tag = gridUnLogined;
            DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(TradeCustomControl))
               .AddValueChanged(borderTradeLock, OnBorderTradeLockVisibilityChanged);

            borderUnLogined.Tag = gridMain;
            DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(TradeCustomControl))
               .AddValueChanged(borderUnLogined, OnBorderUnLoginedVisibilityChanged);
        }

        /// <summary>
        /// The blur follows the lock cover: Collapsed removes the effect, while Visible or Hidden
        /// applies a radius-10 blur to the element in Tag. With no Tag set, nothing happens.
        /// </summary>
        private void OnBorderTradeLockVisibilityChanged(object sender, EventArgs e)
        {
            Border border = sender as Border;
            UIElement element = border.Tag as UIElement;
            if (element == null)
            {
                return;
            }

            if (border.Visibility == Visibility.Collapsed)
            {
                element.Effect = null;
            }
            else
            {
                element.Effect = new BlurEffect { Radius = 10 };
            }
        }

        /// <summary>
        /// Same rule as the lock handler, applied to the main grid held in the not-logged-in
        /// cover's Tag.
        /// </summary>
        private void OnBorderUnLoginedVisibilityChanged(object sender, EventArgs e)
        {
            Border border = sender as Border;
            UIElement element = border.Tag as UIElement;
            if (element == null)
            {
                return;
            }

            if (border.Visibility == Visibility.Collapsed)
            {
                element.Effect = null;
            }
            else
            {
                element.Effect = new BlurEffect { Radius = 10 };
            }
        }

        #endregion

        #region 没有登录界面

        private void InitUnLoginedPanel()
        {
            Controls.OkButton btnLogin = new Controls.OkButton()
            {
                IsDefault = false,
                Height = 32,
                Width = 108,
                Padding = new Thickness(0),
                Margin = new Thickness(0, -20, 0, 20),
                Content = "登录交易账号",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            StackPanel panel = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            panel.Children.Add(btnLogin);

            // The multi-account button is added only when multi-account data exists at
            // construction; accounts added later do not add it.
            if (TradeAccountManager.GetAccounts("", null, true).Count > 0)
            {
                Button btnMultiLogin = new Button()
                {
                    IsDefault = false,
                    Height = 32,
                    Width = 108,
                    Padding = new Thickness(0),
                    Content = "解锁多账户交易",
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                panel.Children.Add(btnMultiLogin);

                btnMultiLogin.Click += BtnMultiLogin_Click;
            }

            // CreateMatte sets the tinted background. The child it assigns is replaced by the
            // panel a few lines below.
            CreateMatte(borderUnLogined, panel, "", BrushKeys.F1);

            btnLogin.Click += (sender, e) =>
            {
                // The login button acts only for the futures product type; for any other type the
                // click does nothing.
                if (API.ApiController.Instance.productType == API.ProductType.Futures)
                {
                    FutureHelper.ShowFuturesMainWindow(API.StartType.AccountSync);
                }
            };

            borderUnLogined.Child = panel;

            // Starts hidden when any trade caller is already registered; later changes arrive
            // through Trader_TraderChanged.
            if (TradeCallerManager.GetTradeCallersCount() > 0)
            {
                borderUnLogined.Visibility = Visibility.Collapsed;
            }
        }

        private void BtnMultiLogin_Click(object sender, RoutedEventArgs e)
        {
            // Runs inside the guest verification callback. With no multi-account data, the user is
            // asked to add accounts; confirming activates an open account window or else opens a
            // modal one. Otherwise, once the first-login check passes, every stored account goes
            // to the logging-in dialog.
            VerificationHelper.VerificationGuest(() =>
            {
                if (TradeAccountManager.GetAccounts("", null, true).Count == 0)
                {
                    if (!MessageShow.ShowWarn("当前账户不存在多账号数据", "添加账户", "取消", "提示",
                        Application.Current.MainWindow, null, MessageBoxButtonType.KeepGoWithNoTipImage))
                    {
                        return;
                    }

                    MultiAccountWindow multiAccountWindow = AppManager.GetInstance().GetOpenedWin<MultiAccountWindow>();
                    if (multiAccountWindow != null)
                    {
                        multiAccountWindow.Activate();
                        return;
                    }

                    multiAccountWindow = new MultiAccountWindow();
                    multiAccountWindow.ShowDialog();

                    return;
                }

                if (TradeLockManager.FirstLoginVerification())
                {
                    List<BrokerAccount> selectedAccounts = TradeAccountManager.GetAccounts("", null, true).Select(o => o.BrokerAccount).ToList(); //将pro多账户列表全部登录
                    if (selectedAccounts == null || selectedAccounts.Count == 0)
                    {
                        return;
                    }

                    MultiLoggingInWindow multiLoggingInWindow = new MultiLoggingInWindow(selectedAccounts);
                    multiLoggingInWindow.ShowDialog();
                }
            });
        }

        #endregion

        #region 交易锁页面

        private void InitTradeLockPanel()
        {
            Controls.OkButton button = new Controls.OkButton()
            {
                IsDefault = false,
                Height = 32,
                Width = 108,
                Padding = new Thickness(0),
                Content = "解锁交易账户",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            CreateMatte(borderTradeLock, button, "", BrushKeys.F1);
            button.Click += Button_Click;
            borderTradeLock.Child = button;

            //如果上一次关闭交易系统的时候为交易锁定状态那么显示交易锁.
            if (TradeLockManager.IsLock)
            {
                // The lock cover's first state mirrors TradeLockManager.IsLock; afterwards
                // LockTrade and UnLockTrade drive it.
                borderTradeLock.Visibility = Visibility.Visible;
            }
            else
            {
                borderTradeLock.Visibility = Visibility.Collapsed;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            TradeLockManager.OpenLockWindow();
        }

        protected UIElement GetTradeLockPanel()
        {
            return borderTradeLock;
        }

        #endregion

        #region 未登录界面

        protected UIElement GetUnLoginedPanel()
        {
            return borderUnLogined;
        }

        #endregion

        #region 不支持交易界面

        protected UIElement GetUnSupportTradePanel()
        {
            return borderUnSupportTrade;
        }

        private void InitUnSupportPanel()
        {
            // Holds a concrete brush rather than a resource key, so HandleThemeColorChanged has to
            // recreate it when the theme changes.
            borderUnSupportTrade.Background = SolidColorBrushes.MakeOpacityBrush(BrushKeys.L1, 0.7);

            TextBlock textBlock = new TextBlock
            {
                Text = "当前合约不支持下单",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            textBlock.SetResourceReference(Control.FontSizeProperty, FontKeys.Bigger);
            textBlock.SetForegroundKey(BrushKeys.C2);

            borderUnSupportTrade.Child = textBlock;
        }

        //更新界面显示
        public async Task<Code_F> UpdateUnSupportCover(Security security)
        {
            // A null security returns an empty code and leaves the cover as it was.
            if (security == null)
            {
                return new Code_F("");
            }

            // The cover is hidden first and shown again only when a check below fails, so an
            // orderable contract with a good code clears any earlier cover.
            borderUnSupportTrade.Visibility = Visibility.Collapsed;
            // Any one of three checks marks the contract as unorderable: a forbidden futures
            // order, an order option when option trading is unsupported, or an arbitrage market.
            if (security.IsForbidFutOrder(out Security futSecurity)
                | (futSecurity.Market.IsProOrderOption() && !TradeHelper.SupportOption())
                | futSecurity.Market.IsArbitrageMarket()) //pro非期权不支持下单
            {
                // The cover is shown only while some trader is logged in; with nobody logged in it
                // stays collapsed.
                borderUnSupportTrade.Visibility = TradeCallerManager.GetTradeCallersCount() > 0 ? Visibility.Visible : Visibility.Collapsed;
                return new Code_F("");
            }

            // Reached only for orderable contracts. A bad code from the lookup is treated like a
            // forbidden contract, with the same cover rule and an empty return.
            var code = new Code_F(await FutureHelper.GetFutOrderCode(futSecurity));

            if (code.IsBad)
            {
                borderUnSupportTrade.Visibility = TradeCallerManager.GetTradeCallersCount() > 0 ? Visibility.Visible : Visibility.Collapsed;
                return new Code_F("");
            }
            return code;
        }
        #endregion

        #region 账户分析界面

        protected void InitAccountAnalyzePanel()
        {
            borderAccountAnalyze = CustomHelper.GetAccountAnalyzeLayout();
        }

        #endregion

        #region 登录 修改 

        private void Trader_TraderChanged(BrokerAccount account, bool connected)
        {
            // The login state is computed on the raising thread. The comparison with the cover and
            // the update happen later on the dispatcher.
            bool hasLogin = TradeCallerManager.GetTradeCallersCount() > 0;

            //最终状态
            Visibility newStatus = hasLogin ? Visibility.Collapsed : Visibility.Visible;

            // TraderChanged may be raised off the UI thread, so the overlay is read and changed
            // through the dispatcher.
            this.Dispatcher.InvokeAsync(() =>
            {
                //未改变之前的状态
                if (newStatus == borderUnLogined.Visibility)
                {
                    return;
                }
                // Only a real change proceeds, so repeated events with the same login state
                // neither touch the cover nor reapply the selection.
                borderUnLogined.Visibility = newStatus;

                // On logout SetLastSelectControl returns at once. On login it refreshes the
                // subclass and reapplies the saved selection.
                SetLastSelectControl(hasLogin);
            });
        }

        private void SetLastSelectControl(bool hasLogin)
        {
            if (!hasLogin)
            {
                return;
            }

            this.Dispatcher.InvokeAsync(() =>
            {
                RefreshUI(hasLogin);
                if (_accountControl != null)
                {
                    // A saved group takes precedence over a saved account. With neither saved, the
                    // selector keeps its current state.
                    if (_lastSelectGroup != null)
                    {
                        _accountControl.SetSelectGroupOrAccount(_lastSelectGroup, null);
                    }
                    else if (_lastSelectAccount != null)
                    {
                        _accountControl.SetSelectGroupOrAccount(null, _lastSelectAccount);
                    }
                }
            });
        }

        #endregion

        #region 交易锁住交易账户

        private void LockTrade()
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                // Repeated lock events leave an already visible cover as it is. Making it visible
                // triggers the handler that blurs the inner grid.
                if (borderTradeLock.Visibility == Visibility.Collapsed)
                {
                    borderTradeLock.Visibility = Visibility.Visible;
                }
            });
        }

        private void UnLockTrade()
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                // Collapsing the cover triggers the handler that removes the blur from the inner
                // grid.
                if (borderTradeLock.Visibility == Visibility.Visible)
                {
                    borderTradeLock.Visibility = Visibility.Collapsed;
                }
            });
        }

        #endregion

        #region 工具方法


        /// <summary>
        /// 开平一键下单
        /// </summary>
        /// <returns></returns>
        protected async Task<Code_F> GetCode(Security security)
        {
            // Unlike UpdateUnSupportCover, this returns the shared bad value rather than an empty
            // code and changes no cover.
            if (security.IsForbidFutOrder(out Security futSecurity))
            {
                return Code_F._badValue;
            }

            Code_F code = new Code_F(await FutureHelper.GetFutOrderCode(futSecurity));
            return code;
        }

        protected void UpdateParentSecurity(Code_F code)
        {
            if (code.IsBad)
            {
                return;
            }

            // Pushes a new Security only when the code converts to a code and market pair and the
            // widget sits in a container; otherwise the container keeps its selection.
            if (QuerySupport.GetTHSMarketCode(code, out string ths, out string market) && GetParentContainer() != null)
            {
                Security security = new Security(ths, market);
                GetParentContainer().SelectedSecurity = security;
            }
        }

        protected void UpdateParentTradeAccount(BrokerAccount account, TradeGroup tradeGroup)
        {
            // Only the group ID is forwarded; the container gets null for it when no group is
            // selected.
            GetParentContainer()?.SetTradeAccount(account, tradeGroup?.GroupID);
        }

        public void HandleThemeColorChanged()
        {
            // The lock and not-logged-in covers switch to a 0.7-opacity L1 key here, replacing the
            // 0.15 F1 tint that CreateMatte set at construction.
            borderTradeLock.SetBackgroundKey(SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.L1, 0.7));
            borderUnLogined.SetBackgroundKey(SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.L1, 0.7));

            // The unsupported cover holds a concrete brush, so it is rebuilt here instead of
            // following a key.
            borderUnSupportTrade.Background = SolidColorBrushes.MakeOpacityBrush(BrushKeys.L1, 0.7);
            
        }

        #endregion

        #region 遮罩

        protected void CreateMatte(Border border, UIElement button = null, string content = "", string brushKey = "")
        {
            if (border == null)
            {
                border = new Border();
            }
            // An empty brushKey falls back to Blue6, and either way the tint uses 0.15 opacity;
            // passing F1, for example, gives the key for F1 at 0.15.
            string key = string.IsNullOrEmpty(brushKey) ? SolidColorBrushes.MakeOpacityBrushKey(BrushKeys.Blue6, 0.15) :
                SolidColorBrushes.MakeOpacityBrushKey(brushKey, 0.15);
            border.SetBackgroundKey(key);

            // Without a supplied element, a disabled OkButton showing the content text fills the
            // matte.
            if (button == null)
            {
                button = new Controls.OkButton(false)
                {
                    Height = 32,
                    Content = content,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    IsEnabled = false
                };
            }
            border.Child = button;
        }

        /// <summary>
        /// Later children of a Grid draw over earlier ones. So the inner grid stacks main content,
        /// then the analysis skeleton, then the not-logged-in cover, and the outer mask puts the
        /// lock cover above all of them; mainGrid becomes a child of the returned grid.
        /// </summary>
        protected Grid SetLockAndUnloginMantle(Grid mainGrid)
        {
            Grid mask = new Grid();
            mask.SetBackgroundKey(BrushKeys.F1);

            Grid grid = new Grid();
            UIElement unLoginedPanel = GetUnLoginedPanel();
            grid.Children.Add(mainGrid);
            grid.Children.Add(borderAccountAnalyze); //账号分析骨架屏
            grid.Children.Add(unLoginedPanel); //未登录界面

            mask.Children.Add(grid);
            mask.Children.Add(GetTradeLockPanel()); //交易锁界面
            // Main content blurs under the not-logged-in cover, and the whole inner grid blurs
            // under the lock cover.
            SetLockGridEffect(mainGrid, grid);
            return mask;
        }

        #endregion

        #region IDiyConfig

        /// <summary>
        /// Produces "&lt;kind&gt;*&lt;json&gt;", optionally followed by "&amp;&amp;|&lt;type&gt;",
        /// then "&amp;&amp;&amp;" and GetOtherConfig's text. For example, a selected group with a
        /// group control whose GroupType casts to 2 gives
        /// "TradeGroup*{...}&amp;&amp;|2&amp;&amp;&amp;" plus the subclass text. With no account
        /// control or no multi-account data, the result starts with "&amp;&amp;&amp;".
        /// </summary>
        public string GetConfig()
        {
            string config = "";
            if (_accountControl != null)
            {
                if (TradeAccountManager.GetAccounts("", null, true).Count > 0)
                {
                    // While the not-logged-in cover is hidden, the live selection is saved, and an
                    // account wins over a group. Otherwise the selection last restored by
                    // SetConfig is written back.
                    if (borderUnLogined.Visibility != Visibility.Visible)
                    {
                        if (_accountControl.SelectedAccount != null)
                        {
                            // The password is cleared on the DeepCopy result before serializing,
                            // so the stored text carries no password.
                            BrokerAccount brokerAccount = _accountControl.SelectedAccount.DeepCopy();
                            brokerAccount.Password = string.Empty;
                            config += "TradeAccount*" + JsonHelper.SerializeObjectByModel(brokerAccount);
                        }
                        else if (_accountControl.SelectedGroup != null)
                        {
                            config += "TradeGroup*" + JsonHelper.SerializeObjectByModel(_accountControl.SelectedGroup);
                            if (_groupControl != null)
                            {
                                config += string.Format("&&|{0}", (int)_groupControl.GroupType);
                            }
                        }
                    }
                    else
                    {
                        if (_lastSelectAccount != null)
                        {
                            config += "TradeAccount*" + JsonHelper.SerializeObjectByModel(_lastSelectAccount);
                        }
                        else if (_lastSelectGroup != null)
                        {
                            config += "TradeGroup*" + JsonHelper.SerializeObjectByModel(_lastSelectGroup);
                            if (!string.IsNullOrEmpty(_lastTableQryType))
                            {
                                // Reuses the raw text saved from the "&&|" part rather than
                                // _groupControl's current type.
                                config += "&&|" + _lastTableQryType;
                            }
                        }
                    }
                }
            }
            string controConfig = GetOtherConfig();
            return config + "&&&" + controConfig;
        }

        public abstract string GetOtherConfig();

        public abstract void SetOtherConfig(string config);

        /// <summary>
        /// Reverses GetConfig by splitting on "&amp;&amp;&amp;" into a selection part and a
        /// subclass part. A string without "&amp;&amp;&amp;", such as "abc", goes whole to
        /// SetOtherConfig. "&amp;&amp;&amp;abc" has an empty first part, so no selection is
        /// restored and "abc" goes to SetOtherConfig; parts after the second are ignored.
        /// </summary>
        public void SetConfig(string config)
        {
            if (string.IsNullOrWhiteSpace(config))
            {
                return;
            }
            string[] separators = { "&&&" };
            string[] args = config.Split(separators, StringSplitOptions.None);
            if (args.Count() == 0)
            {
                return;
            }

            if (args.Count() == 1)
            {
                SetOtherConfig(args[0]);
                return;
            }

            try
            {
                // The selection part is "<kind>*<json>", optionally followed by "&&|<type>". Text
                // before the first '*' picks the kind, and text between the first and second '*'
                // is taken as the JSON.
                string[] psplit = args[0].Split(new[] { "&&|" }, StringSplitOptions.None);
                if (!(string.IsNullOrEmpty(psplit[0])) && psplit[0].Contains("*"))
                {
                    string accountOrGroup = psplit[0].Split('*')[0];
                    string contentJson = psplit[0].Split('*')[1];

                    if (!string.IsNullOrEmpty(contentJson))
                    {
                        if (accountOrGroup.Equals("TradeAccount"))
                        {
                            // An unknown kind or empty JSON leaves both saved fields as they were,
                            // but the login check below still runs.
                            _lastSelectAccount = JsonHelper.DeserializeObjectByString<BrokerAccount>(contentJson, false);
                        }
                        else if (accountOrGroup.Equals("TradeGroup"))
                        {
                            _lastSelectGroup = JsonHelper.DeserializeObjectByString<TradeGroup>(contentJson, false);
                        }
                    }
                    bool hasLogin = TradeCallerManager.GetTradeCallersCount() > 0;
                    // If a trader is already logged in, the restored selection is applied now;
                    // otherwise it waits for Trader_TraderChanged to report a login.
                    SetLastSelectControl(hasLogin);

                    if (psplit.Count() > 1)
                    {
                        // Only stored for a later GetConfig; nothing here applies it to the group
                        // control.
                        _lastTableQryType = psplit[1].Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure is logged, and the subclass part is still applied below.
                LogHelper.Trade.LogError(ex.ToString());
            }
            SetOtherConfig(args[1]);
        }

        private void OnProcessingChanged(bool obj, bool isBackgroundAnalyze) //后台账户分析时，账户分析骨架屏节目刷新
        {
            // The skeleton shows only during a foreground analysis. A background run, or the end
            // of processing, collapses it.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                borderAccountAnalyze.Visibility = obj && !isBackgroundAnalyze ? Visibility.Visible : Visibility.Collapsed;
            });
        }
        #endregion

        #region Disposable

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // Disposes the account selector, then detaches the four static manager handlers added
            // in the constructor and the two visibility handlers added in SetLockGridEffect.
            // Without this call those static events keep the control alive.
            _accountControl?.Dispose();
            TradeCallerManager.TraderChanged -= Trader_TraderChanged;
            TradeLockManager.LockTrade -= LockTrade;
            TradeLockManager.UnlockTrade -= UnLockTrade;
            DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(TradeCustomControl))
               .RemoveValueChanged(borderTradeLock, OnBorderTradeLockVisibilityChanged);
            DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(TradeCustomControl))
               .RemoveValueChanged(borderUnLogined, OnBorderUnLoginedVisibilityChanged);
            AccountAnalyzeManager.Instance.IsProcessingChanged -= OnProcessingChanged;
        }

        #endregion
    }
}
