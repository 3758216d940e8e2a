/*
 * Internal contract with a single parameterless Refresh method.
 */
namespace Flight.FutureTrader
{
    interface ISettingPage
    {
        void Refresh();
    }
}
