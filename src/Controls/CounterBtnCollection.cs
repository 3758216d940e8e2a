/*
 * Tracks a list of buttons and which one is selected, with the same selection rules as
 * CompanyBtnCollection but no Tag lookup.
 */
using System.Collections.Generic;

namespace Flight.FutureTrader.Controls
{
    public class CounterBtnCollection
    {
        public List<CustomButton> CounterBtns = new List<CustomButton>();

        public int SelectedIndex { set; get; }

        public CustomButton Current
        {
            get
            {
                if (CounterBtns.Count <= 0)
                    return null;
                return CounterBtns[SelectedIndex];
            }
            set
            {
                var index = CounterBtns.IndexOf(value);
                // A button not in the list gives -1, which falls back to index 0.
                SelectedIndex = index > 0 ? index : 0;
            }
        }
    }
}
