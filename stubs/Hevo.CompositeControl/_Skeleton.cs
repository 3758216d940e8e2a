// TEMPORARY skeleton of host types not yet written; each moves to its namespace file.
namespace Flight.Quote
{
}
namespace Flight.Sdk
{
    public class CondiOrderData { }
}
namespace Flight.Sdk.Business.AccountAnalyze
{
}
namespace Flight.Sdk.Business.TradeCenter
{
}
namespace Flight.Sdk.Controls
{
    public class GridStrategy { }
    public class GridStrategyConfig { }
    public class StrategyStopType { }
    public class GridStrategyTest { }
    public class StrategyStopConfig { }
    public class NumbiricTextBox : System.Windows.Controls.TextBox { }
}
namespace Flight.TradeCenter
{
    public class CbasControl { }
}
namespace Flight.TradeCenter.Strategy
{
}
namespace Flight.TradeCore.Base
{
    public class BaseWindow { }
    public class WindowsApi { }
}
namespace Hevo.Core.DataModel
{
}
namespace Hevo.Sdk
{
    public class UserStatus { }
}
