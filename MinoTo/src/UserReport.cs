/*
 * Bundles one report's settings in ReportInfo with arrays of parameters, columns, commands, column
 * stats and print layouts. Each stays null until assigned.
 */
namespace MinoTo
{
    public class UserReport
    {
        #region ReadOnlyProps
        public URReport ReportInfo { get; set; }
        public URReportParam[] Parameters { get; set; }
        public LanlafenColumnMetaInfo[] Columns { get; set; }
        public URCommand[] Commands { get; set; }
        public URColumnStatControl[] ColumnStats { get; set; }
        public URPrintReport[] PrintReports { get; set; }

        #endregion

    }
}
