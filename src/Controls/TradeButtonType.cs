/*
 * Trade button kinds: buy, sell and close, numbered zero to two.
 */
namespace Flight.FutureTrader.Controls
{
    public enum TradeButtonType
    {
        Buy = 0,
        Sell = 1,
        Close = 2
    }
}
