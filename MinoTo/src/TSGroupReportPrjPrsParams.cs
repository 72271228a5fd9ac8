/*
 * Bundles the filters for a grouped report: date text, project, cost center and other ids, four
 * further id filters, T1 to T3, project type and status, role, user and paging values.
 */
namespace MinoTo
{
    public class TSGroupReportPrjPrsParams
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public int TSPrjId { get; set; }
        public int MaliPrjId { get; set; }
        public int CostCenterId { get; set; }
        public int VahedId { get; set; }
        public int FactorId { get; set; }
        public int EstelajiId { get; set; }
        public int EstehghaghiId { get; set; }
        public int EstehghaghRooziId { get; set; }
        public int EstehghaghiSaatId { get; set; }
        public int T1 { get; set; }
        public int T2 { get; set; }
        public int T3 { get; set; }
        public int PrjType { get; set; }
        public int PrjStatus { get; set; }
        public int RoleType { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// It mirrors PayTSDetailsParams and adds EstelajiId through EstehghaghiSaatId. Nothing
        /// here checks the paging values.
        /// </summary>
        public int RowOffset { get; set; }
        public int PageSize { get; set; }
        public string WorkspacesId { get; set; }
    }
}
