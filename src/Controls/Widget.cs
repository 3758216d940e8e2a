/*
 * Supplies the base class for trading widgets and a container that hosts widgets and other content
 * as tabs of a DragTabControl. Widget applies the shared font resource and registers any subclass
 * implementing IManualDispose with AppManager. WidgetContainer builds tab items whose names
 * contain no dots. It exposes the inner tab control's selection, items and tab strip placement
 * through its own members, and forwards SelectionChanged except while ClearItem has isStop set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Hevo.UI.Controls;
using Hevo.UI;
using Ths.Sdk;

namespace Flight.FutureTrader.Controls
{
    public class Widget : UserControl
    {
        public Widget()
        {
            this.SetResourceReference(FontFamilyProperty, FontKeys.Family);

            // The runtime type is tested, so a derived class implementing IManualDispose is
            // registered when the base constructor runs, before the derived constructor body.
            if(this is IManualDispose)
                AppManager.GetInstance().AddControl(this as IManualDispose);
        }
    }

    public class WidgetContainer : UserControl, IWeakEventListener
    {
        readonly DragTabControl _innerTab = new DragTabControl();
        public WidgetContainer()
        {
            // With LastChildFill on, the tab control, as the only child, fills the container.
            var dockPanel = new DockPanel { LastChildFill = true };
            _innerTab.BorderThickness = new Thickness(0);
            
            dockPanel.AddChildFLight(_innerTab, Dock.Bottom);
            _innerTab.SelectionChanged += HandlerInnerSelectionChanged;
            Content = dockPanel;
        }

        /// <summary>
        /// Reports every weak event as handled without acting on it.
        /// </summary>
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            return true;
        }

        public WidgetContainer(UIElement obj, Dock type)
        {
            var border = new Border
            {
                BorderThickness = new Thickness(1)
            };

            var panel = new DockPanel { LastChildFill = true };
            // obj is docked first on the side given by type. The tab control is added last, so
            // with LastChildFill on it fills the remaining space; its header strip is hidden.
            panel.AddChildFLight(obj, type);
            panel.AddChildFLight(_innerTab, type);
            _innerTab.SelectionChanged += HandlerInnerSelectionChanged;
            _innerTab.HideHeader();
            border.Child = panel;
            border.SetBorderBrushKey(BrushKeys.L1);
            _innerTab.BorderThickness = new Thickness(0);
            Content = border;
        }

        public bool IsTagContentVisible()
        {
            return _innerTab.IsTagContentVisible();
        }

        private void HandlerInnerSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While isStop is set, selection changes caused by clearing are marked handled and not
            // passed to SelectionChanged subscribers.
            if(isStop)
            {
                e.Handled = true;
                return;
            }

            SelectionChanged?.Invoke(sender, e);
        }

        public bool isStop = false;

        public void AddTag(TabItem tag)
        {
            _innerTab.Items.Add(tag);
        }

        public void ClearItem()
        {
            // Each tab's content is detached before clearing, so those elements no longer have the
            // tab as parent and can be hosted elsewhere; isStop keeps the resulting selection
            // changes from reaching subscribers.
            isStop = true;
            foreach (var item in _innerTab.Items)
            {
                if (item is TabItem)
                    (item as TabItem).Content = null;
            }
            _innerTab.Items.Clear();
            isStop = false;
        }

        /// <summary>
        /// Replaces all tabs with one. Unlike ClearItem, it leaves isStop unset, so the selection
        /// change from the clear is forwarded, and old tab contents are not detached.
        /// </summary>
        public TabItem SetSingleWidget(Widget widget, object TagHeader, string name)
        {
            _innerTab.Items.Clear();
            return AddObject(widget, TagHeader, name);
        }

        public TabItem SetSingleWidget(Widget widget, string headerKey, string name)
        {
            _innerTab.Items.Clear();
            var header = new TextBlock();
            header.Text = headerKey;
            return AddObject(widget, header, name);
        }

        /// <summary>
        /// The tab Name comes from the header text with dots turned into underscores, so
        /// "Quote.List" becomes "Quote_List"; this method never refuses a header.
        /// </summary>
        public TabItem AddWidget(Widget widget, object TagHeader)
        {
            var tag = new TabItem
            {
                Header = TagHeader,
                Name = TagHeader.ToString().Replace('.', '_'),
                Content = widget,
            };
            _innerTab.Items.Add(tag);
            return tag;
        }

        public TabItemAnimation AddWidget_Animation(Widget widget, string TagHeaderNameKey, string Name)
        {
            // Returns null when Name contains a dot. Otherwise an empty header key is passed on,
            // and the given text is written into both tb and _lab afterwards.
            var tag = AddObjectAnimation(widget, "", Name);
            if (tag == null)
                return null;
            tag.tb.Text = TagHeaderNameKey;
            tag._lab.Content = TagHeaderNameKey;
            return tag;
        }

        public TabItemAnimation AddWidget_Animation(object widget, string TagHeaderNameKey, string name)
        {
            var tag = AddObjectAnimation(widget, "", name);
            if (tag == null)
                return null;
            tag.tb.Text = TagHeaderNameKey;
            tag._lab.Content = TagHeaderNameKey;
            return tag;
        }

        public TabItemAnimation AddObject_Animation(object widget, string TagHeaderName)
        {
            var tag = new TabItemAnimation("", widget, this)
            {
                TbOriention = TabItemOrientation.Up
            };

            tag.tb.Text = TagHeaderName;
            // Unlike AddObjectAnimation, this derives the name from the header and never returns
            // null.
            tag.Name = TagHeaderName.Replace('.', '_');
            _innerTab.Items.Add(tag);
            return tag;
        }

        public TabItem AddWidget(object widget, object TagHeader, string name)
        {
            return AddObject(widget, TagHeader, name);
        }

        public TabItem AddWidgetTextHeader(object obj, string headerKey, string name)
        {
            var header = new TextBlock();
            header.Text = headerKey;
            return AddObject(obj, header, name);
        }

        TabItem AddObject(object obj, object header, string name)
        {
            // A name containing a dot is refused with null and nothing is added, so callers must
            // check the result.
            if (name.Contains("."))
            {
                return null;
            }

            var tag = new TabItem
            {
                Content = obj,
                Header = header
            };
            tag.Name = name;
            _innerTab.Items.Add(tag);
            return tag;
        }

        TabItemAnimation AddObjectAnimation(object obj, string header_key, string name)
        {
            if (name.Contains("."))
            {
                return null;
            }

            var tag = new TabItemAnimation(header_key, obj, this)
            {
                TbOriention = TabItemOrientation.Up
            }; 
            tag.Name = name;
            _innerTab.Items.Add(tag);
            return tag;
        }

        /// <summary>
        /// Builds a tab with the dots-to-underscores name but does not add it to the container.
        /// </summary>
        public TabItem CreateWidget(object TagHeader)
        {
            return new TabItem
            {
                Header = TagHeader,
                Name = TagHeader.ToString().Replace('.', '_')
            };
        }

        public TabItem CreateWidget(object TagHeader, string Key)
        {
            TextBlock t = new TextBlock();
            t.SetResourceReference(TextBox.TextProperty, Key);
            return new TabItem
            {
                Header = TagHeader,
                Name = TagHeader.ToString().Replace('.', '_')
            };
        }

        /// <summary>
        /// These properties pass straight through to the inner tab control.
        /// </summary>
        public new object SelectedItem
        {
            get { return _innerTab.SelectedItem; }
            set { _innerTab.SelectedItem = value; }
        }

        public new int SelectedIndex
        {
            get { return _innerTab.SelectedIndex; }
            set { _innerTab.SelectedIndex = value; }
        }

        public new ItemCollection Items
        {
            get
            {
                return _innerTab.Items;
            }
        }

        public new bool? IsSynchronizedWithCurrentItem
        {
            get { return _innerTab.IsSynchronizedWithCurrentItem; }
            set { _innerTab.IsSynchronizedWithCurrentItem = value; }
        }

        /// <summary>
        /// Raised from HandlerInnerSelectionChanged with the inner tab control as sender.
        /// </summary>
        public new event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Write-only: setting it moves the inner tab strip.
        /// </summary>
        public new Dock TabStripPlacement
        {
            set { _innerTab.TabStripPlacement = value; }
        }

    }
}
