using Ths.Sdk;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>
    /// Options: the position menu's 行权 rates the option by the underlying's last price
    /// (TradeHelper.GetOptionMoneyType), and SetExecOrderWindow asks again before exercising one
    /// out of the money.
    /// </summary>
    public class OptionTests
    {
        [Theory]
        [InlineData("m2409-C-3000", 3100, OptionMoneyType.InTheMoney)]
        [InlineData("m2409-C-3000", 2900, OptionMoneyType.OutofTheMoney)]
        [InlineData("m2409-P-3000", 2900, OptionMoneyType.InTheMoney)]
        [InlineData("m2409-P-3000", 3100, OptionMoneyType.OutofTheMoney)]
        [InlineData("m2409-P-3000", 3000, OptionMoneyType.AtTheMoney)]
        // The underlying has no last price yet.
        [InlineData("m2409-P-3000", 0, OptionMoneyType.OutofTheMoney)]
        public void A_call_is_in_the_money_above_its_strike_and_a_put_below_it(string option, double underlyingPrice, OptionMoneyType expected)
        {
            Assert.Equal(expected, TradeHelper.GetOptionMoneyType(new Code_F(option), underlyingPrice));
        }
    }
}
