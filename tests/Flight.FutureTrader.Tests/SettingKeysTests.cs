/*
 * Checks that stop and profit ticks stored as key/value pairs under
 * SettingPageKeys.StopGlobalPoint are what StopLossOpenOperate.TryGetVarietyStopPoint returns for
 * a contract. The class is in the HostState collection, so xUnit does not run it in parallel with
 * other tests of that collection.
 */
using System.Collections.Generic;
using Flight.Base;
using Flight.FutureTrader.SettingPage;
using Flight.Sdk;
using Hevo.Util;
using Ths.Sdk;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>Settings the setting pages write and the trading code reads.</summary>
    [Collection("HostState")]
    public class SettingKeysTests
    {
        [Fact]
        public void Common_stop_ticks_saved_as_the_stop_page_saves_them_are_the_ones_an_automatic_stop_uses()
        {
            // Gives the contract skt2409 a variety entry in the shared dictionary; the entry stays
            // there after the test.
            QuerySupport.VarietyInfos["skt"] = new VarietyInfo { Type = "skt", Market = Exchange_F.DCE, PriceStep = 1, TradeUnit = 10 };
            // The pairs of StopOrderParamSetWidget's save button.
            SettingManager.Instance.SetValuePairs(SettingPageKeys.StopGlobalPoint, new Dictionary<string, string>
            {
                { GlobalPointSettingType.Stop.ToString(), "7" },
                { GlobalPointSettingType.Profit.ToString(), "9" },
            });
            try
            {
                Assert.True(StopLossOpenOperate.TryGetVarietyStopPoint(new Code_F("skt2409"), out int loss, out int profit));
                Assert.Equal((7, 9), (loss, profit));
            }
            finally
            {
                // Blanks both keys in finally, so later tests do not inherit stop 7 and profit 9.
                SettingManager.Instance.SetValuePairs(SettingPageKeys.StopGlobalPoint, new Dictionary<string, string>
                {
                    { GlobalPointSettingType.Stop.ToString(), string.Empty },
                    { GlobalPointSettingType.Profit.ToString(), string.Empty },
                });
            }
        }
    }
}
