/*
 * Sends futures orders for a three-key trade and provides a WPF button that shows a trade action
 * with a price or other text. ThreeKeyTradeHandle builds the order list with TradeHelper,
 * risk-checks the whole list, then sends the orders one at a time and stops at the first error.
 * SimpleTradeButton wraps a tinted inner border around a DockPanel of text blocks and renames its
 * action label whenever PositionInfo or Volume changes, using ButtonType and Direction. Direction
 * is a plain field, so changing it alone does not rename the label. The texts enter the panel only
 * once IsVerticalForm is assigned.
 */
using System;
using Ths.Sdk;
using Hevo.UI;
using Hevo.UI.Controls;
using Flight.TradeCenter;
using Flight.Base;
using System.Windows;
using Flight.TradeCore;
using Flight.FutureTrader.Controls;
using Flight.API;
using Hevo.Core;
using Hevo.Core.DataModel;
using Flight.Sdk;
using System.Windows.Media;
using System.Windows.Controls;
using Hevo.Interface;
using System.Threading.Tasks;

namespace Flight.FutureTrader.CustomControls
{
    public static class TradeOperate
    {
        /// <summary>
        /// 3键交易处理
        /// </summary>
        public static async Task<ResultInfo> ThreeKeyTradeHandle(Code_F code, double orderPrice, int volume, TradeButtonType buttonType, PositionInfo position, Window ownerWindow = null, TradeCaller trade = null)
        {
            // A missing trade session ends the call with code -1 before any order is built or
            // checked.
            if (trade == null)
            {
                return new ResultInfo(-1, "交易未登录");
            }

            // The result is iterated, so it may hold several orders, and all of them go through
            // the risk check together before any is sent.
            var orderArgs = TradeHelper.BuildSendOrderArgs(code, orderPrice, volume, buttonType, position);
            // A failed risk check returns code 0, the same code as success, so only the message
            // tells the two apart.
            if (!await TradeHelper.CheckRiskRate(orderArgs, trade.BrokerAccount, ownerWindow)) return new ResultInfo(0, "开仓风险度过高！");
            // Orders are awaited in sequence. On the first error the broker's number and message
            // are returned, and orders already sent are not undone here.
            foreach (var item in orderArgs)
            {
                var result = await trade.SendOrder(item);
                if (result.IsError) return new ResultInfo(result.ErrorNo, result.ErrorMsg);
            }
            return new ResultInfo(0, "ok");
        }
    }

    public class SimpleTradeButton : Border
    {
        /// <summary>
        /// Inner frame that carries the side colour and tinted background; the outer Border is the
        /// control itself and just holds this frame.
        /// </summary>
        Border border = new Border
        {
            BorderThickness = new Thickness(1.0),
            CornerRadius = new CornerRadius(2.0),
        };

