/*
 * Carries one Confirm flag and one shared Descs text for a whole list of timesheet ids.
 */
using System.Collections.Generic;

namespace MinoTo
{
    public class TSConfirmParams
    {
        public bool Confirm { get; set; }
        public int RoleType { get; set; }
        public List<int> TimeSheetIds { get; set; }
        public string Descs { get; set; }
        public string WorkspacesId { get; set; }
    }
}
