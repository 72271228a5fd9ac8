/*
 * Describes one imprest as a query result: its amounts and remainders, its due date, its state
 * flags and its nested articles. All of these are stored values, and nothing here computes them.
 */
using System;

namespace MinoTo
{
    public class PayImprestsQueryResponseModel
    {
        public int Id { get; set; }
        public int ImprestNo { get; set; }
        public DateTime PDate { get; set; }
        public double Amount { get; set; }
        public bool UseRemAmount { get; set; }
        public int RechargeDateLimit { get; set; }
        public double RechargeRatioLimit { get; set; }
        public bool PrePaid { get; set; }
        public DateTime DueDate { get; set; }
        public bool DueDateIsValid { get; set; }
        public int CloseDateLimitInDays { get; set; }
        /// <summary>
        /// Remaining, ConsumedAmount, PreRemaining and TotalRemaining are set independently, and
        /// the class enforces no sum or ordering between them.
        /// </summary>
        public double Remaining { get; set; }
        public double ConsumedAmount { get; set; }
        public double PreRemaining { get; set; }
        public double TotalRemaining { get; set; }
        public string Description { get; set; }
        public double ArticleAmountLimit { get; set; }
        public int FPId { get; set; }
        public bool FPClosed { get; set; }
        /// <summary>
        /// Each state flag is its own bool, so several can be true at once. None of them is derived
        /// from the others here.
        /// </summary>
        public bool Canceled { get; set; }
        public bool DueDatePassed { get; set; }
        public bool InVerificationOrPaymentProgress { get; set; }
        public bool Consumable { get; set; }
        public bool Finalized { get; set; }
        public bool Verified { get; set; }
        public PayImprestArticleModel[] Articles { get; set; }
    }
}
