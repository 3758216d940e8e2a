/*
 * Builds in code a small form for one trading kind that shows its name and lets the user edit two
 * over-price values, one for buying and one for selling, counted in minimum price steps according
 * to their labels. The constructor turns the integer values into strings in the public BuyOver and
 * SaleOver fields. InitGrid then lays out the controls, and the grid becomes the widget's Content.
 * Editing either spin box copies the text of both boxes back into those fields, so a caller reads
 * the current values there. The OK and Cancel buttons are public and get no Click handlers here,
 * so their actions are left to the code that hosts the widget.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Hevo.Sdk.ModuleModel;
using Hevo.UI.Controls;
using FlightFT.Controls;
using Hevo.UI;
using Hevo.Common;
using FlightFT;
using Hevo.Util;
using Flight.Sdk;
using Flight.Sdk.DataModel;
using Hevo.UI.TradeViewModel;
using Flight.FutureTrader.Controls;
using OkButton = Flight.FutureTrader.Controls.OkButton;

namespace Flight.FutureTrader
{
    class SmallWindowOverPriceParamSetWidget : Controls.Widget
    {
        /// <summary>
        /// Shown read-only in txtboxTop and not changed after construction.
        /// </summary>
        private string _kindname;


        /// <summary>
        /// Hold the text of the two spin boxes, not parsed numbers, and start as the constructor's
        /// integers (for example, 2 becomes "2").
        /// </summary>
        public string BuyOver;
        public string SaleOver;


        /// <summary>
        /// 得到变价后的价格
        /// </summary>
        private void MiddleTextBoxChanged(object ob, EventArgs e)
        {
           
                // Both fields are refreshed whichever box raised the event. For example, with the
                // widget built as (kind, 2, 3), typing 5 in the buy box sets BuyOver to "5" and
                // reads SaleOver again as "3".
                BuyOver = txtboxMiddleBuy.Text;
                SaleOver = txtboxMiddleSale.Text;
           

        }

        #region 控件声明

        private DockPanel panelTop = new DockPanel()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, 15, 0, 0)
        };

        private DockPanel panelMiddleSale = new DockPanel()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, 15, 0, 0)
        };

        private DockPanel panelMiddleBuy = new DockPanel()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, 15, 0, 0)
        };

        private DockPanel panelBottom = new DockPanel()
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 15, 0, 0)
        };


        /// <summary>
        /// Each row has a 160-wide label and a 120-wide input, both docked left, so the inputs line
        /// up in one column.
        /// </summary>
        private TextBlock txtTop = new TextBlock()
        {
            Height = 24,
            Width = 160
        };

        /// <summary>
        /// Gives the read-only kind name the same 24 by 120 size as the spin boxes below it, with a
        /// 1-pixel border.
        /// </summary>
        private Border kindBorder = new Border()
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 24,
            Width = 120,
            BorderThickness = new Thickness(1)
        };
        private TextBlock txtboxTop = new TextBlock()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Padding = new Thickness(5, 0, 0, 0)
        };

        private TextBlock txtMiddleBuy = new TextBlock()
        {
            Height = 24,
            Width = 160
        };
        /// <summary>
        /// Built with the bounds 999999 and -999999, and without its popup.
        /// </summary>
        private FlightNumberTextBoxSpin txtboxMiddleBuy = new FlightNumberTextBoxSpin(999999, -999999)
        {
            IsShowPopup = false,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 24,
            Width = 120
        };

        private TextBlock txtMiddleSale = new TextBlock()
        {
            Height = 24,
            Width = 160
        };
        private FlightNumberTextBoxSpin txtboxMiddleSale = new FlightNumberTextBoxSpin(999999, -999999)
        {
            IsShowPopup = false,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 24,
            Width = 120
        };

        /// <summary>
        /// With IsDefault false, pressing Enter in the form does not click OK.
        /// </summary>
        public Button btnOK = new OkButton()
        {
            IsDefault = false,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 28,            
            Width = 70,
            Margin = new Thickness(0, 0, 20, 0),
            Padding=new Thickness(0),
           
        };
        
        public Button btnCancel = new Button()
        {   HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 28,
            Width = 70,
        };

        Grid mainGrid = new Grid()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        #endregion

        public SmallWindowOverPriceParamSetWidget(string kindname,int buyover,int saleover)
        
        {
     
            _kindname = kindname;
            BuyOver=buyover.ToString();
            SaleOver=saleover.ToString();
            InitGrid();
            Content = mainGrid;
        }

        /// <summary>
        /// 注意布局方式，便于以后优化
        /// </summary>
        private void InitGrid()
        {
            //首先设置UserControl背景和前景
            this.SetForegroundKey(BrushKeys.DataUnchanged);
            this.SetBackgroundKey(BrushKeys.F1);

            // Two rows split the height 2:1, and the field stack and the button panel are added to
            // the grid at the end of this method.
            mainGrid.AddRows(new GridLength(2, GridUnitType.Star), new GridLength(1, GridUnitType.Star));

            StackPanel stkMiddle = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
             
            };
  
            #region 顶部区域
            txtTop.Text = ("品种");
            panelTop.AddChildFLight(txtTop, Dock.Left);

            txtboxTop.Text = _kindname;
            txtboxTop.SetBackgroundKey(BrushKeys.F1);
            kindBorder.SetBorderBrushKey(BrushKeys.L1);
            kindBorder.Child = txtboxTop;
            panelTop.AddChildFLight(kindBorder, Dock.Left);

            stkMiddle.Children.Add(panelTop);
            #endregion

            #region 买超通道参数

            txtMiddleBuy.Text = ("买超价（最小变动价位）");
            panelMiddleBuy.AddChildFLight(txtMiddleBuy, Dock.Left);

            // Text is set before TextChanged is subscribed, because otherwise this assignment
            // would run MiddleTextBoxChanged before the sale box has its text and overwrite
            // SaleOver with whatever that box holds at that point.
            txtboxMiddleBuy.Text = BuyOver;
            panelMiddleBuy.AddChildFLight(txtboxMiddleBuy, Dock.Left);
            txtboxMiddleBuy.TextChanged += MiddleTextBoxChanged;
            // Both boxes get a not-empty rule built with the same label.
            txtboxMiddleBuy.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableValidateRule("超价"));
            stkMiddle.Children.Add(panelMiddleBuy);
            #endregion

            #region 卖超通道参数

            txtMiddleSale.Text = ("卖超价（最小变动价位）");
            panelMiddleSale.AddChildFLight(txtMiddleSale, Dock.Left);

            // The sale box gets its text after the buy box's handler is attached, which does no
            // harm because that handler listens only to the buy box until the next subscription
            // below.
            txtboxMiddleSale.Text = SaleOver;
            panelMiddleSale.AddChildFLight(txtboxMiddleSale, Dock.Left);
            txtboxMiddleSale.TextChanged += MiddleTextBoxChanged;
            txtboxMiddleSale.SetValidateRule(TextBoxContentValidateHelper.GetNotNullableValidateRule("超价"));
            stkMiddle.Children.Add(panelMiddleSale);

            #endregion

            #region 底部控件

            btnOK.Content = "确定";
            btnCancel.Content = "取消";

            panelBottom.AddChildFLight(btnOK, Dock.Left);
            panelBottom.AddChildFLight(btnCancel, Dock.Right);
            mainGrid.AddChildFLight(panelBottom, 0, 1, 1, 1);

            #endregion

            mainGrid.AddChildFLight(stkMiddle, 0, 0, 1, 1);
           

        }
    }
}
