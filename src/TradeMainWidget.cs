/*
 * Hosts the trade area: a title bar row above a content grid holding the trade widget. The widget
 * hooks into app-wide sources: main-account position and order changes go to the two senders, and
 * host messages arrive through Provider_OnReceiveHevoMsg, which sends each type to a window
 * toggle, a condition or stop helper, or a notifier. On the first Loaded event it queues
 * ShowFormBeforeMain. That runs settlement confirmation, broker notices and the company notice in
 * order, then one window chosen by the start type, then account analysis. The subscriptions made
 * in the constructor stay live until ManualDispose removes them.
 */
using Flight.API;
using Flight.Base;
using Flight.FutureTrader.AccountAnalyze;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.CustomControls;
using Flight.ResourceManagers;
using Flight.Sdk;
using Flight.Sdk.Business.AccountAnalyze;
using Flight.Sdk.Condition;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCenter.Strategy;
using Flight.TradeCore;
using Flight.UIEx;
using Hevo.Client;
using Hevo.CompositeControl;
using Hevo.Core;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.Sdk.ChartConfigManager;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ths.Sdk;

namespace Flight.FutureTrader;

/// <summary>
/// Implements IManualDispose so the owner can detach the static and singleton event subscriptions
/// made in the constructor, which would otherwise keep this widget referenced.
/// </summary>
internal class TradeMainWidget : Widget, IManualDispose, IHotKeyboardGlobal
{
    /// <summary>
    /// Fills the star-sized row under the title bar and holds TradeWidget as its only child.
    /// </summary>
    private Grid widgetContent = new Grid
    {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Stretch
    };

    /// <summary>
    /// Its 30-pixel height matches the fixed first row added in GetMainContentPanel, so the two
    /// values must change together.
    /// </summary>
    internal TitleBarWidget TradeTitleBar = new TitleBarWidget
    {
        Height = 30.0,
        HorizontalAlignment = HorizontalAlignment.Stretch
    };

    internal TradeWidget TradeWidget = new TradeWidget
    {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Stretch
    };

    public Action<HotkeyEnum, object, KeyEventArgs> PreviewKeyDownAction { get; set; }

    public Action<HotkeyEnum, object, KeyEventArgs> KeyDownAction { get; set; }

    /// <summary>
    /// Set only on the first Loaded of a FromDiscreetOrderLogin start and cleared once
    /// ShowFormBeforeMain has opened the order box. While it is true, KJ_NEW_PRICE messages are
    /// dropped, so a message cannot open a box ahead of the start-up one.
    /// </summary>
    private bool _isOpenPriceBoxWithPriceType;

    /// <summary>
    /// Loaded can be raised more than once for the same element, so this flag keeps the start-up
    /// sequence to a single run.
    /// </summary>
    private bool _isFirstLoad = true;

    /// <summary>
    /// True until the first RESTORE or PopToFuntionForm message for the main form; only that first
    /// message may call TradeTitleBar.SetEmbed.
    /// </summary>
    private bool firstShowMain = true;

    // The session's one position sender and one order sender: they push the main account's
    // positions and resting orders to the chart and raise the trade toolbar's refresh.
    private readonly HevoClientPosSender _hevoPosSender = new HevoClientPosSender();

    private readonly HevoClientOrderSender _hevoOrderSender = new HevoClientOrderSender();

    /// <summary>
    /// Raised with WindowState.Normal when the title bar is double-clicked; the owner decides what
    /// to do with it.
    /// </summary>
    public event Action<WindowState> SetWindowState;

    /// <summary>
    /// The content tree is built before the Loaded handler is attached, and every subscription made
    /// here has a matching removal in ManualDispose.
    /// </summary>
    public TradeMainWidget()
    {
        // Commerce builds share the application's resource dictionary and use a 12-point font for
        // this widget.
        if (ApiController.Instance.productType == ProductType.Commerce)
        {
            base.Resources = Application.Current.Resources;
            base.FontSize = 12.0;
        }
        // Each new instance replaces the global reference, so the most recently constructed widget
        // is the one AppManager sees.
        AppManager.GetInstance().TradeMainWidget = this;
        SetResourceReference(Control.BackgroundProperty, BrushKeys.F1);
        base.Content = GetMainContentPanel();
        base.Loaded += TradeMainWidget_Loaded;
        TradeTitleBar.MouseLeftButtonDown += TradeTitleBar_MouseLeftButtonDown;
        ApiController.Instance.OnApiControllerReceiveMsg += Provider_OnReceiveHevoMsg;
        NotifyCommands.Instance.QryPositionInfoToParent += _hevoPosSender.AllPositionChanged;
        NotifyCommands.Instance.QryOpenInfoToParent += _hevoOrderSender.AllRestingOrderChanged;
        NotifyCommands.Instance.QryConditionInfoToParent += NotifyCommands_QryConditionInfoToParent;
        DataCenterManger.PositionCenter.PositionUpdatedNotify += PositionCenter_PositionUpdatedNotify;
        DataCenterManger.OrderCenter.OrderDataChanged += OrderCenter_OrderDataChanged;
    }

    /// <summary>
    /// The positions argument is not used: the sender re-sends the full position set for the main
    /// account. When there is no main caller, the null-conditional yields null, so any non-null
    /// account returns early.
    /// </summary>
    private void PositionCenter_PositionUpdatedNotify(BrokerAccount account, List<PositionInfo> positions)
    {
        if (account != TradeCallerManager.Main?.BrokerAccount)
        {
            return;
        }
        _hevoPosSender.AllPositionChanged();
    }

    /// <summary>
    /// Answers a QryConditionInfoToParent request by pushing the main account's currently valid
    /// condition orders through ConditionInteractHelper.
    /// </summary>
    private void NotifyCommands_QryConditionInfoToParent()
    {
        ConditionInteractHelper.ConditionOrderChanged(CondiOrderOp.GetValidOrder(TradeCallerManager.Main?.BrokerAccount));
    }

