/*
 * Names one right of a report by its position RightPos within that report.
 */
namespace MinoTo
{
    public class URRightName
    {
        #region Properties
        public int ReportId { get; set; }
        public int RightPos { get; set; }
        public string Name { get; set; }
        #endregion

    }
}
