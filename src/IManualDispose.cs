/*
 * Contract with a single ManualDispose method for explicit release.
 */
namespace Flight.FutureTrader
{
    public interface IManualDispose
    {
        void ManualDispose();
    }
}
