/*
 * Holds one workflow activity: its number, sender, receivers, type, subject, content, reference,
 * priority and state flags, plus its work item, first-level operations, attached forms and
 * appendixes. Date and time are kept as separate DateTime pairs, ADate with ATime and CDate with
 * CTime. PriorityString is the only computed member.
 */
using System;

namespace MinoTo
{
    public class WFActivity
    {
        #region Properties
        public int Id { get; set; }
        public int ANo { get; set; }
        public DateTime ADate { get; set; }
        public DateTime ATime { get; set; }
        public int FromId { get; set; }
        public string FromName { get; set; }
        public int SenderId { get; set; }
        public string SenderName { get; set; }
        /// <summary>
        /// Receivers, CCReceivers and BCCReceivers are each a single string, not a list of users.
        /// </summary>
        public string Receivers { get; set; }
        public string CCReceivers { get; set; }
        public string BCCReceivers { get; set; }
        public int TypeId { get; set; }
        public WFActivityType ActivityType { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public int RefId { get; set; }
        public ActivityRefType RefType { get; set; }
        public ActivityPriority Priority { get; set; }
        public string PriorityString
        {
            get
            {
                // Low and Normal each map to their own fixed label. Every other value, including
                // any undefined number cast to the enum, falls to the default label.
                switch (Priority)
                {
                    case ActivityPriority.Low: return "پایین";
                    case ActivityPriority.Normal: return "عادی";
                    default: return "بالا";
                }
            }
        }

        public bool Secret { get; set; }
        public bool Published { get; set; }
        public bool Archived { get; set; }
        public bool IsNewlyOperatedOn { get; set; }
        public int SeqNumber { get; set; }
        public DateTime CDate { get; set; }
        public DateTime CTime { get; set; }
        public bool ReadOnly { get; set; }
        #endregion
        #region ReadOnlyProps
        /// <summary>
        /// These related objects and arrays stay null until assigned.
        /// </summary>
        public WFWorkItem WFWorkItem { get; set; }
        public WFOperation[] FirstLevelOperations { get; set; }
        public WFAttachment[] AttachedForms { get; set; }
        public BinAppendicesQueryResponseModel[] Appendixes { get; set; }
        #endregion
    }
}
