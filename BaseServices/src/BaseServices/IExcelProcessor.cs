/*
 * Declares export of report data and chart series to Excel files, and import of Excel columns
 * through a report command. Each reports failure through exceptionStr.
 */
using MinoTo;

namespace BaseServices
{
    public interface IExcelProcessor
    {
        string ExportToExcel(string outputPath, DataRetrievalParams dataRetrievalParams, int userId, out string[] validationErrors, out string exceptionStr);
        bool ImportFromExcel(int workspaceId, int userId, int reportId, int commandId, string[] excelColumns, int skipRows, int rowLimit, bool rebuildTempTable, string fileName,
            out string exceptionStr);
        string ChartToExcel(string outputPath, string[] horizontalLabels, ChartSeries[] series, out string exceptionStr);
    }
}