    /// <summary>
    /// Updates for other accounts are ignored. A null orderInfo means a bulk change and triggers a
    /// full resend of resting orders; otherwise only that order is sent.
    /// </summary>
    private void OrderCenter_OrderDataChanged(BrokerAccount account, OrderInfo orderInfo)
    {
        if (account != TradeCallerManager.Main?.BrokerAccount)
        {
            return;
        }
        if (orderInfo == null)
        {
            _hevoOrderSender.AllRestingOrderChanged();
        }
        else
        {
            _hevoOrderSender.SingleRestingOrderChanged(orderInfo);
        }
    }

    private void TradeTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Needs both the live button state and ClickCount == 2, so a single click or a double
        // click with a released button does nothing.
        if (Mouse.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
        {
            this.SetWindowState?.Invoke(WindowState.Normal);
        }
    }

    /// <summary>
    /// Handles hotkeys relayed by TRADE_SHORTCUT messages. Tab_Trade is forwarded only when this
    /// widget is visible in a Commerce build. The order hotkeys and Tab_CondOrder are forwarded
    /// whenever it is visible. The two Lightning keys and Setting open their windows even when it
    /// is hidden. Help, Tab_Quote and any other value do nothing, and the position of the default
    /// label does not matter.
    /// </summary>
    private void OnTradeShortCutFromQuote(HotkeyEnum hotkeyEnum)
    {
        switch (hotkeyEnum)
        {
        case HotkeyEnum.Tab_Trade:
            if (base.IsVisible && ApiController.Instance.productType == ProductType.Commerce)
            {
                NotifyCommands.Instance.InvokeTradeShortCut(hotkeyEnum);
            }
            break;
        default:
            return;
        case HotkeyEnum.Tab_CondOrder:
        case HotkeyEnum.Buy_Open:
        case HotkeyEnum.Sell_Open:
        case HotkeyEnum.Buy_Close:
        case HotkeyEnum.Sell_Close:
        case HotkeyEnum.Buy_CloseToday:
        case HotkeyEnum.Sell_CloseToday:
            if (base.IsVisible)
            {
                NotifyCommands.Instance.InvokeTradeShortCut(hotkeyEnum);
            }
            break;
        case HotkeyEnum.Lightning_CondOpen:
            ConditionInteractHelper.ShowConditionWindow("", TradeCallerManager.Main.BrokerAccount);
            CbasCenter.SendCbas(25063, FKeyInput.Shortcut, FMouseInput.Clearance_Click, "三键下单", "条件单");
            break;
        case HotkeyEnum.Lightning_StoplossOpen:
            StopLossOpenWindow.ShowStopLossOpenWindow(TradeCallerManager.Main.BrokerAccount);
            CbasCenter.SendCbas(25065, FKeyInput.Shortcut, FMouseInput.Clearance_Click, "三键下单", "止损开仓");
            break;
        case HotkeyEnum.Setting:
            SettingPageWindow.GetInstance(TradeCallerManager.Main.BrokerAccount).GotoPage(null, SettingType.Basic);
            break;
        case HotkeyEnum.Help:
        case HotkeyEnum.Tab_Quote:
            break;
        }
    }

    /// <summary>
    /// Runs the start-up work once: it records the discreet-order start mode, then queues
    /// ShowFormBeforeMain.
    /// </summary>
    private void TradeMainWidget_Loaded(object sender, RoutedEventArgs e)
    {
        if (_isFirstLoad)
        {
            _isFirstLoad = false;
            if (UserManger.Current.CurrentStartType == StartType.FromDiscreetOrderLogin)
            {
                _isOpenPriceBoxWithPriceType = true;
            }
            // Queued with InvokeAsync so the dialogs open after the current Loaded pass finishes
            // rather than inside the event.
            base.Dispatcher.InvokeAsync(ShowFormBeforeMain);
        }
    }

    /// <summary>
    /// Builds the two-row root: title bar on top, widgetContent (with TradeWidget) below.
    /// </summary>
    private Grid GetMainContentPanel()
    {
        Grid grid = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        // Row 0 is fixed at 30 pixels and row 1 takes the remaining height; the trailing index in
        // each AddChild call picks the row.
        grid.AddRows(new GridLength(30.0, GridUnitType.Pixel), new GridLength(1.0, GridUnitType.Star));
        grid.AddChild(TradeTitleBar, 0, 0);
        grid.AddChild(widgetContent, 0, 1);
        widgetContent.Children.Add(TradeWidget);
        return grid;
    }

