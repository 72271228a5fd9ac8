namespace MinoTo
{
    /// <summary>
    /// Chart data of a dashboard widget.
    /// </summary>
    public class LanlafenDashboardChartData
    {
    }
}
