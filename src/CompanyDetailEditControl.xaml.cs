/*
 * Opens a company detail window and registers it as a viewable module. In create mode, the window
 * gets a fresh CompanyVM as DataContext and a visible save button. That button hands the model to
 * CompanyEditControl and closes this window. CompanyConfigModule always builds the window in
 * create mode.
 */
using Flight.Base;
using Flight.FutureTrader.CompanyEdit;
using Flight.Sdk.Business.Automate;
using Hevo.Cbas;
using Hevo.CompositeControl;
using Hevo.Core.DataModel;
using Hevo.Interface;
using Hevo.Sdk;
using Hevo.Sdk.DataModule;
using Hevo.Sdk.ModuleModel;
using Hevo.UI;
using Hevo.Util;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Flight.FutureTrader
{
	public partial class CompanyDetailEditControl : TradeWindow
	{
		public CompanyDetailEditControl(bool createMode = false) : base(false)
		{
			// The view model is set before InitializeComponent so the XAML bindings resolve
			// against it from the start.
			if (createMode)
			{
				var vm = new CompanyVM()
				{
					AppId = "YOUR_APP_ID",
				};
				this.DataContext = vm;
			}
			this.InitializeComponent();
			this.Width = 500;
			this.Height = 270;
			this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			if (createMode)
            {
				this.btnSave.Visibility = Visibility.Visible;
				this.btnSave.Click += this.OnSaveClick;
            }
		}

		private void OnSaveClick(object sender, System.Windows.RoutedEventArgs e)
		{
			CompanyEditControl window = new CompanyEditControl(this.DataContext as CompanyVM);
			window.Show();
			this.Close();

		}
	}

	public class CompanyConfigModule : ViewableModule
    {
        public override string WidgetKey => TradeWidgetKeys.CompanyConfig;

        public override Widget CreateWidget()
        {
            // This module works only through CreateUIElement; asking it for a widget throws.
            throw new NotSupportedException();
        }

        public override System.Windows.UIElement CreateUIElement()
        {
			return new CompanyDetailEditControl(createMode:true);
        }
    }
}
