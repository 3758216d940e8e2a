using System;
using System.Threading.Tasks;
using Flight.Base;
using Flight.Sdk.Business.AccountAnalyze;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 账户分析的协议与授权检查（不含界面，协议窗口由调用方传入）
    /// </summary>
    internal static class AccountAnalyzeAgreement
    {
        /// <summary>
        /// While the service asks for a signature, askAgreement shows the agreement and tells
        /// whether the user agreed; a refusal gives null. Otherwise the service's authorisation
        /// for the account is returned, null when there is none.
        /// </summary>
        internal static async Task<AccountAuth> TryGetAccountAnalyzeAuth(BrokerAccount account, Func<bool> askAgreement)
        {
            if (account == null)
            {
                return null;
            }

            var counter = CompanyCollection.GetCounter(account);
            if (await AccountAnalyzeWebHelper.GetIsNeedSign(account, counter?.OutCompanyID, counter?.OutCounterID) && !askAgreement())
            {
                return null;
            }

            return await AccountAnalyzeWebHelper.GetUserAuth(Hevo.Sdk.NewProtocol.CurrentToken.Info.UserID, account.AccountID, counter?.OutCompanyID, counter?.OutCounterID);
        }
    }
}
