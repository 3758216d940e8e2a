/*
 * Sets up the shared settlement parser for the KSGOLD counter with the Ksft model types. Its only
 * per-model change sends a bank serial's single amount to the in or out column, based on its
 * direction text.
 */
using Flight.Base;
using System;

namespace Flight.FutureTrader.AccountAnalyze
{
    class KsftParse : SettlementParse
    {
        protected override Type AssetType { get; set; } = typeof(KsftAsset);
        protected override Type BankSerialType { get; set; } = typeof(KsftBankSerial);
        protected override Type ClosePositionType { get; set; } = typeof(KsftClosePosition);
        protected override Type TradeType { get; set; } = typeof(KsftTrade);
        protected override Type PositionDetailType { get; set; } = typeof(KsftPositionDetail);

        internal KsftParse(string accountID, string qsid, string wtid) : base(accountID, qsid,wtid,CounterType.KSGOLD)
        {
        }


        protected override void ProcessParseModel(ref object instance)
        {
            var asset = instance as KsftBankSerial;
            if (asset!=null)
            {
                // Only an exact "入金" fills the in column. Any other direction, including null or
                // empty, fills the out column. Other model types are left unchanged.
                if(asset.KsftDirection== "入金")
                {
                    asset.KsftInCount = asset.KsftAmount;
                    return;
                }

                asset.KsftOutCount = asset.KsftAmount;
            }
        }

    }
}
