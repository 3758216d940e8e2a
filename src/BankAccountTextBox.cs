/*
 * Shows a chosen bank account in a read-only text box with a toggle button beside it, and offers
 * the accounts in a drop-down popup. MakeUserMenu must run first: it fills the list box, makes the
 * first account current and returns the popup placed under this control. Checking the toggle opens
 * the popup. Clicking an entry closes it and passes the entry to DoChanged, which updates
 * current_bank and the shown text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Flight.FutureTrader.Controls;
using Flight.Sdk;

namespace Flight.FutureTrader
{
    public class BankAccountTextBox : UserControl
    {
        public TextBox TextBox = new TextBox
        {
            IsReadOnly = true,
            HorizontalAlignment=HorizontalAlignment.Stretch
        };

        /// <summary>
        /// Null until MakeUserMenu runs with a non-empty list; after that it holds the first
        /// account, then whichever entry was clicked.
        /// </summary>
        public BankAccountItem current_bank;
        private CuteToggleButton button = new CuteToggleButton()
        {
            Width = 16,
            Margin = new Thickness(0, 0, 3, 2)
        };
        Popup user_name_drop_menu = new Popup()
        {
            StaysOpen = false
        };
        private ListBox listBox=new ListBox
        {
            BorderThickness=new Thickness(1),
        };

        public BankAccountTextBox()
        {
            var grid = new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Bottom
            };
            // A star column for the text box and a 20-pixel column that matches the width of the
            // button's label.
            grid.AddColomns(new GridLength(1, GridUnitType.Star), new GridLength(20, GridUnitType.Pixel));
            // Draws top, right and bottom borders only, leaving the side next to the text box
            // open.
            var panel = new Label 
            { 
                Padding = new Thickness(0), 
                BorderThickness=new Thickness(0,1,1,1), 
                VerticalAlignment=VerticalAlignment.Stretch,
                VerticalContentAlignment=VerticalAlignment.Stretch, 
                Width = 20,
                Content = button
            };
            panel.SetResourceReference(UserControl.BorderBrushProperty, BrushKeys.Border);

            TextBox.VerticalAlignment = VerticalAlignment.Center;
            TextBox.VerticalContentAlignment = VerticalAlignment.Center;
            Name = "Username";

            button.Checked += (sender, e) =>
            {
                user_name_drop_menu.IsOpen = true;
            };

            button.Unchecked += (sender, e) =>
            {
                user_name_drop_menu.IsOpen = true;
            };

            grid.AddChild(TextBox, 0, 0);
            grid.AddChild(panel, 1, 0);

            Content = grid;
        }

        public string Text
        {
            set
            {
                TextBox.Text = value;
            }

            get
            {
                return TextBox.Text;
            }
        }


        public Popup MakeUserMenu(List<BankAccountItem> list)
        {
            int count = 0;
            // Clearing lets repeated calls replace the entries; with an empty list, current_bank
            // and the text keep their earlier values.
            listBox.Items.Clear();
            listBox.SetBorderBrushKey(BrushKeys.Border);
            listBox.SetBackgroundKey(BrushKeys.BackgroundZero);
            foreach (BankAccountItem bank in list)
            {
                // For bankCardId "6222001234" the last four characters give "*******1234"; an id
                // shorter than four characters makes Substring throw.
                string shownText = string.Format("{0} (人民币) *******{1}", bank.bankName, bank.bankCardId.Substring(bank.bankCardId.Length - 4, 4));

                ListBoxItem listBoxItem = new ListBoxItem
                {
                    VerticalAlignment=VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    Width = 264,
                    Tag = bank
                };

                listBoxItem.SetForegroundKey(BrushKeys.Text);
                listBoxItem.Content = shownText;

                // The first account becomes the default selection shown in the text box.
                if (count == 0)
                {
                    current_bank = bank;
                    TextBox.Text = shownText;
                }

                listBox.Items.Add(listBoxItem);
                // The preview event fires before the item handles the click, so the popup closes
                // and the item itself reaches DoChanged as sender.
                listBoxItem.PreviewMouseDown += (sender, e) =>
                {
                    user_name_drop_menu.IsOpen = false;
                    DoChanged(sender, e);
                };
                count++;
            }

            user_name_drop_menu.Child = listBox;
            user_name_drop_menu.PlacementTarget = this;
            user_name_drop_menu.Placement = PlacementMode.Bottom;
            return user_name_drop_menu;
        }

        protected void DoChanged(object obj, EventArgs e)
        {
            // Relies on the sender being one of the items built in MakeUserMenu, whose Tag holds
            // the account; any other sender leaves listBoxItem null and the next line throws.
            ListBoxItem listBoxItem = obj as ListBoxItem;
            current_bank = listBoxItem.Tag as BankAccountItem;
            TextBox.Text = string.Format("{0} (人民币) ************{1}", current_bank.bankName, current_bank.bankCardId.Substring(current_bank.bankCardId.Length - 4, 4));
        }
    }
}
