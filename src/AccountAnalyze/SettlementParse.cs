/*
 * Turns a JSON settlement statement into typed row objects, stores each section as compact JSON
 * and returns the account header. Parse walks the top-level array, and each element's segment name
 * picks the row type a subclass supplies. GetParseModel fills public fields by matching their
 * SettlementDescriptor names against the attr headers, then calls the subclass hook
 * ProcessParseModel on each row. The segment whose name contains 交易结算单 becomes the
 * SettlementAccount. Currency is shared state: a 币种 column seen while reading rows is kept, then
 * copied to the account before the account is inserted and the sections are stored.
 */
using Flight.Base;
using Hevo.Sdk;
using Hevo.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// Subclasses supply the five row types and the per-row hook; the base class does all JSON
    /// reading and database writes.
    /// </summary>
    internal abstract class SettlementParse
    {
        #region 解析字段
        /// <summary>
        /// 资金状况字段
        /// </summary>
        const string PARSE_ASSET_FIELD = "资金状况";
        /// <summary>
        /// 出入金明细字段
        /// </summary>
        const string PARSE_BANK_FUTURES_SERIAL_FIELD = "出入金明细";
        /// <summary>
        /// 平仓明细字段
        /// </summary>
        const string PARSE_CLOSE_POSITION_FIELD = "平仓明细";
        /// <summary>
        /// 成交记录字段
        /// </summary>
        const string PARSE_TRADE_FIELD = "成交记录";
        /// <summary>
        ///  持仓明细字段
        /// </summary>
        const string PARSE_POSITION_DETAIL_FIELD = "持仓明细";
        /// <summary>
        /// 结算信息
        /// </summary>
        const string PARSE_SETTLEMENT_FIELD = "交易结算单";
        #endregion

        /// <summary>
        /// 账户名
        /// </summary>
        readonly string _accountID;
        /// <summary>
        /// 前置ID
        /// </summary>
        readonly string _qsid;
        /// <summary>
        /// 委托ID
        /// </summary>
        readonly string _wtid;
        /// <summary>
        /// 柜台类型
        /// </summary>
        readonly CounterType _counterType;
        /// <summary>
        /// 当前币种
        /// </summary>
        private string _currenycy;

        /// <summary>
        /// 资金状况类型
        /// </summary>
        protected abstract Type AssetType { get; set; }

        /// <summary>
        /// 出入金类型
        /// </summary>
        protected abstract Type BankSerialType { get; set; }

        /// <summary>
        /// 平仓类型
        /// </summary>
        protected abstract Type ClosePositionType { get; set; }

        /// <summary>
        /// 成交类型
        /// </summary>
        protected abstract Type TradeType { get; set; }

        /// <summary>
        /// 持仓类型
        /// </summary>
        protected abstract Type PositionDetailType { get; set; }

        /// <summary>
        /// 处理解析结果
        /// </summary>
        /// <param name="instance"></param>
        protected abstract void ProcessParseModel(ref object instance);

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="qsid"></param>
        /// <param name="wtid"></param>
        /// <param name="countertype"></param>
        private protected SettlementParse(string accountID, string qsid, string wtid, CounterType countertype)
        {
            this._accountID = accountID;
            this._qsid = qsid;
            this._wtid = wtid;
            this._counterType = countertype;
        }

        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="jsonStr"></param>
        public SettlementAccount Parse(string jsonStr)
        {
            // Each array element is expected to hold a segment name, an attr array of column
            // headers and a val holding one row or an array of rows.
            var jarray = JsonConvert.DeserializeObject(jsonStr) as JArray;
            // One list per section type; if the same segment name appears twice, the later
            // non-empty list replaces the earlier one.
            Dictionary<SettlementType, List<object>> dic = new Dictionary<SettlementType, List<object>>();
            SettlementAccount currentAccount = null;
            foreach (var jtoken in jarray.Children())
            {
                var segment = jtoken["segment"].ToString();
                switch (segment)
                {
                    case PARSE_ASSET_FIELD:
                        var assetList = GetParseModel(jtoken, AssetType);
                        // An empty list is not stored, so a section with no rows writes nothing;
                        // continue moves on to the next array element.
                        if (!assetList.Any())
                            continue;
                        dic[SettlementType.Asset] = assetList;
                        break;
                    case PARSE_BANK_FUTURES_SERIAL_FIELD:
                        var bankSerialList = GetParseModel(jtoken, BankSerialType);
                        if (!bankSerialList.Any())
                            continue;
                        dic[SettlementType.BankSerial] = bankSerialList;
                        break;
                    case PARSE_CLOSE_POSITION_FIELD:
                        var closePositionList = GetParseModel(jtoken, ClosePositionType);
                        if (!closePositionList.Any())
                            continue;
                        dic[SettlementType.ClosePosition] = closePositionList;
                        break;
                    case PARSE_TRADE_FIELD:
                        var tradeList = GetParseModel(jtoken, TradeType);
                        if (!tradeList.Any())
                            continue;
                        dic[SettlementType.Trade] = tradeList;
                        break;
                    case PARSE_POSITION_DETAIL_FIELD:
                        var positionDetailList = GetParseModel(jtoken, PositionDetailType);
                        if (!positionDetailList.Any())
                            continue;
                        dic[SettlementType.PositionDetail] = positionDetailList;
                        break;
                    default:
                        // Only segments whose name contains 交易结算单 are read as the account header;
                        // any other unmatched segment is ignored.
                        if (segment.Contains(PARSE_SETTLEMENT_FIELD))
                        {
                            currentAccount = GetParseAccount(jtoken);
                            // The key comes from the account, qsid and wtid given to the
                            // constructor, not from the statement text.
                            currentAccount.AccountKey = AccountAnalyzeDbManager.Instance.GetAccountKey(_accountID, _qsid, _wtid);
                            // ZhuBi is "0" when the segment name contains 逐笔 and "1" otherwise.
                            currentAccount.ZhuBi = segment.Contains("逐笔") ? "0" : "1";
                        }
                        break;
                }
            }
            // The account is inserted only after every segment is read, so a 币种 column in any
            // section, before or after the header, counts; with no header or no currency captured,
            // nothing is inserted, although the sections are still stored below.
            if (currentAccount != null && !string.IsNullOrEmpty(_currenycy))
            {
                currentAccount.Currency = _currenycy;
                AccountAnalyzeDbManager.Instance.InsertAccount(currentAccount);
            }
            foreach (var item in dic)
            {
                if (item.Value != null && item.Value.Any())
                {
                    // With no header segment, currentAccount is null, so the 统计日期 and 币种 codes
                    // come out null in every row.
                    string capitalContent = ConvertToCapitalFormat(item.Value, currentAccount).ToString();
                    // 去除回车换行
                    capitalContent = Regex.Replace(capitalContent, @"[\r\n ]", "");
                    // Each stored section carries the same account key and the header's date,
                    // which is null when no header was found.
                    SettlementDBModel model = new SettlementDBModel
                    {
                        AccountKey = AccountAnalyzeDbManager.Instance.GetAccountKey(_accountID, _qsid, _wtid),
                        Date = currentAccount?.Date,
                        Content = capitalContent
                    };
                    AccountAnalyzeDbManager.Instance.Insert(item.Key, model);
                }
            }
            return currentAccount;
        }

        #region 解析信息

        /// <summary>
        /// 获取结算信息类型
        /// </summary>
        /// <param name="jToken"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        List<object> GetParseModel(JToken jToken, Type type)
        {
            // Rows are matched to headers by position: header i pairs with element i of each row.
            var modelList = new List<object>();
            try
            {
                var attrToken = jToken["attr"];
                var valToken = jToken["val"];
                var fieldArray = type.GetFields();
                List<JToken> valList = new List<JToken>();
                // If val's first child is itself an array, val holds many rows, e.g.
                // [["a","b"],["c","d"]] gives two rows; otherwise val, e.g. ["a","b"], is taken as
                // one row.
                if (valToken.Children().FirstOrDefault() is JArray)
                    valList.AddRange(valToken.Children());
                else
                    valList.Add(valToken);

                foreach (var valitem in valList)
                {
                    var obj = Activator.CreateInstance(type);
                    foreach (var fieldInfo in fieldArray)
                    {
                        // Fields without a SettlementDescriptor are left unset; only the first
                        // such attribute on a field is used.
                        var customAttribute = fieldInfo.GetCustomAttributes(typeof(SettlementDescriptorAttribute), false);
                        if (customAttribute != null && customAttribute.Any())
                        {
                            var itemAttribute = customAttribute[0] as SettlementDescriptorAttribute;
                            // For each field, the headers are scanned from the left and the scan
                            // stops at the first header equal to the field's settlement name, so
                            // an earlier duplicate header wins.
                            for (int i = 0; i < attrToken.Children().Count(); i++)
                            {
                                var attrItem = attrToken.Children().ElementAt(i).ToString();
                                var attrVal = valitem.ElementAt(i).ToString();
                                if (attrItem == "币种")
                                {
                                    // Set as a side effect of the header scan, so the last 币种
                                    // value scanned, in any section, becomes the account currency.
                                    _currenycy = attrVal;
                                }
                                if (itemAttribute.SettleFieldName == attrItem)
                                {
                                    fieldInfo.SetValue(obj, attrVal);
                                    break;
                                }
                            }
                        }
                    }
                    // The hook runs after all fields are filled and before the row is added, so
                    // subclass edits are what gets stored.
                    ProcessParseModel(ref obj);
                    modelList.Add(obj);
                }
            }
            catch (Exception ex)
            {
                // On any exception, the rows already built are still returned and the rest of that
                // section is dropped.
                LogHelper.Trade.LogInfo($"GetParseModel error: {ex}");
            }
            return modelList;
        }

        /// <summary>
        /// 获取账户基础信息
        /// </summary>
        /// <param name="jToken"></param>
        /// <returns></returns>
        SettlementAccount GetParseAccount(JToken jToken)
        {
            // Header values come from val's direct children, so the header segment is read as a
            // single row.
            SettlementAccount account = null;
            try
            {
                var attrToken = jToken["attr"];
                var valToken = jToken["val"];
                account = new SettlementAccount();
                for (int i = 0; i < attrToken.Children().Count(); i++)
                {
                    var attrItem = attrToken.Children().ElementAt(i).ToString();
                    var attrVal = valToken.Children().ElementAt(i).ToString();
                    if (attrItem == "客户名称")
                    {
                        account.AccountName = attrVal;
                    }
                    if (attrItem == "日期")
                    {
                        //2019.10.18
                        if (_counterType == CounterType.CITIC3 && DateTime.TryParseExact(attrVal, "yyyy.MM.dd",
                            CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime time))
                        {
                            account.Date = time.ToString("yyyyMMdd");
                        }
                        else
                        {
                            account.Date = attrVal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The partly filled account is still returned, so fields after the failing column
                // stay null.
                LogHelper.Trade.LogError("GetParseAccount exception:" + ex.ToString());
            }
            return account;
        }

        /// <summary>
        /// 转成统一的结算单格式
        /// Key - 1001-9999
        /// </summary>
        /// <param name="list"></param>
        /// <param name="ctpAccount"></param>
        /// <returns></returns>
        JArray ConvertToCapitalFormat(List<object> list, SettlementAccount ctpAccount)
        {
            // Each row becomes one JSON object keyed by the field's CapitalCode, e.g. a UfxAsset
            // with UfxBegin "100" gives {"1002":"100", ...}; fields with an empty code are left
            // out.
            List<JObject> jObjList = new List<JObject>();
            foreach (var item in list)
            {
                JObject jObj = new JObject();
                var type = item.GetType();
                var fileds = type.GetFields();
                foreach (var field in fileds)
                {
                    var fieldAttributes = field.GetCustomAttributes(typeof(SettlementDescriptorAttribute), false);
                    if (fieldAttributes != null && fieldAttributes.Any())
                    {
                        var itemAttribute = fieldAttributes[0] as SettlementDescriptorAttribute;
                        var fieldValue = field.GetValue(item);
                        if (!string.IsNullOrEmpty(itemAttribute.CapitalCode))
                        {
                            // Date and currency columns take the header's values, not the row's
                            // own text, so every row of a statement carries the same date and
                            // currency.
                            if (itemAttribute.SettleFieldName == "统计日期")
                                jObj[itemAttribute.CapitalCode ?? ""] = ctpAccount?.Date;
                            else if (itemAttribute.SettleFieldName == "币种")
                                jObj[itemAttribute.CapitalCode ?? ""] = ctpAccount?.Currency;
                            else
                                jObj[itemAttribute.CapitalCode ?? ""] = fieldValue?.ToString();
                        }
                    }
                }
                jObjList.Add(jObj);
            }
            return new JArray(jObjList);
        }
        #endregion
    }
}
