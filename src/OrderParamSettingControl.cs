/*
 * Declares three row view-models for order parameter settings: default lot counts, buy and sell
 * over-price values, and stop-loss and take-profit points per variety. Only the int properties go
 * through the base class's OnPropertyChanged helper. The string properties and PriceStep are plain
 * auto-properties that raise no change notification, so bindings will not see later changes to
 * them.
 */
namespace Flight.FutureTrader
{
    using System;
    using Flight.Base;
    using System.Windows;
    using System.Windows.Controls;
    using Flight.TradeCenter;
    using Ths.Sdk;
    using Util;
    using Flight.Sdk;
    using Hevo.UI.Controls;
    using Flight.TradeCore;

    /// <summary>
    /// 下单参数设置
    /// </summary>
    class DefaultLotsVM : NotifyPropertyChanged
    {
        public string Kind { get; set; }
        public string Type { get; set; }
        public string Market { get; set; }
        public string PriceUnit { get; set; }

        int defaultOrderLotsNum;
        public int DefaultOrderLotsNum
        {
            get { return defaultOrderLotsNum; }
            // The property name is passed as a literal string, so renaming the property also means
            // changing this string.
            set { OnPropertyChanged(value, ref defaultOrderLotsNum, "DefaultOrderLotsNum"); }
        }
    }


    /// <summary>
    /// 过价设置
    /// </summary>
    class OverPriceKindListItem : NotifyPropertyChanged
    {
        public string Kind { get; set; }
        public string Type { get; set; }

        int buyOverPrice;
        public int BuyOverPrice
        {
            get { return buyOverPrice; }
            set { OnPropertyChanged(value, ref buyOverPrice, "BuyOverPrice"); }
        }

        int saleOverPrice;
        public int SaleOverPrice
        {
            get { return saleOverPrice; }
            set { OnPropertyChanged(value, ref saleOverPrice, "SaleOverPrice"); }
        }
    }

    /// <summary>
    /// 自动下达止盈止损
    /// </summary>
    class StopOrderKindListItem : NotifyPropertyChanged
    {
        public string VarietyName { get; set; }

        public string VarietyCode { get; set; }

        int _lossPoints;
        public int LossPoints
        {
            get { return _lossPoints; }
            // Uses nameof, unlike the two classes above, so the raised name follows a rename.
            set { OnPropertyChanged(value, ref _lossPoints, nameof(LossPoints)); }
        }

        int _profitPoints;
        public int ProfitPoints
        {
            get { return _profitPoints; }
            set { OnPropertyChanged(value, ref _profitPoints, nameof(ProfitPoints)); }
        }

        public double PriceStep { get; set; }

    }
}
