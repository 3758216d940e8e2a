using Flight.Base;
using Flight.FutureTrader.CustomControls;
using Privotec.Interface;
using System.Windows;

namespace Flight.FutureTrader
{
    /// <summary>
    /// The three-key order board under the product-class bar of TraderOperationBoardWidget. It
    /// shows the module's three-key CustomTradeBoard on the main contract and names the default
    /// contract of each product class, the code the widget switches to when that class is chosen.
    /// </summary>
    public class TraderOperationBoard : Controls.Widget
    {
        private readonly CustomTradeBoard _board;

        public TraderOperationBoard()
        {
            // Setting the board type builds the board's controls.
            _board = new CustomTradeBoard { boardType = TradeBoardType.ThreeKeyboard };
            Content = _board;
            ShowCode(UserManger.Current.MainCode);
            // Subscribed only while shown, so a board taken out of the tree keeps no handler on
            // the shared NotifyCommands.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public Code_F DefaultFutureCode
        {
            get { return GetDefaultCode(ProductClass.Futures); }
        }

        public Code_F DefaultOptionCode
        {
            get { return GetDefaultCode(ProductClass.Options); }
        }

        public Code_F DefaultArbitrageode
        {
            get { return GetDefaultCode(ProductClass.Arbitrage); }
        }

        /// <summary>
        /// The first contract of the class in the contract list; null when there is none, which
        /// leaves the main contract unchanged when the widget applies it.
        /// </summary>
        private static Code_F GetDefaultCode(ProductClass productClass)
        {
            var contract = UserManger.Current.ContractInfos?.Find(x => x.ProductClass == productClass);
            return contract == null ? null : new Code_F(contract.Symbol);
        }

        /// <summary>Disposes the three-key board it shows.</summary>
        public void Dispose()
        {
            _board.Dispose();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            NotifyCommands.Instance.MainCodeChanged += Instance_MainCodeChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            NotifyCommands.Instance.MainCodeChanged -= Instance_MainCodeChanged;
        }

        private void Instance_MainCodeChanged(MainCodeArgs mainCodeArgs)
        {
            // The board is a UI element, and the event may be raised from another thread.
            Dispatcher.Invoke(() => ShowCode(mainCodeArgs.newCode));
        }

        /// <summary>
        /// Null and bad codes are ignored, so the board keeps its contract.
        /// </summary>
        private void ShowCode(Code_F code)
        {
            if (code == null || code.IsBad)
                return;

            _board.security = QuerySupport.ConvertSymbolToSecurity(code.InstrumentId);
        }
    }
}
