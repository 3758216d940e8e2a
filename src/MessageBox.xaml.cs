/*
 * Declares three severity levels for a message tip.
 */
namespace Flight.FutureTrader
{
    public enum MessageTipType
    {
        Success,
        Warn,
        Error
    }
}
