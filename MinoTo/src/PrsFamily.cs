/*
 * Holds one family member of the employee named by PrsId. Name, Family, relation, sex, education,
 * Shenasnameh and NationalCod are texts, the birth date is a DateTime, and Takafol and Aoulad are
 * integers.
 */
using System;

namespace MinoTo
{
    /// <summary>
    /// One family member of an employee.
    /// </summary>
    public class PrsFamily
    {
        public int Id { get; set; }
        public int PrsId { get; set; }
        public string Name { get; set; }
        public string Family { get; set; }
        public string Relation { get; set; }
        public string Sex { get; set; }
        public string Education { get; set; }
        public int Takafol { get; set; }
        public int Aoulad { get; set; }
        public DateTime BirthDate { get; set; }
        public string FDesc { get; set; }
        public string Shenasnameh { get; set; }
        public string NationalCod { get; set; }
    }
}
