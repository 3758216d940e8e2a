using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.CustomControls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// The body of the trade main panel under its title bar. It lays out the module's panels by
    /// UserManger.TraderLayoutIndex and again on every UserManger.LayoutChanged: Default is the
    /// order board (the product-class bar over the three-key board) beside the query tabs (持仓,
    /// 委托, 成交, 条件单, 损盈单, 资金, 交易日志), QuoteTrade the quote board beside the order
    /// board, Full all three, TradeOnly the order board alone. The panels are built once and only
    /// moved between layouts.
    /// </summary>
    internal class TradeWidget : Widget, IManualDispose
    {
        /// <summary>
        /// Width of the quote board column.
        /// </summary>
        private const double QuoteBoardWidth = 200.0;

        /// <summary>
        /// Width of the order board beside the query tabs, that of its upright form.
        /// </summary>
        private const double TradeBoardWidth = 266.0;

        private readonly Grid _layoutGrid = new Grid();

        private readonly QuoteBoardWidget _quoteBoard = new QuoteBoardWidget();

        private readonly TraderOperationBoardWidget _tradeBoard = new TraderOperationBoardWidget();

        private readonly WidgetContainer _queryTabs = new WidgetContainer();

        private readonly List<TradeCustomControl> _queryPanels = new List<TradeCustomControl>();

        public TradeWidget()
        {
            AddQueryPanel(new QryPositionCustom(), "持仓", "Position");
            AddQueryPanel(new QryOrderCustom(), "委托", "Order");
            AddQueryPanel(new QryTradeCustom(), "成交", "Trade");
            AddQueryPanel(new QryCondOrderCustom(), "条件单", "CondOrder");
            AddQueryPanel(new QryStopOrderCustom(), "损盈单", "StopOrder");
            AddQueryPanel(new CustomAssetProxyControl(), "资金", "Asset");
            AddQueryPanel(new TradeLogCustom(), "交易日志", "TradeLog");
            _queryTabs.SelectedIndex = 0;

            Content = _layoutGrid;
            ApplyLayout((TradeLayoutType)UserManger.Current.TraderLayoutIndex);
            UserManger.Current.LayoutChanged += OnLayoutChanged;
        }

        /// <summary>
        /// The quote board shows in the layouts named for it (盘口).
        /// </summary>
        private static bool ShowsQuoteBoard(TradeLayoutType layoutType)
        {
            return layoutType == TradeLayoutType.QuoteTrade || layoutType == TradeLayoutType.Full;
        }

        /// <summary>
        /// The query tabs show in every layout but the two narrow ones, as the title bar shows all
        /// its figures in every layout but those two.
        /// </summary>
        private static bool ShowsQueryTabs(TradeLayoutType layoutType)
        {
            return layoutType != TradeLayoutType.QuoteTrade && layoutType != TradeLayoutType.TradeOnly;
        }

        private void AddQueryPanel(TradeCustomControl panel, string header, string name)
        {
            _queryPanels.Add(panel);
            _queryTabs.AddWidgetTextHeader(panel, header, name);
        }

        private void OnLayoutChanged(int layoutIndex)
        {
            ApplyLayout((TradeLayoutType)layoutIndex);
        }

        private void ApplyLayout(TradeLayoutType layoutType)
        {
            _layoutGrid.Children.Clear();
            _layoutGrid.ColumnDefinitions.Clear();
            bool showQueryTabs = ShowsQueryTabs(layoutType);
            if (ShowsQuoteBoard(layoutType))
            {
                AddColumn(_quoteBoard, new GridLength(QuoteBoardWidth));
            }
            // Beside the query tabs the order board keeps its upright width; otherwise it takes
            // the rest of the width.
            AddColumn(_tradeBoard, showQueryTabs ? new GridLength(TradeBoardWidth) : new GridLength(1.0, GridUnitType.Star));
            if (showQueryTabs)
            {
                AddColumn(_queryTabs, new GridLength(1.0, GridUnitType.Star));
            }
        }

        private void AddColumn(UIElement element, GridLength width)
        {
            _layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            Grid.SetColumn(element, _layoutGrid.ColumnDefinitions.Count - 1);
            _layoutGrid.Children.Add(element);
        }

        public void ManualDispose()
        {
            // The quote board is a registered control of its own and is disposed by AppManager.
            UserManger.Current.LayoutChanged -= OnLayoutChanged;
            _tradeBoard.ManualDispose();
            _tradeBoard.ThreeKeyBoard.Dispose();
            _queryPanels.ForEach(panel => panel.Dispose());
        }
    }
}
