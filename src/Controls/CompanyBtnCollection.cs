/*
 * Holds a list of buttons and a selected index, and exposes the selected button and the company
 * stored in that button's Tag.
 */
using Flight.Company;
using System.Collections.Generic;

namespace Flight.FutureTrader.Controls
{
    public class CompanyBtnCollection
    {

        public List<CustomButton> CompanyBtns = new List<CustomButton>();

        public int SelectedIndex { set; get; }

        public CustomButton Current
        {
            get
            {

                if (CompanyBtns.Count <= 0)
                    return null;
                // SelectedIndex must lie within the list's range when the list is not empty.
                return CompanyBtns[SelectedIndex];
            }
            set
            {
                var index = CompanyBtns.IndexOf(value);
                // A button missing from the list has IndexOf -1 and selects index 0, the same as
                // the first button.
                SelectedIndex = index > 0 ? index : 0;
            }
        }


        public ICompany CurrentCompany
        {
            get
            {
                if (Current == null)
                    return null;


                // Returns null when the Tag holds anything other than an ICompany.
                return Current.Tag as ICompany;
            }

        }
    }
}
