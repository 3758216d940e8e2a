/*
 * Bindable holder for one API entry of a counter: integer ID, name, trade IP and a flag. Each
 * setter passes the new value and its backing field to the base class's OnPropertyChanged.
 */
using Ths.Sdk;

namespace Flight.FutureTrader.CompanyEdit
{
    public class ApiVM : NotifyPropertyChanged
    {
        private int _apiId;
        public int ApiId
        {
            get => _apiId;
            set => OnPropertyChanged(value, ref _apiId);
        }

        private string _apiName;
        public string ApiName
        {
            get => _apiName;
            set => OnPropertyChanged(value, ref _apiName);
        }

        private string _tradeIP;
        public string TradeIP
        {
            get => _tradeIP;
            set => OnPropertyChanged(value, ref _tradeIP);
        }

        private bool _isFens;
        public bool IsFens
        {
            get => _isFens;
            set => OnPropertyChanged(value, ref _isFens);
        }
    }
}
