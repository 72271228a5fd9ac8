/*
 * Holds one training course of the employee named by PrsId: course, degree, type and place texts,
 * start and end dates, a description, and Hours as a double, so fractions fit.
 */
using System;

namespace MinoTo
{
    /// <summary>
    /// One training course of an employee.
    /// </summary>
    public class PrsCourse
    {
        public int Id { get; set; }
        public int PrsId { get; set; }
        public string Course { get; set; }
        public string Degree { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string PDesc { get; set; }
        public string CourseType { get; set; }
        public double Hours { get; set; }
        public string Place { get; set; }
    }
}
