using Flight.Base;
using Hevo.CompositeControl;
using System.Windows;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 银期转账窗口: shows the CapitalWidget of one broker account (bank to futures, futures to
    /// bank, and the transfer records). The callers keep one window open at a time through
    /// AppManager.GetOpenedWin.
    /// </summary>
    public class TranferAccountWindow : TradeWindow
    {
        /// <summary>
        /// Centered on the owner when one is given, otherwise on the screen.
        /// </summary>
        public TranferAccountWindow(Window owner, BrokerAccount account) : base(false)
        {
            Owner = owner;
            WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            // Room for the 280-pixel transfer tabs beside the nine columns of the record grid.
            Width = 1060;
            Height = 400;

            SetTitleContent("银期转账");
            Title = "银期转账";

            Content = new CapitalWidget(account);

            this.EnableEscapeQuit();
            HideMaxAndMinBtn();
        }
    }
}
