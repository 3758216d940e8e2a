using System;
using System.Threading.Tasks;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 账户分析：逐日请求结算单、解析入库并上传计算
    /// </summary>
    public interface IAccountAnalyze : IDisposable
    {
        /// <summary>
        /// 调试辅助参数，设置后从本地文件读取结算单
        /// </summary>
        DebugArg MockArg { get; set; }

        /// <summary>
        /// 后台获取默认起始时间（yyyyMMdd）
        /// </summary>
        string DefaultStartTime { get; set; }

        /// <summary>
        /// 是否后台分析
        /// </summary>
        bool IsBackgroundAnalyze { get; set; }

        event Action RequestSettlementSuccess;

        /// <summary>
        /// true - 新用户
        /// false - 老用户
        /// </summary>
        event Action<bool> RequestSettlementError;

        event Action<double> RequestSettlementProgressing;

        /// <summary>
        /// 开始分析；noLimit 为 true 时重新计算，不限请求的结算单个数
        /// </summary>
        Task StartAnalyzeAsync(bool noLimit = false);
    }
}
