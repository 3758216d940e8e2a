// Stand-in for the absent host platform: the in-process services of the host SDK (Ths.Sdk, and
// its later spelling Jalsavan.Sdk). NotifyCommands is the event hub the module's panels talk
// through (each Invoke* raises the matching event); ConsoleEvents carries the host console's
// events; MainCodeArgs describes a change of the main contract. Also the host's trading-session
// table, the web page kinds, the futures helpers, the layout container that hosts module panels,
// its tab control, the operation button and the property-changed base of view models.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Flight.API;
using Flight.Base;
using Flight.Sdk.Business.AccountAnalyze;

namespace Ths.Sdk
{
    /// <summary>A change of the main contract, as passed to NotifyCommands.MainCodeChanged.</summary>
    public class MainCodeArgs
    {
        /// <summary>The new main contract.</summary>
        public Code_F newCode { get; set; }

        /// <summary>The position the change was made from, if any.</summary>
        public PositionInfo newPositionInfo { get; set; }

        /// <summary>The change comes from choosing a position in the position list.</summary>
        public bool IsQryPosSet { get; set; }

        /// <summary>The change skips the checks a typed-in contract goes through.</summary>
        public bool ForceSkip { get; set; }

        /// <summary>Whether the change is also passed on to the host window.</summary>
        public bool IsNeedSendParent { get; set; } = true;
    }

    /// <summary>
    /// A hot-key event that handlers of both host generations' HotkeyEnum can subscribe to with +=
    /// and -=. A raised hot key reaches the handlers of its own enum, and those of the other enum
    /// when that enum has a member of the same name.
    /// </summary>
    public sealed class HotkeyEvent
    {
        private readonly object _sync = new object();
        private readonly List<Action<Hevo.Interface.HotkeyEnum>> _hevoHandlers = new List<Action<Hevo.Interface.HotkeyEnum>>();
        private readonly List<Action<Privotec.Interface.HotkeyEnum>> _privotecHandlers = new List<Action<Privotec.Interface.HotkeyEnum>>();

        public static HotkeyEvent operator +(HotkeyEvent e, Action<Hevo.Interface.HotkeyEnum> handler) => e.Change(e._hevoHandlers, handler, true);

        public static HotkeyEvent operator +(HotkeyEvent e, Action<Privotec.Interface.HotkeyEnum> handler) => e.Change(e._privotecHandlers, handler, true);

        public static HotkeyEvent operator -(HotkeyEvent e, Action<Hevo.Interface.HotkeyEnum> handler) => e.Change(e._hevoHandlers, handler, false);

        public static HotkeyEvent operator -(HotkeyEvent e, Action<Privotec.Interface.HotkeyEnum> handler) => e.Change(e._privotecHandlers, handler, false);

        public void Raise(Hevo.Interface.HotkeyEnum hotkey)
        {
            Deliver(hotkey, _hevoHandlers);
            if (TryConvert(hotkey, out Privotec.Interface.HotkeyEnum other))
                Deliver(other, _privotecHandlers);
        }

        public void Raise(Privotec.Interface.HotkeyEnum hotkey)
        {
            Deliver(hotkey, _privotecHandlers);
            if (TryConvert(hotkey, out Hevo.Interface.HotkeyEnum other))
                Deliver(other, _hevoHandlers);
        }

        /// <summary>The member of the other generation's enum with the same name.</summary>
        internal static bool TryConvert<TFrom, TTo>(TFrom value, out TTo converted) where TFrom : struct, Enum where TTo : struct, Enum
        {
            string name = Enum.GetName(typeof(TFrom), value);
            if (name != null && Enum.IsDefined(typeof(TTo), name))
            {
                converted = (TTo)Enum.Parse(typeof(TTo), name);
                return true;
            }
            converted = default(TTo);
            return false;
        }

        private HotkeyEvent Change<T>(List<T> handlers, T handler, bool add)
        {
            if (handler == null)
                return this;
            lock (_sync)
            {
                if (add)
                    handlers.Add(handler);
                else
                    handlers.Remove(handler);
            }
            return this;
        }

        private void Deliver<T>(T hotkey, List<Action<T>> handlers)
        {
            Action<T>[] current;
            lock (_sync)
            {
                current = handlers.ToArray();
            }
            foreach (var handler in current)
            {
                handler(hotkey);
            }
        }
    }

    /// <summary>The host's event hub; one instance for the whole client.</summary>
    public class NotifyCommands
    {
        private static readonly NotifyCommands SharedInstance = new NotifyCommands();

        protected NotifyCommands()
        {
        }

        public static NotifyCommands Instance => SharedInstance;

