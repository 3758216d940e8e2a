/*
 * Radio-button tags for tab-like strips. The base tag is kept out of keyboard tab order. The top
 * tag animates its content's background on hover and swaps backgrounds on check changes. The third
 * tag shows a small text block whose text comes either from a resource key or from a fixed string.
 * The remaining classes only inherit; PeriodTag borrows the top tag's style resource.
 */
using Flight.Sdk;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flight.FutureTrader.Controls
{
    public class HevoTag : RadioButton
    {
        public HevoTag()
        {
            this.IsTabStop = false;
        }

    }

    public class PeriodTag : HevoTopTag
    {
        public PeriodTag()
        {
            // Uses the style keyed by HevoTopTag's type, so this subclass shares that style
            // instead of looking for one keyed by its own type.
            this.SetResourceReference(FrameworkElement.StyleProperty, typeof(HevoTopTag));
        }
    }

    /// <summary>
    /// Tag whose content background animates on hover while unchecked and follows theme changes.
    /// Registers itself with AppManager and the theme listener in its constructor; ManualDispose
    /// removes the theme listener and the OnThemeChanged handler.
    /// </summary>
    public class HevoTopTag : HevoTag, System.Windows.IWeakEventListener, IManualDispose
    {
        /// <summary>
        /// Built on first hover and reused afterwards; both stay null until the first MouseEnter or
        /// MouseLeave.
        /// </summary>
        System.Windows.Media.Animation.ColorAnimation KeyFarmes_Enter;
        System.Windows.Media.Animation.ColorAnimation KeyFarmes_Leave;
        public bool ForceDisableAnimation = false;

        public HevoTopTag()
        {
            AppManager.GetInstance().AddControl(this);
            Flight.Sdk.ThemeColorEventMananger.AddListener(Theme.current, this);

            MouseEnter += (sender, e) =>
            {
                // IsChecked is nullable, and null counts as unchecked, so hover effects run for
                // false and null only.
                if (IsChecked == true)
                    return;

                // The colours are read from the theme when the animation is first built;
                // ThemeChanged updates them later.
                if (KeyFarmes_Enter == null)
                {
                    KeyFarmes_Enter = new System.Windows.Media.Animation.ColorAnimation
                    {
                        From = ((SolidColorBrush)Theme.ResourceBrush("TabItem.Static.Background")).Color,
                        To = ((SolidColorBrush)Theme.ResourceBrush("TabItem.Selected.Border")).Color,
                        Duration = new Duration(TimeSpan.FromSeconds(0.7))
                    };

                }
                // Each enter and leave animates a new brush, which then replaces the content's
                // background.
                var mySolidColorBrush = new SolidColorBrush();
                mySolidColorBrush.BeginAnimation(SolidColorBrush.ColorProperty, KeyFarmes_Enter, System.Windows.Media.Animation.HandoffBehavior.Compose);
                if (this.Content is ContentControl)
                {
                    (this.Content as ContentControl).Background = mySolidColorBrush;
                }
                else if (this.Content is ComboBox)
                {
                    var comb = this.Content as ComboBox;
                    // For ComboBox content, the element under the mouse is hit-tested and only a
                    // Border found there is recoloured.
                    var pos = comb.InputHitTest(e.GetPosition(comb));
                    if (pos != null && pos is FrameworkElement)
                    {
                        if (pos is Border)
                        {
                            (pos as Border).Background = mySolidColorBrush;
                            // Remembered so that MouseLeave can recolour the same border, because
                            // the leave position no longer lies over it.
                            last_border = (pos as Border);
                        }
                    }
                }

            };

            MouseLeave += (sender, e) =>
            {
                if (IsChecked == true)
                    return;

                if (KeyFarmes_Leave == null)
                {
                    KeyFarmes_Leave = new System.Windows.Media.Animation.ColorAnimation
                    {

                        From = ((SolidColorBrush)Theme.ResourceBrush("TabItem.Selected.Border")).Color,
                        To = ((SolidColorBrush)Theme.ResourceBrush("TabItem.Static.Background")).Color,

                        Duration = new Duration(TimeSpan.FromSeconds(0.5))
                    };
                }
                var mySolidColorBrush = new SolidColorBrush();
                mySolidColorBrush.BeginAnimation(SolidColorBrush.ColorProperty, KeyFarmes_Leave, System.Windows.Media.Animation.HandoffBehavior.Compose);

                if (this.Content is ContentControl)
                {
                    (this.Content as ContentControl).Background = mySolidColorBrush;
                }
                else if (this.Content is ComboBox && last_border != null)
                {
                    last_border.Background = mySolidColorBrush;
                }
            };

            // These resource-key backgrounds replace any hover brush when the check state changes.
            Unchecked += (sender, e) => { if (this.Content is ContentControl) (this.Content as ContentControl).SetBackgroundKey("TabItem.Static.Background"); };
            Checked += (sender, e) => { if (this.Content is ContentControl) (this.Content as ContentControl).SetBackgroundKey("Brush.HevoTag.SelectedBackground"); };

            // This subscription keeps a reference to the tag until ManualDispose removes it.
            NotifyCommands.Instance.OnThemeChanged += ThemeChanged;

        }

        void ThemeChanged()
        {
            // Only animations that already exist are updated; one not yet built reads the current
            // theme colours when it is created.
            if (KeyFarmes_Leave != null)
            {
                KeyFarmes_Leave.From = ((SolidColorBrush)Theme.ResourceBrush("TabItem.Selected.Background")).Color;
                KeyFarmes_Leave.To = ((SolidColorBrush)Theme.ResourceBrush("TabItem.Static.Background")).Color;
            }

            if (KeyFarmes_Enter != null)
            {
                KeyFarmes_Enter.From = ((SolidColorBrush)Theme.ResourceBrush("TabItem.Static.Background")).Color;
                KeyFarmes_Enter.To = ((SolidColorBrush)Theme.ResourceBrush("TabItem.Selected.Background")).Color;
            }
        }

        Border last_border;

        /// <summary>
        /// Repaints the content's background and text colour to match the current check state.
        /// Returning true reports the event as handled to the weak event manager.
        /// </summary>
        bool System.Windows.IWeakEventListener.ReceiveWeakEvent(Type managerType, object source, EventArgs e)
        {

            if (this.Content is ContentControl)
            {
                var cc = this.Content as ContentControl;

                if (IsChecked == true)
                {
                    cc.SetBackgroundKey("Brush.HevoTag.SelectedBackground");
                    cc.SetForegroundKey(BrushKeys.TextHighlight);
                }

                else
                {
                    cc.SetBackgroundKey("TabItem.Static.Background");
                    cc.SetForegroundKey(BrushKeys.Text);
                }
            }
            return true;
        } public void ManualDispose()
        {
            // Undoes the theme listener and the theme handler added in the constructor; the
            // AppManager registration stays in place.
            Flight.Sdk.ThemeColorEventMananger.RemoveListener(Theme.current, this);
            NotifyCommands.Instance.OnThemeChanged -= ThemeChanged;
        }
    }

    public class HevoThirdTag : HevoTag
    {

        /// <summary>
        /// NameKey binds the title to a resource, so the text follows changes to that resource.
        /// Setting Text afterwards replaces the reference with a fixed string, and the reverse also
        /// holds.
        /// </summary>
        public string NameKey
        {
            get { return _NameKey; }
            set
            {
                _NameKey = value;
                TitleBlock.SetResourceReference(TextBlock.TextProperty, value);
            }
        }

        public String Text
        {
            get { return TitleBlock.Text; }
            set { TitleBlock.Text = value; }
        }
        /// <summary>
        /// Created by the field initializer, so the title block exists before the constructor makes
        /// it the tag's content.
        /// </summary>
        TextBlock TitleBlock = new TextBlock { Padding = new Thickness(0) };
        string _NameKey = string.Empty;

        public HevoThirdTag()
        {

            // The font size tracks the Smallest font resource, and the height is fixed at 19
            // device-independent units.
            TitleBlock.SetResourceReference(FontSizeProperty, FontKeys.Smallest);
            Height = 19;
            Content = TitleBlock;
        }

    }

    public class StarsSkyTabTag : HevoTag
    {
        public StarsSkyTabTag()
        {
        }
    }
    public class HevoBottomTag : HevoThirdTag
    {

        public HevoBottomTag()
        {
        }
    }


    public class StrategyTag : HevoTopTag
    {
        public StrategyTag()
        {
        }
    }
}