    /// <summary>
    /// An async void method, so the try/catch is the only place its errors are handled. A failure
    /// in any step is logged and skips every later step, including the start-type window and
    /// account analysis.
    /// </summary>
    private async void ShowFormBeforeMain()
    {
        try
        {
            // ShowSettlement ends in a modal ShowDialog, so notices and everything after wait
            // until the settlement window closes.
            await ShowSettlement();
            await ShowNotify();
            await QuerySupport.HandleCompanyNotice(UserManger.Current.Company.CompanyName, UserManger.UserInfo.UserAccount);
            // Opens at most one extra window, chosen by how the program was started; start types
            // not listed open nothing here.
            switch (UserManger.Current.CurrentStartType)
            {
            case StartType.FromSettleQry:
            {
                SettleQryAndMfyPwdWindow settleQryAndMfyPwdWindow = new SettleQryAndMfyPwdWindow(AppManager.GetInstance().ParentWindow, TradeCallerManager.Main?.BrokerAccount);
                settleQryAndMfyPwdWindow.Show();
                break;
            }
            case StartType.FromCapitalTransfer:
            {
                TranferAccountWindow tranferAccountWindow = new TranferAccountWindow(AppManager.GetInstance().ParentWindow, TradeCallerManager.Main?.BrokerAccount);
                tranferAccountWindow.Show();
                break;
            }
            // The order box opens first, then the flag is cleared so later KJ_NEW_PRICE messages
            // can open or update the box.
            case StartType.FromDiscreetOrderLogin:
                ShowOrderBox(UserManger.Current.OtherParentArg);
                _isOpenPriceBoxWithPriceType = false;
                break;
            case StartType.FromCFMMC:
            {
                CFMMCWindow cFMMCWindow = new CFMMCWindow(TradeCallerManager.Main.BrokerAccount, null);
                cFMMCWindow.Show();
                break;
            }
            case StartType.FromCapitalTransferMonitor:
                ApiController.Instance.SendAsync(MsgType.CAPITAL_TRANSFORMONITOR, bool.TrueString);
                break;
            case StartType.FromOpenPriceBox:
                ShowTwoOpenBox("");
                break;
            case StartType.FromKeyBoard:
                CustomHelper.OpenKeyBoardOrderWindow(1);
                break;
            case StartType.FromMouseOrder:
                CustomHelper.OpenMouseOrderWindow();
                break;
            case StartType.FromQryForQuote:
                ShowQryForQuote();
                break;
            case StartType.FromHevo:
                AppManager.GetInstance().TradeMainWindow.Show();
                break;
            case StartType.FromConditionWindow:
                ConditionInteractHelper.OpenConditionLineSetWin(UserManger.Current.OtherParentArg);
                break;
            case StartType.FromAccountAnalyze:
                AccountAnalyzeWindow.ShowAccountAnalyzeWindow(TradeCallerManager.Main.BrokerAccount, null);
                break;
            case StartType.FromTrendBSMark:
                RequestTrendBSMark();
                break;
            }
            // A FromAccountAnalysisInvest start always starts analysis in the foreground
            // (isBackgroundAnalyze false). Any other start runs it in the background only if the
            // main account's CandleBSMarkSwitchs entry exists and is true, which
            // StartAccountAnalyze sets. A missing entry means no analysis.
            bool switchValue;
            if (UserManger.Current.CurrentStartType == StartType.FromAccountAnalysisInvest || (ChartConfigManager.ChartShowConfig.CandleBSMarkSwitchs.TryGetValue(TradeCallerManager.Main.BrokerAccount.AccountID, out switchValue) && switchValue))
            {
                StartAccountAnalyze(UserManger.Current.CurrentStartType != StartType.FromAccountAnalysisInvest);
            }
        }
        catch (Exception exception)
        {
            APMLogger.AddTradeExceptionAndLocal(exception, "TradeMainWidget.ShowFormBeforeMain", exception.ToString());
        }
    }

    /// <summary>
    /// Shows broker notices at most once per account per trade day. It loads the "Notice" XML from
    /// the FutureData folder under the base directory, records today's login for the main account,
    /// fetches notices only if none exist for this broker and trade day, and writes the file back.
    /// Several early returns leave the file unchanged.
    /// </summary>
    private async Task ShowNotify()
    {
        string dataDirectory = (string)ApplicationHelper.BaseDirectory.Clone();
        dataDirectory = Path.Combine(dataDirectory, "FutureData");
        try
        {
            NoticeInfo noticeInfo = dataDirectory.XmlDeserialize<NoticeInfo>("Notice");
            if (noticeInfo == null)
            {
                noticeInfo = new NoticeInfo();
            }
            // The trade day as an eight-digit yyyyMMdd string is the key for login dates, notice
            // dates and the clear date.
            string tradeDay = (await TradeHelper.GetCurrentTradeDay("210000")).ToString("yyyyMMdd");
            if (!string.IsNullOrEmpty(noticeInfo.LastClearDate))
            {
                DateTime lastClearDate = DateTime.ParseExact(noticeInfo.LastClearDate, "yyyyMMdd", null);
                // Counts whole calendar months from year and month only, ignoring the day. A clear
                // date in November and a current month of May the next year gives 1*12 + 5 - 11 =
                // 6, so the whole history is reset.
                if ((DateTime.Now.Year - lastClearDate.Year) * 12 + DateTime.Now.Month - lastClearDate.Month >= 6)
                {
                    noticeInfo = new NoticeInfo();
                    noticeInfo.LastClearDate = tradeDay;
                }
            }
            if (noticeInfo.LastLoginList == null)
            {
                noticeInfo.LastLoginList = new List<LastLoginInfo>();
            }
            // Without a main caller or its adapter config there is no account or broker to key on,
            // so nothing is shown or saved.
            if (TradeCallerManager.Main == null || TradeCallerManager.Main.AdapterCfg == null)
            {
                return;
            }
            // A matching entry whose date is already today's trade day means notices were handled
            // this trade day, so it returns without saving.
            LastLoginInfo lastLoginInfo = noticeInfo.LastLoginList.Find((LastLoginInfo item) => item.LastLoginAccount.Equals(TradeCallerManager.Main.AdapterCfg.BrokerAccount));
            if (lastLoginInfo == null)
            {
                lastLoginInfo = new LastLoginInfo(tradeDay, TradeCallerManager.Main.AdapterCfg.BrokerAccount);
                noticeInfo.LastLoginList.Add(lastLoginInfo);
            }
            else
            {
                if (lastLoginInfo.LastLoginDate.Equals(tradeDay))
                {
                    return;
                }
                lastLoginInfo.LastLoginDate = tradeDay;
            }
            // Notices are grouped per broker name; a missing group is created empty so the lookups
            // below can run.
            BrokerNotice brokerNotice = noticeInfo.BrokerNoticeList.Find((BrokerNotice item) => item.BrokerName.Equals(TradeCallerManager.Main.AdapterCfg.BrokerName));
            if (brokerNotice == null)
            {
                BrokerNotice item2 = new BrokerNotice
                {
                    BrokerName = TradeCallerManager.Main.AdapterCfg.BrokerName
                };
                noticeInfo.BrokerNoticeList.Add(item2);
                brokerNotice = item2;
            }
            // If notices for this broker are already stored under today's trade day, it returns
            // here without querying the counter or writing the file.
            if (brokerNotice.NoticeList.Find((Notice x) => x.NoticeDate.Equals(tradeDay)) == null)
            {
                ResultInfo<List<string>> resultInfo = await TradeCallerManager.Main.GetNoticeInfo();
                if (!resultInfo.IsError && resultInfo.Data != null && resultInfo.Data.Count != 0)
                {
                    foreach (string item3 in resultInfo.Data)
                    {
                        if (string.IsNullOrWhiteSpace(item3))
                        {
                            continue;
                        }
                        string text = item3;
                        // For CTP counters each '^' in a notice is replaced with CRLF before it is
                        // compared and stored.
                        if (TradeCallerManager.Main.CounterType == CounterType.CTP)
                        {
                            text = text.Replace("^", "\r\n");
                        }
                        // The comparison strips CR and LF on both sides, so the same notice text
                        // with different line breaks is stored only once.
                        if (brokerNotice.NoticeList.Find((Notice x) => x.Content.Replace("\r", "").Replace("\n", "").Equals(text.Replace("\r", "")
                            .Replace("\n", ""))) == null)
                        {
                            brokerNotice.NoticeList.Add(new Notice
                            {
                                NoticeDate = tradeDay,
                                Content = text
                            });
                        }
                    }
                }
                // The window is given the whole NoticeInfo and opens whenever this broker has any
                // stored notice, not only new ones. If the main caller is no longer valid, the
                // method returns before showing and before saving.
                if (brokerNotice.NoticeList.Count != 0)
                {
                    NoticeWindow noticeWindow = new NoticeWindow(AppManager.GetInstance().ParentWindow, noticeInfo);
                    if (!TradeCallerManager.Main.IsValid)
                    {
                        return;
                    }
                    noticeWindow.Show();
                }
            }
            else
            {
                return;
            }
            // Reached only after a counter query, so the updated login date and any new notices
            // are persisted here.
            string value = noticeInfo.XmlSerialize();
            XmlHelper.WriteXml(dataDirectory, "Notice", value);
        }
        catch (Exception exception)
        {
            APMLogger.AddTradeExceptionAndLocal(exception, "TradeMainWidget.ShowNotify", exception.ToString());
        }
    }

