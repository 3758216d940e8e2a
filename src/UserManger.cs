/*
 * Holds the trader process's shared session state in one lazily created instance reached through
 * Current. Startup arguments of the form key=value are parsed by the ProgramArgs setter into the
 * start type, parent size and process, main code, trend code list and the static UserInfo; a
 * login-type message from ApiController can later replace the start type. Window size, position
 * and layout index persist through PersonConfigManage under section "0", while the main-code lock
 * lives in SettingManager. Main-code changes pass through SetApplicationCode onto the UI
 * dispatcher, and flight-state changes are both sent to ApiController and raised as an event.
 */
using Flight.API;
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCore;
using Hevo.Api.Quotes;
using Hevo.CompositeControl;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.UI;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Linq;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    public class UserManger
    {
        /// <summary>
        /// 程序参数
        /// </summary>
        private string[] _programArgs;

        /// <summary>
        /// 父程序Id.
        /// </summary>
        private int _parentProcessId;

        /// <summary>
        /// Raised by the TraderLayoutIndex setter with the new index, before that index is saved.
        /// </summary>
        public Action<int> LayoutChanged;

        /// <summary>
        /// 启动类型
        /// </summary>
        public StartType CurrentStartType { get; private set; } = StartType.KHLogin;

        public Counter _counter;

        /// <summary>
        /// 主趋势合约信息集合
        /// </summary>
        public List<Code_F> MainTrendCodeList { get; set; } = new List<Code_F>();

        /// <summary>
        /// 华尔客户端当期代码
        /// </summary>
        public Code_F HevoCurrentCode { get; set; } = Code_F._badValue;

        /// <summary>
        /// 客户端当期代码: the later host generation's name for HevoCurrentCode, one value for both.
        /// </summary>
        public Code_F PrivotecCurrentCode => HevoCurrentCode;

        /// <summary>
        /// 行情管理: the quote manager the price boxes take order prices from.
        /// </summary>
        public Flight.Quote.QuoteManager QuoteManger => Flight.Quote.QuoteManager.Instance;

        private Size _parentSize = Size.Empty;

        /// <summary>
        /// Set to SetMainCode by the constructor; SetApplicationCode always dispatches through this
        /// delegate, so replacing it changes what a main-code switch does.
        /// </summary>
        public System.Action<Ths.Sdk.MainCodeArgs> SetMaincodeAction;

        private string _otherParentArg = string.Empty;

        /// <summary>
        /// Default window size, replaced by each successful read in WindowSize and by its setter;
        /// WindowPoint uses its height when it computes a default position.
        /// </summary>
        private Size _WindowSize = new Size(1106, 350);

        /// <summary>
        /// -1 means no index has been set in this process yet, so the getter falls back to the
        /// stored value.
        /// </summary>
        private int _layoutIndex = -1;

        private UserManger()
        {
            SetMaincodeAction = SetMainCode;
            // Subscribing here lets a login-type message replace the start type taken from the
            // arguments; whichever arrives later wins.
            ApiController.Instance.OnApiControllerReceiveMsg += Provider_OnReceiveHevoMsg;
        }

        #region Hevo消息接收

        /// <summary>
        /// Hevo接收登录类型消息
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="msg"></param>
        public void Provider_OnReceiveHevoMsg(MsgType msgType, string msg)
        {
            if (msgType == MsgType.Hevo_LoginType)
            {
                // msg must hold an integer: Convert.ToInt32 throws on other text, and the cast
                // does not check that the number names a StartType member.
                this.CurrentStartType = (StartType)System.Convert.ToInt32(msg);
            }
        }

        #endregion

        /// <summary>
        /// UDP端口
        /// </summary>
        public int udpPort { get; set; }

        /// <summary>
        /// 程序参数
        /// </summary>
        public string[] ProgramArgs
        {
            get => _programArgs;
            set
            {
                _programArgs = value;

                if (_programArgs != null && _programArgs.Length > 0)
                {
                    // Each argument is split on '=', so only the text between the first and second
                    // '=' is kept as the value: OtherMsg=a=b stores a. Arguments without '=' and
                    // unknown keys are ignored, and keys match case-sensitively. A later argument
                    // with the same key overwrites an earlier one, except MainTrendCode, which
                    // appends.
                    foreach (string arg in _programArgs)
                    {
                        string[] kv = arg.Split('=');
                        if (kv.Length > 1)
                        {
                            switch (kv[0])
                            {
                                case "LoginType":
                                    // A non-numeric value throws out of the setter, so the
                                    // remaining arguments are not parsed.
                                    CurrentStartType = (StartType)Convert.ToInt32(kv[1]);
                                    break;

                                case "ParentSize":
                                    try
                                    {
                                        // Expects text Size.Parse accepts, such as 1106,350; a bad
                                        // value is logged and _parentSize keeps its previous
                                        // value.
                                        _parentSize = Size.Parse(kv[1]);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.Trade.LogError(ex.ToString());
                                    }
                                    break;

                                case "Code":
                                    // A blank value resets the code to Code_F._badValue; for the
                                    // HEVO product the same code also becomes HevoCurrentCode.
                                    MainCode = string.IsNullOrWhiteSpace(kv[1]) ? Code_F._badValue : new Code_F(kv[1]);

                                    if (ApiController.Instance.productType == ProductType.HEVO)
                                    {
                                        HevoCurrentCode = this.MainCode;
                                    }
                                    break;
                                case "MainTrendCode":
                                    if (!string.IsNullOrWhiteSpace(kv[1]))
                                    {
                                        var codeList = kv[1].Split(',');
                                        foreach (var name in codeList)
                                        {
                                            var code = new Code_F(name);
                                            // Codes are deduplicated by DisplayCode, so
                                            // MainTrendCode=A,A,B adds A once and B once; an empty
                                            // value instead clears the list.
                                            if (MainTrendCodeList.Where(dr => dr.DisplayCode == code.DisplayCode).ToList().Count == 0)
                                            {
                                                MainTrendCodeList.Add(code);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        MainTrendCodeList = new List<Code_F>();
                                    }
                                    break;

                                case "OtherMsg":
                                    _otherParentArg = kv[1];
                                    break;

                                case "ParentProcessId":
                                    // An unparsable id leaves _parentProcessId at 0, which
                                    // ParentIntPtr treats as no parent.
                                    int.TryParse(kv[1], out _parentProcessId);
                                    break;

                                case "UserID":
                                    UserManger.UserInfo.UserID = kv[1];
                                    break;

                                case "UserName":
                                    UserManger.UserInfo.UserName = kv[1];
                                    break;

                                case "UserAccount":
                                    UserManger.UserInfo.UserAccount = kv[1];
                                    break;
                            }
                        }
                    }
                }
            }
        }

        public IntPtr MainWindowHandle { get; set; }

        public Size ParentSize
        {
            get { return _parentSize; }
        }

        /// <summary>
        /// Extended arg字段二
        /// </summary>
        public string OtherParentArg
        {
            get { return _otherParentArg; }
            set { _otherParentArg = value; }
        }

        /// <summary>
        /// 父框架进程ID
        /// </summary>
        public int ParentProcessId
        {
            get { return _parentProcessId; }
            set { _parentProcessId = value; }
        }

        /// <summary>
        /// 父框架窗口句柄: the main window of the parent framework process named by ParentProcessId;
        /// zero when no parent was named, the parent is no longer running or has no window.
        /// </summary>
        public IntPtr ParentIntPtr
        {
            get
            {
                if (_parentProcessId == 0) return IntPtr.Zero;
                try
                {
                    return System.Diagnostics.Process.GetProcessById(_parentProcessId).MainWindowHandle;
                }
                catch (ArgumentException)
                {
                    return IntPtr.Zero;
                }
            }
        }

        public Size WindowSize
        {
            get
            {
                try
                {
                    // Re-read from the config on every access; a blank result keeps the cached
                    // size, and an unparsable one is logged and does the same.
                    string s = PersonConfigManage.Instance.GetValue("0", "WindowSize");
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        _WindowSize = Size.Parse(s);
                    }
                }
                catch (System.Exception ex)
                {
                    LogHelper.Trade.LogError(ex.ToString());
                }

                return _WindowSize;
            }
            set
            {
                _WindowSize = value;

                // Saved as the Size text, which the getter reads back with Size.Parse.
                PersonConfigManage.Instance.SetValue("0", "WindowSize", value.ToString());
            }
        }

        public Point WindowPoint
        {
            get
            {
                // Saved positions are used only while the OrderWinPosition setting reads "true";
                // otherwise, and when nothing usable is saved, the window is placed near the
                // bottom-left of the main window's working area.
                if (SettingManager.Instance.GetValue(ConfigureKeys.OrderWinPosition, "true", true) == "true")
                {
                    try
                    {
                        string s = PersonConfigManage.Instance.GetValue("0", "WindowPoint");

                        if (!string.IsNullOrEmpty(s))
                        {
                            return Point.Parse(s);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LogHelper.Trade.LogError(ex.ToString());
                    }
                }
                System.Drawing.Rectangle workingAreaRect = ScreenHelper.GetDpiAdaptiveWorkingAreaFromHandle(new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle);

                // Lifts the window by its cached height plus a 100-pixel margin: a working area
                // with X 0 and bottom 1040 and a height of 350 give the point (0, 590).
                return new Point(workingAreaRect.X, workingAreaRect.Bottom - _WindowSize.Height - 100);
            }
            set
            {
                PersonConfigManage.Instance.SetValue("0", "WindowPoint", value.ToString());
            }
        }

        public int TraderLayoutIndex
        {
            get
            {
                // Once an index has been set in this process the in-memory value wins; otherwise
                // the stored value is read each time, with unparsable text giving 0.
                if (_layoutIndex >= 0) return _layoutIndex;
                string v = PersonConfigManage.Instance.GetValue("0", "TraderLayoutIndex");
                if (v != null) { int.TryParse(v, out int index); return index; }
                return 0;
            }
            set
            {
                // Because the field starts at -1, the first set of any other index always raises
                // LayoutChanged and saves, even when it matches the stored index.
                if (_layoutIndex == value) return;
                _layoutIndex = value;
                LayoutChanged?.Invoke(value);
                PersonConfigManage.Instance.SetValue("0", "TraderLayoutIndex", value.ToString());
            }
        }

        #region 交易者信息

        public ICompany Company { get; set; }

        public List<ContractInfo> ContractInfos { get; set; }

        #endregion 交易者信息

        #region 主合约状态

        public bool IsMainCodeLocked
        {
            // bool.Parse accepts True or False in any letter case and throws on any other stored
            // text.
            get => bool.Parse(SettingManager.Instance.GetValue("SecuritySearchLock", bool.FalseString, true));
            set => SettingManager.Instance.SetValue("SecuritySearchLock", value.ToString());
        }

        /// <summary>
        /// 更新主力合约, 在主框架更改主合约或锁定状态下切换合约时 调用
        /// <para>这里判断 如果是锁定状态，当传进的合约与当前合约一致时， 再改变MainCode, UI才会响应</para>
        /// <para> 如果不是锁定状态，统一改变主合约</para>
        /// </summary>
        /// <param name="mainCodeArgs"></param>
        public void SetApplicationCode(MainCodeArgs mainCodeArgs)
        {
            if (mainCodeArgs.newCode == null || string.IsNullOrWhiteSpace(mainCodeArgs.newCode.DisplayCode)) return;
            if (System.Windows.Application.Current == null) return;

            // While locked, only a request for the current main code with IsQryPosSet is applied
            // and other codes are dropped; unlocked, every request is applied.
            if (IsMainCodeLocked)
            {
                if (mainCodeArgs.newCode.DisplayCode == MainCode.DisplayCode && mainCodeArgs.IsQryPosSet)
                {
                    // BeginInvoke queues the change on the UI thread and returns, so MainCode is
                    // not yet updated when this method returns.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(SetMaincodeAction, mainCodeArgs);
                }
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(SetMaincodeAction, mainCodeArgs);
            }
        }

        private void SetMainCode(MainCodeArgs mainCodeArgs)
        {
            // MainCode is updated before the notification, so handlers of the main-code change
            // read the new value.
            MainCode = mainCodeArgs.newCode;

            NotifyCommands.Instance.InvokeMainCodeChanged(mainCodeArgs);
        }

        /// <summary>
        /// Changed only by the Code argument and SetMainCode; starts as Code_F._badValue.
        /// </summary>
        public Code_F MainCode { get; private set; } = Code_F._badValue;

        #endregion 主合约状态

        #region 交易客户端共享数据

        public FlightState CurrentFlightState
        {
            get => _flightState;
            set
            {
                // Setting the same state is a no-op; a new state is sent to ApiController as its
                // integer value, then FlightStateChanged is raised.
                if (_flightState == value) return;
                _flightState = value;
                ApiController.Instance.SendAsync(MsgType.FlightState, ((int)_flightState).ToString());
                FlightStateChanged?.Invoke(_flightState);
            }
        }

        public event System.Action<FlightState> FlightStateChanged;

        private FlightState _flightState;
        public ProductClass ProductClass { get; set; } = ProductClass.Future;

        #endregion 交易客户端共享数据

        /// <summary>
        /// User interaction info login by thsClient
        /// </summary>
        public static ThsUserInfo UserInfo = new ThsUserInfo();

        #region 交易者单例模式

        /// <summary>
        ///  交易者单例模式
        /// </summary>
        private static object lockobject = new object();

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static UserManger Current
        {
            get
            {
                if (_current == null)
                {
                    lock (lockobject)
                    {
                        if (_current == null)
                        {
                            _current = new UserManger();
                        }
                    }
                }
                return _current;
            }
        }

        private static UserManger _current = null;

        #endregion 交易者单例模式

        #region 计数器

        public Counter Counter
        {
            get { return _counter; }
            set { _counter = value; }
        }

        #endregion 计数器
    }

    /// <summary>
    /// 同花顺用户信息
    /// </summary>
    public class ThsUserInfo
    {
        public string UserID { get; set; }

        public string UserName { get; set; }

        public string UserAccount { get; set; }
    }
}
