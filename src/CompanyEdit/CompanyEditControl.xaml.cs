/*
 * Window for editing one company, its counters and each counter's API entries, all held in
 * bindable view models. Add and edit buttons open modal detail dialogs on those objects. A newly
 * created counter or API is appended only when its dialog returns true, and it gets the next free
 * ID at that point. Saving fetches the server's company list and replaces this company's entry
 * with a model built from the view models. It then serializes the list, AES-encrypts it, uploads
 * it, and finally sets an upload flag.
 */
using System;
using Flight.Base;
using Hevo.CompositeControl;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Hevo.Util;
using Ths.Sdk;
using Ths.Sdk.FuturePro;

namespace Flight.FutureTrader.CompanyEdit
{
    /// <summary>
    /// Interaction logic for CompanyEditControl.xaml
    /// </summary>
    public partial class CompanyEditControl : TradeWindow
    {
        /// <summary>
        /// The company shown here. The constructor replaces the initial instance with the caller's
        /// object, so edits act on the caller's view model.
        /// </summary>
        private CompanyVM _companyVM = new CompanyVM();

        public CompanyEditControl(CompanyVM companyVM) : base(false)
        {
            InitializeComponent();

            this.Width = 900;
            this.Height = 200;
            this.MaxHeight = 600;
            // With SizeToContent set to Height, the height follows the content up to MaxHeight
            // 600; the width stays at 900.
            this.SizeToContent = SizeToContent.Height;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Owner = Application.Current.MainWindow;

            btnSaveCompany.Click += OnSaveCompany;

            _companyVM = companyVM;
            contentCompany.Content = _companyVM;
            // CounterList is an ObservableCollection, so counters added later in OnAddCounter show
            // up in this list without rebinding.
            contentCounter.ItemsSource = _companyVM.CounterList;
        }

        /// <summary>
        /// Opens the company detail dialog on the clicked button's DataContext; the dialog's result
        /// is not checked.
        /// </summary>
        public void OnEditCompany(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn)
            {
                return;
            }
            var details = new CompanyDetailEditControl();
            details.Owner = this;
            details.DataContext = btn.DataContext;
            details.ShowDialog();
        }

        public void OnAddCounter(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn)
            {
                return;
            }

