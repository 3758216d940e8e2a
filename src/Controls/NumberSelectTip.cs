using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flight.Sdk;
using Hevo.UI.Controls;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// Strip of preset lots under a lots box: multiples of the contract's default lots and, unless
    /// OnlyShowNumPopup, shares of the maximum lots ("50%"). Clicking a preset passes its text to
    /// NumberChanged.
    /// </summary>
    public class NumberSelectTip : Widget
    {
        /// <summary>Multiples of the default lots offered as presets.</summary>
        private static readonly int[] LotMultiples = { 1, 2, 3, 5, 10 };

        /// <summary>Shares of the maximum lots offered as presets.</summary>
        private static readonly int[] Percents = { 25, 50, 75, 100 };

        public event Action<string> NumberChanged;

        private readonly Grid _mainGrid = new Grid();
        private readonly HevoIconConst _path = new HevoIconConst("DrawingGroup.TradingLayoutBorder") { Stretch = System.Windows.Media.Stretch.Fill, SizePattern = IconSizePattern.Size12 };
        private readonly WrapPanel _panel = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        private Thickness? _independentMargin;
        private bool _onlyShowNumPopup;

        public NumberSelectTip()
        {
            _mainGrid.Children.Add(_path);
            _mainGrid.Children.Add(_panel);
            Content = _mainGrid;
            RefreshControl();
        }

        /// <summary>The contract whose default lots the presets are multiples of.</summary>
        public Code_F CurrentCode { get; set; } = Code_F._badValue;

        /// <summary>Whether the bubble outline is drawn behind the presets.</summary>
        public bool IsShowPath
        {
            get { return _path.Visibility == Visibility.Visible; }
            set { _path.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public double NumberSelectTipButtonWidth { get; set; } = 40;

        public double NumberSelectTipButtonHeight { get; set; } = 24;

        /// <summary>Only lots presets, no percentages.</summary>
        public bool OnlyShowNumPopup
        {
            get { return _onlyShowNumPopup; }
            set
            {
                _onlyShowNumPopup = value;
                RefreshControl();
            }
        }

        /// <summary>Shows each preset as a separate bordered button, spaced by the margin.</summary>
        public void SetIndependentButtonType(Thickness margin)
        {
            _independentMargin = margin;
            RefreshControl();
        }

        /// <summary>Rebuilds the presets from the current default lots.</summary>
        public void RefreshControl()
        {
            _panel.Children.Clear();

            int baseLots = int.TryParse(SettingManager.Instance.GetLotsByVariety(CurrentCode.IsBad ? string.Empty : CurrentCode.GetVarietyCode()), out int lots) && lots > 0 ? lots : 1;
            foreach (int multiple in LotMultiples)
            {
                AddPreset((baseLots * multiple).ToString());
            }
            if (!_onlyShowNumPopup)
            {
                foreach (int percent in Percents)
                {
                    AddPreset(percent + "%");
                }
            }
        }

        private void AddPreset(string text)
        {
            var label = new Label
            {
                Content = text,
                Width = NumberSelectTipButtonWidth,
                Height = NumberSelectTipButtonHeight,
                Padding = new Thickness(0),
                Margin = _independentMargin ?? new Thickness(5, 3, 0, 0),
                BorderThickness = new Thickness(_independentMargin.HasValue ? 1 : 0),
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Cursor = Cursors.Hand,
            };
            label.SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);
            label.SetForegroundKey(BrushKeys.C1);
            label.SetResourceReference(Control.BackgroundProperty, BrushKeys.F1);
            label.MouseEnter += (s, e) => label.SetResourceReference(Control.BackgroundProperty, BrushKeys.T1);
            label.MouseLeave += (s, e) => label.SetResourceReference(Control.BackgroundProperty, BrushKeys.F1);
            label.MouseDown += OnPresetMouseDown;
            _panel.Children.Add(label);
        }

        private void OnPresetMouseDown(object sender, MouseButtonEventArgs e)
        {
            NumberChanged?.Invoke((sender as Label).Content as string);
        }
    }
}
