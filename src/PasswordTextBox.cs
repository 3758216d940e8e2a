/*
 * Places a watermarked password field, limited to 40 characters, behind a password icon through
 * IconInput, and forwards text, watermark and focus calls to that field.
 */
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    public class PasswordTextBox : IconInput
    {
        public WaterMarkPassword PassWord = new WaterMarkPassword("请输入密码")
        {
            VerticalContentAlignment = VerticalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Password = "",
            MaxLength = 40
        };

        public PasswordTextBox()
        {
            // No tail key is given, so only the header icon is docked beside the field.
            RepaintByImageKey(PassWord, "DrawingGroup.Password");
        }

        public string Text
        {
            set
            {
                PassWord.Password = value;
            }

            get
            {
                return PassWord.Password;
            }
        }

        public string MarkContent
        {
            set { PassWord.SetMarkContent(value); }
        }

        /// <summary>
        /// Focuses the inner password field through SetFocus rather than focusing this control.
        /// </summary>
        public void Focus()
        {
            PassWord.SetFocus();
        }
    }
}
