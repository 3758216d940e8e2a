/*
 * Builds and runs the keyboard-order settings panel. At construction InitControl fills one panel
 * per order type from the shared KeyBoradTradeManager.KeyBoardOrderKeys configuration, adding a
 * blank row wherever a saved list is empty. It lays out the fixed set of other keys in a set order
 * and wires three check boxes that write their flags back and save the configuration. Rows are
 * added through the Create methods, from the drop-down under BtnHand or from the add buttons. They
 * are removed through the DeleteBuySellControl event the row controls raise. Reset clears every
 * panel, resets the configuration and runs InitControl again.
 */
using Flight.TradeCenter;
using Flight.Base;
using Privotec.Api.Handlers;
using Privotec.Interface;
using Privotec.Sdk;
using Privotec.UI;
using Privotec.UI.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privotec.Util;
using Flight.Sdk;
using Flight.FutureTrader.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// KeyBoardOrderSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class KeyBoardOrderSettingControl : UserControl
    {
        /// <summary>
        /// Drop-down shown under BtnHand; created once in the constructor and not rebuilt when the
        /// settings are reset.
        /// </summary>
        private ContextMenu _rightMenu;

        /// <summary>
        /// Fixed order in which the other-key rows are laid out; each entry gets exactly one row,
        /// whether or not the configuration holds a saved entry for it.
        /// </summary>
        private List<KeyBoardOrder> _orderEnums = new List<KeyBoardOrder>() 
        {
            KeyBoardOrder.OtherMaket,
            KeyBoardOrder.OtherPriceAndVolume,
            KeyBoardOrder.OtherReduceMarket,
            KeyBoardOrder.OtherPrice,
            KeyBoardOrder.OtherReducePrice,
            KeyBoardOrder.OtherVolume,
            KeyBoardOrder.OtherCancelAll,
            KeyBoardOrder.OtherCancelBuy,
            KeyBoardOrder.OtherCancelSell,
            KeyBoardOrder.CancelPreAction
        };

        public KeyBoardOrderSettingControl()
        {
            //加入鼠标点击监听，用于取消设置中选中的输入框
            this.MouseDown += KeyBoardOrderSettingControl_MouseDown;
            //加入监听设置页面是否隐藏，用于取消设置中选中的textbox
            this.IsVisibleChanged += KeyBoardOrderSettingControl_IsVisibleChanged;
            // InitializeComponent must run before InitControl and the menu setup, since both use
            // the named panels, check boxes and BtnHand that it creates.
            InitializeComponent();
            InitControl();
            _rightMenu = new ContextMenu();
            _rightMenu.PlacementTarget = this.BtnHand;
            _rightMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            CreateGroupMenu();
        }

        //keyboardorderSetttingWindow里面绑定了KeyDown事件，要在控关闭前取消再设置里面选中的输入框
        private void KeyBoardOrderSettingControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Queued at Background priority, so the focus change runs only after pending
                // higher-priority dispatcher work, such as layout, has been processed.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    gridInScroll.Focus();
                }));
            }
        }

        void KeyBoardOrderSettingControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press that reaches this control without being handled lower down moves
            // focus to the grid.
            gridInScroll.Focus();
        }

        /// <summary>
        /// Only appends rows and never clears the panels, so calling it twice without clearing
        /// duplicates every row; BtnReset_Click empties the panels first.
        /// </summary>
        private void InitControl()
        {
            //买入限价
            if (KeyBoradTradeManager.KeyBoardOrderKeys.Purchaselimits.Count > 0)
            {
                // Each saved entry becomes one row, and the entry object itself is handed to the
                // row control.
                KeyBoradTradeManager.KeyBoardOrderKeys.Purchaselimits.ForEach(o =>
                {
                    CreatePurchaselimit(o);
                });
            }
            else
            {
                // With no saved entries a single blank row is added, so the section is never empty
                // after loading; the sections below follow the same pattern.
                CreatePurchaselimit();
            }

            //卖出限价
            if (KeyBoradTradeManager.KeyBoardOrderKeys.SellLimits.Count > 0)
            {
                KeyBoradTradeManager.KeyBoardOrderKeys.SellLimits.ForEach(o =>
                {
                    CreateSellLimit(o);
                });
            }
            else
            {
                CreateSellLimit();
            }

            //手加减
            if (KeyBoradTradeManager.KeyBoardOrderKeys.HandPlusOrReduces.Count > 0)
            {
                KeyBoradTradeManager.KeyBoardOrderKeys.HandPlusOrReduces.ForEach(o =>
                {
                    CreateHandPlusOrReduce(o);
                });
            }
            else
            {
                CreateHandPlusOrReduce();
            }

            //指定量
            if (KeyBoradTradeManager.KeyBoardOrderKeys.SpecifiedQuantitys.Count > 0)
            {
                KeyBoradTradeManager.KeyBoardOrderKeys.SpecifiedQuantitys.ForEach(o =>
                {
                    CreateSpecifiedQuantity(o);
                });
            }
            else
            {
                CreateSpecifiedQuantity();
            }

            //手数加减
            if (KeyBoradTradeManager.KeyBoardOrderKeys.PlusOrReduceMultiples.Count > 0)
            {
                KeyBoradTradeManager.KeyBoardOrderKeys.PlusOrReduceMultiples.ForEach(o =>
                {
                    CreatePlusOrReduceMultiple(o);
                });
            }
            else
            {
                CreatePlusOrReduceMultiple();
            }

            //其他键盘设置
            CreatOtherControl();

            //是否自动撤同向相
            ckCancel.IsChecked = KeyBoradTradeManager.KeyBoardOrderKeys.IsAutoCancel;

            //顶部行情价为卖一还是买一
            ckCenter.IsChecked = KeyBoradTradeManager.KeyBoardOrderKeys.IsSetNewPriceCenter;

            //是否显示键盘下单提示
            ckTips.IsChecked = KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips;

            //加入对复选框点击需要存储的监听
            ckCancel.Click -= CheckBox_Click;
            // Each check box is unsubscribed before being subscribed, so exactly one handler stays
            // attached when InitControl runs again after a reset; removing a handler that is not
            // attached does nothing.
            ckCenter.Click -= CheckBox_Click;
            ckTips.Click -= CheckBox_Click;
            ckCancel.Click += CheckBox_Click;
            ckCenter.Click += CheckBox_Click;
            ckTips.Click += CheckBox_Click;
        }

        private void CreatOtherControl()
        {
            _orderEnums.ForEach(o =>
            {
                // Find returns the first saved entry for this order type, or null when none is
                // saved, in which case a new entry carrying only the enum value is built instead.
                var otherTradeBoardKey = KeyBoradTradeManager.KeyBoardOrderKeys.OtherTradeBoardKeys.Find(x => x.KeyBoardOrderEnum.Equals(o));
                if (otherTradeBoardKey != null)
                {
                    CreateOtherTradeBoardKey(otherTradeBoardKey);
                }
                else
                {
                    OtherTradeBoardKey newOtherTradeBoardKey = new OtherTradeBoardKey()
                    {
                        KeyBoardOrderEnum = o
                    };

                    CreateOtherTradeBoardKey(newOtherTradeBoardKey);
                }
            });
        }

        //创建右击新增的菜单项
        private void CreateGroupMenu()
        {
            _rightMenu.Items.Add(CreateMenuItem(KeyBoardOrder.HandPlus));

            _rightMenu.Items.Add(CreateMenuItem(KeyBoardOrder.SpecifiedQuantity));

            _rightMenu.Items.Add(CreateMenuItem(KeyBoardOrder.PlusOrReduceMultiple));
        }

        /// <summary>
        /// Tag carries the enum value so the shared click handler can tell which row type to add.
        /// </summary>
        private MenuItem CreateMenuItem(KeyBoardOrder keyBoardOrderEnum)
        {
            MenuItem menuItem = new MenuItem()
            {
                Height = 32,
                Header = keyBoardOrderEnum.GetDescription(),
                Tag = keyBoardOrderEnum
            };

            menuItem.Click += MenuItemHandPlusOrReduce_Click;
            return menuItem;
        }

        private void CreatePurchaselimit(Purchaselimit purchaselimit = null)
        {
            // Each row reports its own removal through DeleteBuySellControl; the handler removes
            // it from whichever panel matches the order type passed along.
            var insertControl = new BuySellControl(KeyBoardOrder.PurchaseLimit, purchaselimit);
            this.listLimitPurchase.Children.Add(insertControl);
            insertControl.DeleteBuySellControl += BuySellControl_DeleteBuySellControl;
        }
        private void CreateSellLimit(SellLimit sellLimit = null)
        {
            BuySellControl insertControl = new BuySellControl(KeyBoardOrder.SellLimit, sellLimit);
            this.listSellLimit.Children.Add(insertControl);
            insertControl.DeleteBuySellControl += BuySellControl_DeleteBuySellControl;
        }
        private void CreateHandPlusOrReduce(HandPlusOrReduce handPlusOrReduce = null)
        {
            var insertControl = new HandPlusOrReduceControl(handPlusOrReduce);
            this.listHandPlusOrReduce.Children.Add(insertControl);
            insertControl.DeleteBuySellControl += BuySellControl_DeleteBuySellControl;
        }
        private void CreateSpecifiedQuantity(SpecifiedQuantity specifiedQuantity = null)
        {
            var insertControl = new SpecifiedQuantityControl(specifiedQuantity);
            this.listSpecifiedQuantity.Children.Add(insertControl);
            insertControl.DeleteBuySellControl += BuySellControl_DeleteBuySellControl;
        }
        /// <summary>
        /// Other-key rows get no delete subscription and are each followed by a one-pixel
        /// separator. With the ten entries in _orderEnums, listOtherKey ends up with twenty
        /// children.
        /// </summary>
        private void CreateOtherTradeBoardKey(OtherTradeBoardKey otherTradeBoardKey = null)
        {
            var insertControl = new OthersKeyControl(otherTradeBoardKey);
            this.listOtherKey.Children.Add(insertControl);

            Border border = new Border()
            {
                BorderThickness = new Thickness(1),
                Height = 1,
            };

            // The separator colour comes from a theme brush key rather than a fixed brush.
            border.SetBorderBrushKey(BrushKeys.L1);

            this.listOtherKey.Children.Add(border);
        }
       
        private void CreatePlusOrReduceMultiple(PlusOrReduceMultiple plusOrReduceMultiple = null)
        {
            var insertControl = new PlusOrReduceMultipleControl(plusOrReduceMultiple);
            this.listPlusOrReduceMultiple.Children.Add(insertControl);
            insertControl.DeleteBuySellControl += BuySellControl_DeleteBuySellControl;
        }

        //右键新增菜单项
        private void MenuItemHandPlusOrReduce_Click(object sender, RoutedEventArgs e)
        {
            // Tag is turned into text and parsed back to KeyBoardOrder; a missing Tag or
            // unparsable text adds nothing.
            string enumStr = (sender as MenuItem).Tag?.ToString();
            if (enumStr != null && Enum.TryParse(enumStr, out KeyBoardOrder keyBoardEnum))
            {
                // Expands the section before adding so the new row is in view.
                exHand.IsExpanded = true;
                switch (keyBoardEnum)
                {
                    case KeyBoardOrder.HandPlus:
                        {
                            CreateHandPlusOrReduce();
                            break;
                        }
                    case KeyBoardOrder.SpecifiedQuantity:
                        {
                            CreateSpecifiedQuantity();
                            break;
                        }
                    case KeyBoardOrder.PlusOrReduceMultiple:
                        {
                            CreatePlusOrReduceMultiple();
                            break;
                        }
                    default:
                        break;
                }
            }
        }


        //监听复选框点击后存储信息
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Each check box's Tag names the setting it controls; the value is written into the
            // shared configuration, which is saved afterwards.
            var ck = sender as CheckBox;
            switch (ck.Tag.ToString())
            {
                case "IsAutoCancel":
                    {
                        KeyBoradTradeManager.KeyBoardOrderKeys.IsAutoCancel = (bool)ck.IsChecked;
                        // Only the auto-cancel flag reports its change. The message depends on
                        // whether IsMoNi flags the main broker account, while the event code
                        // depends only on checked or unchecked.
                        if (CompanyCollection.IsMoNi(TradeCallerManager.Main?.BrokerAccount))
                        {
                            if (KeyBoradTradeManager.KeyBoardOrderKeys.IsAutoCancel)
                            {
                                CbasCenter.SendCbas((int)CbasEnum.ModelTradingLimit, FKeyInput.KeyBoardTrade, FMouseInput.NULL, "模拟交易勾选了自动撤同向单", "键盘下单交易设置");
                            }
                            else
                            {
                                CbasCenter.SendCbas((int)CbasEnum.ModelTradingLimitCancel, FKeyInput.KeyBoardTrade, FMouseInput.NULL, "模拟交易取消勾选了自动撤同向单", "键盘下单交易设置");
                            }
                        }
                        else
                        {
                            if (KeyBoradTradeManager.KeyBoardOrderKeys.IsAutoCancel)
                            {
                                CbasCenter.SendCbas((int)CbasEnum.ModelTradingLimit, FKeyInput.KeyBoardTrade, FMouseInput.NULL, "实盘交易勾选了自动撤同向单", "键盘下单交易设置");
                            }
                            else
                            {
                                CbasCenter.SendCbas((int)CbasEnum.ModelTradingLimitCancel, FKeyInput.KeyBoardTrade, FMouseInput.NULL, "实盘交易取消勾选了自动撤同向单", "键盘下单交易设置");
                            }
                        }
                       
                        break;
                    }
                case "IsSetNewPriceCenter":
                    {
                        KeyBoradTradeManager.KeyBoardOrderKeys.IsSetNewPriceCenter = (bool)ck.IsChecked;
                        break;
                    }
                case "IsShowKeyboardTips":
                    {
                        KeyBoradTradeManager.KeyBoardOrderKeys.IsShowKeyboardTips = (bool)ck.IsChecked;
                        break;
                    }
            }
            // Saved after every click, including when the Tag matches none of the cases.
            KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
        }

        /// <summary>
        /// Removes the row only from the panel tied to the given order type, and only if it is
        /// there; an order type with no case, or a row sitting in another panel, leaves every panel
        /// unchanged.
        /// </summary>
        void BuySellControl_DeleteBuySellControl(UserControl userControl, KeyBoardOrder keyBoardOrderEnum)
        {
            switch (keyBoardOrderEnum)
            {
                case KeyBoardOrder.PurchaseLimit:
                    if (this.listLimitPurchase.Children.Contains(userControl))
                        this.listLimitPurchase.Children.Remove(userControl);
                    break;
                case KeyBoardOrder.SellLimit:
                    if (this.listSellLimit.Children.Contains(userControl))
                        this.listSellLimit.Children.Remove(userControl);
                    break;
                case KeyBoardOrder.HandPlus:
                    if (this.listHandPlusOrReduce.Children.Contains(userControl))
                        this.listHandPlusOrReduce.Children.Remove(userControl);
                    break;
                case KeyBoardOrder.SpecifiedQuantity:
                    if (this.listSpecifiedQuantity.Children.Contains(userControl))
                        this.listSpecifiedQuantity.Children.Remove(userControl);
                    break;
                case KeyBoardOrder.PlusOrReduceMultiple:
                    if (this.listPlusOrReduceMultiple.Children.Contains(userControl))
                        this.listPlusOrReduceMultiple.Children.Remove(userControl);
                    break;
                default:
                    break;
            }
        }

        private void btnAddTradeOrderKey_Click(object sender, RoutedEventArgs e)
        {
            string enumStr = (sender as Button).Tag?.ToString();
            if (enumStr != null && Enum.TryParse(enumStr, out KeyBoardOrder keyBoardEnum))
            {
                switch (keyBoardEnum)
                {
                    // Only the two limit types are handled here; any other Tag that parses still
                    // adds nothing.
                    case KeyBoardOrder.PurchaseLimit:
                        exLimitPurchase.IsExpanded = true;
                        CreatePurchaselimit();
                        break;
                    case KeyBoardOrder.SellLimit:
                        exSellLimit.IsExpanded = true;
                        CreateSellLimit();
                        break;
                    default:
                        break;
                }
            }

            // Marks the routed click as handled so elements further up the tree do not also react
            // to it.
            e.Handled = true;
        }

        //手加减设置文本右侧窗口点击弹出
        private void BtnHand_Click(object sender, RoutedEventArgs e)
        {
            // Opens the drop-down built in the constructor, placed below BtnHand.
            _rightMenu.IsOpen = true;
        }

        //重置设置
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // Proceeds only when the dialog returns true; any other outcome leaves both the panels
            // and the configuration untouched.
            var result = MessageShow.ShowWarn("确认重置并清空所有快捷键设置？", "确认重置", "取消", "恢复默认", null, null, MessageBoxButtonType.KeepGoWithNoTipImage);

            if (!result)
                return;

            // All six panels are emptied before InitControl runs, because InitControl only appends
            // rows.
            listLimitPurchase.Children.Clear();
            listSellLimit.Children.Clear();
            listHandPlusOrReduce.Children.Clear();
            listSpecifiedQuantity.Children.Clear();
            listPlusOrReduceMultiple.Children.Clear();
            listOtherKey.Children.Clear();
            // The configuration is reset before InitControl reads it, so the rebuilt rows and
            // check boxes reflect the reset values rather than the old ones.
            KeyBoradTradeManager.ResetConfig();

            InitControl();
        }
    }
}
