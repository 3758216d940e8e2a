namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// 向算法服务器传数据需要带的头信息
    /// </summary>
    internal class CapitalUploadInfo
    {
        /// <summary>
        /// 登录账号
        /// </summary>
        public string AccountID { get; set; }

        /// <summary>
        /// 平台账号
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public string StartDate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public string EndDate { get; set; }

        /// <summary>
        /// 期货公司号
        /// </summary>
        public string Qsid { get; set; }

        /// <summary>
        /// 柜台代码
        /// </summary>
        public string Wtid { get; set; }
    }
}
