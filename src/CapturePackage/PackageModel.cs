/*
 * Mutable property bag with no behaviour: identifiers, time, account, company, counter, address,
 * request argument, status, result, delay, size, PackageType and BU name for one entry.
 */
using System;

namespace Flight.FutureTrader.CapturePackage
{
    class PackageModel
    {
        public int ID { get; set; }
        public int RequestID { get; set; }
        public DateTime Time { get; set; }

        public string Account { get; set; }
        public string CompanyName { get; set; }
        public string CounterType { get; set; }
        public string Address { get; set; }
        public object RequestArg { get; set; }

        public string Status { get; set; }
        public object Result { get; set; }
        public string ResponseDelay { get; set; }
        public int Size { get; set; }
        public PackageType Type { get; set; }

        public String BUName { get; set; }
    }
}
