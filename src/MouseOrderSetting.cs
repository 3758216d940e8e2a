/*
 * Lets the user choose which entries of an id-to-label dictionary appear as shown items and in
 * what order, and stores that choice as a comma-separated id string. The control builds two
 * bordered areas. The upper area lists the shown items, each with a minus icon. The lower area
 * lists every dictionary entry as a candidate with a plus icon, and a candidate is collapsed while
 * its id is shown. Items move between the areas through icon clicks, or by dragging a floating
 * copy of a button inside a popup; the drag runs from mouse down through preview move to preview
 * up. The stored order is read back on the first Loaded event and written out after each icon
 * click, drag or reset.
 */
using Hevo.Sdk;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    /// <summary>
    /// One selectable entry. Width and visibility changes raise PropertyChanged so that the item
    /// template bound to these properties resizes or hides the entry while the collections are
    /// being edited.
    /// </summary>
    class MouseOrderSettingItem : INotifyPropertyChanged
    {
        private string _text;
        private Visibility _itemVis;
        /// <summary>
        /// Default width of the WrapPanel that wraps one item. Drop hit-testing in the control
        /// assumes this 85 plus a 5-pixel left margin, which makes a 90-pixel cell.
        /// </summary>
        private double _wapPanelWidth = 85;
        private double _dockPanelWidth;
        /// <summary>
        /// 70 for labels of up to three characters; the constructor raises it to 78 for longer
        /// labels.
        /// </summary>
        private double _buttonWidth = 70;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 按钮对应面板的Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
            }
        }
        /// <summary>
        /// 是否可见
        /// </summary>
        public Visibility ItemVis
        {
            get { return _itemVis; }
            set
            {
                _itemVis = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ItemVis"));
            }
        }

        /// <summary>
        /// Text is assigned before IsTwoColumn runs because that check reads Text.Length. For
        /// example, a four-character label gets a 78-pixel button, while a two-character label
        /// keeps 70. Both keep an 85-pixel panel.
        /// </summary>
        public MouseOrderSettingItem(int id, string name, Visibility visibility = Visibility.Visible)
        {
            Id = id;
            Text = name;

            if (IsTwoColumn())
            {
                WapPanelWidth = 85;
                _buttonWidth = 78;
            }

            ItemVis = visibility;
        }
        /// <summary>
        /// 按钮面板大小
        /// </summary>
        public double WapPanelWidth
        {
            get { return _wapPanelWidth; }
            set
            {
                _wapPanelWidth = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WapPanelWidth"));
            }
        }
        /// <summary>
        /// 所属WrapPanelWidth
        /// </summary>
        public double DockPanelWidth
        {
            get
            {
                return _dockPanelWidth;
            }
            set
            {
                _dockPanelWidth = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DockPanelWidth"));
            }
        }
        /// <summary>
        /// 设置按钮的WrapPanel宽度,根据列数调整列宽
        /// </summary>
        /// <param name="width"></param>
        public void SetDockPanelWidth(int width)
        {
            // A label longer than three characters doubles the given width. For example, 85
            // becomes 170 for a five-character label.
            if (IsTwoColumn())
            {
                DockPanelWidth = width * 2;
            }
            else
            {
                DockPanelWidth = width;
            }
        }
        /// <summary>
        /// 2列的按钮 label展示超过三个字符的按钮为2列
        /// </summary>
        /// <returns></returns>
        public bool IsTwoColumn()
        {
            return Text.Length > 3;
        }

        /// <summary>
        /// 条件按钮图标大小
        /// </summary>
        public double ButtonWidth
        {
            get
            {
                return _buttonWidth;
            }
            set
            {
                _buttonWidth = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ButtonWidth"));
            }
        }
    }

    /// <summary>
    /// A drag-and-drop editor for MouseOrderSettingItem lists. The id order is loaded and saved
    /// only through the GetPositionItemConfig and SetPositionItemConfig events.
    /// </summary>
    class MouseOrderSettingControl : UserControl
    {
        /// <summary>
        /// Columns per row, used to turn a pointer position into an item index. The constructor
        /// overwrites this default.
        /// </summary>
        private int _columeIndex = 2;
        private double _borderWidth = 450;
        private string _sectionName;
        /// <summary>
        /// 鼠标下单交易设置控件列数
        /// </summary>
        public int ColumeIndex
        {
            get { return _columeIndex; }
            set { _columeIndex = value; }
        }

        /// <summary>
        /// Number of dictionary entries shown when no saved order exists, and after ResetConfig.
        /// </summary>
        private int _defalutNumber;
        /// <summary>
        /// Holds the floating copy of the pressed button during a drag.
        /// </summary>
        private Popup _popup;
        /// <summary>
        /// Floating copy of the pressed button. Its runtime type tells the drag code where the drag
        /// began: ItemButton means the shown area, and a plain Button means the candidate area. It
        /// is null when no drag is active.
        /// </summary>
        private Button _button;
        /// <summary>
        /// Holds one item for every dictionary key, created on first load. Entries are collapsed
        /// rather than removed, so each candidate keeps its place. The lists bind to whichever
        /// collection instance exists when the constructor runs.
        /// </summary>
        private ObservableCollection<MouseOrderSettingItem> _unShowItemsCollection = new ObservableCollection<MouseOrderSettingItem>();
        public ObservableCollection<MouseOrderSettingItem> UnShowItemsCollection
        {
            get { return _unShowItemsCollection; }
            set { _unShowItemsCollection = value; }
        }
        /// <summary>
        /// 展示项
        /// </summary>
        private ObservableCollection<MouseOrderSettingItem> _showItemsCollection = new ObservableCollection<MouseOrderSettingItem>();
        public ObservableCollection<MouseOrderSettingItem> ShowItemsCollection
        {
            get { return _showItemsCollection; }
            set { _showItemsCollection = value; }
        }
        /// <summary>
        /// Set when a drag of a shown item has reordered the list, so that a drop inside the shown
        /// area marks the settings as changed.
        /// </summary>
        private bool _isMoved;
        /// <summary>
        /// Keeps the collections from being filled a second time when Loaded fires again.
        /// </summary>
        private bool _isFristLoad = true;
        /// <summary>
        /// Set while an icon click is handled. It stays set when the two-item minimum blocks a
        /// removal, so the next drag move is skipped once.
        /// </summary>
        private bool _isIconMouseDown;

        /// <summary>
        /// 获取 交易设置项
        /// </summary>
        public event Func<string> GetPositionItemConfig;
        /// <summary>
        /// 设置 交易设置项
        /// </summary>
        public event Action<string> SetPositionItemConfig;

        /// <summary>
        /// Source entries keyed by id. Its enumeration order decides which entries count as the
        /// first _defalutNumber.
        /// </summary>
        private Dictionary<int, string> _dicItems;
        /// <summary>
        /// 构造控件
        /// </summary>
        /// <param name="dicAsset">选项字典</param>
        /// <param name="sectionName">控件名称</param>
        /// <param name="defalutNumber">默认数量</param>
        public MouseOrderSettingControl(Dictionary<int, string> dicAsset, string sectionName, int defalutNumber, double borderWidth = 450)
        {
            // Shares the application resources so that the brush and icon resource keys used by
            // the templates resolve.
            Resources = Application.Current.Resources;

            _dicItems = dicAsset;
            _sectionName = sectionName;
            _defalutNumber = defalutNumber;
            _borderWidth = borderWidth;
            // Columns that fit the width at 85 pixels each, truncated. For example, 450 / 85 =
            // 5.29 gives 5 columns.
            ColumeIndex = (int)(borderWidth / 85);
            Content = GetContentGrid();
            // The lists are filled on Loaded, not here, so that handlers for GetPositionItemConfig
            // attached after construction are already in place when the saved order is read.
            this.Loaded += MouseOrderSettingControl_Loaded;
        }

        /// <summary>
        /// 重置交易设置项
        /// </summary>
        public void ResetConfig()
        {
            // Restores the first _defalutNumber dictionary entries, then marks the settings as
            // changed and saves. It relies on UnShowItemsCollection already holding an item for
            // every key, so it must run after the first Loaded.
            ShowItemsCollection.Clear();

            int num = 0;


            foreach (var item in _dicItems)
            {
                if (num >= _defalutNumber)
                {
                    break;
                }
                ShowItemsCollection.Add(new MouseOrderSettingItem(item.Key, item.Value));
                num++;
            }

            // Keeps the candidate area in step with the new shown list: shown ids are collapsed,
            // and all other ids become visible.
            foreach (var item in _dicItems)
            {
                if (ShowItemsCollection.Count(dr => dr.Id == item.Key) == 0)
                {
                    UnShowItemsCollection.FirstOrDefault(o => o.Id == item.Key).ItemVis = Visibility.Visible;
                }
                else
                {
                    UnShowItemsCollection.FirstOrDefault(o => o.Id == item.Key).ItemVis = Visibility.Collapsed;
                }
            }

            SetModifyStatus(true);
            SavePositionItem();
        }

        private void MouseOrderSettingControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire each time the control enters the visual tree, so the flag limits the
            // fill to one time.
            if (_isFristLoad)
            {
                SetDefaulttShowItemsCollection();
                _isFristLoad = false;
            }
        }

        private void SetDefaulttShowItemsCollection()
        {
            // Reads the saved order. A null or empty result, including when no handler is
            // attached, falls back to the default count.
            var positionStr = GetPositionItemConfig?.Invoke();

            if (!string.IsNullOrEmpty(positionStr))
            {
                // Keeps the saved order. Parts that are not integers or are not dictionary keys
                // are skipped. For example, "3,x,1,99" with keys 1 to 5 gives the shown ids 3 and
                // 1.
                var positionStrArr = positionStr.Split(',');

                foreach (var item in positionStrArr)
                {
                    int id;
                    if (int.TryParse(item, out id) && _dicItems.ContainsKey(id))
                    {
                        ShowItemsCollection.Add(new MouseOrderSettingItem(id, _dicItems[id]));
                    }
                }
            }
            else
            {
                int num = 0;

                foreach (var item in _dicItems)
                {
                    if (num >= _defalutNumber)
                    {
                        break;
                    }

                    ShowItemsCollection.Add(new MouseOrderSettingItem(item.Key, item.Value));

                    num++;
                }
            }

            // Builds the full candidate list in dictionary order. Ids already shown start
            // collapsed, so with shown ids 3 and 1 only candidates 2, 4 and 5 are visible.
            foreach (var item in _dicItems)
            {
                if (ShowItemsCollection.Count(dr => dr.Id == item.Key) == 0)
                {
                    UnShowItemsCollection.Add(new MouseOrderSettingItem(item.Key, item.Value, Visibility.Visible));
                }
                else
                {
                    UnShowItemsCollection.Add(new MouseOrderSettingItem(item.Key, item.Value, Visibility.Collapsed));
                }
            }
            // A freshly loaded order is treated as unchanged.
            SetModifyStatus(false);
        }
        /// <summary>
        /// 设置总控制Grid
        /// </summary>
        /// <returns></returns>
        private Grid GetContentGrid()
        {
            // Builds the two stacked areas, the reset button and the drag popup. It also hooks the
            // preview mouse handlers on the whole control, so moves and releases are seen wherever
            // the pointer is over the control.
            Grid grid = new Grid();

            grid.Margin = new Thickness(5);
            // 设置背景色
            this.SetBackgroundKey(BrushKeys.F1);
            // 绑定鼠标事件
            this.PreviewMouseMove += ItemMouseMove;
            this.PreviewMouseUp += ItemMouseUp;
            // 添加行和列
            grid.AddRows(new GridLength(1, GridUnitType.Star));

            StackPanel container = new StackPanel();

            // The "T" border shows the candidates and the "B" border shows the shown items.
            // Because _tBorder is added to the stack first, the shown items appear above the
            // candidates.
            _bBorder = GetBorder("T");// 下面的容器
            _tBorder = GetBorder("B");// 上面的容器
            container.Children.Add(_tBorder);
            container.Children.Add(_bBorder);

            Button button = new Button();
            button.Content = "恢复默认";
            button.Width = 70;
            button.Height = 25;
            button.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            // Restore-default shows every entry whose key is 10 or less, without regard to
            // _defalutNumber, then re-syncs candidate visibility. It only marks the state as
            // changed; the new order is written by the next save.
            button.Click += (sender, e) =>
            {
                ShowItemsCollection.Clear();
                foreach (var item in _dicItems)
                {
                    if (item.Key <= 10)
                    {
                        ShowItemsCollection.Add(new MouseOrderSettingItem(item.Key, item.Value));
                    }
                }
                foreach (var item in _dicItems)
                {
                    if (ShowItemsCollection.Count(dr => dr.Id == item.Key) == 0)
                    {
                        UnShowItemsCollection.FirstOrDefault(o => o.Id == item.Key).ItemVis = Visibility.Visible;
                    }
                    else
                    {
                        UnShowItemsCollection.FirstOrDefault(o => o.Id == item.Key).ItemVis = Visibility.Collapsed;
                    }
                }
                SetModifyStatus();
            };

            // Stays open until the mouse-up handler closes it. Its child is replaced on each drag.
            _popup = new Popup()
            {
                AllowsTransparency = true,
                StaysOpen = true,
                IsOpen = false,
                Placement = PlacementMode.Bottom,
                PlacementTarget = Content as Grid
            };

            // The popup shares the single grid cell with the areas, so it sits in the same logical
            // tree as the control.
            grid.AddChildFLight(container, 0, 0, 1, 1);
            grid.AddChildFLight(_popup, 0, 0, 1, 1);

            return grid;
        }
        private void SavePositionItem()
        {
            // Writes the shown ids in list order with duplicates dropped. For example, the ids 3,
            // 1, 3 are written as "3,1".
            var dealStr = ShowItemsCollection.Select(dr => dr.Id).ToList();
            SetPositionItemConfig?.Invoke(string.Join(",", dealStr.Distinct()).TrimEnd(','));
        }
        /// <summary>
        /// 获取边框容器
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private Border GetBorder(string position)
        {
            // Builds one titled area. Passing "T" gives the candidate area (plain buttons, plus
            // icons, UnShowItemsCollection). Any other value gives the shown area (ItemButton,
            // minus icons, ShowItemsCollection).
            Border b = new Border() { HorizontalAlignment = HorizontalAlignment.Left, Width = _borderWidth };
            b.SetBorderBrushKey(BrushKeys.L1);

            Grid grid = new Grid();
            grid.Width = _borderWidth;
            grid.HorizontalAlignment = HorizontalAlignment.Left;
            // A 25-pixel title row above the item row. The hit test in IsStayBorder ignores the
            // top 30 pixels for this reason.
            grid.AddRows(new GridLength(25, GridUnitType.Pixel), new GridLength(1, GridUnitType.Star));

            TextBlock textBlock = new TextBlock();
            textBlock.Text = position == "T" ? "备选信息" : "展示信息";
            textBlock.HorizontalAlignment = HorizontalAlignment.Left;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.SetForegroundKey(BrushKeys.C2);
            textBlock.Margin = new Thickness(5, 0, 0, 0);

            ItemsControl itemsControl = new ItemsControl();
            itemsControl.Width = _borderWidth;
            itemsControl.ItemsSource = position == "T" ? UnShowItemsCollection : ShowItemsCollection;
            // Items flow left to right and wrap at the border width, which gives the cell layout
            // that GetMouseOverItem assumes.
            ItemsPanelTemplate ipt = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            itemsControl.ItemsPanel = ipt;
            itemsControl.MinHeight = 30;
            DataTemplate dt = new DataTemplate();
            FrameworkElementFactory fac = new FrameworkElementFactory(typeof(WrapPanel));
            //分组
            fac.SetValue(WrapPanel.MinHeightProperty, 25.0);
            fac.SetValue(WrapPanel.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            // Each item's wrapper takes its width from the item, so every item uses one 85-pixel
            // cell.
            fac.SetBinding(WrapPanel.WidthProperty, new System.Windows.Data.Binding("WapPanelWidth"));
            fac.SetValue(WrapPanel.MarginProperty, new Thickness(5, 5, 0, 5));
            // Binding the wrapper, the button and the icon label to ItemVis lets one property hide
            // a whole item. Hidden keeps its cell, and Collapsed frees it.
            fac.SetBinding(WrapPanel.VisibilityProperty, new System.Windows.Data.Binding("ItemVis"));

            // 2列的按钮
            FrameworkElementFactory button;
            // 特殊的带有两个角上带有叉号按钮(只针对备选项)
            if (position == "T")
            {
                // 如果使用了HevoButton会样式刷新失败，改成了WPF原生控件Button
                button = new FrameworkElementFactory(typeof(Button));
            }
            else
            {
                // Shown items use ItemButton. The drag code detects this type to know the source
                // area.
                button = new FrameworkElementFactory(typeof(ItemButton));
            }
            button.SetValue(Button.VerticalAlignmentProperty, VerticalAlignment.Bottom);
            button.SetValue(Button.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            button.SetBinding(Button.ContentProperty, new System.Windows.Data.Binding("Text"));
            button.SetBinding(Button.VisibilityProperty, new System.Windows.Data.Binding("ItemVis"));
            // A preview handler catches the press before the button handles the click itself,
            // which lets a drag start.
            button.AddHandler(Button.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ButtonMouseDown));
            button.SetValue(Button.CursorProperty, Cursors.SizeAll);
            button.SetBinding(FrameworkElement.WidthProperty, new System.Windows.Data.Binding("ButtonWidth"));
            button.SetValue(Button.PaddingProperty, new Thickness(0, 0, 0, 0));
            button.SetValue(Control.FontSizeProperty, 12.0);
            button.SetValue(HeightProperty, 25.0);
            fac.AppendChild(button);


            // The label holds the icon, and its negative margin pulls it over the top-right corner
            // of the button.
            FrameworkElementFactory label = new FrameworkElementFactory(typeof(Label));
            label.SetValue(Label.VerticalAlignmentProperty, VerticalAlignment.Top);
            label.SetValue(Label.MarginProperty, new Thickness(-8, -4, 0, 0));
            label.SetValue(Label.WidthProperty, 15.0);
            label.SetValue(Label.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            label.SetBinding(Label.VisibilityProperty, new System.Windows.Data.Binding("ItemVis"));
            fac.AppendChild(label);

            FrameworkElementFactory icon = new FrameworkElementFactory(typeof(HevoIcon));

            if (position == "T")
            {
                icon.SetResourceReference(HevoIcon.IconGeometryProperty, "Drawline.Plus.Sign");
                icon.SetResourceReference(HevoIcon.IconFillProperty, BrushKeys.Green6);
                icon.SetResourceReference(HevoIcon.IconHoverFillProperty, BrushKeys.Green8);
            }
            else
            {
                icon.SetResourceReference(HevoIcon.IconGeometryProperty, "Drawline.Minus.Sign");
                icon.SetResourceReference(HevoIcon.IconFillProperty, BrushKeys.Red6);
                icon.SetResourceReference(HevoIcon.IconHoverFillProperty, BrushKeys.Red8);
            }
            // Icon clicks add or remove an item directly, without dragging.
            icon.AddHandler(HevoIcon.MouseLeftButtonDownEvent, new MouseButtonEventHandler(IconMouseDown));

            label.AppendChild(icon);

            dt.VisualTree = fac;
            itemsControl.ItemTemplate = dt;
            //添加标签和按钮容器
            grid.AddChildFLight(textBlock, 0, 0, 1, 1);
            grid.AddChildFLight(itemsControl, 0, 1, 1, 1);

            b.Child = grid;
            return b;
        }

        /// <summary>
        /// 改变属性
        /// </summary>
        /// <param name="item"></param>
        /// <param name="visibility"></param>
        private void SetUnShowItemVisbility(MouseOrderSettingItem sourceItem, Visibility visibility)
        {
            // Updates only the first candidate with a matching id. Ids are unique there because
            // the list is built from dictionary keys.
            foreach (var item in UnShowItemsCollection)
            {
                if (sourceItem.Id.Equals(item.Id))
                {
                    item.ItemVis = visibility;
                    break;
                }
            }
        }

        /// <summary>
        /// 设置是否修改行情设置属性
        /// </summary>
        /// <param name="hasChange"></param>
        private void SetModifyStatus(bool hasChange = true)
        {
            // Records whether the shown list differs from the last loaded state. The flag is read
            // through the public _hasChanged field.
            _hasChanged = hasChange;
        }

        /// <summary>
        /// Placeholder for a candidate being dragged over the shown area. Its ItemVis is Hidden, so
        /// it takes up a cell and marks the drop position; it becomes visible if the drop lands
        /// there.
        /// </summary>
        private MouseOrderSettingItem _hiddenItem;
        /// <summary>
        /// 处理拖拽行为
        /// </summary>
        private void DealMoveItem()
        {
            // Positions are taken relative to the shown area. Only hovering over that area changes
            // the list while dragging.
            Point position = Mouse.GetPosition(_tBorder);

            if (IsStayBorder(_tBorder, position))
            {
                // 如果是下面的悬浮在上面
                var item = GetMouseOverItem(position);
                if (item != null)
                {
                    // Dragging a shown item moves the item itself, so the gap left by its hidden
                    // original follows the pointer.
                    if (_button is ItemButton)
                    {
                        // Hovering over the item's own cell changes nothing.
                        if (item.Id.Equals((_button.DataContext as MouseOrderSettingItem).Id)) return;
                        var sourceIndex = ShowItemsCollection.IndexOf(_button.DataContext as MouseOrderSettingItem);
                        var hoverIndex = ShowItemsCollection.IndexOf(item);

                        if (sourceIndex != hoverIndex)
                        {
                            _isMoved = true;
                            ShowItemsCollection.Move(sourceIndex, hoverIndex);
                        }
                        else
                        {
                            _isMoved = false;
                        }
                    }
                    else
                    {
                        // 类是item里边下单备选按钮,往里添加一个隐藏项
                        if (_hiddenItem == null || !_hiddenItem.Id.Equals((_button.DataContext as MouseOrderSettingItem).Id) || !ShowItemsCollection.Contains(_hiddenItem))
                        {
                            // A new placeholder is needed when none exists, when it belongs to
                            // another id, or when it has been taken out of the list. It is
                            // inserted before the hovered item, which shifts that item one cell
                            // right.
                            _hiddenItem = new MouseOrderSettingItem((_button.DataContext as MouseOrderSettingItem).Id,
                            (_button.DataContext as MouseOrderSettingItem).Text)
                            { ItemVis = Visibility.Hidden };

                            ShowItemsCollection.Insert(ShowItemsCollection.IndexOf(item), _hiddenItem);
                        }
                        else
                        {
                            // An existing placeholder is moved to the hovered cell instead of
                            // adding another one.
                            ShowItemsCollection.Move(ShowItemsCollection.IndexOf(_hiddenItem), ShowItemsCollection.IndexOf(item));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取鼠标悬浮的Item
        /// </summary>
        /// <param name="rpoint"></param>
        /// <returns></returns>
        private MouseOrderSettingItem GetMouseOverItem(Point rpoint)
        {
            // Maps a point to a slot in a grid of 90-pixel-wide (85 plus the 5-pixel margin),
            // 35-pixel-high cells below the 30-pixel header. Example: (200, 100) with
            // ColumeIndex 5 gives column 200/90+1 = 3
            // and row 70/35+1 = 3, so slot (3-1)*5+3 = 13, the 13th shown item. A slot past the
            // end returns null.
            double xpoint = rpoint.X < 0 ? 0 : rpoint.X;
            // The first 30 pixels are the title row. IsStayBorder has already rejected points
            // above it.
            double ypoint = rpoint.Y - 30;

            int x = (int)xpoint / 90 + 1;
            int y = (int)ypoint / 35 + 1;

            Dictionary<int, MouseOrderSettingItem> dic = new Dictionary<int, MouseOrderSettingItem>();

            int serial = 1;

            foreach (var item in ShowItemsCollection)
            {
                dic.Add(serial, item);
                serial++;
            }

            // Slots start at 1, matching the serial numbers given above. A slot in an empty part
            // of the last row, or past the end, returns null.
            if (!dic.ContainsKey((y - 1) * ColumeIndex + x))
            {
                return null;
            }
            else
            {
                return dic[(y - 1) * ColumeIndex + x];
            }
        }

        /// <summary>
        /// 是否停留在border区域
        /// </summary>
        /// <param name="border"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        private bool IsStayBorder(Border border, Point point)
        {
            // Allows 5 pixels to the left of the border, which covers the item margin.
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
        /// 处理鼠标IconUp的行为
        /// </summary>
        private void DealMouseUp()
        {
            // The release point is measured against both areas. The candidate area is checked
            // first, then the shown area, and anything else counts as a drop outside.
            Point overPoints = Mouse.GetPosition(_bBorder);
            Point tPoints = Mouse.GetPosition(_tBorder);

            // A release in the candidate area removes a dragged shown item, or cancels a dragged
            // candidate by dropping its placeholder and showing it again.
            if (IsStayBorder(_bBorder, overPoints))
            {
                // 如果下面悬停的区域是外面的话 下面的是外面的
                // 如果是下面的行为处理规则(推出)
                if (_button is ItemButton)
                {
                    // 如果展示项只有两个 禁止删除
                    if (ShowItemsCollection.Count <= 2)
                    {
                        (_button.DataContext as MouseOrderSettingItem).ItemVis = Visibility.Visible;
                        // The early return skips the reset and the save below; _button is cleared
                        // here so that the drag still ends.
                        _button = null;
                        // At least two items must stay shown. The same rule is applied to icon
                        // clicks.
                        TippBox.Show("FuturesPosition.MoreLessLimitByTwo", this, PlacementMode.Center, 2);
                        return;
                    }
                    else
                    {
                        // The candidate with the same id becomes visible again before the shown
                        // item is removed.
                        foreach (var item in UnShowItemsCollection)
                        {
                            if (item.Id.Equals((_button.DataContext as MouseOrderSettingItem).Id))
                            {
                                item.ItemVis = Visibility.Visible;
                                break;
                            }
                        }
                        ShowItemsCollection.Remove(_button.DataContext as MouseOrderSettingItem);
                    }

                    SetModifyStatus();
                }
                else
                {
                    // A candidate dropped back where it came from only needs its placeholder
                    // removed.
                    if (_hiddenItem != null && ShowItemsCollection.Contains(_hiddenItem))
                    {
                        ShowItemsCollection.Remove(_hiddenItem);
                    }
                    (_button.DataContext as MouseOrderSettingItem).ItemVis = Visibility.Visible;
                }
            }
            else if (IsStayBorder(_tBorder, tPoints))
            {
                // 如果处于外面 外面的处理规则
                if (GetMouseOverItem(tPoints) != null)
                {
                    // A release on an item in the shown area ends the reorder that DealMoveItem
                    // has already applied, and shows the original button again.
                    if (_button is ItemButton)
                    {
                        (_button.DataContext as MouseOrderSettingItem).ItemVis = Visibility.Visible;
                        if (_isMoved)
                        {
                            _isMoved = false;
                            // 内部排序已经改变
                            SetModifyStatus();
                        }
                    }
                    else
                    {
                        (_button.DataContext as MouseOrderSettingItem).ItemVis = Visibility.Collapsed;
                        // The placeholder is already at the drop position, so making it visible
                        // completes the insert. The matching candidate is collapsed.
                        _hiddenItem.ItemVis = Visibility.Visible;
                        SetModifyStatus();
                    }
                }
                else
                {
                    // A release in an empty part of the shown area, past the last item, puts the
                    // item at the end of the list.
                    if (_button is ItemButton)
                    {
                        // A shown item is moved to the last index. For example, with four items it
                        // goes to index 3.
                        ShowItemsCollection.Move(ShowItemsCollection.IndexOf(_button.DataContext as MouseOrderSettingItem), ShowItemsCollection.Count - 1);
                        (_button.DataContext as MouseOrderSettingItem).ItemVis = Visibility.Visible;
                    }
                    else
                    {
                        (_button.DataContext as MouseOrderSettingItem).ItemVis = Visibility.Collapsed;

                        if (_hiddenItem != null && ShowItemsCollection.Contains(_hiddenItem))
                        {
                            ShowItemsCollection.Remove(_hiddenItem);
                        }
                        // For a candidate, any placeholder is discarded and a new visible item
                        // with the same id and text is appended.
                        ShowItemsCollection.Add(new MouseOrderSettingItem((_button.DataContext as MouseOrderSettingItem).Id,
                            (_button.DataContext as MouseOrderSettingItem).Text));
                    }

                    SetModifyStatus();
                }
            }
            else
            {
                // A release outside both areas cancels the drag: the placeholder is removed and
                // the original is shown again.
                if (_hiddenItem != null && ShowItemsCollection.Contains(_hiddenItem))
                {
                    ShowItemsCollection.Remove(_hiddenItem);
                }
                (_button.DataContext as MouseOrderSettingItem).ItemVis = Visibility.Visible;
            }

            // Clears the drag state so that later mouse moves do nothing until the next press,
            // then saves whatever order is now shown.
            _button = null;
            _hiddenItem = null;
            SavePositionItem();
        }

        public bool _hasChanged;
        private Border _bBorder;
        private Border _tBorder;
        /// <summary>
        /// Offset of the press inside the pressed button. It keeps the floating copy at the same
        /// grab point under the cursor.
        /// </summary>
        private Point _oldPoint;
        private Cursor _oldCursor;
        /// <summary>
        /// Starts a drag. It creates a copy of the pressed button with the same runtime type and
        /// data item, shows that copy in the popup, and hides the original. Hidden keeps the
        /// original's cell in place. Mouse capture on the content grid keeps move and up events
        /// arriving while the pointer is off the buttons.
        /// </summary>
        private void ButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            if (item is ItemButton)
            {
                _button = new ItemButton
                {
                    Content = (item as ItemButton).Content,
                    Width = item.Width,
                    Height = item.Height,
                    DataContext = (item as ItemButton).DataContext,
                    Cursor = Cursors.SizeAll
                };
            }
            else
            {
                _button = new Button
                {
                    Content = (item as Button).Content,
                    Width = item.Width,
                    Height = item.Height,
                    DataContext = (item as Button).DataContext,
                    Cursor = Cursors.SizeAll
                };
            }
            // The copy goes into the popup, because the pressed element stays in the item
            // template.
            _popup.Child = _button;

            _oldPoint = e.GetPosition(item);

            _popup.IsOpen = true;
            ((sender as Button).DataContext as MouseOrderSettingItem).ItemVis = Visibility.Hidden;
            // The cursor is saved so that the mouse-up handler can restore it.
            _oldCursor = (Content as Grid).Cursor;
            (Content as Grid).Cursor = Cursors.SizeAll;
            (Content as Grid).CaptureMouse();
        }
        /// <summary>
        /// 点击图标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IconMouseDown(object sender, MouseButtonEventArgs e)
        {
            // An icon click toggles the item between areas at once. A minus icon removes the item
            // from the shown list, unless only two remain. A plus icon appends the candidate
            // unless its id is already shown, then collapses it in the candidate area.
            _isIconMouseDown = true;
            HevoIcon item = sender as HevoIcon;
            if (item != null)
            {
                // The icon's DataContext is the item in its own list. Membership in
                // ShowItemsCollection therefore tells which area was clicked.
                if (ShowItemsCollection.Contains(item.DataContext as MouseOrderSettingItem))
                {
                    if (ShowItemsCollection.Count <= 2)
                    {
                        TippBox.Show("FuturesPosition.MoreLessLimitByTwo", this, PlacementMode.Center, 2);
                        // This return skips the save, so nothing is written, and the skip flag
                        // stays set.
                        return;
                    }
                    else
                    {
                        SetUnShowItemVisbility(item.DataContext as MouseOrderSettingItem, Visibility.Visible);
                        ShowItemsCollection.Remove(item.DataContext as MouseOrderSettingItem);
                    }
                }
                else
                {
                    var button = item.DataContext as MouseOrderSettingItem;
                    if (button != null)
                    {
                        // Prevents a second shown item with the same id, for example after a
                        // second click before the candidate collapses.
                        if (ShowItemsCollection.FirstOrDefault(o => o.Id == button.Id) == null)
                        {
                            ShowItemsCollection.Add(new MouseOrderSettingItem(button.Id, button.Text));
                        }
                        button.ItemVis = Visibility.Collapsed;
                    }
                }
            }

            // Marks the change and writes the new order right away; a drag instead saves on
            // release.
            SetModifyStatus();
            SavePositionItem();
            _isIconMouseDown = false;
        }
        /// <summary>
        /// 移动按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemMouseMove(object sender, MouseEventArgs e)
        {
            // Acts only during a drag that ButtonMouseDown started, while the left button is still
            // down.
            if (e.LeftButton == MouseButtonState.Pressed && _button != null)
            {
                if (_isIconMouseDown)
                {
                    _isIconMouseDown = false;
                    return;
                }

                if (!_popup.IsOpen)
                {
                    _popup.IsOpen = true;
                }

                Point point = Mouse.GetPosition(Content as Grid);
                // Places the copy so that the grab point stays under the cursor. For example,
                // cursor (120, 60) with grab offset (10, 8) puts the popup at (110, 52).
                _popup.PlacementRectangle = new Rect(point.X - _oldPoint.X, point.Y - _oldPoint.Y, 0, 0);

                // Updates the live position of the list on every move, so the drop target is shown
                // before release.
                DealMoveItem();
            }
        }

        private void ItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            // An open popup means a drag is active. Closing it, releasing capture and restoring
            // the cursor end the drag even when no button copy is left.
            if (_popup.IsOpen)
            {
                if (_button != null)
                {
                    DealMouseUp();
                }

                _popup.IsOpen = false;
                (Content as Grid).ReleaseMouseCapture();
                (Content as Grid).Cursor = _oldCursor;
            }
        }
    }
}