        /// <summary>
        /// LastChildFill is off so the last text keeps its natural size and the centred group is
        /// not stretched.
        /// </summary>
        DockPanel dpContent = new DockPanel
        {
            LastChildFill = false,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };
        TextBlock txtName = new TextBlock
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };
        /// <summary>
        /// Shared by ShowPrice and SetExtraContent, so whichever writes last decides what is shown.
        /// </summary>
        TextBlock txtExtraContent = new TextBlock
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        /// <summary>
        /// Separator used only in the side-by-side layout, and never for Close buttons.
        /// </summary>
        TextBlock txtSplit = new TextBlock
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 4, 0)
        };

        /// <summary>
        /// When this is Both, Buy and Sell buttons always show their add label, whatever the
        /// position.
        /// </summary>
        public DirectionType Direction;
        public TradeButtonType ButtonType;




        private PositionInfo _positionInfo;
        public PositionInfo PositionInfo
        {
            get { return _positionInfo; }
            set
            {
                // Re-rendering happens only when the assigned value differs by !=, so reassigning
                // the same object does not refresh the label.
                if (_positionInfo != value)
                {
                    _positionInfo = value;
                    UpdateButtonContent();
                }
            }
        }

        private int _volume;
        public int Volume
        {
            get { return _volume; }
            set
            {
                if (_volume != value)
                {
                    _volume = value;
                    UpdateButtonContent();
                }
            }
        }

        public string ButtonAction
        {
            get { return this.txtName.Text; }
        }

        private double _showPrice;
        /// <summary>
        /// 按钮显示价格
        /// </summary>
        public double ShowPrice
        {
            get { return this._showPrice; }
            set
            {
                // NaN never equals anything, so a NaN always passes this check and is then stored
                // as 0. For example, with 0 stored, assigning NaN still rewrites the text as "0".
                if (this._showPrice == value)
                {
                    return;
                }
                if (double.IsNaN(value))
                {
                    value = 0;
                }
                this._showPrice = value;
                this.txtExtraContent.Text = this._showPrice.ToString();
            }
        }

        private bool _isVerticalForm;
        public bool IsVerticalForm
        {
            get { return _isVerticalForm; }
            set
            {
                // Each assignment, even of the same value, clears the panel and rebuilds it. True
                // docks the texts left to right, and false stacks the name above the extra text.
                _isVerticalForm = value;
                if (value)
                {
                    dpContent.Children.Clear();
                    DockPanelExtension.AddChildFLight(dpContent, txtName, Dock.Left);
                    // ButtonType is read at the time of the assignment, so it must already be set.
                    if (this.ButtonType != TradeButtonType.Close)
                    {
                        DockPanelExtension.AddChildFLight(dpContent, txtSplit, Dock.Left);
                    }
                    DockPanelExtension.AddChildFLight(dpContent, txtExtraContent, Dock.Left);
                }
                else
                {
                    dpContent.Children.Clear();
                    DockPanelExtension.AddChildFLight(dpContent, txtName, Dock.Top);
                    DockPanelExtension.AddChildFLight(dpContent, txtExtraContent, Dock.Top);
                }
            }
        }

        public SimpleTradeButton(TradeButtonType tradeButtonType)
        {
            // ButtonType must be set before InitMain, because the default label and the colours
            // are chosen from it.
            this.ButtonType = tradeButtonType;
            this.InitMain();
            this.Child = border;
            // Hover feedback dims the whole control to 70% opacity and restores it on leave.
            this.MouseEnter += (sender, e) => { this.Opacity = 0.7; };
            this.MouseLeave += (sender, e) => { this.Opacity = 1.0; };
        }

        public void SetExtraContent(string text)
        {
            this.txtExtraContent.Text = text;
        }
        private Border InitMain()
        {

            this.txtName.Text = this.GetButtonContent();
            this.txtName.SetResourceReference(TextBlock.FontSizeProperty, Hevo.UI.FontKeys.Normal);
            this.txtName.SetResourceReference(TextBlock.ForegroundProperty, Hevo.UI.BrushKeys.C1);

            // The extra text and separator follow the theme's neutral data brush, and the name
            // follows C1.
            txtExtraContent.SetForegroundKey(BrushKeys.DataUnchanged);

            this.txtSplit.Text = "|";
            txtSplit.SetForegroundKey(BrushKeys.DataUnchanged);

            border.SetBorderBrushKey(this.GetButtonBrushKey());
            // The theme brush is cloned so that lowering the opacity to 20% changes only this copy
            // and leaves the shared theme brush untouched.
            Brush bg = Theme.Brushes[this.GetButtonBrushKey()].Clone();
            bg.Opacity = 0.2;
            border.Background = bg;
            border.Child = dpContent;
            return border;
        }

        /// <summary>
        /// Close maps to Blue6 and Sell to Green5. Every other type falls through to Red4.
        /// </summary>
        private string GetButtonBrushKey()
        {
            string brushKey = BrushKeys.Red4;
            if (this.ButtonType == TradeButtonType.Close)
            {
                return BrushKeys.Blue6;
            }
            else if (this.ButtonType == TradeButtonType.Sell)
            {
                return BrushKeys.Green5;
            }
            return brushKey;
        }
        /// <summary>
        /// Gives the default label from the same three-way split as the colour, before any position
        /// is known.
        /// </summary>
        private string GetButtonContent()
        {
            string buttonName = "买多";
            if (this.ButtonType == TradeButtonType.Close)
            {
                return "平仓";
            }
            else if (this.ButtonType == TradeButtonType.Sell)
            {
                return "卖空";
            }
            return buttonName;
        }

        /// <summary>
        /// Compares the held position with the order size to pick a label. Buy and Sell mirror each
        /// other, and Close ignores both Direction and Volume.
        /// </summary>
        private void UpdateButtonContent()
        {
            if (this.ButtonType == TradeButtonType.Buy)
            {
                if (this.Direction == DirectionType.Both)
                {
                    this.txtName.Text = "加多";
                    return;
                }
                if (_positionInfo == null)
                {
                    this.txtName.Text = "买多";
                }
                else if (_positionInfo.PosSide == PosSide.Buy)
                {
                    this.txtName.Text = "加多";
                }
                else if (_positionInfo.PosSide == PosSide.Sell)
                {
                    // An opposite position at least as large as the order volume gives a lock
                    // label. For example, short 5 with Volume 3 gives 5 >= 3, a lock. With Volume
                    // 8 it gives the add-long label instead.
                    if (_positionInfo.Position >= this.Volume)
                    {
                        this.txtName.Text = "锁仓";
                    }
                    else
                    {
                        this.txtName.Text = "加多";
                    }
                }
            }
            else if (this.ButtonType == TradeButtonType.Sell)
            {
                if (this.Direction == DirectionType.Both)
                {
                    this.txtName.Text = "加空";
                    return;
                }
                if (_positionInfo == null)
                {
                    this.txtName.Text = "卖空";
                }
                else if (_positionInfo.PosSide == PosSide.Sell)
                {
                    this.txtName.Text = "加空";
                }
                else if (_positionInfo.PosSide == PosSide.Buy)
                {
                    if (_positionInfo.Position >= this.Volume)
                    {
                        this.txtName.Text = "锁仓";
                    }
                    else
                    {
                        this.txtName.Text = "加空";
                    }
                }
            }
            else if (this.ButtonType == TradeButtonType.Close)
            {
                // A PosSide that is neither Buy nor Sell matches no branch and leaves the previous
                // label unchanged, as it does for Buy and Sell.
                if (_positionInfo == null)
                {
                    this.txtName.Text = "平仓";
                }
                else if (_positionInfo.PosSide == PosSide.Buy)
                {
                    this.txtName.Text = "平多";
                }
                else if (_positionInfo.PosSide == PosSide.Sell)
                {
                    this.txtName.Text = "平空";
                }
            }
        }
    }
}
