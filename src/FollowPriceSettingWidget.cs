/*
 * Builds a settings page for automatic price chasing and keeps its three inputs in step with
 * SettingManager. The constructor reads the stored values into a spin box and two combo boxes,
 * then lays these out in four auto-sized grid rows with an explanatory text at the bottom. Changes
 * to the spin box are written back as its value changes. A value that is not a positive integer is
 * reset to 1 when focus leaves the box. Refresh rereads all three stored values into the controls.
 */
using System.Collections.Generic;
using Flight.FutureTrader;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Privotec.UI;
using Privotec.UI.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using Flight.FutureTrader.SettingPage;

namespace Flight.FutureTrader
{
    class FollowPriceSettingWidget : Widget, ISettingPage
    {
        private Grid gridMain = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(24, 24, 0, 0) };
        private DockPanel panelTop = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Stretch, LastChildFill = false };
        private TextBlock txtTopLeft = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, MinHeight = 20, MinWidth = 100, Margin = new Thickness(0, 0, 6, 0) };
        /// <summary>
        /// Spin box for the number of seconds without a fill before chasing starts; an empty stored
        /// value shows as 3, and the focus handler below turns zero, negative or non-numeric input
        /// into 1.
        /// </summary>
        private FlightNumberTextBoxSpin txtFollowTriggerSecond = new FlightNumberTextBoxSpin(1000, 0) { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Height = 24, Width = 50, Margin = new Thickness(0, 0, 2, 0) };
        private TextBlock txtTopRight = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, MinHeight = 20, MinWidth = 90, Margin = new Thickness(6, 0, 0, 0) };
        private DockPanel panelMiddle = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Stretch, Margin = new System.Windows.Thickness(0, 16, 0, 16) };
        private TextBlock txtMiddle = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, MinHeight = 20, MinWidth = 60 };
        private ComboBox comboMiddle = new ComboBox() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, MinHeight = 24, Width = 160 };
        private DockPanel panelBottom = new DockPanel() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Stretch };
        private TextBlock txtBottomLeft = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, MinHeight = 20, MinWidth = 60 };
        private ComboBox comboBottom = new ComboBox() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, MinHeight = 24, Width = 160 };
        private TextBlock txtBottomRight = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, MinHeight = 20, MinWidth = 80, Margin = new Thickness(6, 0, 0, 0) };
        private TextBlock txtIntro = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Stretch, TextWrapping = TextWrapping.WrapWithOverflow, Width = 430 };


        public FollowPriceSettingWidget()
        {
            // The widget takes the application's resource dictionary before any key-based font or
            // brush is applied in InitGrid.
            this.Resources = Application.Current.Resources;
            // The combo boxes must be set up first, because InitiComboBox may replace the
            // comboMiddle and comboBottom fields with the instances returned by SettingHelpers,
            // and InitGrid adds whatever those fields hold to the panels.
            InitiComboBox();
            InitGrid();
            this.Content = gridMain;
        }

        private void InitGrid()
        {
            this.SetFontSizeKey(FontKeys.Small);
            this.SetBackgroundKey(BrushKeys.F1);
            // One Auto row each for the trigger line, the chase-price line, the stop line and the
            // intro text; the second numeric argument of the AddChildFLight calls below steps
            // through rows 0 to 3.
            gridMain.AddRows(GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto);

            txtTopLeft.Text = "自动连续追价触发条件";
            txtTopRight.Text = "秒没成交";
            txtTopLeft.SetForegroundKey(BrushKeys.DataUnchanged);
            txtTopRight.SetForegroundKey(BrushKeys.DataUnchanged);
            // All three children dock left in order, so the labels read as one sentence around the
            // spin box; panelTop sets LastChildFill to false, so the trailing label keeps its own
            // width.
            panelTop.AddChildFLight(txtTopLeft, Dock.Left);
            panelTop.AddChildFLight(txtFollowTriggerSecond, Dock.Left);
            panelTop.AddChildFLight(txtTopRight, Dock.Left);
            gridMain.AddChildFLight(panelTop, 0, 0, 1, 1);

            txtMiddle.Text = "追价价格";
            txtMiddle.SetForegroundKey(BrushKeys.DataUnchanged);
            comboMiddle.SetBackgroundKey(BrushKeys.F1);
            panelMiddle.AddChildFLight(txtMiddle, Dock.Left);
            panelMiddle.AddChildFLight(comboMiddle, Dock.Left);
            gridMain.AddChildFLight(panelMiddle, 0, 1, 1, 1);


            txtBottomLeft.Text = "追价终止";
            txtBottomLeft.SetForegroundKey(BrushKeys.DataUnchanged);
            txtBottomRight.Text = "报价价位";
            txtBottomRight.SetForegroundKey(BrushKeys.DataUnchanged);
            comboBottom.SetBackgroundKey(BrushKeys.F1);
            panelBottom.AddChildFLight(txtBottomLeft, Dock.Left);
            panelBottom.AddChildFLight(comboBottom, Dock.Left);
            panelBottom.AddChildFLight(txtBottomRight, Dock.Left);
            gridMain.AddChildFLight(panelBottom, 0, 2, 1, 1);

            // The intro is built from Runs separated by LineBreaks, so the heading and each
            // numbered rule start on a new line and wrap within the 430-wide block.
            txtIntro.Inlines.Add(new Run() { Text = "设置说明：" });
            txtIntro.Inlines.Add(new LineBreak());
            txtIntro.Inlines.Add(new Run() { Text = "1、追价，是指在单子没有及时成交的情况下，撤掉委托，以有利于成交的价格为委托价，重新发出委托；" });
            txtIntro.Inlines.Add(new LineBreak());
            txtIntro.Inlines.Add(new Run() { Text = "2、追价价格设置为“阶梯追价”时，在对价基础上，第一次超1个，第二次超2个，以后每次都超3个价位；" });
            txtIntro.Inlines.Add(new LineBreak());
            txtIntro.Inlines.Add(new Run() { Text = "3、追价终止中的数字表示追价下单价格偏离首次下单价格超过多少个价位即停止追价（追价价格为市价时不接受此项控制）" });
            txtIntro.Margin = new Thickness(0, 20, 0, 0);
            txtIntro.SetFontSizeKey(FontKeys.Smaller);
            txtIntro.SetForegroundKey(BrushKeys.Gray7);
            gridMain.AddChildFLight(txtIntro, 0, 3, 1, 1);
        }

        private void InitiComboBox()
        {
            txtFollowTriggerSecond.IsShowPopup = false;
            var value = SettingManager.Instance.GetValue(SettingPageKeys.FollowPriceTriggeringConditions, "true", true);
            // An empty or missing stored value falls back to 3, so a fresh install shows "3"
            // rather than a blank box.
            var text = string.IsNullOrEmpty(value) ? 3.ToString() : value;
            // Text is set before the handlers below are attached, so loading the stored value
            // cannot run NumberChangeHandle and write it back.
            txtFollowTriggerSecond.Text = text;
            txtFollowTriggerSecond.ValueChanged += NumberChangeHandle;
            txtFollowTriggerSecond.LostKeyboardFocus += OnFollowTriggerSecondsLostKeyBoardFocus;
            txtFollowTriggerSecond.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableIntValidateRule("追价条件"));

            var middleCombo = new List<string> { "阶梯追价", "市价" };
            // The returned box replaces the field, so InitGrid and RefreshCombox work on that
            // instance; index 0 ("阶梯追价") is passed as the default choice.
            comboMiddle = SettingHelpers.CreateSettingComboBox(comboMiddle, middleCombo, SettingPageKeys.FollowingPrice, "追价_追价价格", 0, true);

            var bottomCombo = new List<string> { "不终止" };
            // Adds "1" through "10" after the no-stop entry, giving 11 items where index 0 means
            // chasing never stops and index n stops after n price steps.
            for (int i = 1; i < 11; i++)
            {
                bottomCombo.Add(i.ToString());
            }
            comboBottom = SettingHelpers.CreateSettingComboBox(comboBottom, bottomCombo, SettingPageKeys.StopFollowPriceStep, "追价_追价终止", 0, true);
        }

        private void RefreshCombox(string key, ComboBox comboBox)
        {        
            comboBox.Tag = key;         
            var value = SettingManager.Instance.GetValue(key, "true", true);
            // A stored value selects the matching string item; only an empty value falls back to
            // the first item, such as the no-stop entry of comboBottom.
            if (!string.IsNullOrEmpty(value))
            {
                comboBox.SelectedItem = value;
                return;
            }

            comboBox.SelectedIndex = 0;
        }

        private void NumberChangeHandle(int iText)
        {
            // The int argument is ignored; the box's current text is what gets saved, and empty
            // text leaves the stored value unchanged.
            if (!string.IsNullOrEmpty(txtFollowTriggerSecond.Text))
            {
                SettingManager.Instance.SetValue(SettingPageKeys.FollowPriceTriggeringConditions, txtFollowTriggerSecond.Text);
            }
        }

        public void Refresh()
        {
            //刷新追价触发条件秒数
            var value = SettingManager.Instance.GetValue(SettingPageKeys.FollowPriceTriggeringConditions, "true", true);
            var text = string.IsNullOrEmpty(value) ? 3.ToString() : value;
            // Unlike construction, the ValueChanged handler is already attached at this point.
            txtFollowTriggerSecond.Text = text;

            //刷新追价价格下拉框
            RefreshCombox(SettingPageKeys.FollowingPrice, comboMiddle);
           
            //刷新追价终止下拉框
            RefreshCombox(SettingPageKeys.StopFollowPriceStep, comboBottom);
        }

        private void OnFollowTriggerSecondsLostKeyBoardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            // A sender that is not a TextBox is left alone.
            if (textBox == null) return;
            var txtContent = textBox.Text;
            int triggeringSeconds;
            // Only a positive integer is kept: "5" stays, while "0", "-2", "" or "abc" all become
            // "1".
            if (int.TryParse(txtContent, out triggeringSeconds))
            {
                if (triggeringSeconds>0)
                {
                    return;
                }
            }

            textBox.Text = "1";
        }
    }
}
