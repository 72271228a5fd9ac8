namespace MinoTo
{
    /// <summary>
    /// One page of report rows, each row an array of cell texts.
    /// </summary>
    public class PaginatedStringArrayData
    {
        public string[][] Data { get; set; }
    }
}
