/*
 * Shows the summary after a strategy stops: the message and stop mode, running time, trade count
 * and closed profit. When a position is passed, it also shows the symbol, size and floating
 * profit, and it recomputes that profit on every QuoteManager tick for the symbol. If autoClose is
 * also set, a 1-second timer counts down from 15 and then raises Close(true). Without a position,
 * only an OK button is shown. Close carries true from close-all or the countdown and false from
 * cancel or OK, and the host must call Dispose to stop the timer and unhook the quote event.
 */
using Flight.Base;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter.Strategy;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Ths.Sdk;

namespace Flight.FutureTrader.CustomControls.Strategy
{
    /// <summary>
    /// StrategyStopedPage.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyStopedPage : StackPanel, IDisposable
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why Timer_Elapsed
        /// sends every control update through the Dispatcher.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// The seconds left in the auto-close countdown; each tick takes one off and shows the new
        /// value on the close button.
        /// </summary>
        private int interval = 15;

        private PositionInfo _position;

        private VarietyInfo _variety;

        public StrategyStopedPage()
        {
            InitializeComponent();
        }

        public StrategyStopedPage(string message, string stopStrategyMode, StrategyRunningInfo runningInfo, PositionInfo position, bool autoClose = false)
            : this()
        {
            // Any mode whose text differs from Normal's description adds a gold icon.
            if (stopStrategyMode != StopStrategyMode.Normal.GetDescription())
            {
                var icon = new HevoIcon("DrawingGroup.About", BrushKeys.Gold7, BrushKeys.Gold7)
                {
                    SizePattern = IconSizePattern.Middle
                };

                this.gridIcon.Children.Add(icon);
                this.gridIcon.Visibility = System.Windows.Visibility.Visible;
            }
            this.txtMessage.Text = message;
            if (message.Length > 40)
            {
                this.txtMessage.ToolTip = message;
            }
            if (runningInfo != null)
            {
                // Each part is padded to two digits, so 1h5m9s shows "01:05:09". TimeSpan.Hours
                // excludes whole days, so a 26-hour run shows "02".
                var hour = runningInfo.RunningTime.Hours.ToString().PadLeft(2,'0');
                var minute = runningInfo.RunningTime.Minutes.ToString().PadLeft(2, '0');
                var second = runningInfo.RunningTime.Seconds.ToString().PadLeft(2, '0');
                this.lblRunningTime.Content = string.Format(hour + ":" + minute+":"+ second);
                this.lblTradeCount.Content = runningInfo.TradeCount;
                // The int cast truncates toward zero (12.9 shows 12, -12.9 shows -12), but the
                // colour uses the raw value, so -0.4 shows 0 in the fall colour.
                this.lblProfitAmount.Content = (int)runningInfo.ProfitInfo.CloseProfit;
                this.lblProfitAmount.SetForegroundKey(GetBrushKey(runningInfo.ProfitInfo.CloseProfit));
                this.lblProfitUnit.Content = Math.Round(runningInfo.ProfitInfo.CloseProfitUnit, 2);
                this.lblProfitUnit.SetForegroundKey(GetBrushKey(runningInfo.ProfitInfo.CloseProfitUnit));
            }

            this.lblStopMode.Content = stopStrategyMode;

            if (position != null)
            {
                _position = position;
                this.lblSymbol.Content = position.Symbol;
                this.lblPosition.Content = position.Position;
                this.lblPositionProfit.Content = (int)position.DropIncomeFloat;
                this.lblPositionProfit.SetForegroundKey(GetBrushKey(position.DropIncomeFloat));
                if (autoClose)
                {
                    this.btnClose.Content = string.Format("全部平仓({0}s)", interval);
                    _timer = new Timer(1000);
                    _timer.Elapsed += Timer_Elapsed;
                    _timer.Enabled = true;
                }
                // The variety code found from the symbol looks up the trade and bid units that the
                // profit formula needs; if the lookup misses, TryGetValue leaves _variety null.
                Code_F code_F = new Code_F(_position.Symbol);
                QuerySupport.VarietyInfos.TryGetValue(code_F.GetVarietyCode(), out _variety);
                // This subscription is made only in this branch, which is why Dispose unsubscribes
                // only when _position is set.
                QuoteManager.Instance.ReadyDataed += Instance_ReadyDataed;
            }
            else
            {
                txtCloseProfit.Text = "累计平仓盈亏";
                btnCancel.Visibility = System.Windows.Visibility.Collapsed;
                btnClose.Visibility = System.Windows.Visibility.Collapsed;
                btnOK.Visibility = System.Windows.Visibility.Visible;
            }

            this.Loaded += StrategyStopedPage_Loaded;
        }

