/*
 * Describes one operation on an activity: its type, author, target user, privacy flag, date, time
 * and text. Replies holds nested WFOperation objects, so the data can form a reply tree, and
 * RefOpId is a separate id link.
 */
using System;

namespace MinoTo
{
    public class WFOperation
    {
        #region Properties
        public int ActivityId { get; set; }
        public int Id { get; set; }
        public int RefOpId { get; set; }
        public int TypeId { get; set; }
        public WFOperationType OperationType { get; set; }
        public int FromId { get; set; }
        public string FromName { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public bool IsPrivate { get; set; }
        public DateTime ODate { get; set; }
        public DateTime OTime { get; set; }
        public string ODesc { get; set; }
        public bool IsNew { get; set; }
        /// <summary>
        /// Replies and Appendixes are null until assigned.
        /// </summary>
        public WFOperation[] Replies { get; set; }
        public BinAppendicesQueryResponseModel[] Appendixes { get; set; }
        public int SeqNumber { get; set; }
        #endregion
    }
}
