/*
 * Text box input modes: multiple at zero or percent at one.
 */
namespace Flight.FutureTrader
{
    public enum TextBoxType
    {
        Multiple = 0,
        Percent = 1
    }
}
