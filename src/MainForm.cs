/*
 * A two-table spreadsheet query window. Opening a file fills its sheet list, and choosing a sheet
 * or header row writes a query into the box and loads the field lists. Run, Compare, Export and
 * Split all work from those choices. Index 0 stands for table 1 and index 1 for table 2
 * throughout: in tables, sheets, headerRows and the comparison grid's field columns. Errors raised
 * by DataBase and Excel reach the user through ShowMessage.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace jalvoza.lanrera
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// OpenTable fills these; an entry stays null until its file is opened, so callers check
        /// for a chosen sheet first.
        /// </summary>
        readonly DataBase[] tables = new DataBase[2];
        readonly History history = new History();
        readonly ComboBox[] sheets;
        readonly NumericUpDown[] headerRows;

        public MainForm()
        {
            InitializeComponent();
            Text = DataBase.Title;
            // Built after InitializeComponent has created the controls, so the arrays hold them
            // and not nulls; position i matches tables[i].
            sheets = new[] { sheet1, sheet2 };
            headerRows = new[] { headerRow1, headerRow2 };
            // ShowMessage hands back the text it showed, so it fits these string-returning events.
            DataBase.ExceptionMsg1 += ShowMessage;
            DataBase.ExceptionMsg2 += ShowMessage;
            Excel.ExceptionMsg1 += ShowMessage;
        }

        string ShowMessage(string message)
        {
            MessageBox.Show(this, message, Text);
            return message;
        }

        void MainForm_Load(object sender, EventArgs e)
        {
            if (!DataBase.TestACE12()) ShowMessage("没有安装 Microsoft.ACE.OLEDB.12.0 驱动，无法查询表格。");
        }

        // Says so and gives true when table 1, or one of the first count tables, has no sheet chosen.
        bool NotOpened(int count)
        {
            // With count 1 only table 1 is checked; with 2 both must have a sheet chosen.
            if (sheets.Take(count).All(s => s.SelectedItem != null)) return false;
            ShowMessage(count == 1 ? "请先打开表1。" : "请先打开表1和表2。");
            return true;
        }

        void OpenTable(int i)
        {
            using (var dialog = new OpenFileDialog { Filter = "表格文件|*.xls;*.xlsx;*.csv" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                tables[i] = new DataBase(dialog.FileName);
                sheets[i].Items.Clear();
                sheets[i].Items.AddRange(tables[i].GetNames());
                // Setting the index raises SelectedIndexChanged, which runs TableChanged for this
                // table; an empty book leaves no sheet chosen.
                if (sheets[i].Items.Count > 0) sheets[i].SelectedIndex = 0;
            }
        }

        // A sheet or header row chosen: its query goes into the box, its fields into the
        // comparison lines and, for table 1, into the split columns.
        void TableChanged(int i)
        {
            if (!(sheets[i].SelectedItem is string sheet)) return;
            var file = tables[i].FileName;
            // The header row sets where the range starts: row 3 on an .xls sheet gives
            // Sheet1$A3:IV, and row 1 keeps the whole sheet.
            var table = DataBase.GetTableRC(sheet, headerRows[i].Value, Path.GetExtension(file) == ".xlsx");
            queryBox.Text = DataBase.GetQuerySql(file, table);
            // Old comparison lines would name fields of the previous sheet, so they are dropped.
            cmpGrid.Rows.Clear();
            // Column 0 holds table 1's fields and column 2 holds table 2's; column 1 between them
            // holds the = or <> choice, and "*" is always the first field offered.
            var fieldColumn = (DataGridViewComboBoxColumn)cmpGrid.Columns[i * 2];
            fieldColumn.Items.Clear();
            fieldColumn.Items.AddRange(new[] { "*" }.Concat(tables[i].GetFields(sheet)).ToArray());
            // Split only works on table 1, so table 2 stops here.
            if (i == 1) return;
            // The blank first item leaves a column unused, so an index is the 1-based column.
            var fields = new[] { "" }.Concat(DataBase.GetFields(file, table)).ToArray();
            foreach (var box in new[] { splitColumn1, splitColumn2 })
            {
                box.Items.Clear();
                box.Items.AddRange(fields);
            }
        }

        void RunQuery()
        {
            resultGrid.DataSource = DataBase.ExecuteQuery(queryBox.Text);
            history.Add(queryBox.Text);
        }

        void Compare()
        {
            if (NotOpened(2)) return;
            // Commits the cell still being edited so its choice is read below.
            cmpGrid.EndEdit();
            var lines = cmpGrid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                .Select(r => new CmpData(r.Cells[0].Value as string, r.Cells[1].Value as string, r.Cells[2].Value as string)).ToArray();
            // Each line becomes field, symbol, field, with null for a blank cell; GetStrSql gives
            // null when no line names a field.
            var sql = CmpData.GetStrSql(lines, "[" + tables[0].GetTmpName((string)sheet1.SelectedItem) + "]", "[" + tables[1].GetTmpName((string)sheet2.SelectedItem) + "]");
            if (sql == null)
            {
                ShowMessage("没有选择要比较的字段。");
                return;
            }
            queryBox.Text = sql;
            RunQuery();
        }

        void Export()
        {
            using (var dialog = new SaveFileDialog { Filter = "Excel 97-2003 工作簿|*.xls|Excel 工作簿|*.xlsx|CSV 文件|*.csv" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // The provider adds to an existing file, so a file chosen over one replaces it.
                File.Delete(dialog.FileName);
                // A CSV gets the rows now in the grid, or an empty table if nothing was run, while
                // a workbook is written from the query text now in the box.
                if (Path.GetExtension(dialog.FileName) == ".csv")
                    DataBase.DtToCsv(resultGrid.DataSource as DataTable ?? new DataTable(), dialog.FileName);
                else
                    DataBase.Export2File(dialog.FileName, queryBox.Text);
            }
        }

        void Split()
        {
            if (NotOpened(1)) return;
            if (!Excel.TestExcel())
            {
                ShowMessage("没有安装 Excel，无法拆分表格。");
                return;
            }
            // SelectedIndex is -1 with nothing chosen; Math.Max turns that into 0, the blank item,
            // meaning that column is not used.
            int column1 = Math.Max(0, splitColumn1.SelectedIndex), column2 = Math.Max(0, splitColumn2.SelectedIndex);
            // startRow is the row after the header, the first data row. The state follows which
            // columns are set: column1 0 with column2 3 gives Two, and both set gives Double.
            new Excel
            {
                fileName = tables[0].FileName,
                tableName = (string)sheet1.SelectedItem,
                startRow = (int)headerRow1.Value + 1,
                column1 = column1,
                column2 = column2,
                fieldFilterState = column1 > 0
                    ? (column2 > 0 ? Splitdata.FieldFilterState.Double : Splitdata.FieldFilterState.One)
                    : (column2 > 0 ? Splitdata.FieldFilterState.Two : Splitdata.FieldFilterState.None),
            }.SplitTable2();
            // Shown once SplitTable2 has returned.
            ShowMessage("拆分完成。");
        }
    }
}
