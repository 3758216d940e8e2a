/*
 * Holds one label-and-value cell of a futures dashboard for data binding: each settable display
 * property stores its value and raises PropertyChanged with its own name, so bound views refresh.
 * The constructor that takes a field picks the label text from that quote field. It gets the text
 * from theme strings, the current language table, a literal or a display-name lookup. It then
 * sizes the cell with SetDockPanelWidth, which doubles the width for labels longer than five
 * characters. Copy builds a separate item from the backing fields without raising notifications.
 */
using Privotec.Core;
using Privotec.UI;
using System.ComponentModel;
using System.Windows;

namespace Flight.FutureTrader
{
    public class FutureDashItem : INotifyPropertyChanged
    {
        public Field Field { get; set; }

        /// <summary>
        /// Stored as given; the field-taking constructor defaults it to true, and Copy carries it
        /// over.
        /// </summary>
        public bool NeedRequest { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // Raised on every assignment, even when the new value equals the old one; the
                // other setters behave the same way.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
            }
        }

        /// <summary>
        /// Starts as "--" so a cell shows a placeholder until a value arrives; the constructor
        /// replaces it only for a field flagged IsBad.
        /// </summary>
        private string _number = "--";
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Number"));
            }
        }

        private string _numberForeground;
        public string NumberForeground
        {
            get { return _numberForeground; }
            set
            {
                _numberForeground = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NumberForeground"));
            }
        }

        private double _numberFontSize;
        public double NumberFontSize
        {
            get { return _numberFontSize; }
            set
            {
                _numberFontSize = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NumberFontSize"));
            }
        }

        private Visibility _itemVis;
        public Visibility ItemVis
        {
            get { return _itemVis; }
            set
            {
                _itemVis = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ItemVis"));
            }
        }

        private double _dockPanelWidth;
        public double DockPanelWidth
        {
            get { return _dockPanelWidth; }
            set
            {
                _dockPanelWidth = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DockPanelWidth"));
            }
        }

        private Visibility _textVis;
        public Visibility TextVis
        {
            get { return _textVis; }
            set
            {
                _textVis = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TextVis"));
            }
        }

        public FutureDashItem()
        { }

        public FutureDashItem(Field field, bool isFutOrder = false, bool needRequest = true)
        {
            this.Field = field;
            this.NeedRequest = needRequest;

            if (field.IsBad)
            {
                // Writes the backing field, so no change notification fires. Text stays null,
                // which keeps this cell single-column.
                _number = Theme.Strings["FuturesPosition.More"];
            }
            else if (field.Equals(QuoteFields.TASBuyCount) || field.Equals(QuoteFields.TASSellCount))
            {
                Text = Theme.Strings["FuturesPosition.Tas"];
            }
            else if (field.Equals(QuoteFields.spot_price))
            {
                Text = Theme.Strings["FuturesPosition.Spot"];
            }
            else if (this.Field.FieldID == QuoteFields.futures_rise_one_minutes.FieldID)
            {
                Text = Theme.Languages.GetCurrentLanguageText("涨速");
            }
            else if (this.Field.FieldID == QuoteFields.rise_percentage.FieldID)
            {
                // This label is assigned as is, without going through the language lookup the
                // neighbouring branches use.
                Text = "涨幅";
            }
            else
            {
                // Fallback for every other field: its display name serves as the key into the
                // current language table.
                string key = Privotec.Core.FieldEx.GetFieldDisplayName(Field);
                Text = Theme.Languages.GetCurrentLanguageText(key);
            }

            // Must run after Text is set because the width depends on its length: a six-character
            // label gives 90 * 2 = 180, a five-character one stays 90.
            SetDockPanelWidth(90);
        }

        public void SetDockPanelWidth(int width)
        {
            if (IsTwoColumn())
            {
                DockPanelWidth = width * 2;
            }
            else
            {
                DockPanelWidth = width;
            }
        }

        public bool IsTwoColumn()
        {
            // Counts characters, not rendered width; a null Text, as after the IsBad branch or the
            // parameterless constructor, counts as one column.
            return Text != null && Text.Length > 5;
        }

        public FutureDashItem Copy()
        {
            // Initialises the backing fields directly, so building the copy raises no
            // PropertyChanged. The new item starts with no subscribers of its own and uses the
            // same Field as this item.
            return new FutureDashItem()
            {
                Field = this.Field,
                _text = this._text,
                _number = this._number,
                _numberForeground = this._numberForeground,
                _numberFontSize = this._numberFontSize,
                _itemVis = this._itemVis,
                _dockPanelWidth = this._dockPanelWidth,
                _textVis = this._textVis,
                NeedRequest = this.NeedRequest,
            };
        }
    }
}
