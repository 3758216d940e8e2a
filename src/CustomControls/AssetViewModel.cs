/*
 * Backs an account summary view: balance and profit strings, theme brushes, panel sizes and a list
 * of AssetItem entries, each raising PropertyChanged when set. ChangeLayout holds the logic. From
 * the available width it picks one to six columns and the panel sizes that go with them. From the
 * height it works out how many non-special entries fit (VisCount). It then walks the list so that
 * only that many stay in the main panel, while the rest are switched to ShowPop. The special entry
 * is shown only when something has been pushed out.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Hevo.UI;

namespace Flight.FutureTrader.CustomControls
{
    public class AssetViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<AssetItem> _listAssetViewModel;

        private string _currentBalance;
        private string _todayProfit;
        private string _todayProfitPercent;

        private double _wrapPanelWidth = 150.0;
        private double _wrapPanelHight = 40;
        private double _countPanelHeight = 86;
        private double _mainWrapPanelWidth = 400;
        private double _mainWrapPanelHight = 50;

        private Brush _profitForeground;
        /// <summary>
        /// Clone gives this view model its own modifiable copy, so later changes to it leave the
        /// shared theme brush alone.
        /// </summary>
        private Brush _accountForeground = Theme.Brushes[BrushKeys.DataUnchanged].Clone();

        private Brush _lineForeground;

        /// <summary>
        /// These two use the theme brushes as they are, without a copy. Their key properties below
        /// default to the same keys.
        /// </summary>
        private Brush _popBorderBackground = Theme.Brushes[BrushKeys.F1];
        private Brush _popBorderBorderBrush = Theme.Brushes[BrushKeys.T1];

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ShowCount, VisCount and ColumnNum are set by ChangeLayout and raise no PropertyChanged.
        /// VisCount can be -1 on a very short height, or larger than ShowCount when there is spare
        /// room.
        /// </summary>
        public int ShowCount { get; set; }
        public int VisCount { get; set; }

        public int ColumnNum { get; set; }
       
        public ObservableCollection<AssetItem> ListAssetViewModel
        {
            get { return _listAssetViewModel; }
            set
            {
                _listAssetViewModel = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ListAssetViewModel"));
            }
        }

        public string CurrentBalance
        {
            get { return _currentBalance; }
            set
            {
                _currentBalance = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentBalance"));
            }
        }

        public string TodayProfit
        {
            get { return _todayProfit; }
            set
            {
                _todayProfit = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TodayProfit"));
            }
        }

        public string TodayProfitPercent
        {
            get { return _todayProfitPercent; }
            set
            {
                _todayProfitPercent = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TodayProfitPercent"));
            }
        }

        public double WrapPanelWidth
        {
            get { return _wrapPanelWidth; }
            set
            {
                _wrapPanelWidth = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WrapPanelWidth"));
            }
        }

        public double WrapPanelHight
        {
            get { return _wrapPanelHight; }
            set
            {
                _wrapPanelHight = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WrapPanelHight"));
            }
        }

        public double CountPanelHeight
        {
            get { return _countPanelHeight; }
            set
            {
                _countPanelHeight = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CountPanelHeight"));
            }
        }

        public double MainWrapPanelWidth
        {
            get { return _mainWrapPanelWidth; }
            set
            {
                _mainWrapPanelWidth = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MainWrapPanelWidth"));
            }
        }

        public double MainWrapPanelHight
        {
            get { return _mainWrapPanelHight; }
            set
            {
                _mainWrapPanelHight = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MainWrapPanelHight"));
            }
        }

        public Brush ProfitForeground
        {
            get { return _profitForeground; }
            set
            {
                _profitForeground = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProfitForeground"));
            }
        }

        public string ProfitForegroundKey { get; set; }

        public Brush AccountForeground
        {
            get { return _accountForeground; }
            set
            {
                _accountForeground = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccountForeground"));
            }
        }

        public string AccountForegroundKey { get; set; }

        public Brush LineForeground
        {
            get { return _lineForeground; }
            set
            {
                _lineForeground = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LineForeground"));
            }
        }

        public string LineForegroundKey { get; set; }

        public Brush PopBorderBackground
        {
            get { return _popBorderBackground; }
            set
            {
                _popBorderBackground = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PopBorderBackground"));
            }
        }

        public string PopBorderBackgroundKey { get; set; } = BrushKeys.F1;

        public Brush PopBorderBorderBrush
        {
            get { return _popBorderBorderBrush; }
            set
            {
                _popBorderBorderBrush = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PopBorderBorderBrush"));
            }
        }

        public string PopBorderBorderBrushKey { get; set; } = BrushKeys.T1;

        /// <summary>
        /// Requires ListAssetViewModel to be set. Every call recomputes the counts and panel sizes
        /// from the arguments, so it can run on each resize. The item loop at the end relies on
        /// ShowCount and VisCount being set first.
        /// </summary>
        public void ChangeLayout(double width, double Height)
        {
            VisCount = ColumnNum = 0;
            // ShowCount is every non-special entry that takes a slot, whether it is in the main
            // panel (ItemVis) or moved out (ShowPop). An entry with both Collapsed is not counted
            // and is never brought back by the loop below.
            ShowCount = ListAssetViewModel.Where(o => (o.ItemVis == Visibility.Visible || o.ShowPop == Visibility.Visible) && !o.IsSpecial).Count();
            // Ranges are tested in order, so a width of 364 to 367 takes this one-column branch
            // rather than the two-column one. A width under 136 matches no range and falls to the
            // six-column branch.
            if (width >= 136 && width < 368)
            {
                ColumnNum = 1;
                CountPanelHeight = 132;
                MainWrapPanelWidth = 200;
                MainWrapPanelHight = 85;
                WrapPanelWidth = 150.0;
                WrapPanelHight = 40;
                // Rows are 26 high. If the slots exactly match ShowCount, all items fit. Otherwise
                // one slot is kept back for the special item. Example: Height 104 gives 4 rows, so
                // ShowCount 4 shows all 4, but ShowCount 6 shows only 3. When there are more slots
                // than ShowCount, VisCount exceeds ShowCount and the special item is hidden.
                // Height under 26 gives 0 rows and a VisCount of -1, unless ShowCount is 0.
                VisCount = (int)(Height / 26) == ShowCount ? ShowCount : (int)(Height / 26)-1;
            }
            else if (width >= 364 && width < 542)
            {
                ColumnNum = 2;
                CountPanelHeight = 86;
                MainWrapPanelWidth = 400;
                MainWrapPanelHight = 45;
                WrapPanelWidth = 150.0;
                WrapPanelHight = 40;
                // Same rule as one column, with two slots per row. Example: Height 104 and
                // ShowCount 10 give 8 slots, so 7 items show.
                VisCount = (int)(Height / 26)*2 == ShowCount ? ShowCount : (int)(Height / 26)*2-1;
            }
            else if (width >= 542 && width < 720)
            {
                ColumnNum = 3;
                CountPanelHeight = 65;
                // From three columns up, the main panel takes the full width and items sit on rows
                // 26 high.
                MainWrapPanelWidth = width;
                MainWrapPanelHight = 25;
                WrapPanelWidth = 250.0;
                WrapPanelHight = 25;
                VisCount = (int)(Height / 26)*3 == ShowCount ? ShowCount : (int)(Height / 26)*3-1;
            }
            else if (width >= 720 && width < 898)
            {
                ColumnNum = 4;
                CountPanelHeight = 65;
                MainWrapPanelWidth = width;
                MainWrapPanelHight = 25;
                WrapPanelWidth = 250.0;
                WrapPanelHight = 25;
                VisCount = (int)(Height / 26)*4 == ShowCount ? ShowCount : (int)(Height / 26)*4-1;
            }
            else if (width >= 898 && width < 1076)
            {
                ColumnNum = 5;
                CountPanelHeight = 65;
                MainWrapPanelWidth = width;
                MainWrapPanelHight = 25;
                WrapPanelWidth = 250.0;
                WrapPanelHight = 25;
                VisCount = (int)(Height / 26)*5 == ShowCount ? ShowCount : (int)(Height / 26)*5-1;
            }
            else
            {
                ColumnNum = 6;
                CountPanelHeight = 65;
                MainWrapPanelWidth = width;
                MainWrapPanelHight = 25;
                WrapPanelWidth = 250.0;
                WrapPanelHight = 25;
                VisCount = (int)(Height / 26)*6 == ShowCount ? ShowCount : (int)(Height / 26)*6-1;
            }
            // i counts the slots filled so far in list order. Once it reaches VisCount, every
            // later visible entry is moved out.
            int i = 0;
            // Special entries pass through the slot branches like any other. A Visible special
            // entry inside the limit therefore takes one of the VisCount slots before its own
            // visibility is reset at the end of the pass.
            for (int j = 0; j < ListAssetViewModel.Count; j++)
            {
                AssetItem assetItem = ListAssetViewModel[j];
                // Leaves an 8-unit gap before each column and after the last, then splits the rest
                // evenly. Example: width 600 with 3 columns gives (600 - 32) / 3, about 189.3.
                assetItem.DockPanelWidth = (width - 8 * (ColumnNum+1)) / ColumnNum;
                // A slot is free and the entry is already shown, so it keeps its place and uses
                // the slot.
                if (i <= VisCount-1 && assetItem.ItemVis == Visibility.Visible)
                {
                    i++;
                }
                else if (i <= VisCount - 1 && assetItem.ItemVis == Visibility.Collapsed)
                {
                    // Only an entry waiting in the ShowPop state is brought back into the main
                    // panel. One hidden in both states stays hidden and uses no slot. Entries past
                    // the limit that are already collapsed are left as they are.
                    if(assetItem.ShowPop == Visibility.Visible)
                    {
                        assetItem.ItemVis = Visibility.Visible;
                        assetItem.ShowPop = Visibility.Collapsed;
                        i++;
                    }
                }
                else if (i > VisCount - 1 && assetItem.ItemVis == Visibility.Visible)
                {
                    // The slots are used up, so the entry leaves the main panel and is marked
                    // ShowPop instead. Example: VisCount 3 with five visible entries moves the
                    // fourth and fifth.
                    assetItem.ItemVis = Visibility.Collapsed;
                    assetItem.ShowPop = Visibility.Visible;
                    i++;
                }
                // The special entry never goes to ShowPop. It is shown only when VisCount is below
                // ShowCount, that is, when at least one counted entry could not fit. Example: one
                // column, Height 104 and ShowCount 6 give VisCount 3, so it shows. ShowCount 4
                // gives VisCount 4, so it is hidden.
                if (assetItem.IsSpecial)
                {
                    if(VisCount < ShowCount)
                    {
                        assetItem.ItemVis = Visibility.Visible;
                    }
                    else
                    {
                        assetItem.ItemVis = Visibility.Collapsed;
                    }
                    assetItem.ShowPop = Visibility.Collapsed;
                }
            }
        }

    }
}
