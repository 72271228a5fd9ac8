/*
 * Names an activity in a workspace together with an Archive flag value.
 */
namespace MinoTo
{
    public class WFArchiveActivityModel
    {
        public int WorkspaceId { get; set; }
        public int ActivityId { get; set; }
        public bool Archive { get; set; }
    }
}
