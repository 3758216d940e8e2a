/*
 * Binds the settlement parser to the UFX row types and counter, and tidies each parsed row:
 * buy/sell text in trade and close rows loses its underscores, and an asset row's current balance,
 * derived when blank, is copied into customer equity.
 */
using System;

namespace Flight.FutureTrader.AccountAnalyze
{
    internal class UfxParse : SettlementParse
    {
        protected override Type AssetType { get; set; } = typeof(UfxAsset);

        protected override Type BankSerialType { get; set; } = typeof(UfxBankSerial);

        protected override Type ClosePositionType { get; set; } = typeof(UfxClosePosition);

        protected override Type TradeType { get; set; } = typeof(UfxTrade);

        protected override Type PositionDetailType { get; set; } = typeof(UfxPositionDetail);

        internal UfxParse(string accountID, string qsid, string wtid) : base(accountID, qsid, wtid, Base.CounterType.UFX) { }

        protected override void ProcessParseModel(ref object instance)
        {
            if (instance is UfxClosePosition ufxClosePosition)
            {
                ufxClosePosition.UfxOrderSide = ufxClosePosition.UfxOrderSide?.Replace("_", "");
                return;
            }
            if (instance is UfxTrade ufxTrade)
            {
                ufxTrade.UfxOrderSide = ufxTrade.UfxOrderSide?.Replace("_", "");
                return;
            }
            if (instance is UfxAsset ufxAsset)
            {
                // When 当前余额 is blank but both market values parse, the balance becomes 客户市值 minus
                // 期权市值, e.g. 1500 and 300 give 1200; otherwise a blank balance leaves equity as it
                // was read.
                if (string.IsNullOrEmpty(ufxAsset.UfxEnd) && double.TryParse(ufxAsset.UfxMarketValue, out var m)
                    && double.TryParse(ufxAsset.UfxOptionMarketValue, out var o))
                {
                    ufxAsset.UfxEnd = (m - o).ToString();
                }
                if (!string.IsNullOrEmpty(ufxAsset.UfxEnd))
                    ufxAsset.UfxProperty = ufxAsset.UfxEnd;
                return;
            }
        }
    }
}
