namespace MinoTo
{
    /// <summary>
    /// A report column statistic.
    /// </summary>
    public class URColumnStatControl
    {
    }
}
