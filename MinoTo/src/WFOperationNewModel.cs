/*
 * Carries the input for adding an operation to an activity: type, privacy, text, a referenced
 * operation id and appendix ids. The appendix ids are null until assigned.
 */
using System.Collections.Generic;

namespace MinoTo
{
    public class WFOperationNewModel
    {
        public int WorkspaceId { get; set; }
        public int ActivityId { get; set; }
        public int TypeId { get; set; }
        public bool IsPrivate { get; set; }
        public string ODesc { get; set; }
        public int RefOpId { get; set; }
        public ICollection<int> Appendices { get; set; }

    }
}
