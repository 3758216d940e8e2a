/*
 * Trade direction values: none, long, short or both, numbered zero to three.
 */
namespace Flight.FutureTrader.Controls
{
    public enum DirectionType
    {
        None = 0,
        Long = 1,
        Short = 2,
        Both = 3
    }
}
