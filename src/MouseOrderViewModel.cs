/*
 * Holds the observable list of MouseOrderData rows. Adding or removing rows notifies bindings, but
 * assigning a new list through the setter does not.
 */
using Flight.Base;
using Flight.Sdk.Business;
using Hevo.Interface;
using Hevo.Sdk;
using System.Collections.ObjectModel;

namespace Flight.FutureTrader
{
    public class MouseOrderViewModel
    {
        /// <summary>
        /// 旋风下单数据List
        /// </summary>
        public ObservableCollection<MouseOrderData> MouseOrderDatas { get; set; } = new ObservableCollection<MouseOrderData>();

    }
}
