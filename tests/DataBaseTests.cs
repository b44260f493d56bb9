/*
 * Runs DataBase against real workbooks and CSV files written by Files. It covers listing sheets
 * and fields, building and running a query from a header row, the sheet range per format,
 * comparing two tables, and exporting. The first test asserts that the ACE provider is present.
 */
using System;
using System.Linq;
using Xunit;
using static jalvoza.lanrera.Tests.Files;

namespace jalvoza.lanrera.Tests
{
    public class DataBaseTests
    {
        /// <summary>
        /// A header row, then three data rows; the quotes in row 3 check that such text survives a
        /// query and an export.
        /// </summary>
        static readonly object[][] sheetA =
        {
            new object[] { "ID", "Name", "Qty" },
            new object[] { 1, "a", 10 },
            new object[] { 2, "b", 20 },
            new object[] { 3, "c \"x\"", 30 },
        };

        // A failing statement fails the test with the provider's message.
        static DataBaseTests() => DataBase.ExceptionMsg2 += message => throw new Exception(message);

        [Fact]
        public void OpenListsSheetsAndFields()
        {
            Assert.True(DataBase.TestACE12());
            var book = new DataBase(Book("open.xlsx", new[] { "Sheet1", "My Sheet" }, sheetA, new[] { new object[] { "X" } }));
            // Sheet names come back with a $ suffix, quoted when they contain a space.
            Assert.Equal(new[] { "Sheet1$", "'My Sheet$'" }, book.GetNames());
            Assert.Equal(new[] { "ID", "Name", "Qty" }, book.GetFields("Sheet1$"));
            Assert.Equal(new[] { "X" }, book.GetFields("'My Sheet$'"));
            Assert.Throws<ArgumentException>(() => book.GetNames());

            var csv = new DataBase(Text("open.csv", "ID,Name", "1,a"));
            // A CSV file lists as one table named by its file name.
            Assert.Equal(new[] { "open.csv" }, csv.GetNames());
            Assert.Equal(new[] { "ID", "Name" }, csv.GetFields("open.csv"));
        }

        [Fact]
        public void QueryReadsFromTheHeaderRow()
        {
            // A title line pushes the header to row 2, so the query must start there to get ID as
            // its first column.
            var file = Book("query.xls", new[] { new object[] { "Report" } }.Concat(sheetA).ToArray());
            var sql = DataBase.GetQuerySql(file, DataBase.GetTableRC("Sheet1$", 2, false));
            var dt = DataBase.ExecuteQuery(sql);
            Assert.Equal("ID", dt.Columns[0].ColumnName);
            Assert.Equal(new[] { "1|a|10", "2|b|20", "3|c \"x\"|30" }, Rows(dt));
        }

        [Fact]
        public void TableRangeEndsAtTheFormatsLastColumn()
        {
            Assert.Equal("Sheet1$A3:IV", DataBase.GetTableRC("Sheet1$", 3, false));
            Assert.Equal("Sheet1$A3:XFD", DataBase.GetTableRC("Sheet1$", 3, true));
            // Header row 1 gives the bare sheet name, meaning the whole sheet.
            Assert.Equal("Sheet1$", DataBase.GetTableRC("Sheet1$", 1, false));
        }

        [Theory]
        [InlineData("=", null, "|4,1|,2|2,3|3")]
        [InlineData("<>", null, "|4,1|")]
        [InlineData("=", "<>", "3|30|3|33")]
        public void CompareGivesTheRowsOfEachSymbol(string idSymbol, string qtySymbol, string expected)
        {
            var db1 = new DataBase(Book("compare.xlsx", sheetA));
            // IDs 1 to 3 in the workbook against 2 to 4 in the CSV, with Qty differing only for ID
            // 3 (30 against 33).
            var db2 = new DataBase(Text("compare.csv", "ID,Name,Qty", "2,b,20", "3,c,33", "4,d,40"));
            var s1 = db1.GetNames()[0];
            var s2 = db2.GetNames()[0];
            var id = new CmpData("ID", idSymbol, "ID");
            var lines = qtySymbol == null ? new[] { id } : new[] { id, new CmpData("Qty", qtySymbol, "Qty") };
            var sql = CmpData.GetStrSql(lines, "[" + db1.GetTmpName(s1) + "]", "[" + db2.GetTmpName(s2) + "]");
            // Each row shows table 1's compared fields, then table 2's. With ID = the output is 1
            // alone, 4 alone, and 2 and 3 matched. With <> only the unmatched 1 and 4 remain.
            // Adding Qty <> leaves just ID 3, with 30 and 33.
            Assert.Equal(expected.Split(','), Rows(DataBase.ExecuteQuery(sql)));
        }

        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        [InlineData(".csv")]
        public void ExportWritesTheShownRows(string extension)
        {
            // The name always ends in .xlsx, so the source is a workbook whatever format is
            // exported.
            var db = new DataBase(Book("source" + extension + ".xlsx", sheetA));
            // Qty > 10 keeps IDs 2 and 3.
            var sql = "SELECT * FROM [" + db.GetTmpName(db.GetNames()[0]) + "] WHERE Qty > 10";
            var file = Path("exported" + extension);
            if (extension == ".csv") DataBase.DtToCsv(DataBase.ExecuteQuery(sql), file);
            else DataBase.Export2File(file, sql);
            var back = new DataBase(file);
            Assert.Equal(new[] { "2|b|20", "3|c \"x\"|30" }, Rows(DataBase.ExecuteQuery(DataBase.GetQuerySql(file, back.GetNames()[0]))));
        }
    }
}
