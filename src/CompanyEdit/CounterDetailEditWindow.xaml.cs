/*
 * Dialog for one counter, whose caller supplies a CounterVM as DataContext. Only create mode shows
 * and wires the save button, which closes the modal dialog with a true result.
 */
using System.Windows;
using Hevo.CompositeControl;

namespace Flight.FutureTrader.CompanyEdit
{
    /// <summary>
    /// Interaction logic for CounterDetailEditWindow.xaml
    /// </summary>
    public partial class CounterDetailEditWindow : TradeWindow
    {
        public CounterDetailEditWindow(bool createMode = false) : base(false)
        {
            InitializeComponent();
            this.Width = 400;
            this.Height = 600;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // In edit mode no handler is attached, so nothing in this class sets DialogResult to
            // true.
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
