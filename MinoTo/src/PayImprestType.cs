/*
 * Defines one imprest type with its name, its amount limits, its recharge and close limits, a
 * UseRemAmount flag and a description, all as plain settable properties.
 */
namespace MinoTo
{
    public class PayImprestType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double AmountLimit { get; set; }
        public double ArticleAmountLimit { get; set; }
        public int RechargeDateLimit { get; set; }
        public double RechargeRatioLimit { get; set; }
        public int PayType { get; set; }
        public int CloseDateLimit { get; set; }
        public bool UseRemAmount { get; set; }
        public string PDesc { get; set; }
    }
}
