/*
 * Holds one order row's numbers and names together with its LineId, BOMId and MethodId links, as
 * plain settable properties with no logic.
 */
namespace MinoTo
{
    public class POMOrderModel
    {
        public int POrderNo { get; set; }
        public string POName { get; set; }
        public string MerchCode { get; set; }
        public string Name { get; set; }
        public int LineId { get; set; }
        public int BOMId { get; set; }
        public int Id { get; set; }
        public int MethodId { get; set; }
    }
}
