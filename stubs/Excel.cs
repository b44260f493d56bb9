// Stand-in for Excel.Application, which exists on Windows with Excel only; compiled off Windows only.
// It has just the members that Excel.SplitTable2 calls through dynamic, over NPOI: a workbook is
// opened from its file as a template, changed in memory and written out by SaveAs in the same format.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    [ProgId("Excel.Application")]
    class Application
    {
        public Application Workbooks => this;

        public Workbook Add(string template) => new Workbook { book = System.Data.OleDb.OleDbConnection.OpenWorkbook(template) };

        public void Quit() { }
    }

    class Workbook
    {
        internal IWorkbook book;

        public Workbook Worksheets => this;

        public Worksheet this[string name] => new Worksheet { sheet = book.GetSheet(name) };

        public void SaveAs(string file)
        {
            using (var stream = File.Create(file)) book.Write(stream, true);
        }

        public void Close(bool saveChanges) => book.Close();
    }

    class Worksheet
    {
        internal ISheet sheet;

        public Worksheet Range => this;

        public Worksheet Cells => this;

        public Range UsedRange => new Range(this, 1, 1, sheet.LastRowNum + 1, Enumerable.Range(0, sheet.LastRowNum + 1).Max(r => sheet.GetRow(r)?.LastCellNum ?? 0));

        /// <summary>
        /// A cell such as "A1", or whole rows such as "3:9".
        /// </summary>
        public Range this[string address]
        {
            get
            {
                var m = Regex.Match(address, @"^([A-Z]*)(\d+)(?::[A-Z]*(\d+))?$");
                int column = System.Data.OleDb.OleDbConnection.Column(m.Groups[1].Value) + 1, row = int.Parse(m.Groups[2].Value);
                return new Range(this, row, Math.Max(column, 1), m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : row, column == 0 ? 16384 : column);
            }
        }

        public Range this[Range first, Range last] => new Range(this, first.row1, first.column1, last.row2, last.column2);

        public Range this[int row, int column] => new Range(this, row, column, row, column);

        internal ICell Cell(int row, int column)
        {
            var r = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            return r.GetCell(column - 1) ?? r.CreateCell(column - 1);
        }
    }

    /// <summary>
    /// A block of cells, 1-based like Excel's.
    /// </summary>
    class Range
    {
        readonly Worksheet worksheet;
        internal readonly int row1, column1, row2, column2;

        public Range(Worksheet worksheet, int row1, int column1, int row2, int column2)
        {
            this.worksheet = worksheet;
            this.row1 = row1;
            this.column1 = column1;
            this.row2 = row2;
            this.column2 = column2;
        }

        public object Rows => new { Count = row2 - row1 + 1 };

        public object Columns => new { Count = column2 - column1 + 1 };

        public Range Resize => this;

        /// <summary>
        /// Resize[rows, columns]: the block of that size at this range's first cell.
        /// </summary>
        public Range this[int rows, int columns] => new Range(worksheet, row1, column1, row1 + rows - 1, column1 + columns - 1);

        /// <summary>
        /// Gets a 1-based object[,] with empty cells as null; sets from any 2-D array, text that
        /// reads as a number or a date becoming one.
        /// </summary>
        public object Value
        {
            get
            {
                var values = Array.CreateInstance(typeof(object), new[] { row2 - row1 + 1, column2 - column1 + 1 }, new[] { 1, 1 });
                for (int r = row1; r <= row2; r++)
                    for (int c = column1; c <= column2; c++)
                        values.SetValue(System.Data.OleDb.OleDbConnection.Value(worksheet.sheet.GetRow(r - 1)?.GetCell(c - 1)), r - row1 + 1, c - column1 + 1);
                return values;
            }
            set
            {
                var values = (Array)value;
                for (int r = 0; r < values.GetLength(0); r++)
                    for (int c = 0; c < values.GetLength(1); c++)
                    {
                        var text = values.GetValue(r + values.GetLowerBound(0), c + values.GetLowerBound(1))?.ToString();
                        var cell = worksheet.Cell(row1 + r, column1 + c);
                        if (text == null) cell.SetBlank();
                        else if (double.TryParse(text, out double number)) cell.SetCellValue(number);
                        else if (DateTime.TryParse(text, out DateTime date)) cell.SetCellValue(date);
                        else cell.SetCellValue(text);
                    }
            }
        }

        public void Activate() { }

        /// <summary>
        /// Removes this range's rows and moves the rows below up.
        /// </summary>
        public void Delete()
        {
            var sheet = worksheet.sheet;
            for (int r = row1 - 1; r < row2; r++)
                if (sheet.GetRow(r) != null) sheet.RemoveRow(sheet.GetRow(r));
            if (row2 <= sheet.LastRowNum) sheet.ShiftRows(row2, sheet.LastRowNum, row1 - row2 - 1);
        }

        /// <summary>
        /// Copies this range's cell styles down over the destination.
        /// </summary>
        public void AutoFill(Range destination)
        {
            for (int r = destination.row1; r <= destination.row2; r++)
                for (int c = column1; c <= column2; c++)
                    worksheet.Cell(r, c).CellStyle = worksheet.Cell(row1 + (r - destination.row1) % (row2 - row1 + 1), c).CellStyle;
        }
    }
}