        public event Action<MainCodeArgs> MainCodeChanged;
        public event Action<bool> OnLockCodeEvent;
        public event Action<ProductClass> ProductClassChanged;
        public event Action<string> TradeSettingsChanged;
        public event Action<TradeType, bool> TradeTypeChanged;
        public event Action<bool, string> RiskRateChanged;
        public event Action<BrokerAccount, string> PrintLogMessage;
        public event Action<Privotec.Interface.HotkeyEnum> TradeShortCut;
        public event Action<double> OnOperationPriceChanged;
        public event Action OnSetPositionDissection;
        public event Action OnTextChangedLostFocus;
        public event Action OnThemeChanged;
        public event Action OpenOrderUpdatedToTradetoolbar;
        public event Action<bool> PositionUpdatedToTradetoolbar;
        public event Action SettingsUpdateToTradetoolBar;
        public event Action PositionToSmallWindow;
        public event Action QryPositionInfoToParent;
        public event Action QryOpenInfoToParent;
        public event Action QryConditionInfoToParent;
        public event Action QryStopInfoToParent;
        public event Action OnCondiOrderCreated;
        public event Action OnStopOrderCreated;

        public void InvokeMainCodeChanged(MainCodeArgs args) => MainCodeChanged?.Invoke(args);

        public void InvokeOnLockCodeEvent(bool isLock) => OnLockCodeEvent?.Invoke(isLock);

        public void InvokeProductClassChanged(ProductClass productClass) => ProductClassChanged?.Invoke(productClass);

        /// <summary>Announces that the setting with the given key was changed.</summary>
        public void InvokeTradeSettingsChanged(string key) => TradeSettingsChanged?.Invoke(key);

        public void InvokeTradeTypeChanged(TradeType tradeType, bool fromSelf) => TradeTypeChanged?.Invoke(tradeType, fromSelf);

        public void InvokeRiskRateChanged(bool tipRiskRate, string riskRateLimit) => RiskRateChanged?.Invoke(tipRiskRate, riskRateLimit);

        public void InvokePrintLogMessage(string message, BrokerAccount account) => PrintLogMessage?.Invoke(account, message);

        public void InvokeTradeShortCut(Privotec.Interface.HotkeyEnum hotkey) => TradeShortCut?.Invoke(hotkey);

        /// <summary>A hot key of the earlier generation reaches the listeners under the same name, if the later enum has it.</summary>
        public void InvokeTradeShortCut(Hevo.Interface.HotkeyEnum hotkey)
        {
            if (HotkeyEvent.TryConvert(hotkey, out Privotec.Interface.HotkeyEnum converted))
                InvokeTradeShortCut(converted);
        }

        public void InvokeOnOperationPriceChanged(double price) => OnOperationPriceChanged?.Invoke(price);

        public void InvokeOnSetPositionDissection() => OnSetPositionDissection?.Invoke();

        public void InvokeOnTextChangedLostFocus() => OnTextChangedLostFocus?.Invoke();

        /// <summary>Raised by the host when the theme changes.</summary>
        public void InvokeOnThemeChanged() => OnThemeChanged?.Invoke();

        public void InvokeOpenOrderUpdatedToTradetoolbar() => OpenOrderUpdatedToTradetoolbar?.Invoke();

        public void InvokePositionUpdatedToTradetoolbar(bool isUpdate) => PositionUpdatedToTradetoolbar?.Invoke(isUpdate);

        /// <summary>Raised by the host when the trade tool bar's settings change.</summary>
        public void InvokeSettingsUpdateToTradetoolBar() => SettingsUpdateToTradetoolBar?.Invoke();

        public void InvokePositionToSmallWindow() => PositionToSmallWindow?.Invoke();

        public void InvokeQryPositionInfoToParent() => QryPositionInfoToParent?.Invoke();

        public void InvokeQryOpenInfoToParent() => QryOpenInfoToParent?.Invoke();

        public void InvokeQryConditionInfoToParent() => QryConditionInfoToParent?.Invoke();

        public void InvokeQryStopInfoToParent() => QryStopInfoToParent?.Invoke();

        public void InvokeOnCondiOrderCreated() => OnCondiOrderCreated?.Invoke();

        public void InvokeOnStopOrderCreated() => OnStopOrderCreated?.Invoke();
    }

    /// <summary>Events of the host console.</summary>
    public class ConsoleEvents
    {
        private static HotkeyEvent _changeHotKeyExplain = new HotkeyEvent();

        protected ConsoleEvents()
        {
        }

        /// <summary>A hot key was bound to another key; handlers update the texts that name it.</summary>
        public static HotkeyEvent ChangeHotKeyExplain
        {
            get => _changeHotKeyExplain;
            set
            {
                if (value != null)
                    _changeHotKeyExplain = value;
            }
        }

        /// <summary>The way rises and falls are measured changed.</summary>
        public static event Action RiseTypeChanged;

        /// <summary>Account analysis progress, 0 to 100.</summary>
        public static event Action<double> AccountAnalyzing;

