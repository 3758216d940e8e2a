/*
 * Shows one futures contract in three text blocks that the owner places in its layout: its name, a
 * line with the per-lot unit, margin and exchange, and the long and short lots held across a list
 * of broker accounts. Setting CurrentCode runs RefreshData, which redraws the name, starts an
 * asynchronous margin query and sums the positions. Setting OpenPrice reruns only the margin line.
 * The margin query uses the first entry of Accounts, while positions are collected from
 * PositionCenter over the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ths.Sdk;
using Flight.Base;
using Privotec.UI;
using Flight.TradeCenter;
using System.Threading.Tasks;
using Privotec.UI.Controls;
using Flight.TradeCenter.DataCenter;
using System.Windows.Documents;
using Flight.FutureTrader;

namespace Flight.FutureTrader.CustomControls
{
    public class ContractInfoControl : Border
    {
        /// <summary>
        /// Assigning the same code does nothing; a different code triggers the full RefreshData.
        /// </summary>
        public Code_F CurrentCode
        {
            get
            {
                return _currentCode;
            }
            set
            {
                if (_currentCode == value)
                {
                    return;
                }
                _currentCode = value;
                RefreshData();
            }
        }

        /// <summary>
        /// Margin depends on price, so a changed price reruns only the margin query; the name and
        /// positions are left as they are.
        /// </summary>
        public double OpenPrice
        {
            get
            {
                return _openPrice;
            }
            set
            {
                if (_openPrice == value)
                {
                    return;
                }
                _openPrice = value;
                UpdateContractInfo();
            }
        }

        /// <summary>
        /// Read as the lot count by the next margin query; setting it starts no query.
        /// </summary>
        public int Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                if (_volume == value)
                {
                    return;
                }
                _volume = value;
            }
        }

        public TextBlock TbContractName = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
        public TextBlock TbContractInfo = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
        public TextBlock TbPositionInfo = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };

        #region fields
        private Code_F _currentCode = Code_F._badValue;
        private double _openPrice;
        /// <summary>
        /// Defaults to one lot, so the margin shown is per lot until Volume is changed.
        /// </summary>
        private int _volume = 1;
        #endregion

        public List<BrokerAccount> Accounts = new List<BrokerAccount>();

        /// <summary>
        /// Assigning CurrentCode here already runs RefreshData while Accounts is still empty.
        /// Neither setter acts when its argument equals the default (bad-value code, price 0).
        /// </summary>
        public ContractInfoControl(Code_F code, double openPrice)
        {
            CurrentCode = code;
            OpenPrice = openPrice;

            TbContractName.SetResourceReference(Control.FontSizeProperty, FontKeys.Small);
            TbContractInfo.SetResourceReference(Control.FontSizeProperty, FontKeys.Smaller);
            TbPositionInfo.SetResourceReference(Control.FontSizeProperty, FontKeys.Smaller);
        }

        public void UpdateContractName()
        {
            TbContractName.Inlines.Clear();
            TbContractName.Text = CurrentCode.GetChineseName();
        }


        private async Task UpdateContractInfo()
        {
            try
            {
                string varietyCode = CurrentCode.GetVarietyCode();

                // Unknown varieties return early, leaving the previous text in TbContractInfo.
                if (!QuerySupport.VarietyInfos.ContainsKey(varietyCode))
                {
                    return;
                }

                VarietyInfo varietyInfo = QuerySupport.VarietyInfos[varietyCode];

                MarginInfo marginInfo = new MarginInfo();
                TradeCaller m = TradeCallerManager.Get(Accounts.FirstOrDefault());
                if (m == null) return;
                // The code is captured before the await. If CurrentCode changes while the request
                // is pending, the late result is dropped so it can't overwrite the newer
                // contract's line.
                Code_F queriedCode = CurrentCode;
                marginInfo = await m.GetMargin(queriedCode.InstrumentId, OpenPrice, Volume);
                if (queriedCode != CurrentCode) return;
               
                // Takes the larger of long and short margin: 1234.567 and 1000 gives 1234.567,
                // shown as 1234.57; if both are 0, "--" is shown.
                double margin = Math.Max(marginInfo.MarginLong, marginInfo.MarginShort);

                string str = string.Format("每手{0}{1} 保证金{2}元 {3}", varietyInfo.TradeUnit, varietyInfo.UnitName,
                    margin == 0 ? "--" : Math.Round(margin, 2).ToString(), CurrentCode.Exchange.GetEnumDescription());

                TbContractInfo.Text = str;
            }
            catch (Exception ex)
            {
                // The setter and RefreshData start this task without awaiting it, so any
                // exception, including one from the margin query, is handled only by this log
                // call.
                Privotec.Util.APMLogger.AddTradeExceptionAndLocal(ex, "ContractInfoControl.UpdateContractInfo", ex.ToString());
            }
        }

        public void UpdatePositionDetail()
        {
            TbPositionInfo.Inlines.Clear();

            // If PositionCenter or its result is null, the block stays empty because its inlines
            // were already cleared.
            var positionList = DataCenterManger.PositionCenter?.Get(Accounts);
            if (positionList == null)
                return;

            // Matches positions by instrument id across all accounts and splits them by side; two
            // long entries of 2 and 3 lots show as "5手多仓 ".
            var longs = positionList.FindAll(a => a.Symbol == CurrentCode.InstrumentId && a.PosSide == PosSide.Long);
            var shorts = positionList.FindAll(a => a.Symbol == CurrentCode.InstrumentId && a.PosSide == PosSide.Short);

            // 多仓手数
            if (longs.Count > 0)
            {
                TbPositionInfo.Inlines.Add(new Run() { Text = string.Format("{0}手多仓 ", longs.Sum(x => x.Position)) });
            }

            // 空仓手数
            if (shorts.Count > 0)
            {
                TbPositionInfo.Inlines.Add(new Run() { Text = string.Format("{0}手空仓 ", shorts.Sum(x => x.Position)) });
            }
        }

        /// <summary>
        /// Positive values get the rise brush and negative values the fall brush; zero keeps the
        /// inherited foreground.
        /// </summary>
        private Run AddProfitRun(double profit)
        {
            Run r = new Run();

            if (profit > 0)
            {
                r.Foreground = Theme.Brushes[BrushKeys.DataRise];
            }
            else if (profit < 0)
            {
                r.Foreground = Theme.Brushes[BrushKeys.DataFall];
            }

            r.Text = profit.Format(0, "0");

            return r;
        }

        /// <summary>
        /// Clears only the displayed text. CurrentCode, OpenPrice and Accounts are kept, so
        /// assigning the same code again afterwards won't redraw.
        /// </summary>
        public void ClearData()
        {
            TbContractName.Inlines.Clear();
            TbContractInfo.Inlines.Clear();
            TbPositionInfo.Inlines.Clear();
        }

        public void RefreshData()
        {
            UpdateContractName();
            // Started without awaiting, so the margin line may be filled after the name and
            // positions are drawn.
            UpdateContractInfo();
            UpdatePositionDetail();
        }
    }
}
