/*
 * Carries the settings of an opening order with its stop: symbol, side, price and volume, plus
 * stop type, trigger prices, point offsets and a tracking distance, with no logic of its own.
 */
using Flight.Base;

namespace Flight.FutureTrader
{
    class StopOpenArg
    {
        public string Symbol { get; set; }
        public OrderSide OrderSide { get; set; }
        public double OpenPrice { get; set; }
        public int OpenVolume { get; set; }
        public StopOrderType StopOrderType { get; set; }//止损类型
        public double LossTriggerPrice { get; set; } //止损触发价
        public double ProfitTriggerPrice { get; set; }//保本触发价
        public int LossPoint { get; set; }//止损偏离点数
        public int ProfitPoint { get; set; }//保本偏离点数
        public double DynamicTrack { get; set; }//跟踪移动点数
    }
}
