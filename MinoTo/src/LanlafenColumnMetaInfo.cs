namespace MinoTo
{
    /// <summary>
    /// Name and SQL type of one report column.
    /// </summary>
    public class LanlafenColumnMetaInfo
    {
        public string Name { get; set; }
        public string SqlDataType { get; set; }
    }
}