            // The button must be bound to a CompanyVM, but the new counter goes into the list of
            // _companyVM.
            if (btn.DataContext is not CompanyVM companyVM)
            {
                return;
            }
            // The counter is created first and bound to the dialog; it joins the list only if the
            // dialog returns true.
            var detailControl = new CounterDetailEditWindow(createMode: true);
            detailControl.Owner = this;
            CounterVM counterVM = new CounterVM();
            detailControl.DataContext = counterVM;
            var value = detailControl.ShowDialog().Value;
            if(value)
            {
                // New ID is the highest existing CounterId plus one, or 1 for an empty list. For
                // example, IDs 1, 4 and 2 give 5.
                int max = 1;
                var nums = _companyVM.CounterList.Select(r => r.CounterId);
                if (nums != null && nums.Any()) 
                { 
                    max = nums.Max() + 1;
                }
                counterVM.CounterId = max;
                _companyVM.CounterList.Add(counterVM);
            }
        }

        /// <summary>
        /// Opens the counter dialog in edit mode on the existing CounterVM itself; no copy is made
        /// and no step follows the dialog.
        /// </summary>
        public void OnEditCounter(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn)
            {
                return;
            }
            var counterVM = btn.DataContext as CounterVM;
            if (counterVM == null)
            {
                return;
            }
            var detailControl = new CounterDetailEditWindow(createMode: false);
            detailControl.Owner = this;
            detailControl.DataContext = counterVM;
            detailControl.ShowDialog();
        }

        /// <summary>
        /// Handles a button bound to a counter; the new API is numbered within that counter's
        /// ApiList only.
        /// </summary>
        public void OnAddApi(object sender, RoutedEventArgs e)
        {
            if(sender is not Button btn)
            {
                return;
            }

            var counterVM = btn.DataContext as CounterVM;
            if (counterVM == null)
            {
                return;
            }

            var apiDetailControl = new ApiDetailEditWindow(createMode :true);
            apiDetailControl.Owner = this;
            ApiVM apiVM = new ApiVM();
            apiDetailControl.DataContext = apiVM;

            var value = apiDetailControl.ShowDialog().Value;
            if (value)
            {
                // Same ID rule as for counters: with ApiIds 2 and 3 the new entry gets 4, and an
                // empty list gives 1.
                int max = 1;
                var nums = counterVM.ApiList.Select(r => r.ApiId);
                if (nums != null && nums.Any())
                {
                    max = nums.Max() + 1;
                }
                apiVM.ApiId = max;
                counterVM.ApiList.Add(apiVM);
            }
        }

        /// <summary>
        /// Edit mode passes the existing ApiVM to the dialog; nothing is done with the dialog's
        /// result.
        /// </summary>
        public void OnEditApi(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn)
            {
                return;
            }

            var apiVM = btn.DataContext as ApiVM;
            if (apiVM == null)
            {
                return;
            }

            var apiDetailControl = new ApiDetailEditWindow(createMode : false);
            apiDetailControl.Owner = this;
            apiDetailControl.DataContext = apiVM;
            apiDetailControl.ShowDialog();
        }

        /// <summary>
        /// If the fetched list is null or empty, nothing is written.
        /// </summary>
        private async void OnSaveCompany(object sender, RoutedEventArgs e)
        {
            var companies = await QuerySupport.GetCompanies();
            if(companies != null && companies.Any())
            {
                // When no entry has this CompanyId, Find returns null and Remove does nothing, so
                // the company is simply appended. In every case the saved company ends up last in
                // the list.
                var current =  companies.Find(r => r.CompanyId == _companyVM.CompanyId);
                companies.Remove(current);
                var newCompany = ToCompanyModel(_companyVM);
                companies.Add(newCompany);

                // Anonymous wrapper whose ResultList and ResultCode 200 are serialized together as
                // the uploaded payload.
                var serverJson = new
                {
                    ResultList = companies,
                    ResultCode = 200
                };

                var tempServer = Cryptography.EncryptByAES(JsonHelper.SerializeObjectByModel(serverJson), "AES_KEY_16_BYTES");

                // Order matters here: the encrypted company list is stored first, and only then is
                // the second entry set to "true".
                await FuturesDataBackupManager.Instance.UpdateDataAsync(FuturesDataType.国信ApiConfig.ToString(), tempServer);
                await FuturesDataBackupManager.Instance.UpdateDataAsync(FuturesDataType.专业版配置上传开关.ToString(), "true");
            }
        }

        /// <summary>
        /// Builds the server model from the view models. Every company, counter and API is marked
        /// IsAvailable = 1, and CompanyTypes is 0.
        /// </summary>
        private ServerCompany ToCompanyModel(CompanyVM vM)
        {
            ServerCompany model = new ServerCompany()
            {
                Name = vM.Name,
                CompanyId = vM.CompanyId,
                IsAvailable = 1,
                AppId = vM.AppId,
                CompanyTypes = 0,
            };
            model.Counters = new System.Collections.Generic.List<ServerCounter>();
            if (vM.CounterList != null && vM.CounterList.Any())
            {
                foreach(var counter in vM.CounterList)
                {
                    int counterId = counter.CounterId;
                    model.Counters.Add(new ServerCounter()
                    {
                        CounterId = counterId,
                        CounterName = counter.CounterName,
                        CounterTypes = (CounterType)(counter.CounterType),
                        BrokerId = counter.BrokerId,
                        AuthCode = counter.AuthCode,
                        IsAvailable = 1,
                        EntrustWay = counter.EntrustWay,
                        CompanyId = vM.CompanyId,
                        FileNameWithExtensions = counter.FileNameWithExtension,
                        Extension = counter.Extension,
                        ApiInfoList = counter.ApiList == null ? null : counter.ApiList.Select(r => new ServerApiInfo
                        {
                            ApiId = r.ApiId,
                            ApiName = r.ApiName,
                            TradeIp = r.TradeIP,
                            IsFens = r.IsFens,
                            IsAvailable = 1,
                            CounterId = counter.CounterId,
                            CompanyId = vM.CompanyId
                        }).ToList()
                    });
                }
            }
            return model;
        }
    }
}
