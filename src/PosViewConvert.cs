using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Flight.Base;
using Flight.TradeCenter;

namespace Flight.FutureTrader.Controls.Condition
{
    /// <summary>
    /// 持仓表格转换: turns a position into the cells of a row of the position grid and a row back
    /// into a position. The row keeps everything it needs for that in its cells (the hidden
    /// 账户编号, 交易所, 交易类型 and 投保 among them), so a position read back from a row is the one
    /// the row shows, its amounts as rounded for display.
    /// </summary>
    internal static class PosViewConvert
    {
        /// <summary>
        /// The position a row shows; null for no row, for the total row (it has no contract code)
        /// and for a row the grid has already dropped on a refresh.
        /// </summary>
        public static PositionInfo ToPositionInfo(DataRow row)
        {
            if (row == null || row.RowState == DataRowState.Detached || row.RowState == DataRowState.Deleted)
            {
                return null;
            }
            string symbol = GetText(row, "合约号");
            if (string.IsNullOrEmpty(symbol))
            {
                return null;
            }

            var position = new PositionInfo
            {
                BrokerAccount = new BrokerAccount(GetText(row, "账户编号")),
                Symbol = symbol,
                Exchange = FromDescription<Exchange_F>(GetText(row, "交易所")),
                ProductClass = FromDescription<ProductClass>(GetText(row, "交易类型")),
                HedgeFlag = FromDescription<HedgeFlag>(GetText(row, "投保")),
                Position = GetInt(row, "总仓"),
                TodayPositon = GetInt(row, "今仓"),
                TodayEnablePosition = GetInt(row, "今可用"),
                TasPosition = GetInt(row, "TAS仓位"),
                TasPositionCost = GetDouble(row, "TAS成本"),
                OpenAvgPrice = GetDouble(row, "开仓均价"),
                HoldAvgPrice = GetDouble(row, "持仓均价"),
                DropIncome = GetDouble(row, "盯市浮盈"),
                DropIncomeFloat = GetDouble(row, "逐笔浮盈"),
                Margin = GetDouble(row, "保证金"),
                MarketValue = GetDouble(row, "价值"),
                PositionInfoEx = new PositionInfoEx
                {
                    ProfitUnit = GetDouble(row, "盈利价差"),
                    ProfitRatio = GetPercent(row, "浮盈比例"),
                    FundRatio = GetPercent(row, "资金占比")
                }
            };
            // Option rows show the side in 买卖, other rows in 多空.
            position.PosSide = GetPosSide(GetText(row, position.ProductClass == ProductClass.Option ? "买卖" : "多空"));
            // The grid shows the available lots; the frozen ones are what is missing of the
            // total, e.g. 10 held and 7 available gives 3 frozen.
            position.Frozen = position.Position - GetInt(row, "可用");
            return position;
        }

        /// <summary>
        /// Writes the values of the dictionary into the row, each into the column of its key as
        /// BuildCell shows it; columns without a key keep what they hold.
        /// </summary>
        public static void BuildDataRow(ColumnConfig[] columnConfigs, DataRow row, Dictionary<string, object> dict)
        {
            BuildDataRow(columnConfigs.Select(config => (config.Name, config.ColumnType, config.ColorType)), row, dict);
        }

        /// <summary>
        /// BuildDataRow for columns given by name, type and colour type.
        /// </summary>
        internal static void BuildDataRow(IEnumerable<(string Name, ColumnType ColumnType, ColumnColorType ColorType)> columns, DataRow row, Dictionary<string, object> dict)
        {
            foreach (var column in columns)
            {
                if (dict.TryGetValue(column.Name, out object value))
                {
                    row[column.Name] = BuildCell(column.Name, column.ColumnType, column.ColorType, value);
                }
            }
        }

        /// <summary>
        /// A value as a column of the type shows it: numbers as they are, prices and amounts
        /// rounded to 3 decimals, percentages from a ratio (0.125 shows as 12.50%). Amounts of a
        /// RiseByZero column are drawn as a rise above 0 and as a fall below it; 多/空 and 买/卖
        /// are drawn as a rise and a fall. A string value is shown as it is.
        /// </summary>
        private static RowValue BuildCell(string columnName, ColumnType columnType, ColumnColorType colorType, object value)
        {
            if (value is string || value == null || columnType == ColumnType.String || columnType == ColumnType.Number)
            {
                string text = Convert.ToString(value);
                return new RowValue(text, columnType == ColumnType.String ? QueryStyle.GetBrushKey(columnName, text) : BrushKeys.C1);
            }
            double number = Convert.ToDouble(value);
            string shown = columnType == ColumnType.Percentage ? number.FormatPercent("0.00") : Math.Round(number, 3).ToString();
            return new RowValue(shown, colorType == ColumnColorType.RiseByZero ? QueryStyle.GetBrushKeyForProfit(number) : BrushKeys.C1);
        }

