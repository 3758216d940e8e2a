/*
 * Formatting modes for field value text, such as plain text, number or percentage.
 */
namespace Flight.FutureTrader.Controls
{
    public enum FieldValueText
    {
        text = 0,
        number = 1,
        presice = 2,
        rise_ammount = 3,
        percentage = 4
    }
}
