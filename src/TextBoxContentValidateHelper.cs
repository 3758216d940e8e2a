/*
 * Builds validation functions for text box input. Each takes the raw text and returns a
 * ResultInfo: -1 with a message on failure, 0 with "ok" otherwise. The price rules parse a double,
 * fetch the current instrument code through a callback each time they run, and look up its variety
 * in the static QuerySupport.VarietyInfos dictionary. TradeHelper.IsMatchPriceStep then does the
 * tick-step check, and the variety's PriceStep is used only to word the error.
 */
using Flight.Base;
using Ths.Sdk;
using Flight.Quote;
using Flight.TradeCore;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Flight.FutureTrader
{
    public class TextBoxContentValidateHelper
    {
        /// <summary>
        /// 价格检查
        /// </summary>
        public static Func<string, ResultInfo> GetPriceValidateRule(Func<Code_F> getCodeCallback)
        {
            // The callback is called on every validation rather than captured once, so the rule
            // always checks against the instrument selected at that moment.
            return text =>
            {
                if (string.IsNullOrEmpty(text))
                {
                    return new ResultInfo(-1, "请输入价格");
                }
                else
                {
                    double daigou;
                    // Text that does not parse as a double skips every further check and reaches
                    // the final ok.
                    if (double.TryParse(text, out daigou))
                    {
                        if (getCodeCallback == null)
                        {
                            return new ResultInfo(0, "ok");
                        }
                        var code = getCodeCallback();
                        // A code flagged IsBad passes without a step check, as does a missing
                        // callback.
                        if (code.IsBad)
                        {
                            return new ResultInfo(0, "ok");
                        }
                        VarietyInfo varietyInfo;
                        // An instrument whose variety code is not in VarietyInfos passes, since
                        // there is no PriceStep to quote.
                        if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out varietyInfo))
                        {
                            return new ResultInfo(0, "ok");
                        }
                        if (!TradeHelper.IsMatchPriceStep(code, daigou))
                        {
                            return new ResultInfo(-1, $"需是最小变动价位{varietyInfo.PriceStep}的整数倍");
                        }
                    }
                    return new ResultInfo(0, "ok");

                }
            };
        }

        /// <summary>
        /// 手数检查
        /// </summary>
        public static Func<string, ResultInfo> GetNotNullableIntValidateRule(string name = "手数")
        {
            // The name argument, default 手数, is inserted into both error messages.
            return text =>
            {
                if (string.IsNullOrEmpty(text))
                {
                    return new ResultInfo(-1, "请输入" + name);
                }
                else
                {
                    int volume;
                    // Only parseable non-positive values fail, so "-3" is rejected while "abc" or
                    // "1.5" fail the parse and return ok.
                    if (int.TryParse(text, out volume) && volume <= 0)
                    {
                        return new ResultInfo(-1, name + "不可为0");
                    }
                    return new ResultInfo(0, "ok");
                }
            };
        }

        /// <summary>
        ///  触发价格检查
        /// </summary>
        public static Func<string, ResultInfo> GetNullableStopTriggerPriceValidateRule(Func<Code_F> getCodeCallback)
        {
            // There is no empty check, so empty text fails the parse and passes, which makes this
            // field optional. Unlike the price rule, an IsBad code is not screened out before the
            // lookup.
            return text =>
            {
                    double price;
                    if (double.TryParse(text, out price))
                    {
                        if (getCodeCallback == null)
                        {
                            return new ResultInfo(0, "ok");
                        }
                        var code = getCodeCallback();
                        VarietyInfo varietyInfo;
                        if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out varietyInfo))
                        {
                            return new ResultInfo(0, "ok");
                        }
                        if (!TradeHelper.IsMatchPriceStep(code, price))
                        {
                            return new ResultInfo(-1, $"需是最小变动价位{varietyInfo.PriceStep}的整数倍");
                        }
                    }
                    return new ResultInfo(0, "ok");
            };
        }

        /// <summary>
        /// 价格差检查 不可为 0
        /// </summary>
        public static Func<string, ResultInfo> GetPriceDiffValidateRule(string name, Func<Code_F> getCodeCallback)
        {
            return text =>
            {
                if (string.IsNullOrEmpty(text))
                {
                    return new ResultInfo(-1, "请输入" + name);
                }
                else
                {
                    double diff;
                    if (double.TryParse(text, out diff))
                    {
                        // Zero is rejected before the callback is used, so it fails even when no
                        // instrument is available. Negative differences go on to the step check.
                        if (diff == 0)
                        {
                            return new ResultInfo(-1, name + "不可为0");
                        }
                        if (getCodeCallback == null)
                        {
                            return new ResultInfo(0, "ok");
                        }
                        var code = getCodeCallback();
                        VarietyInfo varietyInfo;
                        if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out varietyInfo))
                        {
                            return new ResultInfo(0, "ok");
                        }
                        if (!TradeHelper.IsMatchPriceStep(code, diff))
                        {
                            // Unlike the plain price rule, this message is prefixed with the field
                            // name.
                            return new ResultInfo(-1, $"{name}需是最小变动价位{varietyInfo.PriceStep}的整数倍");
                        }
                    }
                    return new ResultInfo(0, "ok");
                }
            };
        }

        /// <summary>
        /// 跳点检查
        /// </summary>
        public static ResultInfo OnNullablePointValidateRule(string arg)
        {
            int point;
            // Empty or non-integer text passes, and only a parsed 0 or negative count is rejected.
            if (int.TryParse(arg, out point) && point <= 0)
            {
                return new ResultInfo(-1, "跳点数不可为0");
            }
            return new ResultInfo(0, "ok");
        }

        /// <summary>
        /// 保护跳点检查
        /// </summary>
        public static ResultInfo OnPriceUnitValidateRule(string arg)
        {
            int point;
            // Empty or non-integer text is rejected, but any integer passes, including "0" and
            // negatives.
            if (!int.TryParse(arg, out point))
            {
                return new ResultInfo(-1, "请输入价格保护跳点");
            }           
            return new ResultInfo(0, "ok");
        }

        public static Func<string, ResultInfo> GetNotNullableValidateRule(string name)
        {
            // The rule only checks for presence, so whitespace such as " " passes because
            // IsNullOrEmpty does not trim.
            return arg =>
            {
                if (string.IsNullOrEmpty(arg))
                {
                    return new ResultInfo(-1, "请输入" + name);
                }
                return new ResultInfo(0, "ok");
            };
        }
    }
}
