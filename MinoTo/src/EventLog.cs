/*
 * Holds one event-log row: the user, workspace, subsystem, form and object (ObjId and ObjNo) it
 * concerns, the event kind, a description, the date and time as two DateTime values, and one long
 * and one double value.
 */
using System;

namespace MinoTo
{
    /// <summary>
    /// One row of the event log.
    /// </summary>
    public class EventLog
    {
        public int UserId { get; set; }
        public int WSId { get; set; }
        public int SubSystem { get; set; }
        public int FormId { get; set; }
        public int ObjId { get; set; }
        public string ObjNo { get; set; }
        public LanlafenEventLogType EventId { get; set; }
        public string EDesc { get; set; }
        public DateTime EventDate { get; set; }
        public DateTime EventTime { get; set; }
        public long LVal { get; set; }
        public double DVal { get; set; }
    }
}
