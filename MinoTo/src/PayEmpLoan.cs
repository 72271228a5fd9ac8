/*
 * Holds one loan of an employee: code, type, number and status texts, the loan and first-payment
 * dates, the amounts Total, PartAmount, Paid and Remaining, and PaidCount and TotalCount.
 */
using System;

namespace MinoTo
{
    /// <summary>
    /// One loan of an employee.
    /// </summary>
    public class PayEmpLoan
    {
        public int LoanCode { get; set; }
        public string LoanType { get; set; }
        public string LoanNumber { get; set; }
        public string LoanStatus { get; set; }
        public DateTime LoanDate { get; set; }
        public DateTime FirstPaymentDate { get; set; }
        public double Total { get; set; }
        public double PartAmount { get; set; }
        public double Paid { get; set; }
        public double Remaining { get; set; }
        /// <summary>
        /// The two counts are held as double, not int.
        /// </summary>
        public double PaidCount { get; set; }
        public double TotalCount { get; set; }
    }
}
