/*
 * Stores one imprest record with its amount, account and project links, limits, and the user id
 * and name for each step taker. All of these are plain settable properties, and nothing here
 * checks or derives any value.
 */
using System;

namespace MinoTo
{
    public class PayImprest
    {
        public int Id { get; set; }
        public int ImprestNo { get; set; }
        public DateTime PDate { get; set; }
        public int IType { get; set; }
        public double Amount { get; set; }
        public bool UseRemAmount { get; set; }
        public string AccId { get; set; }
        public int FAccId { get; set; }
        public int CCId { get; set; }
        public int PrjId { get; set; }
        public int RechargeDateLimit { get; set; }
        public double RechargeRatioLimit { get; set; }
        public string PDesc { get; set; }
        public int UserId { get; set; }
        public string UseName { get; set; }
        /// <summary>
        /// EDate and ETime are separate DateTime values that nothing here combines. Any that are
        /// left unset hold DateTime.MinValue.
        /// </summary>
        public DateTime EDate { get; set; }
        public DateTime ETime { get; set; }
        /// <summary>
        /// Each user id below travels with its own name string, and nothing keeps the id and the
        /// name in step.
        /// </summary>
        public int VerifierId { get; set; }
        public string VerifierUserName { get; set; }
        public int ClosedUserId { get; set; }
        public string ClosedUserName { get; set; }
        public int ApproverId { get; set; }
        public string ApproverUserName { get; set; }
        public int CancelUserId { get; set; }
        public string CancelUseName { get; set; }
        public int FinalizeUserId { get; set; }
        public string FinalizeUserName { get; set; }
        public int CloseDateLimit { get; set; }
        public int PayType { get; set; }
        public double CurrencyVal { get; set; }
        public int CurrencyId { get; set; }
        public int FPId { get; set; }
    }
}