        public static event Action AccountAnalyzeError;

        public static event Action AccountAnalyzeSuccess;

        /// <summary>A request to the host's futures helper (open a window, ask for an agreement …).</summary>
        public static event Action<FutureHelperCommandArg> FutureHelper;

        public static void InvokeChangeHotKeyExplain(Hevo.Interface.HotkeyEnum hotkey) => _changeHotKeyExplain.Raise(hotkey);

        public static void InvokeChangeHotKeyExplain(Privotec.Interface.HotkeyEnum hotkey) => _changeHotKeyExplain.Raise(hotkey);

        public static void InvokeRiseTypeChanged() => RiseTypeChanged?.Invoke();

        public static void InvokeAccountAnalyzing(double progress) => AccountAnalyzing?.Invoke(progress);

        public static void InvokeAccountAnalyzeError() => AccountAnalyzeError?.Invoke();

        public static void InvokeAccountAnalyzeSuccess() => AccountAnalyzeSuccess?.Invoke();

        public static void InvokeFutureHelper(FutureHelperCommandArg arg) => FutureHelper?.Invoke(arg);
    }

    /// <summary>Web pages of the host by kind; HttpManager holds their addresses.</summary>
    public enum UrlType
    {
        BT_URL_ACCOUNTANALYZE,
        BT_URL_ACCOUNTANALYZE_SIMULATE,
        ExplainMouseOrderUrl,
        GridStategy,
        KEY_TRADE_MULTI_EXPLAIN,
        KeyBoardDetails,
        M_FuturesOfficialSite,
        M_GetFuturesAccountByThsid,
    }

    /// <summary>One trading session of a variety, as times of day; a session may run past midnight.</summary>
    public sealed class TradingSession
    {
        public TradingSession(TimeSpan open, TimeSpan close)
        {
            Open = open;
            Close = close;
        }

        public TimeSpan Open { get; }

        public TimeSpan Close { get; }

        public bool Contains(TimeSpan time, TimeSpan closeGrace)
        {
            var close = Close + closeGrace;
            if (Open <= Close)
                return time >= Open && time <= close;
            return time >= Open || time <= close;
        }
    }

    /// <summary>
    /// Trading sessions of the varieties, as the host's reference data gives them (the stand-in
    /// holds what SetTradingSessions put in; it knows no weekends or holidays). Without sessions
    /// for a variety the open time is DateTime.MinValue and the close time DateTime.MaxValue.
    /// </summary>
    public static class TradeTimeServer
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, List<TradingSession>> Sessions = new Dictionary<string, List<TradingSession>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Sets the sessions of a variety in trading-day order, the night session first.</summary>
        public static void SetTradingSessions(string varietyCode, IEnumerable<TradingSession> sessions)
        {
            lock (Sync)
            {
                Sessions[varietyCode] = sessions.ToList();
            }
        }

        /// <summary>When the current trading day of the contract opens.</summary>
        public static Task<DateTime> GetOpenTime(Code_F code)
        {
            var sessions = SessionsOf(code?.GetVarietyCode());
            if (sessions.Count == 0)
                return Task.FromResult(DateTime.MinValue);
            var tradingDay = TradingDay(sessions, DateTime.Now);
            var first = sessions[0];
            bool night = first.Open > sessions[sessions.Count - 1].Close;
            return Task.FromResult((night ? tradingDay.AddDays(-1) : tradingDay) + first.Open);
        }

        /// <summary>When the current trading day of the contract closes.</summary>
        public static Task<DateTime> GetCloseTime(Code_F code)
        {
            var sessions = SessionsOf(code?.GetVarietyCode());
            if (sessions.Count == 0)
                return Task.FromResult(DateTime.MaxValue);
            return Task.FromResult(TradingDay(sessions, DateTime.Now) + sessions[sessions.Count - 1].Close);
        }

        /// <summary>True when sessions are known for the exchange and the time is in none of them.</summary>
        public static bool IsNoTrading(Exchange_F exchange, DateTime time)
        {
            List<TradingSession> sessions;
            lock (Sync)
            {
                sessions = QuerySupport.VarietyInfos
                    .Where(v => v.Value.Market == exchange)
                    .SelectMany(v => Sessions.TryGetValue(v.Key, out var s) ? s : Enumerable.Empty<TradingSession>())
                    .ToList();
            }
            return sessions.Count > 0 && !sessions.Any(s => s.Contains(time.TimeOfDay, TimeSpan.Zero));
        }

