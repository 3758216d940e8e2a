// Stand-in for the absent host platform: the widget base of the later generation's panels
// (Privotec.CompositeControl.Widget), a plain UserControl.
using System.Windows.Controls;

namespace Privotec.CompositeControl
{
    public class Widget : UserControl
    {
    }
}
