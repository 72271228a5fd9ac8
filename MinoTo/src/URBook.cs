namespace MinoTo
{
    /// <summary>
    /// A report book.
    /// </summary>
    public class URBook
    {
    }
}
