/*
 * Provides a contract code search box with an optional lock toggle, and keeps its text in step
 * with the user's main contract code. Typing starts RequestCodes, which filters cached contract
 * lists by product and prefix, adds matches from the stock name cache, and fills the CodeResults
 * list shown in a popup under the box. A choice made by keyboard or from the list goes through
 * SetText, which raises CodeChanged; the _isChangingBySelf flag keeps such programmatic edits from
 * starting a new search. Lock state and main code changes arrive as NotifyCommands events, and
 * Dispose removes those subscriptions.
 */
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Ths.Sdk;
using Ths.Sdk.StockNameQuery;
using Flight.API;
using Flight.Base;
using Flight.Sdk;
using Hevo.Core;
using Hevo.Common;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.CompositeControl;
using Hevo.Core.DataModel;

namespace Flight.FutureTrader.Controls
{
    public class FlightSecuritySearch : Widget, IDisposable
    {
        /// <summary>
        /// 期权输入框是否是订阅的
        /// </summary>
        public bool IsEqualMainCode { get; set; } = true;
        /// <summary>
        /// 合约搜索框是否捕获空格热键
        /// </summary>
        public bool CatchSpaceHotKey { get; set; } = true;//默认true

        /// <summary>
        /// Set around programmatic writes to txtMain.Text so TxtMain_TextChanged treats them as not
        /// typed by the user and skips the search.
        /// </summary>
        private bool _isChangingBySelf = false;
        public ProductClass ProductClass { get; set; }
        public  string ContractCode { get; set; }

        /// <summary>
        /// Raised by SetText after each programmatic change, which covers Enter in the box, a pick
        /// from the list, and a main code change that alters the text.
        /// </summary>
        public event Action<Code_F> CodeChanged;

        CodeResults searchResult = new CodeResults();

        /// <summary>
        /// Hosts the search results under the text box; with StaysOpen false the popup closes when
        /// the user clicks outside it.
        /// </summary>
        Popup layout_popup = new Popup
        {
            AllowsTransparency = true,
            StaysOpen = false
        };

        Grid root = new Grid();
        ColumnDefinition column = new ColumnDefinition();
        /// <summary>
        /// The fixed 18 pixel column holds the lock icon, and the first column takes the remaining
        /// width for the text box.
        /// </summary>
        ColumnDefinition second_column = new ColumnDefinition() { Width = new GridLength(18, GridUnitType.Pixel) };
        RowDefinition row = new RowDefinition();
        public TextBoxHotKeyControl txtMain = new TextBoxHotKeyControl() { VerticalContentAlignment = VerticalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, IsUndoEnabled = false };
        Label lblLockImage = new Label() { Height = 24, VerticalAlignment = VerticalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(0) };
        HevoIcon iconLock = new HevoIcon("DrawingGroup.TradeLock") { Width = 16 };
        HevoIcon iconUnlock = new HevoIcon("DrawingGroup.TradeUnLock") { Width = 16 };

        public FlightSecuritySearch(bool showLock = true, ProductClass productClass = ProductClass.NONE)
        {
            txtMain.SetResourceReference(TextBox.CaretBrushProperty, BrushKeys.T3);
            BorderThickness = new Thickness(1);
            layout_popup.Child = searchResult;
            layout_popup.PlacementTarget = txtMain;
            layout_popup.Placement = PlacementMode.Bottom;
            layout_popup.HorizontalOffset = -1;
            SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);
            SetResourceReference(Control.BackgroundProperty, BrushKeys.F1);
            IntegrateInto();
            root.ColumnDefinitions.Add(column);
            root.ColumnDefinitions.Add(second_column);
            root.RowDefinitions.Add(row);
            if (showLock)
            {
                // The starting icon and editability follow the stored lock flag: a locked main
                // code shows iconLock and disables typing.
                lblLockImage.Content = UserManger.Current.IsMainCodeLocked?iconLock:iconUnlock;
                txtMain.IsEnabled = !UserManger.Current.IsMainCodeLocked;
                UpdateToolTipWhenHotKeyChange();
                root.AddChildFLight(lblLockImage, 1, 0, 1, 1);
                lblLockImage.MouseDown += (sender, e) =>
                {
                    SendLock();
                };
                // Lock changes from any search box come back through ChangeLockState, including
                // this box's own changes made through SendLock; Dispose removes the handler.
                NotifyCommands.Instance.OnLockCodeEvent += ChangeLockState;
            }
            ProductClass = productClass;
            root.AddChildFLight(txtMain, 0, 0, 1, 1);

            MouseEnter += (sender, e) =>
            {
                SetResourceReference(Control.BorderBrushProperty, BrushKeys.L2);
            };

            MouseLeave += (sender, e) =>
            {
                SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);
            };

