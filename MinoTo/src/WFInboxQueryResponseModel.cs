/*
 * Holds one row of an inbox listing. Activity type, receive type, priority, reference type and
 * operation type arrive as display strings rather than enums or ids. IsNew and IsNewlyOperatedOn
 * are separate flags, and FolderName gives the folder as text.
 */
using System;

namespace MinoTo
{
    public class WFInboxQueryResponseModel
    {
        public int ANo { get; set; }
        public string Subject { get; set; }
        public string SenderName { get; set; }
        public DateTime ADate { get; set; }
        public DateTime ATime { get; set; }
        public string ActivityType { get; set; }
        public bool IsSecret { get; set; }
        public string RcvType { get; set; }
        public string Priority { get; set; }
        public string Receiver { get; set; }
        public string RefType { get; set; }
        public bool IsNew { get; set; }
        public bool IsNewlyOperatedOn { get; set; }
        public string FolderName { get; set; }
        public int Id { get; set; }
        public string CCReceivers { get; set; }
        public string Receivers { get; set; }
        public string OpType { get; set; }
    }
}
