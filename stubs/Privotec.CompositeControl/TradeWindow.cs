// Stand-in for the absent host platform: the composite controls of the later UI generation
// (Privotec.CompositeControl). Its TradeWindow derives from the earlier generation's, so the
// module's windows of both generations are one kind of window to AppManager.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Privotec.CompositeControl
{
    public class TradeWindow : Hevo.CompositeControl.TradeWindow
    {
        public TradeWindow() { }

        public TradeWindow(bool showInTaskbar) : base(showInTaskbar) { }
    }

    public class FlightSystemButton : Hevo.CompositeControl.FlightSystemButton { }

    public class FlightSystemButtonGroup : Hevo.CompositeControl.FlightSystemButtonGroup { }

    public class NumberTextBoxSpin : Hevo.CompositeControl.NumberTextBoxSpin { }
}

namespace Privotec.CompositeControl.Trade
{
    /// <summary>A password box with a button that shows the typed text.</summary>
    public class PasswordBoxCanShow : Hevo.CompositeControl.Trade.PasswordBoxCanShow { }

    public class CutePopup : Popup
    {
        public CutePopup()
        {
            AllowsTransparency = true;
            StaysOpen = false;
        }
    }
}
