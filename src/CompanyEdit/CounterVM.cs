/*
 * Bindable view model for one counter: ID, name, integer type, broker, auth code, entrust way,
 * extension, file name, and the counter's API entries. Setters go through the base class's
 * OnPropertyChanged. When a company is saved, these values are copied into a ServerCounter.
 */
using System.Collections.ObjectModel;
using Ths.Sdk;

namespace Flight.FutureTrader.CompanyEdit
{
    public class CounterVM : NotifyPropertyChanged
    {
        private int _counterId;
        public int CounterId
        {
            get => _counterId;
            set => OnPropertyChanged(value, ref _counterId);
        }

        private string _counterName;
        public string CounterName
        {
            get => _counterName;
            set => OnPropertyChanged(value, ref _counterName);
        }

        private int _counterType;
        public int CounterType
        {
            get => _counterType;
            set => OnPropertyChanged(value, ref _counterType);
        }

        /// <summary>
        /// BrokerId, EntrustWay, Extension and FileNameWithExtension start as empty strings.
        /// CounterName and AuthCode start as null.
        /// </summary>
        private string _brokerId = "";
        public string BrokerId
        {
            get => _brokerId;
            set => OnPropertyChanged(value, ref _brokerId);
        }

        private string _authCode;
        public string AuthCode
        {
            get => _authCode;
            set => OnPropertyChanged(value, ref _authCode);
        }

        private string _entrustWay = "";
        public string EntrustWay
        {
            get => _entrustWay;
            set => OnPropertyChanged(value, ref _entrustWay);
        }

        private string _extension = "";
        public string Extension
        {
            get => _extension;
            set => OnPropertyChanged(value, ref _extension);
        }
        private string _fileNameWithExtension = "";
        public string FileNameWithExtension
        {
            get => _fileNameWithExtension;
            set => OnPropertyChanged(value, ref _fileNameWithExtension);
        }
        /// <summary>
        /// Starts empty. The setter is public, so it may be replaced or set to null; ToCompanyModel
        /// maps a null list to a null ApiInfoList.
        /// </summary>
        public ObservableCollection<ApiVM> ApiList { get; set; } = new ObservableCollection<ApiVM>();
    }
}
