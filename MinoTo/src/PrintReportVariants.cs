namespace MinoTo
{
    /// <summary>
    /// A print variant of a report.
    /// </summary>
    public class PrintReportVariants
    {
    }
}
