/*
 * Ten multi-account operations numbered 0 to 9, each carrying its display text in a
 * DescriptionAttribute. The explicit values pin each member's number, so reordering the members
 * doesn't change them.
 */
using System.ComponentModel;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 多账户操作按钮类型
    /// </summary>
    public enum MultiTradeOperation
    {
        [Description("交易设置")]
        TransactionSetting = 0, //交易设置

        [Description("切换席位")]
        SwitchingSeat = 1, //切换席位

        [Description("切换网关")]
        SwitchingGateWay=2,//切换网关

        [Description("银期转账")]
        BankTransfer = 3, //银期转账

        [Description("账单查询及密码修改")]
        BillAndPassword=4, //账单查询及密码修改

        [Description("中国保证金市场监控中心")]
        ChinaMarginMarketMonitoring=5, //中国保证金市场监控中心

        [Description("更新交易密码")]
        UpdatePassword = 6, //更新交易密码

        [Description("设为主账号")]
        Topping = 7, //设为主账号

        [Description("移出交易组")]
        RemoveTransactionGroup =8, //移出交易组

        [Description("移除账户")]
        RemoveAccount=9
    }
}
