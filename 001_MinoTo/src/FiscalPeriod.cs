namespace MinoTo
{
    /// <summary>
    /// A fiscal period of a workspace.
    /// </summary>
    public class FiscalPeriod
    {
    }
}
