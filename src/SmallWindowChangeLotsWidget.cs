/*
 * Builds a small WPF form for changing the default order lot count of one kind: a read-only kind
 * name, a numeric spin box preloaded with the current count, and OK and cancel buttons. Clicking
 * OK accepts only a positive integer. On success it stores the entered text in LotsNum, saves it
 * through SettingManager under kindType and raises a "DefaultLots-TypeLots" trade-settings change.
 * The same file holds a converter that returns an edit icon for any input.
 */
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using OkButton = Flight.FutureTrader.Controls.OkButton;

namespace Flight.FutureTrader
{


    class SmallWindowChangeLotsWidget : Controls.Widget
    {
        string KindName;
        /// <summary>
        /// Public and overwritten on a successful OK click, so code holding the widget can read the
        /// accepted count afterwards.
        /// </summary>
        public string LotsNum;
        string kindType { get; set; }

        DockPanel panelTop = new DockPanel() { Margin = new Thickness(63, 5, 0, 0), LastChildFill = false };
        DockPanel panelMiddle = new DockPanel() { LastChildFill = false, Margin = new Thickness(63, 5, 0, 0) };
        DockPanel panelBottom = new DockPanel() { LastChildFill = false, Margin = new Thickness(97, 5, 0, 0) };
        TextBlock txtTop = new TextBlock { Height = 24, Width = 50 };
        TextBlock txtboxTop = new TextBlock { Height = 24, Width = 150, Padding = new Thickness(5, 0, 0, 0) };
        TextBlock txtMiddle = new TextBlock { Height = 24, Width = 50 };
        /// <summary>
        /// btnModifyOK and btnCancle are public fields. The widget wires only the OK click itself,
        /// so any other reaction to either button has to be attached by code that holds the widget.
        /// </summary>
        public Button btnModifyOK = new OkButton()
        {
            IsDefault = false,
            Height = 28,
            Width = 70,
            Margin = new Thickness(0, 0, 8, 0),
        };
        public Button btnCancle = new Button()
        {
            Height = 28,
            Width = 70,
        };
        Grid mainGrid = new Grid();
        /// <summary>
        /// Starts at "1", but InitGrid overwrites it with the lot count passed to the constructor.
        /// </summary>
        FlightNumberTextBoxSpin inputVolume = new FlightNumberTextBoxSpin() { Text = "1", Width = 150, Height = 24, IsShowPopup = false };
        /// <summary>
        /// The fields are assigned before InitGrid because InitGrid copies KindName and LotsNum
        /// into the controls. For example, lotsnum 3 shows "3" in the spin box.
        /// </summary>
        public SmallWindowChangeLotsWidget(string kindname, int lotsnum, string kindType)
        {
            this.KindName = kindname;
            this.LotsNum = lotsnum.ToString();
            this.kindType = kindType;
            InitGrid();
            this.Content = mainGrid;
        }

        private void InitGrid()
        {
            this.SetForegroundKey(BrushKeys.DataUnchanged);
            // Six star rows in the ratio 2:1:1:1:1:2. The kind row goes in row 1, lots in row 2
            // and buttons in row 4, leaving rows 0, 3 and 5 as spacing.
            mainGrid.AddRows(new GridLength(2, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star),
                new GridLength(2, GridUnitType.Star));
            GridExtension.SetBackgroundKey(mainGrid, BrushKeys.F1);
            txtTop.Text = "品种";
            panelTop.AddChildFLight(txtTop, Dock.Left);
            txtboxTop.Text = KindName;
            txtboxTop.SetBackgroundKey(BrushKeys.F1);
            panelTop.AddChildFLight(txtboxTop, Dock.Left);
            FillGrid(mainGrid, 1, 0, panelTop);

            txtMiddle.Text = "手数";
            panelMiddle.AddChildFLight(txtMiddle, Dock.Left);
            inputVolume.Text = LotsNum;
            
            panelMiddle.AddChildFLight(inputVolume, Dock.Left);
            FillGrid(mainGrid, 2, 0, panelMiddle);

            btnModifyOK.Content = "确认";
            btnCancle.Content = "取消";
            panelBottom.AddChildFLight(btnModifyOK, Dock.Left);
            panelBottom.AddChildFLight(btnCancle, Dock.Left);
            FillGrid(mainGrid, 4, 0, panelBottom);

            //绑定事件
            btnModifyOK.Click += BtnModifyOK_Click;
        }
       
        /// <summary>
        /// Rejects text that is not an int or is zero or negative: "abc", "0" and "-2" all stop
        /// here, while "5" continues. Setting Handled stops later Click handlers that are not
        /// registered for handled events, including ones attached after construction, from running
        /// on bad input.
        /// </summary>
        private void BtnModifyOK_Click(object sender, RoutedEventArgs e)
        {
            int newLotsNum = 0;
            if (!int.TryParse(inputVolume.Text, out newLotsNum))
            {

                e.Handled = true;
                return;
            }
            if(newLotsNum<=0)
            {
                e.Handled = true;
                return;
            }

            // The raw box text, not the parsed int, is what gets stored and saved.
            var num = this.inputVolume.Text;
            this.LotsNum = num;
            SettingManager.Instance.UpdateDefaultLots(kindType, num);
            NotifyCommands.Instance.InvokeTradeSettingsChanged("DefaultLots-TypeLots");
        }
        /// <summary>
        /// Adds the element to the grid and places it using the Grid.Row and Grid.Column attached
        /// properties.
        /// </summary>
        void FillGrid(Grid g, int row, int colu, UIElement uc)
        {
            g.Children.Add(uc);
            Grid.SetRow(uc, row);
            Grid.SetColumn(uc, colu);
        }
    }

    /// <summary>
    /// Ignores the bound value and returns a new HevoIcon for "DrawingGroup.EditWrite" on each
    /// call. ConvertBack throws, so the converter fits only one-way bindings.
    /// </summary>
    public class StringToBitmapImageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new HevoIcon("DrawingGroup.EditWrite");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
