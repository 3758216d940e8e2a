/*
 * Holds the single process-wide manager for the trading module's windows. It remembers the parent
 * window and the main trade widget and window. It keeps a set of controls that must be released by
 * hand, and it reads and stores the embed mode for each broker account. Controls join through
 * AddControl and leave through RemoveControl. CloseAll releases every registered control, closes
 * the open TradeWindows in reverse order, removes the main trade caller and disposes the quote
 * adapter; ManualClose wraps CloseAll and refuses while any strategy is registered.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Flight.API;
using Flight.FutureTrader.Controls;
using Flight.FutureTrader.TradeLogic;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCenter.Strategy;

using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.Util;

namespace Flight.FutureTrader
{

/// <summary>
/// 窗口控制类，管理窗口的生命周期，统一资源的释放等
/// </summary>
public class AppManager
{
	/// <summary>
	/// Created lazily by GetInstance and shared by every caller that goes through it.
	/// </summary>
	private static AppManager _controlManage;

	private readonly HevoMessageProcess hevoMessageProcess;

	private Window _parentWindow;
	private Widget _tradeMainWidget;
	private TradeWindow _tradeMainWindow;

	private bool? _embed;

	/// <summary>
	/// Double-checked locking: the outer null test skips the lock once the instance exists, and the
	/// inner test stops two threads that both passed the outer test from creating two managers.
	/// </summary>
	public static AppManager GetInstance()
	{
		if( _controlManage == null )
		{
			lock( _lockobj )
			{
				if( _controlManage == null )
				{
					_controlManage = new AppManager();
				}
			}
		}
		return _controlManage;
	}

	private static object _lockobj = new object();

	/// <summary>
	/// Used as a concurrent set: only the keys matter, the value is always an empty string, and a
	/// control added twice is kept once.
	/// </summary>
	private ConcurrentDictionary<IManualDispose, string> _disposeControlDic = new ConcurrentDictionary<IManualDispose, string>();

	public AppManager()
	{
		// The module's own styles are looked up in the application's resources.
		Application.Current?.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new System.Uri("/Flight.FutureTrader;component/Themes/TradeStyles.xaml", System.UriKind.Relative) });
		hevoMessageProcess = new HevoMessageProcess();
	}

	public Window ParentWindow
	{
		get { return _parentWindow; }
		set { _parentWindow = value; }
	}

	public Widget TradeMainWidget
	{
		get { return _tradeMainWidget; }
		set { _tradeMainWidget = value; }
	}

	public TradeWindow TradeMainWindow
	{
		get { return _tradeMainWindow; }
		set { _tradeMainWindow = value; }
	}

	public void AddControl(IManualDispose control)
	{
		_disposeControlDic.TryAdd(control, "");
	}

	public void RemoveControl(IManualDispose control)
	{
		string str;
		_disposeControlDic.TryRemove(control, out str);
	}

	public bool IsEmbeding { get; set; }

	public bool Embed
	{
		get
		{
			// The flag is read from the per-account config once and then cached. While no main
			// trade caller exists, false is returned without caching, so a later read tries again.
			if( !_embed.HasValue )
			{
				if( TradeCallerManager.Main == null )
					return false;

				_embed = PersonConfigManage.Instance.GetValue(TradeCallerManager.Main.AdapterCfg.BrokerAccount, "EmbedMode").Equals("True");
			}
			return ( _embed ?? false );
		}
		set
		{
			// Writing the current value does nothing, so the config is written only on a real
			// change. Without a main trade caller the cached value still changes, but nothing is
			// stored.
			if( _embed == value )
				return;

			_embed = value;

			if( TradeCallerManager.Main == null )
				return;

			PersonConfigManage.Instance.SetValue(TradeCallerManager.Main.AdapterCfg.BrokerAccount, "EmbedMode", value.ToString());
		}
	}

	public void SendEmbedMessage(bool embed)
	{
		const uint EMBED_SHOW = 5;
		const uint UNEMBED_SHOW = 0;

		// Joins the main window handle, the ShowEvent code and 5 (embedded) or 0 (not embedded)
		// with '|'; handle 1234 embedded gives "1234|ShowEvent value|5".
		string param = string.Format("{0}|{1}|{2}", UserManger.Current.MainWindowHandle, (int)ConnectMessage.ShowEvent, embed ? EMBED_SHOW : UNEMBED_SHOW);

		ApiController.Instance.Send(MsgType._AOmsSetClientState, param);
	}

	/// <summary>
	/// Returns the first open window of type T in the window list, or null when none is open.
	/// </summary>
	public T GetOpenedWin<T>() where T : TradeWindow
	{
		T t = null;
		foreach( Window item in WindowsControlCenter.instance.ListWindows )
		{
			if( item is T )
			{
				t = item as T;
				break;
			}
		}
		return t;
	}

	public bool ManualClose()
	{
		// Any entry in the strategy collection blocks the close: a tip names the strategy type,
		// false is returned and nothing is torn down.
		ITradeStrategy strategy = StrategyManager.Strategies.Values.FirstOrDefault();
		if( strategy != null )
		{
			MessageShow.ShowTip(strategy.StrategyType.GetDescription() + "运行中，请结束运行后再关闭交易软件");
			return false;
		}

		CloseAll();
		return true;
	}

	public void CloseAll()
	{
		IsEmbeding = false;

		QueryConfigsManager.Instance.UpdateColumnWidth("");

		SettingManager.Instance.SetValue("LastSymbol", UserManger.Current.MainCode.InstrumentId);


		// The parent falls back to the application's main window, and the widget and window
		// references are dropped before the teardown.
		_parentWindow = Application.Current.MainWindow;
		_tradeMainWidget = null;
		_tradeMainWindow = null;

		// Each registered control is released, then the set is emptied so that a later CloseAll
		// does not release them again.
		foreach( KeyValuePair<IManualDispose, string> kvp in _disposeControlDic )
		{
			kvp.Key.ManualDispose();
		}
		_disposeControlDic.Clear();

		var list = WindowsControlCenter.instance.ListWindows?.FindAll(o => o is TradeWindow);
		list.Reverse();  // 关闭时需反序，否则{ShouName}组合单有崩溃的问题
		list.ForEach(x => x?.Close());

		UserManger.Current.CurrentFlightState = FlightState.Unknown;
		TradeCallerManager.RemoveTradeCaller(TradeCallerManager.Main?.BrokerAccount, UseTraderMember.Unknown, false);
		if( QuoteManager.Instance.QuoterAdapter != null )
			QuoteManager.Instance.QuoterAdapter.Dispose();

		// The shared data center and quote manager are shut, and the quote manager instance is set
		// to null, only when no logged-in account remains.
		if( TradeCallerManager.GetTradeCallersCount() == 0 )
		{
			//无登录账号了
			DataCenterManger.Close();
			QuoteManager.Instance.Dispose();
			QuoteManager.Instance = null;
		}
	}
}

}
