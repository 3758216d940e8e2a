/*
 * Shows trade log messages for a chosen set of accounts in a read-only text box. Every message
 * raised by NotifyCommands.PrintLogMessage is kept in _logMessage, newest first, under _objLock,
 * whatever account it belongs to. Only messages for the selected accounts are appended to the box,
 * on its dispatcher at background priority. ChangeAccount and ClearLog rebuild the box text from
 * the stored list. Dispose removes the subscription. TradeLogManager separately collects the raw
 * message strings in a static list.
 */
using Flight.Base;
using Flight.TradeCenter;
using Privotec.UI;
using Privotec.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Flight.FutureTrader.Controls
{
    public class TradeLogControl : UserControl, IDisposable
    {
        TextBox txtLogger;
        /// <summary>
        /// Accounts whose messages are shown; null shows nothing.
        /// </summary>
        List<BrokerAccount> _selectAccounts;
        readonly object _objLock = new object();
        ScrollViewer scrollview = new ScrollViewer()
        {
            Margin = new Thickness(1, 1, 1, 1),
            VerticalAlignment = VerticalAlignment.Stretch,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        /// <summary>
        /// Log entries for all accounts, newest at index 0, guarded by _objLock.
        /// </summary>
        List<TradeLogModel> _logMessage = new List<TradeLogModel>();

        public TradeLogControl(List<BrokerAccount> accounts, bool allLogs = false)
        {
            _selectAccounts = accounts;
            scrollview.SetBorderBrushKey(BrushKeys.L1);
            scrollview.Content = GetLogPanel(allLogs);
            Content = scrollview;
            Jalsavan.Sdk.NotifyCommands.Instance.PrintLogMessage += Instance_PrintLogMessage;
        }

        /// <summary>
        /// Placeholder text, replaced by the first message that is shown.
        /// </summary>
        readonly string defaultLogText = "暂无交易记录";

        public UIElement GetLogPanel(bool allLogs = false)
        {
            txtLogger = new TextBox()
            {
                Text = defaultLogText,
                TextWrapping = TextWrapping.Wrap,
                Padding = new Thickness(8, 8, 8, 8),
                IsReadOnly = true,
                BorderThickness = new Thickness(0)
            };
            txtLogger.SetResourceReference(FontSizeProperty, FontKeys.Smaller);
            txtLogger.SetForegroundKey(BrushKeys.DataUnchanged);

            return txtLogger;
        }

        private void Instance_PrintLogMessage(BrokerAccount account, string arg1)
        {
            PrintLog(account, arg1);
        }

        public void PrintLog(BrokerAccount account, string msg)
        {
            TradeLogModel model = new TradeLogModel()
            {
                AddTime = DateTime.Now,
                Account = account,
                Message = msg
            };
            // The entry is stored for every account, but only selected accounts go on to be
            // displayed.
            lock (_objLock)
            {
                _logMessage.Insert(0, model);
                if (_selectAccounts == null || _selectAccounts.Contains(account) == false)
                {
                    return;
                }
            }
            if (txtLogger != null)
            {
                // InvokeAsync runs the append on the text box's dispatcher thread, whichever
                // thread raised the message.
                txtLogger.Dispatcher.InvokeAsync(() =>
                {
                    if (txtLogger.Text == defaultLogText)
                    {
                        txtLogger.Text = string.Empty;
                    }
                    txtLogger.AppendText(GetText(model));
                    scrollview.ScrollToEnd();
                }, DispatcherPriority.Background);
            }
        }

        string GetText(TradeLogModel model)
        {
            // The account name prefix is added only when more than one account is selected. A
            // message reads for example "09:30:05(本机时间): 委托成功".
            string account = _selectAccounts.Count > 1 ? TradeAccountManager.GetFullAccountName(model.Account) + " " : string.Empty;
            return string.Format("{0:HH:mm:ss}(本机时间): {1}{2}\r\n", model.AddTime, account, model.Message);
        }

        /// <summary>
        /// Replaces the selection and rebuilds the text from stored entries of those accounts,
        /// listed newest first.
        /// </summary>
        public void ChangeAccount(List<BrokerAccount> accounts)
        {
            StringBuilder sb = new StringBuilder();
            lock (_objLock)
            {
                _selectAccounts = accounts;
                foreach (var item in _logMessage.FindAll(model => accounts.Contains(model.Account)))
                {
                    sb.Append(GetText(item));
                }
            }
            txtLogger.Text = sb.ToString();
        }

        /// <summary>
        /// Skips the newest `number` matching entries and rebuilds the text from the older ones,
        /// newest first. For example, with five entries and number 2, the three oldest remain
        /// visible.
        /// </summary>
        public void ClearLog(int number)
        {
            StringBuilder sb = new StringBuilder();
            lock (_objLock)
            {
                foreach (var item in _logMessage.FindAll(x => _selectAccounts.Contains(x.Account)).Skip(number))
                {
                    sb.Append(GetText(item));
                }
                // The list is emptied once the box text has been built from it.
                _logMessage.Clear();
            }
            txtLogger.Text = sb.ToString();
        }

        /// <summary>
        /// Empties both the stored list and the box, with no placeholder restored.
        /// </summary>
        public void ClearLog()
        {
            _logMessage.Clear();
            txtLogger.Text = string.Empty;
        }

        /// <summary>
        /// Only removes the log subscription; the stored entries stay.
        /// </summary>
        public void Dispose()
        {
            Jalsavan.Sdk.NotifyCommands.Instance.PrintLogMessage -= Instance_PrintLogMessage;
        }
    }

    internal class TradeLogManager
    {
        /// <summary>
        /// Unsubscribing first means repeated Init calls keep a single handler.
        /// </summary>
        public static void Init()
        {
            _listLogs = new List<string>();
            Jalsavan.Sdk.NotifyCommands.Instance.PrintLogMessage -= Instance_PrintLogMessage;
            Jalsavan.Sdk.NotifyCommands.Instance.PrintLogMessage += Instance_PrintLogMessage;
        }


        private static void Instance_PrintLogMessage(BrokerAccount account, string arg1)
        {
            AddLogToList(arg1);
        }




        static List<string> _listLogs = new List<string>();
        public static void AddLogToList(string msg)
        {
            _listLogs.Add(msg);
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public static List<string> GetLogList()
        {
            return _listLogs;
        }

        /// <summary>
        /// Swaps in a new list, so a list returned earlier by GetLogList keeps its old contents.
        /// </summary>
        public static void ClearLogs()
        {
            _listLogs = new List<string>();
        }
    }

    /// <summary>
    /// One log line: local time added, owning account and message text.
    /// </summary>
    class TradeLogModel
    {
        public DateTime AddTime { set; get; }
        public BrokerAccount Account { get; set; }
        public string Message { get; set; }
    }
}
