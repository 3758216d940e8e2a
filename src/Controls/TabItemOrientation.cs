/*
 * Tab item orientation, either up at zero or down at one.
 */
namespace Flight.FutureTrader.Controls
{
    public enum TabItemOrientation
    {
        Up = 0,
        Down = 1
    }
}
