/*
 * Dialog for one API entry, whose caller supplies an ApiVM as DataContext. Only in create mode is
 * the save button shown and wired; pressing it closes the modal dialog with a true result.
 */
using System.Windows;
using Hevo.CompositeControl;

namespace Flight.FutureTrader.CompanyEdit
{
    /// <summary>
    /// Interaction logic for ApiDetailEditWindow.xaml
    /// </summary>
    public partial class ApiDetailEditWindow : TradeWindow
    {
        public ApiDetailEditWindow(bool createMode = false) : base(false)
        {
            InitializeComponent();
            this.Width = 400;
            this.Height = 300;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Without createMode no handler is attached, so nothing in this class sets
            // DialogResult to true.
            if (createMode)
            {
                btnSave.Visibility = Visibility.Visible;
                btnSave.Click += OnSaveClick;
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
