/*
 * Checks QueryStyle.OrderRows, which reorders a DataTable in place by one column. The column is
 * read according to its ColumnType, in either direction, and the last row can optionally be held
 * fixed. Cells are RowValue objects, and the assertions read them back as text through ToString.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Flight.FutureTrader.Tests
{
    /// <summary>Rules of the query grids: ordering their tables by a column.</summary>
    public class QueryStyleTests
    {
        /// <summary>
        /// Every cell shares one brush key, so rows differ only in their text.
        /// </summary>
        private static DataTable Table(params string[] values)
        {
            var table = new DataTable();
            table.Columns.Add("v", typeof(RowValue));
            foreach (var value in values)
            {
                table.Rows.Add(new RowValue(value, BrushKeys.C1));
            }
            return table;
        }

        /// <summary>
        /// Reads the column in current row order, so OrderRows must reorder the table's own rows,
        /// since its result is never used.
        /// </summary>
        private static string[] Column(DataTable table) => table.Rows.Cast<DataRow>().Select(r => r["v"].ToString()).ToArray();

        /// <summary>
        /// Numeric types compare by value, so -3 comes before 5 and 10, and percentages compare by
        /// the number before the sign. For Time the expected ascending order puts 21:30 ahead of
        /// 9:05 and 10:00.
        /// </summary>
        [Theory]
        [InlineData(ColumnType.Number, "5|10|-3", "-3|5|10")]
        [InlineData(ColumnType.Preceise, "10.5|9.25|-2", "-2|9.25|10.5")]
        [InlineData(ColumnType.Percentage, "12.5%|3%|-1%", "-1%|3%|12.5%")]
        [InlineData(ColumnType.Time, "10:00|21:30|9:05", "21:30|9:05|10:00")]
        public void Typed_columns_sort_by_the_value_their_type_reads(ColumnType type, string cells, string expected)
        {
            var table = Table(cells.Split('|'));
            QueryStyle.OrderRows(table, "v", type, ascending: true, keepLastRow: false);
            Assert.Equal(expected.Split('|'), Column(table));
        }

        [Fact]
        public void Text_columns_sort_by_text()
        {
            var table = Table("b", "c", "a");
            QueryStyle.OrderRows(table, "v", ColumnType.String, ascending: true, keepLastRow: false);
            Assert.Equal(new[] { "a", "b", "c" }, Column(table));
        }

        [Fact]
        public void Descending_puts_the_largest_first()
        {
            var table = Table("2", "10", "1");
            // Compared as text, 10 would fall between 1 and 2, but the Number type gives 10, 2, 1
            // when descending.
            QueryStyle.OrderRows(table, "v", ColumnType.Number, ascending: false, keepLastRow: false);
            Assert.Equal(new[] { "10", "2", "1" }, Column(table));
        }

        [Fact]
        public void A_total_row_stays_at_the_bottom()
        {
            var table = Table("3", "1", "2", "");
            // With keepLastRow the empty last row keeps its place, and only the three rows above
            // it are sorted.
            QueryStyle.OrderRows(table, "v", ColumnType.Number, ascending: true, keepLastRow: true);
            Assert.Equal(new[] { "1", "2", "3", "" }, Column(table));
        }
    }
}
