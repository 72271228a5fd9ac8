namespace MinoTo
{
    /// <summary>
    /// Parameters of a search-type lookup.
    /// </summary>
    public class SearchTypeDataRetrievalParams
    {
    }
}
