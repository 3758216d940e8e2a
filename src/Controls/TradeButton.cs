/*
 * Builds the buy, sell or close trading button. Its colors, its caption and a small message line
 * above the caption all depend on the TradeButtonType fixed at construction. For buy and sell the
 * message shows Price, which LastPrice fills only while no price is set. For those two types the
 * caption is recomputed from Volume, PositionInfo, Direction and IsTwoKey. The close button can
 * open a CloseBtnSelectTip popup when IsShowPopup is set and Direction is Both, and it reports the
 * chosen side through OperateClick. Buy and sell also overlay an auto-stop mark updated through
 * UpdateStopMark.
 */
using Flight.Base;
using Flight.TradeCenter;
using Privotec.UI;
using Privotec.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Flight.FutureTrader.Controls
{
    public class TradeButton : UserControl
    {
        /// <summary>
        /// 买开/卖开/平仓按钮
        /// </summary>
        public TradeButton(TradeButtonType type)
        {
            // Uses the application's resource dictionary directly, so brush and font keys resolve
            // the same way for this control as for the rest of the app.
            Resources = Application.Current.Resources;
            Focusable = true;
            BtnType = type;
            border.CornerRadius = new CornerRadius(2);
            border.SetBorderBrushKey(ButtonBrushKey());
            StackPanel panel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
            };
            border.Child = panel;
            panel.Children.Add(message);
            // Message color follows the type: rise color for buy, fall color for sell and the
            // unchanged color for close.
            message.SetForegroundKey(GetDataKey());

            // One-pixel label in the button's own color acts as a divider between the message and
            // the caption.
            Label line = new Label()
            {
                Height = 1,
                Margin = new Thickness(5, 0, 5, 0)
            };
            line.SetBackgroundKey(ButtonBrushKey());
            panel.Children.Add(line);

            panel.Children.Add(button);

            txtName.FontWeight = FontWeights.Bold;
            txtName.FontSize = 16;
            txtName.Text = ButtonContent();
            txtName.SetResourceReference(TextBlock.ForegroundProperty, BrushKeys.C1);

            button.Child = txtName;

            // The close button shows this fixed hint; buy and sell show the price instead, set
            // through Price.
            if (BtnType == TradeButtonType.Close)
            {
                message.Content = "优先平今";
            }

            MouseEnter += delegate (object sender, MouseEventArgs e)
            {
                Opacity = 0.7;
            };

            MouseLeave += delegate (object sender, MouseEventArgs e)
            {
                Opacity = 1;
            };

            // The background is built from the border brush only once the control has loaded, in
            // TradeButton_Loaded.
            Loaded += TradeButton_Loaded;

            Grid grid = new Grid();
            grid.Children.Add(border);
            // Only buy and sell get the stop mark; for close _stopMark stays null, and
            // UpdateStopMark and IsTwoKey handle that.
            if (BtnType != TradeButtonType.Close)
            {
                _stopMark = new AutoStopIconMarkControl();
                _stopMark.SetBackgroundBrushKey(ButtonBrushKey());
                grid.Children.Add(_stopMark);
            }
            Content = grid;
            popup.Child = closeBtnSelectTip;
            popup.PlacementTarget = button;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            // Each time the popup opens, Popup_Opened recomputes its horizontal offset so it sits
            // centered under the inner button.
            popup.Opened += Popup_Opened;
            // Focus or a mouse release asks for the popup and lost focus closes it.
            // ShowCloseBtnTip ignores these calls for buy and sell.
            GotFocus += delegate (object sender, RoutedEventArgs e)
            {
                ShowCloseBtnTip(isOpen: true);
            };
            PreviewMouseUp += delegate (object sender, MouseButtonEventArgs e)
              {
                  ShowCloseBtnTip(isOpen: true);
              };
            LostFocus += delegate (object sender, RoutedEventArgs e)
            {
                ShowCloseBtnTip(isOpen: false);
            };
            closeBtnSelectTip.CloseClick += CloseBtnSelectTip_CloseClick;
        }
        public event Action<PosSide> OperateClick;
        /// <summary>
        /// Gate for the close-side popup, read only by ShowCloseBtnTip.
        /// </summary>
        private bool _isShowPopup = false;
        /// <summary>
        /// 是否允许多开弹出框
        /// </summary>

        public bool IsShowPopup
        {
            get { return _isShowPopup; }
            set { _isShowPopup = value; }
        }

        public void UpdateStopMark(BrokerAccount account, Code_F code)
        {
            // No-op for the close button, which has no stop mark.
            _stopMark?.UpdateStatus(account, code);
        }

        Border border = new Border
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
            Width = 86,
            Height = 26
        };

        public Label message = new Label()
        {
            Content = "",
            Height = 30,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
        };

        /// <summary>
        /// With StaysOpen false, WPF closes the popup when the user clicks outside it.
        /// </summary>
        System.Windows.Controls.Primitives.Popup popup = new System.Windows.Controls.Primitives.Popup()
        {
            AllowsTransparency = true,
            StaysOpen = false,
        };

        CloseBtnSelectTip closeBtnSelectTip = new CloseBtnSelectTip();

        private void CloseBtnSelectTip_CloseClick(PosSide obj)
        {
            OperateClick?.Invoke(obj);
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            // Centers the popup under the button. With the 96-wide tip and the 86-wide button,
            // -(96 - 86) / 2 gives an offset of -5.
            popup.HorizontalOffset = -(closeBtnSelectTip.ActualWidth - button.ActualWidth) / 2;
        }

        private void TradeButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Cloning gives a modifiable copy, so lowering opacity to 0.2 tints only the
            // background and leaves the border brush at full strength.
            Brush newBrush = border.BorderBrush.Clone();
            newBrush.Opacity = 0.2;
            border.Background = newBrush;
        }

        /// <summary>
        /// Default captions: close gives 平仓, sell gives 卖空, and every other type gives 买多.
        /// </summary>
        private string ButtonContent()
        {
            string result = "买多";
            if (BtnType == TradeButtonType.Close)
            {
                return "平仓";
            }
            else if (BtnType == TradeButtonType.Sell)
            {
                return "卖空";
            }
            else
            {
                return result;
            }

        }

        /// <summary>
        /// Two-key mode, set through IsTwoKey.
        /// </summary>
        bool _isTwoKey;

        /// <summary>
        /// 是否是两键开仓
        /// </summary>
        public bool IsTwoKey
        {
            get { return _isTwoKey; }
            // Turning two-key mode on hides the stop mark and freezes the caption, because
            // UpdateButtonContent returns at once while it is set.
            set
            {
                _isTwoKey = value;
                if (_stopMark != null)
                {
                    _stopMark.ForceCollapsed = value;
                }
            }
        }

        public string ButtonAction
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }


        /// <summary>
        /// Border and divider color by type: blue for close, green for sell and red otherwise.
        /// </summary>
        private string ButtonBrushKey()
        {
            string result = BrushKeys.Red4;
            if (BtnType == TradeButtonType.Close)
            {
                return BrushKeys.Blue6;
            }
            else if (BtnType == TradeButtonType.Sell)
            {
                return BrushKeys.Green4;
            }
            else
            {
                return result;
            }
        }

        private string GetDataKey()
        {
            string result = BrushKeys.DataUnchanged;
            if (BtnType == TradeButtonType.Buy)
            {
                return BrushKeys.DataRise;
            }
            else if (BtnType == TradeButtonType.Sell)
            {
                return BrushKeys.DataFall;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// NaN means no market price yet.
        /// </summary>
        double _lastPrice = double.NaN;

        public double LastPrice
        {
            get { return _lastPrice; }
            set
            {
                // A NaN price resets everything: the stored prices, the volume and the caption
                // back to its default, and for buy and sell the message is cleared.
                if (Double.IsNaN(value))
                {
                    _lastPrice = double.NaN;
                    _price = double.NaN;
                    Volume = 0;

                    txtName.Text = ButtonContent();
                    if (BtnType != TradeButtonType.Close)
                    {
                        message.Content = string.Empty;
                    }
                    return;
                }
                else
                {
                    _lastPrice = value;
                }
                // Seeds Price only while it is unset, so a price already shown is not overwritten
                // by later ticks. For example, with no price, LastPrice 3500 sets Price to 3500; a
                // later 3510 leaves it at 3500.
                if (double.IsNaN(_price))
                {
                    Price = value;
                }
            }
        }



        double _price = double.NaN;
        public double Price
        {
            get { return _price; }
            // NaN is stored as 0, so after any Price assignment the value is no longer NaN and
            // LastPrice stops seeding it until a NaN LastPrice resets it.
            set
            {
                _price = value;
                if (Double.IsNaN(value))
                {
                    _price = 0;
                }
                if (BtnType != TradeButtonType.Close)
                {
                    message.Content = _price.ToString();
                }
            }
        }

        int _volume;
        public int Volume
        {
            get { return _volume; }
            set
            {
                // The caption is recomputed only when the volume actually changes.
                if (_volume != value)
                {
                    _volume = value;
                    UpdateButtonContent();
                }
            }
        }

        /// <summary>
        /// Rebuilds the caption from position and volume. Buy shows 加多 when Direction is Both or
        /// the position is long, 买多 with no position, and 锁仓 when a short position is at least
        /// Volume. For example, short 5 with volume 3 gives 锁仓 and volume 6 gives 加多. Sell mirrors
        /// this, and close shows 平多 or 平空 by position side. A position side other than long or
        /// short leaves the text unchanged.
        /// </summary>
        public void UpdateButtonContent()
        {
            if (IsTwoKey == true)
            {
                return;
            }

            if (BtnType == TradeButtonType.Buy)
            {
                if (Direction == DirectionType.Both)
                {
                    txtName.Text = "加多";
                    return;
                }

                if (_positionInfo == null)
                {
                    txtName.Text = "买多";
                }
                else
                {
                    if (_positionInfo.PosSide == PosSide.Long)
                    {
                        txtName.Text = "加多";
                    }
                    else if (_positionInfo.PosSide == PosSide.Short)
                    {
                        if (_positionInfo.Position >= Volume)
                        {
                            txtName.Text = "锁仓";
                        }
                        else
                        {
                            txtName.Text = "加多";
                        }
                    }
                }
            }
            else if (BtnType == TradeButtonType.Sell)
            {
                if (Direction == DirectionType.Both)
                {
                    txtName.Text = "加空";
                    return;
                }
                if (_positionInfo == null)
                {
                    txtName.Text = "卖空";
                }
                else
                {
                    if (_positionInfo.PosSide == PosSide.Short)
                    {
                        txtName.Text = "加空";
                    }
                    else if (_positionInfo.PosSide == PosSide.Long)
                    {
                        if (_positionInfo.Position >= Volume)
                        {
                            txtName.Text = "锁仓";
                        }
                        else
                        {
                            txtName.Text = "加空";
                        }
                    }
                }
            }
            else if (BtnType == TradeButtonType.Close)
            {
                if (_positionInfo == null)
                {
                    txtName.Text = "平仓";
                }
                else
                {
                    if (_positionInfo.PosSide == PosSide.Long)
                    {
                        txtName.Text = "平多";
                    }
                    else if (_positionInfo.PosSide == PosSide.Short)
                    {
                        txtName.Text = "平空";
                    }
                }
            }
        }

        PositionInfo _positionInfo;
        /// <summary>
        /// Every assignment, null included, recomputes the caption.
        /// </summary>
        public PositionInfo PositionInfo
        {
            get { return _positionInfo; }
            set
            {

                _positionInfo = value;
                UpdateButtonContent();
            }
        }


        /// <summary>
        /// Returns the held position size, or 0 when there is no position.
        /// </summary>
        public int GetLimitVolume()
        {
            if (_positionInfo == null)
            {
                return 0;
            }

            return _positionInfo.Position;
        }

        /// <summary>
        /// Plain field: changing it does not refresh the caption until Volume, PositionInfo or
        /// UpdateButtonContent triggers a refresh.
        /// </summary>
        public DirectionType Direction;

        public readonly TradeButtonType BtnType;
        private readonly AutoStopIconMarkControl _stopMark;

        /// <summary>
        /// Opens the popup only for the close button, and only when the popup is allowed, an open
        /// was asked for and Direction is Both; any other call closes it.
        /// </summary>
        public void ShowCloseBtnTip(bool isOpen = false)
        {
            if (BtnType != TradeButtonType.Close)
            {
                return;
            }
            if (_isShowPopup == true && isOpen == true && Direction == DirectionType.Both)
            {
                popup.IsOpen = true;
                return;
            }

            popup.IsOpen = false;
        }
    }
}
