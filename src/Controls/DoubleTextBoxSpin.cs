/*
 * A WPF price-entry spin box. It puts a TextBox to the left of a bordered pair of up/down buttons,
 * and a popup holding a PriceSelectTip list of order-type prices. Focusing or clicking the box
 * selects its text and opens the popup, and picking an entry writes that entry into the box. When
 * the box holds non-numeric text such as an order-type description, focus swaps in a live quote
 * (ConvertPrice), and LostFocus puts the description (RealString) back if the quote was left
 * unedited. The buttons and the Up/Down keys step the price by the variety's PriceStep, and each
 * text change is forwarded through TextChanged.
 */
using System;
using System.Windows.Controls.Primitives;
using Flight.Base;
using System.Windows;
using System.Windows.Controls;
using Ris.Control;
using System.Windows.Media;
using Flight.Sdk;
using System.Collections.Generic;
using System.Windows.Input;
using Flight.Quote;

namespace Flight.FutureTrader.Controls
{
    public class DoubleTextBoxSpin : DockPanel
    {
        public TextBox textBox = null;
        /// <summary>
        /// When true, Space is swallowed; when false, Space can toggle the trade main window's
        /// visibility.
        /// </summary>
        public bool IsIgnoreSpace { get; set; } = true;

        //是否启用弹出价格信息
        public bool EnablePopup { get; set; } = true;

        /// <summary>
        /// Text to restore after a quote was swapped in, usually an order-type description; it is
        /// cleared once the box shows anything other than it or ConvertPrice.
        /// </summary>
        public string RealString = string.Empty;
        /// <summary>
        /// Quote text written into the box on focus, "--" when the quote is NaN; empty when no swap
        /// is active.
        /// </summary>
        string ConvertPrice = string.Empty;
        private PriceSelectTip priceSelect;
        public List<OrderType> OrderTypes { get; private set; }
        /// <summary>
        /// StaysOpen is false, so a click outside the popup closes it.
        /// </summary>
        private Popup layout_popup = new Popup
        {
            AllowsTransparency = true,
            StaysOpen = false
        };

        public string LabelName = "";

        /// <summary>
        /// Order type and side used by the step buttons to fetch a base quote when the box text is
        /// not a number; the focus handler uses AtMarket/Buy instead.
        /// </summary>
        public OrderType BasePriceOrderType { get; set; } = OrderType.Limit;
        public OrderSide BasePriceOrderSide { get; set; } = OrderSide.Buy;

        public DoubleTextBoxSpin(List<OrderType> orderTypes)
        {
            priceSelect = new PriceSelectTip(orderTypes);
            OrderTypes = orderTypes;
            InintView();
        }

        /// <summary>
        /// OrderTypes stays null when built from a product class.
        /// </summary>
        public DoubleTextBoxSpin(ProductClass product = ProductClass.Futures)
        {
            priceSelect = new PriceSelectTip(product);
            InintView();
        }

        public void UpdateOrderTypeList(List<OrderType> orderTypes)
        {
            priceSelect.UpdateOrderPrcie(orderTypes);
            OrderTypes = orderTypes;
        }

        /// <summary>
        /// Setting a description raises TextChanged, which clears RealString because the new text
        /// differs; the next GotFocus then captures the description as RealString.
        /// </summary>
        public void SetOrderTypePrice(OrderType orderType)
        {
            Text = orderType.GetDescription();
        }

        public event Action<string> TextChanged;

