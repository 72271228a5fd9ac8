namespace MinoTo
{
    /// <summary>
    /// A drill-down node of a dashboard widget.
    /// </summary>
    public class DrillDownNode
    {
    }
}
