/*
 * Static helpers for building WPF layouts in code. Two Label factories apply an optional height,
 * padding and content alignment, one with fixed content and one bound to a resource key. A third
 * method resets a Grid to a given number of rows and columns.
 */
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 控件帮助类
    /// </summary>
    public class controls_helper
    {
        /// <summary>
        /// 快速创建一个Label
        /// </summary>
        /// <param name="content">说明</param>
        /// <param name="height">高度</param>
        /// <param name="th">边距</param>
        /// <param name="hor_type">水平方向对齐</param>
        /// <param name="ver_type">垂直方向对齐</param>
        /// <returns></returns>
        public static Label CreateQuickLabel(object content, double height, Thickness th, HorizontalAlignment hor_type, VerticalAlignment ver_type)
        {
            Label label = new Label();
            // A height of 0 or less leaves Height unset, so the label sizes to its content.
            if (height > 0)
            {
                label.Height = height;
            }
            // The Thickness becomes Padding inside the label, not its outer Margin.
            label.Padding = th;
            label.HorizontalContentAlignment = hor_type;
            label.VerticalContentAlignment = ver_type;

            label.Content = content;
            return label;
        }

        /// <summary>
        /// 快速创建一个Label
        /// </summary>
        /// <param name="resource_key">说明</param>
        /// <param name="height">高度</param>
        /// <param name="th">边距</param>
        /// <param name="hor_type">水平方向对齐</param>
        /// <param name="ver_type">垂直方向对齐</param>
        /// <returns></returns>
        public static Label CreateResourceLabel(string resource_key, double height, Thickness th, HorizontalAlignment hor_type, VerticalAlignment ver_type)
        {
            Label label = new Label();
            if (height > 0)
            {
                label.Height = height;
            }
            label.Padding = th;
            label.HorizontalContentAlignment = hor_type;
            label.VerticalContentAlignment = ver_type;

            // SetResourceReference makes the content follow the resource, so it updates when the
            // resource changes, as with a DynamicResource.
            label.SetResourceReference(Label.ContentProperty, resource_key);
            return label;
        }

        /// <summary>
        /// 设置网格的行和列数
        /// </summary>
        /// <param name="grid">网格对象</param>
        /// <param name="column_count">列数</param>
        /// <param name="row_count">行数</param>
        public static void set_grid_column_row(Grid grid, int column_count, int row_count)
        {
            // Clearing first makes repeated calls replace rather than append definitions; new
            // definitions are star sized, so (grid, 5, 3) gives three equal rows and five equal
            // columns until callers fix sizes. A count of 0 leaves no definitions, which WPF
            // treats as a single row or column.
            grid.RowDefinitions.Clear();

            for (int i = 0; i < row_count; i++)
            {
                RowDefinition row = new RowDefinition();
                grid.RowDefinitions.Add(row);
            }

            grid.ColumnDefinitions.Clear();

            for (int j = 0; j < column_count; j++)
            {
                ColumnDefinition column = new ColumnDefinition();
                grid.ColumnDefinitions.Add(column);
            }
        }
    }
}
