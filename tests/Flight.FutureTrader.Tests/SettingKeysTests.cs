using Flight.Base;
using Flight.FutureTrader.SettingPage;
using Flight.Sdk;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>Settings the setting pages write and the trading code reads.</summary>
    [Collection("HostState")]
    public class SettingKeysTests
    {
        [Fact]
        public void Stop_and_follow_price_settings_written_by_the_pages_are_read_by_the_trading_code_whatever_page_product()
        {
            SettingPageKeys.SetProduct(ProductClass.Option);
            try
            {
                SettingManager.Instance.SetValue(SettingPageKeys.StopValidCount, "3");
                SettingManager.Instance.SetValue(SettingPageKeys.FollowPriceTriggeringConditions, "5");
                SettingManager.Instance.SetValue(SettingPageKeys.FollowingPrice, "市价");
                SettingManager.Instance.SetValue(SettingPageKeys.StopFollowPriceStep, "不终止");
                SettingManager.Instance.SetValuePairs(SettingPageKeys.StopGlobalPoint, new System.Collections.Generic.Dictionary<string, string> { ["Loss"] = "7" });

                Assert.Equal("3", SettingManager.Instance.GetValue(ConfigureKeys.StopValidCount));
                Assert.Equal("5", SettingManager.Instance.GetValue(ConfigureKeys.FollowPriceTriggeringConditions));
                Assert.Equal("市价", SettingManager.Instance.GetValue(ConfigureKeys.FollowingPrice));
                Assert.Equal("不终止", SettingManager.Instance.GetValue(ConfigureKeys.StopFollowPriceStep));
                Assert.Equal("7", SettingManager.Instance.GetValueByAttributeName(ConfigureKeys.StopGlobalPoint, "Loss"));
            }
            finally
            {
                SettingPageKeys.SetProduct(ProductClass.Future);
            }
        }
    }
}
