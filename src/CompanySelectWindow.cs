using Flight.Base;
using Flight.FutureTrader.Controls;
using Hevo.CompositeControl;
using System;
using System.Windows;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 期货公司和柜台选择窗口
    /// The window shows CompanySelectWidget, which has its own header, back arrow and buttons, so
    /// the caption bar is hidden. Confirming a company and counter in the widget raises Confirm and
    /// closes the window; the widget's cancel or back arrow closes it without Confirm.
    /// </summary>
    public class CompanySelectWindow : TradeWindow
    {
        private readonly CompanySelectWidget _companySelectWidget = new CompanySelectWidget();

        /// <summary>
        /// The chosen company and counter.
        /// </summary>
        public event Action<ICompany, Counter> Confirm;

        public CompanySelectWindow(bool showInTaskbar) : base(showInTaskbar)
        {
            HideCaptionBar();
            SetTitleContent("选择期货公司");
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            _companySelectWidget.Confirm += CompanySelectWidget_Confirm;
            _companySelectWidget.Cancel += Close;
            Content = _companySelectWidget;
            EnableDragging();
        }

        private void CompanySelectWidget_Confirm(ICompany company, Counter counter)
        {
            Confirm?.Invoke(company, counter);
            Close();
        }
    }
}
