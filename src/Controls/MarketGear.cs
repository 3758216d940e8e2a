/*
 * Two gear settings, one and five, stored as zero and one.
 */
namespace Flight.FutureTrader.Controls
{
    public enum MarketGear
    {
        one = 0,
        five = 1
    }
}
