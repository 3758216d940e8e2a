/*
 * Widget whose only content is a newly created keyboard order settings control.
 */
using Flight.FutureTrader.Controls;
using System.Windows;

namespace Flight.FutureTrader
{
    public class KeyBoardOrderSettingWidget : Controls.Widget
    {
        public KeyBoardOrderSettingWidget()
        {
            Content = new KeyBoardOrderSettingControl();
        }
    }
}
