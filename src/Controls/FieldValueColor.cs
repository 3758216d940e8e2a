/*
 * Coloring modes for field values, from custom and plain to rise/fall comparisons.
 */
namespace Flight.FutureTrader.Controls
{
    public enum FieldValueColor
    {
        custom = 0,
        plain = 1,
        rise_fall_by_zero = 2,
        rise_fall_by_preclose = 3,
        rise_ammount = 4
    }
}
