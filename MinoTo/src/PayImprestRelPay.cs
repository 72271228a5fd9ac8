/*
 * Links an ImprestId to a PayId with a RelType and an FPId, and holds only ids.
 */
namespace MinoTo
{
    public class PayImprestRelPay
    {
        public int ImprestId { get; set; }
        public int PayId { get; set; }
        public int RelType { get; set; }
        public int FPId { get; set; }
    }
}
