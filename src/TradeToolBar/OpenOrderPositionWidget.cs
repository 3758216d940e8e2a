using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Hevo.UI;
using UserControl = System.Windows.Controls.UserControl;

namespace Flight.FutureTrader.TradeToolBar
{
    /// <summary>
    /// The toolbar's pop-up of the current contract: a header with the contract and a close
    /// button, the resting orders, and below them the positions, which the orders' expand link
    /// shows and hides.
    /// </summary>
    public class OpenOrderPositionWidget : UserControl
    {
        /// <summary>
        /// Height the pop-up window gains while the positions are shown; the toolbar opens the
        /// window this much taller when they are visible.
        /// </summary>
        private const double PositionHeight = 200;

        private readonly OpenOrderWidget _openOrderWidget = new OpenOrderWidget();

        /// <summary>
        /// The contract in brackets, for example "(rb2410)"; the toolbar sets it when the contract
        /// changes and empties it on logout.
        /// </summary>
        public TextBlock txtSymbol = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

        /// <summary>
        /// The toolbar closes the pop-up window on its click.
        /// </summary>
        public Button CloseButton = new Button
        {
            Content = new Hevo.UI.Controls.HevoIcon("DrawingGroup.CloseBtn") { Width = 12, Height = 12 },
            Width = 30,
            Focusable = false,
            BorderThickness = new Thickness(0),
            Background = System.Windows.Media.Brushes.Transparent,
        };

        /// <summary>
        /// The positions part; it starts collapsed and sits in the last row of the layout grid,
        /// which it resizes itself when shown or hidden.
        /// </summary>
        public PositionWidget PositionWidgetField = new PositionWidget();

        public OpenOrderPositionWidget()
        {
            Grid grid = new Grid();
            grid.SetBackgroundKey(BrushKeys.F1);
            grid.AddRows(new GridLength(30), new GridLength(1, GridUnitType.Star), new GridLength(0, GridUnitType.Auto));

            DockPanel header = new DockPanel { LastChildFill = false };
            header.SetBackgroundKey(BrushKeys.F3);
            TextBlock title = new TextBlock { Text = "挂单", FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 4, 0) };
            header.AddChildFLight(title, Dock.Left);
            header.AddChildFLight(txtSymbol, Dock.Left);
            header.AddChildFLight(CloseButton, Dock.Right);

            // The toolbar only writes the symbol on later contract changes, so the current one is
            // shown from the start.
            if (!UserManger.Current.MainCode.IsBad)
            {
                txtSymbol.Text = string.Format("({0})", UserManger.Current.MainCode.InstrumentId);
            }

            grid.AddChildFLight(header, 0, 0);
            grid.AddChildFLight(_openOrderWidget, 0, 1);
            grid.AddChildFLight(PositionWidgetField, 0, 2);

            _openOrderWidget.IsExpandIconChanged += OnExpandChanged;
            Content = grid;
        }

        /// <summary>
        /// Replaces the listed resting orders; null empties the list.
        /// </summary>
        public void FillOpenOrder(List<OrderInfo> orders)
        {
            _openOrderWidget.FillOpenOrder(orders);
        }

        /// <summary>
        /// Replaces the listed positions, or with isUpdate refreshes the rows already listed;
        /// null empties the list.
        /// </summary>
        public void FillPosition(List<PositionInfo> positions, bool isUpdate)
        {
            PositionWidgetField.FillPosition(positions, isUpdate);
        }

        /// <summary>
        /// The orders part raises true when the link goes back to "展开持仓" (positions hidden)
        /// and false when it turns to "收起持仓" (positions shown). The window grows or shrinks by
        /// the positions' height so the orders keep their room.
        /// </summary>
        private void OnExpandChanged(bool collapsed)
        {
            Visibility visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
            if (PositionWidgetField.Visibility == visibility)
            {
                return;
            }
            PositionWidgetField.Visibility = visibility;
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.Height += collapsed ? -PositionHeight : PositionHeight;
            }
        }
    }
}
