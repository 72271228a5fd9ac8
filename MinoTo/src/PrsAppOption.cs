namespace MinoTo
{
    /// <summary>
    /// A per-employee marker row of __PrsAppOption__.
    /// </summary>
    public class PrsAppOption
    {
        public int PrsId { get; set; }
        public string Name { get; set; }
        public int OpIndex { get; set; }
        public string Value { get; set; }
    }
}
