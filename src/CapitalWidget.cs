/*
 * Builds the bank transfer panel for one broker account: an account label on top, a tab container
 * on the left holding bank-to-futures and futures-to-bank forms, and the transfer record grid
 * filling the rest. Both forms report the chosen bank through NotifyBankID, and switching tabs
 * copies that tab's BankID into the record grid, which uses it on its next query. When the widget
 * loads, it fetches the account's contract banks and broadcasts them through the static BankInited
 * event.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using Ths.Sdk;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    public class CapitalWidget : Widget
    {
        /// <summary>
        /// LastChildFill lets the record grid, added last, take all the space left beside the tab
        /// container.
        /// </summary>
        DockPanel OperationPanel = new DockPanel() { LastChildFill = true, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, VerticalAlignment = System.Windows.VerticalAlignment.Stretch };
        WidgetContainer Operation_Container = new WidgetContainer();
        Label account_label = new Label() {Padding = new System.Windows.Thickness(10, 0, 8, 0)};
        DockPanel AccountBar = new DockPanel();
        DockPanel MainPanel = new DockPanel() { HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, VerticalAlignment = System.Windows.VerticalAlignment.Stretch };
        /// <summary>
        /// Because the event is static, every subscriber hears the bank list loaded by any
        /// CapitalWidget instance, whatever its account.
        /// </summary>
        public static event Action<List<ContractBank>> BankInited;
        TransferSerialWidget detail;
        FutureToBankWidget futureToBank;
        BankToFutureWidget bank;
        List<ContractBank> BankCardInfos = new List<ContractBank>();
        public BrokerAccount Account { get; set; }

        public CapitalWidget(BrokerAccount account)
        {
            this.Account = account;

            this.detail = new TransferSerialWidget(account)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment= System.Windows.VerticalAlignment.Stretch,
            };
            this.futureToBank = new FutureToBankWidget(account) { Width = 280 };
            this.bank = new BankToFutureWidget(account) { Width = 280 };

            this.account_label.Content = "交易账号：" + account.AccountID;
            this.AccountBar.AddChildFLight(account_label, Dock.Left);
            
            // Added first, this tab has index 0, which SelectionChanged maps to the bank form's
            // BankID.
            var tabarriveBank= new TabItemAnimation("银行转期货", null,this.Operation_Container)
            {
                Content = bank,
               
            };
            bank.NotifyBankID += this.NotifyBankID;
            Operation_Container.Items.Add(tabarriveBank);

            var tabFutureToBank= new TabItemAnimation("期货转银行", null, this.Operation_Container)
            {
                Content = this.futureToBank,
            };
            this.futureToBank.NotifyBankID += this.NotifyBankID;
            this.Operation_Container.Margin = new Thickness(1, 1, 0, 1);
            this.Operation_Container.SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);
            this.Operation_Container.BorderThickness = new Thickness(0, 1, 1, 0);
            Operation_Container.Items.Add(tabFutureToBank);
            this.Operation_Container.SelectionChanged += Operation_Container_SelectionChanged;

            this.OperationPanel.AddChildFLight(Operation_Container, Dock.Left);
            this.OperationPanel.AddChildFLight(detail, Dock.Left);

            detail.Margin = new Thickness(1, 1, 0, 1);

            MainPanel.AddChildFLight(AccountBar, Dock.Top);
            MainPanel.AddChildFLight(OperationPanel, Dock.Left);

            Content = MainPanel;

            this.Loaded += CapitalWidget_Loaded;
        }

        /// <summary>
        /// WPF raises Loaded each time the element joins a loaded tree, so the bank query can run
        /// more than once.
        /// </summary>
        private void CapitalWidget_Loaded(object sender, RoutedEventArgs e)
        {
            this.GetContractBanks();
        }

        /// <summary>
        /// Returns quietly when the account has no caller; on an error result it shows a tip and
        /// neither stores the list nor raises BankInited.
        /// </summary>
        private async Task GetContractBanks()
        {
            var caller = TradeCallerManager.Get(Account);
            if (caller == null) return;
            var resultInfo = await caller.GetContractBanks();
            if (resultInfo.IsError)
            {
                MessageTip.SetError("查询银行失败", resultInfo.ErrorMsg, this.Account);
                return;
            }

            this.BankCardInfos = resultInfo.Data;
            BankInited?.Invoke(resultInfo.Data);
        }

        private void Operation_Container_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 and -1 (no tab selected) both use the bank-to-futures form; any other index
            // uses the futures-to-bank form.
            if (Operation_Container.SelectedIndex <= 0)
            {
                // Only sets the grid's plain BankID field; records are fetched again later, for
                // example when the grid becomes visible or is refreshed.
                this.detail.BankID = bank.BankID;
            }
            else
            {
                this.detail.BankID = futureToBank.BankID;
            }
        }

        private void NotifyBankID(string bankID)
        {
            // Blank IDs are ignored so the grid keeps its previous bank.
            if (!string.IsNullOrWhiteSpace(bankID))
            {
                this.detail.BankID = bankID;
            }
        }
    }
}
