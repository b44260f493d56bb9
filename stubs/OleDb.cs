// Stand-in for the ACE OLE DB provider (Microsoft.ACE.OLEDB.12.0), which exists on Windows only;
// compiled off Windows only, with just the members that Database.cs calls. SQLite runs the SQL:
// the scratch .tmp/.mdb file is the SQLite database itself, and a connection to a workbook or to
// a folder of CSV files runs on an in-memory one. Each sheet or CSV file that the SQL names is read
// into a temporary table (NPOI for .xls/.xlsx, plain text for .csv), numbers as numbers and empty
// cells as NULL, its first row giving the column names; SELECT ... INTO a sheet or a CSV file
// writes the rows there, and SELECT ... INTO [table] makes a table of the scratch database.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace System.Data.OleDb
{
    static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    [ProgId("Microsoft.ACE.OLEDB.12.0")]
    class OleDbConnection : IDisposable
    {
        // [Excel 8.0;DATABASE=book.xls].[Sheet1$], [Excel 12.0 Xml;DATABASE=...].[...] or [Text;DATABASE=dir].[file.csv]
        const string External = @"\[(Excel[^;\]]*|Text);DATABASE=([^\]]*)\]\.\[([^\]]*)\]";
        // The workbook, the CSV folder or the database file; "excel", "text" or "" for a database.
        readonly string source, kind;
        SqliteConnection db;
        int loaded;

        public OleDbConnection(string connectionString)
        {
            source = Regex.Match(connectionString ?? "", "Data Source=([^;]*)").Groups[1].Value;
            kind = Regex.Match(connectionString ?? "", "Extended Properties=\"(\\w*)").Groups[1].Value.ToLower();
        }

        public void Open()
        {
            if (source == "") throw new InvalidOperationException("连接字符串没有 Data Source。");
            db = new SqliteConnection("Data Source=" + (kind == "" ? source : ":memory:"));
            db.Open();
        }

        public void Dispose() => db?.Dispose();

        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            var dt = new DataTable();
            dt.Columns.Add("TABLE_NAME");
            var workbook = OpenWorkbook(source);
            // As ACE does, a name with a space or other sign is given in single quotes: 'My Sheet$'.
            foreach (var name in Enumerable.Range(0, workbook.NumberOfSheets).Select(workbook.GetSheetName))
                dt.Rows.Add(Regex.IsMatch(name, @"^\w+$") ? name + "$" : "'" + name + "$'");
            return dt;
        }

        /// <summary>
        /// Runs one statement in Access SQL; a query's rows go into dataTable when one is given.
        /// </summary>
        internal int Run(string sql, DataTable dataTable)
        {
            var into = Regex.Match(sql, @"^\s*SELECT\s+(.*?)\s+INTO\s+(\[[^\]]*\](?:\.\[[^\]]*\])?)\s+(FROM\s.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (into.Success) sql = "SELECT " + into.Groups[1].Value + " " + into.Groups[3].Value;
            sql = Regex.Replace(sql, External, m => Load(PathOf(m), m.Groups[3].Value), RegexOptions.IgnoreCase);
            if (kind == "excel") sql = Regex.Replace(sql, @"\[([^\[\]]*\$[^\[\]]*)\]", m => Load(source, m.Groups[1].Value));
            if (kind == "text") sql = Regex.Replace(sql, @"\[([^\[\]]*\.(csv|txt))\]", m => Load(Path.Combine(source, m.Groups[1].Value), m.Groups[1].Value), RegexOptions.IgnoreCase);
            var top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (top.Success) sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            if (!into.Success && dataTable == null) return new SqliteCommand(sql, db).ExecuteNonQuery();
            var target = Regex.Match(into.Groups[2].Value, "^" + External + "$", RegexOptions.IgnoreCase);
            if (into.Success && !target.Success) return new SqliteCommand("CREATE TABLE " + into.Groups[2].Value + " AS " + sql, db).ExecuteNonQuery();
            var dt = dataTable ?? new DataTable();
            using (var reader = new SqliteCommand(sql, db).ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Columns of the same name, as T1.* and T2.* give, are told apart as SQLite's subqueries do.
                    var name = reader.GetName(i);
                    dt.Columns.Add(dt.Columns.Contains(name) ? name + ":" + i : name, typeof(object));
                }
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    dt.Rows.Add(values);
                }
            }
            if (target.Success) Write(PathOf(target), target.Groups[3].Value, dt);
            return dt.Rows.Count;
        }

        // A sheet's workbook, or a CSV file in the folder named by DATABASE=.
        static string PathOf(Match m) =>
            m.Groups[1].Value.ToLower() == "text" ? Path.Combine(m.Groups[2].Value, m.Groups[3].Value) : m.Groups[2].Value;

        // Reads a sheet or CSV file into a new temporary table and gives that table's name.
        string Load(string file, string table)
        {
            var rows = Read(file, table);
            var header = rows.FirstOrDefault() ?? new object[0];
            int width = Math.Max(1, rows.Max(r => (int?)r.Length) ?? 0);
            var name = "[ext" + loaded++ + "]";
            var columns = Enumerable.Range(0, width).Select(i => "[" + (header.ElementAtOrDefault(i) ?? "F" + (i + 1)) + "]");
            new SqliteCommand("CREATE TEMP TABLE " + name + " (" + string.Join(",", columns) + ")", db).ExecuteNonQuery();
            using (var transaction = db.BeginTransaction())
            using (var insert = new SqliteCommand("INSERT INTO " + name + " VALUES (" + string.Join(",", Enumerable.Repeat("?", width)) + ")", db, transaction))
            {
                foreach (var row in rows.Skip(1))
                {
                    insert.Parameters.Clear();
                    for (int i = 0; i < width; i++) insert.Parameters.Add(new SqliteParameter { Value = row.ElementAtOrDefault(i) ?? DBNull.Value });
                    insert.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            return name;
        }

        // The rows of a CSV file, or of a sheet: "Sheet1$", "'My Sheet$'", or a range such as "Sheet1$A3:XFD".
        static List<object[]> Read(string file, string table)
        {
            if (!IsWorkbook(file))
                return File.ReadAllLines(file, Encoding.Default).Select(line => Regex.Matches(line, "(?<=^|,)(\"(?:[^\"]|\"\")*\"|[^,]*)").Cast<Match>()
                    .Select(f => Value(f.Value.StartsWith("\"") ? f.Value.Substring(1, f.Value.Length - 2).Replace("\"\"", "\"") : f.Value)).ToArray()).ToList();
            var range = Regex.Match(table, @"^'?(.*)\$'?(?:([A-Z]+)(\d+)(?::([A-Z]+)(\d*))?)?$");
            var sheet = OpenWorkbook(file).GetSheet(range.Groups[1].Value) ?? throw new Exception("找不到工作表 " + table);
            int firstColumn = range.Groups[2].Success ? Column(range.Groups[2].Value) : 0;
            int lastColumn = range.Groups[4].Success ? Column(range.Groups[4].Value) : int.MaxValue - 1;
            int firstRow = range.Groups[3].Success ? int.Parse(range.Groups[3].Value) - 1 : 0;
            int lastRow = range.Groups[5].Length > 0 ? int.Parse(range.Groups[5].Value) - 1 : sheet.LastRowNum;
            var rows = new List<object[]>();
            for (int r = firstRow; r <= lastRow; r++)
            {
                var row = sheet.GetRow(r);
                int count = row == null ? 0 : Math.Min(row.LastCellNum, lastColumn + 1) - firstColumn;
                rows.Add(Enumerable.Range(firstColumn, Math.Max(0, count)).Select(c => Value(row.GetCell(c))).ToArray());
            }
            return rows;
        }

        static bool IsWorkbook(string file) => Regex.IsMatch(Path.GetExtension(file), @"^\.xlsx?$", RegexOptions.IgnoreCase);

        // "A" is column 0, "IV" column 255.
        internal static int Column(string letters) => letters.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1) - 1;

        static object Value(string text) =>
            text == "" ? null : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : (object)text;

        internal static object Value(ICell cell)
        {
            switch (cell?.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell?.CellType)
            {
                case CellType.Numeric: return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
                case CellType.String: return cell.StringCellValue == "" ? null : cell.StringCellValue;
                case CellType.Boolean: return cell.BooleanCellValue;
                default: return null;
            }
        }

        internal static IWorkbook OpenWorkbook(string file)
        {
            using (var stream = File.OpenRead(file)) return WorkbookFactory.Create(stream);
        }

        // Writes a query's rows, under a header of its column names, into a new sheet or CSV file.
        static void Write(string file, string sheetName, DataTable dt)
        {
            if (File.Exists(file)) throw new Exception("表 '" + sheetName + "' 已存在。");
            var rows = new[] { dt.Columns.Cast<DataColumn>().Select(c => (object)c.ColumnName).ToArray() }.Concat(dt.Rows.Cast<DataRow>().Select(r => r.ItemArray));
            if (!IsWorkbook(file))
            {
                File.WriteAllLines(file, rows.Select(r => string.Join(",", r.Select(v => v is string s ? "\"" + s.Replace("\"", "\"\"") + "\"" : Convert.ToString(v, CultureInfo.InvariantCulture)))), Encoding.Default);
                return;
            }
            IWorkbook workbook = Path.GetExtension(file).ToLower() == ".xls" ? new HSSFWorkbook() : (IWorkbook)new XSSFWorkbook();
            var sheet = workbook.CreateSheet(sheetName);
            foreach (var values in rows)
            {
                var row = sheet.CreateRow(sheet.PhysicalNumberOfRows);
                for (int c = 0; c < values.Length; c++)
                    if (values[c] is string s) row.CreateCell(c).SetCellValue(s);
                    else if (!(values[c] is DBNull)) row.CreateCell(c).SetCellValue(Convert.ToDouble(values[c]));
            }
            using (var stream = File.Create(file)) workbook.Write(stream);
        }
    }

    class OleDbCommand
    {
        readonly string sql;
        readonly OleDbConnection connection;

        public OleDbCommand(string sql, OleDbConnection connection)
        {
            this.sql = sql;
            this.connection = connection;
        }

        public int ExecuteNonQuery() => connection.Run(sql, null);

        protected int Run(DataTable dataTable) => connection.Run(sql, dataTable);
    }

    class OleDbDataAdapter : OleDbCommand, IDisposable
    {
        public OleDbDataAdapter(string sql, OleDbConnection connection) : base(sql, connection) { }

        public int Fill(DataTable dataTable) => Run(dataTable);

        public void Dispose() { }
    }
}
