/*
 * Shows an order-book board for the current main contract and lets the user switch between a
 * one-gear and a five-gear layout. Both boards share one grid cell, and only the board matching
 * MarketGear is visible. That gear choice is stored per broker account in the personal
 * configuration. Setting QuoteCurrentCode cancels the previous quote subscription, requests a new
 * one and clears both boards. Quote callbacks whose instrument matches the current code are sent
 * to the UI thread, where they update only the visible board. The widget listens for quote pushes
 * only while it is visible. ManualDispose detaches the global event handlers and cancels the
 * subscription.
 */
using Flight.FutureTrader.Controls;
using Privotec.UI;
using Privotec.UI.Controls;
using Privotec.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Ths.Sdk;
using Flight.Sdk;
using Flight.Base;
using Flight.Quote;
using Flight.TradeCenter;
using Privotec.Util;
using Flight.Sdk.Base;
using Privotec.Interface;

namespace Flight.FutureTrader.Controls
{
    internal class QuoteBoardWidget : Widget, IManualDispose
    {

        /// <summary>
        /// Zero means no quote request has been made yet, and UnSubQuote skips cancelling in that
        /// case.
        /// </summary>
        private int marketRequestID = 0;
        /// <summary>
        /// A delegate created once in the constructor and reused by every Dispatcher.BeginInvoke
        /// call.
        /// </summary>
        private Action<QuoteInfo> UpdateAction;
        private MarketGear? _marketGear;
        /// <summary>
        /// 档位大小
        /// </summary>
        private MarketGear MarketGear
        {
            get
            {
                // Reads the stored setting once and caches it. Only a stored value equal to "five"
                // selects the five-gear layout; any other value selects one gear.
                if (_marketGear == null)
                {
                    bool isFiveGear = PersonConfigManage.Instance.GetValue(TradeCallerManager.Main.AdapterCfg.BrokerAccount, "MarketGear").Equals(MarketGear.five.ToString());
                    _marketGear = isFiveGear ? MarketGear.five : MarketGear.one;
                }
                return _marketGear.Value;
            }
            set
            {
                // Skips the configuration write when the gear is unchanged.
                if (_marketGear == value)
                {
                    return;
                }
                _marketGear = value;
                PersonConfigManage.Instance.SetValue(TradeCallerManager.Main.AdapterCfg.BrokerAccount, "MarketGear", value.ToString());
            }
        }

        /// <summary>
        /// 单档盘口
        /// </summary>
        private CodeHQBoard HqBoardOne = new CodeHQBoard(MarketGear.one) { VerticalAlignment = VerticalAlignment.Stretch, };

        /// <summary>
        /// 五档盘口
        /// </summary>
        private CodeHQBoard HqBoardFive = new CodeHQBoard(MarketGear.five) { VerticalAlignment = VerticalAlignment.Stretch, Visibility = Visibility.Hidden };

