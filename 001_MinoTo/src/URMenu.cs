namespace MinoTo
{
    /// <summary>
    /// A menu of a workspace.
    /// </summary>
    public class URMenu
    {
    }
}
