using Hevo.Sdk;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 出入金明细
    /// </summary>
    class UfxBankSerial
    {
        /// <summary>
        /// 日期
        /// </summary>
        [SettlementDescriptor("1201", "日期")]
        public string UfxDate;

        /// <summary>
        /// 入金
        /// </summary>
        [SettlementDescriptor("1203", "入金")]
        public string UfxInCount;

        /// <summary>
        /// 出金
        /// </summary>
        [SettlementDescriptor("1204", "出金")]
        public string UfxOutCount;

        /// <summary>
        /// 币种
        /// </summary>
        [SettlementDescriptor("1206", "币种")]
        public string UfxCurrency;
    }
}
