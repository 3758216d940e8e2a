/*
 * Holds the board's state properties, quote subscription and context menu. Setting security
 * resolves it asynchronously to a code and assigns CurrentCode, whose setter refreshes the UI and
 * resubscribes quotes. ActualOrderPrice pushes the effective order price to the contract info and
 * stop controls and refreshes both label sets. Menu items are rebuilt on every read, the
 * board-type toggle swaps layouts in place, and the manual stop-hide flag is stored as the extra
 * config string.
 */
using Flight.Base;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Privotec.Core;
using Privotec.Interface;
using Privotec.Sdk.ModuleModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader.CustomControls
{
    // 定制板块的菜单设置之类的东西.
    public partial class CustomTradeBoard : TradeCustomControl, ISecuritySettable, IDiyMenuItemSettable, IThreeKeyBoardCustomBoardSettable, IDiyConfig
    {

        /// <summary>
        /// 获取右键菜单项.
        /// </summary>
        /// <returns></returns>
        public List<DiyMenuItem> MenuItems { get { InitMenuItems(); return _menuItems; } set => throw new NotImplementedException("不允许set MenuItems"); }
        /// <summary>
        /// Cleared and refilled on every MenuItems read. It stays empty while logged out.
        /// </summary>
        private List<DiyMenuItem> _menuItems = new List<DiyMenuItem>();

        #region 中间变量.

        /// <summary>
        /// Null means the form has never been set, and the getter reads null as horizontal (false).
        /// The first assignment of either value raises LayOutModeChanged, since null equals
        /// neither.
        /// </summary>
        private bool? _isVerticalForm;
        public bool IsVerticalForm
        {
            get => _isVerticalForm != null && (bool)_isVerticalForm;
            set 
            {
                if (_isVerticalForm != value)
                {
                    _isVerticalForm = value;
                    LayOutModeChanged?.Invoke(value);
                }
            }
        }
        /// <summary>
        /// Each trade button subscribes in GetTradeButton so that its own form flag follows the
        /// board.
        /// </summary>
        public event Action<bool> LayOutModeChanged;

        private Security _security;
        public Security security
        {
            get { return _security; }
            set
            {
                // Assigning the same instance does nothing.
                if (_security == value)
                {
                    return;
                }
                _security = value;
                // The task is not awaited, so the setter returns before CurrentCode changes.
                SetCurrentCodeAsync(_security); // 一定要异步方法.
            }
        }
        /// <summary>
        /// After the await, a bad code is dropped. So is a result for a security that has since
        /// been replaced (security != _security), so a slow lookup cannot overwrite a newer
        /// selection.
        /// </summary>
        private async System.Threading.Tasks.Task SetCurrentCodeAsync(Security security)
        {
            var code = await UpdateUnSupportCover(security);
            if (code.IsBad || security != _security)
                return;

            // 将带入合约设置为当前合约.
            CurrentCode = code;
        }

        /// <summary>
        /// Starts as the bad value. The setter does nothing for an equal code; otherwise it runs
        /// CodeChangedUpdate and then resubscribes quotes for the new code.
        /// </summary>
        private Code_F _currentCode = Code_F._badValue;
        public Code_F CurrentCode
        {
            get { return _currentCode; }
            set
            {
                if (_currentCode == value)
                    return;
                _currentCode = value;

                // 更新界面.
                CodeChangedUpdate();

                // 订阅行情
                SubQuote(value);
            }
        }

        /// <summary>
        /// 三键下单有效成交价格.
        /// </summary>
        public double ActualOrderPrice
        {
            get { return _actualOrderPrice; }
            set 
            {
                // Ignored while logged out and for an unchanged value. Otherwise the price goes to
                // both child controls, then both the traditional summary and the three-key button
                // prices are redrawn.
                if (Flight.TradeCenter.TradeCallerManager.GetTradeCallersCount() == 0)
                    return;

                if (_actualOrderPrice == value)
                    return;

                _actualOrderPrice = value;
                unitContractInfo.OpenPrice = _actualOrderPrice;
                unitLossProfit.OpenPrice = _actualOrderPrice;
                UpdateTraditionalTradeButtonShowMark();
                UpdateTradeButtonShowPrice();
            }
        }
        private double _actualOrderPrice;

        #endregion

        #region UI操作.

        private void SubQuote(Code_F code)
        {
            // The previous subscription is always dropped first, so a bad code leaves nothing
            // subscribed.
            QuoteManager.Instance.QuoteRequestUnSub(_quoteSubId);
            if (code.IsBad)
                return;

            var codeList = new List<Code_F> { code };
            // Options also subscribe their underlying contract. TAS codes also subscribe the code
            // formed by removing "TAS" from the display code. All codes share one id and the same
            // callback.
            if (code.ProductClass == ProductClass.Option)
                codeList.Add((Code_F)code.TargetContract);
            // TAS现货合约需要额外获取TAS对应期货合约的行情.
            if (code.IsTAS())
            {
                codeList.Add((Code_F)code.DisplayCode.Replace("TAS", ""));
            }
            QuoteManager.Instance.QuoteRequestSub(_quoteSubId, codeList, QuoteManger_ReadyDataed);
        }

        private void InitMenuItems()
        {
            // Rebuilt from scratch on each read. While logged out, no items are added.
            _menuItems.Clear();
            if (TradeCallerManager.GetTradeCallersCount() == 0)
                return;

            DiyMenuItem tradeSettingBtn = new DiyMenuItem("交易设置", false, CustomHelper.DoTradeSetting(_accountControl.SelectedAccount));
            _menuItems.Add(tradeSettingBtn);
            _menuItems.Add(CustomHelper.CreateMultiAccountMenuItem());
            // The toggle's caption names the other board type, so it reflects the current
            // _boardType.
            var tradeBoardSetting = new DiyMenuItem(_boardType == TradeBoardType.ThreeKeyboard ? "切换为传统下单" : "切换为三键下单", false, action: this.DoChangeTradeBoardType);
            _menuItems.Add(tradeBoardSetting);
            // The stop toggle appears only when the first selected account supports conditional
            // orders. Its check mark mirrors gridStop's visibility.
            if (TradeHelper.SupportCondiOrder(_accountControl?.GetSelectedAccounts().FirstOrDefault()))
            {
                var stopBtn = new DiyMenuItem("止损止盈", false, action: this.DoStopSetting);
                stopBtn.IsChecked = gridStop.IsVisible;
                _menuItems.Add(stopBtn);
            }
        }

        /// <summary>
        /// The manual flag is set or cleared before the panel changes, so the automatic logic
        /// respects it afterwards. Showing sets height 528. Hiding sets height 259, and in
        /// horizontal form also width 266.
        /// </summary>
        private void DoStopSetting()
        {
            if (!gridStop.IsVisible)
            {
                _isHiddenStopManually = false;
                ShowOrHiddenStopInputs(true);
                CustomHelper.SetContainerSize(this, 0, VerticalTotalHeight);
            }
            else
            {
                _isHiddenStopManually = true;
                ShowOrHiddenStopInputs(false);
                if (IsVerticalForm == false)
                {
                    CustomHelper.SetContainerSize(this, VerticalDefaultWidth, VerticalDefaultHeight);
                }
                else
                {
                    CustomHelper.SetContainerSize(this, 0, VerticalDefaultHeight);
                }
            }
        }

        private void DoChangeTradeBoardType()
        {
            // Writes _boardType directly, which bypasses the boardType setter and its one-time
            // InitMain. It then rebuilds the layout without resizing.
            _boardType = _boardType == TradeBoardType.ThreeKeyboard ? TradeBoardType.Traditional : TradeBoardType.ThreeKeyboard;
            ChangeForm();

            // The control's Name becomes a caption, the widget key and a fixed suffix, chosen per
            // board type.
            if (_boardType == TradeBoardType.ThreeKeyboard)
                this.Name = "三键下单_" + TradeWidgetKeys.ThreeKeyBoard + "_True_True";
            else if (_boardType == TradeBoardType.Traditional)
                this.Name = "传统下单_" + TradeWidgetKeys.TraditionalBoard + "_True_True";
        }
        #endregion

        #region 配置保存.

        public override string GetOtherConfig()
        {
            // Only the manual stop-hide flag is saved, as "True" or "False".
            return _isHiddenStopManually.ToString();
        }

        public override void SetOtherConfig(string config)
        {
            // A string that does not parse leaves the flag false, because bool.TryParse writes
            // false on failure.
            bool.TryParse(config, out _isHiddenStopManually);
        }

        #endregion
    }
}
