/*
 * Holds one project's codes, names, dates, int state values, two text fields and two double
 * amounts, with no logic.
 */
using System;

namespace MinoTo
{
    public class TSProject
    {
        public int Id { get; set; }
        public int PCode { get; set; }
        public string EngCode { get; set; }
        public string Name { get; set; }
        public string EngName { get; set; }
        /// <summary>
        /// Nothing here checks that StartDate comes before EndDate, and when unset both hold
        /// DateTime.MinValue.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Status { get; set; }
        public int Type { get; set; }
        public int Progress { get; set; }
        public string Mojri { get; set; }
        public string Karfarma { get; set; }
        public double SaghfSaat { get; set; }
        public double Budget { get; set; }
        public string PDesc { get; set; }
        public int FPId { get; set; }
    }
}
