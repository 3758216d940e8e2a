/*
 * Shows instrument search results in a list inside a popup and reports which one the user picks.
 * SetResult rebuilds the list from a list of code strings, highlighting where the search key
 * occurs in each code and tagging main contracts. Each item stores its raw code string in Tag. A
 * mouse press on an item closes the hosting popup and raises CodeSelected with a Code_F built from
 * that tag. Items are created with their press handler attached, and SetResult detaches those
 * handlers before it clears the old items.
 */
using Privotec.UI;
using Privotec.UI.Controls;
using Ths.Sdk;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// 合约搜索结果
    /// </summary>
    public class CodeResults : UserControl
    {
        #region 事件
        /// <summary>
        /// 选中某合约触发
        /// </summary>
        public event Action<Code_F> CodeSelected;
        #endregion

        #region 字段
        /// <summary>
        /// SetResult fills this list only with ListBoxItem instances, which the detach loop in
        /// SetResult relies on when it casts each entry.
        /// </summary>
        public ListBox MainListBox = new ListBox() { Padding = new Thickness(0), Margin = new Thickness(0) };


        #endregion

        public CodeResults()
        {
            this.SetResourceReference(BackgroundProperty, BrushKeys.F1);
            MainListBox.BorderThickness = new Thickness(1);
            MainListBox.SetResourceReference(BorderBrushProperty, BrushKeys.Blue4);
            this.Content = MainListBox;
            // Scrolls the selection into view when it moves, such as when SetResult selects the
            // first result.
            MainListBox.SelectionChanged += (sender, e) =>
            {
                MainListBox.ScrollIntoView(MainListBox.SelectedItem);
            };
        }

        /// <summary>
        /// 搜索结果渲染
        /// </summary>
        /// <param name="codes"></param>
        /// <param name="key"></param>
        public void SetResult(List<string> codes, string key)
        {
            // Detaches the press handler from each old item before clearing, so discarded items
            // keep no reference back to this control.
            foreach (ListBoxItem item in MainListBox.Items)
            {
                item.PreviewMouseDown -= ListItem_MouseDown;
            }
            //销毁
            MainListBox.Items.Clear();
            //创建
            foreach (var code in codes)
            {
                DockPanel main = new DockPanel();
                TextBlock lb = new TextBlock();
                lb.FontSize = 13;
                lb.SetResourceReference(ForegroundProperty, BrushKeys.DataUnchanged);
                // The key is searched first in lower case and then in upper case. If neither form
                // occurs, index stays -1 and the whole code is shown as plain text.
                int index = code.IndexOf(key.ToLower());
                if (index == -1)
                    index = code.IndexOf(key.ToUpper());
                // The code is split into the text before the match, the match itself and the text
                // after it. For code "rb2405" and key "RB", the lower-case "rb" is found at 0,
                // giving "", "rb" and "2405". Because str2 is cut from the code, it keeps the
                // code's own casing.
                string str1 = string.Empty, str2 = string.Empty, str3 = string.Empty;
                if (index > 0)
                    str1 = code.Substring(0, index);
                if (index >= 0)
                {
                    str2 = code.Substring(index, key.Length);
                    if (index + key.Length < code.Length)
                    {
                        var start = index + key.Length;
                        str3 = code.Substring(start, (code.Length - start));
                    }
                    if (!string.IsNullOrEmpty(str1))
                    {
                        var run = new Run() { Text = str1 };
                        lb.Inlines.Add(run);
                    }
                    if (!string.IsNullOrEmpty(str2))
                    {
                        var run = new Run() { Text = str2 };
                        // Only the matched part gets the highlight brush. The text before and
                        // after it keeps the TextBlock's default foreground.
                        run.SetResourceReference(ForegroundProperty, BrushKeys.Blue6);
                        lb.Inlines.Add(run);
                    }
                    if (!string.IsNullOrEmpty(str3))
                    {
                        var run = new Run() { Text = str3 };
                        lb.Inlines.Add(run);
                    }
                }
                else
                {
                    lb.Text = code;
                }
                // Items for main contracts get a right-docked "主力" tag. Other items get an empty
                // tag of the same 22-pixel width, so the code text lines up across all rows.
                string codeType = TradeHelper.IsMainContract(new Code_F(code)) ? "主力" : "";


                var lbl = new System.Windows.Controls.TextBlock { Text = codeType, Width = 22 };
                {
                    lbl.HorizontalAlignment = HorizontalAlignment.Right;
                    lbl.VerticalAlignment = VerticalAlignment.Center;
                    lbl.TextAlignment = TextAlignment.Right;
                    lbl.Padding = new Thickness(0, 0, 0, 0);
                    lbl.FontSize = 10;
                    lbl.SetResourceReference(ForegroundProperty, BrushKeys.DataUnchanged);
                }

                main.AddChildFLight(lb, Dock.Left);
                main.AddChildFLight(lbl, Dock.Right);

                var listItem = new ListBoxItem()
                {
                    Content = main,
                    Tag = code,
                    MaxWidth = 130,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 1, 0),
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                };
                // PreviewMouseDown is used so the pick fires on the press itself, before the
                // ListBox handles the click.
                listItem.PreviewMouseDown += ListItem_MouseDown;
                MainListBox.Items.Add(listItem);
            }
            // Preselects the first result when there is at least one. An empty result list leaves
            // nothing selected.
            if (MainListBox.Items.Count > 0)
            {
                MainListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 搜索结果的合约被选中
        /// </summary>
        private void ListItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem listItem)
            {
                // Expects this control to be the direct child of a Popup. The popup is closed
                // before CodeSelected is raised.
                var popup = Parent as Popup;
                popup.IsOpen = false;
                Code_F code = new Code_F(listItem.Tag as string);
                CodeSelected?.Invoke(code);
            }
            // Marks every press handled, including one whose sender is not a ListBoxItem, so it
            // goes no further.
            e.Handled = true;
        }
    }
}