            txtMain.PreviewKeyDownAction += TxtMain_PreviewKeyDownAction;

            txtMain.GotFocus += (sender, e) =>
            {
                SetResourceReference(Control.BorderBrushProperty, BrushKeys.L2);
                // On focus the box is refilled with the current main code, unless the result list
                // holds keyboard focus or IsEqualMainCode is off; the flag keeps this refill from
                // opening the popup.
                if (!searchResult.IsKeyboardFocused && IsEqualMainCode)
                {
                    _isChangingBySelf = true;

                    txtMain.Text = UserManger.Current.MainCode.ToString();

                    _isChangingBySelf = false;
                }
            };
            txtMain.LostFocus += (sender, e) =>
            {
                SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);
            };
            txtMain.TextChanged += TxtMain_TextChanged;
            searchResult.CodeSelected += SearchResult_CodeSelected;

            txtMain.SetBinding(TextBlock.TextProperty, new Binding(".") { Source = ContractCode });

            // These handlers stay registered until Dispose removes them.
            NotifyCommands.Instance.MainCodeChanged += Current_MainCodeChanged;
            ConsoleEvents.ChangeHotKeyExplain += UpdateHotKeytoText;

            Content = root;
        }

        private void TxtMain_PreviewKeyDownAction(HotkeyEnum hotkeyEnum,object o, KeyEventArgs e)
        {
            // With CatchSpaceHotKey off, Space goes to the text box and is never treated as a
            // hotkey here.
            if (e.Key == Key.Space && CatchSpaceHotKey == false)
                return;
           
            if (hotkeyEnum == HotkeyEnum.OpenTradeMainWindow)
            {
                // The main window is hidden only when it is standalone rather than embedded,
                // visible, and the product is HOME_FUTURES; otherwise the key is not marked
                // handled.
                if (AppManager.GetInstance().Embed == false && AppManager.GetInstance().TradeMainWindow.IsVisible && ApiController.Instance.productType == ProductType.HOME_FUTURES)
                {
                    AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Hidden;
                    layout_popup.IsOpen = false;
                    e.Handled = true;
                    HotKeyManager.SendAction(hotkeyEnum);
                }
            }
            else if (hotkeyEnum == HotkeyEnum.OpenTradeWindow)
            {
                // OpenTradeWindow is always forwarded and swallowed, whatever the popup shows.
                NotifyCommands.Instance.InvokeTradeShortCut(HotkeyEnum.OpenTradeWindow);
                e.Handled = true;
            }
            else if (searchResult.MainListBox.IsVisible && searchResult.MainListBox.Items.Count > 0)
            {
                // List keys apply only while the result list is visible and has entries. Enter
                // commits the selected item's Tag through SetText; when nothing is selected, Enter
                // does nothing here.
                if (e.Key == Key.Return)
                {
                    var handleItem = searchResult.MainListBox.SelectedItem;
                    if (handleItem != null)
                    {
                        layout_popup.IsOpen = false;
                        string value = (handleItem as ListBoxItem).Tag as string;
                        Code_F code_f = new Code_F(value);
                        SetText(code_f);
                    }

                }
                else if (e.Key == Key.Down)
                {
                    // Down moves keyboard focus into the results and advances one item, but only
                    // when an item is already selected; index 0 becomes 1.
                    if (searchResult.MainListBox.SelectedIndex != -1)
                    {
                        searchResult.Focus();
                        searchResult.MainListBox.SelectedIndex++;
                    }
                }
                else if (e.Key == Key.Up)
                {
                    // Up leaves focus in the text box and stops at the first item.
                    if (searchResult.MainListBox.SelectedIndex > 0)
                    {
                        searchResult.MainListBox.SelectedIndex--;
                    }
                }

            }
        }

        private void TxtMain_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Hidden controls and flagged writes from SetText or GotFocus start no search; the
            // caret is only moved after the last character.
            if (!this.IsVisible || _isChangingBySelf)
            {

                //无法处理时光标回到最后一位
                if (txtMain.IsKeyboardFocused && txtMain.IsVisible)
                {
                    txtMain.SelectionStart = txtMain.Text.Length;
                }
                return;
            }

            // Raised for every user edit, and before the empty check, so clearing the box also
            // raises it.
            NotifyCommands.Instance.InvokeOnTextChangedLostFocus();

            if (string.IsNullOrEmpty(txtMain.Text))
            {
                // Empty text closes the popup without running a query.
                layout_popup.IsOpen = false;
                return;
            }
            // RequestCodes is not awaited, so the popup opens at once and fills in when the query
            // finishes; a reply for text that has since changed is dropped.
            RequestCodes(txtMain.Text);
            searchResult.MaxHeight = 200;
            layout_popup.IsOpen = true;
        }

        private void SearchResult_CodeSelected(Code_F obj)
        {
            // Before the code is applied, a TAS pick also sends an event through
            // CbasCenter.SendCbas.
            if (obj.IsTAS())
            {
                CbasCenter.SendCbas(137, FKeyInput.Mouse, FMouseInput.Left, "选择TAS合约", "合约搜索框");
            }

            SetText(obj);
        }

        private void Current_MainCodeChanged(MainCodeArgs mainCodeArgs)
        {
            // The display strings are compared, so a main code that already matches the text
            // neither rewrites it nor raises CodeChanged.
            if (txtMain.Text != mainCodeArgs.newCode.ToString())
            {
                SetText(mainCodeArgs.newCode);
            }
        }

        /// <summary>
        /// The flag is cleared only after the assignment because TextChanged fires inside the Text
        /// setter; CodeChanged is raised even when the text was already equal.
        /// </summary>
        public void SetText(Code_F code)
        {
            _isChangingBySelf = true;
            txtMain.Text = code.ToString();
            _isChangingBySelf = false;
            CodeChanged?.Invoke(code);
        }
        
        public async Task RequestCodes(string text)
        {
            // 先处理常规期货
            // 优先从行情接口返回的结果中查找并筛序当前产品的合约
            var codes = QuerySupport.ContractInfosFromQuotes.Count > 0 ? QuerySupport.ContractInfosFromQuotes : UserManger.Current.ContractInfos;
            // A control built with ProductClass.NONE follows the user's current product class.
            var product = ProductClass == ProductClass.NONE ? UserManger.Current.ProductClass : ProductClass;
            codes = codes?.FindAll(x => x.ProductClass == product);

            // With no contracts for the product, the method returns before touching the result
            // list or the stock name cache.
            if (codes == null || codes.Count == 0) return;

            var resultList = new List<string>();
            var upper = text.ToLower();
            foreach (var item in codes)
            {
                // At most 100 entries come from the contract lists; stock name results added later
                // do not count toward this cap.
                if (resultList.Count >= 100) break;

                // Symbols match by case-insensitive prefix and contract names by exact-case
                // prefix. For example, text "ab" matches symbol "AB12" because both sides are
                // lowercased first.
                if (item.Symbol.ToLower().StartsWith(upper) ||
                    item.ContractName.StartsWith(text))
                {
                    AddResultCode(resultList, item, product);
                }
                else if (text.Length > 1 &&
                    item.Exchange == Exchange_F.IDEALPRO &&
                    product == ProductClass.HOME_FUTURES)
                {
                    var code = new Code_F(item.Symbol);
                    if (code.DisplayCode.ToLower().Contains(upper))
                    {
                        resultList.Add(code.DisplayCode);
                    }
                }
            }
            // Only the contract matches are sorted; stock name results are appended afterwards in
            // query order, skipping duplicates.
            resultList.Sort();

            //解决输入4节点等合约中大量4开头合约数据前后顺序无法确定的问题
            var stockNames = await SelectFromStockNameTable(text, product);
            if (text != txtMain.Text)
                return;
            stockNames.ForEach(x =>
            {
                if (!resultList.Contains(x))
                {
                    resultList.Add(x);
                }
            });

            searchResult.SetResult(resultList, text);
            // If an item ends up selected and its Tag equals the typed text ignoring case, the
            // text is rewritten to that code's form and CodeChanged fires, so typing a full code
            // commits it without Enter.
            if (searchResult.MainListBox.SelectedItem != null)
            {
                var content = (searchResult.MainListBox.SelectedItem as ListBoxItem).Tag.ToString();

                if (txtMain.Text.ToUpper().Equals(content.ToUpper()))
                {
                    Code_F temp = new Code_F(content);

                    SetText(temp);
                }
            }
        }

        /// <summary>
        /// Formats prefix matches: IDEALPRO contracts under HOME_FUTURES appear as
        /// Code_F.DisplayCode, all others as the raw Symbol.
        /// </summary>
        private static void AddResultCode(List<string> resultList, ContractInfo contract, ProductClass product)
        {
            if (contract.Exchange == Exchange_F.IDEALPRO &&
                product == ProductClass.HOME_FUTURES)
            {
                var temp = new Code_F(contract.Symbol);
                resultList.Add(temp.DisplayCode);
            }
            else
            {
                resultList.Add(contract.Symbol);
            }
        }

        /// <summary>
        /// Turns stock name cache rows for key into display codes of the given product. Each row
        /// starts as Code_F._badValue and is replaced only by the mapping for its product and
        /// market, so rows of other products are dropped by the IsBad check.
        /// </summary>
        private async Task<List<string>> SelectFromStockNameTable(string key, ProductClass product = ProductClass.HOME_FUTURES)
        {
            var ret = new List<string>();

            foreach (System.Data.DataRow row in (await StockNameCache.Instance.AsyncQueryByKey(key)).Rows)
            {
                var temp = Code_F._badValue;

                var codeString = row["CODE"].ToString();
                // Rows whose code contains any of these four digit runs are skipped before the
                // market is parsed.
                if (codeString.Contains("9999")
                    || codeString.Contains("8888")
                    || codeString.Contains("7777")
                    || codeString.Contains("6666"))
                {
                    continue;
                }

                var market = Hevo.Core.Market.Parse(row["MARKET"].ToString());

                if (product == ProductClass.HOME_FUTURES && market.IsHomeFutures())
                {
                    temp = new Code_F(codeString);
                }

                if (product == ProductClass.HOME_OPTION &&
                    market.IsProOrderOption())
                {
                    // Option rows are translated from THSCode to ExchangeCode through
                    // QuerySupport.OptionCodes; an option not found there keeps the bad value and
                    // is dropped.
                    var optoin = QuerySupport.OptionCodes.Find(x => x.THSCode.Equals(codeString));
                    if (optoin != null)
                    {
                        temp = new Code_F(optoin.ExchangeCode);
                    }
                }

                if (product == ProductClass.ARBITRAGE &&
                    market.IsArbitrageMarket())
                {
                    string codestring = "";
                    // Arbitrage rows take the exchange code that ArbitrageContractManager returns
                    // for the row's code.
                    ArbitrageContractManager.Instance.TryGetExchangeCode(codeString, out codestring);
                    temp = new Code_F(codestring);
                }

                if (temp.IsBad == false)
                {
                    ret.Add(temp.DisplayCode);
                }
            }
            return ret;
        }

        /// <summary>
        /// The setter writes txtMain.Text without the flag, so setting it on a visible control runs
        /// the search just as typing does.
        /// </summary>
        public string Text
        {
            get { return txtMain.Text; }
            set { txtMain.Text = value; }
        }

        /// <summary>
        /// Merges the text box and the lock label into the widget's single outer border: the box
        /// loses its own border, and the label keeps only a left line in L1 as a divider.
        /// </summary>
        public void IntegrateInto()
        {
            txtMain.BorderThickness = new Thickness(0);
            lblLockImage.BorderThickness = new Thickness(1, 0, 0, 0);
            lblLockImage.SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);
            txtMain.SetBackgroundKey(BrushKeys.Transparent);
            lblLockImage.SetBackgroundKey(BrushKeys.Transparent);
        }

        /// <summary>
        /// Toggles the lock. An enabled box means the code is currently unlocked, so true is
        /// broadcast and stored. The broadcast reaches ChangeLockState of every subscribed search
        /// box, including this one.
        /// </summary>
        public void SendLock()
        {
            var isLock = txtMain.IsEnabled;
            NotifyCommands.Instance.InvokeOnLockCodeEvent(isLock);
            UserManger.Current.IsMainCodeLocked = isLock;
        }

        public void ChangeLockState(bool isLock)
        {
            // Typing is disabled while locked, and the icon is swapped to match.
            txtMain.IsEnabled = !isLock;
            lblLockImage.Content = isLock ? iconLock : iconUnlock;
            UpdateToolTipWhenHotKeyChange();
        }

        /// <summary>
        /// Only a change to the OpenTradeWindow hotkey affects the tooltip.
        /// </summary>
        private void UpdateHotKeytoText(HotkeyEnum hotkeyEnum)
        {
            if (hotkeyEnum == HotkeyEnum.OpenTradeWindow)
            {
                UpdateToolTipWhenHotKeyChange();
            }
        }

        private void UpdateToolTipWhenHotKeyChange()
        {
            // Reads the key text of the enabled global OpenTradeWindow hotkey, or null when none
            // is enabled; the value "无" is cleared to an empty string, so the tooltip shows only
            // the verb.
            var name = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable).SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.OpenTradeWindow)?.GlobalHotKeyValue;
            name = name == "无" ? string.Empty : name;
            // Only the icon for the current lock state gets a new tooltip; the other icon keeps
            // its older text until the state flips and this runs again.
            if (UserManger.Current.IsMainCodeLocked == true)
            {
                iconLock.ToolTip = "解锁" + name;
            }
            else
            {
                iconUnlock.ToolTip = "锁定" + name;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes the handlers added to the shared event sources, whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ConsoleEvents.ChangeHotKeyExplain -= UpdateHotKeytoText;
            NotifyCommands.Instance.MainCodeChanged -= Current_MainCodeChanged;
            NotifyCommands.Instance.OnLockCodeEvent -= ChangeLockState;
        }
    }
}
