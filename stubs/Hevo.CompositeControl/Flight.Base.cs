// Stand-in for the absent host platform: the shared data model of the trading client
// (Flight.Base). Accounts, results, orders, positions, assets, companies and counters as the
// module reads them, with the enums of the order and position fields.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Flight.TradeCenter;
using Flight.TradeCore;
using Flight.TradeCenter.DataCenter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Flight
{
    public enum FlightSystemButtonType
    {
        Minimize, Maximize, Close, CloseButton = Close,
    }
}

namespace Flight.Company
{
    /// <summary>
    /// Numbered as the company list server's CompanyTypes: the company editor saves its companies
    /// as 0, and the company picker lists them as trade companies.
    /// </summary>
    public enum CompanyType { TradeCompany, Normal, SimulatedTradeCompany }
}

namespace Flight.Base
{
    /// <summary>A futures account at one company and counter. Equal when the ids are equal.</summary>
    public class BrokerAccount
    {
        public BrokerAccount() { }

        /// <summary>An account from its unique id, as GetUniqueAccountID writes it.</summary>
        public BrokerAccount(string uniqueAccountID)
        {
            var parts = (uniqueAccountID ?? string.Empty).Split(new[] { '_' }, 3);
            if (parts.Length < 3) return;
            CompanyID = parts[0];
            CounterID = int.TryParse(parts[1], out int counter) ? counter : 0;
            AccountID = parts[2];
        }

        public string AccountID { get; set; }
        public string CompanyID { get; set; }
        public int CounterID { get; set; }
        public string Password { get; set; }
        public string PIN { get; set; }
        public int ApiID { get; set; }

        /// <summary>Company, counter and account id; empty for an account without an id (a row of several accounts).</summary>
        public string GetUniqueAccountID() => string.IsNullOrEmpty(AccountID) ? string.Empty : $"{CompanyID}_{CounterID}_{AccountID}";

        public BrokerAccount DeepCopy() => (BrokerAccount)MemberwiseClone();

        public override bool Equals(object obj) => obj is BrokerAccount other && other.GetUniqueAccountID() == GetUniqueAccountID();

        public override int GetHashCode() => GetUniqueAccountID().GetHashCode();

        public static bool operator ==(BrokerAccount a, BrokerAccount b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));

        public static bool operator !=(BrokerAccount a, BrokerAccount b) => !(a == b);

