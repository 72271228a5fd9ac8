namespace MinoTo
{
    /// <summary>
    /// Parameters of a report-data request.
    /// </summary>
    public class DataRetrievalParams
    {
        public int WorkspaceId { get; set; }
        public int ReportId { get; set; }
        public int FpId { get; set; }
    }
}
