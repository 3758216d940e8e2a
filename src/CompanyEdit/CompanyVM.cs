/*
 * Bindable company record holding a string ID, name and app ID, plus its counters. CounterList
 * starts empty and is the collection the edit window shows and appends to.
 */
using System.Collections.ObjectModel;
using Ths.Sdk;

namespace Flight.FutureTrader.CompanyEdit
{
    public class CompanyVM : NotifyPropertyChanged
    {
        private string _companyId;
        public string CompanyId
        {
            get => _companyId;
            set => OnPropertyChanged(value, ref _companyId);
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => OnPropertyChanged(value, ref _name);
        }

        private string _appId;
        public string AppId
        {
            get => _appId;
            set => OnPropertyChanged(value, ref _appId);
        }

        public ObservableCollection<CounterVM> CounterList { get; set; } = new ObservableCollection<CounterVM>();

    }
}
