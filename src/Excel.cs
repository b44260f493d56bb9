/*
 * Splits one worksheet of an Excel workbook into several saved copies, one per distinct value (or
 * value pair) of the filter columns, driving Excel through late-bound COM. SplitTable2 reads the
 * used range from startRow down into strings with RangeToArr2, and GetFilterTextArr collects the
 * distinct keys. For each key, GetFilterData picks the matching rows and Arr2ToObject turns them
 * into a 2D block. The sheet's data rows are then overwritten and the workbook is saved under
 * GetFileName's name. The settings fileName, tableName, startRow, column1, column2 and
 * fieldFilterState are inherited from Splitdata and must be set before the call.
 */
using System;
using System.Linq;

namespace jalvoza.lanrera
{
    class Excel : Splitdata
    {
        /// <summary>
        /// Receives the message of any exception caught in SplitTable2; the handler's return value
        /// is ignored.
        /// </summary>
        public static event Func<string, string> ExceptionMsg1;

        private static bool TestTypeProgID(string progID)
        {
            // The ProgID lookup only checks registration and does not start Excel.
            return Type.GetTypeFromProgID(progID) != null;
        }
        /// <summary>
        /// 检查Excel是否安装
        /// </summary>
        /// <returns></returns>
        public static bool TestExcel()
        {
            return TestTypeProgID("Excel.Application");
        }


        public void SplitTable2()
        {
            // Created outside the try, so a failure here reaches the caller instead of
            // ExceptionMsg1.
            dynamic excelApp = Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application"));//启动Excel进程
            dynamic excelWorkbook = null;
            try
            {
                //打开Excel文件
                excelWorkbook = excelApp.Workbooks.Add(fileName);
                //选择数据源表
                dynamic excelSheet = excelWorkbook.Worksheets[tableName.Trim('\'').TrimEnd('$')];


                int rowCount = excelSheet.UsedRange.Rows.Count;
                int colCount = excelSheet.UsedRange.Columns.Count;
                // startRow is the 1-based header row, so at least one row must lie below it; with
                // startRow 2 and rowCount 2 this throws.
                if (rowCount <= startRow)
                    throw new Exception("表格行数小于表头行数");

                //激活首单元格
                excelSheet.Range["A1"].Activate();

                //源数据
                dynamic sourceValues = excelSheet.Range[excelSheet.Cells[startRow, 1], excelSheet.Cells[rowCount, colCount]].Value;

                // Value of a multi-cell range is a 1-based object[,]; row 0 of sourceData is sheet
                // row startRow.
                string[][] sourceData = RangeToArr2((object[,])sourceValues);
                //遍历筛选条件
                foreach (var filter in GetFilterTextArr(sourceData))
                {
                    var filterData = GetFilterData(sourceData, filter);
                    // Each key was taken from sourceData, so at least one row matches and objData
                    // has at least one row.
                    var objData = Arr2ToObject(filterData);

                    int objRowCount = objData.GetLength(0);
                    int objColCount = objData.GetLength(1);

                    //删除数据
                    excelSheet.Range[string.Format("{0}:{1}", startRow + 1, rowCount)].Delete(); //删除源数据

                    //获取目标数据
                    var cellArea = excelSheet.Range[excelSheet.Cells[startRow, 1], excelSheet.Cells[startRow + objRowCount - 1, objColCount]];
                    if (objRowCount > 1)//自动填充
                    {
                        // Extends the first target row's formatting and formulas down over the
                        // whole target area before the values are written.
                        excelSheet.Range[excelSheet.Cells[startRow, 1], excelSheet.Cells[startRow, objColCount]].AutoFill(cellArea);
                    }

                    //写入数据
                    excelSheet.Range[string.Format("A{0}", startRow)].Resize[objRowCount, objColCount].Value = objData;

                    string filterFileName = GetFileName(filter);

                    // The sheet keeps this iteration's rows, and the next iteration deletes from
                    // startRow+1 to the original rowCount again.
                    excelWorkbook.SaveAs(filterFileName);
                }
            }
            catch (Exception ex)
            {
                ExceptionMsg1?.Invoke(ex.Message);
            }
            finally
            {
                if (excelWorkbook != null)
                {
                    // Changes are discarded because each split was already written by SaveAs.
                    excelWorkbook.Close(false);
                }
                excelApp.Quit();
            }
        }


        private FilterText[] GetFilterTextArr(string[][] data)
        {
            FilterText[] filterTextArr = new FilterText[0];
            switch (fieldFilterState)
            {
                case FieldFilterState.One:
                    // Anonymous types compare by field values, so Distinct removes repeated keys;
                    // column1 is 1-based, hence the -1.
                    filterTextArr = data.Select(d => new { Text1 = d[column1 - 1] }).Distinct().Select(d => new FilterText(d.Text1, null)).ToArray();
                    break;
                case FieldFilterState.Two:
                    filterTextArr = data.Select(d => new { Text2 = d[column2 - 1] }).Distinct().Select(d => new FilterText(null, d.Text2)).ToArray();
                    break;
                case FieldFilterState.Double:
                    filterTextArr = data.Select(d => new { Text1 = d[column1 - 1], Text2 = d[column2 - 1] }).Distinct().Select(d => new FilterText(d.Text1, d.Text2)).ToArray();
                    break;
            }
            return filterTextArr;
        }

        private string[][] GetFilterData(string[][] data, FilterText filterText)
        {
            // Stays null when fieldFilterState matches no case, but then GetFilterTextArr yields
            // no keys and this is never called.
            string[][] filterData = null;
            switch (fieldFilterState)
            {
                case FieldFilterState.One:
                    filterData = data.Where(d => d[column1 - 1] == filterText.T1).ToArray();
                    break;
                case FieldFilterState.Two:
                    filterData = data.Where(d => d[column2 - 1] == filterText.T2).ToArray();
                    break;
                case FieldFilterState.Double:
                    filterData = data.Where(d => d[column1 - 1] == filterText.T1 && d[column2 - 1] == filterText.T2).ToArray();
                    break;
            }
            return filterData;
        }
        private static String[][] RangeToArr2(object[,] excelRange)
        {
            int row_count = excelRange.GetLength(0);
            int col_count = excelRange.GetLength(1);
            string[][] objArr = new string[row_count][];
            for (int i = 0; i < row_count; i++)
            {
                objArr[i] = new string[col_count];
                for (int j = 0; j < col_count; j++)
                {
                    // Offsets by one because the COM array is 1-based; empty cells become null
                    // strings.
                    objArr[i][j] = excelRange[i + 1, j + 1]?.ToString();
                }
            }
            return objArr;
        }

        private static object[,] Arr2ToObject(string[][] objArr)
        {
            int rowCount = objArr.Length;
            int colCount = objArr[0].Length;
            // The width comes from the first row; all rows from RangeToArr2 have equal length, and
            // string[,] is returned as object[,] by array covariance.
            String[,] strArr = new String[rowCount, colCount];
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    strArr[i, j] = objArr[i][j];
                }
            }
            return strArr;
        }
    }
}
