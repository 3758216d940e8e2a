/*
 * Order submission path shared by both board types. CommonTradeHandle validates the code, volume,
 * variety and account selection, then resolves the side-specific price. When the stop control
 * supplies arguments it sends a conditional opening order; otherwise it checks the price step and
 * sends a normal order. The normal path confirms with the user, checks close-today support and
 * positions, and hands multi-account selections to group ordering. For closes it limits the volume
 * to what is available. Each path returns a ResultInfo whose code is -1 with a message on failure
 * and 0 on success or user cancel.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Quote;
using Flight.Sdk;
using Flight.Sdk.Business;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Privotec.Sdk.ModuleModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Flight.FutureTrader.CustomControls
{
    public partial class CustomTradeBoard : TradeCustomControl
    {
        #region 交易逻辑.

        /// <summary>
        /// 总入口
        /// </summary>
        /// <param name="orderSide"></param>
        /// <param name="offset"></param>
        /// <param name="actionName">操作名称，传null时系统自行判断买多卖空、平空平多操作名称.</param>
        /// <returns></returns>
        protected async Task<ResultInfo> CommonTradeHandle(OrderSide orderSide, Offset offset, string actionName = null)
        {
            if (this.CurrentCode.IsBad)
            {
                return new ResultInfo(-1, "请输入支持的合约！");
            }

            // Volume must parse as an integer of at least 1 after trimming. For example, " 2 "
            // passes and "0" fails.
            if (!int.TryParse(inputVolume.Text.Trim(), out int volumn) || volumn < 1)
            {
                return new ResultInfo(-1, "请输入正确的手数！");
            }

            // 校验当前品种信息.
            if (!Jalsavan.Sdk.QuerySupport.VarietyInfos.TryGetValue(this.CurrentCode.GetVarietyCode(), out VarietyInfo varietyInfo))
            {
                return new ResultInfo(-1, "请输入支持的品种！");
            }

            // 校验交易账号.
            if (this._accountControl?.SelectedGroup != null && CurrentCode.ProductClass != ProductClass.Future)
            {
                return new ResultInfo(-1, "交易组下单只支持期货合约");
            }
            if (this._accountControl?.GetSelectedAccounts() == null || _accountControl?.GetSelectedAccounts().Count < 1)
            {
                return new ResultInfo(-1, "交易账号为空");
            }

            // The price is resolved for the actual side, so a keyword price can differ between buy
            // and sell.
            var price = GetRealOpenOrderPrice(orderSide);

            // 校验条件单参数.
            if (unitLossProfit.GetStopArguments(out int stopValue, out double priceDiff, out int validType, out var stopType))
            {
                return await TradeHandleByCondition(orderSide, offset, price, volumn, stopType, stopValue, validType, priceDiff);
            }

            // 校验自定义价格.
            if (price.ToDecimal() % (decimal)varietyInfo.PriceStep != 0)
            {
                return new ResultInfo(-1, "价格输入有误：不符合最小变动价位！");
            }
            return await TradeHandleByNormal(orderSide, offset, price, volumn, actionName);
        }

        /// <summary>
        /// 交易确认.
        /// </summary>
        /// <param name="orderSide"></param>
        /// <param name="offset"></param>
        /// <param name="price"></param>
        /// <param name="volume"></param>
        /// <param name="actionName">默认平多平空这种，传null时系统自行判断买多卖空、平空平多操作名称.</param>
        /// <param name="tradeGroup"></param>
        /// <returns></returns>
        private bool ConfirmOrderAction(Flight.Base.OrderSide orderSide, Offset offset, double price, int volume, string actionName = null, TradeGroup tradeGroup = null)
        {
            // The action name is derived when none is given. A non-open buy gives "平空" and a
            // non-open sell "平多"; an open buy gives "买多" and an open sell "卖空".
            if (string.IsNullOrEmpty(actionName))
            {
                if (offset != Offset.Open)
                {
                    actionName = orderSide == OrderSide.Buy ? "平空" : "平多";
                }
                else
                {
                    actionName = orderSide == OrderSide.Buy ? "买多" : "卖空";
                }
            }
            var offsetValueName = offset != Offset.Open ? "平仓" : "开仓";
            var volumeContent = $"{volume}手";
            // For a trade group, proportion strategies tag the volume as a total and all other
            // strategies tag it as the main account's volume.
            if (tradeGroup != null)
            {
                if (tradeGroup.OrderStrategy == TradeGroupStrategy.Proportion || tradeGroup.OrderStrategy == TradeGroupStrategy.QuarterProportion || tradeGroup.OrderStrategy == TradeGroupStrategy.ContractProportion)
                {
                    volumeContent += "(总手数)";
                }
                else
                {
                    volumeContent += "(主账号)";
                }
            }
            List<string> message = new List<string>() { CurrentCode.ToString(), price.ToString(), actionName, offsetValueName, volumeContent };

            // Returns false when the user declines the confirmation dialog.
            if (!MessageShow.QuesionAction(actionName, message, null, TradeType.OrderSend, this.GetOwnerWindow()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 通常委托下单逻辑.
        /// </summary>
        /// <param name="orderSide"></param>
        /// <param name="offset">平今和平仓.</param>
        /// <param name="price"></param>
        /// <param name="volume"></param>
        /// <param name="actionName"></param>
        /// <returns></returns>
        private async Task<ResultInfo> TradeHandleByNormal(OrderSide orderSide, Offset offset, double price, int volume, string actionName = null)
        {
            // The user confirms before any position checks, so the checks below can still reject
            // an order after confirmation.
            if (!ConfirmOrderAction(orderSide, offset, price, volume, actionName, _accountControl.SelectedGroup))
            {
                return new ResultInfo(0, "下单操作被取消");
            }

            // 平今仓需判断.
            if (offset == Offset.CloseToday && CurrentCode.Exchange != Exchange_F.Shanghai && CurrentCode.Exchange != Exchange_F.ChinaFinancialFuturesExchange)
            {
                return new ResultInfo(-1, "当前交易所合约不支持平今！");
            }

            // 检查指定合约的持仓信息.
            var posside = orderSide == OrderSide.Buy ? PosSide.Short : PosSide.Long;
            var posInfo = DataCenterManger.PositionCenter?.Get(_accountControl.GetSelectedAccounts())?.Find(a => a.Symbol == CurrentCode.InstrumentId && a.PosSide == posside);
            if (offset != Offset.Open && posInfo == null)
            {
                return new ResultInfo(-1, "该合约未建仓，无法进行平仓\r\n操作！");
            }

            var tradeType = GetTradeBtnType(orderSide, offset);

            //交易组下单.
            if (_accountControl.GetSelectedAccounts()?.Count > 1)
            {
                return TradeGroupOrder.TradeGroupSendOrder(_accountControl.SelectedGroup, CurrentCode, orderSide, price, volume, tradeType, this);
            }

            // 平仓操作实际手数检测.
            if (offset != Offset.Open)
            {
                // 当超出实际可平仓手数时，会减少平仓手数至实际可平仓手数.
                if (offset == Offset.CloseToday && volume > posInfo?.TodayEnablePosition)
                {
                    return new ResultInfo(-1, "今仓可用仓位不足！");
                }
                else
                {
                    var availableClosePosition = posInfo.Position - posInfo.Frozen;
                    if (availableClosePosition <= 0)
                    {
                        return new ResultInfo(-1, "可用仓位不足！");
                    }
                    else if (availableClosePosition < volume)
                    {
                        if (SettingManager.Instance.GetValue(ConfigureKeys.CloseAvailableConfirm, "true", true) == "true")
                        {
                            var ret = MessageShow.ShowPrompt($"可用手数为{availableClosePosition}，按照可用手数发委托？", "", "平仓", "", Flight.Sdk.ConfigureKeys.CloseAvailableConfirm, this.GetOwnerWindow());
                            if (ret != true)
                            {
                                return new ResultInfo(0, "不使用实际可用手数开仓");
                            }
                        }
                        volume = availableClosePosition;
                    }
                }
            }

            // The order goes through the main account's trader. Its error message is rewrapped
            // with code -1.
            var trader = _accountControl.GetSelectedTrader(); // 主账号交易接口实例.
            var resultInfo = await TradeOperate.ThreeKeyTradeHandle(CurrentCode, price, volume, tradeType, posInfo, Window.GetWindow(this), trader);

            if (resultInfo.IsError)
            {
                return new ResultInfo(-1, resultInfo.ErrorMsg);
            }


            return new ResultInfo(0, "ok");
        }

        /// <summary>
        /// 条件委托下单逻辑.
        /// </summary>
        /// <param name="orderSide"></param>
        /// <param name="offset">这里必须为开仓.</param>
        /// <param name="openPrice"></param>
        /// <param name="volume"></param>
        /// <param name="stopOrderType"></param>
        /// <param name="lossPoint"></param>
        /// <param name="profitPoint"></param>
        /// <param name="trackPriceUnit"></param>
        /// <returns></returns>
        private async Task<ResultInfo> TradeHandleByCondition(OrderSide orderSide, Offset offset, double openPrice, int volume, StopOrderType stopOrderType, int lossPoint, int profitPoint, double trackPriceUnit)
        {
            // Only opening orders may carry stops. With dynamic tracking enabled, the track unit
            // must be positive and match the price step. After confirmation, the arguments are
            // sent for the selected group and account.
            if (offset != Offset.Open)
            {
                return new ResultInfo(-1, "平仓不支持附加止损止盈！");
            }

            if (unitLossProfit.IsDynamicTrackEnable())
            {
                if (trackPriceUnit <= 0)
                {
                    return new ResultInfo(-1, "动态追踪回撤价位必须大于0！");
                }

                if (!TradeHelper.IsMatchPriceStep(CurrentCode, trackPriceUnit))
                {
                    return new ResultInfo(-1, "动态追踪回撤价位不符合最小变动价位");
                }
            }

            var ownerWindow = Window.GetWindow(this);
            if (!StopLossOpenOperate.ConfirmBeforeSubmit(_accountControl.GetSelectedAccounts().FirstOrDefault(), CurrentCode, volume, orderSide, stopOrderType, openPrice, 0, 0, lossPoint, profitPoint, trackPriceUnit, ownerWindow))
            {
                return new ResultInfo(0, "止损开仓操作被取消！");
            }

            var arg = new StopOpenArg
            {
                Symbol = CurrentCode.InstrumentId,
                OrderSide = orderSide,
                OpenPrice = openPrice,
                OpenVolume = volume,
                StopOrderType = stopOrderType,
                LossPoint = lossPoint,
                ProfitPoint = profitPoint,
                DynamicTrack = trackPriceUnit,
            };
            return await StopLossOpenOperate.StopLossProfitInsertOrder(_accountControl.SelectedGroup, _accountControl.SelectedAccount, arg, ownerWindow);
        }

        /// <summary>
        /// Any non-open offset maps to Close. Opening orders map to Buy or Sell by side.
        /// </summary>
        private TradeButtonType GetTradeBtnType(OrderSide orderSide, Offset offset)
        {
            TradeButtonType tradeType = TradeButtonType.Buy;
            if (offset != Offset.Open)
            {
                tradeType = TradeButtonType.Close;
            }
            else
            {
                tradeType = orderSide == OrderSide.Buy ? TradeButtonType.Buy : TradeButtonType.Sell;
            }

            return tradeType;
        }

        #endregion
    }
}
