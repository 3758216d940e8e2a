/*
 * Maps shared configure keys to product-specific variants, so futures and option setting pages
 * keep separate values. SetProduct stores the current product in a static field. Every
 * SettingPageKeys property rewrites its ConfigureKeys string through GetProductKey on each read,
 * so the result follows the latest SetProduct call. The rewrite swaps the "-Future-" and
 * "-Option-" segments; SetProductKey does the same for an explicit product without touching the
 * static state.
 */
using Flight.Base;
namespace Flight.FutureTrader.SettingPage
{
    class SettingPageKeys
    {
        /// <summary>
        /// Changes the product for every later key lookup in the process, not just one page. Key
        /// strings read before the call keep the previous product's form.
        /// </summary>
        public static void SetProduct(ProductClass product)
        {
            SettingPageKeysExtension.Product = product;
        }

        /// <summary>
        /// Computed on each access rather than cached, so a string a caller has already stored does
        /// not follow a later SetProduct.
        /// </summary>
        public static string DefaultCloseOrderPrice => Sdk.ConfigureKeys.DefaultCloseOrderPrice.GetProductKey();
        public static string DefaultOrderPrice => Sdk.ConfigureKeys.DefaultOrderPrice.GetProductKey();
        public static string PointPositionListNum => Sdk.ConfigureKeys.PointPositionListNum.GetProductKey();
        public static string BackhandOrderType => Sdk.ConfigureKeys.BackhandOrderType.GetProductKey();
        public static string RatioPingCang => Sdk.ConfigureKeys.RatioPingCang.GetProductKey();
        public static string LockOrderType => Sdk.ConfigureKeys.LockOrderType.GetProductKey();
        public static string AccountClearOrderType => Sdk.ConfigureKeys.AccountClearOrderType.GetProductKey();
        public static string FirstTypeList => Sdk.ConfigureKeys.FirstTypeList.GetProductKey();
        public static string OrderConfirm => Sdk.ConfigureKeys.OrderConfirm.GetProductKey();
        public static string ThreeKeyDoubleClickFastClose => Sdk.ConfigureKeys.ThreeKeyDoubleClickFastClose.GetProductKey();
        public static string BackHandComfirm => Sdk.ConfigureKeys.BackHandConfirm.GetProductKey();
        public static string CloseAvailableConfirm => Sdk.ConfigureKeys.CloseAvailableConfirm.GetProductKey();
        public static string MoneyPercent => Sdk.ConfigureKeys.MoneyPercent.GetProductKey();
        public static string LotsMultiple => Sdk.ConfigureKeys.LotsMultiple.GetProductKey();
        public static string LotsPercent => Sdk.ConfigureKeys.LotsPercent.GetProductKey();
        public static string DefaultLotsGlobalPoint => Sdk.ConfigureKeys.DefaultLotsGlobalPoint.GetProductKey();
        public static string BasicPrice => Sdk.ConfigureKeys.BasicPrice.GetProductKey();
        public static string OverPriceGlobalPoint => Sdk.ConfigureKeys.OverPriceGlobalPoint.GetProductKey();
        public static string FollowPriceTriggeringConditions => Sdk.ConfigureKeys.FollowPriceTriggeringConditions.GetProductKey();
        public static string FollowingPrice => Sdk.ConfigureKeys.FollowingPrice.GetProductKey();
        public static string StopFollowPriceStep => Sdk.ConfigureKeys.StopFollowPriceStep.GetProductKey();
        public static string CondiDefaultOrderType => Sdk.ConfigureKeys.CondiDefaultOrderType.GetProductKey();
        public static string CondiExpire => Sdk.ConfigureKeys.CondiExpire.GetProductKey();
        public static string CondiPriceLimit => Sdk.ConfigureKeys.CondiPriceLimit.GetProductKey();
        public static string StopAutoWhenOpen => Sdk.ConfigureKeys.StopAutoWhenOpen.GetProductKey();

        public static string StopAutoAttachOnCondition => Sdk.ConfigureKeys.StopAutoAttachOnCondition.GetProductKey();
        public static string AutoStopDefaultStrategy => Sdk.ConfigureKeys.AutoStopDefaultStrategy.GetProductKey();
        public static string StopBasePrice => Sdk.ConfigureKeys.StopBasePrice.GetProductKey();
        public static string StopValidCount => Sdk.ConfigureKeys.StopValidCount.GetProductKey();
        public static string StopOrderPriceType => Sdk.ConfigureKeys.StopOrderPriceType.GetProductKey();
        public static string StopProfitPriceType => Sdk.ConfigureKeys.StopProfitPriceType.GetProductKey();
        public static string StopGlobalPoint => Sdk.ConfigureKeys.StopGlobalPoint.GetProductKey();
    }

    static class SettingPageKeysExtension
    {
        /// <summary>
        /// Process-wide mutable state, defaulting to Future until SetProduct is called.
        /// </summary>
        public static ProductClass Product = ProductClass.Future;
        /// <summary>
        /// With Product set to Option, "A-Future-B" becomes "A-Option-B"; with Future, it goes back
        /// to "A-Future-B". Replace rewrites every occurrence. A key without either segment, or any
        /// product other than Future or Option, comes back unchanged.
        /// </summary>
        public static string GetProductKey(this string key)
        {
            if (Product == ProductClass.Future)
                return key.Replace("-Option-", "-Future-");
            else if (Product == ProductClass.Option)
                return key.Replace("-Future-", "-Option-");
            return key;
        }

        /// <summary>
        /// Applies the same mapping driven by the product argument and leaves Product untouched, so
        /// a key can be converted for a product other than the current one.
        /// </summary>
        public static string SetProductKey(this string key,ProductClass product)
        {
            if (product == ProductClass.Future)
                return key.Replace("-Option-", "-Future-");
            else if (product == ProductClass.Option)
                return key.Replace("-Future-", "-Option-");
            return key;
        }

    }
}
