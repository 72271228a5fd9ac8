/*
 * Bundles project, task, activity, cost center, org and factor arrays. The items link to each
 * other only through their id fields.
 */
namespace MinoTo
{
    public class TSApplyFormData
    {
        public TSProject[] Projects { get; set; }
        public TSTask[] Tasks { get; set; }
        public TSActivity[] Activities { get; set; }
        public CostCenter[] CostCenters { get; set; }
        public PayOrg[] Orgs { get; set; }
        public PayFactor[] Factors { get; set; }
    }
}