        /// <summary>
        /// Every cell of a position row: what it is (account, contract, side, hedge flag), its
        /// lots and average prices, and the amounts of BuildPosProfitDict.
        /// </summary>
        public static Dictionary<string, object> BuildPosDict(PositionInfo position)
        {
            Dictionary<string, object> dict = BuildPosProfitDict(position);
            if (position == null)
            {
                return dict;
            }
            var code = new Code_F(position.Symbol);
            string varietyCode = code.GetVarietyCode();
            dict.Add("品种", QuerySupport.VarietyInfos.TryGetValue(varietyCode, out VarietyInfo variety) ? variety.Name : varietyCode);
            // An option's underlying contract; other contracts have none.
            dict.Add("标的", position.ProductClass == ProductClass.Option ? code.TargetContract?.InstrumentId : string.Empty);
            dict.Add("合约号", position.Symbol);
            dict.Add("交易所", position.Exchange.GetEnumDescription());
            // Options name the side by buyer and seller, in 买卖; other contracts in 多空.
            if (position.ProductClass == ProductClass.Option)
            {
                dict.Add("买卖", position.PosSide == PosSide.Short ? "卖" : "买");
            }
            else
            {
                dict.Add("多空", position.PosSide == PosSide.Short ? "空" : "多");
            }
            dict.Add("总仓", position.Position);
            dict.Add("可用", position.Position - position.Frozen);
            dict.Add("今仓", position.TodayPositon);
            dict.Add("今可用", position.TodayEnablePosition);
            dict.Add("份数", position.Position);
            dict.Add("开仓均价", position.OpenAvgPrice);
            dict.Add("入市价差", position.OpenAvgPrice);
            dict.Add("持仓均价", position.HoldAvgPrice);
            dict.Add("TAS仓位", position.TasPosition);
            dict.Add("TAS成本", position.TasPositionCost);
            dict.Add("交易类型", position.ProductClass.GetEnumDescription());
            dict.Add("投保", position.HedgeFlag.GetEnumDescription());
            dict.Add("账户", TradeAccountManager.GetAccountName(position.BrokerAccount));
            dict.Add("期商账号", TradeAccountManager.GetBrokerAccountName(position.BrokerAccount));
            dict.Add("账户编号", position.BrokerAccount?.GetUniqueAccountID());
            return dict;
        }

        /// <summary>
        /// The cells a profit push changes: the floating and mark-to-market profit, the value,
        /// the margin and the ratios. Empty for no position.
        /// </summary>
        public static Dictionary<string, object> BuildPosProfitDict(PositionInfo position)
        {
            var dict = new Dictionary<string, object>();
            if (position == null)
            {
                return dict;
            }
            dict.Add("盈利价差", position.PositionInfoEx.ProfitUnit);
            dict.Add("逐笔浮盈", position.DropIncomeFloat);
            dict.Add("浮盈比例", position.PositionInfoEx.ProfitRatio);
            dict.Add("盈亏", position.DropIncomeFloat);
            dict.Add("实时盈亏", position.DropIncomeFloat);
            dict.Add("盯市浮盈", position.DropIncome);
            dict.Add("市值", position.MarketValue);
            dict.Add("价值", position.MarketValue);
            dict.Add("保证金", position.Margin);
            dict.Add("资金占比", position.PositionInfoEx.FundRatio);
            return dict;
        }

        /// <summary>
        /// The side a 多空 or 买卖 cell shows: 空 and 卖 are short, anything else long.
        /// </summary>
        public static PosSide GetPosSide(string text)
        {
            return text == "空" || text == "卖" ? PosSide.Short : PosSide.Long;
        }

        private static string GetText(DataRow row, string column)
        {
            return (row[column] as RowValue)?.Value ?? string.Empty;
        }

        private static int GetInt(DataRow row, string column)
        {
            int.TryParse(GetText(row, column), out int value);
            return value;
        }

        private static double GetDouble(DataRow row, string column)
        {
            double.TryParse(GetText(row, column), out double value);
            return value;
        }

        /// <summary>
        /// "12.50%" reads as 0.125.
        /// </summary>
        private static double GetPercent(DataRow row, string column)
        {
            double.TryParse(GetText(row, column).TrimEnd('%'), out double value);
            return value / 100;
        }

        /// <summary>
        /// The enum value whose description is the text, compared as GetEnumDescription writes
        /// it; the default value when none is.
        /// </summary>
        private static T FromDescription<T>(string text) where T : struct, Enum
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (value.GetEnumDescription() == text)
                {
                    return value;
                }
            }
            return default(T);
        }
    }
}
