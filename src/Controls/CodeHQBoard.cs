/*
 * Builds a quote panel as a three-column WPF grid and fills it from market data. The layout comes
 * from one of two row layouts, chosen by the MarketGear passed to the constructor. Each layout row
 * is a list of HqTextBlock configs: a single entry becomes a thin separator row, and any other row
 * is a title cell followed by one or two value cells. Each value TextBlock keeps its config in Tag
 * and is added to quoteTextBlocks. On each UpdateBoard call, SetQueto searches that list by config
 * name, formats the text and picks a rise, fall or neutral brush against a reference price.
 * Clicking a price cell parses its text and forwards the number through NotifyCommands, and
 * ResetBoard returns every value cell to "--".
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using Flight.Quote;
using Hevo.Sdk;
using Hevo.UI;
using Hevo.UI.Controls;
using Ths.Sdk;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// 报价板
    /// </summary>
    public class CodeHQBoard : Widget
    {
        /// <summary>
        /// Holds every cell. It is built once in the constructor and then assigned to Content.
        /// </summary>
        private Grid HqGrid;

        /// <summary>
        /// Fixed at construction and read again by UpdateBoard, so the fields that are pushed
        /// always match the layout that was built.
        /// </summary>
        private readonly MarketGear _marketGear;

        /// <summary>
        /// 无置顶无底部
        /// </summary>
        private System.Windows.Thickness CommThick = new System.Windows.Thickness(6, 3, 6, 3);

        /// <summary>
        /// 置顶
        /// </summary>
        private System.Windows.Thickness TopThick = new System.Windows.Thickness(6, 7, 6, 3);

        /// <summary>
        /// 底部
        /// </summary>
        private System.Windows.Thickness DownThick = new System.Windows.Thickness(6, 3, 6, 8);

        /// <summary>
        /// 报价显示的小数位数
        /// </summary>
        public string PriceFormat { get; set; } = "F2";

        /// <summary>
        /// Layout for MarketGear.one, with one inner list per grid row from top to bottom. The
        /// value name is the key SetQueto matches on, so it must be unique among value entries. A
        /// title may reuse a value name, as "最新" does, because titles are never added to
        /// quoteTextBlocks.
        /// </summary>
        private List<List<HqTextBlock>> one_configs = new List<List<HqTextBlock>>() {
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "卖出", isTitle = true}, new HqTextBlock(){name = "卖出价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice }, new HqTextBlock(){name = "卖出量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "买入", isTitle = true}, new HqTextBlock(){name = "买入价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice},new HqTextBlock(){name = "买入量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){isSeperator = true} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "涨停", isTitle = true}, new HqTextBlock(){name = "涨榜",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "跌停", isTitle = true}, new HqTextBlock(){name = "跌榜",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){isSeperator = true} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "最新", isTitle = true}, new HqTextBlock(){name = "最新",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "涨幅", isTitle = true}, new HqTextBlock(){name = "涨幅",color=FieldValueColor.rise_fall_by_zero,format=FieldValueText.percentage,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "涨跌", isTitle = true}, new HqTextBlock(){name = "涨跌",color=FieldValueColor.rise_fall_by_zero,format=FieldValueText.presice,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "成交量", isTitle = true}, new HqTextBlock(){name = "成交量",color=FieldValueColor.rise_fall_by_preclose,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "持仓", isTitle = true}, new HqTextBlock(){name = "持仓",color=FieldValueColor.rise_fall_by_preclose,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "日增", isTitle = true}, new HqTextBlock(){name = "日增",color=FieldValueColor.rise_fall_by_zero,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "昨收", isTitle = true}, new HqTextBlock(){name = "昨收",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "昨结", isTitle = true}, new HqTextBlock(){name = "昨结",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice,ColumnSpan=2}},
        };

        /// <summary>
        /// Layout used for any other gear: ask levels from the fifth inward, a separator, bid
        /// levels from the first outward, then the limit rows and "昨收". These lists are
        /// per-instance field initializers, so the brushkey later written into an entry belongs to
        /// this board only.
        /// </summary>
        private List<List<HqTextBlock>> five_configs = new List<List<HqTextBlock>>() {
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "卖五", isTitle = true}, new HqTextBlock(){name = "卖五价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice }, new HqTextBlock(){name = "卖五量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "卖四", isTitle = true}, new HqTextBlock(){name = "卖四价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice }, new HqTextBlock(){name = "卖四量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "卖三", isTitle = true}, new HqTextBlock(){name = "卖三价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice }, new HqTextBlock(){name = "卖三量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "卖二", isTitle = true}, new HqTextBlock(){name = "卖二价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice }, new HqTextBlock(){name = "卖二量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "卖一", isTitle = true}, new HqTextBlock(){name = "卖一价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice }, new HqTextBlock(){name = "卖一量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                                new List< HqTextBlock>(){ new HqTextBlock(){isSeperator = true} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "买一", isTitle = true}, new HqTextBlock(){name = "买一价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice},new HqTextBlock(){name = "买一量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "买二", isTitle = true}, new HqTextBlock(){name = "买二价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice},new HqTextBlock(){name = "买二量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "买三", isTitle = true}, new HqTextBlock(){name = "买三价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice},new HqTextBlock(){name = "买三量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "买四", isTitle = true}, new HqTextBlock(){name = "买四价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice},new HqTextBlock(){name = "买四量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "买五", isTitle = true}, new HqTextBlock(){name = "买五价",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice},new HqTextBlock(){name = "买五量",color=FieldValueColor.plain,format=FieldValueText.number} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){isSeperator = true} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "涨停", isTitle = true}, new HqTextBlock(){name = "涨榜",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "跌停", isTitle = true}, new HqTextBlock(){name = "跌榜",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice,ColumnSpan=2}},
                                 new List< HqTextBlock>(){ new HqTextBlock(){isSeperator = true} },
                                 new List< HqTextBlock>(){ new HqTextBlock(){name = "昨收", isTitle = true}, new HqTextBlock(){name = "昨收",color=FieldValueColor.rise_fall_by_preclose,format=FieldValueText.presice,ColumnSpan=2}},
        };

        /// <summary>
        /// Value cells only, in creation order. ResetBoard and SetQueto both work on this list, and
        /// each entry's Tag is its HqTextBlock config.
        /// </summary>
        private List<TextBlock> quoteTextBlocks = new List<TextBlock>();

        /// <summary>
        /// Only value cells with these names get a hand cursor and the PriceTextClick handler.
        /// Percentage and volume cells are absent, so clicking them sends nothing.
        /// </summary>
        private List<string> priceLinkedField = new List<string>() { "买入价", "买一价", "买二价", "买三价", "买四价", "买五价", "卖出价", "卖一价", "卖二价", "卖三价", "卖四价", "卖五价", "涨榜", "跌榜", "最新" };
        private List<string> volumeLinkedField = new List<string>() { "买入量", "买一量", "买二量", "买三量", "买四量", "买五量", "卖出量", "卖一量", "卖二量", "卖三量", "卖四量", "卖五量" };

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="marketGear">1->一档行情，5->五档行情</param>
        public CodeHQBoard(MarketGear marketGear)
        {
            // 背景颜色和边框颜色
            this.SetResourceReference(Control.BackgroundProperty, BrushKeys.F1);
            this.SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);
            HqGrid = new Grid();
            // A fixed first column of 50 units holds titles, and two equal star columns share the
            // remaining width. This is why separators ask for a span of 3 and single-value rows
            // ask for a span of 2.
            HqGrid.AddColumns(new System.Windows.GridLength(50),
                20d.AsStar(),
                20d.AsStar());
            this._marketGear = marketGear;
            // Any gear other than one falls to the five-level layout.
            var configs = _marketGear == MarketGear.one ? one_configs : five_configs;
            // 是否需要设置行
            foreach (var config in configs)
            {
                // Rows are added in the same order the second loop places cells, so its row index
                // lines up with these definitions. Separator rows are fixed at 7 units, while data
                // rows share the remaining height equally.
                if (config.Count == 1)
                {
                    HqGrid.AddRow(new System.Windows.GridLength(7));
                }
                else
                {
                    HqGrid.AddRow(10d.AsStar());
                }
            }
            // index is the grid row of the current config, and thick is the padding for that row's
            // cells. The first row starts with the larger top margin.
            int index = 0;
            var thick = TopThick;
            foreach (var configItem in configs)
            {
                // childIndex counts cells within a row and is passed as the column position, so a
                // title lands in column 0 and its values follow it.
                int childIndex = 0;
                foreach (var rowConfig in configItem)
                {
                    if (rowConfig.isSeperator)
                    {
                        var separator = new Separator()
                        {
                            Height = 1,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
                        };
                        separator.SetBackgroundKey(BrushKeys.L1);
                        // A span of 3 stretches the line across every column of the grid.
                        HqGrid.AddChildFLight(separator, childIndex, index, 3/*列*/);
                    }
                    else 
                    {
                        if (rowConfig.isTitle)
                        {
                            // A title and the values in the same row share the same padding, so
                            // their text stays vertically aligned.
                            var rowTitle = new TextBlock()
                            {
                                Text = rowConfig.name,
                                Padding = thick,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                VerticalAlignment = System.Windows.VerticalAlignment.Center
                            };
                            rowTitle.SetForegroundKey(BrushKeys.C1);
                            HqGrid.AddChildFLight(rowTitle, childIndex, index, rowConfig.ColumnSpan);
                        }
                        else 
                        {
                            // Value cells show "--" until UpdateBoard writes to them. Tag keeps
                            // the config, so the later helpers can read the name, format and
                            // colour rule from the TextBlock alone.
                            var rowValue = new TextBlock()
                            {
                                Text = "--",
                                Padding = thick,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                                Tag = rowConfig,
                                MinWidth = 50,
                                TextAlignment = System.Windows.TextAlignment.Right
                            };
                            if (priceLinkedField.Contains(rowConfig.name))
                            {
                                rowValue.Cursor = System.Windows.Input.Cursors.Hand;
                                // Handlers are attached once here, so price cells stay clickable
                                // across every later update and reset.
                                rowValue.MouseDown += PriceTextClick;
                            }
                            HqGrid.AddChildFLight(rowValue, childIndex, index, rowConfig.ColumnSpan);
                            quoteTextBlocks.Add(rowValue);
                        }
                    }
                    childIndex++;
                }
                index += 1;
                // 这个一定要在最后一行，如果是最后一行，就要下边距大一些
                if (index == configs.Count - 1)
                {
                    // Once advanced, index names the next row, and the bottom margin is chosen
                    // when that next row is the last config. In the 14-row one layout, leaving row
                    // 12 gives index 13, which equals Count-1, so row 13 gets DownThick and every
                    // middle row gets CommThick.
                    thick = DownThick;
                }
                else
                {
                    thick = CommThick;
                }
            }

            // Nothing is shown until the finished grid is assigned here.
            this.Content = HqGrid;
        }

        /// <summary>
        /// The price is parsed back from the displayed text. A cell still showing "--" fails
        /// TryParse and raises nothing, and the number sent carries the rounding of PriceFormat:
        /// for example, "3512.50" gives 3512.5.
        /// </summary>
        private void PriceTextClick(object obj, System.Windows.Input.MouseEventArgs e)
        {
            if (obj is TextBlock text)
            {
                if (double.TryParse(text.Text, out double price))
                {
                    NotifyCommands.Instance.InvokeOnOperationPriceChanged(price);
                }
            }
        }

        /// <summary>
        /// 行情报价数据恢复初始状态
        /// </summary>
        public void ResetBoard()
        {
            // Only the text and foreground are restored. The brushkey stored on each config keeps
            // its last value until the next UpdateBoard overwrites it.
            foreach (var val in this.quoteTextBlocks)
            {
                val.Text = "--";
                val.SetResourceReference(TextBlock.ForegroundProperty, Hevo.UI.BrushKeys.C1);
            }
        }

        /// <summary>
        /// 根据当前报价信息，报价板的配置信息设置
        /// </summary>
        /// <param name="data">当前报价信息</param>
        public void UpdateBoard(QuoteInfo data)
        {
            var textBlock = this.quoteTextBlocks;
            // Reference price for limits, volumes and the previous-price rows: PreSettlementPx, or
            // PreClosePx when the settlement price is NaN.
            var colorPreSettleToClosePrice = double.IsNaN(data.PreSettlementPx) ? data.PreClosePx : data.PreSettlementPx;
            // Reference price for the bid, ask, last and change rows: PreClosePx when
            // RiseAndFallMode is CurrentPeriodPreClose or the settlement price is NaN, otherwise
            // PreSettlementPx. For example, with PreClosePx 3500, PreSettlementPx 3510 and
            // CurrentPeriodPreClose, this line gives 3500 while the line above gives 3510. With a
            // NaN settlement price, both give 3500.
            var colorPreSettlePrice = ChartConfigManager.ChartShowConfig.RiseAndFallMode == RiseAndFallMode.CurrentPeriodPreClose || double.IsNaN(data.PreSettlementPx) ? data.PreClosePx : data.PreSettlementPx;
            // Each branch pushes only names from its own layout. A name missing from the layout
            // finds no cell in SetQueto and is ignored.
            if (_marketGear == MarketGear.one)
            {
                SetQueto<double>("卖出价", data.AskPrice1, colorPreSettlePrice, textBlock, PriceFormat);
                // Integer volumes pass a reference price, but under rise_fall_by_preclose
                // SetColorByColorType compares only doubles, so these cells end up C1.
                SetQueto<int>("卖出量", data.AskVolume1, colorPreSettleToClosePrice, textBlock);
                SetQueto<double>("买入价", data.BidPrice1, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<int>("买入量", data.BidVolume1, colorPreSettleToClosePrice, textBlock);
                SetQueto<double>("涨榜", data.UpperLimitPx, colorPreSettleToClosePrice, textBlock, PriceFormat);
                SetQueto<double>("跌榜", data.LowerLimitPx, colorPreSettleToClosePrice, textBlock, PriceFormat);
                SetQueto<double>("最新", data.LastPrice, colorPreSettlePrice, textBlock, PriceFormat);
                // No format string is passed because percentage cells always use "P", which
                // multiplies by 100. For example, 0.0123 shows as about 1.23 %.
                SetQueto<double>("涨幅", data.RisePercent, colorPreSettlePrice, textBlock);
                // This row's config is rise_fall_by_zero, so its colour follows the sign of Rise
                // and the reference passed is not used.
                SetQueto<double>("涨跌", data.Rise, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<int>("成交量", data.Volume, colorPreSettleToClosePrice, textBlock);
                SetQueto<int>("持仓", data.Position, colorPreSettleToClosePrice, textBlock);
                SetQueto<int>("日增", data.TodayPosition, colorPreSettleToClosePrice, textBlock);
                SetQueto<double>("昨收", data.PreClosePx, colorPreSettleToClosePrice, textBlock, PriceFormat);
                // A NaN settlement price is shown as "--" by the presice branch, and it also gets
                // C1, because NaN compares false both ways.
                SetQueto<double>("昨结", data.PreSettlementPx, colorPreSettleToClosePrice, textBlock, PriceFormat);
                return;
            }
            else { 
                // The five-level layout has no last, change, volume, position or "昨结" rows, so
                // those QuoteInfo fields are not shown here.
                SetQueto<double>("卖一价", data.AskPrice1, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<double>("卖二价", data.AskPrice2, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<double>("卖三价", data.AskPrice3, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<double>("卖四价", data.AskPrice4, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<double>("卖五价", data.AskPrice5, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<int>("卖一量", data.AskVolume1, colorPreSettleToClosePrice, textBlock);
                SetQueto<int>("卖二量", data.AskVolume2, colorPreSettleToClosePrice, textBlock);
                SetQueto<int>("卖三量", data.AskVolume3, colorPreSettleToClosePrice, textBlock);
                SetQueto<int>("卖四量", data.AskVolume4, colorPreSettleToClosePrice, textBlock);
                SetQueto<int>("卖五量", data.AskVolume5, colorPreSettleToClosePrice, textBlock);
                SetQueto<double>("买一价", data.BidPrice1, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<double>("买二价", data.BidPrice2, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<double>("买三价", data.BidPrice3, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<double>("买四价", data.BidPrice4, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<double>("买五价", data.BidPrice5, colorPreSettlePrice, textBlock, PriceFormat);
                SetQueto<int>("买一量", data.BidVolume1, colorPreSettleToClosePrice, textBlock);
                SetQueto<int>("买二量", data.BidVolume2, colorPreSettleToClosePrice, textBlock);
                SetQueto<int>("买三量", data.BidVolume3, colorPreSettleToClosePrice, textBlock);
                SetQueto<int>("买四量", data.BidVolume4, colorPreSettleToClosePrice, textBlock);
                SetQueto<int>("买五量", data.BidVolume5, colorPreSettleToClosePrice, textBlock);
                // Limit prices are coloured against the settlement-first reference, even in the
                // CurrentPeriodPreClose mode.
                SetQueto<double>("涨榜", data.UpperLimitPx, colorPreSettleToClosePrice, textBlock, PriceFormat);
                SetQueto<double>("跌榜", data.LowerLimitPx, colorPreSettleToClosePrice, textBlock, PriceFormat);
                SetQueto<double>("昨收", data.PreClosePx, colorPreSettleToClosePrice, textBlock, PriceFormat);
            }
            
        }

        /// <summary>
        /// 设置具体块信息
        /// </summary>
        private void SetQueto<T>(string name, T quetoValue, double preSettlePrice, List<TextBlock> textBlock, string format = "")
        {
            // A linear search on every call, so one UpdateBoard scans the list once per field.
            // Find returns the first match, which relies on value names being unique. When no cell
            // matches, neither text nor colour changes.
            var target = textBlock.Find(x => x.Tag != null && x.Tag is HqTextBlock && (x.Tag as HqTextBlock).name.Equals(name));
            if (target != null)
            {
                // 文本类型
                SetTextByFormatType(target, quetoValue, format);

                // 文本颜色
                SetColorByColorType(target, quetoValue, preSettlePrice);
            }
        }

        /// <summary>
        /// 根据 format的类型设置
        /// </summary>
        private void SetTextByFormatType<T>(TextBlock textBlock, T quetoValue, string format)
        {
            // SetQueto only passes cells whose Tag is an HqTextBlock, so configItem is non-null
            // here.
            var configItem = textBlock.Tag as HqTextBlock;
            // When the configured format matches none of the three branches, the cell keeps its
            // current text.
            if (configItem.format == FieldValueText.number)
            {
                // An int is printed as-is, with no digit grouping, and this branch ignores the
                // format argument.
                textBlock.Text = quetoValue.ToString();
            }
            else if (configItem.format == FieldValueText.presice)
            {
                // Converting through a string lets one path accept both int and double; a failed
                // parse leaves 0. NaN and infinities are shown as "--" rather than as text like
                // "NaN".
                double.TryParse(quetoValue.ToString(), out double quetoNum);
                if (double.IsNaN(quetoNum) || double.IsInfinity(quetoNum))
                {
                    textBlock.Text = "--";
                }
                else
                {
                    // When no format argument is passed, the default "" gives general formatting.
                    // With PriceFormat "F2", 3512.5 becomes "3512.50".
                    textBlock.Text = quetoNum.ToString(format);
                }
            }
            else if (configItem.format == FieldValueText.percentage)
            {
                double.TryParse(quetoValue.ToString(), out double quetoNum);
                if (double.IsNaN(quetoNum) || double.IsInfinity(quetoNum))
                {
                    textBlock.Text = "--";
                }
                else
                {
                    // "P" follows the current culture and shows two decimals by default.
                    textBlock.Text = quetoNum.ToString("P");
                }
            }
        }

        /// <summary>
        /// 根据颜色方式颜色表达方式设置
        /// </summary>
        private void SetColorByColorType<T>(TextBlock textBlock, T quetoValue, double preSettlePrice)
        {
            var configItem = textBlock.Tag as HqTextBlock;
            // Starting from C1 means plain fields, and values whose type no branch handles, end up
            // neutral rather than keeping an earlier colour.
            configItem.brushkey = BrushKeys.C1;
            // Compares against zero: for example, a Rise of -1.5 gives DataFall, and a
            // TodayPosition of 0 gives C1.
            if (configItem.color == FieldValueColor.rise_fall_by_zero)
            {
                if (quetoValue is double)
                {
                    double.TryParse(quetoValue.ToString(), out double num);
                    configItem.brushkey = GetBrushKey(num, 0);
                }
                else if (quetoValue is int)
                {
                    // The int overload of GetBrushKey handles integer fields such as "日增" under
                    // rise_fall_by_zero.
                    int.TryParse(quetoValue.ToString(), out int num);
                    configItem.brushkey = GetBrushKey(num, 0);
                }
            }
            else if (configItem.color == FieldValueColor.rise_fall_by_preclose)
            {
                if (quetoValue is double)
                {
                    double.TryParse(quetoValue.ToString(), out double num);
                    // For example, a last price of 3520 against a reference of 3510 gives
                    // DataRise, and an equal price gives C1.
                    configItem.brushkey = GetBrushKey(num, preSettlePrice);
                }
            }
            // Set as a resource reference rather than a fixed brush, so the colour follows
            // whatever brush the key resolves to.
            textBlock.SetResourceReference(TextBlock.ForegroundProperty, configItem.brushkey);
        }

        /// <summary>
        /// 获取某些指标具体颜色方式
        /// </summary>
        private string GetBrushKey(int value, int compare)
        {
            // Strictly greater gives DataRise, strictly less gives DataFall, and equal values give
            // C1.
            if (value > compare)
            {
                return BrushKeys.DataRise;
            }
            else if (value < compare)
            {
                return BrushKeys.DataFall;
            }
            else
            {
                return BrushKeys.C1;
            }
        }

        /// <summary>
        /// 获取某些指标具体颜色方式
        /// </summary>
        private string GetBrushKey(double value, double compare)
        {
            // A NaN value or reference fails both comparisons, so it falls to C1.
            if (value > compare)
            {
                return BrushKeys.DataRise;
            }
            else if (value < compare)
            {
                return BrushKeys.DataFall;
            }
            else
            {
                return BrushKeys.C1;
            }
        }

    }
}
