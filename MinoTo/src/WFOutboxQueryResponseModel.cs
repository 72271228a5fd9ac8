/*
 * Holds one row of an outbox listing. Like the inbox row, it carries type, priority and reference
 * type as display strings, but it has no sender, folder or new-item flags.
 */
using System;

namespace MinoTo
{
    public class WFOutboxQueryResponseModel
    {
        public int ANo { get; set; }
        public string Subject { get; set; }
        public string Receivers { get; set; }
        public DateTime ADate { get; set; }
        public DateTime ATime { get; set; }
        public string ActivityType { get; set; }
        public bool IsSecret { get; set; }
        public string Priority { get; set; }
        public string RefType { get; set; }
        public bool IsNewlyOperatedOn { get; set; }
        public string CCReceivers { get; set; }
        public int Id { get; set; }
        public string OpType { get; set; }
    }
}
