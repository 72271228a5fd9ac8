namespace MinoTo
{
    /// <summary>
    /// Accounting chart data of a dashboard widget.
    /// </summary>
    public class LanlafenAccDashboardChartData
    {
    }
}
