using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using Privotec.CompositeControl;

namespace Flight.FutureTrader
{
    /// <summary>
    /// The trade main window opened after login. It builds the single TradeMainWidget (title bar
    /// and trade body), registers itself with AppManager as the trade main window and the parent
    /// of the module's dialogs, gives the widget up while the panel is embedded in the quote window
    /// and takes it back afterwards.
    /// </summary>
    public class TradeMainWindow : TradeWindow
    {
        public TradeMainWindow()
        {
            AppManager.GetInstance().TradeMainWindow = this;
            AppManager.GetInstance().ParentWindow = this;

            // The widget's title bar carries the name, the system buttons and the drag, so the
            // window's own caption bar is hidden.
            HideCaptionBar();
            Title = "示例期货终端";

            // The size is read first: the default position is worked out from the size last read.
            Size size = UserManger.Current.WindowSize;
            Width = size.Width;
            Height = size.Height;
            Point point = UserManger.Current.WindowPoint;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = point.X;
            Top = point.Y;

            TradeMainWidget tradeMainWidget = new TradeMainWidget();
            tradeMainWidget.SetWindowState += state => WindowState = state;
            Content = tradeMainWidget;

            // The handle is what the embed message names to the quote window.
            SourceInitialized += (sender, e) => UserManger.Current.MainWindowHandle = new WindowInteropHelper(this).Handle;
        }

        /// <summary>
        /// Takes the trade panel back from the quote window and shows this window again.
        /// </summary>
        public void AddTradeMainWidget()
        {
            Content = AppManager.GetInstance().TradeMainWidget;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Gives the trade panel up so the quote window can embed it; the empty window is hidden
        /// meanwhile.
        /// </summary>
        public void RemoveTradeMainWidget()
        {
            Content = null;
            Visibility = Visibility.Hidden;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // The size and place of a normal window are kept for the next start.
            if (!e.Cancel && WindowState == WindowState.Normal)
            {
                UserManger.Current.WindowSize = new Size(Width, Height);
                UserManger.Current.WindowPoint = new Point(Left, Top);
            }
        }
    }
}
