/*
 * Confirmation dialog for a stop-profit or stop-loss order. The constructor parses the order's
 * symbol, looks up its variety info and finds the open position on the side the order would close.
 * It does not call InitView or LoadData, so a derived window has to call them, and txtTriggerPrice
 * and txtTriggerVol stay null until InitView runs. InitView builds the layout and binds the
 * trigger price and volume boxes back into _stopOrderInfo through their ValueChanged handlers and
 * per-field validation rules. LoadData subscribes quotes under marketRequestID, and the Closed
 * handler releases that subscription. CheckData is the final gate and ends with a check against
 * the latest quote.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk.Condition;
using Flight.TradeCenter.DataCenter;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ths.Sdk;
using FlightBase = Flight.Base;
using FlightTextBoxWithUpDown = Hevo.CompositeControl.FlightTextBoxWithUpDown;
using TradeWindow = Hevo.CompositeControl.TradeWindow;
using TextBox = System.Windows.Controls.TextBox;
using Button = System.Windows.Controls.Button;

namespace Flight.FutureTrader
{
    public class ConfirmStopBaseWin : TradeWindow
    {
        /// <summary>
        /// Holds a placeholder value until the constructor replaces it with the code parsed from
        /// the order's symbol.
        /// </summary>
        protected Code_F code = Code_F._badValue;

        protected StopOrderInfo _stopOrderInfo;
        /// <summary>
        /// Stays null when no matching position is held; both validation rules then skip their
        /// position-based checks and return ok.
        /// </summary>
        protected PositionInfo _position;

        /// <summary>
        /// Set in LoadData and passed back to QuoteRequestUnSub when the window closes, so
        /// subscribe and unsubscribe use the same id.
        /// </summary>
        protected int marketRequestID;

        /// <summary>
        /// Left null by TryGetValue when the variety code is not in QuerySupport.VarietyInfos.
        /// </summary>
        protected FlightBase.VarietyInfo CurrentVariety;

        protected FlightSystemButton btnClose = new FlightSystemButton
        {
            ButtonType = FlightSystemButtonType.Close
        };

        /// <summary>
        /// This class attaches no Click handler to this button; it is only placed in column 2 of
        /// the bottom grid by InitView.
        /// </summary>
        protected ConfirmButton btnConfirm = new ConfirmButton()
        {
            IsDefault = false,
            Content = "确定",
            Width = 60,
            Height = 26,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        protected DockPanel dock = new DockPanel() { LastChildFill = true };
        protected Grid gridContent = new Grid();
        protected TextBlock tbTitle = new TextBlock
        {
            Margin = new Thickness(8, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        };
        /// <summary>
        /// InitView puts this panel in row 0 of gridContent but adds nothing to it.
        /// </summary>
        protected StackPanel dockPanel1 = new StackPanel()
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(20, 0, 0, 0)
        };

        protected FlightDoubleOnlyTextBoxSpin txtTriggerPrice;

        protected FlightNumberTextBoxSpin txtTriggerVol;

        protected CheckBox checkBox;
        /// <summary>
        /// The shared order object is stored and later mutated by the value-changed handlers, so
        /// edits in the dialog write straight into the caller's StopOrderInfo.
        /// </summary>
        public ConfirmStopBaseWin(Window parentWin, StopOrderInfo stopOrderInfo)
            : base(false)
        {
            _stopOrderInfo = stopOrderInfo;
            code = new Code_F(_stopOrderInfo.Symbol);
            QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out CurrentVariety);
            var posSide = _stopOrderInfo.OrderSide == OrderSide.Buy ? PosSide.Short : PosSide.Long;//方向为买，平仓单为空
            // Find returns null when there is no position on that side, which leaves _position
            // null.
            _position = DataCenterManger.PositionCenter.Get().Find(x => x.Symbol == _stopOrderInfo.Symbol && x.PosSide == posSide);
            HideCaptionBar();
            Owner = parentWin;
            Height = 180;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            EnableDragging();
            // Hooked here so the quote subscription is released however the window is closed,
            // including through BtnClose_Click.
            this.Closed += ConfirmAddStopWin_Closed;
        }

        /// <summary>
        /// Ignores the passed value and reparses the box text; on a parse failure TryParse yields
        /// 0, so TriggerPx becomes 0.
        /// </summary>
        protected void TxtTriggerPrice_ValueChanged(double obj)
        {
            var text = txtTriggerPrice.Text;
            double num;
            double.TryParse(text, out num);
            _stopOrderInfo.TriggerPx = num;
        }

        /// <summary>
        /// Same pattern as the price handler: unparsable text stores a Volume of 0.
        /// </summary>
        protected void TxtTriggerVol_ValueChanged(int obj)
        {
            var text = txtTriggerVol.Text;
            int num;
            int.TryParse(text, out num);
            _stopOrderInfo.Volume = num;
        }
        

        /// <summary>
        /// Runs the checks in order and stops at the first failure after showing its tip: price
        /// parses, volume parses and is nonzero, variety is known, price is a whole multiple of the
        /// step, and the stored trigger is not already met.
        /// </summary>
        protected bool CheckData()
        {
            double doubleTriggerPrice;
            if (!FlightBase.Extension.ValidAsDouble(txtTriggerPrice.Text, out doubleTriggerPrice))
            {
                MessageShow.ShowTip("触发价格错误", this);
                return false;
            }
            // Despite its name this variable is an int holding the lot count.
            int doubleTriggerVolume;
            if (!int.TryParse(txtTriggerVol.Text, out doubleTriggerVolume))
            {
                MessageShow.ShowTip("手数输入错误", this);
                return false;
            }
            if (doubleTriggerVolume == 0)
            {
                MessageShow.ShowTip("手数不可为0", this);
                return false;
            }
            FlightBase.VarietyInfo VarietyInfo;

           
            if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out VarietyInfo))
            {
                MessageShow.ShowTip("止盈止损不支持的合约：" + _stopOrderInfo.Symbol);
                return false;
            }
            // Both operands are converted to decimal so the remainder is exact; for example,
            // 3501.5 with a step of 1 leaves 0.5 and is rejected, while 3501 leaves 0 and passes.
            if ((decimal)doubleTriggerPrice % (decimal)VarietyInfo.PriceStep != 0)
            {
                MessageShow.ShowTip("价格输入有误：不符合最小变动价位");
                return false;
            }
            // CanTriggerNow reads _stopOrderInfo.TriggerPx, the value written by the ValueChanged
            // handler, not the text parsed above.
            if (CanTriggerNow())
            {
                MessageShow.ShowTip("当前价格已满足触发条件，请重新设置触发方式", this);
                return false;
            }
            return true;
        }

        protected void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing here raises Closed, which unsubscribes the quote request.
            DialogResult = false;
            Close();
        }
 
        void ConfirmAddStopWin_Closed(object sender, EventArgs e)
        {
            QuoteManager.Instance.QuoteRequestUnSub(marketRequestID);
        }

        /// <summary>
        /// Builds a dock with a 28-high title bar, a 40-high bottom bar and four equal rows of
        /// content: row 0 holds dockPanel1, row 1 the trigger sentence, row 2 is left empty and row
        /// 3 holds the checkbox.
        /// </summary>
        protected virtual void InitView()
        {
            this.SetFontSizeKey(FontKeys.Small);
            dock.SetBackgroundKey(BrushKeys.F1);

            Grid gridTitle = new Grid()
            {
                Height = 28
            };
            gridTitle.SetBackgroundKey(BrushKeys.F3);

            Grid gridBottom = new Grid()
            {
                Height = 40
            };

            gridContent.SetResourceReference(ForegroundProperty, BrushKeys.C1);

            dock.AddChildFLight(gridTitle, Dock.Top);
            dock.AddChildFLight(gridBottom, Dock.Bottom);
            dock.Children.Add(gridContent);

            tbTitle.SetForegroundKey(BrushKeys.C1);
            gridTitle.Children.Add(tbTitle);

            btnClose.HorizontalAlignment = HorizontalAlignment.Right;
            btnClose.Click += BtnClose_Click;
            gridTitle.Children.Add(btnClose);

            HevoIcon iconToolTip = new HevoIcon("Geometry.Question")
            {
                Width = 13,
                Height = 13,
                Margin = new Thickness(0, 2, 32, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The tooltip lines are joined with newline characters so each point shows on its own
            // line.
            string sToolTip = "画线止盈止损生成的委托单属于云损盈单：\n";
            sToolTip += "1.损盈单不保证成交，50%的概率成交在对价，可能存在1个或多个点差。\n";
            sToolTip += "2.损盈单触发后，如果持仓数量不足，交易柜台会拒绝相应交易请求。\n";
            sToolTip += "3.损盈单在云端运行，不受软件开启或关闭影响，同时会自动确认结算单。";
            iconToolTip.ToolTip = sToolTip;
            gridTitle.Children.Add(iconToolTip);

            gridContent.AddRows(new GridLength(1, GridUnitType.Star),
                                new GridLength(1, GridUnitType.Star),
                                new GridLength(1, GridUnitType.Star),
                                new GridLength(1, GridUnitType.Star));
            gridContent.AddChild(dockPanel1, 0);

            StackPanel dockPanel2 = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(20, 0, 20, 0)
            };
            TextBlock TriggerPriceCaption = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            // A sell order closes a long position and a buy order closes a short position, so a
            // sell stop-loss and a buy stop-profit both trigger on a falling price; every other
            // combination gets the rising-price caption.
            if ((_stopOrderInfo.StopType == StopType.StopLoss && _stopOrderInfo.OrderSide == OrderSide.Sell)
                || (_stopOrderInfo.StopType == StopType.StopProfit && _stopOrderInfo.OrderSide == OrderSide.Buy))
            {
                TriggerPriceCaption.Text = "当价格下穿";
            }
            else
            {
                TriggerPriceCaption.Text = "当价格上穿";
            }
            TriggerPriceCaption.SetForegroundKey(BrushKeys.C1);
            dockPanel2.Children.Add(TriggerPriceCaption);


            txtTriggerPrice = new FlightDoubleOnlyTextBoxSpin
            {
                Width = 80,
                Height = 24,
                Margin = new Thickness(5, 0, 5, 0),
                SupportNegative=false
            };
            txtTriggerPrice.VarietyCode = code.GetVarietyCode();
            // The box starts from the order's current trigger price, so opening the dialog shows
            // the existing value.
            txtTriggerPrice.Text = _stopOrderInfo.TriggerPx.ToString();
            txtTriggerPrice.ValueChanged += TxtTriggerPrice_ValueChanged;
            txtTriggerPrice.SetValidateRule(OnTriggerPriceValidateRule);
            dockPanel2.Children.Add(txtTriggerPrice);


            TextBlock TriggerMarketCaption = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            TriggerMarketCaption.Text = "时，以 ";
            TriggerMarketCaption.SetForegroundKey(BrushKeys.C1);
            dockPanel2.Children.Add(TriggerMarketCaption);


            TextBlock cbTriggerPriceType = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center
                };
            // The order type is shown as read-only bold text, not as an editable choice.
            cbTriggerPriceType.Text=_stopOrderInfo.OrderType.GetEnumDescription();
            cbTriggerPriceType.SetForegroundKey(BrushKeys.C1);
            cbTriggerPriceType.FontWeight = FontWeights.Bold;
            dockPanel2.Children.Add(cbTriggerPriceType);

            TextBlock cbTriggerMarketType = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center
                };
            // Spaces are added on both sides so the stop-type text does not run into its
            // neighbours in the horizontal panel.
            cbTriggerMarketType.Text = " " + _stopOrderInfo.StopType.GetEnumDescription() + " ";
            cbTriggerMarketType.SetForegroundKey(BrushKeys.C1);
            dockPanel2.Children.Add(cbTriggerMarketType);

            txtTriggerVol = new FlightNumberTextBoxSpin
                                {
                                    IsShowPopup = false,
                                    Width = 55,
                                    Height = 24
                                };
            txtTriggerVol.SetValidateRule(OnTriggerVolumeValidateRule);
            txtTriggerVol.Text = _stopOrderInfo.Volume.ToString();
            txtTriggerVol.ValueChanged += TxtTriggerVol_ValueChanged;
            dockPanel2.Children.Add(txtTriggerVol);

            TextBlock TriggerVolCaption = new TextBlock
            {
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            TriggerVolCaption.Text = "手。";
            TriggerVolCaption.SetForegroundKey(BrushKeys.C1);
            dockPanel2.Children.Add(TriggerVolCaption);
            
            gridContent.AddChild(dockPanel2, 0, 1);

            checkBox = new CheckBox()
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
            checkBox.SetFontSizeKey(FontKeys.Smaller);
            checkBox.SetForegroundKey(BrushKeys.Gray9);

            gridContent.AddChild(checkBox, 0, 3);

            // There are four equal columns, and only columns 2 and 3 are filled, so both buttons
            // sit in the right half of the bar.
            gridBottom.AddColumns(new GridLength(1, GridUnitType.Star),
                                  new GridLength(1, GridUnitType.Star),
                                  new GridLength(1, GridUnitType.Star),
                                  new GridLength(1, GridUnitType.Star));

            Button btnCancel = new CancelButton()
            {
                IsDefault = false,
                Content = "取消",
                Width = 60,
                Height = 26,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            // Cancel shares the close handler, so it also sets DialogResult to false.
            btnCancel.Click += BtnClose_Click;

            gridBottom.AddChild(btnConfirm, 2);
            gridBottom.AddChild(btnCancel, 3);
            Content = dock;
        }

        /// <summary>
        /// Takes the quote manager's InstanceID as the request id and builds the list of codes to
        /// subscribe.
        /// </summary>
        protected void LoadData()
        {
            marketRequestID = QuoteManager.Instance.InstanceID;
            List<Code_F> subs = new List<Code_F>() { code };
            // For this product class, the target contract is added as a second subscription.
            if (code.ProductClass == ProductClass.TAS)//如果该点差交易，需要订阅两个行情
            {
                subs.Add(code.TargetContract);
            }
            if (code.IsTAS())
            {
                // Removes every "TAS" substring from the display code and casts the rest to Code_F
                // as a further subscription.
                subs.Add((Code_F)code.DisplayCode.Replace("TAS", ""));
            }
            QuoteManager.Instance.QuoteRequestSub(marketRequestID, subs);
        }

        /// <summary>
        /// Returns -1 with a message to mark the input invalid and 0 with "ok" to accept it. Empty
        /// text is rejected, but unparsable text is accepted here. The quote-based checks are
        /// skipped, and the input accepted, when there is no quote, when the last price is NaN or
        /// when there is no position.
        /// </summary>
        protected ResultInfo OnTriggerPriceValidateRule(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return new ResultInfo(-1, "请输入价格");
            }

            double priceTrigger;
            if (!double.TryParse(arg, out priceTrigger))
            {
                return new ResultInfo(0, "ok"); 
            }

            // When the price is off the step, the message quotes CurrentVariety.PriceStep.
            if (!TradeHelper.IsMatchPriceStep(code, priceTrigger))
            {
                return new ResultInfo(-1, string.Format("需是最小变动价位{0}的整数倍", CurrentVariety.PriceStep));
            }

            QuoteInfo quoteInfo;
            if (!QuoteManager.Instance.GetQuoteInfo(_stopOrderInfo.Symbol, out quoteInfo))
            {
                return new ResultInfo(0, "ok");
            }
            if (double.IsNaN(quoteInfo.LastPrice))
            {
                return new ResultInfo(0, "ok");
            }

            if (_position == null)
            {
                return new ResultInfo(0, "ok");
            }

            // The open average price is rounded to the price step according to the order side; the
            // result is used only to pick the floating profit or loss label.
            decimal orderPriceTarget = TradeHelper.GetNearestPrice(_position.OpenAvgPrice,
                CurrentVariety.PriceStep, _stopOrderInfo.OrderSide);

            double lastPrice = double.IsNaN(quoteInfo.LastPrice) ? quoteInfo.PreClosePx : quoteInfo.LastPrice;
            // A positive triggerDetal means the trigger is below the latest price. For example,
            // last 3500 and trigger 3510 give -10.
            double triggerDetal = lastPrice - priceTrigger;

            // For a long position the label shows profit when the rounded average is below the
            // last price, and for a short position when it is above. For example, a long position
            // at 3400 with last 3500 is labelled profit.
            string tip = _position.PosSide == PosSide.Long ? (orderPriceTarget < Convert.ToDecimal(lastPrice) ? "浮盈" : "浮亏")
                                                  : (orderPriceTarget > Convert.ToDecimal(lastPrice) ? "浮盈" : "浮亏");

            if (_position.PosSide == PosSide.Long)
            {
                // For a long position the stop-loss must sit below the last price, so with last
                // 3500, triggers of 3500 or higher are rejected; the stop-profit must sit above
                // it.
                if (triggerDetal <= 0 && _stopOrderInfo.StopType == StopType.StopLoss)
                {
                    return new ResultInfo(-1, "【" + tip + "多仓】" + _stopOrderInfo.StopType.GetEnumDescription() + "价需 < 最新价");
                }
                if (triggerDetal >= 0 && _stopOrderInfo.StopType == StopType.StopProfit)
                {
                    return new ResultInfo(-1, "【" + tip + "多仓】" + _stopOrderInfo.StopType.GetEnumDescription() + "价需 > 最新价");
                }
            }
            else
            {
                // The short-position rules are mirrored: the stop-loss must sit above the last
                // price and the stop-profit below it.
                if (triggerDetal >= 0 && _stopOrderInfo.StopType == StopType.StopLoss)
                {
                    return new ResultInfo(-1, "【" + tip + "空仓】" + _stopOrderInfo.StopType.GetEnumDescription() + "价需 > 最新价");
                }
                if (triggerDetal <= 0 && _stopOrderInfo.StopType == StopType.StopProfit)
                {
                    return new ResultInfo(-1, "【" + tip + "空仓】" + _stopOrderInfo.StopType.GetEnumDescription() + "价需 < 最新价");
                }
            }

            return new ResultInfo(0, "ok");
        }

        /// <summary>
        /// Rejects unparsable text and zero. When a position exists, the volume is capped at its
        /// size: for example, a position of 3 with a volume of 5 is rejected and a volume of 3
        /// passes.
        /// </summary>
        protected ResultInfo OnTriggerVolumeValidateRule(string arg)
        {
            int volume;
            if (!int.TryParse(arg, out volume))
            {
                return new ResultInfo(-1, "请输入手数");
            }

            if (volume == 0)
            {
                return new ResultInfo(-1, "手数不可为0");
            }

            if (_position == null)
            {
                return new ResultInfo(0, "ok");
            }

            if (_position.Position < volume)
            {
                return new ResultInfo(-1, string.Format("手数需 <= 持仓手数{0}", _position.Position));
            }

            return new ResultInfo(0, "ok");
        }

        /// <summary>
        /// Returns true when the latest price has already crossed the stored trigger, which makes
        /// CheckData refuse the order. For example, a long stop-loss with a trigger of 3510 and
        /// last 3500 returns true. It returns false when there is no quote or the last price is
        /// NaN. The side comes from the order itself, so it works without a position.
        /// </summary>
        private bool CanTriggerNow()
        {
            QuoteInfo quoteInfo;
            if (!QuoteManager.Instance.GetQuoteInfo(_stopOrderInfo.Symbol, out quoteInfo))
            {
                return false;
            }

            if (double.IsNaN(quoteInfo.LastPrice))
            {
                return false;
            }

            var posSide = _stopOrderInfo.OrderSide == OrderSide.Buy ? PosSide.Short : PosSide.Long;//方向为买，平仓单为空
            if (_stopOrderInfo.StopType == StopType.StopLoss)
            {
                if (posSide == PosSide.Long && _stopOrderInfo.TriggerPx >= quoteInfo.LastPrice)
                {
                    return true;
                }
                if (posSide == PosSide.Short && _stopOrderInfo.TriggerPx <= quoteInfo.LastPrice)
                {
                    return true;
                }
            }
            else if (_stopOrderInfo.StopType == StopType.StopProfit)
            {
                if (posSide == PosSide.Long && _stopOrderInfo.TriggerPx <= quoteInfo.LastPrice
                  )
                {
                    return true;
                }
                if (posSide == PosSide.Short && _stopOrderInfo.TriggerPx >= quoteInfo.LastPrice)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
