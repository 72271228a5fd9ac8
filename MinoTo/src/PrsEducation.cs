/*
 * Holds one degree of the employee named by PrsId, with department, college and location texts,
 * start and end dates and a note in EduDesc. Id identifies the row itself.
 */
using System;

namespace MinoTo
{
    /// <summary>
    /// One degree of an employee.
    /// </summary>
    public class PrsEducation
    {
        public int Id { get; set; }
        public int PrsId { get; set; }
        public string Degree { get; set; }
        public string Department { get; set; }
        public string CollegeName { get; set; }
        public string Location { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string EduDesc { get; set; }
    }
}
