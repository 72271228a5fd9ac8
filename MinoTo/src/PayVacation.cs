/*
 * Holds one vacation entry: its start and end DateTime, an MType string and a double Amount.
 */
using System;

namespace MinoTo
{
    public class PayVacation
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string MType { get; set; }
        public double Amount { get; set; }
    }
}
