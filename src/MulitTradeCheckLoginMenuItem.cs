/*
 * A menu item with a template checkbox, used to filter trade accounts. One entry acts as
 * select-all: its Tag is a List<CheckBox> of the item checkboxes. Each item entry holds a
 * reference to that select-all entry. When an item is clicked, the select-all box is recomputed as
 * checked, indeterminate or unchecked. When the select-all box is clicked, it moves to checked or
 * unchecked. Both paths then raise MulitTradeCheckLoginMenuItemChecked with the resulting state
 * and the entry's Tag. The click handler is attached on Loaded, after the template exists. The
 * dependency properties carry header text, visibilities and the multiple/share texts for the style
 * to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Hevo.UI;

namespace Flight.FutureTrader
{
    public class MulitTradeCheckLoginMenuItem : MenuItem
    {
        /// <summary>
        /// This cache stays null until the template has been applied and the CheckBox getter has
        /// found the part.
        /// </summary>
        private CheckBox _checkBox;
        /// <summary>
        /// Invoked after a click with the checkbox state and this entry's Tag. For the select-all
        /// entry, that Tag is the list of item checkboxes.
        /// </summary>
        public Action<bool?, object> MulitTradeCheckLoginMenuItemChecked;
        /// <summary>
        /// Null when the entry is built without a select-all entry. The select-all entry itself is
        /// recognised by its List&lt;CheckBox&gt; Tag, not by this field.
        /// </summary>
        private MulitTradeCheckLoginMenuItem _selectAllItem;


        /// <summary>
        /// CheckLoginMenuItem
        /// </summary>
        public static readonly DependencyProperty CheckLoginMenuItemIsLoginProperty =
         DependencyProperty.Register(
         "CheckLoginMenuItemIsLogin",
         typeof(int),
         typeof(MulitTradeCheckLoginMenuItem),
         new FrameworkPropertyMetadata(0)
         );

        /// <summary>
        /// An integer login state with a default of 0. It is not read or written anywhere in this
        /// class.
        /// </summary>
        public int CheckLoginMenuItemIsLogin
        {
            get { return (int)GetValue(CheckLoginMenuItemIsLoginProperty); }
            set { SetValue(CheckLoginMenuItemIsLoginProperty, value); }
        }


        /// <summary>
        /// 筛选交易账户是否选中状态
        /// </summary>
        public static readonly DependencyProperty MultiCheckMenuItemControlIsCheckProperty =
            DependencyProperty.Register(
            "MultiCheckMenuItemControlIsCheck",
            typeof(bool?),
            typeof(MulitTradeCheckLoginMenuItem), new FrameworkPropertyMetadata(null)
        );

        public bool? MultiCheckMenuItemControlIsCheck
        {
            get { return (bool?)GetValue(MultiCheckMenuItemControlIsCheckProperty); }
            set { SetValue(MultiCheckMenuItemControlIsCheckProperty, value); }
        }

        /// <summary>
        /// 筛选交易账户三种状态
        /// </summary>
        public static readonly DependencyProperty MultiCheckMenuItemControlIsThreeStateProperty =
        DependencyProperty.Register(
        "MultiCheckMenuItemControlIsThreeState",
        typeof(bool),
        typeof(MulitTradeCheckLoginMenuItem), new FrameworkPropertyMetadata(false)
        );

        /// <summary>
        /// The constructor sets this from its isThreeState argument, and the default is false.
        /// </summary>
        public bool MultiCheckMenuItemControlIsThreeState
        {
            get { return (bool)GetValue(MultiCheckMenuItemControlIsThreeStateProperty); }
            set { SetValue(MultiCheckMenuItemControlIsThreeStateProperty, value); }
        }


        /// <summary>
        /// checkbox checked背景
        /// </summary>
        public static readonly DependencyProperty ShowMainProperty =
        DependencyProperty.Register(
        "ShowMain",
        typeof(Visibility),
        typeof(MulitTradeCheckLoginMenuItem), new FrameworkPropertyMetadata(Visibility.Hidden)
        );

        public Visibility ShowMain
        {
            get { return (Visibility)GetValue(ShowMainProperty); }
            set { SetValue(ShowMainProperty, value); }
        }

        /// <summary>
        /// 筛选交易账户右侧下方(下单倍数)
        /// </summary>
        public static readonly DependencyProperty ShowOrderMultipleProperty =
           DependencyProperty.Register(
           "ShowOrderMultiple",
           typeof(Visibility),
           typeof(MulitTradeCheckLoginMenuItem), new FrameworkPropertyMetadata(Visibility.Collapsed)
           );

        public Visibility ShowOrderMultiple
        {
            get { return (Visibility)GetValue(ShowOrderMultipleProperty); }
            set { SetValue(ShowOrderMultipleProperty, value); }
        }

        /// <summary>
        /// 筛选交易账户右侧文本
        /// </summary>
        public static readonly DependencyProperty MultiOrderMultipleProperty =
            DependencyProperty.Register(
            "MultiOrderMultiple",
            typeof(string),
            typeof(MulitTradeCheckLoginMenuItem), new FrameworkPropertyMetadata("1")
            );

        /// <summary>
        /// A string with a default of "1". This class never parses it.
        /// </summary>
        public string MultiOrderMultiple
        {
            get { return (string)GetValue(MultiOrderMultipleProperty); }
            set { SetValue(MultiOrderMultipleProperty, value); }
        }

        /// <summary>
        /// 筛选交易账户右侧下方(每份数量)
        /// </summary>
        public static readonly DependencyProperty ShowOrderShareProperty =
       DependencyProperty.Register(
       "ShowOrderShare",
       typeof(Visibility),
       typeof(MulitTradeCheckLoginMenuItem), new FrameworkPropertyMetadata(Visibility.Collapsed)
       );

        public Visibility ShowOrderShare
        {
            get { return (Visibility)GetValue(ShowOrderShareProperty); }
            set { SetValue(ShowOrderShareProperty, value); }
        }

        /// <summary>
        /// 筛选交易账户右侧文本
        /// </summary>
        public static readonly DependencyProperty MultiOrderShareProperty =
            DependencyProperty.Register(
            "MultiOrderShare",
            typeof(string),
            typeof(MulitTradeCheckLoginMenuItem), new FrameworkPropertyMetadata("1")
            );

        /// <summary>
        /// Also a string with a default of "1", and not parsed here.
        /// </summary>
        public string MultiOrderShare
        {
            get { return (string)GetValue(MultiOrderShareProperty); }
            set { SetValue(MultiOrderShareProperty, value); }
        }

        /// <summary>
        /// 带checkbox的交易账户header
        /// </summary>
        public static readonly DependencyProperty CheckTradeLoginHeaderProperty = DependencyProperty.Register(
        "CheckTradeLoginHeader",
        typeof(string),
        typeof(MulitTradeCheckLoginMenuItem),
        new FrameworkPropertyMetadata(string.Empty)
        );

        public string CheckTradeLoginHeader
        {
            get { return (string)GetValue(CheckTradeLoginHeaderProperty); }
            set { SetValue(CheckTradeLoginHeaderProperty, value); }
        }

        /// <summary>
        /// Looks up the template part named "checkBox" and caches it once it is found. Before the
        /// template is applied it returns null, and the next access tries again.
        /// </summary>
        public CheckBox CheckBox
        {
            get
            {
                if (null == _checkBox)
                {
                    _checkBox = GetTemplateChild("checkBox") as CheckBox;
                }
                return _checkBox;
            }
        }

        public MulitTradeCheckLoginMenuItem SelectAllItem
        {
            get { return _selectAllItem; }
        }

        /// <summary>
        /// 筛选交易账户，头部块或条目块
        /// </summary>
        /// <param name="header"></param>
        /// <param name="tag"></param>
        /// <param name="selectAllItem">全选控件，只在单个条目时作为参数传递</param>
        public MulitTradeCheckLoginMenuItem(string header, object tag, MulitTradeCheckLoginMenuItem selectAllItem = null, bool showOrderMultiple = false, bool showOrderShare = false, bool isThreeState = false)
        {
            // The optional flags only turn the two lower text areas from Collapsed to Visible.
            // Leaving them false keeps the registered defaults.
            _selectAllItem = selectAllItem;
            if (showOrderMultiple)
                ShowOrderMultiple = Visibility.Visible;
            if (showOrderShare)
                ShowOrderShare = Visibility.Visible;

            this.MultiCheckMenuItemControlIsThreeState = isThreeState;
            // The style is stored under the MenuItem type key in this element's own resources,
            // then referenced dynamically through that key.
            var style = ResourcesManager.Current.TradeResources["MulitTradeCheckLoginMenuItemStyle"] as Style;
            this.Resources.Add(typeof(MenuItem), style);
            this.SetResourceReference(StyleProperty, typeof(MenuItem));

            this.Loaded += new RoutedEventHandler(MulitTradeCheckLoginMenuItem_Loaded);
            // Header and CheckTradeLoginHeader get the same string.
            this.Header = CheckTradeLoginHeader = header;
            this.Tag = tag;
        }

        void MulitTradeCheckLoginMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are wired on Loaded because the template checkbox exists only after the
            // template is applied. If Loaded runs again, the handler is removed first so it is
            // attached once.
            if (null != CheckBox)
            {
                CheckBox.Click -= new RoutedEventHandler(CheckBox_Click);
                CheckBox.Click += new RoutedEventHandler(CheckBox_Click);
                CheckBox.Tag = this.Tag;
            }
        }

        void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // With no Tag, the click is not marked handled and no callback is raised.
            if (this.Tag == null)
                return;

            // A List<CheckBox> Tag identifies the select-all entry.
            if (this.Tag is List<CheckBox>)
            {
                // A WPF CheckBox toggles itself before raising Click, so this is the state after
                // the toggle. Indeterminate becomes unchecked. Unchecked becomes checked whatever
                // the count, because every branch below ends in true. Example: with 1 of 3 items
                // checked, the result is checked.
                if (checkBox.IsChecked == null)
                    checkBox.IsChecked = false;
                else if (checkBox.IsChecked == false)
                {
                    var checkBoxList = this.Tag as List<CheckBox>;
                    if (checkBoxList.FindAll(o => o.IsChecked == true).Count == checkBoxList.Count)
                    {
                        if (checkBox.IsChecked == null)
                            checkBox.IsChecked = false;
                        else checkBox.IsChecked = true;
                    }
                    else if (checkBoxList.FindAll(o => o.IsChecked == true).Count < checkBoxList.Count)
                    {
                        if (checkBoxList.FindAll(o => o.IsChecked == true).Count > 0)
                            checkBox.IsChecked = true;
                        else checkBox.IsChecked = true;
                    }
                    else checkBox.IsChecked = true;
                }
                // The callback gets the adjusted state and the whole list.
                if (MulitTradeCheckLoginMenuItemChecked != null)
                {
                    MulitTradeCheckLoginMenuItemChecked(checkBox.IsChecked, this.Tag);
                }
            }
            else
            {
                // Recomputes the select-all box from the items: all checked gives true, some
                // checked gives null (indeterminate), none checked gives false. Example: 2 of 3
                // checked gives null. An empty list gives 0 == 0, so the result is true.
                if (_selectAllItem != null)
                {
                    var checkBoxList = (this._selectAllItem.Tag as List<CheckBox>);
                    if (checkBoxList.FindAll(o => o.IsChecked == true).Count == checkBoxList.Count)
                        this._selectAllItem.CheckBox.IsChecked = true;
                    else if (checkBoxList.FindAll(o => o.IsChecked == true).Count < checkBoxList.Count)
                    {
                        if (checkBoxList.FindAll(o => o.IsChecked == true).Count > 0)
                        {
                            this._selectAllItem.CheckBox.IsChecked = null;
                        }
                        else this._selectAllItem.CheckBox.IsChecked = false;
                    }
                    else this._selectAllItem.CheckBox.IsChecked = false;
                }

                // Raised for item entries whether or not a select-all entry exists.
                if (MulitTradeCheckLoginMenuItemChecked != null)
                {
                    MulitTradeCheckLoginMenuItemChecked(checkBox.IsChecked, this.Tag);
                }
            }

            // Marks the click handled so that ancestors listening for the same routed event do not
            // also react to it.
            e.Handled = true;

        }
    }
}
