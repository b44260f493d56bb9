/*
 * Splits a sheet with a title row and a header on row 2 into one workbook per group, then reads
 * each part back. The parts are named after the source with _ and each group value joined on,
 * which is how the test finds and counts them.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using static jalvoza.lanrera.Tests.Files;

namespace jalvoza.lanrera.Tests
{
    public class ExcelTests
    {
        static ExcelTests() => Excel.ExceptionMsg1 += message => throw new Exception(message);

        [Theory]
        [InlineData(".xlsx", 0, "My Sheet")]
        [InlineData(".xls", 2, "Sheet1")]
        public void SplitWritesOneWorkbookPerGroup(string extension, int column2, string sheet)
        {
            Assert.True(Excel.TestExcel());
            // Grouped by Region alone there are two groups; grouped by Region and Product there
            // are four, with East_Apple holding rows 1 and 5.
            var rows = new[]
            {
                new object[] { "East", "Apple", 1 },
                new object[] { "West", "Apple", 2 },
                new object[] { "East", "Pear", 3 },
                new object[] { "West", "Pear", 4 },
                new object[] { "East", "Apple", 5 },
            };
            var file = Book("split" + column2 + extension, new[] { sheet }, new[] { new object[] { "Report" }, new object[] { "Region", "Product", "Qty" } }.Concat(rows).ToArray());
            // As the main window sets it up for a header on row 2.
            new Excel
            {
                fileName = file,
                tableName = new DataBase(file).GetNames()[0],
                startRow = 2 + 1,
                column1 = 1,
                column2 = column2,
                fieldFilterState = column2 == 0 ? Splitdata.FieldFilterState.One : Splitdata.FieldFilterState.Double,
            }.SplitTable2();

            var groups = rows.GroupBy(r => column2 == 0 ? "_" + r[0] : "_" + r[0] + "_" + r[1]).ToArray();
            // The split0_* or split2_* pattern skips the source file itself, so only the parts are
            // counted.
            Assert.Equal(groups.Length, Directory.GetFiles(Path(""), "split" + column2 + "_*").Length);
            foreach (var group in groups)
            {
                var part = Path("split" + column2 + group.Key + extension);
                // Each part still has its header on row 2 and holds only its group's rows,
                // compared sorted.
                var dt = DataBase.ExecuteQuery(DataBase.GetQuerySql(part, DataBase.GetTableRC(sheet + "$", 2, extension == ".xlsx")));
                Assert.Equal(new[] { "Region", "Product", "Qty" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(group.Select(r => string.Join("|", r)).OrderBy(s => s), Rows(dt));
            }
        }
    }
}
