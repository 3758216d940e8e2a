/*
 * Builds a WPF form for a kind's stop-loss and take-profit distances, entered either as tick
 * counts or as price differences depending on which of two radio buttons is checked. The
 * constructor fills both boxes with the given tick values and keeps the price step. Switching
 * modes converts the current box values between ticks and prices using that step, and swaps the
 * labels, input filter and validation rule. OK raises OnModify with both values as tick counts,
 * converting first in price mode, while Cancel closes the hosting window. Typing is filtered per
 * mode, unparsable text is cleared, and every edit is mirrored into two exchange text blocks.
 */
using Flight.FutureTrader.Controls;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using OkButton = Flight.FutureTrader.Controls.OkButton;

namespace Flight.FutureTrader
{
    class SmallWindowStopOrderParamSetWidget : Controls.Widget
    {
        /// <summary>
        /// Raised by OK with (loss, profit) as tick-count strings in either mode. Nothing is raised
        /// if either box fails to parse or if neither radio button is checked.
        /// </summary>
        public event Action<String, String> OnModify;
        /// <summary>
        /// rbPoint and rbPrice share the group "SetPoints", so checking one unchecks the other.
        /// rbPoint selects tick mode and rbPrice selects price-difference mode.
        /// </summary>
        RadioButton rbPoint = new RadioButton()
        {
            GroupName = "SetPoints",
            Content = "按跳点数设置",
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        RadioButton rbPrice = new RadioButton()
        {
            GroupName = "SetPoints",
            Content = "按价差设置",
            Margin = new Thickness(5, 0, 0, 0),
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        Grid mainGrid = new Grid()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };

        DockPanel panelTop = new DockPanel()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, 15, 0, 0)
        };
        DockPanel panelMiddleSale = new DockPanel()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        DockPanel panelMiddleBuy = new DockPanel()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        DockPanel panelBottom = new DockPanel()
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 15, 0, 0)
        };
        /// <summary>
        /// Caption cell for the kind row; the kind name itself goes into txtboxTop inside
        /// kindBorder.
        /// </summary>
        TextBlock txtTop = new TextBlock { Height = 24, Width = 100 };
        Border kindBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 24,
            Width = 120,
            BorderThickness = new Thickness(1)
            
        };
        TextBlock txtboxTop = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Padding =new Thickness(5,0,0,0)
        };
        /// <summary>
        /// Label text for these two comes from bindings set in BindEvents, not from assignments.
        /// </summary>
        TextBlock txtLossName = new TextBlock { Height = 24, Width = 100 };
        TextBlock txtProfitName = new TextBlock { Height = 24, Width = 100 };
        /// <summary>
        /// Created in the constructor rather than inline because they take constructor arguments.
        /// </summary>
        FlightDoubleOnlyTextBoxSpin tbLossContent;
        FlightDoubleOnlyTextBoxSpin tbProfitContent;
        /// <summary>
        /// Receive the price step, the mode flag and, on every text change, the matching box's
        /// text.
        /// </summary>
        PointPriceExchangeTextBlock tbLossPointPriceExchange = new PointPriceExchangeTextBlock() { VerticalAlignment = VerticalAlignment.Center };
        PointPriceExchangeTextBlock tbProfitPointPriceExchange = new PointPriceExchangeTextBlock() { VerticalAlignment = VerticalAlignment.Center };

        Button btnOK = new OkButton()
        {
            IsDefault = false,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 28,
            Width = 70,
            Margin = new Thickness(0, 0, 20, 0),
            Padding = new Thickness(0, 0, 0, 0),
        };
        Button btnCancel = new Button()
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 28,
            Width = 70,
        };

        string _kindname;
        /// <summary>
        /// Price per tick. It is used for conversion in both directions and as the boxes' PriceStep
        /// in price mode.
        /// </summary>
        double _priceStep;

        /// <summary>
        /// buyover goes into the loss box and saleover into the profit box, both as tick counts.
        /// Content is assigned last, after the controls are laid out and wired.
        /// </summary>
        public SmallWindowStopOrderParamSetWidget(String kindname,  int buyover, int saleover, double pricestep)
        {
            _kindname = kindname;

            // Both boxes allow at most 9 characters and have SupportNegative off; the range
            // arguments are -999999 to 999999.
            tbLossContent = new FlightDoubleOnlyTextBoxSpin(null, -999999.0d, 999999.0d)
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 24,
                Width = 120,
                MaxLength = 9,
                SupportNegative = false
            };
            tbProfitContent = new FlightDoubleOnlyTextBoxSpin(null, -999999.0d, 999999.0d)
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 24,
                Width = 120,
                MaxLength = 9,
                SupportNegative = false
            };

            tbLossContent.Text = buyover.ToString();
            tbProfitContent.Text = saleover.ToString();
            _priceStep = pricestep;
            InitGrid();
            BindEvents();
            Content = mainGrid;
        }

        private void InitGrid()
        {
            this.SetForegroundKey(BrushKeys.DataUnchanged);
            this.SetBackgroundKey(BrushKeys.F1);
            // Two star rows in the ratio 3:1, with the stacked inputs in one cell and the button
            // panel in the other.
            mainGrid.AddRows(
                new GridLength(3, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
           
            // Centered vertical stack, in order: kind row, radio buttons, loss row, loss exchange,
            // profit row, profit exchange.
            StackPanel stackpanel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            txtTop.Text = "品种";
            panelTop.AddChildFLight(txtTop, Dock.Left);
            txtboxTop.Text = _kindname;
            txtboxTop.SetBackgroundKey(BrushKeys.F1);
            kindBorder.SetBorderBrushKey(BrushKeys.L1);
            kindBorder.Child = txtboxTop;
            panelTop.AddChildFLight(kindBorder, Dock.Left);
            stackpanel.Children.Add(panelTop);

            DockPanel panelRadio = new DockPanel()
            {
                LastChildFill = false,
                Margin = new Thickness(0, 15, 0, 15)
            };

            panelRadio.AddChildFLight(rbPoint, Dock.Left);
            panelRadio.AddChildFLight(rbPrice, Dock.Left);

            stackpanel.Children.Add(panelRadio);

            //买
            panelMiddleBuy.AddChildFLight(txtLossName, Dock.Left);
            panelMiddleBuy.AddChildFLight(tbLossContent, Dock.Left);
            // Each exchange panel sits under its input row and docks its text block right, with a
            // 10-unit right margin.
            DockPanel panelLossExchage = new DockPanel()
            {
                LastChildFill = false,
                Margin = new Thickness(0, 0, 10, 0)
            };
            panelLossExchage.AddChildFLight(tbLossPointPriceExchange, Dock.Right);
            stackpanel.Children.Add(panelMiddleBuy);
            stackpanel.Children.Add(panelLossExchage);

            //卖  
            panelMiddleSale.AddChildFLight(txtProfitName, Dock.Left);
            panelMiddleSale.AddChildFLight(tbProfitContent, Dock.Left);
            DockPanel panelProfitExchange = new DockPanel()
            {
                LastChildFill = false,
                Margin = new Thickness(0, 0, 10, 0)
            };
            panelProfitExchange.AddChildFLight(tbProfitPointPriceExchange, Dock.Right);
            stackpanel.Children.Add(panelMiddleSale);
            stackpanel.Children.Add(panelProfitExchange);

            //btn确定取消
            btnOK.Content = "确定";
            btnCancel.Content = "取消";
            panelBottom.AddChildFLight(btnOK, Dock.Left);
            panelBottom.AddChildFLight(btnCancel, Dock.Right);
            mainGrid.AddChildFLight(stackpanel, 0, 0);
            mainGrid.AddChildFLight(panelBottom, 0, 1);
        }

        private void BindEvents()
        {
            //取消
            btnCancel.Click += delegate
            {
                // When the widget is not hosted in a Window, GetWindow returns null and the click
                // does nothing.
                Window window = Window.GetWindow(this);

                if (window == null)
                    return;

                window.Close();
            };

            btnOK.Click += delegate
            {
                // Both texts must parse as doubles or OK does nothing. In tick mode the raw texts
                // are passed on. In price mode each price is divided by the step and rounded; for
                // example, step 0.5 and "2.5" gives "5".
                String buyoverContent = tbLossContent.Text;
                String saleoverContent = tbProfitContent.Text;
                Double dbBuyoverContent, dbSaleoverContent;
                if (!double.TryParse(buyoverContent, out dbBuyoverContent))
                    return;
                if (!double.TryParse(saleoverContent, out dbSaleoverContent))
                    return;

                // IsChecked is a nullable bool, so each button is checked for null before Value is
                // read.
                if (rbPoint.IsChecked != null && rbPoint.IsChecked.Value)
                {
                    OnModify?.Invoke(buyoverContent, saleoverContent);
                }
                else if (rbPrice.IsChecked != null && rbPrice.IsChecked.Value)
                {
                    int buyoverPoint, saleoverPoint;
                    if (ConverterPriceToPoint(buyoverContent, saleoverContent, out buyoverPoint, out saleoverPoint))
                    {
                        OnModify?.Invoke(buyoverPoint.ToString(), saleoverPoint.ToString());
                    }
                }
            };

            // 样式绑定
            txtLossName.SetBinding(TextBlock.TextProperty, new Binding
            {
                Path = new PropertyPath("IsChecked"),
                Source = rbPoint,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = new NameConverter(true)
            });
            // Both labels bind one-way to rbPoint.IsChecked. NameConverter(true) yields the loss
            // labels and NameConverter(false) the profit labels, and both switch between tick and
            // price-difference wording when the mode changes.
            txtProfitName.SetBinding(TextBlock.TextProperty, new Binding
            {
                Path = new PropertyPath("IsChecked"),
                Source = rbPoint,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = new NameConverter(false)
            });
            // 默认点位设置
            rbPoint.IsChecked = true;
            // Tick mode is selected before the Checked handlers below are attached, so this
            // initial check does not convert the constructor's values. The boxes start with
            // PriceStep 1, and the exchange blocks get the price step and the tick flag.
            tbLossContent.PriceStep = 1;
            tbProfitContent.PriceStep = 1;
            tbLossPointPriceExchange.PriceStep = _priceStep;
            tbLossPointPriceExchange.IsPoint = rbPoint.IsChecked.Value;
            tbProfitPointPriceExchange.PriceStep = _priceStep;
            tbProfitPointPriceExchange.IsPoint = rbPoint.IsChecked.Value;
            // checked状态事件
            rbPoint.Checked += new RoutedEventHandler((sender, e) =>
            {
                // Entering tick mode reads the current texts as prices and converts them. For
                // example, step 0.5 and "1.25" gives 2.5, which Math.Round turns into 2 because
                // midpoints round to even. If either text fails to parse, both boxes are reset to
                // "0".
                tbLossPointPriceExchange.IsPoint = true;
                tbProfitPointPriceExchange.IsPoint = true;
                var buyoverValue = tbLossContent.Text;
                var saleoverValue = tbProfitContent.Text;
                tbLossContent.PriceStep = 1;
                tbProfitContent.PriceStep = 1;
                tbLossContent.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableValidateRule("跳点"));
                tbProfitContent.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableValidateRule("跳点"));
                int newBuyoverContent, newProfitContent;
                if (ConverterPriceToPoint(buyoverValue, saleoverValue, out newBuyoverContent, out newProfitContent))
                {
                    tbLossContent.Text = newBuyoverContent.ToString();
                    tbProfitContent.Text = newProfitContent.ToString();
                }
                else
                {
                    tbLossContent.Text = "0";
                    tbProfitContent.Text = "0";
                }

            });
            rbPrice.Checked += new RoutedEventHandler((sender, e) =>
            {
                // Entering price mode requires both texts to be unsigned integers. With step 0.5,
                // "3" becomes "1.5", while "1.5" or "" fails and resets both boxes to "0".
                tbLossPointPriceExchange.IsPoint = false;
                tbProfitPointPriceExchange.IsPoint = false;
                var buyoverValue = tbLossContent.Text;
                var saleoverValue = tbProfitContent.Text;
                // The texts are captured above before PriceStep and the rule change, so the
                // conversion uses the values as they were.
                tbLossContent.PriceStep = _priceStep;
                tbProfitContent.PriceStep = _priceStep;
                tbLossContent.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableValidateRule("价差"));
                tbProfitContent.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableValidateRule("价差"));
                Double newBuyoverContent, newProfitContent;
                if (ConverterPointToPrice(buyoverValue, saleoverValue, out newBuyoverContent, out newProfitContent))
                {
                    tbLossContent.Text = newBuyoverContent.ToString();
                    tbProfitContent.Text = newProfitContent.ToString();
                }
                else
                {
                    tbLossContent.Text = "0";
                    tbProfitContent.Text = "0";
                }
            });

            // Both boxes start with the tick-label rule, matching the default mode, and share the
            // same input filter and text-change handler.
            tbLossContent.PreviewTextInput += OnPricePreviewTextInput;
            tbLossContent.TextChanged += OnTextChanged;
            tbLossContent.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableValidateRule("跳点"));
            tbProfitContent.PreviewTextInput += OnPricePreviewTextInput;
            tbProfitContent.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableValidateRule("跳点"));
            tbProfitContent.TextChanged += OnTextChanged;
            // Turns off the input method for both boxes.
            InputMethod.SetIsInputMethodEnabled(tbLossContent, false);
            InputMethod.SetIsInputMethodEnabled(tbProfitContent, false);
        }

        /// <summary>
        /// Returns false with both outputs 0 if either text is not a double. Otherwise it divides
        /// each value by _priceStep and rounds to the nearest int using Math.Round's default
        /// midpoint-to-even rule.
        /// </summary>
        bool ConverterPriceToPoint(String lossContent, String profitContent, out int lossPoint, out int profitPoint)
        {
            lossPoint = 0;
            profitPoint = 0;
            double dbLossContent;
            if (!double.TryParse(lossContent, out dbLossContent))
                return false;
            double dbProfitContent;
            if (!double.TryParse(profitContent, out dbProfitContent))
                return false;

            lossPoint = (int)Math.Round(dbLossContent / _priceStep);
            profitPoint = (int)Math.Round(dbProfitContent / _priceStep);

            return true;
        }

        /// <summary>
        /// Accepts only unsigned integer text, so decimals, negatives and empty text return false
        /// with both outputs 0. Otherwise each tick count is multiplied by _priceStep; for example,
        /// 4 ticks at step 0.5 give 2.
        /// </summary>
        bool ConverterPointToPrice(String lossContent, String profitContent, out Double lossPrice, out Double profitPrice)
        {
            lossPrice = 0.0d;
            profitPrice = 0.0d;
            UInt32 dbLossContent;
            if (!uint.TryParse(lossContent, out dbLossContent))
                return false;
            UInt32 dbProfitContent;
            if (!uint.TryParse(profitContent, out dbProfitContent))
                return false;

            lossPrice = dbLossContent * _priceStep;
            profitPrice = dbProfitContent * _priceStep;

            return true;
        }

        /// <summary>
        /// Setting Handled drops the typed text before it reaches the box; isNumberic decides what
        /// passes in the current mode.
        /// </summary>
        void OnPricePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (isNumberic(e.Text))
            {
                e.Handled = false;
                return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Text that does not parse as a double is cleared; for example, "1.2." after a second dot
        /// becomes "". Then both exchange blocks are refreshed from both boxes, whichever box
        /// changed.
        /// </summary>
        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            double dbValue;
            if (!double.TryParse(textBox.Text, out dbValue))
            {
                textBox.Text = "";
            }

            tbLossPointPriceExchange.ExchangeText = tbLossContent.Text;
            tbProfitPointPriceExchange.ExchangeText = tbProfitContent.Text;
        }

        /// <summary>
        /// Null or empty text returns false. In tick mode every character must be a digit. In price
        /// mode digits and '.' pass, so "7" and "." are accepted while "-" or "e" is rejected in
        /// either mode.
        /// </summary>
        public bool isNumberic(String _str)
        {
            if (String.IsNullOrEmpty(_str))
            {
                return false;
            }

            String sb = _str;

            for (int i = 0; i < sb.Length; i++)
            {
                char c = sb[i];
                if (!Char.IsDigit(c))
                {
                    if (rbPoint.IsChecked.Value == true)
                    {
                        return false;
                    }
                }
                if (!Char.IsDigit(c))
                {
                    if (rbPrice.IsChecked.Value == true && c != '.')
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Maps the bound IsChecked value to a label: true gives tick-count wording and false gives
    /// price-difference wording, while _isLoss picks the loss or profit variant.
    /// </summary>
    public class NameConverter : IValueConverter
    {
        bool _isLoss;
        public NameConverter(bool isLoss)
        {
            _isLoss = isLoss;
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
                return _isLoss ? "止损跳点数" : "止盈跳点数";
            else
                return _isLoss ? "止损价差" : "止盈价差";
        }

        /// <summary>
        /// Returns null; the bindings that use this converter are one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
