/*
 * Holds one validator attached to a report's parameters: the function to run, its execution order,
 * a breaker flag and the point at which it is called.
 */
namespace MinoTo
{
    public class URParamValidator
    {
        public int ReportId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string FuncName { get; set; }
        public int ExOrder { get; set; }
        public bool VBreaker { get; set; }
        public string PDesc { get; set; }
        public ParamValidatorCallPoint CallPoint { get; set; }

    }
}
