namespace MinoTo
{
    /// <summary>
    /// The value of a financial-ratio formula.
    /// </summary>
    public class FRFormulaValue
    {
    }
}
