/*
 * Option moneyness: out of, at or in the money, implicitly numbered zero to two.
 */
using System.ComponentModel;

namespace Flight.FutureTrader
{
    public enum OptionMoneyType
    {
        [Description("虚值")]
        OutofTheMoney,
        [Description("平值")]
        AtTheMoney,
        [Description("实值")]
        InTheMoney
    }
}