    /// <summary>
    /// Asks the counter for the settlement confirmation state. It continues only when ErrorNo is 0
    /// and Data is below zero; any other result, or a failure, shows nothing.
    /// </summary>
    private async Task ShowSettlement()
    {
        try
        {
            ResultInfo<int> resultInfo = await TradeCallerManager.Main.GetSettlementInfoConfirm();
            if (resultInfo.ErrorNo != 0 || resultInfo.Data >= 0)
            {
                return;
            }
            // The previous trade day is passed to GetSettlementInfo as an int built from its
            // yyyyMMdd text, and to the parser as a DateTime.
            DateTime lastTradeDay = await TradeHelper.GetLastTradeDay("170000");
            GetSettlementInfoArg arg = new GetSettlementInfoArg
            {
                TradingDay = int.Parse(lastTradeDay.ToString("yyyyMMdd"))
            };
            ResultInfo<string> resultInfo2 = await TradeCallerManager.Main.GetSettlementInfo(arg);
            if (resultInfo2.IsError || string.IsNullOrWhiteSpace(resultInfo2.Data))
            {
                return;
            }
            SettlementConfirmWindow settlementWindow = new SettlementConfirmWindow(resultInfo2.Data);
            // The settlement text is parsed for account analysis before the window opens. The
            // parser is disposed as soon as parsing completes.
            using (AccountAnalyzeLuaParse accountAnalyzeLuaParse = new AccountAnalyzeLuaParse())
            {
                await accountAnalyzeLuaParse.ParseSettlement(TradeCallerManager.Main.BrokerAccount, resultInfo2.Data, lastTradeDay);
            }
            // Declining the settlement restarts the program; ShowDialog blocks this method until
            // the window closes.
            settlementWindow.UnConfirmSettlement += RestartProgram;
            settlementWindow.ShowDialog();
        }
        catch (Exception exception)
        {
            APMLogger.AddTradeExceptionAndLocal(exception, "TradeMainWidget.ShowSettlement", exception.ToString());
        }
    }

    /// <summary>
    /// Commerce builds close every window and show a fresh login window in the same process. Other
    /// builds minimize the main window, start the current executable again with the saved
    /// arguments, then close everything.
    /// </summary>
    private void RestartProgram()
    {
        if (ApiController.Instance.productType == ProductType.Commerce)
        {
            AppManager.GetInstance().CloseAll();
            LoginWindow loginWindow = new LoginWindow();
            loginWindow.Show();
            return;
        }
        AppManager.GetInstance().TradeMainWindow.WindowState = WindowState.Minimized;
        string fileName = Process.GetCurrentProcess().MainModule.FileName;
        string text = null;
        if (UserManger.Current.ProgramArgs != null && UserManger.Current.ProgramArgs.Length != 0)
        {
            string[] programArgs = UserManger.Current.ProgramArgs;
            foreach (string str in programArgs)
            {
                text = text + " " + str;
            }
            // Drops the leading space added by the loop; arguments ["a", "b"] build " a b", which
            // becomes "a b".
            text = text?.Substring(1, text.Length - 1);
        }
        Process.Start(fileName, text);
        AppManager.GetInstance().CloseAll();
    }

