/*
 * Shows which action a broker account can take toward one trade group, and performs that action
 * when clicked. The Border holds a single child, swapped between an add label, a checkmark path, a
 * remove label and a change label. The choice comes from comparing CurrentGroupID (the account's
 * group) with ParentGroupID (the group this control stands for). Clicking add or change moves
 * AddAcountBrokerAccount into ParentGroupID through TradeAccountManager.SetAccountGroup, and
 * clicking remove clears its group. On success the new CurrentGroupID is written back, and its
 * change callback rebuilds the tooltips and the child. ParentGroupID and AddAcountBrokerAccount
 * are expected to be set before either happens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Flight.Base;
using Flight.CommonControls;
using Flight.FutureTrader.Controls;
using Flight.TradeCenter;
using Privotec.UI;
using Privotec.UI.Controls;
using MulitegroupControl;

namespace Flight.FutureTrader
{
    public class MultiTradeAddAcountOperationControl : Border
    {
        public static readonly DependencyProperty ParentGroupIDProperty =
            DependencyProperty.Register("ParentGroupID", typeof(string), typeof(MultiTradeAddAcountOperationControl), new PropertyMetadata(null));

        /// <summary>
        /// Only this property has a change callback, so setting ParentGroupID alone never refreshes
        /// the child or the tooltips. WPF also skips the callback when the new value equals the old
        /// one.
        /// </summary>
        public static readonly DependencyProperty CurrentGroupIDProperty =
            DependencyProperty.Register("CurrentGroupID", typeof(string), typeof(MultiTradeAddAcountOperationControl), new PropertyMetadata(null, OnCurrentGroupIDChanged));

        public static readonly DependencyProperty AddAcountBrokerAccountProperty =
            DependencyProperty.Register("AddAcountBrokerAccount", typeof(Flight.Base.BrokerAccount), typeof(MultiTradeAddAcountOperationControl), new PropertyMetadata(null));

        Path _path = new Path() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        Label _lbAdd = new Label() { Content = "添加", Cursor = Cursors.Hand, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        Label _lbRemove = new Label() { Content = "移出", Cursor = Cursors.Hand, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        Label _lbChange = new Label() { Content = "换组", Cursor = Cursors.Hand, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public MultiTradeAddAcountOperationControl()
        {
            this.SetBackgroundKey(BrushKeys.Transparent);
            _lbAdd.SetForegroundKey(BrushKeys.Blue6);
            _lbRemove.SetForegroundKey(BrushKeys.Red6);

            this.Cursor = Cursors.Hand;

            // The hover handlers start attached. Until CurrentGroupID gets a value, both enter and
            // leave keep _lbAdd shown, because null matches the first branch of each handler.
            this.MouseEnter += this_MouseEnter;
            this.MouseLeave += this_MouseLeave;

            _lbRemove.MouseLeftButtonDown += _lbRemove_MouseLeftButtonDown;
            // The add label shares the change handler. Both assign the account to ParentGroupID
            // and differ only in label and tooltip.
            _lbAdd.MouseLeftButtonDown += _lbChange_MouseLeftButtonDown;
            _lbChange.MouseLeftButtonDown += _lbChange_MouseLeftButtonDown;

            this.Child = _lbAdd;
            // The Checkmark application resource is read once here. If it is missing or is not a
            // Geometry, Data stays null and the path draws nothing.
            _path.Data = Application.Current.Resources["Checkmark"] as Geometry;
            _path.SetResourceReference(Shape.FillProperty, BrushKeys.C2);
        }

        public string ParentGroupID
        {
            get { return (string)GetValue(ParentGroupIDProperty); }
            set { SetValue(ParentGroupIDProperty, value); }
        }


        public string CurrentGroupID
        {
            get { return (string)GetValue(CurrentGroupIDProperty); }
            set { SetValue(CurrentGroupIDProperty, value); }
        }

        private static void OnCurrentGroupIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiTradeAddAcountOperationControl control = d as MultiTradeAddAcountOperationControl;
            if (control != null)
            {
                control.UpdateOnCurrentGroupIDChanged();
            }
        }

        void UpdateOnCurrentGroupIDChanged()
        {
            // Detaching first keeps the handlers from being added twice when this runs repeatedly.
            // They are re-attached only in the in-parent-group branch, so the other states ignore
            // hover.
            this.MouseEnter -= this_MouseEnter;
            this.MouseLeave -= this_MouseLeave;

            // ParentGroupID should name an existing group and be set before CurrentGroupID. If no
            // group matches, the tooltips use an empty name.
            var g = TradeGroupManager.Groups.Find(x => x.GroupID == this.ParentGroupID);
            string groupName = g != null ? g.GroupName : string.Empty;
            _lbAdd.ToolTip = "添加到\"" + groupName + "\"";
            _lbRemove.ToolTip = "移出\"" + groupName + "\"";
            _lbChange.ToolTip = "更换到\"" + groupName + "\"";
            // Example: with ParentGroupID "A", a CurrentGroupID of "A" shows the checkmark, "B"
            // shows the change label, and null or empty shows the add label.
            if (string.IsNullOrEmpty(CurrentGroupID))
            {
                this.Child = _lbAdd;
            }
            else if (this.CurrentGroupID == this.ParentGroupID)
            {
                this.Child = _path;
                this.MouseEnter += this_MouseEnter;
                this.MouseLeave += this_MouseLeave;
            }
            else
            {
                this.Child = _lbChange;
            }
        }

        public BrokerAccount AddAcountBrokerAccount
        {
            get { return (BrokerAccount)GetValue(AddAcountBrokerAccountProperty); }
            set { SetValue(AddAcountBrokerAccountProperty, value); }
        }

        void this_MouseLeave(object sender, MouseEventArgs e)
        {
            // After the first refresh these handlers stay attached only while CurrentGroupID
            // equals ParentGroupID, so in practice hover toggles between the checkmark and the
            // remove label. The other branches mirror the refresh method.
            if (this.CurrentGroupID == null)
            {
                this.Child = _lbAdd;
            }
            else if (this.CurrentGroupID == this.ParentGroupID)
            {
                this.Child = _path;
            }
            else
            {
                this.Child = _lbChange;
            }
        }

        void this_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.CurrentGroupID == null)
            {
                this.Child = _lbAdd;
            }
            else if (this.CurrentGroupID == this.ParentGroupID)
            {
                this.Child = _lbRemove;
            }
            else
            {
                this.Child = _lbChange;
            }
        }

        void _lbChange_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // On success, the new CurrentGroupID triggers OnCurrentGroupIDChanged, which picks the
            // checkmark and attaches hover. On failure, the returned ErrorMsg is shown as a
            // warning and the display is left unchanged.
            var result = TradeAccountManager.SetAccountGroup(AddAcountBrokerAccount, this.ParentGroupID);
            if (!result.IsError)
            {
                this.CurrentGroupID = this.ParentGroupID;
            }
            else
            {
                MessageShow.ShowWarn(result.ErrorMsg);
            }
        }

        void _lbRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passing an empty group removes the account from its group. Setting CurrentGroupID to
            // empty then switches the child back to the add label and leaves hover detached.
            var result = TradeAccountManager.SetAccountGroup(AddAcountBrokerAccount, string.Empty);
            if (!result.IsError)
            {
                this.CurrentGroupID = string.Empty;
            }
            else
            {
                MessageShow.ShowWarn(result.ErrorMsg);
            }
        }
    }
}