        /// <summary>True when sessions are known for the variety and now is more than the given minutes past each of them.</summary>
        public static bool IsClosedTime(VarietyInfo variety, int minutes)
        {
            if (variety == null)
                return false;
            string code = QuerySupport.VarietyInfos.FirstOrDefault(v => ReferenceEquals(v.Value, variety)).Key ?? variety.Type;
            var sessions = SessionsOf(code);
            var now = DateTime.Now.TimeOfDay;
            return sessions.Count > 0 && !sessions.Any(s => s.Contains(now, TimeSpan.FromMinutes(minutes)));
        }

        private static List<TradingSession> SessionsOf(string varietyCode)
        {
            lock (Sync)
            {
                return varietyCode != null && Sessions.TryGetValue(varietyCode, out var sessions) ? sessions.ToList() : new List<TradingSession>();
            }
        }

        /// <summary>The calendar date of the trading day that is current at the given time.</summary>
        private static DateTime TradingDay(List<TradingSession> sessions, DateTime now)
        {
            var last = sessions[sessions.Count - 1];
            bool night = sessions[0].Open > last.Close;
            return night && now.TimeOfDay > last.Close ? now.Date.AddDays(1) : now.Date;
        }
    }

    /// <summary>Futures helpers of the host.</summary>
    public static class FutureHelper
    {
        /// <summary>Asks the host to open the futures trading window, started the given way.</summary>
        public static void ShowFuturesMainWindow(StartType startType)
        {
            ApiController.Instance.SendAsync(MsgType.StartTrader, startType.ToString());
        }

        /// <summary>The futures order code of a quote security: its code, or an empty string for a bad security.</summary>
        public static Task<string> GetFutOrderCode(Hevo.Core.Security security)
        {
            return Task.FromResult(security == null || security.IsBad ? string.Empty : security.Code);
        }
    }

    /// <summary>Base of view models: setters store the value and tell bindings when it changed.</summary>
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool OnPropertyChanged<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    /// <summary>A button of the operation bars under the query lists.</summary>
    public class OperateButton : Button
    {
    }

    /// <summary>A tab control whose tab headers can be hidden.</summary>
    public class DragTabControl : TabControl
    {
        /// <summary>Hides the tab headers; the selected tab's content stays shown.</summary>
        public void HideHeader()
        {
            var style = new Style(typeof(TabItem));
            style.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            ItemContainerStyle = style;
            foreach (var item in Items.OfType<TabItem>())
            {
                item.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>Whether the control shows the content of a selected tab.</summary>
        public bool IsTagContentVisible()
        {
            return IsVisible && SelectedContent is UIElement content && content.Visibility == Visibility.Visible;
        }
    }

    /// <summary>
    /// A container of the host's layout that hosts module panels in its tab control (Tabs). It
    /// carries the security and trade account the panels work on, and asks before it is removed.
    /// </summary>
    public class DiyWidgetContainer : UserControl
    {
        private Hevo.Core.Security _selectedSecurity;

        public DiyWidgetContainer()
        {
            Tabs = new TabControl();
            Content = Tabs;
        }

        /// <summary>The tab control holding the panels.</summary>
        public TabControl Tabs { get; }

        /// <summary>Raised before the container is removed from the layout; a handler may cancel.</summary>
        public event CancelEventHandler Removing;

        /// <summary>Whether the security may be changed; a panel locks it while its work runs.</summary>
        public bool IsSecurityChangeable { get; set; } = true;

        /// <summary>The security of the container; unchanged while IsSecurityChangeable is false.</summary>
        public Hevo.Core.Security SelectedSecurity
        {
            get => _selectedSecurity;
            set
            {
                if (IsSecurityChangeable)
                    _selectedSecurity = value;
            }
        }

        /// <summary>Height of the content area.</summary>
        public double ContentHeight
        {
            get => Tabs.Height;
            set => Tabs.Height = value;
        }

        public BrokerAccount TradeAccount { get; private set; }

        public string TradeGroupID { get; private set; }

        /// <summary>Sets the trade account (and trade group, if any) the panels work on.</summary>
        public void SetTradeAccount(BrokerAccount account, string tradeGroupId)
        {
            TradeAccount = account;
            TradeGroupID = tradeGroupId;
        }

        /// <summary>Asks the handlers of Removing; true when none cancelled.</summary>
        public bool RequestRemove()
        {
            var args = new CancelEventArgs();
            Removing?.Invoke(this, args);
            return !args.Cancel;
        }
    }
}

namespace Jalsavan.Sdk
{
    /// <summary>The later spelling of Ths.Sdk.NotifyCommands; Instance is the one shared hub.</summary>
    public class NotifyCommands : Ths.Sdk.NotifyCommands
    {
        private NotifyCommands()
        {
        }
    }
}

namespace Privotec.Cbas
{
    /// <summary>The later spelling of Ths.Sdk.ConsoleEvents; the events are the same.</summary>
    public class ConsoleEvents : Ths.Sdk.ConsoleEvents
    {
        private ConsoleEvents()
        {
        }
    }
}
