/*
 * Carries the input for a new activity: workspace, type, subject, content, priority and reference
 * as plain ints, a Secret flag, and a Draft flag with DraftId.
 */
using System.Collections.Generic;

namespace MinoTo
{
    public class WFActivityNewModel
    {
        public int DraftId { get; set; }
        public int WorkspaceId { get; set; }
        public int TypeId { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public int Priority { get; set; }
        public int RefId { get; set; }
        public int RefType { get; set; }
        public bool Secret { get; set; }
        public bool Draft { get; set; }
        /// <summary>
        /// Receivers, Appendices and AttachedForms are null until assigned, not empty. Appendices
        /// holds ids only.
        /// </summary>
        public ICollection<WFActivityNewModelReceiver> Receivers { get; set; }
        public ICollection<int> Appendices { get; set; }
        public ICollection<WFAttachment> AttachedForms { get; set; }
    }
}
