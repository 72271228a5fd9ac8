namespace MinoTo
{
    /// <summary>
    /// One appendix row in a query answer.
    /// </summary>
    public class BinAppendicesQueryResponseModel
    {
    }
}
