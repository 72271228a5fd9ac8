/*
 * Shapes one article with its row number, amount, date, status flag and attached appendices.
 */
using System;
namespace MinoTo
{
    public class PayImprestArticleModel
    {
        public int RowNumber { get; set; }
        public int Id { get; set; }
        public double Amount { get; set; }
        public DateTime ADate { get; set; }
        public string ADesc { get; set; }
        public bool Status { get; set; }
        public string SDesc { get; set; }
        /// <summary>
        /// This stays null rather than empty when no array is assigned.
        /// </summary>
        public BinAppendicesQueryResponseModel[] Appendices { get; set; }
    }
}
