/*
 * Holds one task, tied to its project through TSPrjId, with its code, name and description.
 */
namespace MinoTo
{
    public class TSTask
    {
        public int Id { get; set; }
        public int TCode { get; set; }
        public int TSPrjId { get; set; }
        public string Name { get; set; }
        public string TDesc { get; set; }
        public int FPId { get; set; }
    }
}
