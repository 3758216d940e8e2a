// Stand-in for the absent host platform: types of the host's business controls
// (Flight.Sdk.BusinessControls): the certificate record a counter's certificate query returns, and
// the server clock under this spelling (the one of Hevo.Util).
using System;

namespace Flight.Sdk.BusinessControls
{
    /// <summary>A device certificate of the account, as the counter reports it.</summary>
    public class SMCertInfo
    {
        public string CertID { get; set; }
        public string DeviceID { get; set; }
        public DateTime CertStartTime { get; set; }
        public DateTime CertExpireTime { get; set; }

        /// <summary>Set for the certificate of this device.</summary>
        public bool IsCurrent { get; set; }
    }

    public class DateTimeService : Hevo.Util.DateTimeService
    {
        private DateTimeService() { }
    }
}
