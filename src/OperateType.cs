/*
 * Add, update and delete operations, with Defualt at zero.
 */
namespace Flight.FutureTrader
{
    public enum OperateType
    {
        Defualt = 0,
        Add = 1,
        Update = 2,
        Delete = 3
    }
}