        /// <summary>
        /// Subscribes every handler, so it must run once per instance, as both constructors do.
        /// </summary>
        public void InintView()
        {
            textBox = new TextBox() { IsUndoEnabled = false, VerticalContentAlignment = VerticalAlignment.Center };
            // Turns off the input method so only direct keystrokes reach the key filters below.
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(textBox, false);
            textBox.IsUndoEnabled = false;
            DockPanel.SetDock(textBox, Dock.Left);
            priceSelect.PriceChanged += PriceSelectedChanged;
            layout_popup.Child = priceSelect;
            layout_popup.PlacementTarget = textBox;
            layout_popup.Placement = PlacementMode.Bottom;
            layout_popup.Opened += Layout_popup_Opened;
            layout_popup.ToolTipOpening += Layout_popup_ToolTipOpening;
            layout_popup.ContextMenuOpening += Layout_popup_ContextMenuOpening;
            System.Windows.Controls.Border border8 = new System.Windows.Controls.Border()
            {
                BorderThickness = new Thickness(1),
            };
            border8.SetBorderBrushKey(BrushKeys.BackgroundF3);

            System.Windows.Controls.DockPanel dock = new System.Windows.Controls.DockPanel();

            // The buttons are built here because the key handler captures them to replay Up/Down
            // as clicks.
            TransparentButton up_button = make_button("+", this.textBox);
            TransparentButton down_button = make_button("-", this.textBox);

            dock.Children.Add(up_button);
            dock.Children.Add(down_button);
            border8.Child = dock;
            DockPanel.SetDock(up_button, Dock.Top);
            DockPanel.SetDock(down_button, Dock.Bottom);
            this.Children.Add(border8);
            this.Children.Add(textBox);
            DockPanel.SetDock(textBox, Dock.Left);
            DockPanel.SetDock(border8, Dock.Right);

            textBox.GotFocus += (sender, e) =>
            {
                textBox.SetResourceReference(TextBox.BorderBrushProperty, BrushKeys.ImageBlue);
                // Deferred through the dispatcher so the select-all and popup opening run after
                // the current focus input has been processed.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Example: the box shows a market-order description, which fails to parse, so
                    // it is kept in RealString and a quote such as 3520 replaces it, with
                    // ConvertPrice "3520".
                    if (!double.TryParse(textBox.Text, out double result))
                    {
                        if (string.IsNullOrEmpty(RealString))
                        {
                            RealString = textBox.Text;
                        }
                        var orderType = OrderType.AtMarket;

                        // Fetches a market buy quote for the main instrument, whatever
                        // BasePriceOrderType/Side hold.
                        var r = UserManger.Current.QuoteManger.GetOrderQuote(UserManger.Current.MainCode.InstrumentId, orderType, OrderSide.Buy, out double price);
                        ConvertPrice = double.IsNaN(price) ? "--" : price.ToString();
                        textBox.Text = ConvertPrice;
                    }
                    textBox.SelectAll();
                    layout_popup.IsOpen = true;
                }));
            };
            textBox.PreviewMouseUp += (sender, e) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    textBox.SelectAll();
                    layout_popup.IsOpen = true;
                }));
            };
            this.Loaded += DoubleTextBoxSpin_Loaded;
            textBox.LostFocus += (sender, e) =>
            {
                textBox.SetResourceReference(TextBox.BorderBrushProperty, BrushKeys.BackgroundF3);
                layout_popup.IsOpen = false;
                // The description comes back only if the quote text is untouched; an edited price
                // is kept.
                if (!string.IsNullOrEmpty(ConvertPrice) && textBox.Text == ConvertPrice)
                {
                    textBox.Text = RealString;
                    ConvertPrice = string.Empty;
                }
            };
            priceSelect.MouseLeave += (sender, e) =>
            {
                // Keeps the popup open when the pointer leaves the tip back onto the text box.
                if (textBox.IsMouseOver)
                {
                    return;
                }
                layout_popup.IsOpen = false;
            };

            textBox.TextChanged += (sender, e) =>
            {
                // Any text other than the saved description or swapped quote ends the swap, so
                // LostFocus will not restore anything.
                if (textBox.Text != RealString && textBox.Text != ConvertPrice)
                {
                    RealString = string.Empty;
                    ConvertPrice = string.Empty;
                }

                // An empty box becomes "0"; setting it raises this handler again before the outer
                // call reaches the invoke.
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.Text = "0";
                    textBox.SelectAll();
                }
                TextChanged?.Invoke(textBox.Text);
            };

            textBox.PreviewTextInput += (sender, e) =>
            {
                if (e.Text.Equals("."))
                {
                    // Rejects a second decimal point and a point typed into an empty box.
                    if (CheckIfContainsPoint(textBox.Text) || string.IsNullOrEmpty(textBox.Text))
                    {
                        e.Handled = true;
                    }
                }
            };

            textBox.PreviewKeyDown += (sender, e) =>
            {

                if (e.Key == Key.Space)
                {

                    if (IsIgnoreSpace)
                    {
                        e.Handled = true;
                        return;
                    }

                    // Space toggles the trade main window only when not embedded and a parent
                    // window handle is set.
                    if (!AppManager.GetInstance().Embed && UserManger.Current.ParentIntPtr != IntPtr.Zero)
                    {
                        if (AppManager.GetInstance().TradeMainWindow.IsVisible == true)
                        {
                            AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Hidden;
                            layout_popup.IsOpen = false;
                            e.Handled = true;
                            return;
                        }
                        else
                        {
                            AppManager.GetInstance().TradeMainWindow.Visibility = Visibility.Visible;
                            e.Handled = true;
                            return;
                        }
                    }
                }

                TextBox myText = sender as TextBox;
                // Digits, Delete, Backspace, Left, Right and the period keys pass through to the
                // text box when no modifier is held.
                if (isNumber(e))
                {
                    // Typing over non-numeric text: "--" is cleared, TextChanged turns it into a
                    // selected "0", and the typed digit replaces that selection.
                    if (!double.TryParse(myText.Text, out double result))
                    {
                        myText.Text = "";
                    }
                    return;
                }
                else if (e.Key == Key.Up)
                {
                    RoutedEventArgs eventArg1 = new RoutedEventArgs()
                    {
                        RoutedEvent = ButtonBase.ClickEvent
                    };
                    up_button.RaiseEvent(eventArg1);
                }
                else if (e.Key == Key.Down)
                {
                    RoutedEventArgs eventArg = new RoutedEventArgs()
                    {
                        RoutedEvent = ButtonBase.ClickEvent
                    };
                    down_button.RaiseEvent(eventArg);
                }
                // Every other key is marked handled here, including Tab and keys pressed with
                // modifiers, even where isNumber set Handled to false.
                e.Handled = true;
            };
        }

        private void Layout_popup_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void Layout_popup_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
        }

        /// <summary>
        /// Closes the popup whenever the trade main widget receives a mouse press, if that widget
        /// exists when this control loads.
        /// </summary>
        private void DoubleTextBoxSpin_Loaded(object sender, RoutedEventArgs e)
        {
            if (AppManager.GetInstance().TradeMainWidget != null)
            {
                AppManager.GetInstance().TradeMainWidget.PreviewMouseDown += (sender1, e1) =>
                {

                    if (layout_popup.IsOpen)
                    {
                        layout_popup.IsOpen = false;
                    }
                };
            }
        }

        private void Layout_popup_Opened(object sender, EventArgs e)
        {
            // Centers the popup under the text box: a 200-wide tip under an 80-wide box gives an
            // offset of -60.
            layout_popup.HorizontalOffset = -(priceSelect.ActualWidth - textBox.ActualWidth) / 2;
            if (!EnablePopup)
            {
                layout_popup.IsOpen = false;
            }
        }

        private bool CheckIfContainsPoint(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            else if (text.Contains("."))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only for the accepted keys without modifiers; any key outside the list is
        /// also marked handled here.
        /// </summary>
        private bool isNumber(KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                e.Key == Key.Delete ||
                e.Key == Key.Back ||
                e.Key == Key.Left ||
                e.Key == Key.Right ||
                e.Key == Key.OemPeriod ||
                e.Key == Key.Decimal)
            {
                if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                {
                    e.Handled = false;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            e.Handled = true;
            return false;
        }

        private void PriceSelectedChanged(string price)
        {
            // Text is set before RealString because the TextChanged handler clears RealString when
            // the text differs; assigning it afterwards keeps the chosen entry.
            textBox.Text = price;
            RealString = price;
            layout_popup.IsOpen = false;
        }

        public string Text
        {
            get
            {
                return textBox.Text;
            }
            set
            {
                textBox.Text = value;
            }
        }

        /// <summary>
        /// "+" gives an up icon that increments; any other content gives a down icon that
        /// decrements.
        /// </summary>
        private TransparentButton make_button(string content, TextBox text_box)
        {
            TransparentButton temp = new TransparentButton() { Width = 20, Height = 10, VerticalContentAlignment = VerticalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Center, FontSize = 10 };
            if (content.Equals("+"))
            {
                HevoIcon img_b = new HevoIcon("DrawingGroup.Up") { Width = 8, Height = 4 };
                System.Windows.Controls.Label lable_show = new System.Windows.Controls.Label { Width = 19, Height = 9, Content = img_b, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
                temp.Content = lable_show;
                temp.Click += (sender, e) => ModifyTextPirce(text_box, true);
            }
            else
            {
                HevoIcon img_b = new HevoIcon("DrawingGroup.Down") { Width = 8, Height = 4 };
                System.Windows.Controls.Label lable_show = new System.Windows.Controls.Label { Width = 19, Height = 9, Content = img_b, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
                temp.Content = lable_show;
                temp.Click += (sender, e) => ModifyTextPirce(text_box, false);
            }
            return temp;
        }

        private void ModifyTextPirce(TextBox text_box, bool isAdd)
        {
            // Empty text is left empty with nothing stepped.
            if (string.IsNullOrEmpty(text_box.Text))
            {
                text_box.Text = string.Empty;
                text_box.SelectAll();
                return;
            }
            double price = 0;
            // Non-numeric text is replaced by a quote for BasePriceOrderType/Side; a NaN quote
            // leaves the box unchanged.
            if (!double.TryParse(text_box.Text, out price))
            {
                var r = UserManger.Current.QuoteManger.GetOrderQuote(UserManger.Current.MainCode.InstrumentId, BasePriceOrderType, BasePriceOrderSide, out price);
                if (double.IsNaN(price))
                {
                    return;
                }
            }
            var varietyCode = UserManger.Current.MainCode.GetVarietyCode();
            // Falls back to a step of 1 when the main code's variety has no entry in VarietyInfos.
            double priceStep = 1;
            if (QuerySupport.VarietyInfos.ContainsKey(varietyCode))
            {
                priceStep = QuerySupport.VarietyInfos[varietyCode].PriceStep;
            }
            priceStep = isAdd ? priceStep : -priceStep;
            // Results below zero clamp to 0: price 0.5 with step 1 going down gives -0.5, so the
            // box shows 0.
            double result = price + priceStep < 0 ? 0 : price + priceStep;
            text_box.Text = result.ToString();
            text_box.SelectAll();
        }
    }
}
