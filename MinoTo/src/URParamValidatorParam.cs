/*
 * Describes one argument of a report parameter validator, keyed by report, validator and its own
 * id.
 */
namespace MinoTo
{
    public class URParamValidatorParam
    {
        public int ReportId { get; set; }
        public int ValidatorId { get; set; }
        public int Id { get; set; }

        #region Properties
        public string SysName { get; set; }
        public string SysDataType { get; set; }
        public int SysDataSize { get; set; }
        public string Name { get; set; }
        public int SearchType { get; set; }
        /// <summary>
        /// ValueSource names where the argument's value comes from, with SourceIndex and ConstValue
        /// beside it. Nothing here checks that they agree.
        /// </summary>
        public URValueSourceType ValueSource { get; set; }
        public int SourceIndex { get; set; }
        public string ConstValue { get; set; }
        #endregion

    }
}
