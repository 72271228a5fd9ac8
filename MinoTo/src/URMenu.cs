namespace MinoTo
{
    /// <summary>
    /// A menu of a workspace.
    /// </summary>
    public class URMenu
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
