/*
 * Provides a button that opens the company selection dialog and keeps the chosen company and
 * counter in dependency properties for binding. Confirming in the dialog sets IsMoni, CompanyID,
 * CounterID, ApiInfos and ApiID in that order and relabels the button with the counter name.
 * Setting CounterID from outside also relabels the button, but only when CompanyID is already set
 * and that company contains the counter.
 */
using Hevo.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;



namespace Flight.FutureTrader
{
    /// <summary>
    /// 双账号交易公司选择控件
    /// </summary>
    public class MultiCompanySelectControl : ContentControl
    {
        /// <summary>
        /// The control's only content. It shows the prompt in the C3 brush until a counter is
        /// chosen, then the counter name in C2.
        /// </summary>
        Button _btnCompany;

        /// <summary>
        /// 当前选择的公司的ApiID。
        /// </summary>
        public int ApiID
        {
            get { return (int)this.GetValue(ApiIDProperty); }
            set { this.SetValue(ApiIDProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ApiID.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ApiIDProperty =
            DependencyProperty.Register("ApiID", typeof(int), typeof(MultiCompanySelectControl), new PropertyMetadata(0));



        public string CompanyID
        {
            get { return (string)this.GetValue(CompanyIDProperty); }
            set { this.SetValue(CompanyIDProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CompanyID.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CompanyIDProperty =
            DependencyProperty.Register("CompanyID", typeof(string), typeof(MultiCompanySelectControl), new PropertyMetadata(null));


        /// <summary>
        /// True only when the chosen company's ID equals the literal checked in the confirm
        /// handler.
        /// </summary>
        public bool IsMoni
        {
            get { return (bool)this.GetValue(IsMoniProperty); }
            set { this.SetValue(IsMoniProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsMoni.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsMoniProperty =
            DependencyProperty.Register("IsMoni", typeof(bool), typeof(MultiCompanySelectControl), new PropertyMetadata(false));

        /// <summary>
        /// The default is -1, so setting any real counter ID counts as a change and fires the
        /// callback.
        /// </summary>
        public int CounterID
        {
            get { return (int)this.GetValue(CounterIDProperty); }
            set { this.SetValue(CounterIDProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CounterID.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CounterIDProperty =
            DependencyProperty.Register("CounterID", typeof(int), typeof(MultiCompanySelectControl), new PropertyMetadata(-1, OnCounterIDChanged));

        private static void OnCounterIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as MultiCompanySelectControl;
            if (view != null)
            {
                view.UpdateOnCounterIDChanged();
            }
        }

        /// <summary>
        /// Looks up the company by CompanyID and then the counter inside it by CounterID; if either
        /// is missing, the button keeps its current label.
        /// </summary>
        private void UpdateOnCounterIDChanged()
        {
            if (CompanyID != null)
            {
                Flight.Base.ICompany company = Flight.Base.CompanyCollection.Companies.FirstOrDefault(o => o.CompanyID == CompanyID);
                Flight.Base.Counter counter = company?.CounterList.FirstOrDefault(o => o.CounterID == CounterID);
                if (counter != null)
                {
                    _btnCompany.Content = counter.CounterName;
                    _btnCompany.SetForegroundKey(Hevo.UI.BrushKeys.C2);
                }
            }
        }


        public List<Flight.Base.ApiInfo> ApiInfos
        {
            get { return (List<Flight.Base.ApiInfo>)this.GetValue(ApiInfosProperty); }
            set { this.SetValue(ApiInfosProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ApiInfos.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ApiInfosProperty =
            DependencyProperty.Register("ApiInfos", typeof(List<Flight.Base.ApiInfo>), typeof(MultiCompanySelectControl), new PropertyMetadata(null));
        public MultiCompanySelectControl()
        {
            // Registered under the Button type key, the CustomComboBox style becomes the implicit
            // style for the button created next.
            var style = Application.Current.Resources["CustomComboBox"] as Style;
            this.Resources.Add(typeof(Button), style);
            _btnCompany = new Button() { IsTabStop = false };
            _btnCompany.Content = "点击选择期货公司";
            _btnCompany.SetForegroundKey(Hevo.UI.BrushKeys.C3);
            _btnCompany.Click += _btnCompany_Click;
            this.Content = _btnCompany;
        }

        private void _btnCompany_Click(object sender, RoutedEventArgs e)
        {
            // The window is shown modally over the main window, and the choice comes back only
            // through the Confirm event.
            CompanySelectWindow window = new CompanySelectWindow(true);
            window.Owner = Application.Current.MainWindow;
            window.Topmost = true;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Confirm += CompanySelectWindow_Confirm;
            window.ShowDialog();
        }

        private void CompanySelectWindow_Confirm(Flight.Base.ICompany company, Flight.Base.Counter counter)
        {
            IsMoni = company.CompanyID.Equals("MoNiSDK");
            // CompanyID is set before CounterID because the CounterID callback looks up the
            // counter inside the company named by CompanyID.
            CompanyID = company.CompanyID;
            CounterID = counter.CounterID;
            ApiInfos = counter.ApiInfos;

            // The first API entry becomes the default, so the counter needs at least one; an empty
            // list throws here.
            ApiID = counter.ApiInfos[0].ApiID;

            // The label is also set here because choosing the same counter ID again raises no
            // change callback.
            _btnCompany.Content = counter.CounterName;
            _btnCompany.SetForegroundKey(Hevo.UI.BrushKeys.C2);
        }

    }
}
