/*
 * Drives a one-row WPF order toolbar for the current main instrument. It shows the account,
 * available funds, a position summary, floating profit and a max-openable lot count, with price
 * and volume inputs and buy, sell, close, reverse and cancel buttons. The constructor builds the
 * grid, wires control handlers and subscribes to quote, main-code, lock, position, order, asset
 * and settings events. Data refreshes go through the PositionInfoList and OrderInfoList setters,
 * which cascade into label and button updates. Trade clicks validate input, confirm, run a risk
 * check and then send orders. ManualDispose must be called to detach the singleton event
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCore;
using Hevo.CompositeControl;
using Hevo.Sdk;
using Hevo.UI;
using Hevo.UI.Controls;
using Ths.Sdk;

namespace Flight.FutureTrader.TradeToolBar
{
	/// <summary>
	/// Implements IManualDispose because the constructor hooks handlers onto singleton event
	/// sources; those sources hold delegates to this instance until ManualDispose removes them.
	/// </summary>
	public class TradeToolBarWidget : Widget, IManualDispose
	{
		/// <summary>
		/// Positions of the main instrument for the main account, or null for combination
		/// instruments; the update methods branch on Count 0, 1 or 2.
		/// </summary>
		private List<PositionInfo> _positionInfoList;

		/// <summary>
		/// Open orders of the main instrument; null or empty disables the cancel button, and more
		/// than one makes cancel open the popup instead of cancelling.
		/// </summary>
		private List<OrderInfo> _orderInfosList;

		/// <summary>
		/// Local copy of the lock state; OnLockMouseDown flips it and writes it back, while
		/// ChangeLockState only overwrites it from outside.
		/// </summary>
		private bool _isMainCodeLocked;

		/// <summary>
		/// Built in InitGrid rather than in a field initializer because its constructor needs the
		/// main code's ProductClass; BindingEvents subscribes to it, so InitGrid must run first.
		/// </summary>
		private FlightDoubleTextBoxSpin _inputPrice;

		/// <summary>
		/// Popup hosting openOrderPositionWidget; null means no popup exists, and every close path
		/// resets it to null so the next request builds a new window.
		/// </summary>
		private TradeWindow _orderPositionWindow;

		/// <summary>
		/// Created lazily and reused across popup windows; the symbol, position and order update
		/// methods push data into it only when it is not null.
		/// </summary>
		public OpenOrderPositionWidget openOrderPositionWidget;

		/// <summary>
		/// Whole-unit available funds: both writers apply Math.Floor, so 1024.9 becomes 1024 before
		/// it reaches the label.
		/// </summary>
		public double AccountAvailable { get; set; }

		/// <summary>
		/// Assigning here refreshes, in order, the position summary, floating profit, trade-button
		/// positions and reverse/close-short visibility; the field is set first because each of
		/// them reads the new list.
		/// </summary>
		public List<PositionInfo> PositionInfoList
		{
			get
			{
				return _positionInfoList;
			}
			set
			{
				_positionInfoList = value;
				UpdatePositionSurvey();
				UpdatePositionProfit();
				UpdateTradeButtonPosition();
				UpdateBackHandByPosition();
			}
		}

		/// <summary>
		/// Assigning here re-evaluates whether the cancel button is enabled.
		/// </summary>
		public List<OrderInfo> OrderInfoList
		{
			get
			{
				return _orderInfosList;
			}
			set
			{
				_orderInfosList = value;
				UpdateCancelButtonByOpenOrder();
			}
		}

		/// <summary>
		/// When false the available-funds label shows a fixed mask instead of the amount; the icon
		/// label click toggles it.
		/// </summary>
		public bool IsAvailableCanSee { get; set; } = true;

	    private readonly Grid _gridBar = new Grid();
	    private readonly Label _lblAccount = new Label
	    {
	        Content = "--",
	        Margin = new Thickness(10, 0, 0, 0),
	        Padding = new Thickness(0),
	        VerticalAlignment = VerticalAlignment.Center,
	        VerticalContentAlignment = VerticalAlignment.Center
	    };
	    /// <summary>
	    /// Placeholder text until Loaded or an asset change fills in the floored available amount.
	    /// </summary>
	    private readonly Label _lblAvailableProperty = new Label
	    {
	        Content = "（可用：--元）",
	        Padding = new Thickness(0),
	        VerticalAlignment = VerticalAlignment.Center,
	        VerticalContentAlignment = VerticalAlignment.Center
	    };
	    /// <summary>
	    /// Hosts whichever of _iconSee and _iconUnsee matches IsAvailableCanSee; a left click on it
	    /// toggles visibility of the funds.
	    /// </summary>
	    private readonly Label _lblIconSee = new Label()
	    {
	        Height = 24,
	        VerticalAlignment = VerticalAlignment.Center,
	        VerticalContentAlignment = VerticalAlignment.Center
	    };
	    private readonly HevoIcon _iconSee = new HevoIcon("DrawingGroup.TradeCanSee")
	    {
	        ToolTip = "隐藏可用资金",
	        Width = 16,
	        Height = 16
	    };
	    private readonly HevoIcon _iconUnsee = new HevoIcon("DrawingGroup.TradeCannotSee")
	    {
	        ToolTip = "显示可用资金",
	        Width = 16,
	        Height = 16,
	    };

	    /// <summary>
	    /// Hosts the lock or unlock icon for the main code; a left click toggles the lock through
	    /// OnLockMouseDown.
	    /// </summary>
	    private readonly Label _lblImage = new Label
	    {
	        Height = 24,
	        VerticalAlignment = VerticalAlignment.Center,
	        VerticalContentAlignment = VerticalAlignment.Center,
	        
	    };
	    private readonly HevoIcon _iconlock = new HevoIcon("DrawingGroup.TradeLock")
	    {
	        ToolTip = "解锁",
	        Width = 16,
	        Height = 16,
	    };
	    private readonly HevoIcon _iconUnlock= new HevoIcon("DrawingGroup.TradeUnLock")
	    {
	        ToolTip = "锁定",
	        Width = 16,
	        Height = 16,
	    };

	    private readonly Label _lblSymbol = new Label
	    {
	        Content = "--",
	        VerticalAlignment = VerticalAlignment.Center,
	        VerticalContentAlignment = VerticalAlignment.Center
	    };
	    /// <summary>
	    /// Filled by UpdateLimit with the max openable lots, or emptied when the per-lot long
	    /// margin is zero.
	    /// </summary>
	    private readonly Label _lblLimitPosition = new Label
	    {
	        Content = "--",
	        VerticalAlignment = VerticalAlignment.Center,
	        VerticalContentAlignment = VerticalAlignment.Center
	    };
	    /// <summary>
	    /// Filled by UpdatePositionSurvey from speculation positions only.
	    /// </summary>
	    private readonly Label _lblPosition = new Label
	    {
	        Content = "--",
	        VerticalAlignment = VerticalAlignment.Center,
	        VerticalContentAlignment = VerticalAlignment.Center
	    };
	    /// <summary>
	    /// Holds either an empty string or the StackPanel built by SetProfit.
	    /// </summary>
	    private readonly Label _lblProfit = new Label
	    {
	        Content = "--",
	        VerticalAlignment = VerticalAlignment.Center,
	        VerticalContentAlignment = VerticalAlignment.Center
	    };

	    /// <summary>
	    /// Lots to trade; its ValueChanged copies the value onto all four trade buttons, and
	    /// UpdateLimit caps it through MaxLots.
	    /// </summary>
	    private readonly FlightNumberTextBoxSpin _inputVolume = new FlightNumberTextBoxSpin
	    {
	        Text = "1",
	        Width = 70,
	        Height = 24,
	        Margin = new Thickness(5, 0, 5, 0),
	        IsIgnoreSpace = false
	    };

	    /// <summary>
	    /// Clicking resets the volume to the configured default through RefreshVolume.
	    /// </summary>
	    private readonly HevoIcon _iconRefresh = new HevoIcon("DrawingGroup.TradeRefresh")
	    {
	        Width = 12,
	        Height = 12,
	        Margin = new Thickness(4),
	        ToolTip = "恢复默认手数",
	    };

	    /// <summary>
	    /// Opens long; its Price also drives the margin query in UpdateLimit.
	    /// </summary>
	    private readonly TradeButton _btnLong = new TradeButton(TradeButtonType.Buy)
	    {
	        Width = 50,
	        Height = 22,
	        Margin = new Thickness(0, 0, 10, 0)
	    };

	    /// <summary>
	    /// Opens short.
	    /// </summary>
	    private readonly TradeButton _btnShort = new TradeButton(TradeButtonType.Sell)
	    {
	        Width = 50,
	        Height = 22,
	        Margin = new Thickness(0, 0, 10, 0)
	    };

	    /// <summary>
	    /// Closes the single held position, or the long side when both sides are held.
	    /// </summary>
	    private readonly TradeButton _btnClose = new TradeButton(TradeButtonType.Close)
	    {
	        Width = 50,
	        Height = 22,
	        Margin = new Thickness(0, 0, 10, 0)
	    };

	    /// <summary>
	    /// Close button for the short side; shown only while exactly two positions exist, taking
	    /// the reverse button's place.
	    /// </summary>
	    private readonly TradeButton _btnCloseShort = new TradeButton(TradeButtonType.Close)
	    {
	        Width = 50,
	        Height = 22,
	        Margin = new Thickness(0, 0, 40, 0),
	        Visibility = Visibility.Collapsed
	    };
	    /// <summary>
	    /// Opens or re-shows the open-order/position popup.
	    /// </summary>
	    private readonly Button _btnPosition = new SimpleButton
	    {
	        Content = "所选挂单/持仓",
	        Margin = new Thickness(0, 0, 10, 0),
	        Width = 107,
	        Height = 22,
	    };
	    /// <summary>
	    /// Cancels the only open order directly, or opens the popup when several exist.
	    /// </summary>
	    private readonly Button _btnCancel = new SimpleButton
	    {
	        Content = "撤单",
	        Margin = new Thickness(0, 0, 10, 0),
	        Width = 50,
	        Height = 22
	    };

	    /// <summary>
	    /// Reverse button; enabled only with exactly one position and hidden when both sides are
	    /// held.
	    /// </summary>
	    private readonly StopMarkButton _btnBackHand = new StopMarkButton()
	    {
	        Content = "反手",
	        Margin = new Thickness(0, 0, 10, 0),
	        Width = 50,
	        Height = 22
	    };

	    /// <summary>
	    /// Collapses the toolbar and closes the popup through CloseTradeToolBar.
	    /// </summary>
	    private readonly HevoIcon _iconClose = new HevoIcon("DrawingGroup.CloseBtn")
	    {
	        Width = 16,
	        Height = 16,
	        Margin = new Thickness(0, 0, 10, 0)
	    };

		public TradeToolBarWidget()
		{
		    Resources = ResourcesManager.Current.TradeResources;
		    this.SetFontSizeKey(FontKeys.Normal);
		    // InitGrid creates _inputPrice, which BindingEvents subscribes to, so this call has to
		    // come before BindingEvents.
		    Content = InitGrid();

		    BindingEvents();

		    Height = 36;
		    Loaded += OnTradeToolBarLoaded;

		    // Each subscription here is removed in ManualDispose. The quote, position, order,
		    // settings-update and asset handlers marshal onto the Dispatcher. The main-code, lock
		    // and trade-setting handlers touch controls directly, so those events must be raised
		    // on the UI thread.
		    QuoteManager.Instance.ReadyDataed += OnDepthMarketEventHandler;
		    NotifyCommands.Instance.MainCodeChanged += OnMainCodeChanged;
		    NotifyCommands.Instance.OnLockCodeEvent += ChangeLockState;
		    NotifyCommands.Instance.PositionUpdatedToTradetoolbar += OnPositionUpdate;
		    NotifyCommands.Instance.OpenOrderUpdatedToTradetoolbar += OnEffectOrderChanged;
		    NotifyCommands.Instance.SettingsUpdateToTradetoolBar += OnSettingsUpdateToTradetoolBar;
		    DataCenterManger.AssestCenter.OnAssetInfoChanged += Instance_OnAssetInfoChanged;
		    NotifyCommands.Instance.TradeSettingsChanged += OnTradeSettingChanged;

		    // Sets the auto-stop marks for the main code at construction; they are refreshed again
		    // on main-code change and on the auto-stop setting keys.
		    UpdateButtonIconMark();
		}

	    /// <summary>
	    /// Three columns sized 1*, Auto and 3* hold the account area, the instrument summary and
	    /// the trading controls. Every DockPanel uses LastChildFill false with Dock.Right, so the
	    /// first child added sits furthest right and the visual left-to-right order is the reverse
	    /// of the add order.
	    /// </summary>
	    private Grid InitGrid()
	    {
	        _gridBar.SetBackgroundKey(BrushKeys.F2);
	        _gridBar.AddColumns(new GridLength(1, GridUnitType.Star), 
	                            new GridLength(1, GridUnitType.Auto),
	                            new GridLength(3, GridUnitType.Star));

	        //left
	        var leftPanel = new DockPanel()
	        {
	            HorizontalAlignment = HorizontalAlignment.Stretch,
	            LastChildFill = false
	        };
	        leftPanel.AddChildFLight(_lblAccount, Dock.Left);
	        leftPanel.AddChildFLight(_lblAvailableProperty, Dock.Left);
	        leftPanel.AddChildFLight(_lblIconSee, Dock.Left);
	        // Starts with the visible icon to match the default IsAvailableCanSee of true.
	        _lblIconSee.Content = _iconSee;
	        _gridBar.AddChildFLight(leftPanel, 0, 0);

	        //center
	        var centreStackPanel = new DockPanel()
	        {
	            HorizontalAlignment = HorizontalAlignment.Stretch,
	            LastChildFill = false
	        };
	        // Added right-to-left, so the centre reads lock icon, symbol, limit, position, profit.
	        centreStackPanel.AddChildFLight(_lblProfit, Dock.Right);
	        centreStackPanel.AddChildFLight(_lblPosition, Dock.Right);
	        centreStackPanel.AddChildFLight(_lblLimitPosition, Dock.Right);
	        centreStackPanel.AddChildFLight(_lblSymbol, Dock.Right);
	        // Starts unlocked; Loaded then applies the stored lock state through ChangeLockState.
	        _lblImage.Content = _iconUnlock;
	        centreStackPanel.AddChildFLight(_lblImage, Dock.Right);
	        _gridBar.AddChildFLight(centreStackPanel, 1, 0);

	        //right
	        var rigthPanel = new DockPanel()
	        {
	            Margin = new Thickness(0, 0, 10, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
	            LastChildFill = false
	        };
	        var lblNumber = new Label()
	        {
	            Content = "手数",
	            Padding = new Thickness(0),
	            VerticalAlignment = VerticalAlignment.Center,
	            VerticalContentAlignment = VerticalAlignment.Center
	        };
	        // A resource reference, not a fixed value, so the font size follows FontKeys.Smaller
	        // if that resource changes.
	        _inputVolume.SetResourceReference(FontSizeProperty, FontKeys.Smaller);
	        rigthPanel.AddChildFLight(_inputVolume, Dock.Right);
	        rigthPanel.AddChildFLight(_iconRefresh, Dock.Right);
	        rigthPanel.AddChildFLight(lblNumber, Dock.Right);
            //价格
	        var priceStackPanel = new DockPanel()
	        {
	            Margin = new Thickness(0, 0, 10, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
	            LastChildFill = false
	        };

	        var lblPrice = new Label
	        {
	            Content = "价格",
                Padding = new Thickness(0),
	            VerticalAlignment = VerticalAlignment.Center,
	            VerticalContentAlignment = VerticalAlignment.Center
	        };

	        // The ProductClass is read once here; this class never recreates the control when the
	        // main code changes.
	        _inputPrice = new FlightDoubleTextBoxSpin(UserManger.Current.MainCode.ProductClass, true)
	        {
	            Text = "",
	            Width = 97,
	            Height = 24,
	            Margin = new Thickness(5, 0, 5, 0),
	            HorizontalAlignment = HorizontalAlignment.Left,
	            IsIgnoreSpace = false
	        };
	        _inputPrice.SetResourceReference(FontSizeProperty, FontKeys.Smaller);
	        priceStackPanel.AddChildFLight(_inputPrice, Dock.Right);
	        priceStackPanel.AddChildFLight(lblPrice, Dock.Right);
	        //交易操作区
	        var operatorPanel = new DockPanel()
	        {
	            HorizontalAlignment = HorizontalAlignment.Stretch,
	            LastChildFill = false,
	            MinWidth = 750
	        };

	        _btnLong.SetBackgroundKey(BrushKeys.Red6);
	        _btnShort.SetBackgroundKey(BrushKeys.Green6);

            // Visually this reads volume, price, buy, sell, close, close-short, reverse, cancel,
            // popup button and close icon, with the icon at the far right.
            operatorPanel.AddChildFLight(_iconClose, Dock.Right);
            operatorPanel.AddChildFLight(_btnPosition, Dock.Right);
	        operatorPanel.AddChildFLight(_btnCancel, Dock.Right);
	        operatorPanel.AddChildFLight(_btnBackHand, Dock.Right);
	        operatorPanel.AddChildFLight(_btnCloseShort, Dock.Right);
	        operatorPanel.AddChildFLight(_btnClose, Dock.Right);
	        operatorPanel.AddChildFLight(_btnShort, Dock.Right);
	        operatorPanel.AddChildFLight(_btnLong, Dock.Right);
	        operatorPanel.AddChildFLight(priceStackPanel, Dock.Right);
	        operatorPanel.AddChildFLight(rigthPanel, Dock.Right);
	        _gridBar.AddChildFLight(operatorPanel, 2, 0);

	        return _gridBar;
	    }

	    /// <summary>
	    /// Wires handlers on the child controls. These handlers are not removed in ManualDispose
	    /// because the controls belong to this widget.
	    /// </summary>
	    private void BindingEvents()
	    {
	        // Any hiding, including the close icon's collapse, routes through CloseTradeToolBar so
	        // the popup window closes along with the toolbar.
	        IsVisibleChanged += (sender, e) =>
	        {
	            if (!IsVisible)
	            {
	                CloseTradeToolBar();
	            }
	        };

	        _lblIconSee.MouseLeftButtonDown += (sender, e) =>
	        {
	            if (!(sender is Label)) return;

	            // Flips the flag, then swaps the icon and rewrites the label from the stored
	            // AccountAvailable, so showing the funds again needs no fresh asset query.
	            IsAvailableCanSee = !IsAvailableCanSee;
	            _lblIconSee.Content = IsAvailableCanSee ? _iconSee : _iconUnsee;

	            if (IsAvailableCanSee)
	            {
	                _lblAvailableProperty.Content = $"（可用：{AccountAvailable}元）";
	            }
	            else
	            {
                    // A fixed mask, so the label gives no hint of the amount or its length.
                    string usableReplace = "******";
	                _lblAvailableProperty.Content = $"（可用：{usableReplace}元）";
	            }
	        };

	        _lblImage.MouseLeftButtonDown += (sender, e) =>
	        {
	            OnLockMouseDown();
	        };
			_iconClose.MouseLeftButtonDown += (sender, e) =>
			{
			    CloseTradeToolBar();
			};

	        // Preview press events fire on mouse down, before a Click would fire on release; all
	        // four buttons share one handler that branches on the button's type.
	        _btnLong.PreviewMouseLeftButtonDown += TradeOperationHandle;
	        _btnShort.PreviewMouseLeftButtonDown += TradeOperationHandle;
	        _btnClose.PreviewMouseLeftButtonDown += TradeOperationHandle;
	        _btnCloseShort.PreviewMouseLeftButtonDown += TradeOperationHandle;

	        _btnBackHand.Click += BackHandButtonClick;
	        _btnCancel.Click += CancelOrderButtonClick;
	        _btnPosition.Click += OrderPositionButtonClick;

	        _inputPrice.TextChanged += PriceTextChanged;
	        // Keeps each button's Volume in step with the input so they always carry the lots
	        // currently entered.
	        _inputVolume.ValueChanged += volumn =>
	        {
	            _btnLong.Volume = volumn;
	            _btnShort.Volume = volumn;
	            _btnClose.Volume = volumn;
	            _btnCloseShort.Volume = volumn;
	        };
	        _iconRefresh.MouseDown += (sender,e)=>
	        {
	            RefreshVolume();
	        };
	    }

        /// <summary>
        /// Account and available funds are filled for any product. For combination instruments the
        /// instrument labels are then cleared and hidden. Otherwise lock state, symbol, price text,
        /// button prices, positions, orders, limit and default volume are refreshed. The price text
        /// is set before UpdateButtonPrice because that method parses it to choose between a typed
        /// price and a quote-derived one.
        /// </summary>
        private void OnTradeToolBarLoaded(object sender, RoutedEventArgs e)
        {
            _lblAccount.Content = TradeCallerManager.Main.AdapterCfg.BrokerAccount;

            AssetInfo account = DataCenterManger.AssestCenter.Get(TradeCallerManager.Main.BrokerAccount);
            if (account != null)
            {
                AccountAvailable = Math.Floor(account.Available);
                if (IsAvailableCanSee)
                {
                    // The floored figure prints without decimals; for example, an Available of
                    // 1024.9 shows as 1024.
                    _lblAvailableProperty.Content = $"（可用：{AccountAvailable}元）";
                }
            }

            if (UserManger.Current.MainCode.ProductClass == ProductClass.Combination)
            {
                ClearData();
                return;
            }

            ChangeLockState(UserManger.Current.IsMainCodeLocked);
            UpdateSymbol();
            UpdateInputPriceText();
            UpdateButtonPrice();
            SetPositionInfoList();
            SetOrderInfoList();
            UpdateLimit();
	        // The returned Task is not awaited, so the volume text is filled whenever the
	        // default-lot lookup completes, possibly after Loaded has returned.
	        RefreshVolume();
        }

        /// <summary>
        /// Ignores quotes for any instrument other than the main code; for a match, the button
        /// prices and floating profit are recomputed on the UI thread.
        /// </summary>
        private void OnDepthMarketEventHandler(string symbol, QuoteInfo quoteinfo)
        {
            if (!symbol.Equals(UserManger.Current.MainCode.InstrumentId)) return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateButtonPrice();
                UpdatePositionProfit();
            }));
        }

        /// <summary>
        /// Reads the new main code from UserManger.Current rather than from the arguments; the args
        /// supply only the position used to choose the close direction when the price text names an
        /// order type.
        /// </summary>
        private void OnMainCodeChanged(MainCodeArgs mainCodeArgs)
        {
            if (UserManger.Current.MainCode.ProductClass == ProductClass.Combination)
            {
                ClearData();
                return;
            }

            // Re-shows the instrument labels in case a previous combination instrument collapsed
            // them.
            SetControlsVisibility(Visibility.Visible);
            var position = mainCodeArgs.newPositionInfo;

            // Resets the price text before UpdateButtonPrice so the prices come from the new
            // code's default price setting.
            UpdateInputPriceText();
			RefreshVolume();
            UpdateButtonPrice(position);
            UpdateSymbol();
            SetPositionInfoList();
            SetOrderInfoList();
            UpdateButtonIconMark();
        }

        /// <summary>
        /// Resets the price text and volume to 1, hides the instrument labels and blanks the
        /// popup's symbol and positions, then re-fills the popup with whatever OrderInfoList
        /// currently holds.
        /// </summary>
        private void ClearData()
        {
            UpdateInputPriceText();
			_inputVolume.Text = "1";
            SetControlsVisibility(Visibility.Collapsed);
            if (openOrderPositionWidget != null)
            {
                openOrderPositionWidget.txtSymbol.Text = "";
                openOrderPositionWidget.FillPosition(null, false);
                openOrderPositionWidget.FillOpenOrder(OrderInfoList);
            }
        }
        /// <summary>
        /// Touches only the instrument labels; the account area, inputs and trade buttons stay
        /// visible.
        /// </summary>
        private void SetControlsVisibility(Visibility vsblity)
        {
            _lblImage.Visibility = vsblity;
            _lblSymbol.Visibility = vsblity;
            _lblLimitPosition.Visibility = vsblity;
            _lblPosition.Visibility = vsblity;
            _lblProfit.Visibility = vsblity;
        }

        /// <summary>
        /// Filters on the raising thread to the main account and a non-null asset; the label and
        /// limit updates then run through InvokeAsync on the UI thread.
        /// </summary>
        private void Instance_OnAssetInfoChanged(BrokerAccount account, AssetInfo asset)
        {
            if (asset == null || TradeCallerManager.Main == null || account != TradeCallerManager.Main.BrokerAccount)
            {
                return;
            }

            Dispatcher.InvokeAsync(() =>
            {
                // While hidden the update is skipped, so a later Loaded refreshes the funds
                // instead.
                if (!IsVisible)
                    return;

                AccountAvailable = Math.Floor(asset.Available);
                if (IsAvailableCanSee)
                {
                    _lblAvailableProperty.Content = $"（可用：{AccountAvailable}元）";
                }
                // Available funds changed, so the max openable lots must be recomputed.
                UpdateLimit();
            });
        }

        /// <summary>
        /// Setting the window field to null after Close lets OrderPositionButtonClick and
        /// CancelOrderButtonClick build a fresh popup next time.
        /// </summary>
        public void CloseTradeToolBar()
        {
            Visibility = Visibility.Collapsed;
            if (_orderPositionWindow != null)
            {
                _orderPositionWindow.Close();
                _orderPositionWindow = null;
            }
        }

        /// <summary>
        /// Numeric text applies the same price to all four buttons. Any other text, such as an
        /// order-type word, falls back to UpdateButtonPrice, which derives a price per button from
        /// the quote. OnTradeSettingChanged calls this with null event args, and only the sender is
        /// read.
        /// </summary>
        private void PriceTextChanged(object sender, TextChangedEventArgs e)
        {
            var price = sender as TextBox;
            if (price == null)
            {
                return;
            }

            double val;
            if (double.TryParse(price.Text, out val))
            {
                // The buy price goes through SetBtnLongPrice because it also feeds the margin
                // query behind the max-openable count.
                SetBtnLongPrice(val);
                _btnShort.Price = val;
                _btnClose.Price = val;
                _btnCloseShort.Price = val;
            }
            else
            {
                UpdateButtonPrice();
            }
        }

		/// <summary>
		/// Looks up the default lots for the main code and account; when TradeCallerManager.Main is
		/// null, a null account is passed on.
		/// </summary>
		private async Task RefreshVolume()
        {
			var volume = await TradeHelper.GetDefaultVolume(UserManger.Current.MainCode, TradeCallerManager.Main?.BrokerAccount);
			_inputVolume.Text = volume.ToString();
		}

		/// <summary>
		/// The label gets the main code's Chinese name, while the popup gets the instrument id
		/// wrapped in parentheses.
		/// </summary>
		private void UpdateSymbol()
        {
            string product = UserManger.Current.MainCode.GetChineseName();
            _lblSymbol.Content = product;
            if (openOrderPositionWidget != null)
            {
                openOrderPositionWidget.txtSymbol.Text = string.Format("({0})", UserManger.Current.MainCode.InstrumentId);
            }
        }

        /// <summary>
        /// Returns without touching any button when no quote exists for the main instrument.
        /// Otherwise it always updates LastPrice, but rewrites Price only when the price text is
        /// not numeric. The close direction comes from the explicit position first, then from the
        /// close button's position, and otherwise defaults to Long.
        /// </summary>
        private void UpdateButtonPrice(PositionInfo position = null)
        {
            QuoteInfo depthFull;
            if (!QuoteManager.Instance.GetQuoteInfo(UserManger.Current.MainCode.InstrumentId, out depthFull))
                return;

            // 买入卖出、平仓 按钮
            _btnLong.LastPrice = depthFull.LastPrice;
            _btnShort.LastPrice = depthFull.LastPrice;
            _btnClose.LastPrice = depthFull.LastPrice;
            _btnCloseShort.LastPrice = depthFull.LastPrice;

            double price;
            if (!double.TryParse(_inputPrice.Text, out price))
            {
                PosSide direction = PosSide.Long;
                if (position != null)
                {
                    direction = position.PosSide;
                }
                else if (_btnClose.PositionInfo != null)
                {
                    direction = _btnClose.PositionInfo.PosSide;
                }

                // This literal is checked before GetOrderType. The over-price helper is called
                // with PosSide.Short for the buy button and PosSide.Long for the sell button, with
                // the held direction for close, and with Short for close-short.
                if (_inputPrice.Text.Equals("超价"))
                {
                    SetBtnLongPrice(TradeHelper.GetOverPrice(UserManger.Current.MainCode, PosSide.Short));
                    _btnShort.Price = TradeHelper.GetOverPrice(UserManger.Current.MainCode, PosSide.Long);
                    _btnClose.Price = TradeHelper.GetOverPrice(UserManger.Current.MainCode, direction);
                    _btnCloseShort.Price = TradeHelper.GetOverPrice(UserManger.Current.MainCode, PosSide.Short);
                    return;
                }

                // The price text is mapped to an order type, and the quote for that type is read
                // per side: BIDDER for buying and OFFERER for selling.
                OrderType orderType = TradeHelper.GetOrderType(_inputPrice.Text);
                double openPrice;
                QuoteManager.Instance.GetOrderQuote(UserManger.Current.MainCode.InstrumentId, orderType, OrderSide.BIDDER, out openPrice);
                SetBtnLongPrice(openPrice);
                double shortPrice;
                QuoteManager.Instance.GetOrderQuote(UserManger.Current.MainCode.InstrumentId, orderType, OrderSide.OFFERER, out shortPrice);
                _btnShort.Price = shortPrice;
                double closePrice;
                // Closing a long position sells and closing a short one buys; for example,
                // direction Long queries the OFFERER side.
                QuoteManager.Instance.GetOrderQuote(UserManger.Current.MainCode.InstrumentId, orderType, direction == PosSide.Long ? OrderSide.OFFERER : OrderSide.BIDDER, out closePrice);
                _btnClose.Price = closePrice;
                // Closing a short position is a buy, so it reuses the BIDDER price queried for the
                // long button.
                _btnCloseShort.Price = openPrice;
            }
        }

        /// <summary>
        /// Each buy-price change recomputes the max openable lots, since UpdateLimit prices the
        /// margin at _btnLong.Price.
        /// </summary>
        private void SetBtnLongPrice(double price)
        {
            _btnLong.Price = price;
            UpdateLimit();
        }

        /// <summary>
        /// With no positions every button has Direction None and no position. With one position,
        /// buy, sell and close all share it. With two, the direction is Both: close and buy get the
        /// long entry, while sell and close-short get the short entry. With more than two, only the
        /// Direction reset applies and each PositionInfo keeps its previous value.
        /// </summary>
        private void UpdateTradeButtonPosition()
        {
            //默认设置为无方向
            _btnLong.Direction = DirectionType.None;
            _btnShort.Direction = DirectionType.None;
            _btnClose.Direction = DirectionType.None;
            //默认持仓是空
            if (PositionInfoList == null || PositionInfoList.Count == 0)
            {
                _btnLong.PositionInfo = null;
                _btnShort.PositionInfo = null;
                _btnClose.PositionInfo = null;
            }
                //单向
            else if (PositionInfoList.Count == 1)
            {
                var position = PositionInfoList.FirstOrDefault();
                _btnLong.PositionInfo = position;
                _btnShort.PositionInfo = position;
                _btnClose.PositionInfo = position;
            }
                //双向
            else if (PositionInfoList.Count == 2)
            {
                _btnLong.Direction = DirectionType.Both;
                _btnShort.Direction = DirectionType.Both;
                _btnClose.Direction = DirectionType.Both;

                //let long close
                var posLong = PositionInfoList.Find(r => r.PosSide == PosSide.Long);
                _btnClose.PositionInfo = posLong;

                //let short close
                var posShort = PositionInfoList.Find(r => r.PosSide == PosSide.Short);
                _btnCloseShort.PositionInfo = posShort;

                //buttom long short
                _btnLong.PositionInfo = posLong;
                _btnShort.PositionInfo = posShort;
            }
        }

        /// <summary>
        /// No positions: the reverse button is shown but disabled. One position: it is shown and
        /// enabled. Two positions: it is hidden and close-short takes its place. In the
        /// two-position case IsEnabled is left as it was.
        /// </summary>
        private void UpdateBackHandByPosition()
        {
            if (PositionInfoList == null || PositionInfoList.Count == 0)
            {
                _btnBackHand.Visibility = Visibility.Visible;
                _btnCloseShort.Visibility = Visibility.Collapsed;
                _btnBackHand.IsEnabled = false;
            }
            else if (PositionInfoList.Count == 1)
            {
                _btnBackHand.Visibility = Visibility.Visible;
                _btnCloseShort.Visibility = Visibility.Collapsed;
                _btnBackHand.IsEnabled = true;
            }
            else if (PositionInfoList.Count == 2)
            {
                _btnBackHand.Visibility = Visibility.Collapsed;
                _btnCloseShort.Visibility = Visibility.Visible;
            }
        }

        //根据是否有未成交订单，更新撤单按钮是否可用
        private void UpdateCancelButtonByOpenOrder()
        {
            if (OrderInfoList == null || !OrderInfoList.Any())
            {
                _btnCancel.IsEnabled = false;
            }
            else
            {
                _btnCancel.IsEnabled = true;
            }
        }

        /// <summary>
        /// Max openable lots equal available funds divided by the long margin for one lot at the
        /// buy price, truncated by the int cast. For example, a quotient of 3.33 shows " , 可开 &lt;=
        /// 3" and sets MaxLots to 3. Negative available funds count as 0. A zero margin empties the
        /// label and sets MaxLots to 1. The method returns at once while hidden or when the account
        /// has no asset info.
        /// </summary>
        private async void UpdateLimit()
        {
            if (!IsVisible)
            {
                return;
            }

            AssetInfo assetInfo = DataCenterManger.AssestCenter.Get(TradeCallerManager.Main.BrokerAccount);
            if (assetInfo == null)
            {
                return;
            }

            string symbol = UserManger.Current.MainCode.InstrumentId;
            // A NaN buy price, before any quote is known, is replaced by 0 for the margin query.
            double openPrice = double.IsNaN(_btnLong.Price) ? 0f : _btnLong.Price;

            // Quantity 1 makes the result a per-lot margin, which the division below relies on.
            MarginInfo margin = await TradeCallerManager.Main.GetMargin(symbol, openPrice, 1);
            double target = assetInfo.Available < 0 ? 0 : assetInfo.Available;

            _lblLimitPosition.Content = margin.MarginLong == 0 ? "" : string.Format(@" , 可开 <= {0}", (int)Extension.Divide(target, margin.MarginLong));
            _inputVolume.MaxLots = margin.MarginLong == 0 ? 1 : (int)Extension.Divide(target, margin.MarginLong);
        }

        /// <summary>
        /// Combination instruments get a null list. Otherwise the list is the account's positions
        /// filtered by the main instrument id. It is assigned through the property so the dependent
        /// labels and buttons refresh, and isUpdate is passed through to the popup.
        /// </summary>
        private void SetPositionInfoList(bool isUpdate = false)
        {
            if (UserManger.Current.MainCode.ProductClass == ProductClass.Combination)
            {
                PositionInfoList = null;
            }
            else
            {
                // The null-conditional short-circuits the whole chain, so a missing PositionCenter
                // yields a null list, which the setter's consumers treat as no positions.
                PositionInfoList = DataCenterManger.PositionCenter?.Get(TradeCallerManager.Main.BrokerAccount).Where(x => x.Symbol.Equals(UserManger.Current.MainCode.InstrumentId)).ToList();
            }

            if (openOrderPositionWidget != null)
            {
                openOrderPositionWidget.FillPosition(PositionInfoList, isUpdate);
            }
        }

        private void SetOrderInfoList()
        {
            if (UserManger.Current.MainCode.ProductClass == ProductClass.Combination)
            {
                OrderInfoList = null;
            }
            else
            {
                // A null result from GetOpenOrderInfos yields a null list, which disables the
                // cancel button.
                OrderInfoList = DataCenterManger.OrderCenter.GetOpenOrderInfos(TradeCallerManager.Main.BrokerAccount)?.Where(x => x.Symbol.Equals(UserManger.Current.MainCode.InstrumentId)).ToList();
            }

            if (openOrderPositionWidget != null)
            {
                openOrderPositionWidget.FillOpenOrder(OrderInfoList);
            }
        }

        /// <summary>
        /// Only speculation positions count. One entry shows its side and size. Two entries are
        /// read as one long and one short, and the net is shown: long 5 and short 3 gives a net
        /// long of 2, long 2 and short 6 gives a net short of 4, and equal sizes show 0.
        /// </summary>
        private void UpdatePositionSurvey()
		{
			var list = PositionInfoList?.FindAll(x => x.HedgeFlag == HedgeFlag.Speculation);
			if (list == null || list.Count==0)
			{
				_lblPosition.Content = " , 持仓 = 0";
			}
			else if (list.Count == 1)
			{
				PositionInfo pos = list.FirstOrDefault();
				if (pos.PosSide == PosSide.Long)
				{
					_lblPosition.Content = $" , 多仓 = {pos.Position}";
				}
				else if (pos.PosSide == PosSide.Short)
				{
					_lblPosition.Content = $" , 空仓 = {pos.Position}";
				}
			}
			else if (list.Count == 2)
			{
				var posLong = list.Find(r => r.PosSide == PosSide.Long);
				var posShort = list.Find(r => r.PosSide == PosSide.Short);
				int difference = posLong.Position - posShort.Position;
				if (difference > 0)
				{
					_lblPosition.Content = $" , 净多仓 = {difference}";
				}
				else if (difference < 0)
				{
					_lblPosition.Content = $" , 净空仓 = {Math.Abs(difference)}";
				}
				else
				{
					_lblPosition.Content = $" , 净仓 = {difference}";
				}
			}
		}

		/// <summary>
		/// 持仓盈亏
		/// </summary>
		private void UpdatePositionProfit()
		{
			// An empty list clears the profit. An unknown variety or a missing or NaN last price
			// returns early and keeps the previous text. A closed market clears the profit.
			if (PositionInfoList == null || !PositionInfoList.Any())
			{
				_lblProfit.Content = "";
				return;
			}

			string varietyCode = UserManger.Current.MainCode.GetVarietyCode();
			if (!QuerySupport.VarietyInfos.ContainsKey(varietyCode))
				return;

			VarietyInfo varInfo = QuerySupport.VarietyInfos[varietyCode];

			QuoteInfo quoteInfo;
			if(!QuoteManager.Instance.GetQuoteInfo(UserManger.Current.MainCode.InstrumentId, out quoteInfo) || double.IsNaN(quoteInfo.LastPrice))
			{
				return;
			}
			//市场关闭时清空盈亏
			if (TradeTimeServer.IsClosedTime(varInfo, 10))
			{
				_lblProfit.Content = "";
				return;
			}

			PositionInfo buyPositionInfo = PositionInfoList.Find(r => r.PosSide == PosSide.Long);
			PositionInfo sellPositionInfo = PositionInfoList.Find(r => r.PosSide == PosSide.Short);

			// Long side: (last - avg) * (position - TasPosition) * TradeUnit * BidUnit, and the
			// short side reverses the price difference. For example, 2 long lots at avg 3500 with
			// last 3510 and units 10 and 1 give 10 * 2 * 10 = 200. A zero average price makes that
			// side 0.
			double buyProfit = 0;
			double sellProfit = 0;
			if (buyPositionInfo != null && buyPositionInfo.Position > 0)
			{
				buyProfit = buyPositionInfo.OpenAvgPrice == 0
				? 0
				: (quoteInfo.LastPrice - buyPositionInfo.OpenAvgPrice) * (buyPositionInfo.Position - buyPositionInfo.TasPosition) * varInfo.TradeUnit * varInfo.BidUnit;
			}

			if (sellPositionInfo != null && sellPositionInfo.Position > 0)
			{
				sellProfit = sellPositionInfo.OpenAvgPrice == 0
			   ? 0
			   : (sellPositionInfo.OpenAvgPrice - quoteInfo.LastPrice) * (sellPositionInfo.Position - sellPositionInfo.TasPosition) * varInfo.TradeUnit * varInfo.BidUnit;
			}

			var profit = buyProfit + sellProfit;
			SetProfit(profit);
		}

        /// <summary>
        /// Builds a new separator and value panel on every call. Math.Round uses .NET's default
        /// to-even rounding, so 2.5 shows as 2. The colour follows the unrounded value, so 0.3
        /// shows "0" in the rise colour.
        /// </summary>
        private void SetProfit(double profit)
        {
            var sep = new Label() {Content = " , "};
            var sp = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };

            var valueLabel = new Label()
            {
                Content = $"{Math.Round(profit, 0)}"
            };

            sp.Children.Add(sep);
            sp.Children.Add(valueLabel);

            _lblProfit.Content = sp;
            if (profit > 0)
            {
                valueLabel.SetForegroundKey(BrushKeys.DataRise);
            }
            else if (profit < 0)
            {
                valueLabel.SetForegroundKey(BrushKeys.DataFall);
            }
            else
            {
                valueLabel.SetForegroundKey(BrushKeys.DataUnchanged);
            }
        }

        /// <summary>
        /// Flips the local state, stores it on the current user, broadcasts it through
        /// NotifyCommands so other listeners can follow, then swaps the icon.
        /// </summary>
        private void OnLockMouseDown()
        {
            _isMainCodeLocked = !_isMainCodeLocked;
            UserManger.Current.IsMainCodeLocked = _isMainCodeLocked;
            NotifyCommands.Instance.InvokeOnLockCodeEvent(_isMainCodeLocked);
            _lblImage.Content = _isMainCodeLocked ? _iconlock : _iconUnlock;
        }

        /// <summary>
        /// Updates only the local flag and icon without writing back or raising the event, which
        /// keeps it usable as the lock-event handler without re-broadcasting.
        /// </summary>
        private void ChangeLockState(bool islock)
        {
            _isMainCodeLocked = islock;
            _lblImage.Content = islock ? _iconlock : _iconUnlock;
        }

        /// <summary>
        /// Dispatches on the changed setting key. The default price resets the price text.
        /// Over-price or basic-price changes reprice through PriceTextChanged. Default lots reloads
        /// the volume. The auto-stop keys refresh the button marks. Other keys are ignored.
        /// </summary>
        private void OnTradeSettingChanged(string obj)
        {
            if (obj == ConfigureKeys.DefaultOrderPrice)
            {
                UpdateInputPriceText();
            }
            else if (obj == "OverPrice-OverPriceSet" || obj == ConfigureKeys.BasicPrice)
            {
                PriceTextChanged(_inputPrice, null);
            }
            else if (obj == "DefaultLots-TypeLots")
            {
                RefreshVolume();
            }
            else if (obj == ConfigureKeys.StopAutoWhenOpen || obj == ConfigureKeys.AutoStopDefaultStrategy)
            {
                UpdateButtonIconMark();
            }
        }

	    /// <summary>
	    /// 在买入卖出反手上展示可否开平的标志
	    /// </summary>
	    private void UpdateButtonIconMark()
	    {
		    // Only the switch result matters here; the two out values go unused. Marks are toggled
		    // on buy, sell and reverse, never on the close buttons.
		    if (!StopLossOpenOperate.GetAutoStopSwitch(TradeCallerManager.Main.BrokerAccount, UserManger.Current.MainCode, out int tasStopProfit, out int tasStopLoss))
		    {
			    _btnLong.MarkVisibility = Visibility.Collapsed;
			    _btnShort.MarkVisibility = Visibility.Collapsed;
			    _btnBackHand.MarkVisibility = Visibility.Collapsed;
		    }
		    else
		    {
			    _btnLong.MarkVisibility = Visibility.Visible;
			    _btnShort.MarkVisibility = Visibility.Visible;
			    _btnBackHand.MarkVisibility = Visibility.Visible;
		    }
	    }

        /// <summary>
        /// Checks run in order: supported variety, not TAS, not a combination, a positive integer
        /// volume, a fresh price, a present and in-range price on the price step, then the
        /// close-specific checks. Each failure shows a tip anchored at the clicked button and
        /// stops. After that come the confirmation, the risk check and sending.
        /// </summary>
        private async void TradeOperationHandle(object obj, RoutedEventArgs e)
        {
            TradeButton btn = obj as TradeButton;
            if (btn == null)
            {
                return;
            }

            Code_F code = UserManger.Current.MainCode;

            if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out VarietyInfo varInfo))
            {
                MessageShow.ShowTip("不支持该合约！",null,btn);
                return;
            }

            if (code.IsTAS())
            {
                MessageShow.ShowTip($"下单工具条暂不支持TAS下单", null, btn);
                return;
            }

            if (code.ProductClass == ProductClass.Combination)
            {
                MessageShow.ShowTip("下单工具条暂不支持套利下单", null, btn);
                return;
            }

            int volume;
            if (!int.TryParse(_inputVolume.Text.Trim(), out volume) || volume <= 0)
            {
                MessageShow.ShowTip("请输入正确的手数", null, btn);
                return;
            }
            // Refreshes first so btn.Price reflects the latest quote when the price text names an
            // order type.
            UpdateButtonPrice();
            double price = btn.Price;
            // Empty text is rejected on its own because UpdateButtonPrice can still give the
            // button a quote-derived price while the text is empty.
            if (string.IsNullOrEmpty(_inputPrice.Text) || double.IsNaN(price))
            {
                MessageShow.ShowTip("请输入正确的价格！", null, btn);
                return;
            }

            if (price < 0 || price > int.MaxValue)
            {
                MessageShow.ShowTip("价格输入有误！", null, btn);
                return;
            }

            // The remainder is taken in decimal to avoid binary floating-point error; for example,
            // 3500.2 % 0.2 is exactly 0 in decimal, while a double remainder can come out slightly
            // nonzero.
            if ((decimal)price % (decimal)varInfo.PriceStep != 0)
            {
                MessageShow.ShowTip("价格输入有误：不符合最小变动价位", null, btn);
                return;
            }

            TradeButtonType btnType = btn.BtnType;
            DirectionType btnDirection = btn.Direction;
            PositionInfo positionInfo = btn.PositionInfo;
            string buttonActionName = btn.ButtonAction;
            string buttonActionType;
            if (btnType == TradeButtonType.Close)
            {
                // With both sides held, a close button without a position cannot tell which side
                // to close.
                if (btnDirection == DirectionType.Both && positionInfo == null)
                {
                    MessageShow.ShowTip("该品种含空头和多头仓位，\r\n请在持仓列表选择具体持仓项!", null, btn);
                    return;
                }

                if (positionInfo == null || code.InstrumentId != positionInfo.Symbol)
                {
                    MessageShow.ShowTip("该合约未建仓，无法进行平仓\r\n操作!", null, btn);
                    return;
                }

                // Closable lots equal position minus frozen; with 5 held and 2 frozen that gives
                // 3. A request for 4 asks for confirmation when that setting is on and is then cut
                // to 3, while a request for 2 is left unchanged.
                int availiablePos = positionInfo.Position - positionInfo.Frozen;
                if (availiablePos <= 0)
                {
                    MessageShow.ShowTip("可用仓位不足", null, btn);
                    return;
                }
                else if (availiablePos < volume)
                {
                    // The setting defaults to "true" when absent; any other value skips the prompt
                    // but still reduces the volume.
                    if (SettingManager.Instance.GetValue(ConfigureKeys.CloseAvailableConfirm, "true", true) == "true")
                    {
                        bool clostResult = MessageShow.ShowWarn($"可用持仓手数：{availiablePos}\r\n按照可用手数发委托？", null, btn,
                            MessageBoxButtonType.TipWidthImage);
                        if (!clostResult)
                        {
                            return;
                        }
                    }
                    volume = availiablePos;
                }
            }

            // The confirmation shows code, price, action name, open or close, and volume with a 手
            // suffix; auto-stop tips are appended for opening orders only.
            buttonActionType = btnType == TradeButtonType.Close ? "平仓" : "开仓";
            List<string> content = new List<string>
            {
                $"{UserManger.Current.MainCode}",
                price.ToString(),
                buttonActionName,
                buttonActionType,
                (volume + "手"),
            };
            if (btnType != TradeButtonType.Close)
            {
                List<string> autoStopTip = StopLossOpenOperate.GetAutoStopTip(TradeCallerManager.Main.BrokerAccount, code);
                content.AddRange(autoStopTip);
            }

            if (!MessageShow.QuesionAction(buttonActionName, content, btn))
            {
                return;
            }
            List<SendOrderArg> orderArgs = new List<SendOrderArg>();
            // This limit-order template is used only for buy and sell; close orders come from
            // TradeHelper.CloseOrderArgs, so how a close is built is decided there.
            SendOrderArg dr = new SendOrderArg
            {
                Exchange = code.Exchange,
                Symbol = code.InstrumentId,
                Price = price,
                OrderType = OrderType.Limit,
            };
            if (btnType == TradeButtonType.Close)
            {
                orderArgs = TradeHelper.CloseOrderArgs(positionInfo, volume, price);
            }
            else if (btnType == TradeButtonType.Sell)
            {
                dr.Offset = Offset.Open;
                dr.Quantity = volume;
                dr.OrderSide = OrderSide.OFFERER;
                orderArgs.Add(dr);
            }
            else if (btnType == TradeButtonType.Buy)
            {
                dr.Offset = Offset.Open;
                dr.Quantity = volume;
                dr.OrderSide = OrderSide.BIDDER;
                orderArgs.Add(dr);
            }

            var window = Window.GetWindow(this);
            // Checks risk on the whole list before anything is sent; a false result aborts every
            // order.
            if (!await TradeHelper.CheckRiskRate(orderArgs, TradeCallerManager.Main?.BrokerAccount, window))
            {
                return;
            }

            // Orders are sent one at a time and each is awaited; a failure shows its message, and
            // the loop still goes on to the remaining orders.
            foreach (SendOrderArg item in orderArgs)
            {
                var ret = await StopLossOpenOperate.SendOrderAutoStop(TradeCallerManager.Main.BrokerAccount, item);
                if (ret.IsError)
                {
                    MessageShow.ShowTip(ret.ErrorMsg, null, btn);
                }
            }

            // The usage report is sent for opening orders only.
            if (btnType != TradeButtonType.Close)
            {
                CbasCenter.SendCbas(17, FKeyInput.Button, FMouseInput.Left
                    , btn.ButtonAction, UserManger.Current.ProductClass.GetEnumDescription(),
                    StopLossOpenOperate.GetAutoStopCbasContent(TradeCallerManager.Main.BrokerAccount, code), "工具条下单");
            }
        }

        /// <summary>
        /// Acts only with exactly one position. An unparseable symbol is ignored silently and TAS
        /// is rejected. An over-price setting becomes a limit order at the over price for the
        /// position's side; any other order type goes through with a NaN price.
        /// </summary>
        private void BackHandButtonClick(object sender, RoutedEventArgs e)
        {
            if (PositionInfoList == null || PositionInfoList.Count != 1) return;

            var pos = PositionInfoList.First();

            Code_F code = new Code_F(pos.Symbol);
            if (code.IsBad) return;

            if (code.IsTAS())
            {
                MessageShow.ShowTip($"下单工具条暂不支持TAS下单", null, null);
                return;
            }

            OrderType orderType = SettingHelpers.GetPriceOrderType(ConfigureKeys.BackhandOrderType);
            if (orderType == OrderType.OverPrice)
            {
                var overPrice = TradeHelper.GetOverPrice(code, pos.PosSide);
                SendBackHandOrder(pos, OrderType.Limit, overPrice);
                return;
            }

            SendBackHandOrder(pos, orderType);
        }

        /// <summary>
        /// Starts from closable lots, position minus frozen. When confirmation is enabled, the
        /// dialog may change the volume: a false result aborts, and a non-positive volume is
        /// rejected. Without confirmation the volume is passed on unchecked.
        /// </summary>
        private async void SendBackHandOrder(PositionInfo position, OrderType orderType, double price = Double.NaN)
        {
            if (position == null)
            {
                MessageShow.ShowTip("持仓已刷新，请重新选择", null, null);
                return;
            }

            int volume = position.Position - position.Frozen;
            if (SettingManager.Instance.GetValue(ConfigureKeys.BackHandConfirm, "true", true) == "true")
            {
                BackHandWindow win = new BackHandWindow(TradeCallerManager.Main.BrokerAccount, UserManger.Current.MainCode.DisplayCode, volume, position.PosSide);
                win.Owner = AppManager.GetInstance().ParentWindow;
                win.WindowStartupLocation = WindowStartupLocation.Manual;
                MessageShow.LocateWindowLikePopup(_btnBackHand, win, WindowPlacement.Right);
                if (win.ShowDialog() == false)
                {
                    return;
                }
                volume = win.Volume;
                if (volume <= 0)
                {
                    MessageShow.ShowTip("反手数量必须大于0!", null, null);
                    return;
                }
            }

            ResultInfo ret = await BackHandOperate.SendBackHandOrder(TradeCallerManager.Main?.BrokerAccount, position, volume, orderType, price);
            if (ret.IsError)
            {
                MessageShow.ShowTip(ret.ErrorMsg, null, null);
            }
        }

        /// <summary>
        /// With no orders it does nothing. With several, it opens the popup so the user can pick
        /// one; an existing popup is left as it is. With exactly one, it cancels that order
        /// directly and reports any failure.
        /// </summary>
        private async void CancelOrderButtonClick(object sender, RoutedEventArgs e)
        {
            if (OrderInfoList == null || !OrderInfoList.Any())
            {
                return;
            }
            else if (OrderInfoList.Count > 1)
            {
                if (_orderPositionWindow == null)
                {
                    InitOpenOrderPositionWindow();
                }
                return;
            }

            var openOrderMsg = OrderInfoList.First();
            CancelOrderArg arg = new CancelOrderArg
            {
                OrderID = openOrderMsg.OrderID,
                Exchange = openOrderMsg.Exchange,
                Symbol = openOrderMsg.Symbol,
            };

            ResultInfo ret = await TradeCallerManager.Main.CancelOrder(arg);
            if (ret.IsError)
            {
                MessageShow.ShowTip("撤单失败：" + ret.ErrorMsg, null, null);
            }
        }

        /// <summary>
        /// Builds the popup on first use; otherwise only makes the existing window visible again.
        /// </summary>
        private void OrderPositionButtonClick(object sender, RoutedEventArgs e)
        {
            if (_orderPositionWindow == null)
            {
                InitOpenOrderPositionWindow();
            }
            else
            {
                _orderPositionWindow.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The widget is created once and reused, while the window is rebuilt on every call. The
        /// widget's close-button handler is attached once and closes whichever window the field
        /// holds at that moment. The base height is 200, rising to 400 when the position section is
        /// visible.
        /// </summary>
        private void InitOpenOrderPositionWindow()
        {
            int add = 200;
            if (openOrderPositionWidget == null)
            {
                openOrderPositionWidget = new OpenOrderPositionWidget();
                openOrderPositionWidget.FillOpenOrder(OrderInfoList);
                openOrderPositionWidget.FillPosition(PositionInfoList, false);
                openOrderPositionWidget.CloseButton.Click += (sender, e) =>
                {
                    _orderPositionWindow.Close();
                    _orderPositionWindow = null;
                };
            }

            _orderPositionWindow = new TradeWindow(false)
            {
                Width = 450,
                Height = 200,
                Owner = Application.Current.MainWindow,
                Content = openOrderPositionWidget
            };
            // Kept off the taskbar.
            _orderPositionWindow.SetShowInTaskbar(false);
            _orderPositionWindow.SetBorderBrushKey(BrushKeys.L1);

            if (openOrderPositionWidget.PositionWidgetField.Visibility == Visibility.Visible)
            {
                _orderPositionWindow.Height += add;
            }
            // Caption elements exist only after load, so they are hidden here, and caption
            // double-clicks are marked handled.
            _orderPositionWindow.Loaded += (sender1, e1) =>
            {
                _orderPositionWindow.CaptionBar.Visibility = Visibility.Collapsed;
                _orderPositionWindow.MinimizeButton.Visibility = Visibility.Collapsed;
                _orderPositionWindow.MaximizeButton.Visibility = Visibility.Collapsed;
                _orderPositionWindow.CaptionBar.PreviewMouseDoubleClick += (sender3, e3) =>
                {
                    e3.Handled = true;
                };
            };
            _orderPositionWindow.Closing += (sender, e) =>
            {
                // The widget is handed to the next window, so the closing one lets go of it.
                ((TradeWindow)sender).Content = null;
                (sender as TradeWindow)?.Owner?.Activate();
            };
            // The window is positioned to the right of the popup button before it is shown.
            MessageShow.LocateWindowLikePopup(_btnPosition, _orderPositionWindow, WindowPlacement.Right);
            _orderPositionWindow.Show();
            //本窗体去掉标题栏（使用者的显示标题栏会有白边）
            var windowChrome = new WindowChrome
            {
                UseAeroCaptionButtons = false,
                CaptionHeight = 0,
                GlassFrameThickness = new Thickness(0),
                ResizeBorderThickness = new Thickness(3, 3, 3, 3),
                CornerRadius = new CornerRadius(0)
            };
            // The chrome is applied after Show. A zero caption height removes the draggable title
            // area, while the 3-pixel resize border keeps the edges resizable.
            WindowChrome.SetWindowChrome(_orderPositionWindow, windowChrome);
        }

        /// <summary>
        /// Marshals to the UI thread and passes isUpdate on to the popup's FillPosition.
        /// </summary>
        private void OnPositionUpdate(bool isUpdate)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SetPositionInfoList(isUpdate);
            }));
        }

        /// <summary>
        /// Rebuilds the open-order list on the UI thread, which also refreshes the cancel button.
        /// </summary>
        private void OnEffectOrderChanged()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SetOrderInfoList();
            }));
        }

        /// <summary>
        /// Re-reads the default price text on the UI thread.
        /// </summary>
        private void OnSettingsUpdateToTradetoolBar()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateInputPriceText();
            }));
        }

        /// <summary>
        /// Reads the default price setting, with "true" as the fallback when it is absent, and
        /// shows the literal "对价" as "对手价". For TAS codes the text is overridden and the input
        /// disabled.
        /// </summary>
        private void UpdateInputPriceText()
        {
            var v = SettingManager.Instance.GetValue(ConfigureKeys.DefaultOrderPrice, "true", true);
            _inputPrice.Text = v.Equals("对价") ? "对手价" : v;
            if (UserManger.Current.MainCode.IsTAS())
            {
                _inputPrice.Text = "TAS结算价";
            }
            _inputPrice.IsEnabled = !UserManger.Current.MainCode.IsTAS();
        }

        /// <summary>
        /// Removes the eight subscriptions added in the constructor; it does not close the popup
        /// window or change visibility.
        /// </summary>
        public void ManualDispose()
        {
            QuoteManager.Instance.ReadyDataed -= OnDepthMarketEventHandler;
            NotifyCommands.Instance.MainCodeChanged -= OnMainCodeChanged;
            NotifyCommands.Instance.OnLockCodeEvent -= ChangeLockState;
            NotifyCommands.Instance.PositionUpdatedToTradetoolbar -= OnPositionUpdate;
            NotifyCommands.Instance.OpenOrderUpdatedToTradetoolbar -= OnEffectOrderChanged;
            NotifyCommands.Instance.SettingsUpdateToTradetoolBar -= OnSettingsUpdateToTradetoolBar;
            DataCenterManger.AssestCenter.OnAssetInfoChanged -= Instance_OnAssetInfoChanged;
            NotifyCommands.Instance.TradeSettingsChanged -= OnTradeSettingChanged;
        }
	}
}