    /// <summary>
    /// Expects exactly five comma-separated fields; any other count, or blank input, is ignored.
    /// The first two fields are parsed as doubles and the last three are passed as strings. If an
    /// OrderBoxWindow is already open, it is updated with the raw string instead of opening a new
    /// one.
    /// </summary>
    private void ShowOrderBox(string arg)
    {
        if (!string.IsNullOrWhiteSpace(arg))
        {
            string[] array = arg.Split(',');
            if (array.Length == 5)
            {
                // The PlaceAnOrder setting defaults to "true", so only an explicit other value
                // blocks the box and shows a tip.
                string text = SettingManager.Instance.GetValue(ConfigureKeys.PlaceAnOrder, "true", true);
                if (text != "true")
                {
                    MessageShow.ShowTip("点价下单未开启，请到下单设置界面开启！", AppManager.GetInstance().TradeMainWindow);
                    return;
                }
                // A field that does not parse leaves the value at 0, and no error is reported.
                double.TryParse(array[0], out var result);
                double.TryParse(array[1], out var result2);
                OrderBoxWindow openedWin = AppManager.GetInstance().GetOpenedWin<OrderBoxWindow>();
                if (openedWin == null)
                {
                    openedWin = new OrderBoxWindow(result, result2, array[2], array[3], array[4]);
                    openedWin.Show();
                }
                else
                {
                    openedWin.UpdateBox(arg);
                }
            }
        }
    }

    /// <summary>
    /// Opens the two-sided open window, or closes it if it is already open. A blank code falls back
    /// to the main code's DisplayCode.
    /// </summary>
    private void ShowTwoOpenBox(string displayCode)
    {
        if (string.IsNullOrWhiteSpace(displayCode))
        {
            displayCode = UserManger.Current.MainCode.DisplayCode;
        }
        OpenTwoSideWindow openedWin = AppManager.GetInstance().GetOpenedWin<OpenTwoSideWindow>();
        if (openedWin == null)
        {
            openedWin = new OpenTwoSideWindow(AppManager.GetInstance().ParentWindow, displayCode);
            openedWin.Show();
        }
        else
        {
            openedWin.Close();
        }
    }

    /// <summary>
    /// Opens the quote-request query window or closes an open one; option support is checked first.
    /// </summary>
    private void ShowQryForQuote()
    {
        if (!TradeHelper.SupportOption())
        {
            MessageShow.ShowTip("暂不支持期权交易");
            return;
        }
        QryForQuoteWindow openedWin = AppManager.GetInstance().GetOpenedWin<QryForQuoteWindow>();
        if (openedWin == null)
        {
            openedWin = new QryForQuoteWindow(AppManager.GetInstance().ParentWindow, QueryConfigsManager.QueryWidgetName.ForQuoteWindow.ToString());
            openedWin.Show();
        }
        else
        {
            openedWin.Close();
        }
    }

