/*
 * Bundles a timesheet query's from and to text, its project, task and activity ids, the three
 * Taeed values and paging values, with no parsing or checks.
 */
using System.Linq;

namespace MinoTo
{
    public class PayTSTimeSheetParams
    {
        public string from { get; set; }
        public string to { get; set; }
        public int TSPrjId { get; set; }
        public int TSTaskId { get; set; }
        public int TSActivityId { get; set; }
        public int Taeed1 { get; set; }
        public int Taeed2 { get; set; }
        public int Taeed3 { get; set; }
        public int RowOffset { get; set; }
        public int PageSize { get; set; }
        public string WorkspacesId { get; set; }
    }
}