        private Grid MainGrid = new Grid();
        private DockPanel headPanel = new DockPanel() { LastChildFill = false, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
        private TextBlock lblTitle = new TextBlock()
        {
            Padding = new Thickness(7, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 180,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };


        private FlightTransparentButton btnLayout = new FlightTransparentButton() { Margin = new Thickness(0, 0, 2, 0), Padding = new Thickness(0, 0, 3, 0) };

        /// <summary>
        /// Starts as the bad value, so the first valid code assigned counts as a change and
        /// triggers a subscription.
        /// </summary>
        private Code_F _currentCode = Code_F._badValue;

        public QuoteBoardWidget()
        {
            var title = "盘口信息";
            Code_F code = UserManger.Current.MainCode;
            // The contract name is added to the title only when a main code exists and its variety
            // is known.
            if (!code.IsBad && QuerySupport.VarietyInfos.ContainsKey(code.GetVarietyCode()))
            {
                title = $"盘口信息[{code.GetChineseName()}]";
            }

            this.Content = this.MainGrid;

            // Row 0 is the 24-pixel header. Row 1 holds both boards stacked in the same cell, and
            // visibility decides which one shows.
            MainGrid.AddRows(new GridLength(24, GridUnitType.Pixel), new GridLength(1, GridUnitType.Star));
            var headBorder = new Border() { BorderThickness = new Thickness(0, 0, 0, 1) };
            headBorder.SetBorderBrushKey(BrushKeys.L1);
            headBorder.Child = headPanel;
            headPanel.SetBackgroundKey(BrushKeys.F1);

            lblTitle.Text = title;
            lblTitle.SetForegroundKey(BrushKeys.C1);
            headPanel.AddChildFLight(lblTitle, Dock.Left);

            var img = new PrivotecIcon("DrawingGroup.BordChange") { Width = 16 };
            btnLayout.Content = img;
            btnLayout.Click += BtnLayout_Click;

            headPanel.AddChildFLight(btnLayout, Dock.Right);
            MainGrid.AddChildFLight(headBorder, 0);

            MainGrid.AddChildFLight(HqBoardOne, 0, 1);
            MainGrid.AddChildFLight(HqBoardFive, 0, 1);

            // These handlers are registered on shared global objects, and ManualDispose removes
            // them.
            NotifyCommands.Instance.MainCodeChanged += MainCodeChanged;
            ConsoleEvents.ChangeHotKeyExplain += UpdateHotKeytoText;

            this.IsVisibleChanged += OnModuleVisibleChanged;
            this.Loaded += QuoteBoardWidget_Loaded;

            UpdateAction = new Action<QuoteInfo>(OnUpdateQuoteByUI);
            NotifyCommands.Instance.TradeShortCut += SwitchLayoutForShortCuts;
        }

        private void MainCodeChanged(MainCodeArgs mainCodeArgs)
        {
            lblTitle.Text = string.Format("盘口信息[{0}]", mainCodeArgs.newCode.GetChineseName());
            this.QuoteCurrentCode = (Code_F)mainCodeArgs.newCode;
        }

        private void UpdateHotKeytoText(HotkeyEnum hotkeyEnum)
        {
            if (hotkeyEnum == HotkeyEnum.QuoteBoardLayout)
            {
                UpdateToolTipWhenHotKeyChange();
            }
        }

        private void UpdateToolTipWhenHotKeyChange()
        {
            // Looks up the enabled global hotkey bound to the layout switch. When none is found or
            // it is set to "无", the tooltip has no key suffix.
            string switchHotKey = HotKeyManager.HotKeyGlobalValueList.Where(a => a.GlobalEnable).SingleOrDefault(a => a.GlobalHotkeyEnum == HotkeyEnum.QuoteBoardLayout)?.GlobalHotKeyValue;
            if (string.IsNullOrEmpty(switchHotKey) || switchHotKey == "无")
            {
                // The tooltip names the layout the button will switch to, which is the opposite of
                // the current gear.
                if (MarketGear == MarketGear.five)
                {
                    btnLayout.ToolTip = $"切换普通盘口";
                }
                else
                {
                    btnLayout.ToolTip = $"切换五档盘口";
                }
            }
            else
            {
                if (MarketGear == MarketGear.five)
                {
                    btnLayout.ToolTip = $"切换普通盘口" + switchHotKey;
                }
                else
                {
                    btnLayout.ToolTip = $"切换五档盘口" + switchHotKey;
                }
            }
        }

        /// <summary> 更新盘口内容 </summary>
        private void OnUpdateQuoteByUI(QuoteInfo data)
        {
            // Only the visible board is updated. The hidden one is refreshed from the cached quote
            // when the layout switches.
            if (this.MarketGear == MarketGear.one)
            {
                HqBoardOne.UpdateBoard(data);
            }
            else
            {
                HqBoardFive.UpdateBoard(data);
            }
        }

        private void OnModuleVisibleChanged(object obj, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Quote pushes are received only while the widget is shown. On showing, the board
                // is filled from the cached quote if one exists, and cleared otherwise.
                QuoteManager.Instance.ReadyDataed += OnDepthMarketEventHandler;
                if (!UserManger.Current.MainCode.IsBad)
                {
                    this.QuoteCurrentCode = UserManger.Current.MainCode;
                    if (QuoteManager.Instance.GetQuoteInfo(UserManger.Current.MainCode.InstrumentId, out QuoteInfo depthMarket))
                    {
                        OnUpdateQuoteByUI(depthMarket);
                    }
                    else
                    {
                        ResetBoard();
                    }
                }
            }
            else
            {
                QuoteManager.Instance.ReadyDataed -= OnDepthMarketEventHandler;
            }
        }

        private void QuoteBoardWidget_Loaded(object sender, RoutedEventArgs e)
        {
            if (!UserManger.Current.MainCode.IsBad)
            {
                this.QuoteCurrentCode = UserManger.Current.MainCode;
            }

            // Applies the stored gear once loaded, since HqBoardFive starts hidden whatever the
            // stored value.
            if (MarketGear == MarketGear.five)
            {
                HqBoardOne.Visibility = Visibility.Hidden;
                HqBoardFive.Visibility = Visibility.Visible;
            }
            else
            {
                HqBoardOne.Visibility = Visibility.Visible;
                HqBoardFive.Visibility = Visibility.Hidden;
            }
            UpdateToolTipWhenHotKeyChange();
        }

        private void SwitchLayoutForShortCuts(HotkeyEnum cutType)
        {
            // Only a visible widget reacts to the layout shortcut.
            if (this.IsVisible)
            {
                if (cutType == HotkeyEnum.QuoteBoardLayout)
                {
                    // The null sender tells BtnLayout_Click that the switch came from the
                    // shortcut.
                    BtnLayout_Click(null, null);
                }
            }

        }

        /// <summary> 盘口样式切换 </summary>
        private void BtnLayout_Click(object sender, RoutedEventArgs e)
        {
            // Assigning MarketGear here also writes the new choice to the configuration.
            if (MarketGear == MarketGear.one)
            {
                MarketGear = MarketGear.five;
                HqBoardOne.Visibility = Visibility.Hidden;
                HqBoardFive.Visibility = Visibility.Visible;
                // The reported input type depends on the sender: null gives FKeyInput.TAB and a
                // real click gives KeyboardControlCombinationHotKey.
                CbasCenter.SendCbas((int)CbasEvent.ChangeQuoteToFiveGridForHomePage, sender == null ? FKeyInput.TAB : FKeyInput.KeyboardControlCombinationHotKey, FMouseInput.Null, "切换五档盘口", "盘口");
            }
            else
            {
                MarketGear = MarketGear.one;
                HqBoardOne.Visibility = Visibility.Visible;
                HqBoardFive.Visibility = Visibility.Hidden;
                CbasCenter.SendCbas((int)CbasEvent.ChangeQuoteToNormalGridForHomePage, sender == null ? FKeyInput.TAB : FKeyInput.KeyboardControlCombinationHotKey, FMouseInput.Null, "切换普通盘口", "盘口");
            }
            UpdateToolTipWhenHotKeyChange();
            // Repaints the newly shown board from the cached quote, or clears it when there is no
            // cached quote.
            if (QuoteManager.Instance.GetQuoteInfo(UserManger.Current.MainCode.InstrumentId, out QuoteInfo depthMarket))
            {
                OnUpdateQuoteByUI(depthMarket);
            }
            else
            {
                ResetBoard();
            }
        }

        /// <summary> 行情 </summary>
        private void OnDepthMarketEventHandler(string InstrumentID, QuoteInfo dic)
        {
            // The subscription may also include an option's underlying or a TAS contract's base
            // contract. Pushes for those instruments are dropped here.
            if (InstrumentID != QuoteCurrentCode.InstrumentId)
            {
                return;
            }

            // Quote callbacks may arrive off the UI thread, so the board update is queued on the
            // dispatcher.
            Dispatcher.BeginInvoke(UpdateAction, dic);
        }

        /// <summary> 当前更新行情的合约 </summary>
        public Code_F QuoteCurrentCode
        {
            get { return _currentCode; }
            set
            {
                // Assigning an equal code does nothing, so there is no resubscription and the
                // boards are not cleared.
                if (!_currentCode.Equals(value))
                {
                    if (!value.IsBad)
                    {
                        string varietyCode = value.GetVarietyCode();
                        if (QuerySupport.VarietyInfos.ContainsKey(varietyCode))
                        {
                            var vInfo = QuerySupport.VarietyInfos[varietyCode];
                            // Both boards take the decimal format for the variety's price step. An
                            // unknown variety keeps the previous format and logs an error.
                            HqBoardOne.PriceFormat = GetFormat(vInfo.PriceStep);
                            HqBoardFive.PriceFormat = GetFormat(vInfo.PriceStep);
                        }
                        else
                        {
                            LogHelper.Trade.LogError("Variety Not Found：" + value.InstrumentId);
                        }
                    }

                    // A bad code is still stored and passed to Subscribe, which cancels the old
                    // request and clears the boards but makes no new request.
                    _currentCode = value;
                    Subscribe(_currentCode);
                }
            }
        }

        /// <summary> 订阅行情 </summary>
        private void Subscribe(Code_F code)
        {
            // The old request is cancelled before the new one is made. Both boards are then
            // cleared so no values from the previous contract remain.
            UnSubQuote();
            RequestData(code);
            HqBoardOne.ResetBoard();
            HqBoardFive.ResetBoard();
        }

        /// <summary> 取消订阅 </summary>
        private void UnSubQuote()
        {
            if (this.marketRequestID > 0)
            {
                QuoteManager.Instance.QuoteRequestUnSub(this.marketRequestID);
            }
        }

        /// <summary> 订阅行情 </summary>
        private void RequestData(Code_F code)
        {
            if (code.IsBad)
            {
                return;
            }
            // The request ID is taken from QuoteManager.InstanceID and kept for the later
            // cancellation.
            this.marketRequestID = QuoteManager.Instance.InstanceID;
            List<Code_F> instrumentIDs = new List<Code_F> { code };
            // Options also subscribe to their target contract. TAS codes also subscribe to the
            // contract whose display code is the same with "TAS" removed.
            if (code.ProductClass == ProductClass.Options)
            {
                instrumentIDs.Add(code.TargetContract);
            }

            if (code.IsTAS())
            {
                instrumentIDs.Add((Code_F)code.DisplayCode.Replace("TAS", ""));
            }
            QuoteManager.Instance.QuoteRequestSub(marketRequestID, instrumentIDs, OnDepthMarketEventHandler);
        }

        /// <summary> 获取 Format </summary>
        private static string GetFormat(double priceStep)
        {
            // Picks the number of decimals from the price step, and the lower bounds are strict.
            // For example, 5 gives "f0", 0.2 gives "f1", 0.02 gives "f2", and exactly 0.1 gives
            // "f2".
            if (priceStep >= 1)
            {
                return "f0";
            }
            else if (priceStep > 0.1)
            {
                return "f1";
            }
            else if (priceStep > 0.01)
            {
                return "f2";
            }
            else if (priceStep > 0.001)
            {
                return "f3";
            }
            return "f4";
        }

        /// <summary> 重置 </summary>
        private void ResetBoard()
        {
            // Clears only the board for the current gear.
            if (this.MarketGear == MarketGear.one)
            {
                HqBoardOne.ResetBoard();
            }
            else
            {
                this.HqBoardFive.ResetBoard();
            }
        }

        public void ManualDispose()
        {
            QuoteManager.Instance.ReadyDataed -= OnDepthMarketEventHandler;
            ConsoleEvents.ChangeHotKeyExplain -= UpdateHotKeytoText;
            NotifyCommands.Instance.MainCodeChanged -= MainCodeChanged;
            NotifyCommands.Instance.TradeShortCut -= SwitchLayoutForShortCuts;
            // The handlers on the widget itself, IsVisibleChanged and Loaded, are not detached
            // here.
            UnSubQuote();
        }


    }

}
