// Stand-in for the absent host platform: the kinds of common tick settings of the over-price and
// stop pages (Hevo.Util). Their names are the attribute names of the stored common values.
using System.ComponentModel;

namespace Hevo.Util
{
    public enum GlobalPointSettingType
    {
        [Description("期货")] Future,
        [Description("期权认购")] OPTION_Call,
        [Description("期权认沽")] OPTION_Put,
        [Description("统一")] Unite,
        [Description("止损")] Stop,
        [Description("止盈")] Profit,
    }
}
