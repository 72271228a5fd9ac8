namespace MinoTo
{
    /// <summary>
    /// A cabinet of a stock room.
    /// </summary>
    public class Cabinet
    {
    }
}
