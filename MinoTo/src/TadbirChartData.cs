namespace MinoTo
{
    /// <summary>
    /// Chart data of a report.
    /// </summary>
    public class TadbirChartData
    {
    }
}
