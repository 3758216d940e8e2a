/*
 * Keeps the company buttons and which one is selected, and returns the selected button and the
 * ICompany stored in its Tag. The selection is stored only as an index into CompanyBtns, so
 * changing the list does not change SelectedIndex.
 */
using Hevo.UI.Controls;
using System.Collections.Generic;
using System.Windows;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 券商切换按钮
    /// </summary>
    public class CompanyBtnCollection
    {
        /// <summary>
        /// 选择的下标
        /// </summary>
        public int SelectedIndex { get; set; }
        /// <summary>
        /// 所有按钮
        /// </summary>
        public List<CompanyButton> CompanyBtns = new List<CompanyButton>();
        /// <summary>
        /// 当前按钮
        /// </summary>
        /// <value>The current.</value>
        public CompanyButton Current
        {
            get
            {
                // An empty list gives null rather than indexing into it.
                if (this.CompanyBtns.Count <= 0)
                {
                    return null;
                }
                return this.CompanyBtns[this.SelectedIndex];
            }
            set
            {
                // IndexOf gives -1 for a button that is not in the list. That value and 0 both
                // become 0, so setting an unknown button selects the first one.
                int index = this.CompanyBtns.IndexOf(value);
                this.SelectedIndex = index > 0 ? index : 0;
            }
        }

        /// <summary>
        /// 根据CompanyButton获取对应的ICompany
        /// </summary>
        public Flight.Base.ICompany CurrentCompany
        {
            get
            {
                if (this.Current == null)
                {
                    return null;
                }
                // A Tag that is not an ICompany gives null through the as cast.
                return this.Current.Tag as Flight.Base.ICompany;
            }
        }
    }
}
