/*
 * Stores one article of an imprest, tied to its parent through ImprestId, with amounts, taxes, and
 * account and project links as plain settable properties.
 */
using System;

namespace MinoTo
{
    public class PayImprestArticle
    {
        public int ImprestId { get; set; }
        public int Id { get; set; }
        public double Amount { get; set; }
        public DateTime ADate { get; set; }
        public string ADesc { get; set; }
        public int AType { get; set; }
        public int SPNo { get; set; }
        public string RODesc { get; set; }
        public double FTax { get; set; }
        public double UTax { get; set; }
        public string AccId { get; set; }
        public int FAccId { get; set; }
        public int CCId { get; set; }
        public int PrjId { get; set; }
        /// <summary>
        /// Status is an int here, while PayImprestArticleModel exposes a bool Status, so copying
        /// between the two needs a conversion.
        /// </summary>
        public int Status { get; set; }
        public string SDesc { get; set; }
        public int FPId { get; set; }
        public int SPId { get; set; }
        public int SPTasvieId { get; set; }
    }
}
