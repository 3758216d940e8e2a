/*
 * Lets the user choose which entries of an id-to-text dictionary are shown, and in what order, by
 * moving buttons between a left panel of entries not shown and a right panel of shown entries. It
 * then saves the shown ids as a comma-separated list in a per-user INI file. The left panel is
 * bound to UnShowItemsCollection, which holds one item per dictionary entry and hides the shown
 * ones through ItemVis; the right panel is bound to ShowItemsCollection, whose order is the saved
 * order. Clicking a corner icon moves an entry across at once, while dragging a button opens a
 * popup copy that follows the pointer, with DealMoveItem reordering or inserting a placeholder on
 * each move and DealMouseUp committing or undoing the drop. HasChanged records unsaved edits, and
 * the Closing handler asks whether to save them.
 */
using Flight.FutureTrader.Controls;
using Privotec.CompositeControl;
using Privotec.UI;
using Privotec.UI.Controls;
using Privotec.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Flight.FutureTrader.CustomControls
{
    /// <summary>
    /// Dialog built wholly in code; the caller passes the dictionary of ids and texts, and
    /// DialogResult becomes true only when SavePositionItem has written the file.
    /// </summary>
    internal class AssetPositionSettingWindow : TradeWindow
    {
        /// <summary>
        /// Number of item columns per row, used by GetMouseOverItem to turn a pointer position into
        /// a slot number; set it through ColumeIndex so the window width follows.
        /// </summary>
        private int columeIndex = 2;     //列数
        /// <summary>
        /// Holds the copy of the pressed button during a drag; ItemMouseUp checks its IsOpen state
        /// to know a drag is under way.
        /// </summary>
        private Popup popup;             //弹出窗体地址
        /// <summary>
        /// Copy of the pressed button, or null when no drag is active; its type is ItemButton for
        /// the right panel and Button for the left, and this is how the move and drop code tells
        /// which panel the drag started in.
        /// </summary>
        private Button button;           //popup弹出内容
        /// <summary>
        /// Cleared by the first later mouse move that finds a drag in progress, which that move
        /// then ignores.
        /// </summary>
        private bool isIconMouseDown;    //是否触摸了可见或隐藏的按钮图片，若触摸则不用弹出Popup
        /// <summary>
        /// Maps each id to the text on its button; every key gets an entry in UnShowItemsCollection
        /// at load, and the reset handler relies on that.
        /// </summary>
        private Dictionary<int, string> _dicAsset;    //所有科目信息
        /// <summary>
        /// Offset of the pointer inside the pressed button, kept so the dragged copy keeps the same
        /// grab point under the pointer.
        /// </summary>
        private Point oldPoint;
        /// <summary>
        /// Cursor of the root grid before a drag, restored on release.
        /// </summary>
        private Cursor oldCursor;

        #region 设置变量

        private Border lBorder,       //未显示的项目边框
            rBorder;                 //展示中的项目边框

        /// <summary>
        /// Win32 call that writes one key into an INI file; used only by SavePositionItem.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Set by each edit through SetModifyStatus and cleared after saving or by the 不保存 button,
        /// so that the Closing handler does not ask again.
        /// </summary>
        public bool HasChanged;                   //是否有改变的内容
        /// <summary>
        /// Hidden placeholder inserted into the right panel while a left-panel item is dragged over
        /// it; it is a separate object with the dragged item's Id and Text and becomes the real
        /// entry when dropped on an item.
        /// </summary>
        private AssetPositionSettingItem hiddenItem;      //中间替代的项目


        public int ColumeIndex
        {
            get { return columeIndex; }
            set
            {
                columeIndex = value;
                // Two columns give a width of 450, any other value 660.
                this.Width = columeIndex == 2 ? 450 : 660;
            }
        }

        /// <summary>
        /// Left-panel source: one item per dictionary entry in dictionary order, with ItemVis
        /// Collapsed for entries currently shown on the right, so moving an entry only toggles
        /// visibility here.
        /// </summary>
        private ObservableCollection<AssetPositionSettingItem> _unShowItemsCollection = new ObservableCollection<AssetPositionSettingItem>();

        /// <summary>
        /// The ItemsControls keep the collection instance read when GetBorder ran, so changes must
        /// go into these same collection objects.
        /// </summary>
        public ObservableCollection<AssetPositionSettingItem> UnShowItemsCollection
        {
            get { return _unShowItemsCollection; }
            set { _unShowItemsCollection = value; }
        }

        /// <summary>
        /// Right-panel source; its order is the order saved to the INI file. Its items are separate
        /// objects from those in the left collection and are matched by Id.
        /// </summary>
        private ObservableCollection<AssetPositionSettingItem> _showItemsCollection = new ObservableCollection<AssetPositionSettingItem>();

        public ObservableCollection<AssetPositionSettingItem> ShowItemsCollection
        {
            get { return _showItemsCollection; }
            set { _showItemsCollection = value; }
        }

        #endregion

        /// <summary>
        /// Set when an in-panel reorder actually moved an item, so a drop on an item in the right
        /// panel marks the window changed only if the order changed.
        /// </summary>
        private bool isMoved;       //是否拖动

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dicAsset">所有科目信息</param>
        public AssetPositionSettingWindow(Dictionary<int, string> dicAsset)
          : base(false)
        {
            Resources = Application.Current.Resources;
            _dicAsset = dicAsset;
            this.Height = 500;
            this.SetResourceReference(StyleProperty, typeof(PrivotecWindow));
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Content is built before the collections are filled; the panels are bound to the
            // collection objects, so the items loaded below appear through binding.
            Content = GetContentGrid();
            // Closing is cancelled only when CheckHasUnSave returns false, that is when unsaved
            // changes exist, the user does not choose to save and the prompt was dismissed with
            // its close button.
            this.Closing += (sender, e) =>
            {
                if (!(CheckHasUnSave()))
                {
                    e.Cancel = true;
                }
            };
            // Maximise and minimise are hidden and resizing is turned off, so the width set by
            // ColumeIndex stays fixed.
            Loaded += (sender, e) =>
            {
                SetTitleContent("账户信息数据设置");
                CaptionBar.SystemButtons.MaximizeButton.Visibility = Visibility.Collapsed;
                CaptionBar.SystemButtons.MinimizeButton.Visibility = Visibility.Collapsed;
                CaptionBar.Title.Margin = new Thickness(5, 0, 0, 0);
                this.ResizeMode = ResizeMode.NoResize;
            };
            // Fills both collections from the INI file or the defaults and leaves HasChanged
            // false.
            SetDefaulttShowItemsCollection();
        }

        /// <summary>
        /// 检查是否有未保存的项目
        /// </summary>
        /// <returns>false 表示取消了或未选择，即不关闭窗体</returns>
        public bool CheckHasUnSave()
        {
            // Without changes nothing is asked and the window may close.
            if (HasChanged)
            {
                TradeWindow win = null;
                // A true result means the user chose to save; win is filled in through ref and
                // read below to see how the prompt was dismissed.
                if (!MessageShow.ShowWarn(ref win, "是否保存修改？", null, null, MessageBoxButtonType.TipWidthImage))
                {
                    // Declining through the prompt's close button keeps this window open;
                    // declining any other way lets it close without saving.
                    if (win.IsCloseButtonOver)
                    {
                        return false;
                    }
                }
                else
                {
                    // Saving also sets DialogResult to true.
                    SavePositionItem();
                    HasChanged = false;
                }
            }
            return true;
        }

        /// <summary>
        /// 设置默认展示的项目
        /// </summary>
        private void SetDefaulttShowItemsCollection()
        {
            // Reads the same file SavePositionItem writes,
            // users\<account>\AssetPositionItemsSetting\AssetPositionItemsSetting.ini under the
            // application folder, with an empty default; an empty result falls to the defaults
            // below.
            string itemIds = IniHelpers.GetPrivateProfileString("AssetPositionItems", "AssetPositionItemsID", "", AppDomain.CurrentDomain.BaseDirectory + "users\\" + UserManger.UserInfo.UserAccount + "\\AssetPositionItemsSetting\\AssetPositionItemsSetting.ini");

            if (!string.IsNullOrEmpty(itemIds))
            {
                // Ids keep their saved order; text that is not an integer and ids not in the
                // dictionary are skipped. For "3,1,x" the right panel shows 3 then 1.
                string[] ids = itemIds.Split(',');
                foreach (var id in ids)
                {
                    int newId = 0;
                    if (int.TryParse(id, out newId))
                    {
                        if (_dicAsset.ContainsKey(newId))
                        {
                            ShowItemsCollection.Add(new AssetPositionSettingItem(newId, _dicAsset[newId], Visibility.Visible));
                        }
                    }
                }
            }
            else
            {
                // Default set: every entry whose key is 10 or less, in dictionary order.
                foreach (var dic in _dicAsset)
                {
                    if (dic.Key <= 10)
                    {
                        ShowItemsCollection.Add(new AssetPositionSettingItem(dic.Key, dic.Value, Visibility.Visible));
                    }
                }
            }

            // Every dictionary entry gets its own left-panel object; shown entries start Collapsed
            // so they take no space on the left.
            foreach (var item in _dicAsset)
            {
                if (ShowItemsCollection.Where(dr => dr.Id == item.Key).Count() == 0)
                {
                    UnShowItemsCollection.Add(new AssetPositionSettingItem(item.Key, item.Value, Visibility.Visible));
                }
                else
                {
                    UnShowItemsCollection.Add(new AssetPositionSettingItem(item.Key, item.Value, Visibility.Collapsed));
                }
            }
            // Loading is not a user edit, so HasChanged stays false.
            SetModifyStatus(false);
        }

        /// <summary>
        /// 得到窗体的内容
        /// </summary>
        /// <returns>网格</returns>
        private Grid GetContentGrid()
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(5),
            };
            this.SetBackgroundKey(BrushKeys.F1);

            //注册鼠标事件，使之脱离了ItemsControl中鼠标事件
            this.PreviewMouseMove += ItemMouseMove;
            // Mouse move and up are handled at window level with Preview events, so a drag keeps
            // being tracked across both panels and the gap between them.
            this.PreviewMouseUp += ItemMouseUp;

            // Row 0 holds the two panels, row 1 the 30-pixel button bar.
            grid.AddRows(new GridLength(1, GridUnitType.Star),
                     new GridLength(30));

            //-------------------------
            //内容区块
            Grid container = new Grid();
            // Left panel, a 5-pixel gap and the right panel; IsStayBorder lets X reach -5 so a
            // pointer in that gap still counts for the right panel.
            foreach (var item in new GridLength[]{new GridLength(1, GridUnitType.Star),
                                                     new GridLength(5,GridUnitType.Pixel),
                                                      new GridLength(1, GridUnitType.Star)})
            {
                ColumnDefinition colDef0 = new ColumnDefinition()
                {
                    Width = item
                };
                container.ColumnDefinitions.Add(colDef0);
            }

            lBorder = GetBorder("L");
            rBorder = GetBorder("R");

            container.AddChildFLight(lBorder, 0, 0, 1, 1);
            container.AddChildFLight(rBorder, 2, 0, 1, 1);

            //容器：底部按钮
            DockPanel panel = new DockPanel
            {
                VerticalAlignment = VerticalAlignment.Bottom
            };

            //左侧
            //恢复默认设置 Button
            Button resetBtn = new Button()
            {
                Content = "恢复默认",
                Width = 70,
                Height = 25,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            // Resets to the default set (keys 10 or less) and aligns left-panel visibility with
            // it; FirstOrDefault always finds an item because every key was added to
            // UnShowItemsCollection at load and nothing removes them.
            resetBtn.Click += (sender, e) =>
            {
                ShowItemsCollection.Clear();
                foreach (var dic in _dicAsset)
                {
                    if (dic.Key <= 10)
                    {
                        ShowItemsCollection.Add(new AssetPositionSettingItem(dic.Key, dic.Value, Visibility.Visible));
                    }
                }

                foreach (var item in _dicAsset)
                {
                    if (ShowItemsCollection.Where(dr => dr.Id == item.Key).Count() == 0)
                    {
                        UnShowItemsCollection.FirstOrDefault(o => o.Id == item.Key).ItemVis = Visibility.Visible;
                    }
                    else
                    {
                        UnShowItemsCollection.FirstOrDefault(o => o.Id == item.Key).ItemVis = Visibility.Collapsed;
                    }
                }
                // Counts as an edit even if the result equals what was loaded.
                SetModifyStatus();
            };

            //取消按钮
            Button cancelBtn = new Button()
            {
                Content = "不保存",
                Width = 70,
                Height = 25,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            // HasChanged is cleared first so the Closing handler, raised when setting DialogResult
            // closes the dialog, does not ask.
            cancelBtn.Click += (sender, e) =>
            {
                this.HasChanged = false;
                this.DialogResult = false;
            };

            //右侧
            //确定按钮
            Controls.OkButton okBtn = new Controls.OkButton(false)
            {
                Content = "保存",
                Width = 70,
                MinWidth = 70,
                Height = 25,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // Clearing HasChanged before saving keeps the Closing handler from prompting when
            // SavePositionItem sets DialogResult and the window closes.
            okBtn.Click += (sender, e) =>
            {
                this.HasChanged = false;
                SavePositionItem();
            };


            panel.AddChildFLight(resetBtn, Dock.Left);
            panel.AddChildFLight(okBtn, Dock.Right);
            panel.AddChildFLight(cancelBtn, Dock.Right);

            // StaysOpen true means clicks outside do not close it; ItemMouseUp closes it, and
            // ItemMouseMove positions it through PlacementRectangle.
            popup = new Popup
            {
                AllowsTransparency = true,
                StaysOpen = true,
                IsOpen = false,
                Placement = PlacementMode.Bottom,
                PlacementTarget = (Content as Grid)
            };

            //------------------------

            //添加至窗体
            grid.AddChildFLight(container, 0, 0, 1, 1);
            grid.AddChildFLight(panel, 0, 1, 1, 1); //底部按钮
            grid.AddChildFLight(popup, 0, 0, 1, 1);    //重要！弹出窗体必须添加跟容器中才会响应窗体事件
            return grid;
        }

        //保存展示的项目
        private void SavePositionItem()
        {
            string userAccount = UserManger.UserInfo.UserAccount;

            // Same folder that SetDefaulttShowItemsCollection reads from; created on first save.
            string directory = AppDomain.CurrentDomain.BaseDirectory + "users\\" + userAccount + "\\AssetPositionItemsSetting";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Writes the right panel's ids in their current order, for example "3,1,7", replacing
            // any earlier list; setting DialogResult then closes the dialog.
            WritePrivateProfileString("AssetPositionItems", "AssetPositionItemsID", string.Join(",", ShowItemsCollection.Select(dr => dr.Id)).TrimEnd(','), directory + "\\AssetPositionItemsSetting.ini");
            this.DialogResult = true;
        }

        /// <summary>
        /// 得到行列的选择单体
        /// </summary>
        /// <param name="position">"L"为未展示的项目，否则为正在展示的项目</param>
        /// <returns></returns>
        private Border GetBorder(string position)
        {
            // Builds one panel: a 25-pixel header row with its title, then an ItemsControl laid
            // out with a WrapPanel and a single item template.
            Border border = new Border()
            {
                BorderThickness = new Thickness(1)
            };
            border.SetBorderBrushKey(BrushKeys.L1);

            Grid grid = new Grid();
            grid.AddRows(new GridLength(25), new GridLength(1, GridUnitType.Star));
            TextBlock textBlock = new TextBlock()
            {
                Text = position == "L" ? "未展示" : "正在展示",
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            textBlock.Foreground = Theme.Brushes[BrushKeys.DataUnchanged].Clone();
            ItemsControl control = new ItemsControl();
            // "L" binds the left panel to UnShowItemsCollection; any other value binds the right
            // panel to ShowItemsCollection.
            control.ItemsSource = position == "L" ? UnShowItemsCollection : ShowItemsCollection;     //展示标记的观察项目源

            //标记采用WrapPanel展示
            ItemsPanelTemplate xItemPanelsTemplate = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            control.ItemsPanel = xItemPanelsTemplate;

            //标记项目的模板
            DataTemplate xItemTemplate = new DataTemplate();
            FrameworkElementFactory xPanelItem = new FrameworkElementFactory(typeof(WrapPanel));

            // Each item's WrapPanel width comes from WapPanelWidth and its visibility from
            // ItemVis; Hidden keeps the slot as an empty gap during a drag, while Collapsed
            // removes it from the layout.
            xPanelItem.SetBinding(WrapPanel.WidthProperty, new Binding("WapPanelWidth"));
            xPanelItem.SetValue(WrapPanel.MarginProperty, new Thickness(5, 5, 0, 5));
            xPanelItem.SetBinding(WrapPanel.VisibilityProperty, new Binding("ItemVis"));

            FrameworkElementFactory xButton;

            // The left panel uses a plain Button and the right one an ItemButton; the drag code
            // depends on this type difference to know where a drag began.
            if (position == "L")
            {
                //Button中展示“展示标记的Text内容”
                xButton = new FrameworkElementFactory(typeof(Button));
                xButton.SetBinding(Button.WidthProperty, new Binding("ButtonWidth"));
                xButton.SetValue(Button.HeightProperty, 25d);
                xButton.SetValue(Button.VerticalAlignmentProperty, VerticalAlignment.Bottom);
                xButton.SetValue(Button.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                xButton.SetBinding(Button.ContentProperty, new Binding("Text"));
                //数据绑定需要在xButton设置时添加
                xButton.SetBinding(Button.VisibilityProperty, new Binding("ItemVis"));
            }
            else
            {
                //带提示标签的Button中展示“展示标记的Text内容”
                xButton = new FrameworkElementFactory(typeof(ItemButton));
                xButton.SetBinding(ItemButton.WidthProperty, new Binding("ButtonWidth"));
                xButton.SetValue(Button.HeightProperty, 25d);
                xButton.SetValue(Button.VerticalAlignmentProperty, VerticalAlignment.Bottom);
                xButton.SetValue(Button.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                xButton.SetBinding(ItemButton.ContentProperty, new Binding("Text"));
                //数据绑定需要在xButton设置时添加
                xButton.SetBinding(ItemButton.VisibilityProperty, new Binding("ItemVis"));
            }

            // The press is caught in the preview phase and starts the drag in ButtonMouseDown.
            xButton.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ButtonMouseDown));//Button自带OnMouseLeftButtonDown事件
            xButton.SetValue(Button.CursorProperty, Cursors.SizeAll);
            xPanelItem.AppendChild(xButton);

            //右上角的图片
            FrameworkElementFactory xLabel = new FrameworkElementFactory(typeof(Label));
            xLabel.SetValue(Label.WidthProperty, 15d);
            xLabel.SetValue(Label.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            xLabel.SetValue(Label.VerticalAlignmentProperty, VerticalAlignment.Top);
            xLabel.SetValue(Label.MarginProperty, new Thickness(-8, -8, 0, 0));
            xLabel.SetBinding(Label.VisibilityProperty, new Binding("ItemVis"));
            xPanelItem.AppendChild(xLabel);

            FrameworkElementFactory xPicUri = new FrameworkElementFactory(typeof(PrivotecIcon));
            // The plus icon on the left panel adds an entry to the right; the minus icon on the
            // right removes it.
            if (position == "L")
            {
                xPicUri.SetResourceReference(PrivotecIcon.IconGeometryProperty, "DrawingGroup.WhiteCircleAdd");     //whitecircleadd.png
            }
            else
            {
                xPicUri.SetResourceReference(PrivotecIcon.IconGeometryProperty, "DrawingGroup.WhiteCircleMinus"); //whitecircleminus.png
            }
            xPicUri.SetResourceReference(PrivotecIcon.IconFillProperty, "PrivotecIcon.Static.Fill");
            xPicUri.SetResourceReference(PrivotecIcon.IconHoverFillProperty, "PrivotecIcon.MouseOver.Fill");
            // Clicking the icon goes to IconMouseDown, which moves the entry between panels
            // without a drag.
            xPicUri.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(IconMouseDown));   //Image没有OnMouseLeftButtonDown事件
            xLabel.AppendChild(xPicUri);

            xItemTemplate.VisualTree = xPanelItem;
            control.ItemTemplate = xItemTemplate;

            grid.AddChildFLight(textBlock, 0, 0, 1, 1);    //标签
            //展示标记的容器（灰色内容）
            grid.AddChildFLight(control, 0, 1, 1, 1);

            border.Child = grid;
            return border;
        }

        /// <summary>
        /// 设置未展示行中的展示情况（已存在的观察项目变成显示状态）
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="visibility"></param>
        private void SetUnShowItemVisbility(AssetPositionSettingItem sourceItem, Visibility visibility)
        {
            // Matches by Id because the two panels hold different objects for the same entry; only
            // the first match is changed.
            foreach (AssetPositionSettingItem listItem in UnShowItemsCollection)
            {
                if (sourceItem.Id.Equals(listItem.Id))
                {
                    listItem.ItemVis = visibility;
                    break;
                }
            }
        }

        /// <summary>
        /// 设置修改状态
        /// </summary>
        private void SetModifyStatus(bool hasChange = true)
        {
            // Called with no argument after each user edit; false only after loading.
            this.HasChanged = hasChange;
        }

        /// <summary>
        /// 处理移动项目
        /// </summary>
        private void DealMoveItem()
        {
            // Runs on each mouse move of a drag; the pointer is taken relative to the right panel,
            // and nothing happens unless it is inside that panel's item area and over an item.
            Point rpoint = Mouse.GetPosition(rBorder);

            if (IsStayBorder(rBorder, rpoint))
            {
                AssetPositionSettingItem overItem = GetMouseOverItem(rpoint);

                if (overItem != null)
                {
                    // Drag started in the right panel: the dragged item, hidden but still in the
                    // list, is moved to the hovered item's index so the others shift live; isMoved
                    // records that the order changed.
                    if (button is ItemButton)//R窗体内部移动
                    {
                        if (!overItem.Id.Equals((button.DataContext as AssetPositionSettingItem).Id))
                        {
                            if (ShowItemsCollection.IndexOf(button.DataContext as AssetPositionSettingItem) != ShowItemsCollection.IndexOf(overItem))
                            {
                                isMoved = true;
                                //内部交换
                                ShowItemsCollection.Move(ShowItemsCollection.IndexOf(button.DataContext as AssetPositionSettingItem), ShowItemsCollection.IndexOf(overItem));
                            }
                            else
                            {
                                isMoved = false;
                            }
                        }
                    }
                    else if (button != null)   //从L窗体移动到R窗体
                    {
                        // Drag started in the left panel: a Hidden placeholder with the same Id
                        // and Text is inserted before the hovered item to open a gap there.
                        if (hiddenItem == null)
                        {
                            hiddenItem = new AssetPositionSettingItem((button.DataContext as AssetPositionSettingItem).Id, (button.DataContext as AssetPositionSettingItem).Text, Visibility.Visible)
                            {
                                ItemVis = Visibility.Hidden,  //隐藏的占位项目，表示当前影子位置
                            };
                            ShowItemsCollection.Insert(ShowItemsCollection.IndexOf(overItem), hiddenItem);
                        }
                        else if (!hiddenItem.Id.Equals((button.DataContext as AssetPositionSettingItem).Id) || !ShowItemsCollection.Contains(hiddenItem))
                        {
                            hiddenItem = new AssetPositionSettingItem((button.DataContext as AssetPositionSettingItem).Id, (button.DataContext as AssetPositionSettingItem).Text, Visibility.Visible)
                            {
                                ItemVis = Visibility.Hidden
                            };
                            ShowItemsCollection.Insert(ShowItemsCollection.IndexOf(overItem), hiddenItem);
                        }
                        else
                        {
                            // Otherwise the same placeholder is moved to the hovered item's index;
                            // hovering the placeholder itself moves it onto its own index and
                            // nothing changes.
                            ShowItemsCollection.Move(ShowItemsCollection.IndexOf(hiddenItem), ShowItemsCollection.IndexOf(overItem));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 得到鼠标所在位置的展示项目
        /// </summary>
        /// <param name="rpoint">相对R窗体的鼠标位置</param>
        /// <returns>未找到时为null</returns>
        private AssetPositionSettingItem GetMouseOverItem(Point rpoint)
        {
            // Turns a position into a slot number by treating cells as 105 wide and 35 high below
            // a 30-pixel header and counting slots row by row. With two columns, X 150 and Y 65
            // give column 2, row 2 and slot (2-1)*2+2 = 4. Negative X from the gap is clamped to
            // 0.
            double x = rpoint.X < 0 ? 0 : rpoint.X;
            double y = rpoint.Y - 30;
            int column = (int)x / 105 + 1;
            int row = (int)y / 35 + 1;

            //位置序号对应的项目，占两列的项目占用两个序号
            Dictionary<int, AssetPositionSettingItem> positionItems = new Dictionary<int, AssetPositionSettingItem>();
            // Slots are numbered from 1 in list order. An item for which IsTwoColumn() is true
            // takes two slots, or three if it would start in the last column: the leftover slot
            // plus the full next row. With two columns and items A, B (two-column), C: A is 1, B
            // is 2, 3 and 4, C is 5.
            int index = 1;
            foreach (AssetPositionSettingItem item in ShowItemsCollection)
            {
                positionItems.Add(index, item);
                if (item.IsTwoColumn())
                {
                    if (index % ColumeIndex == 0)
                    {
                        positionItems.Add(++index, item);
                    }
                    positionItems.Add(++index, item);
                }
                index++;
            }

            int position = (row - 1) * ColumeIndex + column;
            // Slots past the last item, such as blank space at the end of the panel, give null,
            // which DealMouseUp treats as a drop on empty space.
            if (!positionItems.ContainsKey(position))
            {
                return null;
            }
            return positionItems[position];
        }

        /// <summary>
        /// 鼠标是否停留在边框的项目区域内
        /// </summary>
        /// <param name="border">边框</param>
        /// <param name="point">相对边框的鼠标位置</param>
        /// <returns></returns>
        private bool IsStayBorder(Border border, Point point)
        {
            // Bounds are relative to the border; Y below 30 is the title row and is excluded, and
            // X may start 5 pixels to the left to take in the gap between panels.
            if (point.X < -5 || point.X > border.ActualWidth)
            {
                return false;
            }
            if (point.Y < 30 || point.Y > border.ActualHeight)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Button按下左键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a drag: a new button of the same type, text, size and data item is made for
            // the popup, because the pressed one stays in the panel.
            FrameworkElement senderElement = sender as FrameworkElement;

            if (senderElement is ItemButton)
            {
                button = new ItemButton()
                {
                    Content = (senderElement as ItemButton).Content,
                    Width = senderElement.Width,
                    Height = senderElement.Height,
                    DataContext = (senderElement as ItemButton).DataContext,
                    Cursor = Cursors.SizeAll                      //改变状态图标
                };
            }
            else
            {
                button = new Button()
                {
                    Content = (senderElement as Button).Content,
                    Width = senderElement.Width,
                    Height = senderElement.Height,
                    DataContext = (senderElement as Button).DataContext,
                    Cursor = Cursors.SizeAll                      //改变状态图标
                };
            }
            popup.Child = button;
            // oldPoint is the grab point inside the pressed button. The pressed item is then set
            // Hidden so its slot stays as a gap, and the root grid takes the cursor and mouse
            // capture so move and up events keep coming during the drag.
            oldPoint = e.GetPosition(senderElement);
            popup.IsOpen = true;

            ((sender as Button).DataContext as AssetPositionSettingItem).ItemVis = Visibility.Hidden;

            //改变popup所在父窗体的Cursor
            this.oldCursor = (this.Content as Grid).Cursor;
            (this.Content as Grid).Cursor = Cursors.SizeAll;
            (this.Content as Grid).CaptureMouse();
        }

        /// <summary>
        /// Icon按下左键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IconMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Makes ItemMouseMove skip one move, so an icon press is not taken as the start of a
            // drag.
            isIconMouseDown = true;
            PrivotecIcon image = sender as PrivotecIcon;
            if (image != null)
            {
                // An item found in ShowItemsCollection is a right-panel item. Removing it is
                // refused while two or fewer are shown; otherwise its left-panel counterpart is
                // made visible.
                if (ShowItemsCollection.Contains(image.DataContext as AssetPositionSettingItem))
                {
                    if (ShowItemsCollection.Count <= 2)
                    {
                        Privotec.Sdk.TippBox.Show("FuturesPosition.MoreLessLimitByTwo", this, PlacementMode.Center, 2);
                        return;
                    }
                    SetUnShowItemVisbility(image.DataContext as AssetPositionSettingItem, Visibility.Visible);
                    ShowItemsCollection.Remove(image.DataContext as AssetPositionSettingItem);
                }
                else
                {
                    // A left-panel item is added at the end of the right panel as a new object
                    // with the same Id and Text, and collapsed on the left.
                    ShowItemsCollection.Add(new AssetPositionSettingItem((image.DataContext as AssetPositionSettingItem).Id,
                        (image.DataContext as AssetPositionSettingItem).Text, Visibility.Visible));
                    (image.DataContext as AssetPositionSettingItem).ItemVis = Visibility.Collapsed;
                }
            }

            // Not reached when the two-item limit refused a removal.
            SetModifyStatus();
        }

        /// <summary>
        /// Button移动过程事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemMouseMove(object sender, MouseEventArgs e)
        {
            // Only acts while the left button is held and ButtonMouseDown has set a dragged copy.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (button != null)
                {
                    if (isIconMouseDown)
                    {
                        isIconMouseDown = false;
                        return;
                    }

                    if (!popup.IsOpen)
                    {
                        popup.IsOpen = true;
                    }

                    Point mousePoint = Mouse.GetPosition(this.Content as Grid);
                    // Offsets the popup by the grab point: a pointer at (200, 120) with a grab
                    // point of (10, 8) gives a rectangle at (190, 112), so the copy keeps the same
                    // grab point.
                    popup.PlacementRectangle = new Rect(mousePoint.X - oldPoint.X, mousePoint.Y - oldPoint.Y, 0, 0);
                    // Reorders the list or shows the placeholder for the current pointer position.
                    DealMoveItem();
                }
            }
        }

        /// <summary>
        /// Button释放左键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release counts only while the popup is open; the drop is handled before the popup
            // closes, then capture is released and the cursor restored.
            if (popup.IsOpen)
            {
                if (button != null)
                {
                    DealMouseUp();
                }
                popup.IsOpen = false;
                //恢复父窗体的状态
                (this.Content as Grid).ReleaseMouseCapture();
                (this.Content as Grid).Cursor = oldCursor;
            }
        }

        /// <summary>
        /// 处理鼠标弹起或离开
        /// </summary>
        private void DealMouseUp()
        {
            // The pointer is tested against the left panel first, then the right; a release
            // anywhere else cancels the drag.
            Point point = Mouse.GetPosition(lBorder);
            Point point1 = Mouse.GetPosition(rBorder);

            if (IsStayBorder(lBorder, point))
            {
                // Right-panel item dropped on the left: refused while two or fewer remain, which
                // restores the item; otherwise the left counterpart, matched by Id, is shown again
                // and the right item removed.
                if (button is ItemButton)
                {
                    if (ShowItemsCollection.Count <= 2)
                    {
                        (button.DataContext as AssetPositionSettingItem).ItemVis = Visibility.Visible;
                        button = null;
                        Privotec.Sdk.TippBox.Show("FuturesPosition.MoreLessLimitByTwo", this, PlacementMode.Center, 2);
                        return;
                    }
                    foreach (AssetPositionSettingItem listItem in UnShowItemsCollection)
                    {
                        if (listItem.Id.Equals((button.DataContext as AssetPositionSettingItem).Id))
                        {
                            listItem.ItemVis = Visibility.Visible;
                            break;
                        }
                    }

                    ShowItemsCollection.Remove(button.DataContext as AssetPositionSettingItem);

                    SetModifyStatus();
                }
                else if (button != null)
                {
                    // Left-panel item dropped back on the left: only the placeholder is removed
                    // and the item shown again, so nothing counts as changed.
                    if (hiddenItem != null && ShowItemsCollection.Contains(hiddenItem))
                    {
                        ShowItemsCollection.Remove(hiddenItem);
                    }
                    (button.DataContext as AssetPositionSettingItem).ItemVis = Visibility.Visible;
                }
            }
            else if (IsStayBorder(rBorder, point1))
            {
                // Drop inside the right panel, either on blank space (null) or on an item.
                AssetPositionSettingItem overItem = GetMouseOverItem(point1);

                if (overItem == null)
                {
                    if (button is ItemButton)
                    {
                        //当鼠标处于R窗体的空白位置，将当前鼠标选中项移动到R窗体最后位置
                        //移动到最后一项,如果直接Add会抛出已添加错误
                        ShowItemsCollection.Move(ShowItemsCollection.IndexOf(button.DataContext as AssetPositionSettingItem), ShowItemsCollection.Count - 1);
                        (button.DataContext as AssetPositionSettingItem).ItemVis = Visibility.Visible; ;
                    }
                    else if (button != null)
                    {
                        //此处处理L窗体移动到R窗体的空白地方的情况。
                        //UnShowItemsCollection是原来的，ShowItemsCollection的数据无变化。
                        //处理的方式是设置原容器L窗体中的项目为折叠状态，然后再复制到ShowItemsCollection。
                        (button.DataContext as AssetPositionSettingItem).ItemVis = Visibility.Collapsed;

                        // The placeholder is removed and a fresh copy appended, so an entry
                        // dragged to blank space lands at the end.
                        if (hiddenItem != null && ShowItemsCollection.Contains(hiddenItem))
                        {
                            ShowItemsCollection.Remove(hiddenItem);
                        }
                        ShowItemsCollection.Add(new AssetPositionSettingItem((button.DataContext as AssetPositionSettingItem).Id,
                            (button.DataContext as AssetPositionSettingItem).Text, Visibility.Visible));
                    }
                    // Any drop on blank space counts as an edit.
                    SetModifyStatus();
                }
                else if (button is ItemButton)
                {
                    (button.DataContext as AssetPositionSettingItem).ItemVis = Visibility.Visible;
                    // Right-panel item on an item: DealMoveItem already reordered the list, so
                    // only visibility is restored; a change is recorded only if a move took place.
                    if (isMoved)
                    {
                        isMoved = false;
                        SetModifyStatus();
                    }
                }
                else if (button != null)
                {
                    (button.DataContext as AssetPositionSettingItem).ItemVis = Visibility.Collapsed;
                    // Left-panel item on an item: it is collapsed on the left, and the
                    // placeholder, already at the target index, becomes visible as the new entry;
                    // clearing hiddenItem makes the next drag create its own.
                    hiddenItem.ItemVis = Visibility.Visible;
                    hiddenItem = null;
                    SetModifyStatus();
                }
            }
            else
            {
                // Released outside both panels: the placeholder, if any, is removed and the
                // dragged item shown again where it was.
                if (hiddenItem != null && ShowItemsCollection.Contains(hiddenItem))
                {
                    ShowItemsCollection.Remove(hiddenItem);
                }
                (button.DataContext as AssetPositionSettingItem).ItemVis = Visibility.Visible;
            }
            // Ends the drag; ItemMouseMove does nothing until the next button press sets a copy
            // again.
            button = null;
        }
    }
}
