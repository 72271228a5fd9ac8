/*
 * Describes an operation type: its name, whether a description is required, its default order,
 * default hidden state and user default flag.
 */
namespace MinoTo
{
    public class WFOperationType
    {
        #region Properties
        public int Id { get; set; }
        public string Name { get; set; }
        public bool DescIsReq { get; set; }
        public string ODesc { get; set; }
        public int DefOrder { get; set; }
        public bool DefHidden { get; set; }
        public bool UserDefault { get; set; }
        #endregion
    }
}
