/*
 * Provides two indicators for automatic stop-loss and take-profit on a contract: a marker icon and
 * a panel that shows stop distances. Both start collapsed. UpdateStatus stores an account and
 * contract, then asks StopLossOpenOperate.GetAutoStopSwitch whether auto-stop applies. The check
 * runs again whenever the global trade-settings event reports a change to the StopAutoWhenOpen or
 * AutoStopDefaultStrategy key. Each control subscribes to that singleton event in its constructor
 * and unsubscribes only in Dispose, so an owner that never disposes them leaves them referenced by
 * the event.
 */
using Flight.Base;
using Flight.Sdk;
using Flight.TradeCenter;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 自动止盈止损 图标
    /// </summary>
    class AutoStopIconMarkControl : Border, IDisposable
    {
        /// <summary>
        /// Lets a caller hide the icon whatever the auto-stop switch says. Setting it re-evaluates
        /// visibility at once, and clearing it shows the icon again only if the switch is on.
        /// </summary>
        public bool ForceCollapsed
        {
            get { return _isForceCollapsed; }
            set
            {
                _isForceCollapsed = value;
                SetVisibility();
            }
        }

        BrokerAccount _account;
        Code_F _code;
        /// <summary>
        /// Resource key for the icon fill. It starts as the rise colour key and can be replaced
        /// through SetBackgroundBrushKey.
        /// </summary>
        string _backgroundBrushKey = BrushKeys.DataRise;
        bool _isForceCollapsed;

        readonly HevoIcon _iconMarkBackground;


        public AutoStopIconMarkControl()
        {
            Visibility = Visibility.Collapsed;

            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Top;

            // The fill is not set here; OnIconLoaded applies the current _backgroundBrushKey once
            // the icon has loaded.
            _iconMarkBackground = new HevoIcon("DrawingGroup.TradeAutoStopMark")
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            _iconMarkBackground.SizePattern = IconSizePattern.MiddleBalanceWidth;
            _iconMarkBackground.Width = 16;
            _iconMarkBackground.Height = 14;
            _iconMarkBackground.Loaded += OnIconLoaded;

            TextBlock tbSLTPMark = new TextBlock() { Text = "止", HorizontalAlignment = HorizontalAlignment.Center, FontSize = 9, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, -1, 0, 0) };
            tbSLTPMark.SetForegroundKey(BrushKeys.C5);

            // The icon and the label share one Grid cell, and the label is drawn on top because it
            // is added later.
            Grid grMain = new Grid();
            grMain.Children.Add(_iconMarkBackground);
            grMain.Children.Add(tbSLTPMark);

            this.Child = grMain;

            Ths.Sdk.NotifyCommands.Instance.TradeSettingsChanged += OnTradeSettingsChanged;
        }

        public void UpdateStatus(BrokerAccount account, Code_F code)
        {
            _account = account;
            _code = code;

            SetVisibility();
        }

        /// <summary>
        /// Before the icon loads, only the key is stored and OnIconLoaded applies it later. After
        /// loading, the normal and hover fills are both rebound at once to the same key, so
        /// hovering does not change the colour.
        /// </summary>
        public void SetBackgroundBrushKey(string value)
        {
            _backgroundBrushKey = value;
            if (_iconMarkBackground.IsLoaded)
            {
                _iconMarkBackground.SetResourceReference(HevoIcon.IconFillProperty, _backgroundBrushKey);
                _iconMarkBackground.SetResourceReference(HevoIcon.IconHoverFillProperty, _backgroundBrushKey);
            }
        }

        void OnIconLoaded(object sender, RoutedEventArgs e)
        {
            (sender as HevoIcon).SetResourceReference(HevoIcon.IconFillProperty, _backgroundBrushKey);
            (sender as HevoIcon).SetResourceReference(HevoIcon.IconHoverFillProperty, _backgroundBrushKey);
        }
        void OnTradeSettingsChanged(string obj)
        {
            // Only these two keys trigger a refresh; any other setting change leaves the current
            // visibility as it is.
            if (obj == ConfigureKeys.StopAutoWhenOpen || obj == ConfigureKeys.AutoStopDefaultStrategy)
            {
                SetVisibility();
            }
        }

        void SetVisibility()
        {
            int lose, win;
            // The point counts returned in lose and win are not used here. A false switch or
            // ForceCollapsed alone is enough to hide the icon.
            if (!StopLossOpenOperate.GetAutoStopSwitch(_account, _code, out lose, out win) || _isForceCollapsed)
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }
            this.Visibility = Visibility.Visible;
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// The disposedValue flag makes repeated Dispose calls unsubscribe only once; a call with
        /// false just marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Ths.Sdk.NotifyCommands.Instance.TradeSettingsChanged -= OnTradeSettingsChanged;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Shows the stop distances as price differences for the current contract, laid out side by
    /// side or stacked according to Orientation.
    /// </summary>
    class AutoStopMarkControl : StackPanel, IDisposable
    {
        BrokerAccount _account;
        Code_F _code;

        readonly TextBlock _tbLossPoint;
        readonly TextBlock _tbProfitPoint;
        public AutoStopMarkControl()
        {
            Visibility = Visibility.Collapsed;

            // Placeholder text stays until SetValueVisibility writes real distances.
            _tbLossPoint = new TextBlock() { Text = "止损价差 0" };
            _tbProfitPoint = new TextBlock() { Text = "止盈价差 0", Margin = new Thickness(10, 0, 0, 0) };

            Orientation = Orientation.Horizontal;

            this.Children.Add(_tbLossPoint);
            this.Children.Add(_tbProfitPoint);

            Ths.Sdk.NotifyCommands.Instance.TradeSettingsChanged += OnTradeSettingsChanged;

            // Watches Orientation through a property descriptor so the gap between the two labels
            // moves when the layout changes. The descriptor holds the handler, so Dispose must
            // remove it again.
            DependencyPropertyDescriptor.FromProperty(StackPanel.OrientationProperty, typeof(AutoStopMarkControl))
                .AddValueChanged(this, OnOrientationChanged);
        }

        public void UpdateStatus(BrokerAccount account, Code_F code)
        {
            _account = account;
            _code = code;
            SetValueVisibility();
        }

        void OnOrientationChanged(object sender, EventArgs e)
        {
            // In a horizontal layout the 10-unit gap sits left of the profit label; in a vertical
            // layout it sits above it.
            if (Orientation == Orientation.Horizontal)
            {
                _tbProfitPoint.Margin = new Thickness(10, 0, 0, 0);
            }
            else
            {
                _tbProfitPoint.Margin = new Thickness(0, 10, 0, 0);
            }
        }
        void OnTradeSettingsChanged(string obj)
        {
            if (obj == ConfigureKeys.StopAutoWhenOpen || obj == ConfigureKeys.AutoStopDefaultStrategy)
            {
                SetValueVisibility();
            }
        }

        /// <summary>
        /// A distance is a point count from GetAutoStopSwitch multiplied by the variety's
        /// PriceStep. For example, lose 5 with PriceStep 0.2 shows 1. A label collapses when its
        /// count is zero or less, or when no VarietyInfo exists for the contract.
        /// </summary>
        void SetValueVisibility()
        {
            int lose, win;
            if (!StopLossOpenOperate.GetAutoStopSwitch(_account, _code, out lose, out win))
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }

            VarietyInfo varietyInfo;
            // When the variety code is unknown, varietyInfo stays null, and the checks below then
            // hide the labels.
            QuerySupport.VarietyInfos.TryGetValue(_code.GetVarietyCode(), out varietyInfo);

            // With the DynamicTrack strategy only the loss count is used, shown as a trailing
            // distance, and the profit label is always hidden.
            if (StopLossOpenOperate.GetStopType(SettingManager.Instance.GetValue(ConfigureKeys.AutoStopDefaultStrategy,
                Hevo.Util.EnumExtension.GetDescription(StopOrderType.LimitStopOrder), true)) == StopOrderType.DynamicTrack)
            {
                if (lose > 0 && varietyInfo != null)
                {
                    _tbLossPoint.Visibility = Visibility.Visible;
                    _tbLossPoint.Text = $"动态追踪价差 {lose * varietyInfo.PriceStep}";
                }
                else
                {
                    _tbLossPoint.Visibility = Visibility.Collapsed;
                }

                _tbProfitPoint.Visibility = Visibility.Collapsed;
            }
            else
            {

                // Any other strategy handles the loss and profit labels separately, so one can
                // show while the other is collapsed.
                if (lose > 0 && varietyInfo != null)
                {
                    _tbLossPoint.Visibility = Visibility.Visible;
                    _tbLossPoint.Text = $"止损价差 {lose * varietyInfo.PriceStep}";
                }
                else
                {
                    _tbLossPoint.Visibility = Visibility.Collapsed;
                }

                if (win > 0 && varietyInfo != null)
                {
                    _tbProfitPoint.Visibility = Visibility.Visible;
                    _tbProfitPoint.Text = $"止盈价差 {win * varietyInfo.PriceStep}";
                }
                else
                {
                    _tbProfitPoint.Visibility = Visibility.Collapsed;
                }
            }

            // The panel becomes visible whenever the switch is on, even if both labels have
            // collapsed and it shows nothing.
            this.Visibility = Visibility.Visible;
        }


        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Removes both the settings subscription and the Orientation watcher, and does so only
        /// once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Ths.Sdk.NotifyCommands.Instance.TradeSettingsChanged -= OnTradeSettingsChanged;
                    DependencyPropertyDescriptor.FromProperty(StackPanel.OrientationProperty, typeof(AutoStopMarkControl))
                        .RemoveValueChanged(this, OnOrientationChanged);

                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
