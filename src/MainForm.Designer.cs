using System.Windows.Forms;

namespace jalvoza.lanrera
{
    partial class MainForm
    {
        private FlowLayoutPanel toolPanel;
        private Button open1, open2, runButton, upButton, downButton, compareButton, exportButton, splitButton;
        private ComboBox sheet1, sheet2, splitColumn1, splitColumn2;
        private NumericUpDown headerRow1, headerRow2;
        private TextBox queryBox;
        private DataGridView cmpGrid, resultGrid;

        private void InitializeComponent()
        {
            open1 = new Button { Text = "打开表1…", AutoSize = true };
            sheet1 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            headerRow1 = new NumericUpDown { Minimum = 1, Maximum = 1048576, Width = 70 };
            open2 = new Button { Text = "打开表2…", AutoSize = true };
            sheet2 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            headerRow2 = new NumericUpDown { Minimum = 1, Maximum = 1048576, Width = 70 };
            runButton = new Button { Text = "执行", AutoSize = true };
            upButton = new Button { Text = "上一条", AutoSize = true };
            downButton = new Button { Text = "下一条", AutoSize = true };
            compareButton = new Button { Text = "比较", AutoSize = true };
            exportButton = new Button { Text = "导出…", AutoSize = true };
            splitColumn1 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
            splitColumn2 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
            splitButton = new Button { Text = "拆分表1", AutoSize = true };
            toolPanel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            toolPanel.Controls.AddRange(new Control[]
            {
                open1, sheet1, new Label { Text = "表头行", AutoSize = true }, headerRow1,
                open2, sheet2, new Label { Text = "表头行", AutoSize = true }, headerRow2,
                runButton, upButton, downButton, compareButton, exportButton,
                new Label { Text = "拆分列", AutoSize = true }, splitColumn1, splitColumn2, splitButton,
            });
            toolPanel.SetFlowBreak(headerRow2, true);
            queryBox = new TextBox { Dock = DockStyle.Top, Multiline = true, Height = 90, ScrollBars = ScrollBars.Vertical };
            cmpGrid = new DataGridView { Dock = DockStyle.Left, Width = 400 };
            cmpGrid.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "表1字段" });
            cmpGrid.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "比较", Items = { "=", "<>" }, Width = 60 });
            cmpGrid.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "表2字段" });
            resultGrid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            Controls.AddRange(new Control[] { resultGrid, cmpGrid, queryBox, toolPanel });

            open1.Click += (s, e) => OpenTable(0);
            open2.Click += (s, e) => OpenTable(1);
            sheet1.SelectedIndexChanged += (s, e) => TableChanged(0);
            sheet2.SelectedIndexChanged += (s, e) => TableChanged(1);
            headerRow1.ValueChanged += (s, e) => TableChanged(0);
            headerRow2.ValueChanged += (s, e) => TableChanged(1);
            runButton.Click += (s, e) => RunQuery();
            upButton.Click += (s, e) => queryBox.Text = history.Up();
            downButton.Click += (s, e) => queryBox.Text = history.Down();
            compareButton.Click += (s, e) => Compare();
            exportButton.Click += (s, e) => Export();
            splitButton.Click += (s, e) => Split();
            Load += MainForm_Load;
            ClientSize = new System.Drawing.Size(1000, 640);
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
