/*
 * Displays one account's capital snapshot as two side-by-side tables of bordered caption and value
 * cells. The constructor builds the whole layout once through InitView. That step puts fixed
 * captions in column 0 and the value labels kept in fields in column 1 of each table.
 * UpdateCapital then only rewrites those labels' Content from an AssetInfo, so it can be called
 * again for each new snapshot without rebuilding anything. The layout is in place before any
 * UpdateCapital call because the constructor builds it.
 */
using Flight.Base;
using Hevo.UI;
using Hevo.UI.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 资金状态
    /// </summary>
    public class CapitalStatusWidget : Controls.Widget
    {
        #region 实例变量
        // 总容器
        private Grid mainGrid = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        /// <summary>
        /// Left half of mainGrid; InitView gives it twelve rows and fills all of them with caption
        /// and value pairs.
        /// </summary>
        private Grid leftGrid = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        /// <summary>
        /// Right half of mainGrid; InitView gives it twelve rows but places cells only in rows 0 to
        /// 7.
        /// </summary>
        private Grid rightGrid = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };

        // 以下是值Label
        private Label lblQcqy = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        /// <summary>
        /// The value labels in these fields are created once by their initializers. After that,
        /// only UpdateCapital changes them, by replacing their Content. Each sits right-aligned in
        /// its bordered cell with a 5-unit bottom margin.
        /// </summary>
        private Label lblDtqy = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblHbzr = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblHbzc = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblKzyje = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        /// <summary>
        /// Holds net fund flow, InBalance minus OutBalance, rather than either amount on its own.
        /// </summary>
        private Label lblCrj = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblQlj = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblSxf = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblKyzj = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblKqzj = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        /// <summary>
        /// Holds close profit followed by its ratio in parentheses, matching the "（率）" caption.
        /// </summary>
        private Label lblPcyk = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblDsfy = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        /// <summary>
        /// Holds the currency as descriptive text, not as a number.
        /// </summary>
        private Label lblBz = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblQqsz = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblSzqy = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblBzj = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblGdbzj = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblDjzz = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        private Label lblGdsxf = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        /// <summary>
        /// Holds the fund usage rate, which UpdateCapital derives from Available and
        /// CurrentBalance.
        /// </summary>
        private Label lblZjsyl = new Label() { Margin = new Thickness(0, 0, 0, 5), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
        #endregion 实例变量

        #region 构造函数

        /// <summary>
        /// The value labels stay empty until the first UpdateCapital call.
        /// </summary>
        public CapitalStatusWidget()
        {
            this.SetBackgroundKey(BrushKeys.F1);
            // mainGrid becomes the Content before InitView fills it, so the sub-grids attach to a
            // grid already in the widget.
            Content = mainGrid;
            InitView();
        }
        #endregion 构造函数

        #region 私有函数
        /// <summary>
        /// Builds the static layout: mainGrid gets two equal star columns, each hosting a sub-grid
        /// that has its own two equal star columns for captions and values. It is called once, from
        /// the constructor.
        /// </summary>
        private void InitView()
        {
            // 注：将内建属性修改放到最前方以便继承此类时能够重写样式
            mainGrid.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            // AddChildFLight takes the column first, then the row, then the two spans. leftGrid
            // therefore goes to column 0 and rightGrid to column 1 of mainGrid's single row.
            mainGrid.AddChildFLight(leftGrid, 0, 0, 1, 1);
            mainGrid.AddChildFLight(rightGrid, 1, 0, 1, 1);
            mainGrid.SetBackgroundKey(BrushKeys.F1);
            // The left table has a 20-unit left margin and the right one 0, so the gap between the
            // tables comes only from leftGrid's 20-unit right margin.
            leftGrid.Margin = new Thickness(20, 10, 20, 40);
            rightGrid.Margin = new Thickness(0, 10, 20, 40);

            #region 以下是LeftGrid部分
            // Creates eleven equal star rows (indexes 0 to 10). The captions below use rows 0 to
            // 6, and the later block reaches row 11, which the extra row added further down
            // provides.
            leftGrid.AddRows(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star)
                , new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star)
                );
            // Column 0 holds captions and column 1 holds values, each taking half the table width.
            leftGrid.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            // Each caption's row must match the row of its value label in column 1; moving one
            // means moving the other.
            GridAddNameLabel(leftGrid, "期初权益", 0, 0);
            GridAddNameLabel(leftGrid, "动态权益", 0, 1);
            GridAddNameLabel(leftGrid, "货币质入", 0, 2);
            GridAddNameLabel(leftGrid, "货币质出", 0, 3);
            GridAddNameLabel(leftGrid, "可质押金额", 0, 4);
            GridAddNameLabel(leftGrid, "出入金", 0, 5);
            GridAddNameLabel(leftGrid, "权利金", 0, 6);

            GridAddValueLabel(leftGrid, lblQcqy, 1, 0);
            GridAddValueLabel(leftGrid, lblDtqy, 1, 1);
            GridAddValueLabel(leftGrid, lblHbzr, 1, 2);
            GridAddValueLabel(leftGrid, lblHbzc, 1, 3);
            GridAddValueLabel(leftGrid, lblKzyje, 1, 4);
            GridAddValueLabel(leftGrid, lblCrj, 1, 5);
            GridAddValueLabel(leftGrid, lblQlj, 1, 6);

            // Adds the twelfth row (index 11), which the 盯市浮盈 pair below occupies.
            leftGrid.AddRow(new GridLength(1, GridUnitType.Star));
            GridAddNameLabel(leftGrid, "手续费", 0, 7);
            GridAddNameLabel(leftGrid, "可用资金", 0, 8);
            GridAddNameLabel(leftGrid, "可取资金", 0, 9);
            // These two captions end in （率）, and UpdateCapital fills their values as the amount
            // plus a ratio in parentheses.
            GridAddNameLabel(leftGrid, "平仓盈亏（率）", 0, 10);
            GridAddNameLabel(leftGrid, "盯市浮盈（率）", 0, 11);

            GridAddValueLabel(leftGrid, lblSxf, 1, 7);
            GridAddValueLabel(leftGrid, lblKyzj, 1, 8);
            GridAddValueLabel(leftGrid, lblKqzj, 1, 9);
            GridAddValueLabel(leftGrid, lblPcyk, 1, 10);
            GridAddValueLabel(leftGrid, lblDsfy, 1, 11);

            #endregion 以上是LeftGrid部分

            #region 以下是RightGrid部分
            // Uses the same eleven star rows as the left table. Together with the twelfth row
            // added below, this gives both halves equal row heights, so the rows line up across
            // the widget.
            rightGrid.AddRows(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star)
                , new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star),
                new GridLength(1, GridUnitType.Star)
                );
            // Captions go in column 0 and values in column 1, as in the left table.
            rightGrid.AddColumns(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
            GridAddNameLabel(rightGrid, "币种", 0, 0);
            GridAddNameLabel(rightGrid, "期权市值", 0, 1);
            GridAddNameLabel(rightGrid, "市值权益", 0, 2);
            GridAddNameLabel(rightGrid, "保证金", 0, 3);
            GridAddNameLabel(rightGrid, "挂单保证金", 0, 4);
            GridAddNameLabel(rightGrid, "冻结资金", 0, 5);

            GridAddValueLabel(rightGrid, lblBz, 1, 0);
            GridAddValueLabel(rightGrid, lblQqsz, 1, 1);
            GridAddValueLabel(rightGrid, lblSzqy, 1, 2);
            GridAddValueLabel(rightGrid, lblBzj, 1, 3);
            GridAddValueLabel(rightGrid, lblGdbzj, 1, 4);
            GridAddValueLabel(rightGrid, lblDjzz, 1, 5);

            // Brings the right table to twelve rows like the left one; rows 8 to 11 stay empty but
            // keep the row heights equal.
            rightGrid.AddRow(new GridLength(1, GridUnitType.Star));
            GridAddNameLabel(rightGrid, "挂单手续费", 0, 6);
            GridAddNameLabel(rightGrid, "资金使用率", 0, 7);
            GridAddValueLabel(rightGrid, lblGdsxf, 1, 6);
            GridAddValueLabel(rightGrid, lblZjsyl, 1, 7);
            #endregion 以上是rightGrid部分


            #region 以下是Function
            // This local function can be called before its declaration. It wraps a new caption
            // label in a 1-unit border drawn with brush key L1, and places the border, not the
            // label, at the given column and row. The label stretches and gets the F1 background
            // so the whole cell is painted.
            void GridAddNameLabel(Grid grid, string caption, int column, int row)
            {
                Label text = new Label() { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Center };
                Border border = new Border() { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
                border.BorderThickness = new Thickness(1);
                border.SetBorderBrushKey(BrushKeys.L1);
                border.Child = text;
                text.Content = caption;
                text.SetBackgroundKey(BrushKeys.F1);
                grid.AddChildFLight(border, column, row, 1, 1);
            }
            // Unlike the caption helper, this one puts the existing field label into the cell, so
            // later UpdateCapital writes appear there. A WPF element can have only one parent, so
            // each field label may be passed here only once.
            void GridAddValueLabel(Grid grid, Label label, int column, int row)
            {
                Border border = new Border() { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
                border.BorderThickness = new Thickness(1);
                border.SetBorderBrushKey(BrushKeys.L1);
                border.Child = label;
                grid.AddChildFLight(border, column, row, 1, 1);
            }
            #endregion 以下是Function

        }
        #endregion 私有函数

        #region 公共方法
        /// <summary>
        /// Copies an AssetInfo snapshot into the value labels; assetInfo must not be null. Amounts
        /// use "f2", two decimals, so 1234.5 shows as 1234.50. The labels are WPF controls, so this
        /// must run on the widget's dispatcher thread.
        /// </summary>
        public void UpdateCapital(AssetInfo assetInfo)
        {
            lblQcqy.Content = assetInfo.PreBalance.ToString("f2"); 
            lblDtqy.Content = assetInfo.CurrentBalance.ToString("f2");
            lblHbzr.Content = assetInfo.MortgageIn.ToString("f2");
            lblHbzc.Content = assetInfo.MortgageOut.ToString("f2");
            lblKzyje.Content = assetInfo.MortgageableFund.ToString("f2");
            // Shows net deposits: InBalance 500 and OutBalance 200 display 300.00.
            lblCrj.Content = (assetInfo.InBalance - assetInfo.OutBalance).ToString("f2");
            lblQlj.Content = assetInfo.Premium.ToString("f2");
            lblSxf.Content = assetInfo.Commission.ToString("f2");
            lblKyzj.Content = assetInfo.Available.ToString("f2");
            lblKqzj.Content = assetInfo.Withdraw.ToString("f2");
            // The ratio's base is the starting capital plus net deposits, PreBalance + InBalance -
            // OutBalance. For example, CloseProfit 50 on PreBalance 1000 with no deposits divides
            // 50 by 1000.
            double closeRatio = Extension.Divide(assetInfo.CloseProfit, assetInfo.PreBalance + assetInfo.InBalance - assetInfo.OutBalance);
            lblPcyk.Content = assetInfo.CloseProfit.ToString("f2") + "(" + closeRatio.FormatPercent("f2") + ")";
            // The floating-profit ratio uses Margin as its base rather than equity; DropIncome 30
            // on Margin 600 divides 30 by 600.
            lblDsfy.Content = assetInfo.DropIncome.ToString("f2") + "(" + Extension.Divide(assetInfo.DropIncome, assetInfo.Margin).FormatPercent("f2") + ")";
            // The currency text comes from GetEnumDescription on the Currency value.
            lblBz.Content = assetInfo.Currency.GetEnumDescription();
            lblBzj.Content = assetInfo.Margin.ToString("f2");
            lblGdbzj.Content = assetInfo.FrozenMargin.ToString("f2");
            lblDjzz.Content = assetInfo.FrozenBalance.ToString("f2");
            lblGdsxf.Content = assetInfo.FrozenCommission.ToString("f2");
            // Usage rate is one minus the available share of current equity: Available 750 with
            // CurrentBalance 1000 gives 1 - 750/1000 = 0.25 before FormatPercent.
            lblZjsyl.Content = (1 - Extension.Divide(assetInfo.Available, assetInfo.CurrentBalance)).FormatPercent("f2");
            lblQqsz.Content = assetInfo.OptionBalance.ToString("f2");
            lblSzqy.Content = assetInfo.MarketValue.ToString("f2");
        }
        #endregion 公共方法
    }
}
