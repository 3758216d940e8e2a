/*
 * Holds the debug settings that make the settlement handler read statements from files in a local
 * folder instead of querying the broker. Also holds the handler's disposal logic, which releases
 * the cancellation source created by StartAnalyzeAsync; the disposedValue flag makes repeated
 * Dispose calls do nothing.
 */
using System;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 调试时，通过本地文件模拟查询结算单
    /// </summary>
    public class DebugArg
    {
        /// <summary>
        /// 调试文件目录
        /// </summary>
        public string SettlementDir { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime BeginDate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// 当前模拟文件序号
        /// </summary>
        public int FileIndex { get; set; }
    }


    public partial class AccountSettlementHandler : IDisposable
    {
        #region IDisposable

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the cancellation source is released here. HandleSettlement disposes its
                    // own parser in its finally block.
                    _cancelTokenSource?.Dispose();
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
