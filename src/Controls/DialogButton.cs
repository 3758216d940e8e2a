/*
 * Button types for dialogs that take their font size and text colour from resource keys. OkButton
 * also adds horizontal padding and can be made the default button.
 */
using Flight.Sdk;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.Controls
{
    public class OkButton : Button
    {
        public OkButton()
        {

            this.SetFontSizeKey(FontKeys.Normal);
            this.SetForegroundKey(BrushKeys.Text);
            this.Padding = new Thickness(20, 4, 20, 4);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the resource keys and padding are applied
        /// first.
        /// </summary>
        public OkButton(bool isDefault) : this()
        {
            // A default button is activated when Enter is pressed in its window.
            this.IsDefault = isDefault;
        }
    }

    public class DialogButton :  Button
    {
        public DialogButton()
        {
            this.SetFontSizeKey(FontKeys.Normal);
            this.SetForegroundKey(BrushKeys.Text);
        }

     
    }
}
