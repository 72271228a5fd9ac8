/*
 * Describes a searchable source table by its id and display field names, whether each needs
 * quoting, FPFieldName, an extra condition and two usual parameter names. The class only holds
 * these strings and builds nothing from them.
 */
namespace MinoTo
{
    public class URSearchType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int DbScope { get; set; }
        public string SrcTable { get; set; }
        public string IDFieldName { get; set; }
        public bool IDNeedsQuote { get; set; }
        public string DisplayFieldName { get; set; }
        public bool DispNeedsQuote { get; set; }
        public string FPFieldName { get; set; }
        public string ExtraCondition { get; set; }
        public string UsualParamName1 { get; set; }
        public string UsualParamName2 { get; set; }

    }
}
