// Stand-in for the absent host platform: the time-in-force of an order (Flight.UI).
namespace Flight.UI
{
    /// <summary>How long an order stays: a normal order, fill-and-kill (IOC) or fill-or-kill (FOK).</summary>
    public enum OrderCommand
    {
        None,
        IOC,
        FOK,
        Common = None,
    }
}
