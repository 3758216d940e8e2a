/*
 * Subscribes to pushed trade-history data for one security and turns the newest trade of each push
 * into a TradeHistoryRowData event. Set security first, then call StartSubLastDealData. Each push
 * flows from HistoryPushJobr_Pushed to DoneSubscribeData, which filters by security and hands the
 * last item to SaveTransactionDataToDir. That method builds the row and raises
 * TradeHistoryRowDataChange. StopSubLastDealData stops the job and detaches the handler.
 */
using Hevo.Core;
using Hevo.Core.DataModel;
using Hevo.Core.Protocols;
using Hevo.Interface;
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    public class LastDealDataFeed
    {
        private DataPushJob _job;
        /// <summary>
        /// Starts as BadSecurity, so DoneSubscribeData drops every push until a real security is
        /// set and subscribed.
        /// </summary>
        private Security _security = Security.BadSecurity;

        public Security security
        {
            get { return _security; }
            // Only stores the value; a running job stays bound to the old security until
            // StartSubLastDealData is called again.
            set
            {
                if (_security == value)
                {
                    return;
                }
                _security = value;
            }
        }

        public event Action<TradeHistoryRowData> TradeHistoryRowDataChange;

        /// <summary>
        /// Fields passed to the subscription; the job pushes values for these in each
        /// TradeHistroyDataItem.
        /// </summary>
        private readonly QuoteField[] TradeFields = new QuoteField[]
        {
          QuoteFields.date_time,
          QuoteFields.latest,
          QuoteFields.volclass,
          QuoteFields.latest_transaction_volume,
          QuoteFields.position_increase
        };

        public void StartSubLastDealData()
        {
            // Stops any previous job before creating a new one, so repeated starts leave only the
            // newest job feeding the handler.
            _job?.Stop();
            _job = Hevo.Core.DataCenterExtension.SubscribeTradeHistoryV2(NewProtocol.DataCenter, _security, TradeFields);
            if (_job != null)
                _job.Pushed += HistoryPushJobr_Pushed;

        }

        public void StopSubLastDealData()
        {
            _job?.Stop();
            if (_job != null)
                _job.Pushed -= HistoryPushJobr_Pushed;
        }

        private void HistoryPushJobr_Pushed(DataPushJob pushJob, DataResponse data_response)
        {
            // The push is converted with an as-cast to DataResponseV2 before being wrapped as a
            // reply.
            var reply = new TradeHistoryReplyData(data_response as DataResponseV2);
            DoneSubscribeData(reply);
        }


        public void DoneSubscribeData(TradeHistoryReplyData pushdata)
        {
            // Rejects pushes whose code is bad or belongs to a different security than the one
            // currently set.
            if (Security.IsNullOrBad(pushdata.Code) || !pushdata.Code.Equals(_security))
                return;
            // Only the last item of the pushed batch becomes a row; earlier items in the same push
            // are not reported.
            SaveTransactionDataToDir(pushdata.data.Last());
        }

        public bool SaveTransactionDataToDir(TradeHistroyDataItem i)
        {
            try
            {
                var datetime = i.date_time;
                var latest = FieldValue.bad_value;
                var latestTransactionVolume = FieldValue.bad_value;
                var volclass = FieldValue.bad_value;
                var positionIncrease = FieldValue.bad_value;
                var TasNowVolume = FieldValue.bad_value;
                var TasAllVolume = FieldValue.bad_value;

                // A missing key falls back to bad_value, and ValueAsDouble turns that into the
                // double stored in the row.
                latest = i.values.GetValueOrDefault(QuoteFields.latest, FieldValue.bad_value);
                latestTransactionVolume = i.values.GetValueOrDefault(QuoteFields.latest_transaction_volume, FieldValue.bad_value);
                volclass = i.values.GetValueOrDefault(QuoteFields.volclass, FieldValue.bad_value);
                positionIncrease = i.values.GetValueOrDefault(QuoteFields.position_increase, FieldValue.bad_value);
                TasNowVolume = i.values.GetValueOrDefault(QuoteFields.QZXCCBHL, FieldValue.bad_value);
                TasAllVolume = i.values.GetValueOrDefault(QuoteFields.QZXCJL, FieldValue.bad_value);
                var tradeHistory = new TradeHistoryRowData()
                {
                    Latest = latest.ValueAsDouble(),
                    LatestTransactionVolume = latestTransactionVolume.ValueAsDouble(),
                    Volclass = volclass.ValueAsDouble(),
                    PositionIncrease = positionIncrease.ValueAsDouble(),
                    TasNowVolume = TasNowVolume.ValueAsDouble(),
                    TasAllVolume = TasAllVolume.ValueAsDouble()
                };
                // The invoke is inside the try, so an exception thrown by a handler is also
                // caught, logged and reported as false.
                TradeHistoryRowDataChange?.Invoke(tradeHistory);
                return true;
            }
            catch (System.Exception e)
            {
                LogHelper.Trade.LogError("DoneSubscribeData : " + e.Message);
                return false;
            }
        }
    }
}
