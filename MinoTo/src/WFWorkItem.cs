/*
 * Describes one receiver's copy of an activity: the user or group that received it, how it was
 * received, its status, its folder and the last operation visited.
 */
namespace MinoTo
{
    public class WFWorkItem
    {
        #region Properties
        public int ActivityId { get; set; }
        public int Id { get; set; }
        public int ReceiverId { get; set; }
        public string ReceiverName { get; set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public ActivityRcvType RcvType { get; set; }
        public WFWorkItemStatus Status { get; set; }
        public int OpStatus { get; set; }
        public bool HasSeenLastOperation { get; set; }
        /// <summary>
        /// FolderId and Folder are kept separately, and Folder stays null until assigned.
        /// </summary>
        public int FolderId { get; set; }
        public WFFolder Folder { get; set; }
        public int LastVisitedOperationId { get; set; }
        #endregion
    }
}
