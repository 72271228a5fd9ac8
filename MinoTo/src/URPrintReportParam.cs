/*
 * Holds one parameter of a print layout, tied to both the report and the print layout. Here
 * ValueSource is a plain int, with SourceIndex and ConstValue beside it.
 */
namespace MinoTo
{
    public class URPrintReportParam
    {
        public int ReportId { get; set; }
        public int PrintReportId { get; set; }
        public int Id { get; set; }
        public string Caption { get; set; }
        public string PType { get; set; }
        public int SearchType { get; set; }
        public int ValueSource { get; set; }
        public int SourceIndex { get; set; }
        public string ConstValue { get; set; }

    }
}
