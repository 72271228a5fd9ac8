namespace MinoTo
{
    /// <summary>
    /// A financial-ratio formula.
    /// </summary>
    public class FRFormula
    {
    }
}
