/*
 * Pairs a work item of an activity in a workspace with a FolderId.
 */
namespace MinoTo
{
    public class WFSetWorkItemFolder
    {
        public int WorkspaceId { get; set; }
        public int ActivityId { get; set; }
        public int WorkItemId { get; set; }
        public int FolderId { get; set; }
    }
}
