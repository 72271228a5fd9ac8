namespace MinoTo
{
    /// <summary>
    /// Request body naming one item by its code.
    /// </summary>
    public class PayBaseParams
    {
        public int Code { get; set; }
    }
}
