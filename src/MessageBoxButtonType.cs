/*
 * Six button layouts with explicit values from zero through five.
 */
namespace Flight.FutureTrader
{
    public enum MessageBoxButtonType
    {
        None = 0,

        YesOrNo = 1,

        Yes = 2,

        TipWidthImage = 3,

        KeepGoWithTipImage = 4,

        KeepGoWithNoTipImage = 5,
    }
}
