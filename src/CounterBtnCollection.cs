/*
 * Keeps the corner buttons used to switch counters, with the selection stored as an index into
 * CounterBtns, under the same rules as the company button collection.
 */
using Hevo.UI.Controls;
using System.Collections.Generic;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 部位切换按钮
    /// </summary>
    public class CounterBtnCollection
    {
        /// <summary>
        /// 选择的下标
        /// </summary>
        public int SelectedIndex { get; set; }
        /// <summary>
        /// 所有按钮
        /// </summary>
        public List<CornerButton> CounterBtns = new List<CornerButton>();

        /// <summary>
        /// 当前按钮
        /// </summary>
        /// <value>The current.</value>
        public CornerButton Current
        {
            get
            {
                if (this.CounterBtns.Count <= 0)
                {
                    return null;
                }
                return this.CounterBtns[this.SelectedIndex];
            }
            set
            {
                // A value that is not in the list (IndexOf gives -1) falls back to index 0, the
                // first button.
                int index = this.CounterBtns.IndexOf(value);
                this.SelectedIndex = index > 0 ? index : 0;
            }
        }
    }
}