        public void VisibleTradeButton()
        {
            this.btnQryTrade.Visibility = System.Windows.Visibility.Visible;
        }

        private void Instance_ReadyDataed(string symbol, QuoteInfo quote)
        {
            if (_position == null || _position.Symbol != symbol)
            {
                return;
            }
            // Example: last 3510, average 3500, position 2, TradeUnit 10, BidUnit 1 gives
            // 10*2*10*1 = 200. A short (EmptySide) position makes it -200, and a zero average
            // price gives 0.
            double profitFloat = _position.OpenAvgPrice == 0 ? 0 : (quote.LastPrice - _position.OpenAvgPrice) * _position.Position * _variety.TradeUnit * _variety.BidUnit;
            if (_position.PosSide == PosSide.EmptySide)
            {
                profitFloat = profitFloat * -1;
            }
            // The UI update is queued on the control's dispatcher, with profitFloat captured by
            // the lambda.
            this.Dispatcher.InvokeAsync(() =>
            {
                this.lblPositionProfit.Content = ((int)profitFloat).ToString();
                this.lblPositionProfit.SetForegroundKey(GetBrushKey(profitFloat));
            });
        }

        /// <summary>
        /// Chooses a colour key by sign only: positive is rise, negative is fall, and exactly zero
        /// is unchanged.
        /// </summary>
        private string GetBrushKey(double price)
        {
            if (price > 0)
            {
                return BrushKeys.DataRise;
            }
            else if (price < 0)
            {
                return BrushKeys.DataFall;
            }
            else
            {
                return BrushKeys.DataUnchanged;
            }
        }

        private void StrategyStopedPage_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth is known only after layout, so the message width is set in Loaded,
            // leaving a 60-pixel margin.
            this.txtMessage.Width = this.ActualWidth - 60;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Starting from 15, the fifteenth tick reaches 0, stops the timer and queues
            // Close(true) after the label update.
            interval--;
            this.Dispatcher.InvokeAsync(() =>
            {
                this.btnClose.Content = string.Format("全部平仓({0}s)", interval);
            });
            if (interval == 0)
            {
                DisposeTimer();
                this.Dispatcher.InvokeAsync(() =>
                {
                    if (Close != null)
                    {
                        Close(true);
                    }
                });
            }
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The countdown stops before Close is raised, so a later tick cannot raise Close a
            // second time after the user has chosen.
            DisposeTimer();
            if (Close != null)
            {
                Close(true);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DisposeTimer();
            if (Close != null)
            {
                Close(false);
            }
        }

        /// <summary>
        /// OK is visible only when no position was given, and in that case no timer was ever
        /// started.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Close != null)
            {
                Close(false);
            }
        }

        private void DisposeTimer()
        {
            // Checking Enabled makes repeated calls harmless: after the first call Enabled is
            // false, so the timer is not disposed again.
            if (_timer != null && _timer.Enabled)
            {
                _timer.Enabled = false;
                _timer.Dispose();
            }
        }

        public event Action<bool> Close;
        public event Action QryTradeInfo;
        public void Dispose()
        {
            DisposeTimer();
            // Unhooks the quote handler only when the constructor hooked it, that is, when a
            // position was given.
            if (_position != null)
            {
                QuoteManager.Instance.ReadyDataed -= Instance_ReadyDataed;
            }
        }

        private void btnQryTrade_Click(object sender, RoutedEventArgs e)
        {
            if (QryTradeInfo != null)
            {
                QryTradeInfo();
            }
        }
    }
}
