/*
 * Creates test input in one random temporary directory and reduces query results to text that can
 * be compared.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace jalvoza.lanrera.Tests
{
    /// <summary>
    /// Writes the tables the tests work on and reads results back as sorted text rows.
    /// </summary>
    static class Files
    {
        /// <summary>
        /// Created once per run, so a later write of the same name within a run overwrites the
        /// earlier file.
        /// </summary>
        static readonly string dir = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName())).FullName;

        /// <summary>
        /// A workbook (by the name's extension) with one sheet, Sheet1, Sheet2 ..., per array of rows.
        /// </summary>
        public static string Book(string name, params object[][][] sheets) => Book(name, sheets.Select((_, i) => "Sheet" + (i + 1)).ToArray(), sheets);

        public static string Book(string name, string[] sheetNames, params object[][][] sheets)
        {
            // Names ending in .xls get the older binary format; anything else, including .xlsx, is
            // written in the newer format.
            IWorkbook workbook = name.EndsWith(".xls") ? new HSSFWorkbook() : (IWorkbook)new XSSFWorkbook();
            for (int i = 0; i < sheets.Length; i++)
            {
                var sheet = workbook.CreateSheet(sheetNames[i]);
                for (int r = 0; r < sheets[i].Length; r++)
                {
                    var row = sheet.CreateRow(r);
                    // Strings stay text, null leaves no cell, and any other value is stored as a
                    // number, so 10 becomes 10.0 in the cell.
                    for (int c = 0; c < sheets[i][r].Length; c++)
                        if (sheets[i][r][c] is string s) row.CreateCell(c).SetCellValue(s);
                        else if (sheets[i][r][c] != null) row.CreateCell(c).SetCellValue(Convert.ToDouble(sheets[i][r][c]));
                }
            }
            // The stream is closed before the path is returned, so the file is complete when a
            // test opens it.
            using (var stream = File.Create(Path(name))) workbook.Write(stream);
            return Path(name);
        }

        public static string Text(string name, params string[] lines)
        {
            File.WriteAllLines(Path(name), lines);
            return Path(name);
        }

        public static string Path(string name) => System.IO.Path.Combine(dir, name);

        /// <summary>
        /// Each row is joined with | and the rows are sorted, so tests pass whatever order the
        /// provider returns them in; the row 2, b, 20 becomes 2|b|20.
        /// </summary>
        public static string[] Rows(DataTable dt) =>
            dt.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).OrderBy(s => s).ToArray();
    }
}
