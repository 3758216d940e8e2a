/*
 * Repeat button type used for the price-pad price keys; it adds nothing to RepeatButton.
 */
using System.Windows.Controls.Primitives;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// 透明按钮类，主要用于价格盘的价格键
    /// 价格盘在竞价时间段会隐藏
    /// </summary>
    public class TransparentButton : RepeatButton
    {
        public TransparentButton()
        {
        }
    }
}
