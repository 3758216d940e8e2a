// Stand-in for AvalonEdit's text area (ICSharpCode.AvalonEdit.Editing.TextArea), which the host's
// script editor uses. AvalonEdit is not available here; the module only tests whether the focused
// element is one, so the stand-in is an empty control of that name.
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : Control
    {
    }
}
