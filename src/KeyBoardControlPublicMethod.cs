/*
 * Static helpers for a keyboard order panel: they pick a default lot count, check the typed
 * contract code and the focused control, build position and profit text, adjust a caller-owned lot
 * TextBox, and pass order commands on to a KeyBoardOrderExecute instance. The class keeps no state
 * of its own; it reads global singletons such as SettingManager, DataCenterManger and
 * KeyBoradTradeManager. The lot-based actions first read the TextBox text as a positive integer
 * and return quietly otherwise. Most user actions send a numbered event through
 * CbasCenter.SendCbas, and several also show a tip when IsShowKeyboardTips is on.
 */
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using Hevo.Util;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Ths.Sdk;
using Hevo.Sdk.KeyBoradTradeManager;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Hevo.Interface;
using Flight.Sdk.Business;
using Hevo.Sdk;
using System.Linq;

namespace Flight.FutureTrader
{
    public class KeyBoardControlPublicMethod
    {
        /// <summary>
        /// Returns the lot count as text. Position-based sizing applies only when the setting
        /// equals one exact string; the default of "true" never matches it, so an unset setting
        /// always falls through to TradeHelper.GetDefaultVolume.
        /// </summary>
        public static async Task<string> GetVolumeBoxByPosition(Code_F code_F, BrokerAccount account, PositionInfo info = null)
        {
            if (SettingManager.Instance.GetValue(ConfigureKeys.PointPositionListNum, defaultValue: "true", isMyAccountSettin: true).Equals("该合约全部可用持仓"))
            {
                if (info != null)
                {
                    // Available lots are Position minus Frozen, e.g. 10 minus 4 gives "6"; 3 minus
                    // 3 gives 0, which is reported as "1" rather than zero.
                    var posBox = info.Position - info.Frozen;
                    return posBox > 0 ? posBox.ToString() : "1";
                }
                // Without a passed position this looks up the account and code arguments.
                var iPositions = DataCenterManger.PositionCenter.Get(account)?.Where(x => x.Symbol.Equals(code_F.InstrumentId)).ToList();
                // Zero matches or more than one match skip position sizing and fall through to the
                // default volume, as does a null position list from the center.
                if (iPositions?.Count == 1)
                {
                    var posBox = iPositions.First().Position - iPositions.First().Frozen;
                    return posBox > 0 ? posBox.ToString() : "1";
                }
            }
            var defaultVolume = await TradeHelper.GetDefaultVolume(code_F, account);
            return defaultVolume.ToString();
        }