        public override string ToString() => AccountID;
    }

    /// <summary>The outcome of a call: ErrorNo 0 is success.</summary>
    public class ResultInfo
    {
        public ResultInfo() { }

        public ResultInfo(int errorNo, string errorMsg)
        {
            ErrorNo = errorNo;
            ErrorMsg = errorMsg;
        }

        public int ErrorNo { get; set; }
        public string ErrorMsg { get; set; }
        public bool IsError => ErrorNo != 0;

        public override string ToString() => $"{ErrorNo}:{ErrorMsg}";
    }

    public class ResultInfo<T> : ResultInfo
    {
        public ResultInfo() { }

        public ResultInfo(int errorNo, string errorMsg) : base(errorNo, errorMsg) { }

        public ResultInfo(int errorNo, string errorMsg, T data) : base(errorNo, errorMsg) { Data = data; }

        public T Data { get; set; }
    }

    /// <summary>Numbered from 1, as the chart-line messages carry it (1 buy, 2 sell).</summary>
    public enum OrderSide
    {
        [Description("买")] Buy = 1,
        [Description("卖")] Sell = 2,
        BUY = Buy, Bid = Buy, BIDDER = Buy, Long = Buy,
        SELL = Sell, Ask = Sell, OFFERER = Sell,
    }

    public enum PosSide
    {
        [Description("多")] Long = 0,
        [Description("空")] Short = 1,
        [Description("")] EmptySide = 2,
        Buy = Long, PosLong = Long,
        Sell = Short, PosShort = Short,
    }

    /// <summary>Numbered from 1, as the chart-line messages carry it (1 open, 2 close).</summary>
    public enum Offset
    {
        [Description("开仓")] Open = 1,
        [Description("平仓")] Close = 2,
        [Description("平今")] CloseToday = 3,
        [Description("平昨")] CloseYesterday = 4,
        [Description("强平")] EliminatePosition = 5,
        [Description("未知")] Unknown = 6,
        OpenPosition = Open, 开仓 = Open, Half = Close,
    }

    public enum OrderType
    {
        [Description("限价")] Limit = 0,
        [Description("市价")] Market = 1,
        [Description("对手价")] Cpt = 2,
        [Description("排队价")] Queue = 3,
        [Description("最新价")] Last = 4,
        [Description("超价")] OverPrice = 5,
        [Description("条件最新价")] ConditionLast = 6,
        [Description("即成剩撤")] BreakPriceOrder = 7,
        [Description("中间价")] MiddlePrice = 8,
        LimitPrice = Limit, LimitOrder = Limit, LimitedPrice = Limit, XianJia = Limit, LimitPriceOrder = Limit, 限价 = Limit, Limitprice = Limit,
        MarketPrice = Market, AtMarket = Market, MarketPriceOrder = Market, QBuyOrder = Market,
        OpponentPrice = Cpt, Opponent = Cpt, 对方最优 = Cpt, BestPriceOrder = Cpt,
        QueuePrice = Queue, 本方最优 = Queue, Line = Queue,
        LastPrice = Last, LastPriceOrder = Last, CurrentPrice = Last, 最新价 = Last,
        ShouBanJia = OverPrice, LimitOver = OverPrice, 超价 = OverPrice,
        即成剩撤 = BreakPriceOrder,
    }

    public enum ProductClass
    {
        NONE = 0,
        [Description("期货")] Future = 1,
        [Description("期权")] Option = 2,
        [Description("套利")] Arbitrage = 3,
        [Description("TAS")] TAS = 4,
        [Description("期转现")] 期转现 = 5,
        Futures = Future, FUTURE = Future, future = Future, HOME_FUTURES = Future, 期货 = Future, Financial = Future, ProDllarFixed = Future, Commodity = Future, Comm = Future,
        Options = Option, OPTION = Option, option = Option, Opion = Option, HOME_OPTION = Option, 期权 = Option, Index = Option, GuZhi = Option, CdPrcious = Option, OtherFtrIndex = Option,
        arbitrage = Arbitrage, ARBITRAGE = Arbitrage, Combination = Arbitrage, HeavyMetal = Arbitrage,
    }

    public enum TradeType
    {
        None = 0, Common = 1, OrderSend = 2, Cancel = 3, Basis = 4, 未知 = None,
    }

    public enum CounterType
    {
        CTP, UFX, FTDC, FIX, FEMAS, TORA, MINI, KSGOLD, CITIC3, HYSDX, Q7, QDJIN, SLJIN, XN, standardCounterType,
    }

    public enum Exchange_F
    {
        [Description("上期所")] SHFE = 0,
        [Description("能源中心")] INE = 1,
        [Description("大商所")] DCE = 2,
        [Description("郑商所")] CZCE = 3,
        [Description("中金所")] CFFEX = 4,
        [Description("广期所")] GFEX = 5,
        [Description("深交所")] SZ = 6,
        [Description("IDEALPRO")] IDEALPRO = 7,
        [Description("TAS")] TRAS = 8,
        F_SHFE = SHFE, SHF = SHFE, Shanghai = SHFE, F_INE = INE, SHE = INE, XDCE = DCE,
        ChinaFinancialFuturesExchange = CFFEX, FIN = CFFEX, ZJ = CFFEX,
    }

    public enum Currency
    {
        [Description("人民币")] CNY,
    }

    public enum FuturesDataType
    {
        Condition, StopOrder, 专业版配置上传开关, 国信ApiConfig,
    }

    public class OrderInfo
    {
        public BrokerAccount BrokerAccount { get; set; }
        public string OrderID { get; set; }
        public string ParentOrderID { get; set; }
        public string ConfirmID { get; set; }
        public string ReportID { get; set; }
        public string OrderRef { get; set; }
        public int FrontID { get; set; }
        public string SessionID { get; set; }
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
        public ProductClass ProductClass { get; set; } = ProductClass.Future;
        public OrderSide OrderSide { get; set; }
        public Offset Offset { get; set; }
        public OrderType OrderType { get; set; }
        public HedgeFlag HedgeFlag { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }
        public int Filled { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime OrderTime { get; set; } = DateTime.Now;
        public string StatusMsg { get; set; }

        /// <summary>A working order: sent and not yet fully filled or cancelled.</summary>
        public bool IsOpen() => Status == OrderStatus.Active || Status == OrderStatus.NoTradeQueueing || Status == OrderStatus.PartTradedQueueing || Status == OrderStatus.PreBeforeSend;

        public OrderInfo DeepCopy() => (OrderInfo)MemberwiseClone();
    }

    /// <summary>Per-position ratios computed for display.</summary>
    public class PositionInfoEx
    {
        public double FundRatio { get; set; }
        public double ProfitRatio { get; set; }
        public double ProfitUnit { get; set; }
    }

    public class PositionInfo
    {
        public BrokerAccount BrokerAccount { get; set; }
        public string Symbol { get; set; }
        public Exchange_F Exchange { get; set; }
        public ProductClass ProductClass { get; set; } = ProductClass.Future;
        public PosSide PosSide { get; set; }
        public HedgeFlag HedgeFlag { get; set; }
        /// <summary>Total lots held.</summary>
        public int Position { get; set; }
        public int TodayPositon { get; set; }
        /// <summary>Lots of today's position that can still be closed.</summary>
        public int TodayEnablePosition { get; set; }
        /// <summary>Lots frozen by working close orders.</summary>
        public int Frozen { get; set; }
        public int ArbitragePosition { get; set; }
        public int TasPosition { get; set; }
        public double TasPositionCost { get; set; }
        public double OpenAvgPrice { get; set; }
        public double HoldAvgPrice { get; set; }
        public double DropIncome { get; set; }
        public double DropIncomeFloat { get; set; }
        public double Margin { get; set; }
        public double MarketValue { get; set; }
        public PositionInfoEx PositionInfoEx { get; set; } = new PositionInfoEx();

        public PositionInfo DeepCopy()
        {
            var copy = (PositionInfo)MemberwiseClone();
            copy.PositionInfoEx = (PositionInfoEx)PositionInfoEx?.GetType().GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(PositionInfoEx, null);
            return copy;
        }
    }

    public class AssetInfo
    {
        public BrokerAccount BrokerAccount { get; set; }
        public Currency Currency { get; set; } = Currency.CNY;
        public double PreBalance { get; set; }
        public double CurrentBalance { get; set; }
        public double Available { get; set; }
        public double Withdraw { get; set; }
        public double Margin { get; set; }
        public double FrozenMargin { get; set; }
        public double FrozenCommission { get; set; }
        public double FrozenBalance { get; set; }
        public double Commission { get; set; }
        public double CloseProfit { get; set; }
        public double DropIncome { get; set; }
        public double InBalance { get; set; }
        public double OutBalance { get; set; }
        public double MarketValue { get; set; }
        public double OptionBalance { get; set; }
        public double Premium { get; set; }
        public double MortgageIn { get; set; }
        public double MortgageOut { get; set; }
        public double MortgageAvailable { get; set; }
        public double MortgageableFund { get; set; }
    }

    /// <summary>Trading parameters of one variety (product), keyed by variety code.</summary>
    public class VarietyInfo
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public Exchange_F Market { get; set; }
        public ProductClass ProductClass { get; set; } = ProductClass.Future;
        public double PriceStep { get; set; }
        public int TradeUnit { get; set; }
        public double BidUnit { get; set; } = 1;
        public string UnitName { get; set; }
        public string PriceUnit { get; set; }
    }

    /// <summary>An option as the quote side names it and as the exchange names it.</summary>
    public class OptionCodeInfo
    {
        public string THSCode { get; set; }
        public string ExchangeCode { get; set; }
    }

    /// <summary>
    /// The host's reference data: the variety table, the contracts the quote side lists, the
    /// market codes of the exchanges and the company list. The tables hold what the host's
    /// reference data puts in (and the company list what the company editor uploads); nothing is
    /// loaded from a server here.
    /// </summary>
    public class QuerySupport
    {
        static QuerySupport()
        {
            foreach (Exchange_F exchange in Enum.GetValues(typeof(Exchange_F)))
            {
                string code = exchange.ToString();
                if (MarketFutDic.ContainsKey(exchange)) continue;
                MarketFutDic[exchange] = code;
                Hevo.Core.Market.Register(code, Hevo.Core.MarketKind.HomeFutures);
                Hevo.Core.Market.Register(code + OptionSuffix, Hevo.Core.MarketKind.HomeOption);
                Hevo.Core.Market.Register(code + SpreadSuffix, Hevo.Core.MarketKind.Arbitrage);
            }
        }

        private const string OptionSuffix = "-OPT", SpreadSuffix = "-SP";

        /// <summary>Varieties by variety code, filled by the host's reference data.</summary>
        public static System.Collections.Concurrent.ConcurrentDictionary<string, VarietyInfo> VarietyInfos { get; } = new System.Collections.Concurrent.ConcurrentDictionary<string, VarietyInfo>();

        /// <summary>Contracts listed by the quote side.</summary>
        public static List<Flight.Sdk.ContractInfo> ContractInfosFromQuotes { get; } = new List<Flight.Sdk.ContractInfo>();

        public static List<OptionCodeInfo> OptionCodes { get; } = new List<OptionCodeInfo>();

        /// <summary>The quote side's futures market code of each exchange.</summary>
        public static Dictionary<Exchange_F, string> MarketFutDic { get; } = new Dictionary<Exchange_F, string>();

        private static string MarketOf(Ths.Sdk.Code_F code)
        {
            string market = MarketFutDic.TryGetValue(code.Exchange, out var m) ? m : code.Exchange.ToString();
            if (code.ProductClass == ProductClass.Option) return market + OptionSuffix;
            return code.ProductClass == ProductClass.Arbitrage ? market + SpreadSuffix : market;
        }

        /// <summary>The quote-side security of a contract symbol.</summary>
        public static Hevo.Core.Security ConvertSymbolToSecurity(string symbol)
        {
            var code = new Ths.Sdk.Code_F(symbol);
            return code.IsBad ? Hevo.Core.Security.BadSecurity : new Hevo.Core.Security(MarketOf(code), code.InstrumentId);
        }

        /// <summary>The quote side's code and market of a contract.</summary>
        public static bool GetTHSMarketCode(Ths.Sdk.Code_F code, out string thsCode, out string market)
        {
            thsCode = code?.InstrumentId;
            market = code == null || code.IsBad ? null : MarketOf(code);
            return market != null;
        }

        public static string GetJALSAVANCode(Ths.Sdk.Code_F code) => code?.InstrumentId;

        public static string GetJALSAVANMarket(Ths.Sdk.Code_F code) => code == null || code.IsBad ? null : MarketOf(code);

        public static bool GetJALSAVANMarketCode(Ths.Sdk.Code_F code, out string varietyCode, out string market)
        {
            varietyCode = code?.GetVarietyCode();
            market = GetJALSAVANMarket(code);
            return !string.IsNullOrEmpty(varietyCode) && market != null;
        }

        /// <summary>Loads the variety table; what the host's reference data put in stays.</summary>
        public static Task InitVariety(bool supportOption, bool supportArbitrage) => Task.CompletedTask;

        /// <summary>Builds the tradable contract list from the quote side's contracts; true when any is known.</summary>
        public static Task<bool> InitTradeContractInfosByQuotesAsync(bool supportOption, bool supportArbitrage)
            => Task.FromResult(ContractInfosFromQuotes.Count > 0 || VarietyInfos.Count > 0);

        /// <summary>Fills CompanyCollection with the companies of the company list server.</summary>
        public static async Task InitCompany()
            => CompanyCollection.Companies = (await GetCompanies()).Select(c => (ICompany)new CompanyItem
            {
                CompanyID = c.CompanyId,
                CompanyName = c.Name,
                AppID = c.AppId,
                CompanyType = (Flight.Company.CompanyType)c.CompanyTypes,
                CounterList = c.Counters?.Select(s => new Counter
                {
                    CounterID = s.CounterId,
                    CounterName = s.CounterName,
                    CounterType = s.CounterTypes,
                    BrokerID = s.BrokerId,
                    AuthCode = s.AuthCode,
                    EntrustWay = s.EntrustWay,
                    ApiInfos = s.ApiInfoList?.Select(a => new ApiInfo { ApiID = a.ApiId, ApiName = a.ApiName, TradeIP = a.TradeIp, IsFens = a.IsFens }).ToList(),
                }).ToList(),
            }).ToList();

        /// <summary>
        /// The company list server (the maker's, absent): the companies the host put in. Once the
        /// upload switch reads "true", the list uploaded under 国信ApiConfig takes their place.
        /// </summary>
        public static List<Ths.Sdk.FuturePro.ServerCompany> ServerCompanies { get; } = new List<Ths.Sdk.FuturePro.ServerCompany>();

        /// <summary>The key of the company list's upload envelope (AES with a zero IV, Base64), as the company editor writes it.</summary>
        private const string CompanyUploadKey = "AES_KEY_16_BYTES";

        /// <summary>A copy of the company list server's list.</summary>
        public static Task<List<Ths.Sdk.FuturePro.ServerCompany>> GetCompanies()
        {
            var backup = Ths.Sdk.FuturePro.FuturesDataBackupManager.Instance;
            string uploaded = backup.GetData(FuturesDataType.专业版配置上传开关.ToString()) == "true" ? backup.GetData(FuturesDataType.国信ApiConfig.ToString()) : null;
            var companies = uploaded == null ? ServerCompanies
                : JObject.Parse(Hevo.Util.Cryptography.AESDecrypt(CompanyUploadKey, uploaded, new string('\0', 16), false))["ResultList"].ToObject<List<Ths.Sdk.FuturePro.ServerCompany>>();
            return Task.FromResult(new List<Ths.Sdk.FuturePro.ServerCompany>(companies));
        }

        /// <summary>Shows a company's notice to the user; the maker's notice server is not available.</summary>
        public static Task HandleCompanyNotice(string companyName, string userAccount) => Task.CompletedTask;

        /// <summary>Checks a counter authentication file: an empty name needs none; a named file must exist.</summary>
        public static Task<bool> LoadAuthFile(string authFile)
            => Task.FromResult(string.IsNullOrWhiteSpace(authFile) || File.Exists(Path.Combine(ApplicationHelper.BaseDirectory, authFile)));

        /// <summary>Checks a counter root certificate file the same way.</summary>
        public static Task<bool> LoadCertFile(string certFile, string companyID, string address)
            => Task.FromResult(string.IsNullOrWhiteSpace(certFile) || File.Exists(Path.Combine(ApplicationHelper.BaseDirectory, certFile)));
    }

    public class TradeGroup
    {
        public string GroupID { get; set; }
        public string GroupName { get; set; }
        public TradeGroupStrategy OrderStrategy { get; set; }
    }

    public class TradeAccount
    {
        public BrokerAccount BrokerAccount { get; set; }
        public string GroupID { get; set; }
        public string UserName { get; set; } = string.Empty;
        public decimal OrderMultiple { get; set; } = 1;
        public int OrderShare { get; set; } = 1;
        public int Sequence { get; set; }
        public bool IsAvailable { get; set; } = true;
    }

    public class ApiInfo
    {
        public int ApiID { get; set; }
        public string ApiName { get; set; }
        public string TradeIP { get; set; }
        public string QuoteIP { get; set; }
        public bool IsFens { get; set; }
    }

    /// <summary>One trading counter (front system) of a company.</summary>
    public class Counter
    {
        public int CounterID { get; set; }
        public string CounterName { get; set; }
        public CounterType CounterType { get; set; }
        public string BrokerID { get; set; }
        public string AuthCode { get; set; }
        public string AuthFile { get; set; }
        public string CertFile { get; set; }
        public string EntrustWay { get; set; }
        public string OutCompanyID { get; set; }
        public string OutCounterID { get; set; }
        public List<ApiInfo> ApiInfos { get; set; } = new List<ApiInfo>();
        public Flight.TradeCore.CounterEx Extension { get; set; }
    }


    public interface ICompany
    {
        string CompanyID { get; }
        string CompanyName { get; }
        string AppID { get; }
        /// <summary>The group the company is listed under in the company picker.</summary>
        string Category { get; }
        Company.CompanyType CompanyType { get; }
        List<Counter> CounterList { get; }
    }

    /// <summary>A futures company as listed in the host's company list.</summary>
    public class CompanyItem : ICompany
    {
        public string CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string AppID { get; set; }
        public string Category { get; set; }
        public Flight.Company.CompanyType CompanyType { get; set; }
        public List<Counter> CounterList { get; set; } = new List<Counter>();
    }

    /// <summary>The host's list of futures companies and their counters.</summary>
    public static class CompanyCollection
    {
        public static List<ICompany> Companies { get; set; } = new List<ICompany>();

        public static Counter GetCounter(BrokerAccount account)
        {
            if (account == null) return null;
            return Companies?.Find(c => c.CompanyID == account.CompanyID)?.CounterList.Find(c => c.CounterID == account.CounterID);
        }

        /// <summary>Whether the company is a simulated-trading company.</summary>
        public static bool IsMoNi(string companyID)
        {
            var company = Companies?.Find(c => c.CompanyID == companyID);
            return company != null && company.CompanyType == Flight.Company.CompanyType.SimulatedTradeCompany;
        }

        public static bool IsMoNi(BrokerAccount account) => account != null && IsMoNi(account.CompanyID);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class OrderStrategyAttribute : Attribute
    {
        public OrderStrategyAttribute(string name, string description = null)
        {
            Name = name;
            Description = description ?? name;
        }

        public string Name { get; }
        public string Description { get; }
    }


    public interface INewThemeColorChangedInterface { }

    /// <summary>Numeric helpers of the host, also reachable as extension methods.</summary>
    public static class Extension
    {
        public static double Divide(double a, double b, double zeroResult = 0d) => ValueExtensions.Divide(a, b, zeroResult);

        public static int GetDecimalNumber(double value) => ValueExtensions.GetDecimalNumber(value);

        public static decimal ToDecimal(double value) => (decimal)value;

        public static bool ValidAsDouble(string text, out double value) => double.TryParse(text, out value);
    }

    public static class JsonHelper
    {
        public static string SerializeObjectByModel(object model) => JsonConvert.SerializeObject(model);

        public static JObject GetJObjectByString(string json)
        {
            try { return JObject.Parse(json); }
            catch (JsonException) { return null; }
        }

        public static T DeserializeObjectByString<T>(string json, bool throwOnError = true)
        {
            try { return JsonConvert.DeserializeObject<T>(json); }
            catch (JsonException) when (!throwOnError) { return default(T); }
        }
    }

    public static class Logger
    {
        public static void LogInfo(string message) => Hevo.Util.LogHelper.Trade.LogInfo(message);

        public static void LogError(string message) => Hevo.Util.LogHelper.Trade.LogError(message);

        public static void LogError(Exception ex, string message) => Hevo.Util.LogHelper.Trade.LogError(message + " " + ex);
    }

    public static class ApplicationHelper
    {
        public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public static string GetExeVersion() => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0.0";
    }

    /// <summary>HTTP requests of the host, on HttpClient.</summary>
    public static class HttpHelper
    {
        private static readonly HttpClient Client = new HttpClient();

        private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, string contentType, int timeoutMs, string body, string cookie)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null) request.Content = new StringContent(body, System.Text.Encoding.UTF8, contentType ?? "application/x-www-form-urlencoded");
            if (!string.IsNullOrEmpty(cookie)) request.Headers.TryAddWithoutValidation("Cookie", cookie);
            using (var cts = new System.Threading.CancellationTokenSource(timeoutMs))
                return await Client.SendAsync(request, cts.Token).ConfigureAwait(false);
        }

        public static async Task<string> FlightHttpGetStringAsync(string url, string contentType, int timeoutMs, string body = null)
        {
            try
            {
                var response = await SendAsync(body == null ? HttpMethod.Get : HttpMethod.Post, url, contentType, timeoutMs, body, null).ConfigureAwait(false);
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is InvalidOperationException) { return null; }
        }

        public static async Task<string> HttpGetStringAsync(string url, string contentType, int timeoutMs, string body, object headers, string cookie)
        {
            try
            {
                var response = await SendAsync(body == null ? HttpMethod.Get : HttpMethod.Post, url, contentType, timeoutMs, body, cookie).ConfigureAwait(false);
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is InvalidOperationException) { return null; }
        }

        public static async Task<byte[]> HttpByteArrayAsync(string url, string body, string contentType, int timeoutMs)
        {
            try
            {
                var response = await SendAsync(body == null ? HttpMethod.Get : HttpMethod.Post, url, contentType, timeoutMs, body, null).ConfigureAwait(false);
                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is InvalidOperationException) { return null; }
        }
    }
}

namespace Jalsavan.Sdk
{
    /// <summary>The later generation's name for the host's reference data.</summary>
    public class QuerySupport : Flight.Base.QuerySupport { }
}
