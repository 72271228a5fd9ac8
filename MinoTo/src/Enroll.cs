namespace MinoTo
{
    /// <summary>
    /// A user or group of __Enroll__.
    /// </summary>
    public class Enroll
    {
        public int ugId { get; set; }
        public string ugName { get; set; }
        public string Password1 { get; set; }
        public int ugFlag { get; set; }
        public string Description { get; set; }
    }
}
