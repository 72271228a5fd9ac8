/*
 * Holds one activity, tied to its task through TSTaskId and to its project through TSPrjId.
 */
namespace MinoTo
{
    public class TSActivity
    {
        public int Id { get; set; }
        public int ACode { get; set; }
        public int TSTaskId { get; set; }
        public string Name { get; set; }
        public string ADesc { get; set; }
        public int FPId { get; set; }
        public int TSPrjId { get; set; }
    }
}
