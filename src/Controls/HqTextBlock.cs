/*
 * TextBlock with public fields for title and separator flags, field name, color and text format,
 * column span and brush key; it adds no behavior of its own.
 */
using System;
using System.Windows.Controls;

namespace Flight.FutureTrader.Controls
{
    public class HqTextBlock : TextBlock
    {
        public bool isTitle;

        public bool isSeperator;

        public string name = String.Empty;

        public FieldValueColor color = FieldValueColor.plain;

        public FieldValueText format = FieldValueText.number;

        public int ColumnSpan = 1;

        public string brushkey = string.Empty;
    }

}
