/*
 * Window placement sides: left, right, top and bottom, numbered zero to three.
 */
namespace Flight.FutureTrader.Controls
{
    public enum WindowPlacement
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3
    }
}
