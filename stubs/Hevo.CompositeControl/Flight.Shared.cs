// Stand-in for the absent host platform: host types that both generations of the host library
// (Hevo/Ths and Privotec/Jalsavan) hand to the module, kept once in namespace Flight so that the
// module's files of either generation share them.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Flight
{
    public class BankAccountItem
    {
        public string bankId { get; set; }
        public string bankName { get; set; }
        public string bankCardId { get; set; }
    }

    /// <summary>A selectable button of the company and counter pickers.</summary>
    public class CustomButton : Button
    {
        private bool _isSelected;

        public CornerRadius CornerRadius { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                if (value) Selected?.Invoke(this);
            }
        }

        /// <summary>Raised when the button becomes the selected one.</summary>
        public event Action<object> Selected;

        protected override void OnClick()
        {
            base.OnClick();
            IsSelected = true;
        }
    }

    /// <summary>The newest trade of a contract as the last-deal column shows it.</summary>
    public class TradeHistoryRowData
    {
        public double Latest { get; set; }
        public double LatestTransactionVolume { get; set; }
        public double PositionIncrease { get; set; }
        public double Volclass { get; set; }
        public double TasAllVolume { get; set; }
        public double TasNowVolume { get; set; }
    }

    /// <summary>Volume traded at one price, split by the side that initiated it.</summary>
    public class PriceVolumeDetail
    {
        public double TransactionVolume { get; set; }
        public double TransactionTimes { get; set; }
        public double MoreSideTransactionVolumeCount { get; set; }
        public double MoreSideTransationTimes { get; set; }
        public double LessSideTransactionVolumeCount { get; set; }
        public double LessSideTransactionTimes { get; set; }
    }
}
