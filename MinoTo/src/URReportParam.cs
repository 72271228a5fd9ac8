namespace MinoTo
{
    /// <summary>
    /// Describes one report parameter: its system name and type, search type, default and generic
    /// values, lookup, layout and the value currently chosen.
    /// </summary>
    public class URReportParam
    {
        public int ReportId { get; set; }
        public int Id { get; set; }
        public string SysName { get; set; }
        public string SysDataType { get; set; }
        public int SysDataSize { get; set; }
        public string Name { get; set; }
        public URParamType SearchType { get; set; }
        /// <summary>
        /// CanGeneralize goes with GenericValue. DefValue is a separate default, and CurrentValue
        /// with CurrentValueText hold the present value and its shown text.
        /// </summary>
        public bool CanGeneralize { get; set; }
        public string GenericValue { get; set; }
        public string DefValue { get; set; }
        public bool Hidden { get; set; }
        public int LookupId { get; set; }
        public int GroupCode { get; set; }
        public int ControlType { get; set; }
        public int DisplayOrder { get; set; }
        public int ControlAdjust { get; set; }
        public int RowIndex { get; set; }
        public int ControlWidth { get; set; }
        public int RelParameterId { get; set; }
        public int ShowOnPrint { get; set; }
        public string AdditionInfo { get; set; }
        public int StartupFormOutBound { get; set; }
        /// <summary>
        /// Lookup stays null until assigned, whatever LookupId holds.
        /// </summary>
        public URParamLookup Lookup { get; set; }
        public string CurrentValue { get; set; }
        public string CurrentValueText { get; set; }
    }
}
