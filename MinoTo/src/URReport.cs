/*
 * Holds the stored settings of one user report: its procedure, grouping, print type, paging,
 * column text, form links, title, help path and display flags. UserReport carries it as ReportInfo
 * and keeps the parameters, columns and commands in arrays of its own, so this class holds none of
 * them.
 */
namespace MinoTo
{
    public class URReport
    {
        #region Properties
        public int Id { get; set; }
        public string Name { get; set; }
        public string ProcName { get; set; }
        public int GroupId { get; set; }
        public int SysId { get; set; }
        public int HiddenFieldCount { get; set; }
        public URPrintType PrintType { get; set; }
        public string ReportName { get; set; }
        public int CRSReportId { get; set; }
        /// <summary>
        /// The four unique column indexes are separate properties, and each defaults to 0 until
        /// set.
        /// </summary>
        public int UniqueColIndex { get; set; }
        public int UniqueColIndex2 { get; set; }
        public int UniqueColIndex3 { get; set; }
        public int UniqueColIndex4 { get; set; }
        public int PageSize { get; set; }
        public string Columns { get; set; }
        /// <summary>
        /// DirectlyAccessible, Modal and CalcButton are ints, not bools, so callers test them
        /// against numbers.
        /// </summary>
        public int DirectlyAccessible { get; set; }
        public int DblClickCommandIndex { get; set; }
        public int Modal { get; set; }
        public int CalcButton { get; set; }
        public string PDesc { get; set; }
        public int DbId { get; set; }
        public int FormId { get; set; }
        public int SubFormId { get; set; }
        public string SysTag { get; set; }
        public int ParentReportId { get; set; }
        public string Title { get; set; }
        public string HelpPath { get; set; }
        public int FirstColStatus { get; set; }
        #endregion
    }
}
