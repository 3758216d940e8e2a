/*
 * Lifecycle and event plumbing. On login, RefreshUI subscribes to quote and position updates,
 * resolves the security and loads default data. On logout it unsubscribes and resets, and in both
 * cases it rebuilds the layout and contract info. The first Loaded event picks the form by width
 * and calls RefreshUI. SizeChanged switches form when the width crosses 662 and auto-hides the
 * stop panel by height. Quote and position notifications are pushed onto the Dispatcher before
 * touching controls. ChangeForm picks one of four layout builders from width and board type.
 */
using Flight.Base;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Privotec.Interface;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader.CustomControls
{
    // 三键下单， 传统下单.
    public partial class CustomTradeBoard : TradeCustomControl, ISecuritySettable, IDiyMenuItemSettable, IThreeKeyBoardCustomBoardSettable, IDiyConfig
    {
        /// <summary>
        /// This method is async void, so callers do not wait for it. Inside, the awaited code
        /// resolution finishes before SubQuote and InitData run, so both see the new CurrentCode.
        /// </summary>
        public override async void RefreshUI(bool traderLogined)
        {
            if (traderLogined)
            {
                QuoteManager.Instance.ReadyDataed += QuoteManger_ReadyDataed;
                DataCenterManger.PositionCenter.PositionUpdatedNotify += OnPositionUpdated;
                await SetCurrentCodeAsync(security);
                SubQuote(CurrentCode);
                InitData();
            }
            else
            {
                // QuoteManager.Instance is null-checked here, and the subscription id is released
                // so logout leaves no quote subscription.
                if (QuoteManager.Instance != null)
                {
                    QuoteManager.Instance.ReadyDataed -= QuoteManger_ReadyDataed;
                    QuoteManager.Instance.QuoteRequestUnSub(_quoteSubId);
                }
                DataCenterManger.PositionCenter.PositionUpdatedNotify -= OnPositionUpdated;
                ResetData();
            }

            // The layout is rebuilt on both login and logout without resizing the container.
            ChangeForm(false);

            // Refreshes or clears contract info depending on whether a trade caller exists.
            UpdateContractInfo();

            // 只是更新遍历内容.
            UpdateUnSupportCover(security);
        }

        /// <summary>
        /// Runs its body only on the first Loaded event. A width of 662 or more starts in
        /// horizontal form. Login state is taken from the trade caller count.
        /// </summary>
        private void OnThreeKeyBoardLoaded(object sender, RoutedEventArgs e)
        {
            if (_isFirstLoad)
                return;

            IsVerticalForm = this.ActualWidth >= FormChangeWidth ? false : true;
            RefreshUI(TradeCallerManager.GetTradeCallersCount() > 0);

            _isFirstLoad = true;
        }

        /// <summary>
        /// Releases the quote subscription and the handlers added in RefreshUI and BindEvents, so
        /// the shared managers stop calling into this control.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (QuoteManager.Instance != null)
            {
                QuoteManager.Instance.ReadyDataed -= QuoteManger_ReadyDataed;
                QuoteManager.Instance.QuoteRequestUnSub(_quoteSubId);
            }
            DataCenterManger.PositionCenter.PositionUpdatedNotify -= OnPositionUpdated;
            Jalsavan.Sdk.NotifyCommands.Instance.TradeSettingsChanged -= OnTradeSettingChanged;
        }

        /// <summary>
        /// Ignored when logged out, when the code is unset or bad, or when the symbol is not the
        /// current instrument. The last case covers the option underlying or TAS future that
        /// SubQuote also subscribes. Otherwise the buy-side price is recomputed on the UI thread,
        /// which fans out through ActualOrderPrice.
        /// </summary>
        private void QuoteManger_ReadyDataed(string symbol, Flight.Quote.QuoteInfo quoteInfo)
        {
            if (Flight.TradeCenter.TradeCallerManager.GetTradeCallersCount() == 0)
                return;

            if (CurrentCode == null || CurrentCode.IsBad || symbol != CurrentCode.InstrumentId)
                return;

            this.Dispatcher.InvokeAsync(() =>
            {
                ActualOrderPrice = GetRealOpenOrderPrice(OrderSide.Buy);
            });
        }

        /// <summary>
        /// Updates for accounts that are not selected are ignored. Otherwise button positions and
        /// position details refresh on the UI thread.
        /// </summary>
        private void OnPositionUpdated(BrokerAccount account, List<PositionInfo> positionInfos)
        {
            if (!_accountControl.GetSelectedAccounts().Contains(account))
                return;

            this.Dispatcher.InvokeAsync(() =>
            {
                UpdateTradeButtonPosition();
                unitContractInfo.UpdatePositionDetail();
            });
        }

        /// <summary>
        /// Every edit of the price box recomputes the buy-side price. The traditional handler bound
        /// to the same event also runs.
        /// </summary>
        private void OnOpenpriceChanged(object sender, TextChangedEventArgs e)
        {
            ActualOrderPrice = GetRealOpenOrderPrice(OrderSide.Buy);
        }

        /// <summary>
        /// A switch is needed when the width is 662 or more while vertical, or below 662 while
        /// horizontal. For example, growing from 600 to 700 in vertical form calls
        /// ChangeForm(IsLoaded), which rebuilds horizontally and sets height 265. If the stop panel
        /// was hidden manually, ChangeForm keeps the vertical form.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            bool switchVertical = this.ActualWidth >= FormChangeWidth && IsVerticalForm;
            bool switchHorizontal = this.ActualWidth < FormChangeWidth && !IsVerticalForm;
            if (switchVertical || switchHorizontal)
            {
                ChangeForm(this.IsLoaded);
            }

            ShowOrHiddenStopInputsAuto();
        }

        /// <summary>
        /// Tab toggles focus between the price and volume boxes and marks the key handled. Tab
        /// pressed anywhere else passes through.
        /// </summary>
        public void PreviewKeyDownHandler(Privotec.Interface.HotkeyEnum hotkeyEnum, object obj, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Tab)
            {
                if (inputPrice.IsFocused || inputVolume.IsFocused)
                {
                    if (inputPrice.IsFocused)
                        inputVolume.Focus();
                    else
                        inputPrice.Focus();

                    e.Handled = true;
                }
            }
        }

        #region 交易逻辑.

        /// <summary>
        /// Maps a changed setting key to the smallest refresh. Default price resets the price text,
        /// and over-price or basic price recomputes the order price. Default lots reloads the
        /// volume, and the stop-valid count and auto-stop keys refresh the stop control. Other keys
        /// are ignored.
        /// </summary>
        private void OnTradeSettingChanged(string key)
        {
            if (key == ConfigureKeys.DefaultOrderPrice)
            {
                this.UpdateInputPrice();
            }
            else if (key == "OverPrice-OverPriceSet" || key == ConfigureKeys.BasicPrice)
            {
                ActualOrderPrice = GetRealOpenOrderPrice(OrderSide.Buy);
            }
            else if (key == "DefaultLots-TypeLots")
            {
                this.UpdateInputVolume();
            }
            else if (key == ConfigureKeys.StopValidCount)
            {
                unitLossProfit?.UpdateValid();
            }
            else if (key == ConfigureKeys.StopAutoWhenOpen || key == ConfigureKeys.AutoStopDefaultStrategy)
            {
                unitLossProfit?.UpdateStopInputValue();
            }
        }

        private void ChangeForm(bool isNeedResize = false)
        {
            // Horizontal form needs both a width of 662 or more and a stop panel not hidden by
            // hand. Otherwise the board goes vertical.
            bool isAutoShow = !_isHiddenStopManually;
            if (this.ActualWidth >= FormChangeWidth && isAutoShow)
            {
                IsVerticalForm = false;
                if (boardType == TradeBoardType.ThreeKeyboard)
                {
                    ChangeFormToHorizontalThreeKey();
                }
                else
                {
                    ChangeFormToHorizontalTraditional();
                }
                // After rebuilding, labels and stop panel visibility are refreshed, because the
                // layout builders only place controls.
                UpdateTraditionalTradeButtonShowMark();
                UpdateStopInputs();

                if (isNeedResize)
                    CustomHelper.SetContainerSize(this, 0, HorizontalTotalHeight);
            }
            else
            {
                IsVerticalForm = true;
                if (boardType == TradeBoardType.ThreeKeyboard)
                {
                    ChangeFormToVerticalThreeKey();
                }
                else
                {
                    ChangeFormToVerticalTraditional();
                }
                UpdateTraditionalTradeButtonShowMark();
                UpdateStopInputs();
                // When resizing, vertical form uses 528 while the stop panel is auto-shown and 259
                // when it was hidden by hand.
                if (isNeedResize)
                {
                    double height = VerticalTotalHeight;
                    if (!isAutoShow)
                        height = VerticalDefaultHeight;
                    CustomHelper.SetContainerSize(this, 0, height);
                }
            }
        }

        /// <summary>
        /// Only acts in vertical form. A height of 408 or less hides a visible stop panel, and a
        /// greater height shows a hidden one unless the user hid it. For example, shrinking from
        /// 500 to 400 hides it and growing back to 450 shows it again.
        /// </summary>
        private void ShowOrHiddenStopInputsAuto()
        {
            bool isAutoShow = !_isHiddenStopManually;
            if (IsVerticalForm && this.ActualHeight <= StopShowHiddenWidth && gridStop.IsVisible)
            {
                ShowOrHiddenStopInputs(false);
            }
            else if (IsVerticalForm && this.ActualHeight > StopShowHiddenWidth && !gridStop.IsVisible && isAutoShow)
            {
                ShowOrHiddenStopInputs(true);
            }
        }
        #endregion
    }
}
