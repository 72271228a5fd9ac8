namespace MinoTo
{
    /// <summary>
    /// A report command.
    /// </summary>
    public class URCommand
    {
    }
}
