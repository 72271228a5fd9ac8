/*
 * Pairs a stub Code with a BackPay flag that defaults to false.
 */
namespace MinoTo
{
    public class PayStubParams
    {
        public int Code { get; set; }
        public bool BackPay { get; set; }
    }
}
