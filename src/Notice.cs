namespace Flight.FutureTrader
{
    /// <summary>
    /// One broker notice and the trade day ("yyyyMMdd") it was fetched.
    /// </summary>
    public class Notice
    {
        public string NoticeDate { get; set; }

        public string Content { get; set; }
    }
}
