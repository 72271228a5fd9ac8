/*
 * Writes chart series or stored report data into a single right-to-left worksheet, saved as an
 * .xlsx file under a folder the caller gives. It also reads chosen columns of an uploaded workbook
 * back into rows for the data layer. The export methods return the saved path and the import
 * returns success; failures are caught and reported through the exceptionStr out parameter with a
 * null or false result. Report export and import both go through the injected data access layer,
 * and all three public methods turn 1-based column numbers into letters with GetExcelColumnName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ClosedXML.Excel;
using MinoTo;

namespace BaseServices
{
    public class ExcelProcessor : IExcelProcessor
    {
        #region Variables

        /// <summary>
        /// Supplies report metadata and rows for export, and receives the rows built by the import.
        /// </summary>
        private IWSDataAccessLayer _wsDataAccessLayer;
        #endregion Variables

        #region Constructor
        public ExcelProcessor(IWSDataAccessLayer wsDataAccessLayer)
        {
            _wsDataAccessLayer = wsDataAccessLayer;
        }
        #endregion Constructor

        #region Export Excel
        /// <summary>
        /// Writes labels down column A and one series per column from B, with headers in row 1 and
        /// values from row 2. For two labels and series X and Y, A2:A3 hold the labels, B1 is X and
        /// C1 is Y.
        /// </summary>
        public string ChartToExcel(string outputPath, string[] horizontalLabels, ChartSeries[] series, out string exceptionStr)
        {
            exceptionStr = "";

            try
            {
                using var workbook = new XLWorkbook() { RightToLeft = true };
                var ws = workbook.Worksheets.Add("Sheet1");

                int r = 2;

                foreach (var item in horizontalLabels) { ws.Cell($"A{r}").Value = item; r++; }

                int c = 2;
                foreach(var seriesItem in series)
                {
                    var columnName = GetExcelColumnName(c);

                    ws.Cell($"{columnName}1").Value = seriesItem.Label;

                    r = 2;
                    foreach (var item in seriesItem.Data)
                    {
                        ws.Cell($"{columnName}{r}").Value = item;
                        ws.Cell($"{columnName}{r}").Style.NumberFormat.Format = "#,##0";
                        ws.Cell($"{columnName}{r}").DataType = XLDataType.Number;

                        r++;
                    }

                    c++;

                }

                ws.Columns().AdjustToContents();

                // The name is only a random number seeded from the current millisecond, so it may
                // match an existing file. That file is deleted first, and only if deletion fails
                // are up to 1000 more names tried before giving up.
                Random random = new(DateTime.Now.Millisecond);

                var filePath = Path.Combine(outputPath, $"{random.Next()}.xlsx");
                if (File.Exists(filePath))
                {
                    try { File.Delete(filePath); }
                    catch
                    {
                        filePath = Path.Combine(outputPath, $"{random.Next()}.xlsx");
                        int tries = 0;
                        while (File.Exists(filePath) && tries < 1000)
                        {
                            filePath = Path.Combine(outputPath, $"{random.Next()}.xlsx");
                            tries++;
                        }
                        if (File.Exists(filePath))
                        {
                            exceptionStr = "File name determination error!";
                            return null;
                        }
                    }
                }

                workbook.SaveAs(filePath);

                return filePath;
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();

                return null;
            }
        }

        /// <summary>
        /// Exports one report for one user. Metadata and data are both fetched first, and a null
        /// from either returns null, leaving that call's errors and exception text in the out
        /// parameters.
        /// </summary>
        public string ExportToExcel(string outputPath, DataRetrievalParams dataRetrievalParams, int userId, out string[] validationErrors, out string exceptionStr)
        {
            // The zero and the empty dictionary are fixed here; only workspace, report, FpId and
            // user come from the caller.
            var report = _wsDataAccessLayer.GetAllUserReportInfo(
                dataRetrievalParams.WorkspaceId,
                dataRetrievalParams.ReportId,
                0,
                dataRetrievalParams.FpId,
                userId,
                new Dictionary<string, string>(),
                out exceptionStr);
            if (report == null)
            {
                validationErrors = null;

                return null;
            }

            var data = _wsDataAccessLayer.GetReportData(dataRetrievalParams, userId, out validationErrors, out exceptionStr);
            if (data == null)
                return null;

            try
            {
                using var workbook = new XLWorkbook() { RightToLeft = true };
                var ws = workbook.Worksheets.Add("Sheet1");
                // Column 0 is never written, and the hidden field count is subtracted from the
                // total. With 5 columns and 1 hidden, columnsCount is 4 and report columns 1 to 3
                // land in sheet columns A to C.
                var columnsCount = report.Columns.Length - report.ReportInfo.HiddenFieldCount;
                var cells = new List<string>();
                var floats = new List<bool>();
                var ints = new List<bool>();
                // cells, floats and ints share index c - 1, caching each written column's letter
                // and whether it is a float or a short/int column.
                for (int c = 1; c < columnsCount; c++)
                {
                    cells.Add(GetExcelColumnName(c));
                    ws.Cell(cells[c - 1] + "1").Value = report.Columns[c].Name;
                    floats.Add(report.Columns[c].SqlDataType == "float");
                    ints.Add(report.Columns[c].SqlDataType == "short" || report.Columns[c].SqlDataType == "int");
                }
                ws.SheetView.Freeze(1, columnsCount);
                // The last header letter is cells[columnsCount - 2]; with fewer than two counted
                // columns the list is too short and the exception ends in the catch.
                var headerRange = ws.Range("A1:" + cells[columnsCount - 2] + "1");
                headerRange.Style.Font.SetBold().Fill.SetBackgroundColor(XLColor.LightGreen).Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);

                for (int r = 0; r < data.Data.Length; r++)
                {
                    for (int c = 1; c < columnsCount; c++)
                    {
                        // Data row r goes to sheet row r + 2, below the header.
                        var cell = cells[c - 1] + (r + 2).ToString();

                        ws.Cell(cell).Style.Alignment.WrapText = true;
                        if (floats[c - 1])
                        {
                            // Commas are stripped first, so values that already carry thousands
                            // separators are written as plain digits.
                            ws.Cell(cell).Value = data.Data[r][c].Replace(",", "");
                            ws.Cell(cell).Style.NumberFormat.Format = "#,##0";
                            ws.Cell(cell).DataType = XLDataType.Number;
                        }
                        else if (ints[c - 1])
                        {
                            ws.Cell(cell).Value = data.Data[r][c];
                            ws.Cell(cell).DataType = XLDataType.Number;
                        }
                        else
                        {
                            // Other columns get a leading apostrophe and the Text type rather than
                            // being left to number or date detection.
                            ws.Cell(cell).Value = "'" + data.Data[r][c];
                            ws.Cell(cell).DataType = XLDataType.Text;
                        }
                    }

                }
                // Column widths follow the contents but stay between 10 and 60.
                ws.Columns().AdjustToContents(10, 60);

                // Named by report and user, so a rerun by the same user replaces the earlier file.
                // Characters that a file name can't hold, path separators among them, become '_'.
                var reportName = string.Join("_", report.ReportInfo.Name.Split(Path.GetInvalidFileNameChars()));
                var filePath = Path.Combine(outputPath, $"{reportName}-{userId}.xlsx");
                if (File.Exists(filePath))
                {
                    try { File.Delete(filePath); }
                    catch
                    {
                        // Reached only when the old file can't be deleted: a random suffix is
                        // added and up to 1000 more names are tried.
                        Random random = new(DateTime.Now.Millisecond);
                        filePath = Path.Combine(outputPath, $"{reportName}-{userId}-{random.Next()}.xlsx");
                        int tries = 0;
                        while (File.Exists(filePath) && tries < 1000)
                        {
                            filePath = Path.Combine(outputPath, $"{reportName}-{userId}-{random.Next()}.xlsx");
                            tries++;
                        }
                        if (File.Exists(filePath))
                        {
                            exceptionStr = "File name determination error!";
                            return null;
                        }
                    }
                }

                workbook.SaveAs(filePath);

                return filePath;
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();

                return null;
            }
        }
        #endregion Export Excel

        #region Import Excel
        /// <summary>
        /// Reads the first worksheet, takes the given column letters from each row after skipRows,
        /// and passes the rows to ImportData along with rebuildTempTable.
        /// </summary>
        public bool ImportFromExcel(int workspaceId, int userId, int reportId, int commandId, string[] excelColumns, int skipRows, int rowLimit, bool rebuildTempTable, string fileName, out string exceptionStr)
        {
            exceptionStr = "";

            try
            {
                // An empty column list fails at cols[0] and is reported through the catch.
                var cols = new List<string>(excelColumns);
                // Sorting by length and then ordinally puts letters in the order
                // GetExcelColumnName produces them (A to Z, then AA, AB and so on), so one forward
                // scan over column numbers can find every letter.
                cols.Sort((x, y) => x.Length != y.Length ? x.Length.CompareTo(y.Length) : string.CompareOrdinal(x, y));

                var colLocations = new Dictionary<string, int>();

                var colIndex = 0;
                // Find excel's cols indices
                for (int excelColumnIndex = 1; excelColumnIndex <= XLHelper.MaxColumnNumber; excelColumnIndex++)
                {
                    var excelColumnTitle = GetExcelColumnName(excelColumnIndex);

                    // Only the next letter in sorted order is compared. A letter that never
                    // matches, such as a lowercase one, lets the scan run to the last column and
                    // later fails the colLocations lookup, ending in the catch.
                    if (excelColumnTitle == cols[colIndex])
                    {
                        colLocations.Add(excelColumnTitle, excelColumnIndex);
                        if (colLocations.Count == cols.Count)
                            break;

                        colIndex++;
                        if (colIndex == cols.Count)
                            break;
                        bool extra = false;
                        // Duplicate letters are skipped after their first match, so Add never sees
                        // the same key twice.
                        while (cols[colIndex] == excelColumnTitle)
                        {
                            colIndex++;
                            if (colIndex == cols.Count)
                            { extra = true; break; }
                        }
                        if (extra)
                            break;
                    }
                }


                using var workBook = new XLWorkbook(fileName);
                var worksheet = workBook.Worksheets.ToArray()[0];


                var excelData = new List<string[]>();
                // Here we extract data from desired cells
                var rows = (rowLimit == 0) ?
                            worksheet.Rows().ToArray() :
                            worksheet.Rows(1, rowLimit + skipRows).ToArray();
                // The array is 0-based, so starting at skipRows passes over exactly skipRows rows.
                for (int r = skipRows; r < rows.Count(); r++) // r is row index
                {
                    var rowData = new List<string>();
                    // Values follow the caller's excelColumns order, not the sorted one.
                    foreach (var col in excelColumns)
                        rowData.Add(
                            rows[r]
                            .Cell(colLocations[col])
                            .Value
                            .ToString()
                            );
                    // Each row ends with a 1-based sequence number and the user ID; with skipRows
                    // 2, array index 2 becomes row 1.
                    rowData.Add((r - skipRows + 1).ToString());
                    rowData.Add(userId.ToString());
                    excelData.Add(rowData.ToArray());
                }
                workBook.Dispose();

                return _wsDataAccessLayer.ImportData(
                    workspaceId,
                    userId,
                    reportId,
                    commandId,
                    excelData.ToArray(),
                    rebuildTempTable,
                    out exceptionStr);
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();

                return false;
            }
        }
        #endregion Import Excel

        #region Excel Tools
        /// <summary>
        /// Converts a 1-based column number to letters in bijective base 26. For 28, mod is 1,
        /// giving 'B', and dividend becomes 1; then mod 0 gives 'A', so the result is "AB". Zero or
        /// less returns an empty string.
        /// </summary>
        private string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;
            int mod;

            while (dividend > 0)
            {
                mod = (dividend - 1) % 26;
                columnName = (char)('A' + mod) + columnName;
                dividend = (dividend - mod) / 26;
            }

            return columnName;
        }
        #endregion Excel Tools
    }
}
