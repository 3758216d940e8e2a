/*
 * Shows a trading toolbar button whose caption follows its kind (buy, sell or close) and the
 * current position. Assigning a new PositionInfo or a different Volume reruns UpdateButtonContent,
 * which picks the caption from the button kind, Direction, the position side and how Position
 * compares with Volume. Setting LastPrice to NaN resets price, volume and caption to the kind's
 * defaults. Until then, a real quote fills Price only while Price has no value yet.
 */
using System.Windows.Controls;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Hevo.UI;
using Hevo.UI.Controls;

namespace Flight.FutureTrader.TradeToolBar
{
    public class TradeButton : StopMarkButton
    {
        /// <summary>
        /// The button's only content; every caption change is written to this text block, and
        /// ButtonAction reads it back.
        /// </summary>
        private readonly TextBlock _tbContent;
        /// <summary>
        /// NaN means no quote yet, and LastPrice's NaN branch puts both price fields back into that
        /// state.
        /// </summary>
        private double _lastPrice = double.NaN;
        private double _price = double.NaN;
        private int _volume;
        private PositionInfo _positionInfo;
        /// <summary>
        /// Only UpdateButtonContent reads this, so changing it does not refresh the caption until
        /// something calls that method.
        /// </summary>
        public DirectionType Direction;
        public readonly TradeButtonType BtnType;

        public TradeButton(TradeButtonType type)
        {
            SetResourceReference(StyleProperty, typeof (StopMarkButton));
            BtnType = type;
            _tbContent = new TextBlock
            {
                Text = ButtonContent(),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            // Close buttons keep the style's foreground, while Buy and Sell bind to the C5 brush
            // key.
            if (type != TradeButtonType.Close)
            {
                _tbContent.SetResourceReference(TextBlock.ForegroundProperty, BrushKeys.C5);
            }
            this.SetBackgroundKey(BrushKeys.F3);
            Content = _tbContent;
        }

        /// <summary>
        /// Gives the default caption from BtnType alone: Close gives 平仓, Sell gives 卖空, and any
        /// other kind falls through to 买多.
        /// </summary>
        private string ButtonContent()
        {
            var buttonStr = "买多";
            if (BtnType == TradeButtonType.Close)
            {
                return "平仓";
            }
            if (BtnType == TradeButtonType.Sell)
            {
                return "卖空";
            }
	        return buttonStr;
        }

        public string ButtonAction
        {
            get
            {
                return _tbContent.Text;
            }
        }

        public double LastPrice
        {
            get { return _lastPrice; }
            set
            {
                if (double.IsNaN(value))
                {
                    _lastPrice = double.NaN;
                    _price = double.NaN;
                    // This goes through the Volume setter, which may refresh the caption, but the
                    // next line overwrites it with the default anyway.
                    Volume = 0;
                    _tbContent.Text = ButtonContent();
                    return;
                }
                _lastPrice = value;
                // Only the first quote after construction or a reset seeds Price, so later quotes
                // leave a Price the caller has set untouched.
                if (double.IsNaN(_price)) Price = value;//默认设置
            }
        }

        public double Price
        {
            get { return _price; }
            set
            {
                // A NaN assigned here is stored as 0.0, so this setter never puts _price back into
                // the no-quote state.
                _price = value;
                if (double.IsNaN(value))
                    _price = 0.0;
            }
        }

        public int Volume
        {
            get { return _volume; }
            set
            {
                // An unchanged volume skips the caption refresh.
                if (_volume != value)
                {
                    _volume = value;
                    UpdateButtonContent();
                }
            }
        }

        /// <summary>
        /// For Buy and Sell, Direction Both wins over any position. Example: a Buy button with a
        /// short position of 5 shows 锁仓 when Volume is 3 or 5, and 加多 when Volume is 8. A PosSide
        /// other than Long or Short leaves the text as it was.
        /// </summary>
        public void UpdateButtonContent()
        {
            if (BtnType == TradeButtonType.Buy)
            {
                if (Direction == DirectionType.Both)
                {
                    _tbContent.Text = "加多";
                    return;
                }
                if (_positionInfo == null)
                {
                    _tbContent.Text = "买多";//开多
                    return;
                }
                if (_positionInfo.PosSide == PosSide.Long)
                {
                    _tbContent.Text = "加多";
                    return;
                }
                //如果锁仓大于当前持仓的持仓 显示锁仓
                if (_positionInfo.PosSide == PosSide.Short)
                {
                    if (_positionInfo.Position >= Volume)
                    {
                        _tbContent.Text = "锁仓";
                        return;
                    }
                    _tbContent.Text = "加多";
                }
            }
            else if (BtnType == TradeButtonType.Sell)
            {
                if (Direction == DirectionType.Both)
                {
                    _tbContent.Text = "加空";
                    return;
                }
                if (_positionInfo == null)
                {
                    _tbContent.Text = "卖空";
                    return;
                }
                if (_positionInfo.PosSide == PosSide.Short)
                {
                    _tbContent.Text = "加空";
                    return;
                }
                //如果锁仓大于当前持仓的持仓 显示锁仓
                if (_positionInfo.PosSide == PosSide.Long)
                {
                    if (_positionInfo.Position >= Volume)
                    {
                        _tbContent.Text = "锁仓";
                        return;
                    }
                    _tbContent.Text = "加空";
                }
            }
            else if (BtnType == TradeButtonType.Close)
            {
                // Close ignores Direction and Volume and only names the side to close.
                if (_positionInfo == null)
                {
                    _tbContent.Text = "平仓";
                    return;
                }
                if (_positionInfo.PosSide == PosSide.Long)
                {
                    _tbContent.Text = "平多";
                    return;
                }
                if (_positionInfo.PosSide == PosSide.Short)
                {
                    _tbContent.Text = "平空";
                    return;
                }
            }
        }

        /// <summary>
        /// Caps the volume at the held position, or 0 when there is no position.
        /// </summary>
        public int GetLimitVolume()
        {
            if (_positionInfo == null) return 0;
            return _positionInfo.Position;
        }

        public PositionInfo PositionInfo
        {
            get
            {
                return _positionInfo;
            }
            set
            {
                // Mutating the already-assigned PositionInfo does not pass this check, so the
                // caption only refreshes after an explicit UpdateButtonContent call.
                if (_positionInfo != value)
                {
                    _positionInfo = value;
                    UpdateButtonContent();
                }
            }
        }
    }
}
