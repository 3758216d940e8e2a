/*
 * Pushes position data to two receivers through ApiController: the external client and a small
 * window. AllPositionChanged re-reads every position and always refreshes the small window, even
 * when no trend contracts are linked. It sends positions to the client only when trend contracts
 * are linked. SinglePositionChanged uses the list it is given, skips profit-only updates and
 * ignores symbols that are not linked. Both paths end in SendPositionMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCenter.Strategy;
using Flight.API;
using Flight.Base;
using System.Windows;
using Flight.Sdk;
using Jalsavan.Sdk;
using Hevo.Sdk;

namespace Flight.FutureTrader
{
    public class HevoClientPosSender
    {
        public bool UpdateTradeToolBar { get; set; } = true;

        public void AllPositionChanged()
        {
            // Get(null) is the full position set; the small-window send below re-reads it
            // independently.
            var poslist = DataCenterManger.PositionCenter.Get(null);

            if (UpdateTradeToolBar)
            {
                Jalsavan.Sdk.NotifyCommands.Instance.InvokePositionUpdatedToTradetoolbar(false);
            }

            // 发送持仓数据到小窗
            SendPositionToSmallWindow();

            if (UserManger.Current.MainTrendCodeList.Count == 0)
            {
                return;
            }

            List<PositionInfo> posListLinkHs = new List<PositionInfo>();
            if (poslist != null)
            {
                var instrumentIdList = UserManger.Current.MainTrendCodeList.Select(dr => dr.InstrumentId).ToList();
                posListLinkHs = poslist.Where(x => instrumentIdList.Contains(x.Symbol)).ToList();
            }
            
            SendPositionMessage(posListLinkHs);
        }
        
        public void SinglePositionChanged(string symbol, List<PositionInfo> posList, bool isProfitUpdate = false)
        {
            // The toolbar is notified only when the changed symbol is the current main code, and
            // with true, unlike the false used for a full refresh.
            if (UserManger.Current.MainCode.InstrumentId == symbol)
            {
                Jalsavan.Sdk.NotifyCommands.Instance.InvokePositionUpdatedToTradetoolbar(true);
            }

            // Profit-only updates stop after the toolbar notification; positions are not resent to
            // the external client.
            if (isProfitUpdate)
            {
                return;
            }

            if (UserManger.Current.MainTrendCodeList.Count == 0)
            {
                return;
            }

            var instrumentIdList = UserManger.Current.MainTrendCodeList.Select(dr => dr.InstrumentId).ToList();
            if (!instrumentIdList.Contains(symbol))
            {
                //只发送联动合约相关的持仓数据
                return;
            }

            List<PositionInfo> posListLinkHs = new List<PositionInfo>();
            if (posList != null)
            {
                posListLinkHs = posList.Where(x => instrumentIdList.Contains(x.Symbol)).ToList();
            }
            
            SendPositionMessage(posListLinkHs);
        }
        
        private void SendPositionMessage(List<PositionInfo> positionsSended)
        {
            if (ApiController.Instance.productType != ProductType.Trader)
            {
                return;
            }

            var positionInfoStr = string.Empty;

            foreach (var pos in positionsSended)
            {
                // Positions of a symbol run by a strategy are hidden unless
                // "Strategy-Grid-PosLine" is set to something other than "false"; combination
                // products are always skipped.
                if (StrategyManager.IsRunningByStrategy(pos.Symbol) && SettingManager.Instance.GetValue("Strategy-Grid-PosLine", "false", true) == "false")
                {
                    continue;
                }
                if (pos.ProductClass == ProductClass.Combination)
                {
                    continue;
                }

                var code = new Code_F(pos.Symbol);
                VarietyInfo vType;
                // vType stays null for an unknown variety and is passed as such to
                // UseSettlementPx.
                Jalsavan.Sdk.QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out vType);

                // Record layout: code|position|L for long else S|open average
                // price|DropIncomeFloat|IsMoNi flag|UseSettlementPx result.
                var posInfo = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", QuerySupport.GetJALSAVANCode(code), pos.Position,
                    pos.PosSide == PosSide.Long ? "L" : "S", pos.OpenAvgPrice, pos.DropIncomeFloat,
                    CompanyCollection.IsMoNi(pos.BrokerAccount).ToString(), PositionDataCenter.UseSettlementPx(vType));

                positionInfoStr += posInfo + ",";
            }

            // Trailing comma trimmed; an empty list sends an empty string.
            if (!string.IsNullOrWhiteSpace(positionInfoStr))
            {
                positionInfoStr = positionInfoStr.Substring(0, positionInfoStr.Length - 1);
            }
            ApiController.Instance.SendAsync(MsgType.Position_Send_ToHevo, positionInfoStr);
        }

        internal void SendPositionToSmallWindow()
        {
            var posInfoStr = string.Empty;
            var smallPosList = new List<string>();

            var poslist = DataCenterManger.PositionCenter.Get(null);
            if (poslist == null)
            {
                ApiController.Instance.SendAsync(MsgType.Position_Send_To_SmallWindow, posInfoStr);
                return;
            }

            // Each distinct symbol is sent once as "variety,market". Symbols that are bad or have
            // no market lookup are dropped. Entries are joined with '|', the opposite separators
            // to the other messages.
            foreach (var posCode in poslist.Select(r => r.Symbol).Distinct())
            {
                var code = new Code_F(posCode);
                string varietycode, market;
                if (code.IsBad || !QuerySupport.GetJALSAVANMarketCode(code, out varietycode, out market))
                {
                    continue;
                }

                string str = varietycode + "," + market;
                smallPosList.Add(str);
            }
            posInfoStr = String.Join("|", smallPosList);
            ApiController.Instance.SendAsync(MsgType.Position_Send_To_SmallWindow, posInfoStr);
        }
    }
}
