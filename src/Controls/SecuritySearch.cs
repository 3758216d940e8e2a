/*
 * A contract-code input box that searches as the user types and shows the matches in a popup list.
 * Each text edit calls RequestCodes, which filters the user's loaded contract list for the current
 * product class, or asks a remote dictionary service when that list is empty, then hands the
 * sorted codes to the popup. A pick made by Return, by the popup's own selection event, or by an
 * exact match of the typed text raises CodeChanged; the Return and exact-match paths also set the
 * application-wide code. The isChangingBySelf flag marks text written by code, so those writes do
 * not start a search. The constructor subscribes to shared NotifyCommands events, and
 * ManualDispose removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Flight.Util;
using Flight.Sdk;
using System.Reflection;
using Flight.Company.Sdk;
using Flight.Base;
using Path = System.IO.Path;
using Newtonsoft.Json.Linq;
using System.Windows.Media;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// 个股输入框类
    /// </summary>
    public class SecuritySearch : Widget, Integrate, IManualDispose
    {
        /// <summary>
        /// Popup content holding the match list; RequestCodes fills it and the key handler reads
        /// its selection.
        /// </summary>
        CodeResults searchResult = new CodeResults();
        /// <summary>
        /// StaysOpen false lets a click outside the popup close it.
        /// </summary>
        Popup layout_popup = new Popup()
        {
            AllowsTransparency = true,
            StaysOpen = false,
        };
        Grid root = new Grid();

        ColumnDefinition column = new ColumnDefinition();
        /// <summary>
        /// Fixed 18-pixel column for the lock icon label.
        /// </summary>
        ColumnDefinition second_column = new ColumnDefinition() { Width = new GridLength(18, GridUnitType.Pixel) };

        RowDefinition row = new RowDefinition();

        public TextBox txtMain = new TextBox()
        {
            VerticalContentAlignment = VerticalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsUndoEnabled = false,
        };

        Label lblImage = new Label()
        {
            Height = 24,
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Padding = new Thickness(0, 0, 0, 0),
        };

        /// <summary>
        /// Set around programmatic writes to txtMain.Text so the TextChanged handler skips
        /// searching.
        /// </summary>
        public bool isChangingBySelf;
        /// <summary>
        /// When false, changes to the application main code are ignored by Current_MainCodeChanged.
        /// </summary>
        public bool IsFollowMainCode { get; set; } = true;
        public string ContractCode { get; set; }
        /// <summary>
        /// Text of the latest search, used to drop replies to older searches and as the remote
        /// query.
        /// </summary>
        private string _input_string;
        private double _height;

        /// <summary>
        /// Raised with the chosen code after a pick, an exact match or a followed main-code change.
        /// </summary>
        public event Action<Code_F> CodeChanged;

        HevoIcon icon_lock = new HevoIcon("DrawingGroup.TradeLock") { Width = 16, ToolTip = "解锁Shift+F" };
        HevoIcon icon_unlock = new HevoIcon("DrawingGroup.TradeUnLock") { Width = 16, ToolTip = "锁定Shift+F" };

        public SecuritySearch(bool showLock = true)
        {
            this.BorderThickness = new Thickness(1);
            layout_popup.Child = searchResult;
            layout_popup.PlacementTarget = txtMain;
            layout_popup.Placement = PlacementMode.Bottom;
            layout_popup.HorizontalOffset = -1;

            this.SetResourceReference(BorderBrushProperty, BrushKeys.BackgroundF3);
            this.SetResourceReference(BackgroundProperty, BrushKeys.Module);
            txtMain.SetResourceReference(System.Windows.Controls.Primitives.TextBoxBase.CaretBrushProperty, BrushKeys.Caret);
            IntegrateInto();

            root.ColumnDefinitions.Add(column);
            root.ColumnDefinitions.Add(second_column);
            root.RowDefinitions.Add(row);            

            // Without the lock, column 1 stays empty but still takes its 18 pixels.
            if (showLock)
            {
                lblImage.Content = icon_unlock;
                root.AddChild(lblImage, 1, 0, 1, 1);
                // A click on the icon toggles the lock through SendLock.
                lblImage.MouseDown += (sender, e) => SendLock();
            }          
            root.AddChild(txtMain, 0, 0, 1, 1);
            txtMain.PreviewKeyDown += TxtMain_PreviewKeyDown;
            txtMain.GotFocus += (sender, e) =>
            {
                this.SetResourceReference(BorderBrushProperty, BrushKeys.ImageBlue);
            };
            txtMain.LostFocus += (sender, e) =>
            {
                this.SetResourceReference(BorderBrushProperty, BrushKeys.BackgroundF3);
                // If focus did not move into the result list, the typed text is dropped and the
                // current main code is shown again; the flag keeps this from starting a search.
                if (!searchResult.IsKeyboardFocused)  //失去焦点时，如果搜索框没有获取，则设置为原始代码
                {
                    isChangingBySelf = true;
                    txtMain.Text = UserManger.Current.MainCode.ToString();
                    isChangingBySelf = false;
                }
            };
            txtMain.TextChanged += (sender, e) =>
            {
                // Hidden or self-made changes only move the caret to the end, and only while the
                // box is focused and visible.
                if (!this.IsVisible || isChangingBySelf) //隐藏的情况下改变不执行操作
                {
                    if (txtMain.IsKeyboardFocused && txtMain.IsVisible)
                        txtMain.SelectionStart = txtMain.Text.Length; //光标放到最后面
                    return;
                }
                NotifyCommands.Instance.InvokeOnTextChangedLostFocus();
                // Empty text closes the list; otherwise the search starts and the popup opens at
                // once with a 200-pixel height cap, before the async results arrive.
                if (string.IsNullOrEmpty(txtMain.Text))
                    layout_popup.IsOpen = false;
                else
                {
                    RequestCodes(txtMain.Text);
                    searchResult.MaxHeight = 200;
                    layout_popup.IsOpen = true;
                }
            };
            txtMain.SetBinding(TextBlock.TextProperty, new Binding(".") { Source = ContractCode });
            NotifyCommands.Instance.MainCodeChanged += Current_MainCodeChanged;
            NotifyCommands.Instance.OnLockCodeEvent += ChangeLockState;

            searchResult.CodeSelected += SearchResult_CodeSelected;
            Content = root;
        }

        /// <summary>
        /// Handles a pick made inside the popup: TAS contracts also send a report event with two
        /// descriptive labels, then CodeChanged is raised without setting the application code
        /// here.
        /// </summary>
        private void SearchResult_CodeSelected(Code_F obj)
        {
            if (obj.IsTAS())
            {
                CbasCenter.SendCbas(137, FInputDevice.FInputNull, FUserInput.FUserInputNull, new string[] { "选择TAS合约", "合约搜索框" });
            }

            CodeChanged?.Invoke(obj);
        }

        /// <summary>
        /// Space hides the trade main window only when not embedded, the window is visible and a
        /// parent handle exists; Handled stops the space from being typed. Other keys act only
        /// while the list is visible and has items.
        /// </summary>
        private void TxtMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                if (!AppManager.GetInstance().Embed && AppManager.GetInstance().TradeMainWindow.IsVisible && UserManger.Current.ParentIntPtr != IntPtr.Zero)
                {
                    AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Hidden;
                    layout_popup.IsOpen = false;
                    e.Handled = true;
                    return;
                }
            }
            if (searchResult.MainListBox.IsVisible && searchResult.MainListBox.Items.Count > 0)
            {
                // Return commits the selected item's Tag as the new application code, closes the
                // list and raises CodeChanged; with no selection it does nothing.
                if (e.Key == Key.Return)
                {
                    if (searchResult.MainListBox.SelectedItem != null)
                    {
                        MainCodeArgs newMainCode = new MainCodeArgs();
                        newMainCode.newCode = new Code_F((searchResult.MainListBox.SelectedItem as ListBoxItem).Tag as string);
                        UserManger.Current.SetApplicationCode(newMainCode);
                        layout_popup.IsOpen = false;
                        CodeChanged?.Invoke(newMainCode.newCode);
                    }
                }
                else if (e.Key == Key.Down && searchResult.MainListBox.SelectedIndex != -1)
                {
                    searchResult.Focus();
                    searchResult.MainListBox.SelectedIndex++;
                }
                else if (e.Key == Key.Up && searchResult.MainListBox.SelectedIndex > 0)
                {
                    searchResult.MainListBox.SelectedIndex--;

                }
            }
        }

        /// <summary>
        /// Only a code differing from the shown text is written and re-raised, so an unchanged code
        /// fires no second CodeChanged.
        /// </summary>
        void Current_MainCodeChanged(MainCodeArgs mainCodeArgs)
        {
            if (!IsFollowMainCode)
                return;
            if (!txtMain.Text.Equals(mainCodeArgs.newCode.ToString()))
            {
                isChangingBySelf = true;
                txtMain.Text = mainCodeArgs.newCode.ToString();
                isChangingBySelf = false;
                CodeChanged?.Invoke(mainCodeArgs.newCode);
            }
        }

        /// <summary>
        /// Reads the reply's "data" string as rows split by newline and cells split by '|'. A row
        /// needs more than three cells; cell 3 must be one of the four listed class values, and
        /// cell 0, the symbol, must not contain any of the three listed digit runs. For example, a
        /// row "AB1|x|y|65" adds "AB1". A missing "data" field throws, and the caller logs it.
        /// </summary>
        void AddResultList(string json, List<string> result)
        {
            JObject obj = JObject.Parse(json);
            string data = obj["data"].Value<string>();
            string[] list = data.Split('\n');
            foreach (var row in list)
            {
                string[] cells = row.Split('|');
                String symbol;
                String productClass;
                if (cells.Length > 3)
                {
                    productClass = cells[3];
                    if (productClass.Equals("67") || productClass.Equals("65") || productClass.Equals("66") || productClass.Equals("129"))
                    {
                        symbol = cells[0];
                        if (!symbol.Contains("9999") && !symbol.Contains("8888") && !symbol.Contains("7777"))
                        {
                            result.Add(symbol);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Entry point for each search; async void, so callers do not wait and failures inside are
        /// not reported back to them.
        /// </summary>
        public async void RequestCodes(string text)
        {
            _input_string = text;
            List<string> result_list = new List<string>();
            var contractInfos = UserManger.Current.ContractInfos.FindAll(x => x.ProductClass == TraderOperationBoardWidget.CurrentProductClass);
            // An empty local list for the current product class falls back to the remote service.
            if (contractInfos == null || contractInfos.Count == 0)
            {
                string jsnStr = await AsyncRunGetCodes(text);
                // A newer keystroke has replaced _input_string during the await, so this stale
                // reply is dropped.
                if (text != _input_string)
                    return;
                if (!string.IsNullOrEmpty(jsnStr))
                {
                    try
                    {
                        AddResultList(jsnStr, result_list);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex.ToString());
                    }
                }
            }
            else
            {
                // A local match needs the symbol to contain the text case-insensitively, or the
                // contract name to contain it exactly as typed.
                string fuzzySymbol = text.ToLower();
                foreach (var contractInfo in contractInfos)
                {
                    if (!contractInfo.Symbol.ToLower().Contains(fuzzySymbol) && !contractInfo.ContractName.Contains(text))
                    {
                        // For TRAS futures a non-matching symbol gets a second try through its
                        // display code, which is what gets listed.
                        if (contractInfo.Exchange == Exchange_F.TRAS && TraderOperationBoardWidget.CurrentProductClass == ProductClass.FUTURE)
                        {
                            var contract = new Code_F(contractInfo.Symbol);
                            if (contract.DisplayCode.ToLower().Contains(fuzzySymbol))
                            {
                                result_list.Add(contract.DisplayCode);
                            }
                        }
                        continue;
                    }
                    else
                    {
                        if (contractInfo.Exchange == Exchange_F.TRAS && TraderOperationBoardWidget.CurrentProductClass == ProductClass.FUTURE)
                        {
                            var temp = new Code_F(contractInfo.Symbol);
                            result_list.Add(temp.DisplayCode);
                        }
                        else
                        {
                            result_list.Add(contractInfo.Symbol);
                        }

                        // Stops after 200 entries; this count is checked only after a direct
                        // match.
                        if (result_list.Count >= 200)
                            break;
                    }
                }
            }

            result_list.Sort();
            searchResult.SetResult(result_list, text);

            // If the item the list ends up selecting equals the typed text ignoring case, it is
            // committed at once, as on Return, but the popup stays open.
            if (searchResult.MainListBox.SelectedItem != null)
            {
                string code = (searchResult.MainListBox.SelectedItem as ListBoxItem).Tag.ToString();
                if (txtMain.Text.ToUpper().Equals(code.ToUpper()))
                {
                    MainCodeArgs newMainCode = new MainCodeArgs();
                    newMainCode.newCode = new Code_F(code);
                    UserManger.Current.SetApplicationCode(newMainCode);
                    CodeChanged?.Invoke(newMainCode.newCode);
                }
            }
        }
        /// <summary>
        /// 从服务器获取异步Get请求
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        async Task<string> AsyncRunGetCodes(string text)
        {
            // Queries with _input_string rather than the parameter and returns an empty string for
            // empty input, a null reply or any exception, which is logged.
            try
            {
                if (string.IsNullOrEmpty(_input_string))
                    return string.Empty;

                FlightHttpRequest http_request = new FlightHttpRequest();
                string url = string.Format("https://dict.example:9531/stocks?pattern={0}&associate=1&isauto=1&app=qihuo", _input_string);
                var ret = await http_request.get(url, 10000);
                if (ret == null)
                    return string.Empty;
                // The reply body is decoded as GBK.
                string rsp = ret.@string(Encoding.GetEncoding("GBK"));
                return rsp;
            }
            catch (Exception ex)
            {
                Flight.Base.Logger.LogError(ex.ToString());
                return string.Empty;
            }
        }
        /// <summary>
        /// 输入框高度
        /// </summary>
        public double MainHeight
        {
            get { return _height; }
            // Keeps the grid row, the icon label and the text box at the same height.
            set
            {
                row.Height = new GridLength(value);
                lblImage.Height = value;
                txtMain.Height = value;
                _height = value;
            }
        }

        /// <summary>
        /// Setting this fires TextChanged and so starts a search while the control is visible.
        /// </summary>
        public string Text
        {
            get { return txtMain.Text; }
            set { txtMain.Text = value; }
        }

        //自适应皮肤
        public void IntegrateInto()
        {
            txtMain.BorderThickness = new Thickness(0);
            lblImage.BorderThickness = new Thickness(1, 0, 0, 0);
            lblImage.SetResourceReference(BorderBrushProperty, BrushKeys.Border);
            txtMain.SetBackgroundKey(BrushKeys.Transparent);
            lblImage.SetBackgroundKey(BrushKeys.Transparent);
        }

        /// <summary>
        /// An enabled text box means unlocked, so its state is sent as the new lock value; every
        /// control subscribed to OnLockCodeEvent, this one included, updates through
        /// ChangeLockState.
        /// </summary>
        public void SendLock()
        {
            var bLock = txtMain.IsEnabled;
            NotifyCommands.Instance.InvokeOnLockCodeEvent(bLock);
            UserManger.Current.IsMainCodeLocked = bLock;
        }
        /// <summary>
        /// Locking disables typing and shows the lock icon; unlocking does the reverse.
        /// </summary>
        public void ChangeLockState(bool isLock)
        {
            txtMain.IsEnabled = !isLock;
            lblImage.Content = isLock ? icon_lock : icon_unlock;
        }

        /// <summary>
        /// Replaces the icon with plain text until the next ChangeLockState call.
        /// </summary>
        public void SetMarkContent(string value)
        {
            lblImage.Content = value;
        }

        /// <summary>
        /// 手动执行资源释放操作，建议在控件生命周期销毁前执行
        /// </summary>
        public void ManualDispose()
        {
            NotifyCommands.Instance.MainCodeChanged -= Current_MainCodeChanged;
            NotifyCommands.Instance.OnLockCodeEvent -= ChangeLockState;
        }
    }
}
