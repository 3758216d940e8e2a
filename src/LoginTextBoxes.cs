/*
 * Two login inputs built in code: a futures company/counter picker and a fund-account box, each
 * with a drop-down list of saved SettingAccount entries. CompanyTextBox builds its popup once in
 * the constructor and fills it when HistoryCompany is assigned, pinning simulated entries at the
 * top. When a row is clicked, or chosen with the arrow keys and Enter, it raises Confirm with the
 * company and counter looked up in CompanyCollection. UserNameTextBox rebuilds its popup through
 * UpdateUserPopup and lists only saved accounts for the given company and counter; picking one
 * writes its Account into the text box. Both controls report delete clicks through RemoveAccount
 * and leave storing the change to the subscriber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Flight.Base;
using Flight.Sdk;
using Privotec.CompositeControl.Trade;
using Privotec.Interface;
using Privotec.UI;
using Privotec.UI.Controls;

namespace Flight.FutureTrader
{
	public class CompanyTextBox : IconInput
	{
		/// <summary>
		/// SetListBox changes this list in place, removing and reinserting the simulated entries,
		/// so the list handed to HistoryCompany is itself modified.
		/// </summary>
		public List<SettingAccount> _historyCompanys;
		public event EventHandler OnModifyCompany;
		private Base.ICompany _selectedCompany;
		private Base.Counter _selectedCounter;
		private Privotec.UI.Controls.PrivotecIcon privotecIconCompany = new Privotec.UI.Controls.PrivotecIcon("DrawingGroup.FuturesQuotient", BrushKeys.C3, BrushKeys.C3) { Margin = new Thickness(0, 0, 8, 0), SizePattern = Privotec.UI.Controls.IconSizePattern.S16 };
		public WaterMarkTextBox TxtCompany = new WaterMarkTextBox("请选择期货公司") { Width = 183, MainOpacity = 1 };
		public Privotec.UI.Controls.CuteToggleButton button = new Privotec.UI.Controls.CuteToggleButton() { Width = 16 };
		/// <summary>
		/// Assigning rebuilds the popup rows, so IsShowContest must already be set for the contest
		/// entry to be included.
		/// </summary>
		public List<SettingAccount> HistoryCompany { get => _historyCompanys; set { _historyCompanys = value; SetListBox(); } }
		public bool IsReadOnly { set { (TxtCompany.TxtMain as TextBoxBase).IsReadOnly = value; } }
		public bool IsShowContest { get; set; }
		public string Text { get { return TxtCompany.Text; } set { TxtCompany.Text = value; } }
		private const int _moniCountID = 1;
		private const int _moNiContestId = 1;
		private CutePopup companyPopup;
		private ListBox listCompany;
		public event EventHandler RemoveAccount;
		public event Action<Base.ICompany, Base.Counter> Confirm;

		public CompanyTextBox()
		{
			// The text box is read-only, so a company can only be chosen from the popup list.
			IsReadOnly = true;
			// The popup must exist before any handler runs, because ShowOrHideCompanyPopup uses
			// companyPopup without a null check.
			MakeCompanyPopup();
			// Checked and Unchecked both toggle the popup, so every button click flips its open
			// state whatever the button state is.
			button.Checked += (sender, e) => { ShowOrHideCompanyPopup(); };
			button.Unchecked += (sender, e) => { ShowOrHideCompanyPopup(); };
			StackPanel stackPanel = new StackPanel() { Width = 240, Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };


			//接受期货公司切换
			TxtCompany.TxtMain.AddHandler(MouseUpEvent, new RoutedEventHandler(TxtMain_MouseUp), true);
			// Arrow keys and Enter drive the popup list; see HandlePreviewKeyDown.
			TxtCompany.TxtMain.PreviewKeyDownAction += HandlePreviewKeyDown;


			stackPanel.Children.Add(privotecIconCompany);
			stackPanel.Children.Add(TxtCompany);
			stackPanel.Children.Add(button);
			Content = stackPanel;
		}
		private void TxtMain_MouseUp(object sender, RoutedEventArgs e)
		{
			ShowOrHideCompanyPopup();
		}
		public void ShowOrHideCompanyPopup()
		{
			if (companyPopup.IsOpen)
				companyPopup.IsOpen = false; else companyPopup.IsOpen = true;
		}
		public void SetPopupIsOpen(bool isOpen)
		{
			if (companyPopup == null)
				return;
			companyPopup.IsOpen = isOpen;
		}
		private void SetListBox()
		{
			// A null history becomes an empty list, so the simulated entries still appear.
			if (_historyCompanys == null)
			{
				_historyCompanys = new List<SettingAccount>();
			}
			//模拟账户
			_historyCompanys.RemoveAll(x => (x.CompanyID == "MoNiSDK") || (x.CompanyID == "MoNiContest"));

			// Both inserts go to index 0, so the final order is MoNiSDK, then MoNiContest if
			// shown, then the saved history.
			if (IsShowContest)
			{
				_historyCompanys.Insert(0, new SettingAccount() { CompanyID = "MoNiContest", CounterID = 1 });
			}
			_historyCompanys.Insert(0, new SettingAccount() { CompanyID = "MoNiSDK", CounterID = 1 });

			// Grouping on CompanyID plus CounterID keeps only the first entry of each pair, in
			// first-appearance order. Entries whose company or counter is not in CompanyCollection
			// produce no row.
			foreach (var account in _historyCompanys.GroupBy(x => new { x.CompanyID, x.CounterID }).Select(y => new { FirstOrDefault = y.FirstOrDefault() }))
			{
				var company = CompanyCollection.Companies.Find(x => x.CompanyID == account.FirstOrDefault.CompanyID);
				if (company != null)
				{
					var counter = company.CounterList.Find(x => x.CounterID == account.FirstOrDefault.CounterID);
					if (counter != null)
					{
						DockPanel dockPanel = new DockPanel()
						{
							HorizontalAlignment = HorizontalAlignment.Stretch,
							Width = 225
						};

						TextBlock textBlock = new TextBlock()
						{
							Text = counter.CounterName,
							Tag = account.FirstOrDefault,
							HorizontalAlignment = HorizontalAlignment.Left,
							Width = 200
						};
						textBlock.MouseDown += TextBlock_MouseDown;
						dockPanel.AddChildFLight(textBlock, Dock.Left);

						//删除按钮
						if (!(account.FirstOrDefault.CompanyID.Equals("MoNiSDK") || account.FirstOrDefault.CompanyID.Equals("MoNiContest")))
						{
							Privotec.UI.Controls.PrivotecIcon privotecIcon = new Privotec.UI.Controls.PrivotecIcon("DrawingGroup.CloseBtn")
							{
								Width = 15,
								Height = 15,
								Margin = new Thickness(0, 0, 5, 0),
								HorizontalAlignment = HorizontalAlignment.Right
							};
							privotecIcon.MouseDown += Icon_MouseDown;
							dockPanel.AddChildFLight(privotecIcon, Dock.Right);
						}
						else
							textBlock.Width = 230;

						// The SettingAccount sits on both the ListBoxItem, read by Icon_MouseDown
						// and the Enter key, and the TextBlock, read by TextBlock_MouseDown.
						ListBoxItem listBoxItem = new ListBoxItem() { Content = dockPanel, Height = 25, Tag = account.FirstOrDefault };
						listCompany.Items.Add(listBoxItem);
					}
				}
			}
		}
		/// <summary>
		/// The popup object is created only once, but a new ListBox and new content are built on
		/// every call, so calling this again empties the visible list. Icon_MouseDown relies on
		/// this before it calls SetListBox.
		/// </summary>
		private Popup MakeCompanyPopup()
		{
			if (companyPopup == null)
				companyPopup = new CutePopup
				{
					Width = 240,
					MinHeight = 50,
					MaxHeight = 136,
					StaysOpen = false,
					VerticalOffset = 2,
					PlacementTarget = this,
					AllowsTransparency = true,
					Focusable = true,
					PopupAnimation = PopupAnimation.Slide,
					Placement = PlacementMode.Bottom
				};

			listCompany = new ListBox();
			listCompany.SetBackgroundKey(BrushKeys.F5);

			ScrollViewer scrollViewer = new ScrollViewer()
			{
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
			};

			// The 100-pixel list height sits under the popup's 136 maximum, which leaves room for
			// the switch link row below it.
			scrollViewer.MaxHeight = 100;
			scrollViewer.Style = Application.Current.Resources["DiyScrollViewer"] as Style;
			scrollViewer.Content = listCompany;

			companyPopup.SetResourceReference(Border.BorderBrushProperty, BrushKeys.Gray3);
			DockPanel stackPanelCompany = new DockPanel();
			stackPanelCompany.SetBackgroundKey(BrushKeys.Transparent);


			StackPanel stackPanelTextSwitch = new StackPanel()
			{
				Orientation = Orientation.Horizontal
			};
			TextBlock textBlock = new TextBlock
			{
				Text = "选择期货公司/柜台",
				Margin = new Thickness(6, 2, 0, 0)
			};
			Privotec.UI.Controls.PrivotecIcon privotecIcon = new Privotec.UI.Controls.PrivotecIcon("DrawingGroup.Jump", BrushKeys.C4, null)
			{
				Margin = new Thickness(6, 2, 0, 0),
				SizePattern = Privotec.UI.Controls.IconSizePattern.S12,
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalContentAlignment = HorizontalAlignment.Left,
				Width = 120
			};
			textBlock.Cursor = Cursors.Hand;
			textBlock.SetBackgroundKey(BrushKeys.Transparent);
			textBlock.SetForegroundKey(BrushKeys.C4);
			// The text and the icon both only raise OnModifyCompany; the control itself changes
			// nothing here.
			textBlock.MouseDown += TextSelectCompany_MouseDown;
			privotecIcon.MouseDown += TextSelectCompany_MouseDown;
			stackPanelTextSwitch.Children.Add(textBlock);
			stackPanelTextSwitch.Children.Add(privotecIcon);
			stackPanelCompany.AddChild(scrollViewer, Dock.Top);
			stackPanelCompany.AddChild(stackPanelTextSwitch, Dock.Top);

			Border border = new Border()
			{
				BorderThickness = new Thickness(1, 0, 1, 1)
			};
			border.SetBorderBrushKey(BrushKeys.Gray3);
			border.SetBackgroundKey(BrushKeys.F5);

			border.Child = stackPanelCompany;
			companyPopup.Child = border;

			return companyPopup;
		}
		/// <summary>
		/// Rows exist only for entries found in CompanyCollection at build time, so the company
		/// lookup is expected to succeed. Handled stops the mouse-down from reaching the text box
		/// and reopening the popup.
		/// </summary>
		private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
		{
			companyPopup.IsOpen = false;
			TextBlock textBlock = sender as TextBlock;

			var account = textBlock.Tag as SettingAccount;

			_selectedCompany = CompanyCollection.Companies.Find(x => x.CompanyID == account.CompanyID);
			_selectedCounter = _selectedCompany.CounterList.Find(y => y.CounterID == account.CounterID);
			Confirm?.Invoke(_selectedCompany, _selectedCounter);
			e.Handled = true;
		}
		private void Icon_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// This walks up from the icon to its DockPanel and then to the ListBoxItem, matching
			// the nesting built in SetListBox.
			ListBoxItem listBoxItem = ((sender as Privotec.UI.Controls.PrivotecIcon).Parent as DockPanel).Parent as ListBoxItem;
			var temp = listBoxItem.Tag as SettingAccount;
			// Subscribers receive the SettingAccount as sender before it is removed from the local
			// list.
			RemoveAccount?.Invoke(temp, e);
			if (_historyCompanys.FindIndex(o => o == temp) > -1)
			{
				_historyCompanys.Remove(temp);
			}
			MakeCompanyPopup();
			SetListBox();
			// Setting IsChecked to true fires Checked, which toggles the popup, only when the
			// button was unchecked.
			button.IsChecked = true;
		}
		public void SetFocus()
		{
			TxtCompany.SetFocus();
		}
		private void TextSelectCompany_MouseDown(object sender, MouseButtonEventArgs e)
		{
			OnModifyCompany?.Invoke(sender, e);
		}
		/// <summary>
		/// This is the keyboard cursor into listCompany, starting at 0. With three rows, Down
		/// selects row 1, then row 2; a third Down reaches 3, fails the bound check and stays at 2.
		/// Up from 0 goes to -1 and returns to 0.
		/// </summary>
		private int index;
		private void HandlePreviewKeyDown(HotkeyEnum hotkeyEnum, object obj, KeyEventArgs e)
		{

			// Other keys are left unhandled and reach the text box.
			if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Enter)
			{
				switch (e.Key)
				{
					case Key.Up:
						UpOrDown(Key.Up);
						break;
					case Key.Down:
						UpOrDown(Key.Down);
						break;
					case Key.Enter:
						// Enter opens a closed popup. In an open popup it confirms and closes only
						// when a row is selected; with nothing selected the popup stays open.
						if (companyPopup.IsOpen == true)
						{
							ListBoxItem listBoxItem = listCompany.SelectedItem as ListBoxItem;
							if (listBoxItem != null)
							{
								SettingAccount sa = listBoxItem.Tag as SettingAccount;
								_selectedCompany = CompanyCollection.Companies.Find(x => x.CompanyID == sa.CompanyID);
								_selectedCounter = _selectedCompany.CounterList.Find(y => y.CounterID == sa.CounterID);
								Confirm?.Invoke(_selectedCompany, _selectedCounter);
								companyPopup.IsOpen = false;
							}
						}
						else
						{
							companyPopup.IsOpen = true;
						}
						break;
				}
				// Marking the key handled keeps the text box from also processing arrows and
				// Enter.
				e.Handled = true;
			}
		}
		private void UpOrDown(Key key)
		{
			if (companyPopup.IsOpen == true)
			{
				if (key == Key.Down)
				{
					index = index + 1;
					if (index < listCompany.Items.Count)
					{
						listCompany.SelectedIndex = index;
					}
					else
					{
						index = index - 1;
						listCompany.SelectedIndex = index;
					}
				}
				if (key == Key.Up)
				{
					index = index - 1;
					if (index >= 0)
					{
						listCompany.SelectedIndex = index;
					}
					else
					{
						index = index + 1;
						listCompany.SelectedIndex = index;
					}
				}

				// This keeps the selected row visible inside the 100-pixel scroll viewer.
				listCompany.ScrollIntoView(listCompany.SelectedItem);
			}
		}

	}

	/// <summary>
	/// 用户名输入框
	/// </summary>
	public class UserNameTextBox : IconInput
	{
		/// <summary>
		/// MaxLength caps input at 24 characters; the constructor replaces this watermark with
		/// SetMarkContent.
		/// </summary>
		public WaterMarkTextBox TxtUserName = new WaterMarkTextBox("Product.LoginBox.Password") { MaxLength = 24 };
		private CutePopup accountPopup;
		public Privotec.UI.Controls.CuteToggleButton button = new Privotec.UI.Controls.CuteToggleButton() { Width = 16, Margin = new Thickness(0, 0, 2, 2) };

		public bool IsReadOnly { set { (TxtUserName.TxtMain as TextBoxBase).IsReadOnly = value; } }
		public string Text { get { return TxtUserName.Text; } set { TxtUserName.Text = value; } }
		public List<SettingAccount> HistoryUsers = new List<SettingAccount>();
		/// <summary>
		/// This is a public delegate field rather than an event; Tb_main_TextChanged forwards each
		/// text change to it.
		/// </summary>
		public TextChangedEventHandler AccountChanged;
		public event EventHandler RemoveAccount;
		public UserNameTextBox()
		{
			this.SetBackgroundKey(BrushKeys.F5);
			TxtUserName.SetMarkContent("请输入资金账户");
			// The Tail label holds the toggle button that opens the account list.
			Tail = new Label()
			{
				Padding = new Thickness(0, 0, 0, 0),
				VerticalAlignment = VerticalAlignment.Stretch,
				VerticalContentAlignment = VerticalAlignment.Stretch,
				Width = 16,
				Content = button,
			};
			RepaintByImageKey(TxtUserName, "DrawingGroup.Account", "");
			TxtUserName.VerticalAlignment = VerticalAlignment.Center;
			TxtUserName.VerticalContentAlignment = VerticalAlignment.Center;
			Name = "Username";
			// The popup is built on Loaded, so accountPopup is null until the control first loads.
			// SetPopupIsOpen checks for this; the button handlers do not.
			Loaded += (sender, e) =>
			{
				accountPopup = MakeUserPopup();
			};
			// Both the Checked and Unchecked handlers open the popup. It closes through StaysOpen
			// being false or a row click.
			button.Checked += (sender, e) =>
			{
				accountPopup.IsOpen = true;
			};
			button.Unchecked += (sender, e) =>
			{
				accountPopup.IsOpen = true;
			};
			TxtUserName.TxtMain.TextChanged += Tb_main_TextChanged;
		}
		/// <summary>
		/// This always returns a new popup. Its border is empty when company is null or when no
		/// saved account matches. counter must be non-null whenever company is given, because the
		/// filter reads its CounterID.
		/// </summary>
		private CutePopup MakeUserPopup(ICompany company = null, Base.Counter counter = null)
		{
			ListBox listBox = new ListBox();
			listBox.SetBackgroundKey(BrushKeys.F5);
			ScrollViewer scrollViewer = new ScrollViewer()
			{
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
			};

			scrollViewer.MaxHeight = 100;
			scrollViewer.Style = Application.Current.Resources["DiyScrollViewer"] as Style;
			scrollViewer.Content = listBox;
			StackPanel stackPanel = new StackPanel();
			stackPanel.Orientation = Orientation.Vertical;
			CutePopup accountPopup = new CutePopup()
			{
				Width = 240,
				MinHeight = 40,
				MaxHeight = 100,
				StaysOpen = false,
				VerticalOffset = 2,
				HorizontalOffset = -22,
				PlacementTarget = this,
				AllowsTransparency = true,
				PopupAnimation = PopupAnimation.Slide,
				Placement = PlacementMode.Bottom
			};
			Border borderEmpty = new Border()
			{
				BorderThickness = new Thickness(1, 0, 1, 1)
			};
			borderEmpty.SetBorderBrushKey(BrushKeys.Gray3);
			borderEmpty.SetBackgroundKey(BrushKeys.F5);
			accountPopup.Child = borderEmpty;
			if (company == null)
				return accountPopup;

			var list = HistoryUsers.Where(r => r.CompanyID == company.CompanyID && r.CounterID == counter.CounterID).ToList();
			if (list == null || list.Any() == false)
				return accountPopup;
			if (list != null && list.Any())
			{
				foreach (var account in list)
				{
					DockPanel dockPanel = new DockPanel()
					{
						HorizontalAlignment = HorizontalAlignment.Stretch,
						Width = 225
					};
					Privotec.UI.Controls.PrivotecIcon privotecIcon = new Privotec.UI.Controls.PrivotecIcon("DrawingGroup.CloseBtn")
					{
						Width = 15,
						Height = 15,
						Margin = new Thickness(0, 0, 5, 0),
						HorizontalAlignment = HorizontalAlignment.Right
					};
					// Deleting removes only the visible row and raises RemoveAccount with the
					// SettingAccount as sender; HistoryUsers is left unchanged here.
					privotecIcon.MouseDown += (sender, e) =>
					{
						ListBoxItem item = ((sender as Privotec.UI.Controls.PrivotecIcon).Parent as DockPanel).Parent as ListBoxItem;
						listBox.Items.Remove(item);
						RemoveAccount?.Invoke(account, e);

						if (listBox.Items.Count <= 0)
						{
							accountPopup.Child = borderEmpty;
						}
					};
					TextBlock textBlock = new TextBlock()
					{
						Text = account.Account,
						Width = 200,
						FontSize = 13
					};
					// Clicking a row writes its account into the box, closes the popup, and marks
					// the event handled.
					textBlock.MouseDown += (sender, e) =>
					{
						TxtUserName.Text = account.Account;
						accountPopup.IsOpen = false;
						e.Handled = true;
					};
					dockPanel.AddChildFLight(textBlock, Dock.Left);
					dockPanel.AddChildFLight(privotecIcon, Dock.Right);
					ListBoxItem listBoxItem = new ListBoxItem() { Content = dockPanel, Height = 24 };
					listBox.Items.Add(listBoxItem);
					// The border shows the scroll viewer as soon as at least one row exists.
					borderEmpty.Child = scrollViewer;
				}
			}
			accountPopup.Child = borderEmpty;
			return accountPopup;
		}

		/// <summary>
		/// This replaces the field, so later button clicks and SetPopupIsOpen act on the newly
		/// built popup.
		/// </summary>
		public void UpdateUserPopup(ICompany company, Base.Counter counter)
		{
			accountPopup = MakeUserPopup(company, counter);
		}

		public void Focus()
		{
			TxtUserName.SetFocus();
		}
		public void SetPopupIsOpen(bool isOpen)
		{
			if (accountPopup == null)
				return;
			accountPopup.IsOpen = isOpen;
		}
		/// <summary>
		/// A null or empty list hides the button and clears the text. If any CompanyID contains
		/// "MONI" in any letter case, the button is hidden and the text kept. Otherwise the button
		/// shows and the text becomes the last entry's Account; for example, with accounts A then B
		/// the box shows B.
		/// </summary>
		public void RefrashControl(List<SettingAccount> settingAccounts)
		{
			if (settingAccounts == null || settingAccounts.Count == 0)
			{
				button.Visibility = Visibility.Hidden;
				TxtUserName.Text = "";
				return;
			}
			if (settingAccounts.Find(o => o.CompanyID.ToUpper().Contains("MONI")) != null)
			{
				button.Visibility = Visibility.Hidden;
				return;
			}
			button.Visibility = Visibility.Visible;
			TxtUserName.Text = settingAccounts.Last().Account;
		}

		/// <summary>
		/// Forwards the inner text box's TextChanged to AccountChanged, using the inner text box as
		/// sender.
		/// </summary>
		private void Tb_main_TextChanged(object sender, TextChangedEventArgs e)
		{
			AccountChanged?.Invoke(sender, e);
		}
	}
}
