namespace MinoTo
{
    /// <summary>
    /// An item of a workspace menu.
    /// </summary>
    public class URMenuItem
    {
    }
}
