/*
 * Holds three unread counts: inbox work items, inbox operations and outbox operations.
 */
namespace MinoTo
{
    public class WFNotificationStats
    {
        #region ReadOnlyProps
        public int UnreadInboxWorks { get; set; }
        public int UnreadInboxOperations { get; set; }
        public int UnreadOutboxOperations { get; set; }
        #endregion
    }
}
