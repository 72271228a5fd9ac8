namespace MinoTo
{
    /// <summary>
    /// A stock room.
    /// </summary>
    public class StockRoom
    {
    }
}