        /// <summary>
        /// Returns true when the trimmed search text parses to a usable code (IsBad false), so
        /// callers treat true as valid input; the parsed Code_F is handed out either way.
        /// </summary>
        public static bool IsTextBadCode(FlightSecuritySearch _searchBox, out Code_F code)
        {
            string codeText = _searchBox.Text.Trim();
            code = new Code_F(codeText);
            if (code.IsBad)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// True when keyboard focus is in a text-entry control: TextBox, RichTextBox, PasswordBox
        /// or an AvalonEdit TextArea. With no focused element it returns false.
        /// </summary>
        public static bool IsInputControl()
        {
            if ((Keyboard.FocusedElement != null && Keyboard.FocusedElement is TextBox) || (Keyboard.FocusedElement != null && Keyboard.FocusedElement is RichTextBox) || (Keyboard.FocusedElement != null && Keyboard.FocusedElement is PasswordBox) || (Keyboard.FocusedElement != null && Keyboard.FocusedElement is ICSharpCode.AvalonEdit.Editing.TextArea))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a short label from the long and short positions; a null info counts as 0. Each
        /// label ends with a comma so that callers can append more text.
        /// </summary>
        public static string GetShowText(PositionInfo longPositionInfo, PositionInfo shortPositionInfo)
        {
            int longPosition = 0;
            int shortPosition = 0;
            if (longPositionInfo != null)
            {
                longPosition = longPositionInfo.Position;
            }
            if (shortPositionInfo != null)
            {
                shortPosition = shortPositionInfo.Position;
            }
            if (longPosition > 0 && shortPosition == 0)
            {
                return string.Format("多仓={0},", longPosition);
            }
            else if (longPosition == 0 && shortPosition > 0)
            {
                return string.Format("空仓={0},", shortPosition);
            }
            else if (longPosition == 0 && shortPosition == 0)
            {
                return "持仓=0,";
            }
            else if (longPosition >= 0 && shortPosition > 0 && (longPosition - shortPosition) > 0)
            {
                return string.Format("净多仓={0},", (longPosition - shortPosition));
            }
            else if (longPosition >= 0 && shortPosition > 0 && (longPosition - shortPosition) < 0)
            {
                return string.Format("净空仓={0},", (shortPosition - longPosition));
            }
            else
            {
                // Reached when both sides are equal and positive (e.g. 3 and 3), and also for any
                // negative position value, since every earlier branch needs values of at least 0.
                return "净仓=0,";
            }
        }

        /// <summary>
        /// Sums DropIncomeFloat over the given positions, colours the TextBlock by the sign of the
        /// sum, and shows it as a whole number. A null or empty list shows "0" in the unchanged
        /// colour.
        /// </summary>
        public static void RefreshPositionProfit(TextBlock tbProfitAndLoss, List<PositionInfo> positionInfos)
        {
            if (positionInfos != null && positionInfos.Count > 0)
            {
                double profitAndLoss = positionInfos.Sum(x => x.DropIncomeFloat);

                if (profitAndLoss > 0)
                {
                    tbProfitAndLoss.SetForegroundKey(BrushKeys.DataRise);
                }
                else if (profitAndLoss < 0)
                {
                    tbProfitAndLoss.SetForegroundKey(BrushKeys.DataFall);
                }
                else
                {
                    tbProfitAndLoss.SetForegroundKey(BrushKeys.DataUnchanged);
                }

                // The int cast truncates toward zero, so -12.7 shows "-12", and 0.4 shows "0"
                // while still taking the rise colour chosen from the unrounded sum.
                tbProfitAndLoss.Text = ((int)profitAndLoss).ToString();
            }
            else
            {
                tbProfitAndLoss.SetForegroundKey(BrushKeys.DataUnchanged);
                tbProfitAndLoss.Text = "0";
            }
        }

        /// <summary>
        /// Only reports the action: event 289 for locking and 290 for unlocking, with one of two
        /// label texts chosen by IsMoNi. It changes no lock state itself.
        /// </summary>
        public static void ChangeLockState(bool isLock, BrokerAccount brokerAccount)
        {
            if (isLock)
            {
                if (CompanyCollection.IsMoNi(brokerAccount))
                {
                    CbasCenter.SendCbas(289, FKeyInput.LeftKeyboard, FMouseInput.MouseRight, "模拟交易锁定合约", "点击合约锁定按钮");
                }
                else
                {
                    CbasCenter.SendCbas(289, FKeyInput.LeftKeyboard, FMouseInput.MouseRight, "实盘交易锁定合约", "点击合约锁定按钮");
                }
            }
            else
            {
                if (CompanyCollection.IsMoNi(brokerAccount))
                {
                    CbasCenter.SendCbas(290, FKeyInput.LeftKeyboard, FMouseInput.MouseRight, "模拟交易解锁合约", "点击合约解锁按钮");
                }
                else
                {
                    CbasCenter.SendCbas(290, FKeyInput.LeftKeyboard, FMouseInput.MouseRight, "实盘交易解锁合约", "点击合约解锁按钮");
                }
            }
        }
        /// <summary>
        /// 获取最大手数
        /// </summary>
        /// <param name="code"></param>
        /// <param name="lastPrice"></param>
        /// <returns></returns>
        public static async Task<int> GetMaxHand(Code_F code, decimal lastPrice, BrokerAccount brokerAccount)
        {
            // Without an asset record for the account, the maximum is 0 and no margin query is
            // made.
            var account = DataCenterManger.AssestCenter.Get(brokerAccount);

            if (account is null)
            {
                return 0;
            }

            // Asks the account's trade caller for the margin on one lot at the given price; the
            // result is the per-lot divisor below.
            var marginInfo = await TradeCallerManager.Get(brokerAccount).GetMargin(code.InstrumentId, Convert.ToDouble(lastPrice), 1);

            // Only the long margin figure is used. A negative Available gives 0; otherwise
            // Available goes through the Divide extension, and the int cast truncates its result
            // toward zero.
            return account.Available < 0 ? 0 : (int)Convert.ToDouble(account.Available).Divide(marginInfo.MarginLong, 0);
        }

        public static void ExecuteHandPlusOrReduce(TextBox tbHand, HandPlusOrReduce handPlusOrReduce, BrokerAccount brokerAccount)
        {
            // The tip is shown before the text is checked, so it appears even when the lot text is
            // invalid.
            if (KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips)
            {
                MessageTip.SetSuccees("增减手数 - 键盘下单", TradeAccountManager.GetBrokerAccountName(brokerAccount));
            }

            // Non-numeric, zero or negative text leaves the box unchanged and sends no event.
            if (!int.TryParse(tbHand.Text, out int hand) || hand <= 0)
            {
                return;
            }

            if (handPlusOrReduce.HandPlusOrReduceEnum == HandPlusOrReduceType.HandPlus)
            {
                tbHand.Text = (hand + handPlusOrReduce.Hands).ToString();
            }
            else
            {
                // Reducing never goes below 1, e.g. 5 lots minus 2 gives "3", while 5 minus 10
                // gives "1".
                tbHand.Text = hand - handPlusOrReduce.Hands <= 1 ? "1" : (hand - handPlusOrReduce.Hands).ToString();
            }
            // Selecting the whole value lets the next typed digits replace it rather than append
            // to it.
            tbHand.SelectAll();
            CbasCenter.SendCbas(291, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "增减手数");
        }

        public static void ExecuteSpecifiedQuantity(TextBox tbHand, SpecifiedQuantity specifiedQuantity, BrokerAccount brokerAccount)
        {
            if (KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips)
            {
                MessageTip.SetSuccees("指定手数 - 键盘下单", TradeAccountManager.GetBrokerAccountName(brokerAccount));
            }

            // A non-positive preset leaves the current text alone, but the box is still selected
            // and event 292 is still sent.
            if (specifiedQuantity.Hands > 0)
            {
                tbHand.Text = specifiedQuantity.Hands.ToString();
            }
            tbHand.SelectAll();
            CbasCenter.SendCbas(292, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "指定手数");
        }

        public static void ExecutePlusOrReduceMultiple(TextBox tbHand, PlusOrReduceMultiple plusOrReduceMultiple, BrokerAccount brokerAccount)
        {
            if (KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips)
            {
                MessageTip.SetSuccees("增减倍数 - 键盘下单", TradeAccountManager.GetBrokerAccountName(brokerAccount));
            }

            if (!int.TryParse(tbHand.Text, out int hand) || hand <= 0)
            {
                return;
            }

            // A non-positive multiple leaves the text unchanged; the "0" format writes the product
            // with no decimal places.
            if (plusOrReduceMultiple.Multiple > 0)
            {
                tbHand.Text = (hand * plusOrReduceMultiple.Multiple).ToString("0");
            }
            tbHand.SelectAll();
            CbasCenter.SendCbas(293, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "增减倍数");
        }

        public static async Task ExecutePurchaselimit(TextBox tbHand, KeyBoardOrderExecute keyBoardOrderExecute, Purchaselimit purchaselimit, Code_F code, BrokerAccount brokerAccount)
        {
            // The event is sent before validation, so it is recorded even when the order is
            // rejected below.
            CbasCenter.SendCbas(310, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "限价买入");
            if (!int.TryParse(tbHand.Text, out int hand) || hand <= 0)
            {
                return;
            }

            // The contract's variety code must be a key in QuerySupport.VarietyInfos; otherwise a
            // tip is shown and no order is sent.
            if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out var varietyInfo))
            {
                MessageShow.ShowTip($"请输入支持的品种！");
                return;
            }
            // The lot count and order details are handed to KeyBoardOrderExecute, which carries
            // out the buy.
            await keyBoardOrderExecute.ExecutePurchaselimit(purchaselimit, hand, code, brokerAccount);
        }

