/*
 * Sets up the shared settlement parser for the FIX counter by giving the base one model type per
 * statement section (asset, bank serial, closed position, trade, position detail) and passing
 * CounterType.FIX. ProcessParseModel then tidies a parsed model in place: a signed bank amount is
 * split into separate in and out columns, and direction and offset text is trimmed.
 */
using Flight.Base;
using System;

namespace Flight.FutureTrader.AccountAnalyze
{
    class FixParse : SettlementParse
    {
        protected override Type AssetType { get; set; } = typeof(FixAsset);
        protected override Type BankSerialType { get; set; } = typeof(FixBankSerial);
        protected override Type ClosePositionType { get; set; } = typeof(FixClosePosition);
        protected override Type TradeType { get; set; } = typeof(FixTrade);
        protected override Type PositionDetailType { get; set; } = typeof(FixPositionDetail);

        internal FixParse(string accountID, string qsid, string wtid) : base(accountID, qsid, wtid,CounterType.FIX)
        {
        }


        protected override void ProcessParseModel(ref object instance)
        {
            var asset = instance as FixBankSerial;
            if (asset!=null)
            {
                double d;
                // If the amount does not parse, both columns stay as they were. Otherwise "-500"
                // gives out "500" and in "0.00", and "1200" gives in "1200" and out "0.00".
                if(double.TryParse(asset.FixAmount,out d))
                {
                    if(d<0)
                    {
                        asset.FixOutCount = Math.Abs(d).ToString();
                        asset.FixInCount = "0.00";
                    }
                    else
                    {
                        asset.FixInCount = asset.FixAmount;
                        asset.FixOutCount = "0.00";
                    }
                }

                return;
            }

            var closePosition = instance as FixClosePosition;
            if (closePosition!=null)
            {
                // Removing 入 and 出 turns a direction such as "买入" into "买".
                closePosition.FixOrderSide = closePosition.FixOrderSide.Replace("入", "").Replace("出", "");
                return;
            }

            var trade = instance as FixTrade;
            if (trade!=null)
            {
                trade.FixOrderSide = trade.FixOrderSide.Replace("入", "").Replace("出", "");
                // Removing 仓 turns "开仓" into "开".
                trade.FixOffset = trade.FixOffset.Replace("仓", "");
                return;
            }


            var position = instance as FixPositionDetail;
            if(position!=null)
            {
                position.FixOrderSide = position.FixOrderSide.Replace("入", "").Replace("出", "");
            }


        }

    }
}
