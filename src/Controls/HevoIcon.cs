namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// The module's icon: the host's vector icon, drawn from a theme geometry key with optional
    /// fill and mouse-over brush keys.
    /// </summary>
    public class HevoIcon : Hevo.UI.Controls.HevoIcon
    {
        public HevoIcon(string geometryKey) : base(geometryKey)
        {
        }

        public HevoIcon(string geometryKey, string fillBrushKey, string mouseOverBrushKey) : base(geometryKey, fillBrushKey, mouseOverBrushKey)
        {
        }
    }
}
