/*
 * The broker-to-bank counterpart of BankToFutureWidget, with the same layout, card list from the
 * static BankInited event, bank id notification and simulated-account handling. Its query button
 * refreshes this account's assets through the data center and shows the withdrawable amount; it
 * does not ask the bank. The transfer button runs the same input checks as the bank-to-broker
 * transfer and sends a broker-to-bank request through the account's trade caller. Results appear
 * in the tip label through UpdateMessage.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;

using Hevo.CompositeControl.Trade;
using Hevo.UI;
using Hevo.UI.Controls;
using OkButton = Flight.FutureTrader.Controls.OkButton;

namespace Flight.FutureTrader
{
/// <summary>
/// 期货到银行转账
/// </summary>
public class FutureToBankWidget : Widget
{
	/// <summary>
	/// 这里与CapitalWidget通讯
	/// 实现修改，银行锁定/下载银行卡列表
	/// </summary>
	public Action<string> NotifyBankID;

	/// <summary>
	/// Set to UpdateMessage in the constructor; the transfer handler shows its result through this
	/// delegate via Dispatcher.Invoke.
	/// </summary>
	public Action<string> UpdateMessageEvent;

	public BrokerAccount Account { get; set; }

	private Button margin_button = new Button { Content = "可转资金", Width = 86, Height = 30, VerticalAlignment = VerticalAlignment.Center };
	private OkButton transaction_button = new OkButton { Content = "转账", Width = 86, Height = 30, VerticalAlignment = VerticalAlignment.Center };

	private Label message_tip = new Label { Height = 24, Margin = new Thickness(0, 5, 0, 0), VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Center };

	private StackPanel MainPanel = new StackPanel { Orientation = Orientation.Vertical };

	private BankAccountTextBox account = new BankAccountTextBox { Text = "", Margin = new Thickness(11, 11, 0, 0) };

	//资金账号密码
	private WaterMarkPassword traderPassWord = new WaterMarkPassword("密码") { MainHeight = 22, VerticalAlignment = VerticalAlignment.Bottom, Password = "", MaxLength = 50 };
	//转账金额
	private TextBox money = new TextBox { Height = 22, Width = 114, VerticalAlignment = VerticalAlignment.Bottom };
	//银行账号密码
	private WaterMarkPassword bankPassWord = new WaterMarkPassword("密码") { MainHeight = 22, VerticalAlignment = VerticalAlignment.Bottom, Password = "", MaxLength = 50 };


	/// <summary>
	/// Public here, and replaced as a whole by each BankInited event; it stays empty until the
	/// first event arrives.
	/// </summary>
	public List<ContractBank> BankCardInfos = new List<ContractBank>();

	/// <summary>
	/// Bank id of the card last chosen in the account box; empty until the box text first changes.
	/// </summary>
	public string BankID = string.Empty;

	public FutureToBankWidget(BrokerAccount brokerAccount)
	{
		Account = brokerAccount;

		MainPanel.SetBackgroundKey(BrushKeys.F1);

		UpdateMessageEvent = UpdateMessage;

		account.TextBox.TextChanged += TextBox_TextChanged;

		MainPanel.Children.Add(account);

		DockPanel body = new DockPanel { Height = 32 };

		body.Children.Add(new TextBlock { VerticalAlignment = VerticalAlignment.Bottom, Text = "资金密码:", Margin = new Thickness(11, 11, 6, 3) });
		body.Children.Add(traderPassWord);

		MainPanel.Children.Add(body);

		body = new DockPanel { Height = 32 };
		body.Children.Add(new TextBlock { VerticalAlignment = VerticalAlignment.Bottom, Text = "银行密码:", Margin = new Thickness(11, 11, 6, 3) });
		body.Children.Add(bankPassWord);

		StackPanel transfer = new StackPanel { Orientation = Orientation.Horizontal, Height = 32 };
		transfer.Children.Add(new TextBlock { VerticalAlignment = VerticalAlignment.Bottom, Text = "转账金额:", Margin = new Thickness(11, 11, 6, 3) });
		transfer.Children.Add(money);
		transfer.Children.Add(new TextBlock { VerticalAlignment = VerticalAlignment.Bottom, Text = "CNY", Margin = new Thickness(11, 11, 6, 3) });

		// The bank password row is added only now, after the amount row was built but before that
		// row is added, so it still appears above the amount row.
		MainPanel.Children.Add(body);
		MainPanel.Children.Add(transfer);

		message_tip.SetForegroundKey(BrushKeys.Orange7);
		MainPanel.Children.Add(message_tip);

		body = new DockPanel { Height = 40, LastChildFill = false };
		body.AddChildFLight(transaction_button, Dock.Right);
		transaction_button.Click += TraderToAccount;

		body.AddChildFLight(margin_button, Dock.Right);
		margin_button.Click += CheckWithdraw;


		MainPanel.Children.Add(body);

		// Simulated accounts get a fixed password in both boxes, which are then disabled, so the
		// empty-password check passes without user input.
		if( CompanyCollection.IsMoNi(brokerAccount) ) //模拟的将账号框设置为只读
		{
			account.TextBox.IsReadOnly = true;
			traderPassWord.Password = "111111";
			bankPassWord.Password = "111111";
			traderPassWord.IsEnabled = false;
			bankPassWord.IsEnabled = false;
		}

		//增加订阅初始化事件
		CapitalWidget.BankInited += CapitalWidget_BankInited;
		Content = MainPanel;
	}

	private void CapitalWidget_BankInited(List<ContractBank> banks)
	{
		BankCardInfos = banks;
		DoFillAcountBox();
	}

	private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
	{
		// Takes the bank id of the card currently selected in the account box on every text change
		// and passes it to CapitalWidget through NotifyBankID.
		BankID = account.current_bank.bankId;
		NotifyBankID?.Invoke(BankID);
	
	}

	/// <summary>
	/// Needs no card or password. It waits for a fresh asset request for Account, then reads the
	/// stored asset and shows the withdrawable amount with two decimals, so 5000 shows as 5000.00.
	/// </summary>
	private async void CheckWithdraw(object obj, RoutedEventArgs e)
	{
		message_tip.Content = "";
		await DataCenterManger.AssestCenter.Request(Account, "BankToTrade", false);

		var asset = DataCenterManger.AssestCenter.Get(Account);

		UpdateMessage("可转资金:" + asset.Withdraw.ToString("f2"));
	}

	/// <summary>
	/// Checks the selected card, the fund password and then the amount, which must parse as a
	/// double greater than zero. The bank password is sent as typed, even when it is empty. The
	/// trade caller is looked up only after all the input checks pass.
	/// </summary>
	private async void TraderToAccount(object obj, RoutedEventArgs e)
	{
		message_tip.Content = "";
		BankAccountItem item = account.current_bank;
		if( item == null )
		{
			UpdateMessage("请选择一个账号！");
			return;
		}

		string passWord = traderPassWord.Password;
		if( string.IsNullOrEmpty(passWord) )
		{
			UpdateMessage("资金密码不能为空！");
			return;
		}

		string bankPassWord = this.bankPassWord.Password;

		string strNum = this.money.Text;
		if( string.IsNullOrEmpty(strNum) )
		{
			UpdateMessage("请输入金额！");
			return;
		}
		double money = 0;
		if( !double.TryParse(strNum, out money) || money <= 0 )
		{
			UpdateMessage("请输入大于0的正确金额！");
			return;
		}

		BankBrokerTransferArg arg = new BankBrokerTransferArg();
		arg.BankAccount = item.bankCardId;
		arg.BankID = item.bankId;
		arg.BankPassword = bankPassWord;
		arg.FundPassword = passWord;
		arg.TradeAmount = money;

		TradeCaller trader = TradeCallerManager.Get(Account);
		if( trader == null )
		{
			UpdateMessage("交易账号未登录或已退出！");
			return;
		}

		ResultInfo result;
		result = await trader.ReqBrokerToBank(arg);

		if( result.IsError )
		{
			// Dispatcher.Invoke runs UpdateMessage synchronously on the widget's UI thread.
			Dispatcher.Invoke(UpdateMessageEvent, result.ErrorMsg);
		}
		else
		{
			Dispatcher.Invoke(UpdateMessageEvent, "转账已受理，具体结果请查询！");
		}
		// The asset request is started only for XN counters and is not awaited, so the handler
		// ends without waiting for it.
		if( trader.CounterType == CounterType.XN )
		{
			DataCenterManger.AssestCenter.Request(Account, "TradeToBank", false);   //转账完成立即更新资金
		}
	}

	private void UpdateMessage(string tip)
	{
		message_tip.Content = tip;
		message_tip.ToolTip = tip;
	}

	/// <summary>
	/// Maps each ContractBank to a menu item that carries its bank id, name and card number, then
	/// rebuilds the account box menu. An empty list gives an empty menu.
	/// </summary>
	private void DoFillAcountBox()
	{
		List<BankAccountItem> items = new List<BankAccountItem>();
		foreach( ContractBank bankInfo in BankCardInfos )
		{
			items.Add(new BankAccountItem { bankId = bankInfo.BankID, bankName = bankInfo.BankName, bankCardId = bankInfo.BankAccount });
		}
		account.MakeUserMenu(items);

	}
}

}