        /// <summary>
        /// Mirrors ExecutePurchaselimit for the sell side: event 311 is sent first, then the lot
        /// and variety checks, then the call to ExecutesellLimit.
        /// </summary>
        public static async Task ExecuteSellLimit(TextBox tbHand, KeyBoardOrderExecute keyBoardOrderExecute, SellLimit sellLimit, Code_F code, BrokerAccount brokerAccount)
        {
            CbasCenter.SendCbas(311, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "限价卖出");
            if (!int.TryParse(tbHand.Text, out int hand) || hand <= 0)
            {
                return;
            }
            if (!QuerySupport.VarietyInfos.TryGetValue(code.GetVarietyCode(), out var varietyInfo))
            {
                MessageShow.ShowTip($"请输入支持的品种！");
                return;
            }
            await keyBoardOrderExecute.ExecutesellLimit(sellLimit, hand, code, brokerAccount);
        }

        public static async Task ExecuteOtherTradeBoardKey(KeyBoardOrderExecute keyBoardOrderExecute, OtherTradeBoardKey otherTradeBoardKey, Code_F code, BrokerAccount brokerAccount)
        {
            var keyBoardOrder = otherTradeBoardKey.KeyBoardOrderEnum;
            // The tip appears for every key, including enum values that have no case below; such
            // keys send no event and no order.
            ShowTradeAction(keyBoardOrder, brokerAccount);

            // Each case sends its own event number before awaiting the matching
            // KeyBoardOrderExecute call, so the event is recorded even if that call fails.
            switch (keyBoardOrder)
            {
                case KeyBoardOrder.一键平仓:
                    CbasCenter.SendCbas(294, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "一键平仓");
                    await keyBoardOrderExecute.ExecuteOneKeyClosePosition(code, brokerAccount);
                    break;
                case KeyBoardOrder.一键反手:
                    CbasCenter.SendCbas(295, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "一键反手");
                    await keyBoardOrderExecute.ExecuteOneKeyBackhand(code, brokerAccount);
                    break;
                case KeyBoardOrder.一键平仓并撤单:
                    CbasCenter.SendCbas(296, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "一键平仓与撤单");
                    await keyBoardOrderExecute.ExecuteOneKeyCloseAndCancel(code, brokerAccount);
                    break;
                case KeyBoardOrder.一键锁仓:
                    CbasCenter.SendCbas(297, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "一键锁仓");
                    await keyBoardOrderExecute.ExecuteOneKeyLock(code, brokerAccount);
                    break;
                case KeyBoardOrder.平净持仓:
                    CbasCenter.SendCbas(304, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "平净持仓");
                    await keyBoardOrderExecute.ExecuteFlatNetPosition(code, brokerAccount, double.NaN);
                    break;
                case KeyBoardOrder.全部撤单:
                    CbasCenter.SendCbas(305, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "全部撤单");
                    await keyBoardOrderExecute.ExecuteCancelAllOrders(code, brokerAccount);
                    break;
                case KeyBoardOrder.撤买入:
                    CbasCenter.SendCbas(306, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "撤买入");
                    await keyBoardOrderExecute.ExecuteCancelBuyOrders(code, brokerAccount);
                    break;
                case KeyBoardOrder.撤卖出:
                    CbasCenter.SendCbas(307, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "撤卖出");
                    await keyBoardOrderExecute.ExecuteCancelSellOrders(code, brokerAccount);
                    break;
                case KeyBoardOrder.撤最近一笔:
                    CbasCenter.SendCbas(308, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "撤最近一笔");
                    await keyBoardOrderExecute.ExecuteCancelFirstOrders(code, brokerAccount);
                    break;
                case KeyBoardOrder.撤最早一笔:
                    CbasCenter.SendCbas(309, FKeyInput.LeftKeyboard, FMouseInput.MouseLeft, "键盘下单", "撤最早一笔");
                    await keyBoardOrderExecute.ExecuteCancelLastOrders(code, brokerAccount);
                    break;
            }
        }

        /// <summary>
        /// Shows the enum's description with the account name as a tip, and does nothing when
        /// keyboard tips are turned off.
        /// </summary>
        public static void ShowTradeAction(KeyBoardOrder keyBoardOrder, BrokerAccount brokerAccount)
        {
            if (!KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips)
            {
                return;
            }
            MessageTip.SetSuccees($"{keyBoardOrder.GetDescription()} - 键盘下单", TradeAccountManager.GetBrokerAccountName(brokerAccount));
        }
    }
}
