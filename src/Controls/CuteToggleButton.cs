/*
 * Two empty ToggleButton subclasses, which give styles distinct types to target.
 */
using System.Windows.Controls.Primitives;

namespace Flight.FutureTrader.Controls
{
    public class CuteToggleButton : ToggleButton
    {
        public CuteToggleButton()
        {
        }
    }

    public class KeyBoardToggleButton : ToggleButton
    {
        public KeyBoardToggleButton()
        {
        }
    }


}
