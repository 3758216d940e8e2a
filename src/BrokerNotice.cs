using System.Collections.Generic;

namespace Flight.FutureTrader
{
    /// <summary>
    /// The notices one broker has published, each stored once.
    /// </summary>
    public class BrokerNotice
    {
        public string BrokerName { get; set; }

        public List<Notice> NoticeList { get; set; } = new List<Notice>();
    }
}
