/*
 * Bundles filter and paging values for a details query. The start and end dates are passed as
 * strings, and nothing here parses them.
 */
namespace MinoTo
{
    public class PayTSDetailsParams
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public int TSPrjId { get; set; }
        public int MaliPrjId { get; set; }
        public int CostCenterId { get; set; }
        public int VahedId { get; set; }
        public int FactorId { get; set; }
        public int T1 { get; set; }
        public int T2 { get; set; }
        public int T3 { get; set; }
        public int PrjType { get; set; }
        public int PrjStatus { get; set; }
        public int RoleType { get; set; }
        public int UserId { get; set; }
        public int RowOffset { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// A string here, unlike the int CurrentWorkspaceId on the login response, and it is null
        /// if left unset.
        /// </summary>
        public string WorkspacesId { get; set; }
    }
}
