using System;
using System.Collections.Generic;
using System.Linq;

namespace Flight.FutureTrader
{
    /// <summary>
    /// The broker notice cache kept in FutureData\Notice.xml: when it was last cleared, the trade
    /// day each account last logged in, and the notices of each broker. It is written and read
    /// with the XML serializer, so it and its parts are public with settable members.
    /// </summary>
    public class NoticeInfo
    {
        /// <summary>
        /// The day ("yyyyMMdd") the cache was last emptied; a new cache counts from the day it is
        /// made, and a stored one keeps the day read back.
        /// </summary>
        public string LastClearDate { get; set; } = DateTime.Now.ToString("yyyyMMdd");

        /// <summary>
        /// Null in a cache that never had a login; the reader creates it.
        /// </summary>
        public List<LastLoginInfo> LastLoginList { get; set; }

        public List<BrokerNotice> BrokerNoticeList { get; set; } = new List<BrokerNotice>();

        /// <summary>
        /// The notices of the named broker, newest trade day first and in stored order within a
        /// day; none when the cache holds nothing for that broker.
        /// </summary>
        public List<Notice> GetBrokerNotices(string brokerName)
        {
            BrokerNotice brokerNotice = BrokerNoticeList.Find(item => item.BrokerName == brokerName);
            if (brokerNotice == null)
            {
                return new List<Notice>();
            }
            return brokerNotice.NoticeList.OrderByDescending(notice => notice.NoticeDate, StringComparer.Ordinal).ToList();
        }
    }
}
