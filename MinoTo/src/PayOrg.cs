/*
 * Holds one organisation entry with its codes, its ParentCode link and a description, with no
 * logic.
 */
namespace MinoTo
{
    public class PayOrg
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public int InsuranceCode { get; set; }
        public int TaxCode { get; set; }
        public int ParentCode { get; set; }
        public string ODesc { get; set; }
    }
}
