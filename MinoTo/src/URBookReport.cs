namespace MinoTo
{
    /// <summary>
    /// A report of a report book.
    /// </summary>
    public class URBookReport
    {
    }
}
