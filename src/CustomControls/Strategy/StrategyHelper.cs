/*
 * Fetches and filters tick history for a futures contract and computes two sizing figures for
 * strategies. HistoryQuote requests trade history for a contract, keeps only the records inside
 * its inclusive start and end times and converts them into HistoryQuoteInfo entries.
 * StrategyHelper works out the maximum affordable lot count from available funds and margin. It
 * also works out the minimum take-profit in price ticks needed to cover the open and close fees.
 */
using Flight.Base;
using Flight.Sdk.Extension;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Hevo.Core;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Ths.Sdk;

namespace Flight.FutureTrader.CustomControls.Strategy
{
    /// <summary>
    /// Each instance is fixed to one time window given at construction, and results accumulate in
    /// HistoryQuoteList across calls.
    /// </summary>
    class HistoryQuote
    {
        /// <summary>
        /// 历史数据信息
        /// </summary>
        public List<Flight.TradeCenter.Strategy.StrategyClass.HistoryQuoteInfo> HistoryQuoteList { get; private set; } = new List<Flight.TradeCenter.Strategy.StrategyClass.HistoryQuoteInfo>();

        /// <summary>
        /// 开始时间
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// 结束时间
        /// </summary>
        private DateTime _endTime;

        /// <summary>
        /// 交易历史数据字段
        /// </summary>
        private readonly List<QuoteField> _tradeFields = new List<QuoteField>
        {
                QuoteFields.date_time,                  //时间
                QuoteFields.latest,                     //最新价
                QuoteFields.volclass,                   //成交量
                QuoteFields.latest_transaction_volume,  //最新成交量
                QuoteFields.transaction_count           //总成交量
        };

        /// <summary>
        /// Both bounds are inclusive when records are filtered.
        /// </summary>
        public HistoryQuote(DateTime start, DateTime end)
        {
            _startTime = start;
            _endTime = end;
        }

        /// <summary>
        /// 请求网格策略历史数据
        /// </summary>
        /// <param name="code">交易品种</param>
        public async Task<List<Flight.TradeCenter.Strategy.StrategyClass.HistoryQuoteInfo>> RequestHistoryData(Code_F code)
        {
            try
            {
                // The exchange is mapped to a market through QuerySupport.MarketFutDic, and the
                // contract is addressed by its display code.
                var security = new Security(QuerySupport.MarketFutDic[code.Exchange], code.DisplayCode);
                var replyData = new TradeHistoryReplyData(await Ths.Sdk.NewProtocol.DataCenter.RequestTradeHistoryV2(security, 0, 0, _tradeFields));

                // Parsed entries are appended to HistoryQuoteList, which is never cleared here, so
                // a second call returns the earlier entries as well.
                HandleHistoryData(replyData);

                return HistoryQuoteList;
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError(ex.ToString());

                // Any failure, in the lookup, the request or the parsing, is logged and reported
                // as null rather than an empty list.
                return null;
            }
        }

        /// <summary>
        /// 解析回复数据
        /// </summary>
        /// <param name="reply">行情数据</param>
        public void HandleHistoryData(TradeHistoryReplyData reply)
        {
            if (reply == null || reply.data == null)
                return;

            foreach (var item in reply.data)
            {
                // Records outside the window are skipped. For a window from 09:00 to 10:00, a
                // 10:00:00 tick is kept but a 10:00:01 tick is not.
                if (item.date_time >= _startTime && item.date_time <= _endTime)
                {
                    var history = ConvertData(item);
                    if (history != null)
                        HistoryQuoteList.Add(history);
                }
            }
        }

        /// <summary>
        /// 转换数据集
        /// </summary>
        /// <param name="dataItem">数据集</param>
        /// <returns>转换后的数据 <see cref="Flight.TradeCenter.Strategy.StrategyClass.HistoryQuoteInfo"/></returns>
        private Flight.TradeCenter.Strategy.StrategyClass.HistoryQuoteInfo ConvertData(TradeHistroyDataItem dataItem)
        {
            try
            {
                DateTime dateTime = dataItem.date_time;

                FieldValue lastValue = FieldValue.bad_value;
                FieldValue lastVolValue = FieldValue.bad_value;
                FieldValue volClassValue = FieldValue.bad_value;

                // A field missing from the record leaves its value unset rather than throwing, and
                // the conversion below decides how it reads.
                dataItem.values.TryGetValue(QuoteFields.latest, out lastValue);
                dataItem.values.TryGetValue(QuoteFields.latest_transaction_volume, out lastVolValue);
                dataItem.values.TryGetValue(QuoteFields.volclass, out volClassValue);

                return new Flight.TradeCenter.Strategy.StrategyClass.HistoryQuoteInfo()
                {
                    DateTime = dateTime,
                    LastPrice = lastValue.ValueAsDouble(),
                    LastVolume = lastVolValue.ValueAsInt32()
                };
            }
            catch (Exception ex)
            {
                LogHelper.Trade.LogError(ex.ToString());

                // A record that fails to convert is logged and becomes null, and HandleHistoryData
                // drops it.
                return null;
            }
        }
    }
    public class StrategyHelper
    {
        /// <summary>
        /// Returns 1 without a trader and 0 when no asset record exists for the account. Otherwise
        /// the margin for one lot at this price comes from the trader.
        /// </summary>
        public static async Task<int> GetMaxVolume(TradeCaller trader, Code_F code, double price)
        {
            if (trader == null)
                return 1;
            var margin = await trader.GetMargin(code.InstrumentId, price, 1);

            AssetInfo asset = DataCenterManger.AssestCenter.Get(trader.BrokerAccount);
            if (asset is null) return 0;
            // Available funds are divided by the long margin per lot, and the int cast drops any
            // fraction. For example, 10000 available with a margin of 3000 gives 3.33, which
            // becomes 3 lots.
            return (int)Extension.Divide(asset.Available, margin.MarginLong, 0);
        }
        /// <summary>
        /// 获取最小止盈点数
        /// </summary>
        /// <param name="trader"></param>
        /// <param name="code"></param>
        /// <param name="price"></param>
        /// <returns></returns>
        public static async Task<double> GetMinProfitPoint(TradeCaller trader, Code_F code, double price)
        {
            VarietyInfo varietyInfo;

            // Returns 0 when the contract's variety is unknown or there is no trader, so callers
            // see zero rather than an error.
            if (QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out varietyInfo) == false)
                return 0;

            if (trader == null)
                return 0;

            // The fees are for a single lot at the given price. ConfigureAwait(false) means the
            // rest of the method may run off the calling thread.
            double openFee = await trader.GetCommision(new OrderInfo()
            {
                Symbol = code.InstrumentId,
                Offset = Offset.Open,
                Price = price,
                Quantity = 1
            }).ConfigureAwait(false);
            double closeFee = await trader.GetCommision(new OrderInfo()
            {
                Symbol = code.InstrumentId,
                Offset = Offset.Close,
                Price = price,
                Quantity = 1
            }).ConfigureAwait(false);

            // Divides the round-trip fee by the money value of one price tick. For example, fees
            // of 3 plus 3 with PriceStep 1, TradeUnit 10 and BidUnit 1 give 6 / 10 = 0.6 ticks.
            return (openFee + closeFee) / (varietyInfo.PriceStep * varietyInfo.TradeUnit * varietyInfo.BidUnit);
        }
    }
}
