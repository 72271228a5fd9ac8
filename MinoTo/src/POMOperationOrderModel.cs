/*
 * Pairs an operation's OPName text with its integer OPId in one plain data holder, with no logic.
 */
namespace MinoTo
{
    public class POMOperationOrderModel
    {
        public string OPName { get; set; }
        public int OPId { get; set; }
    }
}
