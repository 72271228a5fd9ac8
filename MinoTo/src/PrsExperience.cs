/*
 * Holds one past job of the employee named by PrsId: its start and end dates, the place in
 * JobLocName, the last post held, and a note in ExpDesc.
 */
using System;

namespace MinoTo
{
    /// <summary>
    /// One past job of an employee.
    /// </summary>
    public class PrsExperience
    {
        public int Id { get; set; }
        public int PrsId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string JobLocName { get; set; }
        public string LastPost { get; set; }
        public string ExpDesc { get; set; }
    }
}
