// TEMPORARY skeleton of host types not yet written; each moves to its namespace file.
namespace Flight.API
{
    public class MsgType { }
    public class ApiController { }
    public class StartType { }
    public class ProductType { }
    public class WindowType { }
    public class FlightState { }
    public class Trader { }
    public class SettingCache { }
    public class ChartShowConfig { }
}
namespace Flight.Base
{
    public class AccountAnalyzeManager { }
    public class AccountAnalyzeWebHelper { }
    public class HttpManager { }
}
namespace Flight.Company
{
}
namespace Flight.CustomerControl.UC
{
    public class MuiltTradeLoginState { }
}
namespace Flight.Quote
{
    public class QuoteInfo { }
    public class QuoteManager { }
    public class MouseOrderInstruction { }
    public class MouseOrderHedgeFlag { }
    public class SimpleButton : System.Windows.Controls.Button { }
    public class AsyncLock { }
    public class ArbitrageHelper { }
    public class TableValueConvert { }
    public class RiseAndFallMode { }
    public interface IKeyBoardOrder { }
}
namespace Flight.ResourceManagers
{
    public class XmlHelper { }
}
namespace Flight.Sdk
{
    public class CbasCenter { }
    public class FKeyInput { }
    public class FMouseInput { }
    public class ConfigureKeys { }
    public class SettingManager { }
    public class PersonConfigManage { }
    public class MouseOrderTradeManager { }
    public class SettingHelpers { }
    public class CondiOrderData { }
    public class ContractInfo { }
    public class DropDownButton : System.Windows.Controls.Button { }
    public class MouseOrderDirectionType { }
    public class MouseOrderConfigType { }
    public class FlightHelpers { }
    public class HornTipContainer : System.Windows.Controls.UserControl { }
    public class FInputDevice { }
    public class FUserInput { }
    public class ThemeColorEventMananger { }
    public class Integrate { }
    public class ThickNessHelper { }
}
namespace Flight.Sdk.Base
{
    public class CbasEvent { }
}
namespace Flight.Sdk.Business
{
    public class InsureCombox { }
}
namespace Flight.Sdk.Business.AccountAnalyze
{
    public class AccountAuth { }
    public class AccountSdkHelper { }
    public class ZipHelper { }
    public class FutureHelperCommandArg { }
    public class AccountAnalyzeAgreementWindow : System.Windows.Window { }
    public class BuySellMarkConfig { }
    public class CommandMessageType { }
    public class FutureCommandType { }
}
namespace Flight.Sdk.Business.TradeCenter
{
    public class TwoKeyTradeArgs { }
}
namespace Flight.Sdk.BusinessControls
{
    public class SMCertInfo { }
}
namespace Flight.Sdk.CapturePackage
{
    public class BusinessType { }
    public class MonitorScrollBarManger { }
    public class RequestArg { }
    public class ResponseArg { }
    public class CondiQueryReq { }
    public class TradeMsg { }
    public class TradeErrorType { }
}
namespace Flight.Sdk.Condition
{
    public class StopOrderInfo { }
    public class CondiOrderInfo { }
    public class ConditionStatus { }
    public class StopType { }
    public class StopOrderOp { }
    public class CondiRequest { }
    public class CondiOrderOp { }
    public class MultiCondiOrderManager { }
    public class ConditionServerInfo { }
    public class CbasKeyInput { }
    public class TriggerPriceType { }
    public class CbasBurying { }
    public class CondiRelativeOrderInfo { }
    public class ConditionType { }
    public class ConditionEntry { }
    public class ConfirmButton : System.Windows.Controls.Button { }
    public class CondiRequestType { }
    public class SymbolInfo { }
    public class InnerUser { }
    public class ConditionHelper { }
    public class ChartHelpers { }
}
namespace Flight.Sdk.Controls
{
    public class GridStrategy { }
    public class GridStrategyConfig { }
    public class StrategyStopType { }
    public class StrategyProfitInfo { }
    public class GridStrategyTest { }
    public class StrategyStopConfig { }
    public class NumbiricTextBox : System.Windows.Controls.TextBox { }
}
namespace Flight.Sdk.Extension
{
    public class LayoutWindow : System.Windows.Window { }
}
namespace Flight.TradeCenter
{
    public class TradeCallerManager { }
    public class TradeAccountManager { }
    public class TradeCaller { }
    public class TradeGroupManager { }
    public class TransactionInfo { }
    public class TradeGroupStrategy { }
    public class CbasControl { }
    public class HedgeFlag { }
    public class TradeDate { }
    public class UseTraderMember { }
    public class MutliTradeAccountOperate { }
    public interface ISecuritySettable { }
    public interface IHotKeyboardGlobal { }
    public class personal_center { }
}
namespace Flight.TradeCenter.DataCenter
{
    public class DataCenterManger { }
    public class MouseOrderType { }
    public enum OrderStatus { StatusNil, PreBeforeSend, Active, PartTradedQueueing, AllTraded, Canceled, WaitOpen = Active, PortionFilledInQueue = PartTradedQueueing, Filled = AllTraded, Excuted = AllTraded, Cancelled = Canceled, CANCELD = Canceled }
    public class ParentOrder { }
    public class OrderParentManager { }
}
namespace Flight.TradeCenter.Strategy
{
    public class StopStrategyMode { }
    public class StrategyState { }
    public class TradeDeatilInfo { }
    public class StrategyType { }
    public class StrategyManager { }
    public class StrategyRunningInfo { }
    public class WindowsControlCenter { }
    public class ITradeStrategy { }
    public class ConnectMessage { }
    public class PositionDataCenter { }
}
namespace Flight.TradeCenter.Strategy.StrategyClass
{
    public class HistoryQuoteInfo { }
}
namespace Flight.TradeCore
{
    public class SendOrderArg { }
    public class CancelOrderArg { }
    public class TradeAdapterCfg { }
    public class ContractBank { }
    public class BankBrokerTransferArg { }
    public class ExecOrderInfo { }
    public class TransferSerial { }
    public class TradeAdapterCfgEx { }
    public class GetBankBalanceArg { }
    public class CounterEx { }
    public class GetSettlementInfoArg { }
    public class ForQuoteInfo { }
    public class ActionType { }
    public class CalculateStatus { }
    public class Helpers { }
    public class GetTransferSerialArg { }
}
namespace Flight.TradeCore.Base
{
    public class BaseWindow { }
    public class WindowsApi { }
}
namespace Flight.TradeCore.Business
{
    public class ChartConfigManager { }
    public class MouseOrderColumnType { }
}
namespace Flight.TradeCore.FutureValuation
{
    public class FieldValueColor { }
    public class FieldColorKeyCoverter { }
    public class FieldConvertors { }
    public class RealtimeReplyData { }
    public class FieldDataType { }
    public class FieldValueFormat { }
    public class SecurityHelper { }
    public class TradeDataAssist { }
    public class TextBlockForegroundHelper { }
    public class FieldTextConverter { }
    public class DataResponseV2Extension { }
    public interface ISetFields { }
    public interface IDiyWidget { }
    public class SecurityTAS { }
}
namespace Flight.UI
{
    public class OrderCommand { }
}
namespace Flight.Util
{
    public class FlightHttpRequest { }
    public class JsonCovert { }
}
namespace Hevo.Api.Quotes
{
    public class GenericSubscribePushData { }
}
namespace Hevo.Cbas
{
    public class LimitStopBasePrice { }
}
namespace Hevo.Common.Extension
{
    public class HotKeyDictionaries { }
}
namespace Hevo.CompositeControl
{
    public class MessageTip { }
    public class FlightTextBoxWithUpDown : System.Windows.Controls.TextBox { }
}
namespace Hevo.Core
{
    public class QuoteFields { }
    public class Security { }
    public class FieldValue { }
    public class FModule { }
    public class TradeHistroyDataItem { }
    public class TradeHistoryReplyData { }
    public class DataCenterExtension { }
    public class CondiParentOrder { }
    public class PanelExtension { }
    public class Globals { }
    public class Market { }
    public class collection_profile { }
}
namespace Hevo.Core.AuthCenter
{
    public class AuthAsync { }
}
namespace Hevo.Core.DataModel
{
    public class CFMMCTradingAccount { }
}
namespace Hevo.Core.Protocols
{
    public class DataPushJob { }
    public class DataResponseV2 { }
    public class PriceVolumeStatusReplyData { }
    public class DataResponse { }
}
namespace Hevo.Interface
{
    public class KeyBoardOrder { }
    public class DiyMenuItem : System.Windows.Controls.MenuItem { }
    public class GuidePopup : System.Windows.Controls.Primitives.Popup { }
    public class Purchaselimit { }
    public class SellLimit { }
    public class HandPlusOrReduce { }
    public class SpecifiedQuantity { }
    public class PlusOrReduceMultiple { }
    public interface IDiyMenuItemSettable { }
    public class KeyboardConfig { }
}
namespace Hevo.Interface.DataModel
{
    public class LuaWrap { }
}
namespace Hevo.Sdk
{
    public class NewProtocol { }
    public class PopUpTipslHelper { }
    public class FuncGuideConfigManager { }
    public class AccountAnalyzeConfig { }
    public class ChartConfigEunm { }
    public class LayoutWindowManager { }
    public class UserStatus { }
}
namespace Hevo.Sdk.ModuleModel
{
    public class ViewableModule { }
    public class TradeWidgetKeys { }
    public class Widget : System.Windows.Controls.UserControl { }
    public class WidgetExtension { }
    public class FutureWidgetKeys { }
}
namespace Hevo.Sdk.WebIntegration
{
    public class HevoWindow : System.Windows.Window { }
}
namespace Hevo.Util
{
    public class GlobalPointSettingType { }
    public class APMLogger { }
    public class CuteListview : System.Windows.FrameworkElement { }
    public class DateTimeService { }
    public class RecoveryToDefaultButton : System.Windows.Controls.Button { }
    public class Cryptography { }
    public class ScreenHelper { }
    public class IniHelpers { }
    public class OS { }
    public class EnumExtension { }
}
namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea { }
}
namespace Jalsavan.Sdk.FuturePro
{
    public class ConditionItem { }
    public class FutureTradeItem { }
    public class FuturesWebDataHelper { }
    public enum OptionSide { Call, Put }
    public class MainContractClass { }
}
namespace Privotec.Api.Handlers
{
    public class CbasEnum { }
}
namespace Privotec.Cbas
{
    public class CbasMouseInput { }
    public class NewMenuItem : System.Windows.Controls.MenuItem { }
}
namespace Privotec.Common
{
    public class Utility { }
}
namespace Privotec.CompositeControl
{
    public class SendExecOrderArg { }
}
namespace Privotec.CompositeControl.SystemSetting
{
    public class SystemSettingWindow { }
}
namespace Privotec.CompositeControl.Trade
{
    public class SettingAccount { }
    public class WaterMarkTextBox : System.Windows.Controls.TextBox { }
}
namespace Privotec.Core
{
    public class FieldEx { }
}
namespace Privotec.Interface
{
    public class KeyBoardOrder { }
    public class DiyMenuItem { }
    public class TradeBoardType { }
    public class Purchaselimit { }
    public class SellLimit { }
    public class HandPlusOrReduce { }
    public class KeyBoardOrderType { }
    public class OpenOrClose { }
    public class SpecifiedQuantity { }
    public interface IDiyMenuItemSettable { }
    public interface IDiyConfig { }
    public interface IThreeKeyBoardCustomBoardSettable { }
    public class HandPlusOrReduceType { }
}
namespace Privotec.Sdk
{
    public class KeyBoradTradeManager { public class KeyBoardOrderKeys { } }
    public class MouseOrderGridType { }
    public class MouseOrderGridPlusOrReduce { }
    public class TippBox { }
    public class MouseOrderConfig { }
    public class CookieManager { }
}
namespace Privotec.Util
{
    public class ItemButton : System.Windows.Controls.Button { }
    public class CefBrowserWindow : System.Windows.Window { }
    public class PrivotecWindow : System.Windows.Window { }
    public class TextAlignmentConvert { }
}
namespace Ths.Sdk
{
    public class NotifyCommands { }
    public class OperateButton : System.Windows.Controls.Button { }
    public class MainCodeArgs { }
    public class ConsoleEvents { }
    public class NotifyPropertyChanged { }
    public class DragTabControl : System.Windows.Controls.TabControl { }
    public class UrlType { }
    public class TradeTimeServer { }
    public class DiyWidgetContainer : System.Windows.Controls.UserControl { }
    public class FutureHelper { }
}
namespace Ths.Sdk.FuturePro
{
    public class ServerCounter { }
    public class ServerCompany { }
    public class ServerApiInfo { }
    public class FuturesDataBackupManager { }
}
namespace Ths.Sdk.NewProtocol
{
    public class CondiLoginReq { }
    public class APMTradeLogin { }
    public class QuoteAdapterCfg { }
    public class CurrentToken { }
    public class TradeLoginStep { }
    public class UserName { }
    public class DataCenter { }
    public class APMBussinessLog { }
    public class UserRecordHistory { }
}
namespace Ths.Sdk.StockNameQuery
{
    public class TextBoxHotKeyControl : System.Windows.Controls.TextBox { }
    public class StockNameCache { }
    public class ArbitrageContractManager { }
}
namespace Flight
{
    public class Field { }
    public class QuoteField : Field { }
    public class OtherTradeBoardKey { }
}
