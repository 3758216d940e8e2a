// Stand-in for the absent host platform: the host's shared interface types (Hevo.Interface).
namespace Hevo.Interface
{
    /// <summary>Global hot-key actions of the host; None is a key press bound to no action.</summary>
    public enum HotkeyEnum
    {
        None,
        Buy_Open, Buy_Close, Buy_CloseToday, Sell_Open, Sell_Close, Sell_CloseToday,
        CancelCondition, CloseWindow, Help, KeyBoardOrder, Lightning_CondOpen, Lightning_StoplossOpen,
        MouseOrderOrderBuySell, OpenQimingWindow, OpenTradeMainWindow, OpenTradeWindow, QuickOpenMenu, Setting,
        Tab_CondOrder, Tab_Quote, Tab_Trade,
    }
}
