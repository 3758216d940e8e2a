/*
 * Builds a per-price volume distribution for one security and hands it to listeners on a clock
 * tick. StartSubVolumnPrice hooks DateTimeService.DataTimeChange. On each tick a throttle decides
 * whether to request the distribution again. The reply is merged into a concurrent dictionary
 * keyed by formatted price, and VolumnPriceChange is raised with that dictionary under a lock.
 * Changing security clears the dictionary, so old prices never mix with the new security's.
 */
using Hevo.Core;
using Hevo.Core.DataModel;
using Hevo.Core.Protocols;
using Hevo.Interface;
using Hevo.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ths.Sdk;

namespace Flight.FutureTrader
{
    public class VolumnPriceDataFeed
    {
        /// <summary>
        /// Key is the latest price formatted to the security's decimal count, so each price level
        /// has one entry.
        /// </summary>
        private ConcurrentDictionary<string, PriceVolumeDetail> _priceVolumeDetailDic = new ConcurrentDictionary<string, PriceVolumeDetail>();
        private Security _security = Security.BadSecurity;
        /// <summary>
        /// False while a request is in flight; together with _lastExecuteTime it throttles
        /// tick-driven requests.
        /// </summary>
        private bool _isExecuted = false;

        private readonly QuoteField[] _subscribeVolumeDistributeFields = new QuoteField[]
        {
         QuoteFields.date_time, QuoteFields.transaction_volume, QuoteFields.out_volume
        };

        private DateTime _lastExecuteTime = DateTime.Now;

        public Security security
        {
            get { return _security; }
            set
            {
                if (_security == value)
                {
                    return;
                }
                // Cleared only when the security actually changes, since setting the same value
                // returns early.
                _priceVolumeDetailDic.Clear();
                _security = value;
            }
        }


        /// <summary>
        /// Receives the live shared dictionary, not a copy, so later updates change what listeners
        /// hold.
        /// </summary>
        public event Action<ConcurrentDictionary<string, PriceVolumeDetail>> VolumnPriceChange;

        public void StartSubVolumnPrice()
        {
            // Removing before adding means repeated starts leave exactly one subscription.
            DateTimeService.DataTimeChange -= DateTimeService_DataTimeChange;
            DateTimeService.DataTimeChange += DateTimeService_DataTimeChange;
        }

        public void StopVolumnPrice()
        {
            DateTimeService.DataTimeChange -= DateTimeService_DataTimeChange;
        }

        /// <summary>
        /// 立刻刷新价量分布
        /// </summary>
        public async Task<ConcurrentDictionary<string, PriceVolumeDetail>> UpdatePriceVolumeStatus()
        {
            // Marks the request as in flight and stamps its start time before awaiting.
            _isExecuted = false;
            _lastExecuteTime = DateTime.Now;
            var data_response = await DataCenterExtension.RequestPriceVolumeDistributionV2(NewProtocol.DataCenter, _security, _subscribeVolumeDistributeFields).ConfigureAwait(false);
            _isExecuted = true;
            var reply = new PriceVolumeStatusReplyData(data_response);
            return UpdatePriceVolumeStatus(reply);
        }

        private async void DateTimeService_DataTimeChange(DateTime obj)
        {
            TimeSpan ts = DateTime.Now - _lastExecuteTime;
            // Example: a request started at 0 s and still pending is skipped at a 2 s tick, but a
            // 4 s tick sends another. A finished request allows the next tick straight away.
            if (_isExecuted || ts.TotalSeconds > 3)
                await UpdatePriceVolumeStatus();
            else
                return;

            // Listeners are not notified while no price level has been stored yet.
            if (_priceVolumeDetailDic == null || _priceVolumeDetailDic.Count == 0)
                return;

            // The lock is static, so raising the event is serialised across all instances of this
            // feed.
            lock (lockhelper)
            {
                VolumnPriceChange?.Invoke(_priceVolumeDetailDic);
            }
        }

        private static readonly object lockhelper = new object();


        private ConcurrentDictionary<string, PriceVolumeDetail> UpdatePriceVolumeStatus(PriceVolumeStatusReplyData reply)
        {
            int count = reply.data.Count;
            // Example: a security with 2 decimals gives format "F2", so a price of 3.1 becomes the
            // key "3.10".
            string format = "F" + Hevo.Core.collection_profile.GetCodeDecimal(_security);

            foreach (Dictionary<Field, FieldValue> distributebuffer in reply.data)
            {
                string current_price = distributebuffer[Hevo.Core.QuoteFields.latest].ValueAsDouble().ToString(format);
                double d1 = distributebuffer[QuoteFields.transaction_volume].ValueAsDouble();
                double d2 = distributebuffer[QuoteFields.out_volume].ValueAsDouble();
                double d3 = distributebuffer[QuoteFields.transaction_count].ValueAsDouble();
                // Rows with any NaN among the total volume, out volume or trade count are skipped
                // entirely.
                if (!double.IsNaN(d1) && !double.IsNaN(d2) && !double.IsNaN(d3))
                {
                    // unusual_type is read as the more-side trade count; the less-side count is
                    // the total minus it.
                    double d4 = distributebuffer[QuoteFields.unusual_type].ValueAsDouble();
                    PriceVolumeDetail item = new PriceVolumeDetail()
                    {
                        TransactionVolume = d1,
                        TransactionTimes = d3,
                        MoreSideTransationTimes = d4,
                        LessSideTransactionTimes = d3 - d4,
                        MoreSideTransactionVolumeCount = d2,
                        LessSideTransactionVolumeCount = d1 - d2
                    };
                    // An existing entry for the same price is replaced by the new detail through
                    // remove then add.
                    if (_priceVolumeDetailDic.ContainsKey(current_price))
                    {
                        _priceVolumeDetailDic.TryRemove(current_price, out _);
                    }
                    _priceVolumeDetailDic.TryAdd(current_price, item);
                }
            }

            // Returns the shared dictionary itself; prices missing from this reply keep their
            // earlier entries.
            return _priceVolumeDetailDic;
        }




    }
}
