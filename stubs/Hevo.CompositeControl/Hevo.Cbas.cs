// Stand-in for the absent host platform: enums of the host's usage telemetry (Hevo.Cbas) and of the
// stop-order settings. CbasMouseInput exists once; a HostAliases line makes the simple name mean
// it in the files that import Privotec.Cbas.
namespace Hevo.Cbas
{
    /// <summary>The mouse action a usage event records.</summary>
    public enum CbasMouseInput
    {
        LeftButtonDown,
    }

    /// <summary>The price a limit stop-loss or take-profit is measured from.</summary>
    public enum LimitStopBasePrice
    {
        LastPrice,
    }
}
