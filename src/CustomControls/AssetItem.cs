/*
 * Holds one asset entry for display: a label, a value string with its brush, a width, and two
 * visibility flags. ItemVis and ShowPop together say whether the entry sits in the main panel or
 * has been moved out of it. AssetViewModel.ChangeLayout switches them as a pair and sets
 * DockPanelWidth on each entry.
 */
using System.ComponentModel;
using Hevo.UI;
using System.Windows.Media;
using System.Windows;

namespace Flight.FutureTrader.CustomControls
{
    public class AssetItem : INotifyPropertyChanged
    {
        private string _text;
        public int ID { get; set; }
        public int Sort { get; set; }
        private Brush _numberForeground;
        public string NumberForegroundKey { get; set; }
        /// <summary>
        /// A special entry is left out of ShowCount, and ChangeLayout shows it only when some
        /// counted entry does not fit.
        /// </summary>
        public bool IsSpecial { get; set; } = false;
        private Visibility _showPop = Visibility.Collapsed;
        public Visibility ShowPop
        {
            get { return _showPop; }
            set
            {
                _showPop = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowPop"));
            }
        }
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
            }
        }
        /// <summary>
        /// Setting Margin raises no PropertyChanged, so a bound view is not told of a later change.
        /// </summary>
        private Thickness _margin = new Thickness(8, 0, 0, 6);
        public Thickness Margin
        {
            get { return _margin; }
            set
            {
                _margin = value;
            }
        }
        /// <summary>
        /// Reads "--" until a value is set.
        /// </summary>
        private string _number = "--";
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Number"));
            }
        }
        public Brush NumberForeground
        {
            get { return _numberForeground; }
            set
            {
                _numberForeground = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NumberForeground"));
            }
        }
        /// <summary>
        /// With no initializer this starts as Visibility.Visible, the enum's zero value, so a new
        /// entry counts as being in the main panel.
        /// </summary>
        private Visibility _itemVis;
        public Visibility ItemVis
        {
            get { return _itemVis; }
            set
            {
                _itemVis = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ItemVis"));
            }
        }
        /// <summary>
        /// Stays 170 until ChangeLayout sets it from the available width and the column count.
        /// </summary>
        private double _dockPanelWidth = 170;
        public double DockPanelWidth
        {
            get
            {
                return _dockPanelWidth;
            }
            set
            {
                _dockPanelWidth = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DockPanelWidth"));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
