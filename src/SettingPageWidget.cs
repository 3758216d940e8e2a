using Flight.Base;
using Flight.FutureTrader.SettingPage;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// Content of SettingPageWindow: the names of the setting pages on the left, the chosen page
    /// on the right. Each page is built the first time it is chosen and then kept; a kept page
    /// that is an ISettingPage reloads its values from the settings store when chosen again. The
    /// pages read and write the settings store themselves, so the account selects nothing here.
    /// </summary>
    public class SettingPageWidget : Controls.Widget
    {
        /// <summary>
        /// The setting types that have a page, in list order; the first is shown when the widget
        /// is built. Basic, Security, Condition, Future and Option have no page.
        /// </summary>
        private static readonly SettingType[] PageTypes =
        {
            SettingType.General,
            SettingType.DefaultLots,
            SettingType.OverPrice,
            SettingType.FollowPrice,
            SettingType.StopOrder,
            SettingType.KeyBoardOrder,
            SettingType.MouseOrder,
        };

        private readonly Dictionary<SettingType, UIElement> _pages = new Dictionary<SettingType, UIElement>();

        private readonly ListBox _pageList = new ListBox
        {
            Width = 110,
            BorderThickness = new Thickness(0, 0, 1, 0),
        };

        private readonly ContentControl _pageHost = new ContentControl
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };

        public SettingPageWidget(BrokerAccount account)
        {
            this.SetBackgroundKey(BrushKeys.F1);
            this.SetForegroundKey(BrushKeys.DataUnchanged);
            _pageList.SetBackgroundKey(BrushKeys.F1);
            _pageList.SetBorderBrushKey(BrushKeys.L1);

            foreach (var type in PageTypes)
            {
                // The list shows each type's description, e.g. "超价" for OverPrice.
                _pageList.Items.Add(new ListBoxItem
                {
                    Content = type.GetEnumDescription(),
                    Tag = type,
                    Height = 30,
                    Padding = new Thickness(16, 0, 0, 0),
                    VerticalContentAlignment = VerticalAlignment.Center,
                });
            }
            _pageList.SelectionChanged += PageList_SelectionChanged;

            var gridMain = new Grid();
            gridMain.AddColumns(GridLength.Auto, new GridLength(1, GridUnitType.Star));
            gridMain.AddChild(_pageList, 0, 0);
            gridMain.AddChild(_pageHost, 1, 0);
            Content = gridMain;

            _pageList.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the page of the given type. A type without a page leaves the current page shown.
        /// </summary>
        public void OpenSet(SettingType settingType)
        {
            int index = Array.IndexOf(PageTypes, settingType);
            if (index >= 0)
            {
                _pageList.SelectedIndex = index;
            }
        }

        private void PageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = _pageList.SelectedItem as ListBoxItem;
            if (item == null)
                return;

            var type = (SettingType)item.Tag;
            UIElement page;
            if (_pages.TryGetValue(type, out page))
            {
                // A kept page may show values changed elsewhere since it was last shown.
                (page as ISettingPage)?.Refresh();
            }
            else
            {
                page = CreatePage(type);
                _pages[type] = page;
            }

            _pageHost.Content = page;
        }

        /// <summary>
        /// The page of each listed type. The market and variety lists of the default-lots and
        /// stop-order pages are filled for futures, the product their lists default to.
        /// </summary>
        private static UIElement CreatePage(SettingType type)
        {
            switch (type)
            {
                case SettingType.DefaultLots:
                    var lotsPage = new DefaultOrderLotsSettingWidget();
                    lotsPage.UpdateListSource();
                    return lotsPage;
                case SettingType.OverPrice:
                    return new OverPriceSettingWidget();
                case SettingType.FollowPrice:
                    return new FollowPriceSettingWidget();
                case SettingType.StopOrder:
                    var stopPage = new StopOrderParamSetWidget();
                    stopPage.UpdateListSource();
                    return stopPage;
                case SettingType.KeyBoardOrder:
                    return new KeyBoardOrderSettingWidget();
                case SettingType.MouseOrder:
                    return new MouseOrderSettingWidget();
                case SettingType.General:
                default:
                    return new GeneralSettingWidget();
            }
        }
    }
}
