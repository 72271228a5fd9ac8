/*
 * Describes one print layout of a report, with a DefaultRep marker and its parameters in Params,
 * which is null until assigned.
 */
namespace MinoTo
{
    public class URPrintReport
    {
        #region Properties
        public int ReportId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public int DefaultRep { get; set; }
        #endregion

        #region ReadOnlyProps
        public URPrintReportParam[] Params { get; set; }
        #endregion

    }
}
