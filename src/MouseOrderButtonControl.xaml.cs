/*
 * Turns clicks on the mouse-order buttons into a single ExecuteMouseOrder event that carries a
 * MouseOrderType, and lets the owner enable or disable each button by that same type. The click
 * path picks the type from the clicked button's caption text. SetButtonIsEnable reaches the named
 * buttons directly. The two paths therefore agree only while the captions in the markup match the
 * case strings in Button_Click.
 */
using Flight.Base;
using Flight.CompositeControl.Controls;
using Flight.FundManager;
using Flight.Sdk.Business;
using Flight.Sdk.Business.CommissionManager;
using Flight.Sdk.Business.CommonDataManager;
using Flight.Sdk.Business.TradeManager;
using Flight.Sdk.Business.TradeManager.TradeDataManager;
using Flight.Sdk.SQLite;
using Flight.Sdk.StockDataManager.Entity;
using Flight.TradeCenter;
using Flight.TradeCenter.DataCenter;
using Flight.TradeCenter.DataCenter.SubCenter;
using Flight.TradeCore;
using Flight.TradeOrders.AutoCalculateSelectOperate.Command;
using Flight.TradeOrders.ControlSetting;
using Flight.TradeOrders.MenuCommand;
using Flight.TradeOrders.PopUpProfitSetting;
using Flight.TradeOrders.Trade;
using Flight.TradeOrders.TradeSetting;
using Hevo.CompositeControl;
using Hevo.CompositeControl.Commands;
using Hevo.CompositeControl.Controls;
using Hevo.CompositeControl.DataModels;
using Hevo.Core.DataModel;
using Hevo.Interface;
using Hevo.UI;
using Hevo.UI.Controls;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using Ths.Sdk;
using VarietyInfo = Flight.Base.VarietyInfo;

namespace Flight.FutureTrader
{
    /// <summary>
    /// MouseOrderButtonControl.xaml 的交互逻辑
    /// </summary>
    public partial class MouseOrderButtonControl : Border
    {
        public MouseOrderButtonControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with the action chosen by the clicked button. If no handler is attached, the
        /// null-conditional invoke means a click does nothing.
        /// </summary>
        public event Action<MouseOrderType> ExecuteMouseOrder;

        /// <summary>
        /// Shared click handler for all the buttons. A sender that is not a Button is ignored.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }
            // Dispatch goes by the button's displayed Content text. If a caption is changed in the
            // markup but not here, that button falls into default and raises nothing. Content must
            // be non-null, because calling ToString on null throws.
            switch (btn.Content.ToString())
            {
                case "平净持仓":
                    {
                        ExecuteMouseOrder?.Invoke(MouseOrderType.ClosePosition);
                    }
                    break;
                case "全平":
                    {
                        ExecuteMouseOrder?.Invoke(MouseOrderType.CloseAllPosition);
                    }
                    break;
                case "全撤":
                    {
                        ExecuteMouseOrder?.Invoke(MouseOrderType.CancelAllOrders);
                    }
                    break;
                case "反手":
                    {
                        ExecuteMouseOrder?.Invoke(MouseOrderType.Backhand);
                    }
                    break;
                case "锁仓":
                    {
                        ExecuteMouseOrder?.Invoke(MouseOrderType.LockPosition);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets IsEnabled on the one button tied to the given type. A type with no case leaves
        /// every button unchanged.
        /// </summary>
        public void SetButtonIsEnable(bool isEnable, MouseOrderType mouseOrderType)
        {
            switch (mouseOrderType)
            {
                case MouseOrderType.ClosePosition:
                    btnCloseNetPosition.IsEnabled = isEnable;
                    break;
                case MouseOrderType.CloseAllPosition:
                    btnCloseAllPosition.IsEnabled = isEnable;
                    break;
                case MouseOrderType.CancelAllOrders:
                    {
                        btnCancelAllOrders.IsEnabled = isEnable;
                    }
                    break;
                case MouseOrderType.Backhand:
                    {
                        btnBackHand.IsEnabled = isEnable;
                    }
                    break;
                case MouseOrderType.LockPosition:
                    {
                        btnLockPosition.IsEnabled = isEnable;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
