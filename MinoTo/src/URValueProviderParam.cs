/*
 * Holds one argument of a parameter value provider, keyed by report, parameter and its own id.
 * ValueSource names where the value comes from, alongside SourceIndex and ConstValue, and nothing
 * here checks them.
 */
namespace MinoTo
{
    public class URValueProviderParam
    {
        #region Properties
        public int ReportId { get; set; }
        public int ParamId { get; set; }
        public int Id { get; set; }
        public string SysName { get; set; }
        public string SysDataType { get; set; }
        public int SysDataSize { get; set; }
        public string Name { get; set; }
        public int SearchType { get; set; }
        public URValueSourceType ValueSource { get; set; }
        public int SourceIndex { get; set; }
        public string ConstValue { get; set; }
        #endregion

    }
}
