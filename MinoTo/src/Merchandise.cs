namespace MinoTo
{
    /// <summary>
    /// A merchandise item.
    /// </summary>
    public class Merchandise
    {
    }
}
