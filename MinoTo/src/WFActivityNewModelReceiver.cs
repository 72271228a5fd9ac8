/*
 * Pairs a receiving user id with a receive type number.
 */
namespace MinoTo
{
    public class WFActivityNewModelReceiver
    {
        public int UserId { get; set; }
        public int RcvType { get; set; }
    }
}
