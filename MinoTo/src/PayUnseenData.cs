/*
 * Holds four int IsSeen markers, one for PayHokm and one for each stub kind, and each is 0 until
 * set.
 */
namespace MinoTo
{
    public class PayUnseenData
    {
        public int IsSeenPayHokm { get; set; }
        public int IsSeenPayStubMonthly { get; set; }
        public int IsSeenPayStubDaily { get; set; }
        public int IsSeenPayStubDelayed { get; set; }
    }
}
