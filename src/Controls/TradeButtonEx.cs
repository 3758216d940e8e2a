/*
 * Builds a simpler trade button sized 86 by 26 with a fixed background. Its border, text and
 * stop-mark colors all come from one key passed to SetForegroundKey. The caption is set directly
 * through Text. PositionInfo does not change the caption; it only affects what ButtonAction
 * reports for a close button and the limit returned by GetLimitVolume. As in TradeButton, buy and
 * sell buttons carry an auto-stop mark.
 */
using Flight.Base;
using Privotec.UI;
using Privotec.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.Controls
{
    public class TradeButtonEx : UserControl
    {
        public DirectionType Direction;

        /// <summary>
        /// 买开/卖开/平仓按钮
        /// </summary>
        public TradeButtonEx(TradeButtonType type)
        {
            // The type is fixed here and decides whether a stop mark is created.
            BtnType = type;
            border.CornerRadius = new CornerRadius(2);
            border.SetBackgroundKey(BrushKeys.Blue4);
            // The outer border holds the inner one, so the 1-pixel border color frames the F1
            // background.
            border.Child = button;
            txtName.FontWeight = FontWeights.Bold;
            txtName.FontSize = 14;
            button.Child = txtName;

            button.SetBackgroundKey(BrushKeys.F1);


            MouseEnter += delegate (object sender, System.Windows.Input.MouseEventArgs e)
            {
                Opacity = 0.7;
            };

            MouseLeave += delegate (object sender, System.Windows.Input.MouseEventArgs e)
            {
                Opacity = 1;
            };

            Grid grid = new Grid();
            grid.Children.Add(border);
            // For close, _stopMark stays null, and SetForegroundKey and UpdateStopMark skip it.
            if (BtnType != TradeButtonType.Close)
            {
                _stopMark = new AutoStopIconMarkControl();
                grid.Children.Add(_stopMark);
            }
            Content = grid;
            // Same 86 by 26 size as the inner button of TradeButton.
            Width = 86;
            Height = 26;
        }

        /// <summary>
        /// Applies one color key to the border, the text and the stop mark.
        /// </summary>
        public void SetForegroundKey(string brushKey)
        {
            border.SetBorderBrushKey(brushKey);
            txtName.SetForegroundKey(brushKey);
            if (_stopMark != null)
            {
                _stopMark.SetBackgroundBrushKey(brushKey);
            }
        }

        /// <summary>
        /// For close, reports an action from the position side (平仓, 平多 or 平空) whatever the caption
        /// shows. Other types, or a position side other than long or short, fall back to the
        /// caption text.
        /// </summary>
        public string ButtonAction
        {
            get
            {
                if (BtnType == TradeButtonType.Close)
                {
                    if (_positionInfo == null)
                    {
                        return "平仓";
                    }
                    else
                    {
                        if (_positionInfo.PosSide == PosSide.Long)
                        {
                            return "平多";
                        }
                        else if (_positionInfo.PosSide == PosSide.Short)
                        {
                            return "平空";
                        }
                    }
                }
                return txtName.Text;
            }
        }


        double _price = double.NaN;

        public double Price
        {
            get { return _price; }
            set
            {
                _price = value;
                // NaN is stored as 0, so Price never returns NaN after an assignment.
                if (Double.IsNaN(value))
                {
                    _price = 0;
                }
            }
        }


        public string Text
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        PositionInfo _positionInfo;
        public PositionInfo PositionInfo
        {
            get { return _positionInfo; }
            // Only stores the position; the caption does not change here.
            set
            {
                if (_positionInfo != value)
                {
                    _positionInfo = value;
                }
            }
        }

        public int GetLimitVolume()
        {
            if (_positionInfo == null)
            {
                return 0;
            }

            return _positionInfo.Position;
        }

        public readonly TradeButtonType BtnType;
        private readonly AutoStopIconMarkControl _stopMark;
        private Border border = new Border
        {
            BorderThickness = new Thickness(1)
        };

        TextBlock txtName = new TextBlock()
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
        };

        Border button = new Border()
        {
            CornerRadius = new CornerRadius(2),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch
        };

        public void UpdateStopMark(BrokerAccount account, Code_F code)
        {
            _stopMark?.UpdateStatus(account, code);
        }
    }
}
