/*
 * Reads Excel and CSV sources through the ACE OLE DB provider and works on them inside a scratch
 * Access database. The static constructor unpacks a gzip-compressed database from the resources
 * into a temp file that later queries run against. GetNames lists a file's sheets into a
 * per-instance cache. GetTmpName copies a sheet into the scratch database under a random name on
 * first use, and GetFields caches its column names. Results leave through SELECT INTO an external
 * file or through DtToCsv. Failures are reported through the two events, not thrown, and the
 * failing call returns an empty or zero result.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Data.OleDb;

namespace jalvoza.lanrera
{
    public class DataBase
    {
        /// <summary>
        /// ExceptionMsg1 reports failures while unpacking the database or listing tables;
        /// ExceptionMsg2 reports failures of queries, commands and exports. Handler return values
        /// are ignored.
        /// </summary>
        public static event Func<string, string> ExceptionMsg1;
        public static event Func<string, string> ExceptionMsg2;

        public static string Title = "菜鸡 Excel 表格查询工具 v2.0";

        public string FileName { get; private set; }

        /// <summary>
        /// Keyed by the names GetNames returned; GetTmpName and GetFields answer only for these
        /// names.
        /// </summary>
        private Dictionary<string, Table> tables = new Dictionary<string, Table>();

        public DataBase(string fileName) => FileName = fileName;
        /// <summary>
        /// GetTempFileName creates an empty file ending in ".tmp", which is why GetconnString opens
        /// ".tmp" paths as Access databases; the static constructor then overwrites it.
        /// </summary>
        public static string DbfilePath { get; } = Path.GetTempFileName();
        static DataBase()
        {
            var bin = Properties.Resources.Database1_mdb;
            try
            {
                // FileMode.Create truncates the empty temp file before the decompressed bytes are
                // copied in.
                using (var stream = new MemoryStream(bin))
                using (var fs = new FileStream(DbfilePath, FileMode.Create))
                using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
                    gzip.CopyTo(fs);
            }
            catch (Exception ex)
            {
                ExceptionMsg1?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Names containing a "$" followed by any character but a closing quote are skipped, so a sheet
        /// name such as "Sheet1$", or "'My Sheet$'" as a name with a space is given, stays while
        /// ranges and names like "Sheet1$_xlnm" are dropped. Calling this twice throws on the
        /// duplicate dictionary key.
        /// </summary>
        public string[] GetNames()
        {
            Array.ForEach(
                GetTables(FileName).Where(n => !Regex.Match(n, @"\$(?!'$).").Success).ToArray(),
                x => tables.Add(x, new Table()));
            return tables.Keys.ToArray();
        }

        /// <summary>
        /// Per-sheet cache; both fields stay null until first requested, so each sheet is imported
        /// and scanned for columns at most once.
        /// </summary>
        class Table
        {
            public string tmpName = null;
            public string[] cols = null;
        }

        public string GetTmpName(string tableName)
        {
            string str = null;
            if (tables.TryGetValue(tableName, out Table tableInfo))
            {
                if (tableInfo.tmpName == null)
                {
                    // GetRandomFileName gives a name such as "abcd1234.xyz"; dropping the
                    // extension leaves eight characters usable as a table name in the scratch
                    // database.
                    tableInfo.tmpName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
                    Import2mdb(FileName, tableName, tableInfo.tmpName);
                }
                str = tableInfo.tmpName;
            }
            return str;
        }

        public string[] GetFields(string tableName)
        {
            var cols = new string[0];
            // A name not returned by GetNames yields an empty array rather than a query.
            if (tables.TryGetValue(tableName, out Table tableInfo))
            {
                if (tableInfo.cols == null)
                {
                    tableInfo.cols = GetFields(FileName, tableName);
                }
                cols = tableInfo.cols;
            }
            return cols;
        }

        static string[] GetTables(string filePath)
        {
            // A CSV file counts as a single table named by the file itself, so no connection is
            // opened.
            if (Path.GetExtension(filePath) == ".csv") return new string[] { Path.GetFileName(filePath) };
            var res = new List<string>();
            using (var connection = new OleDbConnection(GetconnString(filePath)))
                try
                {
                    connection.Open();
                    // The schema lists sheets and named ranges alike; GetNames filters out the
                    // ranges.
                    DataTable dt = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                    foreach (DataRow item in dt.Rows)
                        res.Add(item["TABLE_NAME"].ToString());
                }
                catch (Exception ex)
                {
                    ExceptionMsg1?.Invoke(ex.Message);
                }
            return res.ToArray();
        }

        public static string[] GetFields(string filePath, string tableName)
        {
            List<string> ls = new List<string>();
            // TOP 1 keeps the read small, since only the column metadata is used; a failed query
            // leaves the DataTable without columns and the result empty.
            string sql = "SELECT TOP 1 * FROM [" + tableName + "]";
            DataTable dt = ExecuteQuery(filePath, sql);
            foreach (DataColumn dc in dt.Columns)
                ls.Add(dc.ColumnName);
            return ls.ToArray();
        }

        public static string GetQuerySql(string filePath, string tableName)
        {
            string str = null;
            // Each query reads the source directly through a connection spec inside the FROM
            // clause, so it can run without importing; an unlisted extension gives null.
            switch (Path.GetExtension(filePath))
            {
                case ".xls": str = "SELECT * FROM [Excel 8.0;DATABASE=" + filePath + "].[" + tableName + "]"; break;
                case ".xlsx": str = "SELECT * FROM [Excel 12.0;DATABASE=" + filePath + "].[" + tableName + "]"; break;
                case ".csv":
                case ".txt":
                    string dir = Path.GetDirectoryName(filePath), fl = Path.GetFileName(filePath);
                    str = "SELECT * FROM [Text;DATABASE=" + dir + "].[" + fl + "]"; break;
            }
            return str;
        }

        public static DataTable ExecuteQuery(string sql)
        {
            return ExecuteQuery(DbfilePath, sql);
        }
        public static DataTable ExecuteQuery(string filePath, string sql)
        {
            // On failure, whatever was filled before the error is returned, which is usually an
            // empty table.
            var dt = new DataTable();
            using (var connection = new OleDbConnection(GetconnString(filePath)))
                try
                {
                    connection.Open();
                    using (var adapter = new OleDbDataAdapter(sql, connection))
                        adapter.Fill(dt);
                }
                catch (Exception ex)
                {
                    ExceptionMsg2?.Invoke(ex.Message);
                }
            return dt;
        }

        public static int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(DbfilePath, sql);
        }
        public static int ExecuteNonQuery(string filePath, string sql)
        {
            int r = 0;
            using (var connection = new OleDbConnection(GetconnString(filePath)))
                try
                {
                    connection.Open();
                    // Returns the affected-row count, or 0 when opening or executing fails.
                    r = new OleDbCommand(sql, connection).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    ExceptionMsg2?.Invoke(ex.Message);
                }
            return r;
        }

        static string GetconnString(string dbfile)
        {
            string connString = null;
            switch (Path.GetExtension(dbfile))
            {
                // Both Excel formats open through the same ACE 12.0 driver; HDR=YES takes the
                // first row as column names.
                case ".xls":
                case ".xlsx":
                    connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + dbfile
                        + ";Extended Properties=\"Excel 12.0;HDR=YES\";";
                    break;
                case ".csv":
                case ".txt":
                    // For text files the folder is the data source and the file name serves as the
                    // table name inside queries.
                    var dir = Path.GetDirectoryName(dbfile);
                    connString = "Provider=Microsoft.ACE.OLEDB.12.0;;Data Source=" + dir + ";Extended Properties=\"text;HDR=YES;FMT=Delimited\";";
                    break;
                case ".tmp":
                case ".mdb":
                    connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + dbfile + ";";
                    break;
            }
            // Any other extension leaves the string null.
            return connString;
        }

        public static void Import2mdb(string filePath, string tableName, string tmpSheetName)
        {
            string sql = null;
            switch (Path.GetExtension(filePath))
            {
                // SELECT INTO creates the target table in the scratch database and copies every
                // row, reading the source through the in-query connection spec over a single
                // connection to the scratch file.
                case ".xls": sql = "SELECT * INTO [" + tmpSheetName + "] FROM [Excel 8.0;DATABASE=" + filePath + "].[" + tableName + "]"; break;
                case ".xlsx": sql = "SELECT * INTO [" + tmpSheetName + "] FROM [Excel 12.0;DATABASE=" + filePath + "].[" + tableName + "]"; break;
                case ".csv":
                    var dir = Path.GetDirectoryName(filePath);
                    var fl = Path.GetFileName(filePath);
                    sql = "SELECT * INTO [" + tmpSheetName + "] FROM [Text;DATABASE=" + dir + "].[" + fl + "]";
                    break;
            }
            ExecuteNonQuery(DbfilePath, sql);
        }

        public static void Export2File(string fileName, string sqlSelect)
        {
            Export2File(DbfilePath, fileName, sqlSelect);
        }
        public static void Export2File(string dbfilePath, string fileName, string sqlSelect)
        {
            string sql;
            var extension = Path.GetExtension(fileName);
            switch (extension)
            {
                case ".xls":
                    sql = "SELECT * INTO [Excel 8.0;DATABASE=" + fileName + "].[Sheet]"
                    + " FROM (" + sqlSelect + ")";
                    break;
                case ".xlsx":
                    sql = "SELECT * INTO [Excel 12.0 Xml;DATABASE=" + fileName + "].[Sheet]"
                        + " FROM (" + sqlSelect + ")";
                    break;
                case ".csv":
                default:
                    var dir = Path.GetDirectoryName(fileName);
                    var fl = Path.GetFileName(fileName);
                    sql = "SELECT * INTO [Text;DATABASE=" + dir + "].[" + fl + "]"
                        + " FROM (" + sqlSelect + ")";
                    break;
            }
            // The statement runs over a connection to the database holding the source rows, the
            // scratch file by default, and SELECT INTO creates the external target.
            using (var connection = new OleDbConnection(GetconnString(dbfilePath)))
                try
                {
                    connection.Open();
                    var cmd = new OleDbCommand(sql, connection);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    ExceptionMsg2?.Invoke(ex.Message);
                }
        }

        public static void DtToCsv(DataTable dt, string csvFile)
        {
            // An empty table returns before the StreamWriter opens, so no file is created or
            // overwritten.
            if (dt.Rows.Count == 0) return;
            // Encoding.Default writes with the system's default code page.
            using (var streamWriter = new StreamWriter(csvFile, false, System.Text.Encoding.Default))
                try
                {
                    List<string> pList = new List<string>();
                    foreach (var column in dt.Columns)
                    {
                        // Every header and value is wrapped in double quotes, with its own quotes
                        // doubled, so embedded commas and quotes keep their column.
                        pList.Add(string.Format("\"{0}\"", column.ToString().Replace("\"", "\"\"")));
                    }
                    // The header line is written first, then one line per row in the DataTable's
                    // row order.
                    streamWriter.WriteLine(string.Join(",", pList.ToArray()));

                    foreach (DataRow dr in dt.Rows)
                    {
                        pList.Clear();
                        foreach (var value in dr.ItemArray)
                        {
                            pList.Add(string.Format("\"{0}\"", value.ToString().Replace("\"", "\"\"")));
                        }
                        streamWriter.WriteLine(string.Join(",", pList.ToArray()));
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMsg2?.Invoke(ex.Message);
                }
        }

        static bool TestTypeProgID(string progID) => Type.GetTypeFromProgID(progID) != null;
        /// <summary>
        /// Every connection string here uses this provider, so a false result means no query or
        /// import can succeed.
        /// </summary>
        public static bool TestACE12() => TestTypeProgID("Microsoft.ACE.OLEDB.12.0");

        /// <summary>
        /// When R is above 1, limits a sheet name ending in "$" to a range starting at row R in
        /// column A; for example "Sheet1$" with R 3 becomes "Sheet1$A3:XFD", or "Sheet1$A3:IV" for
        /// the older format's last column.
        /// </summary>
        public static string GetTableRC(string tableName, decimal R, bool xlsxFlag = true)
        {
            string tname = tableName;
            // Names without a trailing "$", such as ranges and CSV file names, and any R of 1 or
            // less pass through unchanged.
            if (R > 1 && tname.EndsWith("$"))
            {
                string C = xlsxFlag ? "XFD" : "IV";
                tname = string.Format("{0}A{1}:{2}", tname, R, C);
            }
            return tname;
        }
    }
}
