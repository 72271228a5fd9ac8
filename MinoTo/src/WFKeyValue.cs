/*
 * Holds one key and value record of a store, with a ParentId link and the value kept as a string.
 */
namespace MinoTo
{
    public class WFKeyValue
    {
        #region Properties
        public int StoreId { get; set; }
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string KeyName { get; set; }
        public string RecordValue { get; set; }
        #endregion
    }
}
