/*
 * Layout choices for trading: default, quote plus trade, full, or trade only.
 */
namespace Flight.FutureTrader
{
    public enum TradeLayoutType
    {
        Default = 0,
        QuoteTrade = 1,
        Full = 2,
        TradeOnly = 3
    }
}