    /// <summary>
    /// The tip is marshaled to the UI thread because this can run off it. The contract string is
    /// split by Code_F into instrument and exchange for the request. ConfigureAwait(false) lets the
    /// continuation run off the UI thread.
    /// </summary>
    private async Task SendForQuote(string contract)
    {
        if (!TradeHelper.SupportOption())
        {
            await base.Dispatcher.InvokeAsync((Action)delegate
            {
                MessageShow.ShowTip("暂不支持期权交易");
            });
            return;
        }
        if (TradeCallerManager.Main == null)
        {
            return;
        }
        Code_F code_F = new Code_F(contract);
        SymbolInfo symbolInfo = new SymbolInfo
        {
            Symbol = code_F.InstrumentId,
            Exchange = code_F.Exchange
        };
        SymbolInfo obj = symbolInfo;
        await TradeCallerManager.Main.SendForQuote(obj).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Handles every message from ApiController. Some types are handled on the calling thread, and
    /// others are posted to the dispatcher. Awaiting BeginInvoke waits until the posted delegate
    /// has run, so code after it, such as the keyboard usage report, runs after the window opens.
    /// Unlisted types are ignored.
    /// </summary>
    public async void Provider_OnReceiveHevoMsg(MsgType msgType, string msg)
    {
        switch (msgType)
        {
        case MsgType.CLOSE_FUNCFORM:
            CloseWindow(msg);
            break;
        case MsgType.RESTORE:
        case MsgType.PopToFuntionForm:
            await base.Dispatcher.BeginInvoke((Delegate)new Action<string, MsgType>(ShowHideFuncWindow), msg, msgType);
            break;
        case MsgType.REQUEST_NEW_CODE:
        case MsgType.REQUEST_NEW_POSITION_LIST:
        case MsgType.REQUEST_NEW_CONDITION_LIST:
        case MsgType.REQUEST_NEW_STOP_LIST:
            HandleConditionRequest(msgType, msg);
            break;
        case MsgType.KJ_NEW_PRICE:
            await base.Dispatcher.BeginInvoke((Delegate)new Action<string>(delegate(string message)
            {
                if (!_isOpenPriceBoxWithPriceType)
                {
                    ShowOrderBox(message);
                }
            }), msg);
            break;
        case MsgType.KJ_MULTI_OPEN:
            await base.Dispatcher.BeginInvoke((Delegate)new Action<string>(delegate(string message)
            {
                ShowTwoOpenBox(message);
            }), msg);
            break;
        case MsgType.KEYBOARD_MSG:
            await base.Dispatcher.BeginInvoke((Delegate)new Action<string>(delegate
            {
                CustomHelper.OpenKeyBoardOrderWindow(1);
            }), msg);
            // Both branches send usage code 312; only the label argument differs, based on
            // CompanyCollection.IsMoNi for the main account.
            if (CompanyCollection.IsMoNi(TradeCallerManager.Main?.BrokerAccount))
            {
                CbasCenter.SendCbas(312, FKeyInput.Keyboard, FMouseInput.Clearance_Click, "模拟交易", "打开键盘下单");
            }
            else
            {
                CbasCenter.SendCbas(312, FKeyInput.Keyboard, FMouseInput.Clearance_Click, "实盘交易", "打开键盘下单");
            }
            break;
        case MsgType.MOUSEDOWN_MSG:
            await base.Dispatcher.BeginInvoke((Delegate)new Action<string>(delegate
            {
                CustomHelper.OpenMouseOrderWindow();
            }), msg);
            break;
        case MsgType.QRY_FOR_QUOTE:
            await base.Dispatcher.InvokeAsync(ShowQryForQuote);
            break;
        case MsgType.SEND_FOR_QUOTE:
            await SendForQuote(msg).ConfigureAwait(continueOnCapturedContext: false);
            break;
        case MsgType.STATE_CHANGE:
            TradeTitleBar.Provider_OnReceivePrivotecMsg(msgType, msg);
            break;
        case MsgType.TRADE_SHORTCUT:
            await base.Dispatcher.BeginInvoke((Action)delegate
            {
                // Parses msg as a HotkeyEnum name or number; text that matches neither is dropped
                // silently.
                if (Enum.TryParse<HotkeyEnum>(msg, out var result))
                {
                    OnTradeShortCutFromQuote(result);
                }
            });
            break;
        case MsgType.TO_MIN_PO:
            NotifyCommands.Instance.InvokePositionToSmallWindow();
            break;
        case MsgType.CONDITION_ORDERLINE:
            // A synchronous Invoke, so the message thread waits until the condition line window
            // has opened.
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                ConditionInteractHelper.OpenConditionLineSetWin(msg);
            });
            break;
        case MsgType.OPERATE_CONDITION_ORDER:
            ConditionInteractHelper.OperateConditionOrder(msg);
            break;
        case MsgType.OPEN_SELECTED_CONDITION_WINDOW:
            HandleConditionWindow(msg);
            break;
        case MsgType.NOTIFY_CONDITION_LINE_CODE:
            HandelConditionLineCode(msg);
            break;
        case MsgType.CANCEL_CONDITION_LINE_STATUS:
            HandleConditionLineStatus(msg);
            break;
        case MsgType.CLOSING_HEVO_BY_TRADE:
            HandleClosingHevoWindow(msg);
            break;
        case MsgType.STOP_ORDER:
            StopInteractHelper.OperateStopOrder(msg);
            break;
        case MsgType.MOTIFY_STOP_ORDER:
            StopInteractHelper.MotifyStopOrder(msg);
            break;
        case MsgType.REQUEST_TREND_BS_MARK:
            RequestTrendBSMark();
            break;
        case MsgType.START_ACCOUNT_ANALYZE:
            StartAccountAnalyze();
            break;
        }
    }

    /// <summary>
    /// Does nothing unless the main account supports condition orders and a ConditionLineSetWindow
    /// is open. The cancel is then queued to the UI thread without waiting.
    /// </summary>
    private void HandleConditionLineStatus(string msg)
    {
        if (TradeHelper.SupportCondiOrder(TradeCallerManager.Main.BrokerAccount))
        {
            ConditionLineSetWindow conditionWin = AppManager.GetInstance().GetOpenedWin<ConditionLineSetWindow>();
            if (conditionWin == null)
            {
                return;
            }
            Application.Current.Dispatcher.InvokeAsync((Action)delegate
            {
                conditionWin.CancelConditionLineStatus(msg);
            });
        }
    }

    /// <summary>
    /// Stores the code as UserManger.Current.HevoCurrentCode on the UI thread, then tells an open
    /// ConditionLineSetWindow that the code changed.
    /// </summary>
    private void HandelConditionLineCode(string msg)
    {
        if (!TradeHelper.SupportCondiOrder(TradeCallerManager.Main.BrokerAccount))
        {
            return;
        }
        Application.Current.Dispatcher.Invoke(delegate
        {
            Code_F hevoCurrentCode = new Code_F(msg);
            UserManger.Current.HevoCurrentCode = hevoCurrentCode;
            ConditionLineSetWindow openedWin = AppManager.GetInstance().GetOpenedWin<ConditionLineSetWindow>();
            if (openedWin != null)
            {
                openedWin.ConditionCodeChange();
            }
        });
    }

    /// <summary>
    /// Parses msg into a condition order and looks it up by ConditionID among the main account's
    /// valid orders; if it is not found, nothing happens. The SetCondOrderWindow is then toggled:
    /// opened in Modify mode with the stored order, or closed if already open.
    /// </summary>
    private void HandleConditionWindow(string msg)
    {
        BrokerAccount brokerAccount = TradeCallerManager.Main.BrokerAccount;
        CondiOrderInfo conditioninfo = ConditionInteractHelper.ToCondiOrderInfo(msg);
        CondiOrderInfo tmp = CondiOrderOp.GetValidOrder(brokerAccount).Find((CondiOrderInfo x) => x.ConditionID.Equals(conditioninfo.ConditionID));
        if (tmp == null)
        {
            return;
        }
        Application.Current.Dispatcher.Invoke(delegate
        {
            SetCondOrderWindow openedWin = AppManager.GetInstance().GetOpenedWin<SetCondOrderWindow>();
            if (openedWin == null)
            {
                openedWin = new SetCondOrderWindow(AppManager.GetInstance().ParentWindow, tmp, SetCondOrderType.Modify, storage: false);
                openedWin.Show();
            }
            else
            {
                openedWin.Close();
            }
        });
    }

    /// <summary>
    /// A msg containing "remove" is split on '_' and the second part is taken as the code:
    /// "remove_X" removes every entry equal to X. Any other msg adds its code once. It then raises
    /// the matching re-query, so the senders or condition handler push fresh data.
    /// </summary>
    private void HandleConditionRequest(MsgType msgType, string msg)
    {
        if (msg.Contains("remove"))
        {
            Code_F item = new Code_F(msg.Split('_')[1]);
            // The matches are copied with ToList before removal, because removing items from the
            // list while a lazy Where still reads it would fail.
            List<Code_F> list = UserManger.Current.MainTrendCodeList.Where((Code_F dr) => dr.Equals(item)).ToList();
            if (list.Count <= 0)
            {
                return;
            }
            foreach (Code_F item2 in list)
            {
                UserManger.Current.MainTrendCodeList.Remove(item2);
            }
            return;
        }
        Code_F item3 = new Code_F(msg);
        if (UserManger.Current.MainTrendCodeList.Where((Code_F dr) => dr.Equals(item3)).ToList().Count == 0)
        {
            UserManger.Current.MainTrendCodeList.Add(item3);
        }
        switch (msgType)
        {
        case MsgType.REQUEST_NEW_CODE:
            NotifyCommands.Instance.InvokeQryPositionInfoToParent();
            break;
        case MsgType.REQUEST_NEW_POSITION_LIST:
            NotifyCommands.Instance.InvokeQryOpenInfoToParent();
            break;
        case MsgType.REQUEST_NEW_CONDITION_LIST:
            NotifyCommands.Instance.InvokeQryConditionInfoToParent();
            break;
        case MsgType.REQUEST_NEW_STOP_LIST:
            NotifyCommands.Instance.InvokeQryStopInfoToParent();
            break;
        }
    }

    /// <summary>
    /// "0" shows a tip naming the first running strategy's type, if any. "1" saves the last symbol,
    /// column widths and window position, and clears the custom widget nodes. Any other value does
    /// nothing.
    /// </summary>
    private void HandleClosingHevoWindow(string msg)
    {
        if (msg == "0")
        {
            ITradeStrategy tradeStrategy = StrategyManager.Strategies.Values.FirstOrDefault();
            if (tradeStrategy != null)
            {
                this.Dispatcher.InvokeAsync((Action)delegate
                {
                    MessageShow.ShowTip(tradeStrategy.StrategyType.GetDescription() + "运行中，请手动结束后再关闭客户端");
                });
            }
        }
        if (!(msg == "1"))
        {
            return;
        }
        this.Dispatcher.InvokeAsync((Action)delegate
        {
            SettingManager.Instance.SetValue("LastSymbol", UserManger.Current.MainCode.InstrumentId);
            QueryConfigsManager.Instance.UpdateColumnWidth("");
            QueryConfigsManager.Instance.RemoveAllDiyWidgetNodes();
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                UserManger.Current.WindowPoint = new Point(window.Left, window.Top);
            }
        });
    }

    /// <summary>
    /// msg is the integer value of a WindowType. Only OrderBoxPwd, which closes an open
    /// OrderBoxWindow, and MainForm, which runs AppManager.ManualClose, are acted on; both are
    /// queued to the dispatcher.
    /// </summary>
    private void CloseWindow(string msg)
    {
        WindowType windowType = (WindowType)Convert.ToInt32(msg);
        if (windowType == WindowType.OrderBoxPwd)
        {
            OrderBoxWindow orderBoxPwdWindow = AppManager.GetInstance().GetOpenedWin<OrderBoxWindow>();
            if (orderBoxPwdWindow != null)
            {
                base.Dispatcher.InvokeAsync(delegate
                {
                    orderBoxPwdWindow.Close();
                });
            }
        }
        else if (windowType == WindowType.MainForm)
        {
            base.Dispatcher.InvokeAsync(delegate
            {
                AppManager.GetInstance().ManualClose();
            });
        }
    }

    /// <summary>
    /// For the main form, RESTORE toggles visibility. A hidden or collapsed window is made visible
    /// (if this widget is not visible) and embedded on the first show; a visible one is collapsed.
    /// PopToFuntionForm embeds on the first show when embedded, or makes the window visible when
    /// not embedded. The other window types toggle their window, except AccountAnalyze, which is
    /// always asked to show.
    /// </summary>
    private void ShowHideFuncWindow(string msg, MsgType msgType)
    {
        WindowType windowType = (WindowType)Convert.ToInt32(msg);
        if (windowType == WindowType.MainForm)
        {
            if (AppManager.GetInstance().TradeMainWindow == null)
            {
                return;
            }
            if (msgType == MsgType.RESTORE)
            {
                if (AppManager.GetInstance().TradeMainWindow.Visibility == Visibility.Collapsed || AppManager.GetInstance().TradeMainWindow.Visibility == Visibility.Hidden)
                {
                    if (!AppManager.GetInstance().TradeMainWidget.IsVisible)
                    {
                        AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Visible;
                    }
                    // Strategy starts (FromStartStrategy) never call SetEmbed, even on the first
                    // show.
                    if (firstShowMain && AppManager.GetInstance().Embed && UserManger.Current.CurrentStartType != StartType.FromStartStrategy)
                    {
                        TradeTitleBar.SetEmbed();
                    }
                }
                else
                {
                    AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Collapsed;
                }
            }
            else if (msgType == MsgType.PopToFuntionForm)
            {
                if (firstShowMain && AppManager.GetInstance().Embed && UserManger.Current.CurrentStartType != StartType.FromStartStrategy)
                {
                    TradeTitleBar.SetEmbed();
                }
                else if (!AppManager.GetInstance().Embed)
                {
                    AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Visible;
                }
            }
            // Cleared after any main-form message, including a RESTORE that collapsed the window,
            // so a later show never embeds.
            firstShowMain = false;
            return;
        }
        if (windowType == WindowType.SettleQry)
        {
            SettleQryAndMfyPwdWindow settleQryAndMfyPwdWindow = AppManager.GetInstance().GetOpenedWin<SettleQryAndMfyPwdWindow>();
            if (settleQryAndMfyPwdWindow == null)
            {
                settleQryAndMfyPwdWindow = new SettleQryAndMfyPwdWindow(AppManager.GetInstance().ParentWindow, TradeCallerManager.Main?.BrokerAccount);
                settleQryAndMfyPwdWindow.Show();
            }
            else
            {
                settleQryAndMfyPwdWindow.Close();
            }
        }
        else if (windowType == WindowType.CapitalTransfer)
        {
            TranferAccountWindow tranferAccountWindow = AppManager.GetInstance().GetOpenedWin<TranferAccountWindow>();
            if (tranferAccountWindow == null)
            {
                tranferAccountWindow = new TranferAccountWindow(AppManager.GetInstance().ParentWindow, TradeCallerManager.Main?.BrokerAccount);
                tranferAccountWindow.Show();
            }
            else
            {
                tranferAccountWindow.Close();
            }
        }
        else if (windowType == WindowType.CFMMPage)
        {
            CFMMCWindow cFMMCWindow = AppManager.GetInstance().GetOpenedWin<CFMMCWindow>();
            if (cFMMCWindow == null)
            {
                cFMMCWindow = new CFMMCWindow(TradeCallerManager.Main.BrokerAccount, null);
                cFMMCWindow.Show();
            }
            else
            {
                cFMMCWindow.Close();
            }
        }
        else if (windowType == WindowType.AccountAnalyze)
        {
            AccountAnalyzeWindow.ShowAccountAnalyzeWindow(TradeCallerManager.Main.BrokerAccount, null);
        }
    }

    /// <summary>
    /// Without a main account it does nothing. Otherwise it turns on the trend buy/sell mark
    /// setting if needed and raises the chart's request event.
    /// </summary>
    private void RequestTrendBSMark()
    {
        if (!(TradeCallerManager.Main?.BrokerAccount == null))
        {
            if (!ChartConfigManager.ChartShowConfig.IsTrendBSMarkEnabled)
            {
                ChartConfigManager.ChartShowConfig.IsTrendBSMarkEnabled = true;
            }
            ChartConfigManager.ExecuteEvent(ChartConfigEunm.RequestTrendBSMark);
        }
    }

    /// <summary>
    /// Returns at once if an analysis is already running or there is no main account. Otherwise, on
    /// the UI thread, it gets authorization through the agreement window and builds an analyzer for
    /// the main account; if either step returns null, it stops. It then starts analysis from the
    /// authorized start time and forwards progress, error and success to ConsoleEvents.
    /// </summary>
    private void StartAccountAnalyze(bool isBackgroundAnalyze = false)
    {
        if (AccountAnalyzeManager.Instance.IsProcessing || TradeCallerManager.Main?.BrokerAccount == null)
        {
            return;
        }
        this.Dispatcher.InvokeAsync(async delegate
        {
            AccountAuth accountAnalyzeAuth = await AccountAnalyzeAgreementWindow.TryGetAccountAnalyzeAuth(TradeCallerManager.Main.BrokerAccount, Application.Current.MainWindow);
            if (accountAnalyzeAuth != null)
            {
                IAccountAnalyze accountAnalyze = AccountAnalyzeFactory.MakeAccountAnalyze(TradeCallerManager.Main.BrokerAccount);
                if (accountAnalyze != null)
                {
                    // Setting the account's candle mark switch to true is what makes
                    // ShowFormBeforeMain start a background analysis on later starts.
                    if (!ChartConfigManager.ChartShowConfig.CandleBSMarkSwitchs.TryGetValue(TradeCallerManager.Main.BrokerAccount.AccountID, out var switchValue) || !switchValue)
                    {
                        ChartConfigManager.ChartShowConfig.CandleBSMarkSwitchs[TradeCallerManager.Main.BrokerAccount.AccountID] = true;
                    }
                    accountAnalyze.DefaultStartTime = accountAnalyzeAuth.starttime;
                    accountAnalyze.IsBackgroundAnalyze = isBackgroundAnalyze;
                    accountAnalyze.StartAnalyzeAsync();
                    accountAnalyze.RequestSettlementProgressing += delegate(double value)
                    {
                        ConsoleEvents.InvokeAccountAnalyzing(value);
                    };
                    accountAnalyze.RequestSettlementError += delegate
                    {
                        ConsoleEvents.InvokeAccountAnalyzeError();
                    };
                    accountAnalyze.RequestSettlementSuccess += delegate
                    {
                        ConsoleEvents.InvokeAccountAnalyzeSuccess();
                        // After a successful analysis the chart is told to refresh its trend
                        // buy/sell marks.
                        ChartConfigManager.ExecuteEvent(ChartConfigEunm.RefreshTrendBSMark);
                    };
                }
            }
        });
    }

    /// <summary>
    /// Removes each subscription added in the constructor. The Loaded and title bar handlers and
    /// the AppManager reference are left as they are.
    /// </summary>
    public void ManualDispose()
    {
        ApiController.Instance.OnApiControllerReceiveMsg -= Provider_OnReceiveHevoMsg;
        NotifyCommands.Instance.QryPositionInfoToParent -= _hevoPosSender.AllPositionChanged;
        NotifyCommands.Instance.QryOpenInfoToParent -= _hevoOrderSender.AllRestingOrderChanged;
        NotifyCommands.Instance.QryConditionInfoToParent -= NotifyCommands_QryConditionInfoToParent;
        DataCenterManger.PositionCenter.PositionUpdatedNotify -= PositionCenter_PositionUpdatedNotify;
        DataCenterManger.OrderCenter.OrderDataChanged -= OrderCenter_OrderDataChanged;
    }
}
